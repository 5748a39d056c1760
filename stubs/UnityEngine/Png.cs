// A stand-in for the Unity engine: the PNG reading and writing behind Texture2D.LoadImage and
// EncodeToPNG, for 8-bit RGB and RGBA images without interlacing. Rows are turned over, since Unity
// keeps the bottom row first.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LoadImage also reads JPEG files, but this stub returns false for any data that does
    /// not start with the PNG signature.
    /// </summary>
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        internal static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data == null || data.Length < 8)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != Signature[i])
                {
                    return false;
                }
            }
            int colorType = -1;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = ReadInt(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (length < 0 || start + length > data.Length)
                {
                    return false;
                }
                if (type == "IHDR")
                {
                    width = ReadInt(data, start);
                    height = ReadInt(data, start + 4);
                    colorType = data[start + 9];
                    // Unity's LoadImage also reads palette and greyscale PNGs, but this stub
                    // returns false for every colour type except 2 (RGB) and 6 (RGBA), for bit
                    // depths other than 8, and for interlaced images.
                    if (data[start + 8] != 8 || (colorType != 2 && colorType != 6) || data[start + 12] != 0)
                    {
                        return false;
                    }
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, start, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = start + length + 4;
            }
            if (colorType < 0 || idat.Length < 2)
            {
                return false;
            }
            int bpp = colorType == 6 ? 4 : 3;
            int stride = width * bpp;
            byte[] raw = new byte[(stride + 1) * height];
            try
            {
                idat.Position = 2;
                using (DeflateStream inflater = new DeflateStream(idat, CompressionMode.Decompress))
                {
                    int read = 0;
                    while (read < raw.Length)
                    {
                        int n = inflater.Read(raw, read, raw.Length - read);
                        if (n <= 0)
                        {
                            return false;
                        }
                        read += n;
                    }
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
            byte[] previous = new byte[stride];
            byte[] row = new byte[stride];
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Buffer.BlockCopy(raw, y * (stride + 1) + 1, row, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? row[x - bpp] : 0;
                    int b = previous[x];
                    int c = x >= bpp ? previous[x - bpp] : 0;
                    int add;
                    switch (filter)
                    {
                        case 1: add = a; break;
                        case 2: add = b; break;
                        case 3: add = (a + b) / 2; break;
                        case 4: add = Paeth(a, b, c); break;
                        default: add = 0; break;
                    }
                    row[x] = (byte)(row[x] + add);
                }
                int target = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    int p = x * bpp;
                    pixels[target + x] = new Color32(row[p], row[p + 1], row[p + 2], bpp == 4 ? row[p + 3] : (byte)255);
                }
                byte[] swap = previous;
                previous = row;
                row = swap;
            }
            return true;
        }

        internal static byte[] Encode(int width, int height, Color32[] pixels)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
            {
                int o = y * (width * 4 + 1) + 1;
                int source = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[source + x];
                    raw[o++] = c.r;
                    raw[o++] = c.g;
                    raw[o++] = c.b;
                    raw[o++] = c.a;
                }
            }
            MemoryStream z = new MemoryStream();
            z.WriteByte(0x78);
            z.WriteByte(0x9C);
            using (DeflateStream deflater = new DeflateStream(z, CompressionMode.Compress, true))
            {
                deflater.Write(raw, 0, raw.Length);
            }
            uint s1 = 1, s2 = 0;
            foreach (byte b in raw)
            {
                s1 = (s1 + b) % 65521;
                s2 = (s2 + s1) % 65521;
            }
            WriteInt(z, (int)((s2 << 16) | s1));

            byte[] header = new byte[13];
            PutInt(header, 0, width);
            PutInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;

            MemoryStream png = new MemoryStream();
            png.Write(Signature, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            WriteInt(stream, data.Length);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, data);
            WriteInt(stream, (int)(crc ^ 0xFFFFFFFFu));
        }

        static uint Crc(uint crc, byte[] bytes)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            foreach (byte b in bytes)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        static int ReadInt(byte[] data, int pos)
        {
            return (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
        }

        static void PutInt(byte[] data, int pos, int value)
        {
            data[pos] = (byte)(value >> 24);
            data[pos + 1] = (byte)(value >> 16);
            data[pos + 2] = (byte)(value >> 8);
            data[pos + 3] = (byte)value;
        }

        static void WriteInt(Stream stream, int value)
        {
            byte[] bytes = new byte[4];
            PutInt(bytes, 0, value);
            stream.Write(bytes, 0, 4);
        }
    }
}
