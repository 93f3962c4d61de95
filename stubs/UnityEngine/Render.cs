// Stand-in for the engine's rendering, audio and physics side (UnityEngine): textures, materials,
// meshes, renderers, particles, audio, cameras, GL and fog settings. These keep the values they are
// given and draw, play and collide nothing.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, RGBA = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        byte[] m_data;

        public Texture2D(int width, int height) { m_width = width; m_height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored; Unity uses them to pick the pixel layout
        /// and whether mipmaps exist.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        // Keeps the bytes and reads the size from the image header (PNG, or a JPEG frame marker).
        public bool LoadImage(byte[] data) {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
                m_width = BigEndian(data, 16); m_height = BigEndian(data, 20);
            } else if (data[0] == 0xFF && data[1] == 0xD8) {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF && !(data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)) i += 2 + ((data[i + 2] << 8) | data[i + 3]);
                if (i + 9 >= data.Length || data[i] != 0xFF) return false;
                m_height = (data[i + 5] << 8) | data[i + 6]; m_width = (data[i + 7] << 8) | data[i + 8];
            } else {
                return false;
            }
            m_data = data;
            m_pixels = null;
            return true;
        }

        static int BigEndian(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }

        public void SetPixel(int x, int y, Color color) {
            // Coordinates outside the texture are dropped; Unity instead clamps or repeats them
            // according to the wrap mode.
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            // LoadImage never decodes pixels, so the first SetPixel starts from a blank buffer
            // rather than from the loaded image, unlike Unity.
            if (m_pixels == null) m_pixels = new Color[m_width * m_height];
            m_pixels[y * m_width + x] = color;
        }

        public void Apply() { }

        // The loaded PNG as it was, or the pixels (unset ones transparent) as a new PNG.
        public byte[] EncodeToPNG() {
            if (m_pixels == null && m_data != null && m_data[0] == 0x89) return (byte[])m_data.Clone();
            var raw = new System.IO.MemoryStream();
            for (int y = m_height - 1; y >= 0; y--) {
                raw.WriteByte(0);
                for (int x = 0; x < m_width; x++) {
                    // A loaded JPEG with no pixels set encodes here as a fully transparent image;
                    // Unity would encode the decoded picture.
                    Color32 c = m_pixels == null ? new Color32(0, 0, 0, 0) : (Color32)m_pixels[y * m_width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new System.IO.MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", new byte[] { (byte)(m_width >> 24), (byte)(m_width >> 16), (byte)(m_width >> 8), (byte)m_width,
                (byte)(m_height >> 24), (byte)(m_height >> 16), (byte)(m_height >> 8), (byte)m_height, 8, 6, 0, 0, 0 });
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(System.IO.Stream s, string type, byte[] data) {
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1)); }
            crc = ~crc;
            int n = data.Length;
            s.Write(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }, 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        internal Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Color color = Color.white;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) {
            shader = source.shader; mainTexture = source.mainTexture; mainTextureScale = source.mainTextureScale; color = source.color; m_name = source.m_name;
        }

        /// <summary>
        /// Binds nothing and always reports success.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Sprite : Object
    {
        internal Texture2D m_texture;
        internal Rect m_rect;
        internal Vector2 m_pivot;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
            return new Sprite { m_texture = texture, m_rect = rect, m_pivot = pivot, m_name = texture == null ? "" : texture.name };
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector2[] m_uv, m_uv2;
        Color[] m_colors;
        Vector4[] m_tangents;

        // Arrays are copied in and out, as the engine does.
        public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_uv2); } set { m_uv2 = Copy(value); } }
        public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_tangents); } set { m_tangents = Copy(value); } }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        internal static Mesh MakeQuad() {
            return new Mesh {
                m_name = "Quad",
                m_vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0) },
                m_uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) }
            };
        }

        internal Mesh Copy() { var m = (Mesh)ShallowCopy(); m.m_name = m_name + " Instance"; return m; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool m_own;

        // The first read hands back this filter's own copy of the shared mesh.
        public Mesh mesh {
            get {
                if (!m_own) { sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy(); m_own = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; m_own = true; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool m_own;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public bool useLightProbes = true;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage = Rendering.ReflectionProbeUsage.BlendProbes;

        // The first read hands back this renderer's own copy of the shared material.
        public Material material {
            get {
                if (!m_own) { sharedMaterial = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial); m_own = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_own = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class MeshCollider : Collider { }

    public class ParticleSystem : Component
    {
        internal bool m_emitting = true, m_playing;
        internal float m_time;
        public float duration = 5f;

        public struct EmissionModule
        {
            internal ParticleSystem m_ps;
            public bool enabled { get { return m_ps.m_emitting; } set { m_ps.m_emitting = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule { m_ps = this }; } }
        public void Play() { m_playing = true; }

        public void Simulate(float t, bool withChildren, bool restart) {
            if (restart) m_time = 0;
            m_time += t;
            m_playing = false;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public bool loop;
        internal bool m_playing;

        public void Play() { m_playing = true; }
        /// <summary>
        /// Both overloads ignore the clip and play nothing; Unity plays the clip once on this
        /// source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        // The enabled camera tagged "MainCamera", as in the engine.
        public static Camera main {
            get {
                var go = Scene.First(g => g.tag == "MainCamera" && g.Find(typeof(Camera)) is Camera c && c.enabled);
                return go == null ? null : (Camera)go.Find(typeof(Camera));
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // Orthographic projection of a world point to screen pixels, origin at the bottom left.
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographicSize, w = h * aspect;
            return new Vector3((local.x / w * .5f + .5f) * Screen.width, (local.y / h * .5f + .5f) * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            float h = orthographicSize, w = h * aspect;
            var local = new Vector3((position.x / Screen.width - .5f) * 2 * w, (position.y / Screen.height - .5f) * 2 * h, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public static class GL
    {
        public const int LINES = 1, QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    // A fixed set of quality levels, the highest in use.
    public static class QualitySettings
    {
        public static string[] names { get { return new[] { "Low", "Medium", "High" }; } }
        public static int GetQualityLevel() { return 2; }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static float fogStartDistance, fogEndDistance = 300f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}
