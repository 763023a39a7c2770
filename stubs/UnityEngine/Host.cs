// Stand-in for Unity's player loop: scene loading, the lifecycle messages, coroutines, Invoke,
// Destroy, Instantiate and the frame order. The start (example/) drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        private sealed class FrameContext : SynchronizationContext
        {
            public readonly Queue<(SendOrPostCallback, object)> Posted = new();
            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<string, Action> _scenes = new();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
        private static readonly List<GameObject> _objects = new();
        internal static readonly List<MonoBehaviour> Behaviours = new();
        internal static readonly List<Component> Components = new();
        private static readonly List<Coroutine> _coroutines = new();
        private static readonly List<(MonoBehaviour owner, string method, double at)> _invokes = new();
        private static readonly List<(Object obj, double at)> _destroys = new();
        private static readonly FrameContext _context = new();
        private static double _time, _fixedAccumulator;
        private static string _pendingScene;
        private static bool _loading;

        public static bool QuitRequested { get; set; }
        public static string ActiveScene { get; private set; } = "";
        public static IEnumerable<GameObject> Objects => _objects.ToList();
        /// <summary>Exceptions thrown by scripts; like Unity, the loop logs them and goes on.</summary>
        public static readonly List<Exception> Errors = new();

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        internal static void RequestScene(string name)
        {
            if (!_scenes.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' is not registered");
            _pendingScene = name;
        }

        /// <summary>Drops the current scene and builds the named one at once.</summary>
        public static void LoadScene(string name)
        {
            RequestScene(name);
            _pendingScene = null;
            Clear();
            _loading = true;
            try { _scenes[name](); }
            finally { _loading = false; }
            ActiveScene = name;
            foreach (var go in _objects.ToList())
                if (go.transform.parent is null) Activate(go);
        }

        /// <summary>Puts time, input and tweens back to their start, with no scene loaded.</summary>
        public static void Reset()
        {
            Clear();
            _time = _fixedAccumulator = 0;
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            QuitRequested = false;
            ActiveScene = "";
            Errors.Clear();
            Screen.Reset();
            InputSystem.InputSystem.Reset();
        }

        private static void Clear()
        {
            foreach (var go in _objects.ToList())
                if (!go._destroyed && go.transform.parent is null) DestroyNow(go);
            _objects.Clear();
            Behaviours.Clear();
            Components.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            _context.Posted.Clear();
            DG.Tweening.DOTween.KillAll();
            AI.NavMesh.Areas.Clear();
        }

        /// <summary>One frame: input, fixed steps, Update, coroutines, LateUpdate, tweens, end of frame.</summary>
        public static void Step(float dt)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            Time.deltaTime = dt * Time.timeScale;
            _time += Time.deltaTime;
            Time.time = (float)_time;
            Time.frameCount++;

            foreach (var mb in Behaviours.ToList())
            {
                if (mb._started || !mb._awoken || mb._destroyed || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                Call(mb, "Start");
            }

            InputSystem.InputSystem.Update();

            _fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // The loop runs as many fixed steps as the frame's time holds, with no cap like
            // Unity's maximum allowed timestep. For example, one 1-second frame at a 0.02 fixed
            // step gives 50 FixedUpdate calls.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;

            CallAll("Update");
            AI.NavMeshAgent.StepAll(Time.deltaTime);

            foreach (var inv in _invokes.Where(i => i.at <= _time + 1e-9).ToList())
            {
                _invokes.Remove(inv);
                if (!inv.owner._destroyed) Call(inv.owner, inv.method);
            }

            foreach (var co in _coroutines.ToList())
            {
                if (co.stopped || co.done || co.owner._destroyed) { _coroutines.Remove(co); continue; }
                if (co.resumeAt > _time + 1e-9 || (co.waitingFor != null && !co.waitingFor.done)) continue;
                Advance(co);
            }

            for (int n = _context.Posted.Count; n > 0; n--)
            {
                var (d, state) = _context.Posted.Dequeue();
                Guard(() => d(state));
            }

            CallAll("LateUpdate");
            // Tweens advance after LateUpdate in this stub; DOTween's default normal update runs
            // them during Update.
            DG.Tweening.DOTween.Step(Time.deltaTime, dt);

            foreach (var d in _destroys.Where(d => d.at <= _time + 1e-9).ToList())
            {
                _destroys.Remove(d);
                DestroyNow(d.obj);
            }

            if (_pendingScene != null) LoadScene(_pendingScene);
        }

        private static void CallAll(string message)
        {
            foreach (var mb in Behaviours.ToList())
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled) Call(mb, message);
        }

        private static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(AllInstance | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return _methods[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            Guard(() => m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }));
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Errors.Add(inner);
                Debug.LogException(inner);
            }
        }

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static void Register(Component c)
        {
            Components.Add(c);
            if (c is MonoBehaviour mb) Behaviours.Add(mb);
        }

        internal static IEnumerable<Component> Find(Type type) =>
            Components.Where(c => type.IsInstanceOfType(c) && !c._destroyed && c.gameObject.activeInHierarchy);

        internal static void Activate(GameObject go)
        {
            if (_loading || !go.activeInHierarchy) return;
            foreach (var mb in go._components.OfType<MonoBehaviour>().ToList())
            {
                if (mb._destroyed) continue;
                if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
                if (mb.enabled && !mb._onEnableCalled && go.activeInHierarchy) { mb._onEnableCalled = true; Call(mb, "OnEnable"); }
            }
            foreach (var child in go.transform._children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        private static void Deactivate(GameObject go)
        {
            foreach (var mb in go._components.OfType<MonoBehaviour>().ToList())
            {
                StopCoroutines(mb);
                if (mb._onEnableCalled) { mb._onEnableCalled = false; Call(mb, "OnDisable"); }
            }
            foreach (var child in go.transform._children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (nowActive) Activate(go);
            else Deactivate(go);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb._awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb._onEnableCalled) { mb._onEnableCalled = true; Call(mb, "OnEnable"); }
            else if (!mb.enabled && mb._onEnableCalled) { mb._onEnableCalled = false; Call(mb, "OnDisable"); }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj._destroyed) return;
            _destroys.Add((obj, _time + delay));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var child in go.transform._children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go._components.Where(c => c is not Transform).ToList()) DestroyNow(c);
                go.transform._parent?._children.Remove(go.transform);
                go._destroyed = go.transform._destroyed = true;
                _objects.Remove(go);
                return;
            }
            if (obj is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                if (mb._onEnableCalled) { mb._onEnableCalled = false; Call(mb, "OnDisable"); }
                if (mb._awoken) Call(mb, "OnDestroy");
                Behaviours.Remove(mb);
            }
            if (obj is Component component)
            {
                if (component is Transform && !component.gameObject._destroyed) { DestroyNow(component.gameObject); return; }
                component.gameObject._components.Remove(component);
                Components.Remove(component);
            }
            obj._destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            bool more = false;
            Guard(() => more = co.routine.MoveNext());
            if (!more) { co.done = true; _coroutines.Remove(co); return; }
            var y = co.routine.Current;
            // Unity also waits on a yielded IEnumerator or a custom yield instruction until it
            // finishes. In this stub, any yield other than a Coroutine or WaitForSeconds waits
            // only one frame.
            co.waitingFor = y as Coroutine;
            // Every yield waits at least until the next frame.
            co.resumeAt = _time + (y is WaitForSeconds w ? w.seconds : 1e-7);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in _coroutines.Where(c => c.owner == (object)mb)) co.stopped = true;
        }

        internal static void Invoke(MonoBehaviour mb, string method, float delay) => _invokes.Add((mb, method, _time + delay));
        internal static void CancelInvoke(MonoBehaviour mb, string method) => _invokes.RemoveAll(i => i.owner == (object)mb && i.method == method);

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            // Unity can also clone other objects, such as ScriptableObjects; this stub throws for
            // them.
            var source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new NotSupportedException("Only game objects and components are instantiated here");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasLoading = _loading;
            _loading = true;
            GameObject root;
            try
            {
                root = CloneTree(source, map);
                foreach (var (from, to) in map.ToList())
                    if (from is Component) CopyFields(from, to, map);
                root.name = source.name + "(Clone)";
                root.transform.SetParent(parent, false);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally { _loading = wasLoading; }
            Activate(root);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var c in source._components.Where(c => c is not Transform))
            {
                var copy = clone.AddComponentSilently(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (var child in source.transform._children)
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        /// <summary>
        /// Besides public and [SerializeField] fields, this stub copies any field declared in its
        /// own assembly, even a private one, which Unity's serialization does not do.
        /// </summary>
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.IsStatic && !typeof(Delegate).IsAssignableFrom(f.FieldType) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.DeclaringType.Assembly == typeof(Host).Assembly);

        private static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string: return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            // A reference to an object whose class is not [Serializable] is copied as is, so the
            // original and the clone share it. Unity does not serialize such a field, so in Unity
            // the clone keeps the value its own construction gives.
            if (!type.IsValueType && !type.IsDefined(typeof(SerializableAttribute))) return value;
            if (!type.IsValueType && map.TryGetValue(value, out var done)) return done;
            object clone = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : New(type);
            if (!type.IsValueType) map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }

        internal static object New(Type type) =>
            type.GetConstructor(AllInstance, Type.EmptyTypes) != null ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// A scene name that is not registered throws an ArgumentException at once here, whereas
        /// Unity logs an error that the scene couldn't be loaded.
        /// </summary>
        public static void LoadScene(string sceneName) => Host.RequestScene(sceneName);
    }
}
