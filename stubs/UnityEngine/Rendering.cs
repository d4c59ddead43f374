// Stand-in for the game engine (Unity): materials, textures with real pixels and a PNG encoder, renderers
// and cameras that draw nothing, written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, RGBAFloat }
    public enum RenderTextureFormat { ARGBFloat, Default }
    public enum FilterMode { Point, Bilinear }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, whereas Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material(Shader shader) { name = ""; }
        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.clear;
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        // Row-major pixels, row 0 at the bottom as in the engine.
        internal Color[] pixels = new Color[0];

        protected void allocate(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The format and mip chain are ignored: every texture keeps float colours at full
            // precision in a single level, so RGBA32 values are not rounded to 8 bits as they are
            // in Unity.
            allocate(width, height);
        }

        // Coordinates outside the texture repeat (the default wrap mode).
        int index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;

        public void SetPixel(int x, int y, Color color) { pixels[index(x, y)] = color; }
        public Color GetPixel(int x, int y) => pixels[index(x, y)];
        /// <summary>
        /// Does nothing: Blit reads the pixel array directly, so SetPixel changes show up without
        /// Apply, whereas Unity sends them to the GPU copy only here.
        /// </summary>
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            // With no active render texture, Unity reads from the screen; this stub leaves the
            // texture unchanged.
            if (src == null) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                    if (fx < 0 || fy < 0 || fx >= src.width || fy >= src.height) continue;
                    if (tx < 0 || ty < 0 || tx >= width || ty >= height) continue;
                    pixels[ty * width + tx] = src.pixels[fy * src.width + fx];
                }
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = height - 1; y >= 0; y--)
                {
                    row[0] = 0;
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        row[1 + x * 4] = toByte(c.r);
                        row[2 + x * 4] = toByte(c.g);
                        row[3 + x * 4] = toByte(c.b);
                        row[4 + x * 4] = toByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            putInt(ihdr, 0, width);
            putInt(ihdr, 4, height);
            ihdr[8] = 8; // bits per channel
            ihdr[9] = 6; // RGBA
            writeChunk(png, "IHDR", ihdr);
            writeChunk(png, "IDAT", raw.ToArray());
            writeChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte toByte(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255);

        static void putInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void writeChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            putInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = crc32(0xFFFFFFFFu, head, 4, 4);
            crc = crc32(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            putInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        static uint[] crcTable;

        static uint crc32(uint crc, byte[] data, int start, int count)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            allocate(width, height);
        }

        public bool Create() => true;
    }

    public static class Graphics
    {
        // Copies src into dst (nearest pixel when the sizes differ); the material is not run.
        // As in the engine, dst becomes the active render texture.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width, sy = y * source.height / dest.height;
                    dest.pixels[y * dest.width + x] = source.pixels[sy * source.width + sx];
                }
            RenderTexture.active = dest;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public RenderTexture targetTexture;

        // Draws nothing: the stand-in has no renderer.
        public void Render() { }
    }

    public class Renderer : Component
    {
        [SerializeField] Material _material;
        bool _ownMaterial;

        public Material sharedMaterial
        {
            get => _material;
            set { _material = value; _ownMaterial = false; }
        }

        // The first read makes this renderer's own copy of the shared material.
        public Material material
        {
            get
            {
                if (!_ownMaterial)
                {
                    _material = _material != null ? new Material(_material) { name = _material.name + " (Instance)" }
                                                  : new Material(Shader.Find("Standard"));
                    _ownMaterial = true;
                }
                return _material;
            }
            set { _material = value; _ownMaterial = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }
}
