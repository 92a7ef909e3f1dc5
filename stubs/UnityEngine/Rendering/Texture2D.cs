// Stand-in for the Unity engine: Texture2D (pixels kept in memory) and TextureFormat.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>Pixel formats the project creates textures with.</summary>
    public enum TextureFormat
    {
        RGBA32 = 4,
        R8 = 63
    }

    /// <summary>
    /// A 2D texture whose top mip level is kept in memory in its format's byte layout, so pixels
    /// written with SetPixels or SetPixelData can be read back.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        private readonly byte[] _data;
        private readonly int _bytesPerPixel;

        /// <summary>Creates a texture of the given size and format.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>Creates a texture of the given size and format, in linear or sRGB colour space.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Texture2D width and height must be positive.");
            }

            this.width = width;
            this.height = height;
            format = textureFormat;
            _bytesPerPixel = BytesPerPixel(textureFormat);
            _data = new byte[width * height * _bytesPerPixel];
        }

        /// <summary>The pixel format.</summary>
        public TextureFormat format { get; }

        /// <summary>Sets every pixel of the top mip level, row by row from the bottom left.</summary>
        public void SetPixels(Color[] colors)
        {
            SetPixels(colors, 0);
        }

        /// <summary>Sets every pixel of a mip level (only level 0 is kept).</summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            CheckMipLevel(miplevel);
            if (colors.Length != width * height)
            {
                throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array.");
            }

            for (int i = 0; i < colors.Length; i++)
            {
                WritePixel(i, colors[i]);
            }
        }

        /// <summary>Gets one pixel; coordinates outside the texture follow wrapMode.</summary>
        public Color GetPixel(int x, int y)
        {
            return ReadPixel(WrapCoordinate(y, height) * width + WrapCoordinate(x, width));
        }

        /// <summary>Copies raw pixel data (in the texture's format layout) into a mip level.</summary>
        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            CheckMipLevel(mipLevel);

            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data));
            int start = sourceDataStartIndex * Marshal.SizeOf<T>();
            if (sourceDataStartIndex < 0 || start > bytes.Length || bytes.Length - start < _data.Length)
            {
                throw new ArgumentException("Texture2D.SetPixelData: the data array is too small for the texture size and format.");
            }
            bytes.Slice(start, _data.Length).CopyTo(_data);
        }

        /// <summary>A copy of the raw pixel data of the top mip level.</summary>
        public byte[] GetRawTextureData()
        {
            return (byte[])_data.Clone();
        }

        /// <summary>Uploads the pixels to the GPU; nothing to do here.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        private static int BytesPerPixel(TextureFormat textureFormat)
        {
            switch (textureFormat)
            {
                case TextureFormat.R8: return 1;
                case TextureFormat.RGBA32: return 4;
                default: throw new ArgumentException("Unsupported texture format " + textureFormat);
            }
        }

        private static void CheckMipLevel(int mipLevel)
        {
            if (mipLevel != 0)
            {
                throw new ArgumentException("Only mip level 0 is kept by this stand-in.");
            }
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }

        private void WritePixel(int index, Color color)
        {
            int offset = index * _bytesPerPixel;
            if (format == TextureFormat.R8)
            {
                _data[offset] = ToByte(color.r);
                return;
            }
            _data[offset] = ToByte(color.r);
            _data[offset + 1] = ToByte(color.g);
            _data[offset + 2] = ToByte(color.b);
            _data[offset + 3] = ToByte(color.a);
        }

        private Color ReadPixel(int index)
        {
            int offset = index * _bytesPerPixel;
            if (format == TextureFormat.R8)
            {
                return new Color(_data[offset] / 255f, 0f, 0f, 1f);
            }
            return new Color(_data[offset] / 255f, _data[offset + 1] / 255f, _data[offset + 2] / 255f, _data[offset + 3] / 255f);
        }

        private int WrapCoordinate(int value, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return Math.Clamp(value, 0, size - 1);
            }
            int wrapped = value % size;
            return wrapped < 0 ? wrapped + size : wrapped;
        }
    }
}
