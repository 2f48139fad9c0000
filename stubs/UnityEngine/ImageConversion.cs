// Stand-in for UnityEngine.ImageConversion: writes a Texture2D's pixels as a PNG (8-bit RGBA) and reads back
// such PNGs (unfiltered rows, as written here).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                for (int y = tex.height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < tex.width; x++)
                    {
                        Color c = tex.pixels[y * tex.width + x];
                        foreach (float f in new[] { c.r, c.g, c.b, c.a }) z.WriteByte((byte)MathF.Round(Math.Clamp(f, 0f, 1f) * 255f));
                    }
                }
            var png = new MemoryStream();
            png.Write(Signature);
            var header = new byte[13];
            WriteInt(header, 0, tex.width);
            WriteInt(header, 4, tex.height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", data.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only PNG data is accepted here, whereas Unity's LoadImage also reads JPG.
            if (data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
            int width = 0, height = 0;
            var idat = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length; )
            {
                int length = ReadInt(data, at);
                string type = Encoding.ASCII.GetString(data, at + 4, 4);
                if (type == "IHDR")
                {
                    width = ReadInt(data, at + 8);
                    height = ReadInt(data, at + 12);
                    if (data[at + 16] != 8 || data[at + 17] != 6) return false;
                }
                if (type == "IDAT") idat.Write(data, at + 8, length);
                at += 12 + length;
            }
            idat.Position = 0;
            var rows = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(rows);
            byte[] raw = rows.ToArray();
            if (raw.Length != height * (1 + 4 * width)) return false;
            tex.Resize(width, height);
            for (int y = 0; y < height; y++)
            {
                int row = y * (1 + 4 * width);
                if (raw[row] != 0) return false;
                for (int x = 0; x < width; x++)
                {
                    int p = row + 1 + 4 * x;
                    tex.pixels[(height - 1 - y) * width + x] = new Color(raw[p] / 255f, raw[p + 1] / 255f, raw[p + 2] / 255f, raw[p + 3] / 255f);
                }
            }
            return true;
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var head = new byte[4];
            WriteInt(head, 0, data.Length);
            png.Write(head);
            byte[] body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            png.Write(body);
            WriteInt(head, 0, (int)Crc32(body));
            png.Write(head);
        }

        // CRC-32 (as PNG uses it).
        internal static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
            }
            return ~crc;
        }

        private static void WriteInt(byte[] to, int at, int value)
        {
            for (int i = 0; i < 4; i++) to[at + i] = (byte)(value >> (24 - 8 * i));
        }

        private static int ReadInt(byte[] from, int at) => from[at] << 24 | from[at + 1] << 16 | from[at + 2] << 8 | from[at + 3];
    }
}
