// Stand-in for the phone's storage (no Xamarin counterpart): the device folder shared by the plugin and Android stand-ins, and a tiny PNG writer.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DeviceStandIn
{
    public static class Storage
    {
        // IMP_DEVICE_DIR, else ~/.impdevice; created on first use
        public static string Root
        {
            get
            {
                var dir = System.Environment.GetEnvironmentVariable("IMP_DEVICE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".impdevice");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string PathOf(string relative) { return Path.Combine(Root, relative); }
    }

    public static class Png
    {
        static uint[] table;

        // rgb: width*height*3 bytes, row by row
        public static byte[] Encode(int width, int height, byte[] rgb)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                raw.Write(rgb, y * width * 3, width * 3);
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            Put(header, 0, (uint)width);
            Put(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static byte[] Blank(int width, int height)
        {
            var rgb = new byte[width * height * 3];
            Array.Fill(rgb, (byte)255);
            return Encode(width, height, rgb);
        }

        static void Put(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            Put(b, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            Put(b, 8 + data.Length, Crc(b, 4, 4 + data.Length));
            s.Write(b, 0, b.Length);
        }

        static uint Crc(byte[] b, int start, int count)
        {
            if (table == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                table = t;
            }
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
                crc = table[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }
    }
}
