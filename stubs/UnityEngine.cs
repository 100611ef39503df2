// Stand-in for the Unity engine (UnityEngine), which no registry serves and which is not rebuilt:
// value math, a GameObject/Component tree with Unity's messages and destroyed-equals-null, an
// immediate-mode GUI that records what is drawn, and Input/Time/Screen/Application state that the
// host sets. Poses are kept in world space (a child does not follow its parent) and a BoxCollider
// is axis-aligned. Only the members the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 up => new Vector2(0f, 1f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : default;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
        public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.x / f, a.y / f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : default;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public string ToString(string format) => "(" + string.Join(", ", new[] { x, y, z }.Select(v => v.ToString(format, CultureInfo.InvariantCulture))) + ")";
        public override string ToString() => ToString("F2");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>The shortest rotation that turns from onto to; opposite vectors turn half way round an axis across from.</summary>
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Vector3 a = from.normalized, b = to.normalized;
            float d = Vector3.Dot(a, b);
            if (d < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(a, new Vector3(1f, 0f, 0f));
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(a, Vector3.up);
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0f);
            }
            Vector3 c = Vector3.Cross(a, b);
            float n = MathF.Sqrt(c.sqrMagnitude + (1f + d) * (1f + d));
            return new Quaternion(c.x / n, c.y / n, c.z / n, (1f + d) / n);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 180f / MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Asin(float f) => MathF.Asin(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
    }

    public static class ColorUtility
    {
        /// <summary>Parses #RGB, #RRGGBB and #RRGGBBAA; anything else is refused.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (htmlString == null || !htmlString.StartsWith("#")) return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !hex.All(Uri.IsHexDigit)) return false;
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }

        public static string ToHtmlStringRGBA(Color c) =>
            string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(f => ((int)MathF.Round(Mathf.Clamp01(f) * 255f)).ToString("X2")));
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// <summary>Only the part a GUI matrix uses: a 2D affine map of x and y.</summary>
    public struct Matrix4x4
    {
        public float m00, m01, m03, m10, m11, m13;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f };
        public Vector3 MultiplyPoint(Vector3 p) => new Vector3(m00 * p.x + m01 * p.y + m03, m10 * p.x + m11 * p.y + m13, p.z);
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4
        {
            m00 = a.m00 * b.m00 + a.m01 * b.m10, m01 = a.m00 * b.m01 + a.m01 * b.m11, m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m03,
            m10 = a.m10 * b.m00 + a.m11 * b.m10, m11 = a.m10 * b.m01 + a.m11 * b.m11, m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m13,
        };
    }

    public enum KeyCode { None, Mouse0, Mouse1, Mouse2, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }
    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English }
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 }
    public enum TextAnchor { MiddleLeft }
    public enum TextClipping { Overflow }
    public enum QueryTriggerInteraction { Ignore }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Nothing to do: the stand-in has no scene loads.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.live.Cast<Object>().Concat(GameObject.live.SelectMany(g => g.components)).OfType<T>().ToArray();

        /// <summary>Destroys at once: a component gets OnDestroy and leaves its object; an object takes its children and components with it.</summary>
        public static void Destroy(Object obj)
        {
            // Unity puts off the actual destruction until the end of the current frame, while this
            // stub destroys at once, so the object reads as null right away.
            if (!Alive(obj)) return;
            if (obj is Component c)
            {
                c.Call("OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            var go = (GameObject)obj;
            foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
            foreach (Component part in go.components.ToArray()) if (!(part is Transform)) Destroy(part);
            go.transform.SetParent(null);
            go.transform.destroyed = go.destroyed = true;
            GameObject.live.Remove(go);
        }

        /// <summary>Clones a GameObject tree with its components and their fields; a field that points into the tree points into the clone.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var made = new List<Component>();
            GameObject copy = CloneTree((GameObject)(Object)original, parent, map, made);
            foreach (Component c in made)
            {
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object clone)) f.SetValue(c, clone);
                    }
                }
            }
            foreach (Component c in made) c.Call("Awake");
            return (T)(Object)copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> made)
        {
            var go = new GameObject(source.name) { layer = source.layer, hideFlags = source.hideFlags };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.SetParent(parent);
            go.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)c.MemberwiseClone();
                go.components.Add(copy);
                map[c] = copy;
                made.Add(copy);
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map, made);
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public int layer { get; set; }
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            live.Add(this);
        }

        /// <summary>Adds the component and runs its Awake.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T));
            c.gameObject = this;
            components.Add(c);
            c.Call("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components).OfType<T>().ToArray();

        /// <summary>Calls the named method on every enabled behaviour of this object; the host's frame loop runs Update and OnGUI with it.</summary>
        public void SendMessage(string methodName)
        {
            // A message nothing answers is skipped without a word here, while Unity's SendMessage,
            // by its default option, logs an error for a missing receiver.
            foreach (Behaviour b in components.OfType<Behaviour>().ToArray())
            {
                if (b.enabled && !b.destroyed) b.Call(methodName);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Call(string method)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            if (!(parent is null)) parent.children.Remove(this);
            parent = newParent;
            if (!(newParent is null)) newParent.children.Add(this);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>Finds a descendant by a slash-separated path of child names.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));
    }

    /// <summary>A pinhole camera with a 60° vertical field of view; screen y grows upwards.</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity's Camera.main is the first enabled camera tagged MainCamera; this stub takes the
        /// first enabled camera of any tag.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            // The field of view is fixed at 60°, where Unity reads the camera's fieldOfView.
            float focal = Screen.height * 0.5f / MathF.Tan(30f * Mathf.Deg2Rad);
            return new Vector3(Screen.width * 0.5f + p.x / p.z * focal, Screen.height * 0.5f + p.y / p.z * focal, p.z);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
    }

    public class Renderer : Component
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.colors = new Dictionary<string, Color>(colors);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => colors = new Dictionary<string, Color>(properties.colors);
    }

    public class Animator : Behaviour { }
    public class Rigidbody : Component { }
    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1f, 1f, 1f);

        /// <summary>Slab test of a ray against the box centred on the transform; a ray that starts inside hits nothing.</summary>
        internal bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            float near = 0f, far = maxDistance;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float lo = (transform.position[i] - size[i] * 0.5f - origin[i]) / direction[i];
                float hi = (transform.position[i] + size[i] * 0.5f - origin[i]) / direction[i];
                if (lo > hi) (lo, hi) = (hi, lo);
                if (lo > near) { near = lo; axis = i; }
                if (hi < far) far = hi;
                if (near > far) return false;
            }
            if (axis < 0) return false;
            float side = -MathF.Sign(direction[axis]);
            hit.normal = axis == 0 ? new Vector3(side, 0f, 0f) : axis == 1 ? new Vector3(0f, side, 0f) : new Vector3(0f, 0f, side);
            hit.point = origin + direction * near;
            hit.distance = near;
            hit.collider = this;
            return true;
        }
    }

    public static class Input
    {
        /// <summary>The keys that went down this frame; the host fills and clears it.</summary>
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Time
    {
        /// <summary>
        /// Settable so the host can move time forward; in Unity it is read-only.
        /// </summary>
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920x1080 unless the host sets them; Unity's values are read-only and follow
        /// the window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Only Chinese as the UI language gives ChineseSimplified and everything else gives
        /// English, where Unity tells many languages apart.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } =
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? SystemLanguage.ChineseSimplified : SystemLanguage.English;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        /// <summary>Nothing to upload: the stand-in has no GPU.</summary>
        public void Apply() { }
    }

    public sealed class Font : Object
    {
        /// <summary>The stand-in has no font files: the font only carries the first name asked for.</summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font { name = fontnames[0] };
    }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public sealed class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public int fontSize = 13;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public bool richText, wordWrap;
        public TextClipping clipping;
        public TextAnchor alignment;
        public Font font;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            padding = other.padding;
            richText = other.richText;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
            alignment = other.alignment;
            font = other.font;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        /// <summary>Estimates the text's size: a Latin character is about half the font size wide, any other a full one.</summary>
        public Vector2 CalcSize(GUIContent content) =>
            new Vector2(content.text.Sum(c => c < 0x2E80 ? fontSize * 0.55f : fontSize) + padding.left + padding.right, fontSize * 1.25f);
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    /// <summary>What one GUI call drew: a texture or a label's text, with the GUI colour and matrix in force.</summary>
    public sealed record Drawing(Rect Rect, Texture Texture, string Text, Color Color, Matrix4x4 Matrix);

    public static class GUI
    {
        /// <summary>Every draw since the host last cleared it, in order.</summary>
        public static readonly List<Drawing> drawn = new List<Drawing>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();
        public static void DrawTexture(Rect position, Texture image) => drawn.Add(new Drawing(position, image, null, color, matrix));
        /// <summary>
        /// The style is not recorded: font, size, alignment and text colour are dropped, and only
        /// GUI.color and GUI.matrix are kept.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(new Drawing(position, null, text, color, matrix));
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            float c = MathF.Cos(angle * Mathf.Deg2Rad), s = MathF.Sin(angle * Mathf.Deg2Rad);
            var turn = new Matrix4x4
            {
                m00 = c, m01 = -s, m03 = pivotPoint.x - c * pivotPoint.x + s * pivotPoint.y,
                m10 = s, m11 = c, m13 = pivotPoint.y - s * pivotPoint.x - c * pivotPoint.y,
            };
            GUI.matrix = turn * GUI.matrix;
        }
    }
}
