// Stand-in for UnityEngine (not the real library): the object model (Object, GameObject, Component, MonoBehaviour, ScriptableObject).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Mimics Unity's object model on plain C# objects: every Object gets an id from a shared
    /// counter and a destroyed flag that makes it compare equal to null. GameObjects are kept in a
    /// static list, each holding its Transform at index 0 of its component list. Adding, enabling,
    /// activating and destroying objects hand MonoBehaviours and ScriptableObjects to HostFrame for
    /// their lifecycle messages. Instantiate goes through HostClone, which copies the tree, fills
    /// serialized fields or remaps references, then parents, places and refreshes the copy.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61,
    }

    public class Object
    {
        private static int nextId;
        internal int hostId = ++nextId;
        internal bool hostDestroyed;
        private string objName = "";

        public virtual string name { get => objName; set => objName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => hostId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        // Unity's null-for-destroyed: a destroyed object compares equal to null and is false.
        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.hostDestroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool da = Dead(a), db = Dead(b);
            if (da || db) return da && db;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        internal Object HostShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.hostId = ++nextId;
            copy.hostDestroyed = false;
            return copy;
        }

        // Called when the object really goes away (end of frame for Destroy, at once for DestroyImmediate).
        internal virtual void HostDestroyNow() { hostDestroyed = true; }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj) HostFrame.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj) obj.HostDestroyNow(); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, so an asset is destroyed like any scene object,
        /// whereas Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
        // Kept through scene loads (HostFrame.LoadScene).
        public static void DontDestroyOnLoad(Object target)
        {
            // Any GameObject is marked, root or not, while Unity applies DontDestroyOnLoad only to
            // root GameObjects and warns for the rest.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.hostKeep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)HostClone.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)HostClone.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)HostClone.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)HostClone.Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => HostClone.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            HostClone.Clone(original, null, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        // Live, active scene objects only: components on active non-asset GameObjects, GameObjects, ScriptableObjects.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (var so in ScriptableObject.hostAll) if (so && type.IsInstanceOfType(so)) found.Add(so);
                return found.ToArray();
            }
            foreach (var go in GameObject.hostAll.ToArray())
            {
                if (!go || go.HostIsAsset || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.hostComponents) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> hostAll = new List<GameObject>();
        internal readonly List<Component> hostComponents = new List<Component>();
        internal Transform hostTransform;
        internal bool hostActiveSelf = true;
        internal bool hostAssetRoot, hostKeep, hostBundleAsset;

        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            hostAll.Add(this);
            var tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            hostTransform = (Transform)Activator.CreateInstance(tt, true);
            hostTransform.hostGameObject = this;
            hostComponents.Add(hostTransform);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // Raw copy for Instantiate: no components, no lifecycle.
        internal GameObject(GameObject source, Transform transform)
        {
            name = source.name;
            layer = source.layer;
            hostActiveSelf = source.hostActiveSelf;
            hideFlags = source.hideFlags;
            hostAll.Add(this);
            hostTransform = transform;
            transform.hostGameObject = this;
            hostComponents.Add(transform);
        }

        public GameObject gameObject => this;
        public Transform transform => hostTransform;
        public bool activeSelf => hostActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = hostTransform; t != null; t = t.hostParent)
                    if (!t.hostGameObject.hostActiveSelf) return false;
                return !hostDestroyed;
            }
        }

        // An asset (prefab) tree: its behaviours get no lifecycle messages and it isn't found as a scene object.
        internal bool HostIsAsset
        {
            get
            {
                for (var t = hostTransform; t != null; t = t.hostParent)
                    if (t.hostGameObject.hostAssetRoot) return true;
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (hostActiveSelf == value) return;
            hostActiveSelf = value;
            HostFrame.RefreshTree(this);
        }

        public Component AddComponent(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent: not a component type: " + type);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(hostTransform)) return hostTransform;
                // e.g. RectTransform replaces the plain Transform in place.
                var nt = (Transform)Activator.CreateInstance(type, true);
                nt.HostTakeOver(hostTransform);
                hostComponents[0] = nt;
                hostTransform = nt;
                return nt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.hostGameObject = this;
            hostComponents.Add(c);
            if (c is MonoBehaviour mb) HostFrame.Arrive(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in hostComponents) if (c && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => hostComponents.Where(c => c && type.IsInstanceOfType(c)).ToArray();
        public T[] GetComponents<T>() => hostComponents.Where(c => c && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            HostTree(includeInactive).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => HostTree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            HostTree(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public Component GetComponentInParent(Type type)
        {
            for (var t = hostTransform; t != null; t = t.hostParent)
            {
                var c = t.hostGameObject.GetComponent(type);
                if (c) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = hostTransform; t != null; t = t.hostParent)
                if (includeInactive || t.hostGameObject.activeInHierarchy) list.AddRange(t.hostGameObject.GetComponents<T>());
            return list.ToArray();
        }

        // Depth-first, self first; inactive objects (and their children) only when asked.
        internal IEnumerable<GameObject> HostTree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in hostTransform.hostChildren.ToArray())
                foreach (var g in child.hostGameObject.HostTree(includeInactive))
                    yield return g;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in hostAll)
            {
                if (!go || go.HostIsAsset || !go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    int i = path.IndexOf('/');
                    if (go.hostTransform.hostParent == null && go.name == path.Substring(0, i))
                    {
                        var t = go.hostTransform.Find(path.Substring(i + 1));
                        if (t) return t.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else go.AddComponent<CapsuleCollider>();
            return go;
        }

        internal override void HostDestroyNow()
        {
            if (hostDestroyed) return;
            foreach (var child in hostTransform.hostChildren.ToArray()) child.hostGameObject.HostDestroyNow();
            foreach (var c in hostComponents.ToArray()) if (c is MonoBehaviour mb) HostFrame.Leave(mb);
            foreach (var c in hostComponents) c.hostDestroyed = true;
            hostTransform.HostDetach();
            hostDestroyed = true;
            hostAll.Remove(this);
        }
    }

    /// <summary>
    /// Only Sphere and Capsule exist in this stub; Unity's PrimitiveType also has Cylinder, Cube,
    /// Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere, Capsule }

    public class Component : Object
    {
        internal GameObject hostGameObject;

        public GameObject gameObject => hostGameObject;
        public Transform transform => hostGameObject?.hostTransform;
        public override string name { get => hostGameObject != null ? hostGameObject.name : base.name; set { if (hostGameObject != null) hostGameObject.name = value; } }

        public Component GetComponent(Type type) => hostGameObject.GetComponent(type);
        public T GetComponent<T>() => hostGameObject.GetComponent<T>();
        public Component[] GetComponents(Type type) => hostGameObject.GetComponents(type);
        public T[] GetComponents<T>() => hostGameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => hostGameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => hostGameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => hostGameObject.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => hostGameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => hostGameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => hostGameObject.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => hostGameObject.GetComponentInParent(type);

        internal override void HostDestroyNow()
        {
            if (hostDestroyed) return;
            // This stub throws, whereas Unity only logs an error and leaves the Transform in
            // place.
            if (this is Transform) throw new InvalidOperationException("Can't destroy Transform component of " + name);
            if (this is MonoBehaviour mb) HostFrame.Leave(mb);
            hostGameObject?.hostComponents.Remove(this);
            hostDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool hostEnabled = true;
        public bool enabled
        {
            get => hostEnabled;
            set
            {
                if (hostEnabled == value) return;
                hostEnabled = value;
                if (this is MonoBehaviour mb) HostFrame.Refresh(mb);
            }
        }
        public bool isActiveAndEnabled => hostEnabled && hostGameObject != null && hostGameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool hostAwoken, hostEnabledCalled, hostStarted;
        public bool useGUILayout { get; set; } = true;
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> hostAll = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            HostArrive(so);
            return so;
        }

        internal static void HostArrive(ScriptableObject so)
        {
            hostAll.Add(so);
            HostFrame.Send(so, "Awake");
            HostFrame.Send(so, "OnEnable");
        }

        internal override void HostDestroyNow()
        {
            if (hostDestroyed) return;
            HostFrame.Send(this, "OnDisable");
            HostFrame.Send(this, "OnDestroy");
            hostAll.Remove(this);
            hostDestroyed = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    // Instantiate: copies the whole tree with its components. An engine component (Transform, collider, ...) is
    // copied whole; a behaviour is a new instance whose field initializers run, taking the original's values of
    // the fields the engine serializes only (public, not static, readonly or [NonSerialized], of a serializable
    // type; [Serializable] classes and structs copied member by member). References to objects inside the
    // copied tree, also inside arrays, lists and structs, are pointed at the copies.
    internal static class HostClone
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                var copy = original.HostShallowCopy();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) ScriptableObject.HostArrive(so);
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var newRoot = CopyTree(srcRoot, map);
            newRoot.name = srcRoot.name + "(Clone)";
            RemapAll(map);
            var t = newRoot.hostTransform;
            if (parent != null) t.SetParent(parent, worldPositionStays && position == null);
            if (position != null) t.SetPositionAndRotation(position.Value, rotation.Value);
            HostFrame.RefreshTree(newRoot);
            return map[original];
        }

        // Copies without any lifecycle: used for asset copies and then woken by the caller.
        internal static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var st = src.hostTransform;
            var nt = (Transform)st.HostShallowCopy();
            nt.hostParent = null;
            nt.hostChildren = new List<Transform>();
            var go = new GameObject(src, nt);
            map[src] = go;
            map[st] = nt;
            foreach (var c in src.hostComponents)
            {
                if (c is Transform || !c) continue;
                var copy = c is MonoBehaviour ? (Component)Activator.CreateInstance(c.GetType(), true) : (Component)c.HostShallowCopy();
                copy.hostGameObject = go;
                if (copy is MonoBehaviour mb) mb.hostEnabled = ((MonoBehaviour)c).hostEnabled;
                go.hostComponents.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st.hostChildren)
            {
                var cg = CopyTree(child.hostGameObject, map);
                cg.hostTransform.hostParent = nt;
                nt.hostChildren.Add(cg.hostTransform);
            }
            return go;
        }

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[type] = list.Where(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string)).ToArray();
        }

        internal static void RemapAll(Dictionary<Object, Object> map)
        {
            foreach (var pair in map)
                if (pair.Value is MonoBehaviour mb) CopySerialized(pair.Key, mb, map, 0);
                else if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
        }

        private static readonly Dictionary<Type, FieldInfo[]> serializedCache = new Dictionary<Type, FieldInfo[]>();

        private static void CopySerialized(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            var type = src.GetType();
            if (!serializedCache.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                // Only public fields are collected, so a private field marked [SerializeField]
                // keeps the new instance's initializer value, whereas Unity's Instantiate copies
                // such fields as well.
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.IsNotSerialized && Serialized(f.FieldType)));
                serializedCache[type] = fields = list.ToArray();
            }
            foreach (var f in fields) f.SetValue(dst, SerializedValue(f.GetValue(src), map, depth));
        }

        private static bool Serialized(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace != "System.Collections.Generic";
        }

        private static object SerializedValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : v;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType && type.Namespace == "UnityEngine") return v;
            // A fresh empty event is returned, which drops the persistent listeners too, whereas
            // Unity's Instantiate keeps the persistent listeners and drops only the ones added at
            // run time.
            if (v is Events.UnityEvent) return Activator.CreateInstance(type); // listeners added at run time aren't copied
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(SerializedValue(arr.GetValue(i), map, depth), i);
                return copy;
            }
            if (v is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(SerializedValue(item, map, depth));
                return copy;
            }
            if (depth >= 10) return null; // the engine's nesting limit
            var member = Activator.CreateInstance(type, true);
            CopySerialized(v, member, map, depth + 1);
            return member;
        }

        private static void Remap(object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var v = f.GetValue(target);
                var nv = RemapValue(v, map, 0);
                if (!ReferenceEquals(v, nv)) f.SetValue(target, nv);
            }
        }

        private static object RemapValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 4) return v;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : v;
            var type = v.GetType();
            if (v is Delegate) return null; // events and callbacks aren't part of the copy
            if (v is Events.UnityEvent) return Activator.CreateInstance(type); // nor are listeners added at run time
            if (v is Array arr)
            {
                var et = type.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return arr.Clone();
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(RemapValue(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return Activator.CreateInstance(type, v); // own copy, so the copy's changes stay its own
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type, v);
                for (int i = 0; i < copy.Count; i++) copy[i] = RemapValue(copy[i], map, depth + 1);
                return copy;
            }
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace != "UnityEngine")
            {
                object boxed = System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(v); // a fresh box
                bool changed = false;
                foreach (var f in Fields(type))
                {
                    var fv = f.GetValue(boxed);
                    var nfv = RemapValue(fv, map, depth + 1);
                    if (!ReferenceEquals(fv, nfv)) { f.SetValue(boxed, nfv); changed = true; }
                }
                return changed ? boxed : v;
            }
            return v;
        }
    }
}
