// Stand-in for Unity's renderer, camera, animator, canvas and audio components; a renderer and an
// audio device can't be had here, so drawing is only recorded and sounds are printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object
    {
        private int _samples, _frequency;
        public float length => _frequency == 0 ? 0 : (float)_samples / _frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
    }

    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        /// <summary>
        /// Only the clip, its name, volume and loop reach the printout; spatialBlend, rolloff and
        /// the distances have no effect in this stub.
        /// </summary>
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        private static void Print(string source, AudioClip clip, float volume, bool looping = false) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[sound] {0} plays {1} at volume {2:0.##}{3}", source, clip.name, volume, looping ? ", looping" : ""));

        public void Play() { if (clip != null) Print(name, clip, volume, loop); }
        public void PlayOneShot(AudioClip audioClip) => Print(name, audioClip, volume);
        public static void PlayClipAtPoint(AudioClip audioClip, Vector3 position, float volume) =>
            Print("point " + position, audioClip, volume);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> Values = new();
        public void SetFloat(string name, float value) => Values[name] = value;
        public void SetColor(string name, Color value) => Values[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [NonSerialized] private readonly MaterialPropertyBlock _block = new();
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Values.Clear();
            foreach (var kv in _block.Values) dest.Values[kv.Key] = kv.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block.Values.Clear();
            foreach (var kv in properties.Values) _block.Values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public static Camera main => Host.Find(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2f) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2f);
            float aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * tan * aspect, (2f * pos.y / Screen.height - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> _names = new();
        [NonSerialized] internal readonly Dictionary<string, object> _parameters = new();

        public static int StringToHash(string name)
        {
            int hash = name.Aggregate(17, (h, ch) => h * 31 + ch);
            _names[hash] = name;
            return hash;
        }

        /// <summary>
        /// This stub accepts and stores any parameter name, while Unity warns about a name that the
        /// animator controller does not define. An int id that this StringToHash never produced
        /// throws a KeyNotFoundException here.
        /// </summary>
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public void SetFloat(int id, float value) => _parameters[_names[id]] = value;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out var v) ? (float)v : 0f;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && (bool)v;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight = 1f;
    }
}
