// Stand-in for the game engine (UnityEngine): camera, renderers, meshes, materials, textures,
// sprites, physics, audio, GUI and UI. It draws nothing: a renderer is visible when it is
// enabled, active and in a camera's view. Only what the plug-in and its tests call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first live camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.live && cam.gameObject.tag == "MainCamera") return cam;
                return null;
            }
        }

        /// <summary>
        /// Always the whole screen here; in Unity, pixelRect follows the camera's viewport rect,
        /// which can cover only part of the screen.
        /// </summary>
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

        private float Focal { get { return Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f); } }

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(Screen.width / 2f + p.x * Focal / p.z, Screen.height / 2f + p.y * Focal / p.z, p.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var dir = new Vector3((pos.x - Screen.width / 2f) / Focal, (pos.y - Screen.height / 2f) / Focal, 1f);
            return new Ray(transform.position, transform.rotation * dir);
        }

        internal bool Sees(Bounds b)
        {
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            var inFront = false;
            for (var i = 0; i < 8; i++)
            {
                var s = WorldToScreenPoint(b.Corner(i));
                if (s.z <= 0) continue;
                inFront = true;
                xMin = Math.Min(xMin, s.x); xMax = Math.Max(xMax, s.x);
                yMin = Math.Min(yMin, s.y); yMax = Math.Max(yMax, s.y);
            }
            return inFront && xMax >= 0 && xMin <= Screen.width && yMax >= 0 && yMin <= Screen.height;
        }
    }

    public class Renderer : Component
    {
        private Material _shared, _instance;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get { return _shared; } set { _shared = value; } }

        /// <summary>Makes an instance of the shared material once, and makes it the shared one.</summary>
        public Material material
        {
            get
            {
                if (_shared != null && !ReferenceEquals(_shared, _instance))
                    _shared = _instance = new Material(_shared) { name = _shared.name + " (Instance)" };
                return _shared;
            }
            set { _shared = _instance = value; }
        }

        /// <summary>
        /// Only one material here, while Unity returns instances of every material on the renderer.
        /// </summary>
        public Material[] materials { get { return new[] { material }; } }

        /// <summary>
        /// Here it is true when the renderer is enabled and active and a live camera has a bound
        /// corner in front of it whose projected box meets the screen, with no clip planes or
        /// occlusion. Unity instead reports whether any camera rendered it, the scene view
        /// included.
        /// </summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.live && cam.Sees(bounds)) return true;
                return false;
            }
        }

        public Bounds bounds { get { return WorldBounds(transform, LocalBounds); } }

        internal virtual Bounds LocalBounds { get { return new Bounds(); } }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            var b = new Bounds(t.TransformPoint(local.Corner(0)), Vector3.zero);
            for (var i = 1; i < 8; i++) b.Encapsulate(t.TransformPoint(local.Corner(i)));
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public bool flipX, flipY;

        internal override void OnAttach() { sharedMaterial = new Material(new Shader { name = "Sprites/Default" }) { name = "Sprites-Default" }; }
        internal override Bounds LocalBounds { get { return sprite != null ? sprite.bounds : new Bounds(); } }
    }

    public class MeshFilter : Component
    {
        private Mesh _instance;

        public Mesh sharedMesh;

        /// <summary>Makes a copy named "&lt;name&gt; Instance" once, and makes it the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !ReferenceEquals(sharedMesh, _instance))
                    sharedMesh = _instance = new Mesh(sharedMesh);
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These are fields here, so callers share the arrays and can edit them in place; Unity's
        /// mesh properties return copies and take effect only when assigned.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public int[] triangles = new int[0];

        public Mesh() { }

        internal Mesh(Mesh source)
        {
            name = source.name + " Instance";
            vertices = (Vector3[])source.vertices.Clone();
            normals = (Vector3[])source.normals.Clone();
            triangles = (int[])source.triangles.Clone();
        }

        /// <summary>
        /// Always true here; in Unity it is false for meshes imported without read/write access.
        /// </summary>
        public bool isReadable { get { return true; } }

        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never null here, whatever the name; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one;

        public Material(Shader shader) { this.shader = shader; name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            _tags = new Dictionary<string, string>(source._tags);
            _floats = new Dictionary<string, float>(source._floats);
            _keywords = new HashSet<string>(source._keywords);
        }

        /// <summary>The shader's tags; a material can override them.</summary>
        public string GetTag(string tag, bool searchFallbacks) { string v; return _tags.TryGetValue(tag, out v) ? v : ""; }
        /// <summary>
        /// Here GetTag sees only the tags set through this method and ignores searchFallbacks;
        /// Unity's GetTag also returns the tags the shader declares.
        /// </summary>
        public void SetOverrideTag(string tag, string val) { _tags[tag] = val; }

        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { float v; return _floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
    }

    /// <summary>Pixels row by row from the bottom, as the engine keeps them.</summary>
    public class Texture2D : Texture
    {
        private readonly int _width, _height;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored here, so LoadRawTextureData always reads
        /// RGBA32 bytes; Unity decodes the data by the texture's format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            _pixels = new Color[width * height];
        }

        public override int width { get { return _width; } }
        public override int height { get { return _height; } }

        public void SetPixel(int x, int y, Color color) { _pixels[y * _width + x] = color; }
        public Color GetPixel(int x, int y) { return _pixels[y * _width + x]; }
        public void SetPixels(Color[] colors) { Array.Copy(colors, _pixels, _pixels.Length); }

        /// <summary>RGBA32 bytes, four a pixel.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            for (var i = 0; i < _pixels.Length; i++)
                _pixels[i] = new Color(data[i * 4] / 255f, data[i * 4 + 1] / 255f, data[i * 4 + 2] / 255f, data[i * 4 + 3] / 255f);
        }

        /// <summary>
        /// Empty here, and set pixels can be read back at once; in Unity, Apply uploads the changes
        /// to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's bottom left.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                return new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0),
                    new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
            }
        }

        /// <summary>The pivot is given from 0 to 1 of the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public enum PrimitiveType { Cube = 3, Plane = 4, Quad = 5 }

    internal static class Primitives
    {
        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = type == PrimitiveType.Cube ? Cube() : Flat(type == PrimitiveType.Quad);
            mesh.name = type.ToString();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader { name = "Standard" }) { name = "Default-Material" };
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>();
            return go;
        }

        /// <summary>A 1x1 quad facing -z, or a 10x10 plane facing +y. Front faces wind clockwise.</summary>
        private static Mesh Flat(bool quad)
        {
            var n = quad ? new Vector3(0, 0, -1) : Vector3.up;
            Func<float, float, Vector3> v = (a, b) => quad ? new Vector3(a * 0.5f, b * 0.5f, 0) : new Vector3(a * 5, 0, b * 5);
            return new Mesh
            {
                vertices = new[] { v(-1, -1), v(1, -1), v(-1, 1), v(1, 1) },
                normals = new[] { n, n, n, n },
                triangles = quad ? new[] { 0, 3, 1, 3, 0, 2 } : new[] { 0, 2, 3, 0, 3, 1 },
            };
        }

        private static Mesh Cube()
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            var faces = new[] { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };
            foreach (var n in faces)
            {
                var u = Math.Abs(n.y) > 0 ? Vector3.right : Vector3.up;
                var w = Vector3.Cross(u, n);
                var i = vertices.Count;
                vertices.AddRange(new[] { (n - u - w) * 0.5f, (n - u + w) * 0.5f, (n + u + w) * 0.5f, (n + u - w) * 0.5f });
                normals.AddRange(new[] { n, n, n, n });
                triangles.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            return new Mesh { vertices = vertices.ToArray(), normals = normals.ToArray(), triangles = triangles.ToArray() };
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>Distance along the ray to the first front face hit, or a negative number.</summary>
        internal virtual float Intersect(Ray ray) { return -1; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>Sized to the renderer's bounds, as the engine does.</summary>
        internal override void OnAttach()
        {
            var r = GetComponent<Renderer>();
            if (r == null || r.LocalBounds.size == Vector3.zero) return;
            center = r.LocalBounds.center;
            size = r.LocalBounds.size;
        }

        internal override float Intersect(Ray ray)
        {
            var o = transform.InverseTransformPoint(ray.origin);
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tMin = float.MinValue, tMax = float.MaxValue;
            for (var a = 0; a < 3; a++)
            {
                float lo = center[a] - size[a] / 2, hi = center[a] + size[a] / 2;
                if (Math.Abs(d[a]) < 1e-9f)
                {
                    if (o[a] < lo || o[a] > hi) return -1;
                    continue;
                }
                float t1 = (lo - o[a]) / d[a], t2 = (hi - o[a]) / d[a];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            return tMin <= tMax && tMin >= 0 ? tMin : -1;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override void OnAttach()
        {
            var f = GetComponent<MeshFilter>();
            if (f != null) sharedMesh = f.sharedMesh;
        }

        internal override float Intersect(Ray ray)
        {
            var best = -1f;
            if (sharedMesh == null) return best;
            var t = sharedMesh.triangles;
            for (var i = 0; i + 2 < t.Length; i += 3)
            {
                var a = transform.TransformPoint(sharedMesh.vertices[t[i]]);
                var e1 = transform.TransformPoint(sharedMesh.vertices[t[i + 1]]) - a;
                var e2 = transform.TransformPoint(sharedMesh.vertices[t[i + 2]]) - a;
                if (Vector3.Dot(Vector3.Cross(e1, e2), ray.direction) >= 0) continue;
                var p = Vector3.Cross(ray.direction, e2);
                var det = Vector3.Dot(e1, p);
                var s = ray.origin - a;
                var u = Vector3.Dot(s, p) / det;
                var q = Vector3.Cross(s, e1);
                var v = Vector3.Dot(ray.direction, q) / det;
                var dist = Vector3.Dot(e2, q) / det;
                if (u >= 0 && v >= 0 && u + v <= 1 && dist >= 0 && (best < 0 || dist < best)) best = dist;
            }
            return best;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var d = c.Intersect(ray);
                if (d >= 0 && d <= maxDistance && d < hitInfo.distance)
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
            }
            return hitInfo.collider != null;
        }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// Fixed here; in Unity it is the output device's rate.
        /// </summary>
        public static int outputSampleRate { get { return 48000; } }
    }

    public class AudioSource : Behaviour
    {
        internal float[] output = new float[0];

        public float spatialBlend;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Here this only sets the flag. Nothing is played or mixed, and GetOutputData returns
        /// whatever was put in output, unlike Unity, which starts the clip.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        /// <summary>The last buffer this source played, one channel of it.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            for (var i = 0; i < samples.Length; i++)
                samples[i] = i * 2 + channel < output.Length ? output[i * 2 + channel] : 0f;
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;
        public int fontSize;
    }

    /// <summary>Keeps what OnGUI drew in the last frame, so that it can be read.</summary>
    public static class GUI
    {
        public sealed class Drawing
        {
            public Rect rect;
            public string text;
            public Texture texture;
            public Color color;
        }

        public static readonly List<Drawing> drawn = new List<Drawing>();
        public static int depth;
        public static Color color = Color.white;

        /// <summary>
        /// Box only records the call here and ignores style; in Unity it draws and may only be
        /// called from OnGUI.
        /// </summary>
        public static void Box(Rect position, string text, GUIStyle style) { drawn.Add(new Drawing { rect = position, text = text, color = color }); }
        public static void DrawTexture(Rect position, Texture image) { drawn.Add(new Drawing { rect = position, texture = image, color = color }); }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        private static readonly Material defaultMaterial = new Material(new Shader { name = "UI/Default" }) { name = "Default UI Material" };
        private Material _material;

        public Color color = Color.white;
        public Material material { get { return _material ?? defaultMaterial; } set { _material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour { }
}
