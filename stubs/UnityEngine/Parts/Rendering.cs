// Stand-in for UnityEngine's rendering: textures, sprites, materials, renderers, cameras and canvases keep their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; } = 1;
        public int height { get; protected set; } = 1;
    }

    public class Texture2D : Texture
    {
        static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
        public Texture2D() { }
        /// <summary>
        /// Gives a fresh copy of the same fixed bytes whatever the texture holds, where Unity
        /// encodes the texture's own pixels.
        /// </summary>
        public byte[] EncodeToPNG() { return (byte[])blankPng.Clone(); }
    }

    public class Sprite : Object
    {
        public Sprite() : this(new Texture2D(), new Rect(0f, 0f, 1f, 1f)) { }
        Sprite(Texture2D texture, Rect rect) { this.texture = texture; this.rect = rect; }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2[] uv
        {
            get
            {
                float tw = texture != null ? texture.width : 1f, th = texture != null ? texture.height : 1f;
                float x0 = rect.x / tw, y0 = rect.y / th, x1 = rect.xMax / tw, y1 = rect.yMax / th;
                return new[] { new Vector2(x0, y0), new Vector2(x1, y1), new Vector2(x0, y1), new Vector2(x1, y0) };
            }
        }
        /// <summary>
        /// The pivot and pixelsPerUnit are ignored here; Unity's Sprite.Create uses both to place
        /// and scale the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) { return new Sprite(texture, rect); }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetTexture(string name, Texture value) { values[name] = value; }
    }

    public class Renderer : Component
    {
        Material m_Material;
        readonly Dictionary<string, object> block = new Dictionary<string, object>();
        public Material material { get { if (m_Material == null) m_Material = new Material(); return m_Material; } set { m_Material = value; } }
        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.values.Clear(); foreach (var kv in block) properties.values[kv.Key] = kv.Value; }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block.Clear(); foreach (var kv in properties.values) block[kv.Key] = kv.Value; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        static Camera s_Main;
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.isActiveAndEnabled && s_Main.CompareTag("MainCamera")) return s_Main;
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return s_Main = c;
                // With no active camera tagged MainCamera, this stub makes one, where Unity's
                // Camera.main gives null.
                var go = new GameObject("Main Camera");
                go.tag = "MainCamera";
                return s_Main = go.AddComponent<Camera>();
            }
        }
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// Treats every camera as orthographic and filling the whole screen, ignoring the
        /// projection and viewport rect that Unity uses.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = 2f * orthographicSize / Screen.height;
            var offset = new Vector3((position.x - Screen.width / 2f) * unit, (position.y - Screen.height / 2f) * unit, position.z);
            return transform.position + transform.rotation * offset;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public void SetColor(Color color) { m_Color = color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour { }
}

namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour { }
}
