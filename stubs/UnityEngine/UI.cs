// Stand-in for Unity's UnityEvent, uGUI (Image, Button, Slider, Toggle), the EventSystem and
// TextMeshPro's text and dropdown; nothing is drawn, the start prints what they hold.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> _persistentCalls = new();
        [NonSerialized] protected List<Delegate> _listeners = new();

        /// <summary>What the editor stores when a listener is set in the inspector: target and method name.</summary>
        public void AddPersistentListener(UnityAction call) =>
            _persistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });

        protected void InvokeAll(object[] args)
        {
            foreach (var call in _persistentCalls.ToList())
            {
                if (call.target == null) continue;
                var method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                method?.Invoke(call.target, null);
            }
            foreach (var listener in (_listeners ??= new()).ToList()) listener.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => (_listeners ??= new()).Add(call);
        public void RemoveListener(UnityAction call) => _listeners?.Remove(call);
        public void Invoke() => InvokeAll(Array.Empty<object>());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => (_listeners ??= new()).Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners?.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        private void OnEnable() => current = this;
        /// <summary>Nothing here navigates by the selection, so it is not kept.</summary>
        public void SetSelectedGameObject(GameObject selected) { }
    }

    public class PointerEventData
    {
        /// <summary>
        /// The event system passed in is dropped in this stub; Unity's PointerEventData keeps it,
        /// along with pointer position and button.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;

        /// <summary>False when this or any parent CanvasGroup is not interactable.</summary>
        public bool IsInteractable()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is { } group && !group.interactable) return false;
            return interactable;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new();

        /// <summary>
        /// This stub ignores eventData and fires on any click, while Unity's Button acts only on a
        /// left-button click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float _value;
        /// <summary>
        /// The stub fixes the range at 0..1 and raises no event; Unity's Slider clamps to its
        /// minValue..maxValue (0..1 by default) and invokes onValueChanged.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class OptionData { public string text; }
        public List<OptionData> options = new();
        [SerializeField] private int _value;
        /// <summary>
        /// No onValueChanged is raised here, while TMP's dropdown invokes it when the value
        /// changes.
        /// </summary>
        public int value { get => _value; set => _value = Mathf.Clamp(value, 0, Math.Max(options.Count - 1, 0)); }
        public void ClearOptions() { options.Clear(); _value = 0; }
        public void AddOptions(List<string> texts) => options.AddRange(texts.Select(t => new OptionData { text = t }));
        /// <summary>
        /// This is empty in the stub, while TMP's dropdown redraws its caption from the chosen
        /// option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}
