// Stand-in for the Unity engine, not the engine: renderers, property blocks, textures and the
// value types that the scripts pass around. Nothing is rasterized.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        readonly MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        public Bounds bounds { get; set; }
        public int sortingOrder { get; set; }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(propertyBlock);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock.CopyFrom(properties);
        }
    }

    /// <summary>
    /// Holds only textures, keyed by name. Unity's block also holds floats, colors, vectors and
    /// matrices and accepts property IDs.
    /// </summary>
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void Clear()
        {
            textures.Clear();
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            textures.Clear();
            foreach (var entry in other.textures)
            {
                textures[entry.Key] = entry.Value;
            }
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        public static readonly Texture2D whiteTexture = new Texture2D();
    }

    public sealed class RenderTexture : Texture
    {
        bool created;

        /// <summary>
        /// The depth argument is ignored here, while Unity's RenderTexture keeps it as its depth
        /// buffer bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>
        /// Stand-in only: the renderers drawn into this texture by its last render.
        /// </summary>
        public IReadOnlyList<Renderer> drawnRenderers { get; private set; } = new List<Renderer>();

        /// <summary>
        /// False until a camera has rendered into the texture, as the engine creates it on use.
        /// </summary>
        public bool IsCreated()
        {
            return created;
        }

        internal void Draw(List<Renderer> renderers)
        {
            drawnRenderers = renderers;
            created = true;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Bounds
    {
        readonly Vector3 center;
        readonly Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        /// <summary>
        /// Boxes that touch intersect.
        /// </summary>
        public bool Intersects(Bounds other)
        {
            return Overlap(center.x, size.x, other.center.x, other.size.x)
                && Overlap(center.y, size.y, other.center.y, other.size.y)
                && Overlap(center.z, size.z, other.center.z, other.size.z);
        }

        static bool Overlap(float centerA, float sizeA, float centerB, float sizeB)
        {
            return System.Math.Abs(centerA - centerB) <= (sizeA + sizeB) / 2;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
