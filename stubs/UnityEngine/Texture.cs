// Stands in for Unity's textures: Texture, Texture2D (real pixels, raw layouts, PNG/JPG through StbImageSharp),
// RenderTexture (a renderer's target; nothing renders, so it keeps its cleared pixels), Sprite, ImageConversion.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, Default = 7, DefaultHDR = 9 }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        int m_Width, m_Height;
        TextureFormat m_Format;
        // Pixels, bottom row first, already reduced to what the format can hold.
        Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain and linear are ignored, so there is only ever one level and no colour-space
        /// flag; Unity allocates a mip chain when asked and honours linear.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height, textureFormat); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Init(width, height, textureFormat); }

        void Init(int w, int h, TextureFormat f)
        {
            m_Width = w; m_Height = h; m_Format = f;
            m_Pixels = new Color32[w * h];
            var blank = Reduce(new Color32(0, 0, 0, 0));
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = blank;
        }

        public override int width { get => m_Width; set => throw new UnityException("Texture2D.width cannot be set"); }
        public override int height { get => m_Height; set => throw new UnityException("Texture2D.height cannot be set"); }
        public TextureFormat format => m_Format;

        internal override Object CloneObject()
        {
            var t = (Texture2D)base.CloneObject();
            t.m_Pixels = (Color32[])m_Pixels.Clone();
            return t;
        }

        Color32 Reduce(Color32 c)
        {
            switch (m_Format)
            {
                case TextureFormat.RGB565:
                    return Unpack565(Pack565(c));
                case TextureFormat.RGB24:
                    return new Color32(c.r, c.g, c.b, 255);
                case TextureFormat.Alpha8:
                    return new Color32(255, 255, 255, c.a);
                default:
                    return c;
            }
        }

        static ushort Pack565(Color32 c) =>
            (ushort)((Q(c.r, 31) << 11) | (Q(c.g, 63) << 5) | Q(c.b, 31));
        static int Q(byte v, int max) => (int)Math.Round(v * max / 255.0);
        static Color32 Unpack565(ushort v) =>
            new Color32(E((v >> 11) & 31, 31), E((v >> 5) & 63, 63), E(v & 31, 31), 255);
        static byte E(int v, int max) => (byte)Math.Round(v * 255.0 / max);

        int BytesPerPixel
        {
            get
            {
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: return 1;
                    case TextureFormat.RGB565: case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: case TextureFormat.R16: return 2;
                    case TextureFormat.RGB24: return 3;
                    case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: return 4;
                    default: throw new NotSupportedException("Texture format " + m_Format + " is not supported by the stand-in");
                }
            }
        }

        // ---- pixels ----
        int Index(int x, int y)
        {
            x = Math.Max(0, Math.Min(m_Width - 1, x));
            y = Math.Max(0, Math.Min(m_Height - 1, y));
            return y * m_Width + x;
        }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge; Unity clamps or repeats them
        /// according to the texture's wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels[Index(x, y)];
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = m_Pixels[Index(x + i, y + j)];
            return r;
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Reduce(color);
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data available in the source array");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px < 0 || py < 0 || px >= m_Width || py >= m_Height) continue;
                    m_Pixels[py * m_Width + px] = Reduce(colors[j * blockWidth + i]);
                }
        }
        /// <summary>
        /// Apply does nothing, since pixels are read straight from the array; Unity uploads them to
        /// the GPU here and may rebuild the mipmaps.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Init(width, height, m_Format); return true; }

        // ---- raw data in the format's layout ----
        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel;
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                var c = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB565:
                        ushort v = Pack565(c); data[o] = (byte)v; data[o + 1] = (byte)(v >> 8); break;
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.RGBA32: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
                    case TextureFormat.Alpha8: data[o] = c.a; break;
                    // ARGB4444, RGBA4444 and R16 pass BytesPerPixel but still reach this throw;
                    // Unity returns raw bytes for those formats.
                    default: throw new NotSupportedException("Texture format " + m_Format + " is not supported by the stand-in");
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            if (data == null || data.Length < m_Pixels.Length * bpp)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB565: m_Pixels[i] = Unpack565((ushort)(data[o] | (data[o + 1] << 8))); break;
                    case TextureFormat.RGB24: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.RGBA32: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    case TextureFormat.ARGB32: m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: m_Pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.Alpha8: m_Pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    default: throw new NotSupportedException("Texture format " + m_Format + " is not supported by the stand-in");
                }
            }
        }

        // Reads from RenderTexture.active (bottom-left origin) into this texture at destX, destY.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    if (x < 0 || y < 0 || x >= sw || y >= sh || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    // Nothing renders, so with no active RenderTexture each screen pixel read is
                    // opaque black; Unity copies what the GPU actually drew.
                    m_Pixels[dy * m_Width + dx] = Reduce(rt != null ? rt.Pixel(x, y) : new Color32(0, 0, 0, 255));
                }
        }

        // ---- files ----
        internal bool Load(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null) return false;
            bool png = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P';
            Init(img.Width, img.Height, png ? TextureFormat.ARGB32 : TextureFormat.RGB24);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int o = ((img.Height - 1 - y) * img.Width + x) * 4;
                    m_Pixels[y * m_Width + x] = Reduce(new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]));
                }
            return true;
        }

        internal byte[] Png()
        {
            bool alpha = m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.RGB565;
            int comps = alpha ? 4 : 3;
            var data = new byte[m_Width * m_Height * comps];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    var c = m_Pixels[(m_Height - 1 - y) * m_Width + x];
                    int o = (y * m_Width + x) * comps;
                    data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                    if (alpha) data[o + 3] = c.a;
                }
            using (var ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, m_Width, m_Height,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
                return ms.ToArray();
            }
        }

    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);
        /// <summary>
        /// markNonReadable is ignored and the pixels stay readable; Unity drops its CPU copy of the
        /// pixels when this flag is true.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.Load(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Png();
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }

        // Nothing draws here: every pixel stays as cleared, transparent black.
        internal Color32 Pixel(int x, int y) => new Color32(0, 0, 0, 0);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }
    }
}
