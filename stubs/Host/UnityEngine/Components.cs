// Stand-in for UnityEngine (not the real library): renderers, materials, textures, meshes, animator, particles, camera, physics parts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        // Any shader name is found (a blank shader of that name): there is no renderer.
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s) || !s) found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        internal static string NameOf(int id) => ids.FirstOrDefault(p => p.Value == id).Key;
    }

    // Named properties, kept so callers read back what they wrote.
    public class Material : Object
    {
        private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.props);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        private T Get<T>(string n, T fallback) => props.TryGetValue(n, out var v) && v is T t ? t : fallback;
        /// <summary>
        /// Here a property counts only once something has set it on this material. Unity's
        /// HasProperty asks whether the material's shader declares it.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id) ?? "");
        public void SetColor(string n, Color c) => props[n] = c;
        public void SetColor(int id, Color c) => SetColor(Shader.NameOf(id), c);
        public Color GetColor(string n) => Get(n, Color.white);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetFloat(string n, float f) => props[n] = f;
        public void SetFloat(int id, float f) => SetFloat(Shader.NameOf(id), f);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> props = new Dictionary<int, object>();
        public void Clear() => props.Clear();
        public void SetFloat(int id, float f) => props[id] = f;
        public void SetFloat(string n, float f) => SetFloat(Shader.PropertyToID(n), f);
        public float GetFloat(int id) => props.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetColor(int id, Color c) => props[id] = c;
        public void SetColor(string n, Color c) => SetColor(Shader.PropertyToID(n), c);
        public Color GetColor(int id) => props.TryGetValue(id, out var v) && v is Color c ? c : Color.clear;
        internal void CopyFrom(MaterialPropertyBlock o) { props.Clear(); foreach (var p in o.props) props[p.Key] = p.Value; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    // Pixels are really stored, so what is drawn can be read back.
    public class Texture2D : Texture
    {
        private Color[] pixels;
        private static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = Enumerable.Repeat(new Color(1f, 1f, 1f, 1f), width * height).ToArray();
        }

        public TextureFormat format { get; }
        public static Texture2D whiteTexture => white ? white : (white = new Texture2D(4, 4) { name = "UnityWhite" });
        /// <summary>
        /// Coordinates outside the texture are dropped here. Unity instead clamps or repeats them
        /// according to the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        /// <summary>
        /// Does nothing in this stub. In Unity, Apply uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// Release and Create do nothing here, and Create always reports success. In Unity they
        /// free and make the texture's GPU surface.
        /// </summary>
        public void Release() { }
        public bool Create() => true;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        /// <summary>
        /// pixelsPerUnit is ignored in this stub. Unity uses it to size the sprite in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture ? texture.name : "" };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public void RecalculateBounds() { } // nothing reads bounds: there is no renderer or culling
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Returns the shared mesh itself. Unity's mesh getter makes a copy for this filter on
        /// first use, so edits don't reach other users of the shared mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        private Material[] mats = new Material[0];
        private readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; else mats = (Material[])mats.Clone(); mats[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])(value ?? new Material[0]).Clone(); }
        /// <summary>
        /// Returns and sets the shared material itself. Unity's material getter gives this renderer
        /// its own copy, so changes here reach every renderer that shares the material.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        public void SetPropertyBlock(MaterialPropertyBlock b) => SetPropertyBlock(b, -1);
        public void SetPropertyBlock(MaterialPropertyBlock b, int index)
        {
            var copy = new MaterialPropertyBlock();
            if (b != null) copy.CopyFrom(b);
            blocks[index] = copy;
        }
        public void GetPropertyBlock(MaterialPropertyBlock b) => GetPropertyBlock(b, -1);
        public void GetPropertyBlock(MaterialPropertyBlock b, int index)
        {
            if (blocks.TryGetValue(index, out var s)) b.CopyFrom(s);
            else b.Clear();
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 p) => points[index] = p;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    // No particles are simulated; the play state and the module settings are kept.
    public class ParticleSystem : Component
    {
        private bool playing;
        private float playStart;
        internal bool hostPlayOnAwake = true, hostLoop = true, hostEmission = true;
        internal float hostDuration = 5f, hostSimulationSpeed = 1f, hostStartLifetime = 5f;
        internal ParticleSystemScalingMode hostScalingMode = ParticleSystemScalingMode.Local;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => playing && (hostLoop || (Time.time - playStart) * hostSimulationSpeed < hostDuration + hostStartLifetime);

        private IEnumerable<ParticleSystem> Family(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Family(withChildren)) { p.playing = true; p.playStart = Time.time; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Family(withChildren)) p.playing = false;
        }
        public void Pause(bool withChildren = true) { foreach (var p in Family(withChildren)) p.playing = false; }
        public void Clear(bool withChildren = true) { }
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { }

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public bool playOnAwake { get => ps.hostPlayOnAwake; set => ps.hostPlayOnAwake = value; }
            public bool loop { get => ps.hostLoop; set => ps.hostLoop = value; }
            public float duration { get => ps.hostDuration; set => ps.hostDuration = value; }
            public float simulationSpeed { get => ps.hostSimulationSpeed; set => ps.hostSimulationSpeed = value; }
            /// <summary>
            /// Only the constant survives the setter. A curve or a two-value range, which Unity's
            /// MinMaxCurve can hold, is reduced to its constant field.
            /// </summary>
            public MinMaxCurve startLifetime { get => ps.hostStartLifetime; set => ps.hostStartLifetime = value.constant; }
            public ParticleSystemScalingMode scalingMode { get => ps.hostScalingMode; set => ps.hostScalingMode = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.hostEmission; set => ps.hostEmission = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime, length, speed;
        public bool loop;
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    // No skeleton is posed. Parameters are kept; a state played on a layer advances with Time (its length is that of
    // the controller's clip of the state's name, else 1 s); transitions are instant. A blank animator has one layer.
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly Dictionary<int, (int hash, float start, float length)> layerStates = new Dictionary<int, (int, float, float)>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public string[] layerNames { get; set; } = new[] { "Base Layer" };
        public float speed { get; set; } = 1f;
        public int layerCount => layerNames.Length;

        public static int StringToHash(string name)
        {
            // A fixed string hash (FNV-1a), the same in every run.
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public int GetLayerIndex(string layerName) => Array.IndexOf(layerNames, layerName);
        public float GetLayerWeight(int layer) => layer >= 0 && layer < layerCount ? 1f : 0f;

        public bool HasState(int layer, int stateHash) =>
            layer >= 0 && layer < layerCount && (runtimeAnimatorController?.animationClips.Any(c => StringToHash(c.name) == stateHash) ?? false);

        private T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string n, float v) => values[StringToHash(n)] = v;
        public void SetFloat(int id, float v) => values[id] = v;
        public float GetFloat(string n) => Get<float>(StringToHash(n));
        public float GetFloat(int id) => Get<float>(id);
        public void SetBool(string n, bool v) => values[StringToHash(n)] = v;
        public void SetBool(int id, bool v) => values[id] = v;

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) => PlayInFixedTime(StringToHash(stateName), layer, fixedTime);
        public void PlayInFixedTime(int stateHash, int layer = -1, float fixedTime = 0f)
        {
            float length = runtimeAnimatorController?.animationClips.FirstOrDefault(c => StringToHash(c.name) == stateHash)?.length ?? 1f;
            layerStates[Math.Max(layer, 0)] = (stateHash, Time.time - fixedTime / Math.Max(speed, 1e-4f), length);
        }
        public void CrossFadeInFixedTime(string stateName, float duration, int layer = -1, float fixedTime = 0f) => PlayInFixedTime(stateName, layer, fixedTime);
        public void CrossFadeInFixedTime(int stateHash, float duration, int layer = -1, float fixedTime = 0f) => PlayInFixedTime(stateHash, layer, fixedTime);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            if (!layerStates.TryGetValue(layer, out var s)) return new AnimatorStateInfo { length = 1f, speed = 1f };
            return new AnimatorStateInfo
            {
                shortNameHash = s.hash,
                length = s.length,
                speed = speed,
                normalizedTime = (Time.time - s.start) * speed / Math.Max(s.length, 1e-4f),
            };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => default;
        public bool IsInTransition(int layer) => false;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);

        // Pinhole projection: x right, y up from the bottom-left pixel, z = depth along the view.
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = transform.InverseTransformPoint(world);
            var pr = pixelRect;
            float f = pr.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Mathf.Abs(v.z) < 1e-6f) return new Vector3(pr.center.x, pr.center.y, v.z);
            return new Vector3(pr.center.x + v.x / v.z * f, pr.center.y + v.y / v.z * f, v.z);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Nothing is drawn here. The call only records the screen rect, the texture and any
        /// material name through HostGui, and the source rect and the borders are ignored.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat = null) =>
            HostGui.Record($"texture {HostGui.R(screenRect)} {HostGui.N(texture)}" + (mat ? " material " + mat.name : ""));
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null) =>
            HostGui.Record($"texture {HostGui.R(screenRect)} {HostGui.N(texture)}" + (mat ? " material " + mat.name : ""));
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    /// <summary>
    /// Nothing moves a body by its velocity or applies gravity, unlike Unity's physics step.
    /// ProjectileController moves projectiles itself from this velocity.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }

    // The world is flat ground at y 0 on the world layer; the only other shapes a cast meets are sphere
    // colliders (the hurtboxes'). Hits come nearest first; a ray starting inside a sphere doesn't meet it.
    public static class Physics
    {
        private const int WorldLayer = 11;
        private static Collider ground;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(new Ray(origin, direction), maxDistance, layerMask);
            hit = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 o = ray.origin, d = ray.direction.normalized;
            if ((layerMask & 1 << WorldLayer) != 0 && d.y < 0f && o.y >= 0f && -o.y / d.y <= maxDistance)
            {
                if (!ground) ground = new GameObject("Ground") { layer = WorldLayer }.AddComponent<Collider>();
                hits.Add(new RaycastHit { point = o - d * (o.y / d.y), normal = Vector3.up, distance = -o.y / d.y, collider = ground });
            }
            foreach (var sphere in Object.FindObjectsOfType<SphereCollider>())
            {
                if (!sphere.enabled || (layerMask & 1 << sphere.gameObject.layer) == 0) continue;
                Vector3 center = sphere.transform.position + sphere.center, to = center - o;
                float along = Vector3.Dot(to, d), off = to.sqrMagnitude - along * along, r2 = sphere.radius * sphere.radius;
                if (to.sqrMagnitude <= r2 || along < 0f || off > r2) continue;
                float distance = along - Mathf.Sqrt(r2 - off);
                if (distance <= maxDistance)
                    hits.Add(new RaycastHit { point = o + d * distance, normal = (o + d * distance - center).normalized, distance = distance, collider = sphere });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }

    // Blank assets named after what was asked; a missing file gives null.
    public class AssetBundle : Object
    {
        private readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static AssetBundle LoadFromFile(string path) =>
            System.IO.File.Exists(path) ? new AssetBundle { name = System.IO.Path.GetFileName(path) } : null;

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type)
        {
            if (loaded.TryGetValue((name, type), out var o) && o) return o;
            return loaded[(name, type)] = HostAssets.Blank(type, name);
        }
    }

    public static class HostAssets
    {
        // A blank object of the asked type (a GameObject asset for GameObject or a component type).
        public static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object)) return BundleAsset(name);
            if (typeof(Component).IsAssignableFrom(type))
                return BundleAsset(name).AddComponent(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            Object obj;
            if (type == typeof(Texture2D) || type == typeof(Texture)) obj = new Texture2D(4, 4);
            else if (type == typeof(Sprite)) obj = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Material)) obj = new Material(Shader.Find("Standard"));
            else if (type == typeof(Shader)) obj = new Shader();
            else if (type == typeof(RenderTexture)) obj = new RenderTexture(4, 4, 0);
            else obj = (Object)Activator.CreateInstance(type, true);
            obj.name = name;
            return obj;
        }

        // A prefab asset as a bundle holds it: its transforms can't be moved to another parent.
        private static GameObject BundleAsset(string name)
        {
            var go = HostFrame.NewAsset(name);
            go.hostBundleAsset = true;
            return go;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
