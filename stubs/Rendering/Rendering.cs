// Stand-in for UnityEngine's renderers, materials, meshes, textures, sprites and lights (state only, nothing is drawn), written for this project's scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Never null in this stub and gives a new object on each call; Unity returns null for a
        /// shader it can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            name = source.name;
            _properties = new Dictionary<string, object>(source._properties);
        }

        public Color color { get => Get("_Color", Color.white); set => _properties["_Color"] = value; }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => _properties["_MainTex"] = value; }

        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetVector(string name, Vector4 value) => _properties[name] = value;

        private T Get<T>(string name, T unset) => _properties.TryGetValue(name, out object v) ? (T)v : unset;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        private HashSet<Material> _instances;

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set
            {
                if (sharedMaterials.Length == 0)
                {
                    sharedMaterials = new Material[1];
                }
                sharedMaterials[0] = value;
            }
        }

        // Reading material (or materials) gives this renderer its own copies, as the engine does.
        public Material material
        {
            get => sharedMaterials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < sharedMaterials.Length; i++)
                {
                    Own(i);
                }
                return (Material[])sharedMaterials.Clone();
            }
            set => sharedMaterials = (Material[])value.Clone();
        }

        private Material Own(int i)
        {
            _instances ??= new HashSet<Material>();
            Material m = sharedMaterials[i];
            if (m != null && !_instances.Contains(m))
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                sharedMaterials[i] = m;
                _instances.Add(m);
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself; Unity's mesh getter gives the filter its own copy on
        /// first read, as material does for renderers.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    // The host creates textures with a size and sets their pixels; a new texture is white.
    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
            Array.Fill(_pixels, Color.white);
        }

        private int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;
        public Color GetPixel(int x, int y) => _pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => _pixels[Index(x, y)] = color;

        // The engine uploads the pixels to the GPU here; nothing is drawn in this setting.
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect, name = texture.name };
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }
}
