// Stand-in for UnityEngine.ScreenCapture: writes a blank PNG of the screen's size at the end of the frame, as the player writes a capture.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
    public static class ScreenCapture {
        static readonly List<string> pending = new List<string>();

        static ScreenCapture() {
            Engine.Updated += WritePending;
            Engine.Resetting += pending.Clear;
        }

        /// <summary>A relative path is taken from persistentDataPath, as on a phone.</summary>
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);

        /// <summary>
        /// superSize is ignored in this stub; Unity multiplies the capture's resolution by it.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize) {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            pending.Add(path);
        }

        static void WritePending() {
            if (pending.Count == 0) return;
            var paths = pending.ToArray();
            pending.Clear();
            foreach (var path in paths) {
                try {
                    File.WriteAllBytes(path, BlankPng(Math.Max(1, Screen.width), Math.Max(1, Screen.height)));
                }
                catch (Exception e) {
                    Debug.LogError("Failed to store screen shot (" + path + "): " + e.Message);
                }
            }
        }

        /// <summary>
        /// Every row is a zero filter byte followed by zero RGB samples, so the file is an
        /// all-black image; Unity saves what was rendered.
        /// </summary>
        static byte[] BlankPng(int width, int height) {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true)) {
                var row = new byte[1 + width * 3];
                for (int y = 0; y < height; ++y) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data) {
            var len = new byte[4];
            WriteInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; ++i) body[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            var crc = new byte[4];
            WriteInt(crc, 0, (int)Crc32.Compute(body));
            s.Write(crc, 0, 4);
        }

        static void WriteInt(byte[] b, int at, int v) {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }
    }
}
