/*
 * Builds scene content in code: game objects, components, [Serializable] values and
 * ScriptableObject assets, with private serialized fields filled by name through reflection. Go
 * and Ui create objects. Add, Set, New and Asset take alternating "name", value pairs, and Field
 * resolves each name against the runtime type. Text, Image, Button and Panel combine these into
 * common UI pieces. Common creates the shared systems each scene starts with, and Settings builds
 * the settings panel wired to them.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the editor does when it loads a scene or prefab file: objects, components and their
    /// serialized field values.
    /// </summary>
    internal static class Build
    {
        /// <summary>
        /// A single sprite instance shared by the images and buttons built here; Show reports it by
        /// this name.
        /// </summary>
        public static readonly Sprite Blank = new Sprite { name = "Blank" };

        /// <summary>
        /// When ui is set, RectTransform is added at construction so the object has a rect
        /// transform from the start. SetParent with false keeps local values, so position is then
        /// applied as a local offset. A null parent leaves the object at the scene root.
        /// </summary>
        public static GameObject Go(string name, Transform parent = null, Vector3 position = default, int layer = 0, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.layer = layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>
        /// A UI object on the default layer at local (x, y, 0).
        /// </summary>
        public static GameObject Ui(string name, Transform parent, float x = 0, float y = 0) => Go(name, parent, new Vector3(x, y, 0), ui: true);

        /// <summary>Adds a component with the given serialized fields, as "name", value pairs.</summary>
        public static T Add<T>(this GameObject go, params object[] fields) where T : Component => Set(go.AddComponent<T>(), fields);

        /// <summary>
        /// Pairs alternate name then value, so an odd count runs past the array end. The target is
        /// boxed once and written through the box, so a struct keeps its writes in the returned
        /// copy. Lookups use the runtime type, so fields declared on a derived class are found even
        /// when T is a base type.
        /// </summary>
        public static T Set<T>(T target, params object[] fields)
        {
            object boxed = target;
            for (int i = 0; i < fields.Length; i += 2)
                Field(boxed.GetType(), (string)fields[i]).SetValue(boxed, fields[i + 1]);
            return (T)boxed;
        }

        /// <summary>A [Serializable] class or struct of the scripts, made with its serialized fields.</summary>
        public static T New<T>(params object[] fields) => Set(Activator.CreateInstance<T>(), fields);

        /// <summary>
        /// Walks from the given type up through its base types, checking fields declared on each
        /// level, public or not, then the backing field of an auto-property with that name. The
        /// first match wins, so a derived field hides a base one of the same name. If nothing
        /// matches, it throws MissingFieldException naming the starting type.
        /// </summary>
        private static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    ?? t.GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>
        /// The asset is created through CreateInstance, named, and then has its fields set.
        /// </summary>
        public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject, new()
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return Set(asset, fields);
        }

        public static Sprite Sprite(string name) => new Sprite { name = name };

        /// <summary>
        /// The event carries a GameObject argument, but the listener takes none; it is stored as a
        /// persistent listener, as a scene file would hold it.
        /// </summary>
        public static UnityEvent<GameObject> Event(UnityAction call)
        {
            var e = new UnityEvent<GameObject>();
            e.AddPersistentListener(call);
            return e;
        }

        public static TMP_Text Text(string name, Transform parent, string text = "", float y = 0) =>
            Ui(name, parent, 0, y).Add<TextMeshProUGUI>("text", text);

        /// <summary>
        /// fill defaults to 1, a full image; every image gets the Blank sprite.
        /// </summary>
        public static Image Image(string name, Transform parent, Color color, float fill = 1f) =>
            Ui(name, parent).Add<Image>("color", color, "fillAmount", fill, "sprite", Blank);

        /// <summary>
        /// The Image is added before the Button, so the button object has a visible graphic.
        /// </summary>
        public static Button Button(string name, Transform parent)
        {
            var go = Ui(name, parent);
            go.Add<Image>("sprite", Blank);
            return go.Add<Button>();
        }

        /// <summary>A panel: a BaseViewer on a canvas group, which its Awake hides.</summary>
        public static T Panel<T>(string name, Transform parent) where T : BaseViewer
        {
            // The CanvasGroup is created first so it can be passed into the viewer's
            // "_canvasGroup" field in the same call.
            var go = Ui(name, parent);
            return go.Add<T>("_canvasGroup", go.AddComponent<CanvasGroup>());
        }

        /// <summary>
        /// Audio is created before the save system, so the save system is assigned to it afterwards
        /// through Set. The data handler gets the same save instance. The music source is the only
        /// one set to loop, and every source is a child of the AudioSystem object.
        /// </summary>
        public static void Common(out AudioSystem audio, out _Project.Scripts.Utilities.SaveSystem.SaveSystem save,
            out _Project.Scripts.Gameplay.Features.Player.InputHandler input, out DataHandler data, out Canvas canvas)
        {
            Go("EventSystem").Add<EventSystem>();
            var sources = Go("AudioSystem");
            AudioSource Source(string name) => Go(name, sources.transform).Add<AudioSource>();
            audio = sources.Add<AudioSystem>("_audiosConfigs", new[] { Scenes.Audio }, "_musicSource", Set(Source("Music"), "loop", true),
                "_soundsSource", Source("Sounds"), "_effectsSource", Source("Effects"));
            save = Go("SaveSystem").Add<_Project.Scripts.Utilities.SaveSystem.SaveSystem>();
            Set(audio, "_saveSystem", save);
            input = Go("InputHandler").Add<_Project.Scripts.Gameplay.Features.Player.InputHandler>();
            data = Go("DataHandler").Add<DataHandler>("_saveSystem", save);
            canvas = Ui("Canvas", null).Add<Canvas>();
        }

        /// <summary>
        /// back is the viewer the Back button returns to. The quality options Low, Medium and High
        /// have indices 0 to 2, which are the numbers the set command takes for this dropdown.
        /// </summary>
        public static SettingsViewer Settings(Transform parent, _Project.Scripts.Utilities.SaveSystem.SaveSystem save, BaseViewer back)
        {
            var settings = Panel<SettingsViewer>("SettingsPanel", parent);
            var t = settings.transform;
            Slider Volume(string name) => Ui(name, t).Add<Slider>();
            Toggle Switch(string name) => Ui(name, t).Add<Toggle>();
            var quality = Ui("Quality", t).Add<TMP_Dropdown>();
            quality.AddOptions(new() { "Low", "Medium", "High" });
            return Set(settings, "_musicVolumeSlider", Volume("MusicVolume"), "_soundsVolumeSlider", Volume("SoundsVolume"),
                "_effectsVolumeSlider", Volume("EffectsVolume"), "_qualityDropdown", quality,
                "_resolutionDropdown", Ui("Resolution", t).Add<TMP_Dropdown>(), "_fullscreenToggle", Switch("Fullscreen"),
                "_vSyncToggle", Switch("VSync"), "_applyButton", Button("Apply", t), "_resetButton", Button("Reset", t),
                "_clearDataButton", Button("ClearData", t), "_backButton", Button("Back", t), "_saveSystem", save, "_backViewer", back);
        }
    }
}
