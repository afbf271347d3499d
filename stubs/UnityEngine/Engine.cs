// Stand-in for the engine's player loop: the frame (Start, FixedUpdate, physics, Update,
// coroutines, LateUpdate, OnGUI, destroys), messages by name, Instantiate, the placeholder rule for
// serialized fields and scene loading from the table host/ registers (shared/DESIGN.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<(Object obj, float at)> destroyLater = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        static string pendingScene;

        /// <summary>Raised when the world is cleared between tests.</summary>
        public static event Action Cleared;
        /// <summary>Raised before a scene's objects are built.</summary>
        public static event Action<string> SceneLoading;

        public static string CurrentScene { get; private set; }
        public static int ArrayPlaceholderLength = 32;

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>A prefab asset host/ builds for a serialized field: never in the world, copied by Instantiate.</summary>
        public static GameObject Prefab(string name) { return new GameObject(name) { isAsset = true }; }

        /// <summary>Destroys every object and resets time: the world as before the first scene.</summary>
        public static void Clear()
        {
            Cleared?.Invoke();
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            objects.Clear(); destroyQueue.Clear(); destroyLater.Clear();
            pendingScene = null; CurrentScene = null;
            Time.Reset();
            Input.Reset();
            Application.targetFrameRate = -1;
            Application.openedURLs.Clear();
        }

        /// <summary>
        /// When no scene is loaded yet, the scene builds at once inside this call; otherwise it
        /// builds at the end of the current Frame. Unity's SceneManager.LoadScene never completes
        /// inside the call.
        /// </summary>
        public static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not in host/'s scene table");
            pendingScene = name;
            if (CurrentScene == null) DoLoad();
        }

        static void DoLoad()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.Where(g => !g.destroyed && !g.isAsset && g.transform.parentValue == null && !g.dontDestroyOnLoad).ToList())
                DestroyNow(go);
            SceneLoading?.Invoke(name);
            CurrentScene = name;
            Debug.Log("[scene] " + name);
            scenes[name]();
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.Advance();
            foreach (MonoBehaviour mb in Live())
                if (!mb.started && mb.awoken) { mb.started = true; object r = CallReturn(mb, "Start"); if (r is IEnumerator e) mb.StartCoroutine(e); }
            // FixedUpdate runs exactly once per Frame here, whatever the time step. Unity calls it
            // zero or more times per frame to keep a fixed physics rate.
            foreach (MonoBehaviour mb in Live()) if (mb.started) Call(mb, "FixedUpdate");
            Physics.Simulate();
            foreach (MonoBehaviour mb in Live()) if (mb.started) Call(mb, "Update");
            StepCoroutines();
            foreach (MonoBehaviour mb in Live()) if (mb.started) Call(mb, "LateUpdate");
            // OnGUI is called once per Frame here. Unity calls it once for each GUI event, so
            // often several times in a frame.
            foreach (MonoBehaviour mb in Live()) if (mb.started) Call(mb, "OnGUI");
            Input.EndFrame();
            foreach (var later in destroyLater.Where(d => d.at <= Time.time).ToList()) { destroyLater.Remove(later); Object.Destroy(later.obj); }
            while (destroyQueue.Count > 0) { Object o = destroyQueue[0]; destroyQueue.RemoveAt(0); DestroyNow(o); }
            if (pendingScene != null) DoLoad();
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>Runs frames until the condition holds or the frame count runs out; true when it held.
        /// Each frame waits a millisecond of real time, so answers from the servers can arrive.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); System.Threading.Thread.Sleep(1); }
            return condition();
        }

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || go.components.Count < 2 || !go.activeInHierarchy) continue; // a bare Transform runs nothing
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.enabledValue) list.Add(mb);
            }
            return list;
        }

        // ---- coroutines ----
        static void StepCoroutines()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || go.components.Count < 2 || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        foreach (Coroutine co in mb.coroutines.ToArray())
                            if (!co.done && co.steppedFrame != Time.frameCount) Step(co);
            }
        }

        internal static void Step(Coroutine co)
        {
            if (co.done) return;
            switch (co.waitingFor)
            {
                case Coroutine inner: if (!inner.done) return; break;
                case AsyncOperation op: if (!op.isDone) return; break;
            }
            co.waitingFor = null;
            co.steppedFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; break; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingFor = y;
                return;
            }
            co.done = true;
            co.owner.coroutines.Remove(co);
        }

        // ---- messages ----
        internal static MethodInfo[] FindMethods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsAbstract && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition() || SameParams(o, m))) list.Add(m);
            return methodCache[(type, name)] = list.ToArray();
        }
        static bool SameParams(MethodInfo a, MethodInfo b)
        {
            return a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));
        }

        internal static void Call(MonoBehaviour mb, string name) { CallReturn(mb, name); }
        static object CallReturn(Component c, string name, object[] args = null)
        {
            args = args ?? new object[0];
            foreach (MethodInfo m in FindMethods(c.GetType(), name))
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] use;
                if (ps.Length == 0) use = null;
                else if (ps.Length == args.Length) use = args;
                else if (ps.Length == 1 && args.Length != 1 && ps[0].ParameterType == typeof(object[])) use = new object[] { args };
                else continue;
                try { return m.Invoke(c, use); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            }
            return null;
        }

        /// <summary>Calls every method of that name on one object's components; returns how many were called.</summary>
        public static int Send(GameObject target, string method, object[] args)
        {
            int n = 0;
            foreach (Component c in target.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && FindMethods(c.GetType(), method).Length > 0) { CallReturn(mb, method, args); n++; }
            return n;
        }

        /// <summary>Calls every method of that name on every component of every active object.</summary>
        public static void Broadcast(string method, params object[] args)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy) Send(go, method, args);
        }

        internal static void EnsureAwake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        // ---- destroy ----
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool wasActive = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray().Reverse())
                {
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (wasActive && mb.enabledValue) Call(mb, "OnDisable");
                        Call(mb, "OnDestroy");
                    }
                    if (c is MonoBehaviour m2) m2.StopAllCoroutines();
                    c.destroyed = true;
                }
                go.transform.parentValue?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component comp)
            {
                // Unity refuses to destroy a Transform and logs an error instead. Here the whole
                // GameObject is destroyed with it.
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                if (comp is MonoBehaviour mb)
                {
                    if (mb.awoken) { if (mb.gameObject.activeInHierarchy && mb.enabledValue) Call(mb, "OnDisable"); Call(mb, "OnDestroy"); }
                    mb.StopAllCoroutines();
                }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        // ---- serialized fields ----
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return f;
        }

        static readonly HashSet<Type> ownObjectTypes = new HashSet<Type>();
        /// <summary>Types whose serialized field is the component on the owner's own object (PhotonView adds itself).</summary>
        public static void OwnObjectField(Type t) { ownObjectTypes.Add(t); }

        static int fillDepth;
        /// <summary>What a scene file would fill: a blank placeholder for each null engine-object field.</summary>
        internal static void FillPlaceholders(Component c)
        {
            // Unity leaves an unassigned reference field null. This stub fills it with a
            // placeholder, and gives an empty array or list of engine objects
            // ArrayPlaceholderLength placeholders (32 by default), where Unity would leave it
            // empty.
            if (fillDepth > 4 || c.GetType().Assembly == typeof(Engine).Assembly) return;
            fillDepth++;
            try
            {
                foreach (FieldInfo f in SerializedFields(c.GetType()))
                {
                    Type ft = f.FieldType;
                    object value = f.GetValue(c);
                    if (ft.IsArray && IsEngineType(ft.GetElementType()))
                    {
                        if (value != null && ((Array)value).Length > 0) continue;
                        Array arr = Array.CreateInstance(ft.GetElementType(), ArrayPlaceholderLength);
                        for (int i = 0; i < arr.Length; i++) arr.SetValue(Placeholder(c, ft.GetElementType(), f.Name + i), i);
                        f.SetValue(c, arr);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsEngineType(ft.GetGenericArguments()[0]))
                    {
                        if (value != null && ((IList)value).Count > 0) continue;
                        var list = (IList)Activator.CreateInstance(ft);
                        for (int i = 0; i < ArrayPlaceholderLength; i++) list.Add(Placeholder(c, ft.GetGenericArguments()[0], f.Name + i));
                        f.SetValue(c, list);
                    }
                    else if (IsEngineType(ft) && (value == null || (value is Object o && !o)))
                        f.SetValue(c, Placeholder(c, ft, f.Name));
                }
            }
            finally { fillDepth--; }
        }
        static bool IsEngineType(Type t) { return typeof(Object).IsAssignableFrom(t) && !t.IsAbstract; }

        static Object Placeholder(Component owner, Type type, string fieldName)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            // For these types the placeholder is the owner's own component, added when missing.
            // Unity never adds a component to fill a field.
            if (typeof(Component).IsAssignableFrom(type) && (ownObjectTypes.Contains(type) || type == typeof(CharacterController) || type == typeof(Rigidbody)))
                return owner.gameObject.GetComponent(type) ?? owner.gameObject.AddComponent(type);
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = fieldName;
                return asset;
            }
            bool prefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            var go = new GameObject(fieldName, owner.transform is RectTransform || typeof(RectTransform).IsAssignableFrom(type) || type.Namespace == "UnityEngine.UI");
            go.placeholder = true;
            if (prefab) go.isAsset = true;
            else go.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return go;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            return go.AddComponent(type);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CloneTree(src, map, pairs);
            copy.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs)
                foreach (FieldInfo f in SerializedFields(from.GetType()))
                    f.SetValue(to, Remap(f.GetValue(from), map));
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var (from, to) in pairs)
                if (to is MonoBehaviour mb && to.gameObject.activeInHierarchy && !mb.destroyed)
                {
                    EnsureAwake(mb);
                    if (mb.enabledValue && !mb.destroyed) Call(mb, "OnEnable");
                }
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.activeSelfValue = src.activeSelfValue;
            go.layer = src.layer; go.tag = src.tag; go.placeholder = src.placeholder;
            map[src] = go;
            Transform st = src.transform, gt = go.transform;
            gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
            if (st is RectTransform sr && gt is RectTransform gr) { gr.sizeDelta = sr.sizeDelta; gr.anchoredPosition = sr.anchoredPosition; gr.pivot = sr.pivot; }
            map[st] = gt;
            foreach (Component c in src.components.Skip(1))
            {
                if (c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObjectValue = go;
                if (c is Behaviour b) ((Behaviour)nc).enabledValue = b.enabledValue;
                go.components.Add(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (Transform child in st.children)
            {
                if (child.destroyed) continue;
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.parentValue = gt;
                gt.children.Add(cc.transform);
            }
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (value is Array arr && !(value is string))
            {
                Array na = (Array)arr.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(arr.GetValue(i), map), i);
                return na;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in list) nl.Add(Remap(e, map));
                return nl;
            }
            // Values that are not engine objects, arrays or generic lists come back as the same
            // reference. A serializable class held in a field is therefore shared between original
            // and copy, whereas Unity's Instantiate gives the copy its own instance.
            return value;
        }
    }
}
