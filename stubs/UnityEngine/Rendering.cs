// Stand-in for Unity engine: renderers, materials, textures, cameras, GUI textures, text meshes, particles and quality/render settings keep what is set; nothing is drawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>Every shader is in the build: one Shader per name, null only for a null or empty name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader shader;
            if (!found.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                found[name] = shader;
            }
            return shader;
        }

        internal static void ResetStandIn()
        {
            found.Clear();
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Nothing is drawn: the bytes are an empty JPEG (start and end markers only).</summary>
        public byte[] EncodeToJPG()
        {
            return new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
        }
    }

    /// <summary>Colours by property name ("_Color" is color), textures by name ("_MainTex" is mainTexture), keywords.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, Color> pair in source.colors) colors[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, Texture> pair in source.textures) textures[pair.Key] = pair.Value;
            keywords.UnionWith(source.keywords);
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name) // stand-in only (src only sets colours)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : new Color(0, 0, 0, 0);
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name) // stand-in only (src only sets textures)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }
    }

    /// <summary>
    /// sharedMaterial is the assigned material. Reading material makes the renderer its own copy of
    /// it (a new material when none is assigned) unless it already uses its own; an instantiated
    /// renderer shares the original's material until it reads material.
    /// </summary>
    public class Renderer : Component
    {
        // The copy each renderer made for itself, kept outside the component so Instantiate does not
        // hand it to the clone as its own.
        static readonly ConditionalWeakTable<Renderer, Material> ownCopies = new ConditionalWeakTable<Renderer, Material>();

        Material assigned;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return assigned; }
            set { assigned = value; }
        }

        public Material material
        {
            get
            {
                Material own;
                if (assigned == null || !ownCopies.TryGetValue(this, out own) || !ReferenceEquals(own, assigned))
                {
                    assigned = assigned != null ? new Material(assigned) : new Material((Shader)null);
                    ownCopies.AddOrUpdate(this, assigned);
                }
                return assigned;
            }
            set
            {
                assigned = value;
                if (value != null) ownCopies.AddOrUpdate(this, value);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// Camera.main is the first enabled camera on an active GameObject tagged "MainCamera".
    /// The camera looks along its transform's forward; screen (0,0) is the bottom left of
    /// Screen.width x Screen.height, and a screen point's z is the distance in front of the camera.
    /// Perspective cameras use fieldOfView (vertical, degrees), orthographic ones orthographicSize
    /// (half the view height).
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public float[] layerCullDistances { get; set; } = new float[32];

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                        return c;
                }
                return null;
            }
        }

        float Aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
        }

        // Half the view height and width at distance z in front of the camera.
        void HalfView(float z, out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            halfWidth = halfHeight * Aspect;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfWidth, halfHeight;
            HalfView(position.z, out halfWidth, out halfHeight);
            float nx = Screen.width > 0 ? position.x / Screen.width * 2f - 1f : 0f;
            float ny = Screen.height > 0 ? position.y / Screen.height * 2f - 1f : 0f;
            Vector3 local = new Vector3(nx * halfWidth, ny * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfWidth, halfHeight;
            HalfView(local.z, out halfWidth, out halfHeight);
            float nx = halfWidth != 0 ? local.x / halfWidth : 0f;
            float ny = halfHeight != 0 ? local.y / halfHeight : 0f;
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    /// <summary>
    /// Screen rectangle, as the legacy GUI places it: the transform's position and scale are fractions
    /// of the screen (position is the centre of the scaled part), and pixelInset is added in pixels:
    /// x = position.x * Screen.width - scale.x * Screen.width / 2 + pixelInset.x,
    /// width = scale.x * Screen.width + pixelInset.width (y and height likewise with Screen.height).
    /// HitTest answers whether the screen point lies in that rectangle (edges included).
    /// </summary>
    public class GUITexture : Behaviour
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset { get; set; }

        public bool HitTest(Vector3 screenPosition)
        {
            Vector3 p = transform.position;
            Vector3 s = transform.localScale;
            Rect inset = pixelInset;
            float w = Screen.width, h = Screen.height;
            float x = p.x * w - s.x * w * 0.5f + inset.x;
            float y = p.y * h - s.y * h * 0.5f + inset.y;
            float width = s.x * w + inset.width;
            float height = s.y * h + inset.height;
            return screenPosition.x >= x && screenPosition.x <= x + width
                && screenPosition.y >= y && screenPosition.y <= y + height;
        }
    }

    public class LensFlare : Behaviour
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
    }

    /// <summary>Play/Stop set isPlaying; Emit adds to particleCount (particles never die here).</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Emit(int count)
        {
            particleCount += count;
        }
    }

    public class ParticleEmitter : Component
    {
    }

    public static class QualitySettings
    {
        static int level;

        public static int antiAliasing { get; set; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = index;
        }

        public static int GetQualityLevel() // stand-in only (src only sets the level)
        {
            return level;
        }

        internal static void ResetStandIn()
        {
            level = 0;
            antiAliasing = 0;
        }
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; } = 0.01f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        internal static void ResetStandIn()
        {
            fogDensity = 0.01f;
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        }
    }

    /// <summary>Nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        internal static void ResetStandIn()
        {
            color = Color.white;
        }
    }
}

namespace UnityEngine.UI
{
}
