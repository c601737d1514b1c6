// Stand-in for the game engine's rendering types; nothing is drawn, they hold their values.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32, ARGB32, RGB24 }
    public enum LightType { Spot, Directional, Point }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> cache = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader, made once and cached, unlike Unity, which returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) =>
            cache.TryGetValue(name, out Shader s) ? s : cache[name] = Resources.Add(new Shader { name = name });
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture2D mainTexture;
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material(Shader shader) => this.shader = shader;
        /// <summary>
        /// True only for names given to SetColor here, unlike Unity, which answers from the
        /// shader's properties.
        /// </summary>
        public bool HasProperty(string name) => colors.ContainsKey(name);
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Texture2D : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        private Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        // Bottom-left origin: row y = 0 is the bottom.
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void SetPixels32(Color32[] colors) => pixels = colors.Select(c => (Color)c).ToArray();
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class Font : Object { }

    public static class Resources
    {
        private static readonly List<Object> assets = new List<Object>();
        private static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object>();
        internal static T Add<T>(T asset) where T : Object { assets.Add(asset); return asset; }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            assets.OfType<T>().Concat(typeof(Component).IsAssignableFrom(typeof(T)) ? Engine.FindAll<T>() : Enumerable.Empty<T>())
                .Where(o => o).ToArray();

        public static T GetBuiltinResource<T>(string path) where T : Object, new() =>
            (T)(builtin.TryGetValue(path, out Object o) ? o : builtin[path] = Add(new T { name = path }));
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true, enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10f, intensity = 1f;
        public LightType type = LightType.Point;
    }

    public class Camera : Behaviour
    {
        public static Camera main;
        /// <summary>
        /// The last camera to wake becomes main, unlike Unity, which looks up an enabled camera
        /// tagged MainCamera.
        /// </summary>
        private void Awake() => main = this;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}
