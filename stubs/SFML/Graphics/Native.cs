// Part of the stand-in for SFML.Net (written from the game's callers): what RenderWindow and
// RenderTexture share so that Sprite, Text and Shape can hand their drawing on to the matching
// CSFML sfRenderWindow_draw*/sfRenderTexture_draw* call, plus stream and string helpers.
using System;
using System.IO;
using System.Text;

namespace SFML.Graphics
{
    internal interface INativeTarget
    {
        void DrawSprite(IntPtr sprite, ref RenderStates.MarshalData states);
        void DrawText(IntPtr text, ref RenderStates.MarshalData states);
        void DrawShape(IntPtr shape, ref RenderStates.MarshalData states);
    }

    internal static class StreamHelper
    {
        /// <summary>Reads a whole stream from its start (SFML reads streams from offset 0).</summary>
        public static byte[] ReadAll(Stream stream)
        {
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);

            MemoryStream memory = stream as MemoryStream;
            if (memory != null)
                return memory.ToArray();

            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }

    internal static class StringHelper
    {
        /// <summary>The null-terminated UTF-32 form CSFML takes for titles and texts.</summary>
        public static uint[] ToUtf32(string text)
        {
            byte[] bytes = Encoding.UTF32.GetBytes((text ?? "") + "\0");
            uint[] utf32 = new uint[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, utf32, 0, bytes.Length);
            return utf32;
        }
    }
}
