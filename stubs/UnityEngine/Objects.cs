// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform); the lifecycle itself runs in Host.cs. Unity can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int _nextId;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] private readonly int _id = ++_nextId;
        public string name;

        public override string ToString() => name;

        private static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && IsNull(this);
        public override int GetHashCode() => _id;

        public static void Destroy(Object obj, float t = 0f) => Host.Destroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object => Host.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Instantiate(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Host.Instantiate(original, position, rotation, parent);

        public static T FindAnyObjectByType<T>() where T : Object => (T)FindAnyObjectByType(typeof(T));
        public static Object FindAnyObjectByType(Type type) => Host.Find(type).FirstOrDefault();
        /// <summary>
        /// The sort mode is ignored, so InstanceID order is not applied as Unity would.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Host.Find(typeof(T)).Cast<T>().ToArray();
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new();
        [NonSerialized] private bool _activeSelf = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t._gameObject = this;
            _components.Add(t);
            Host.Register(this);
            foreach (var c in components.Where(c => !typeof(Transform).IsAssignableFrom(c))) AddComponent(c);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)_components[0];
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Host.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// RequireComponent attributes on the added type are not read, so nothing else is added,
        /// unlike Unity, which adds the required components first.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = AddComponentSilently(type);
            if (activeInHierarchy) Host.Activate(this);
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            // The name is copied once, so renaming the GameObject later does not reach its
            // components, unlike Unity, where a component's name is always its GameObject's name.
            c.name = name;
            _components.Add(c);
            Host.Register(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
        public T[] GetComponents<T>() => _components.Where(c => c is T && !c._destroyed).Cast<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !((Object)(object)component)._destroyed; }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform._children) Collect(child.gameObject, includeInactive, list);
        }

        /// <summary>
        /// Walks inactive ancestors too, unlike Unity's default, which finds components only on
        /// active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [NonSerialized] private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) Host.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => _enabled && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken, _onEnableCalled, _started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopAllCoroutines() => Host.StopCoroutines(this);
        public void Invoke(string methodName, float time) => Host.Invoke(this, methodName, time);
        public void CancelInvoke(string methodName) => Host.CancelInvoke(this, methodName);
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// Multiplies the scales axis by axis and ignores the parents' rotations, which Unity takes
        /// into account.
        /// </summary>
        public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World) rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            else localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = newParent is null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            if (wasActive != gameObject.activeInHierarchy) Host.ActivationChanged(gameObject, !wasActive);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Just the x and y of localPosition, unlike Unity, which measures it from the anchors and
        /// pivot.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped, done;
        internal double resumeAt;
        internal Coroutine waitingFor;
    }
}
