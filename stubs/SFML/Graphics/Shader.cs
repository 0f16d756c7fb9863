// Stand-in for SFML.Net's SFML.Graphics.Shader and SFML.Graphics.Glsl.Vec4, written from
// the game's callers; hands on to CSFML 2.5's sfShader (csfml-graphics) through P/Invoke.
// SetParameter (obsolete in SFML.Net 2.4) is kept because the game still calls it through dynamic.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.Graphics.Glsl;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Compiles GLSL source through CSFML's sfShader and sets float, vec4 and color uniforms by
    /// name. Unlike SFML.Net's Shader, it has no public constructor for loading from files or
    /// streams, and no texture, matrix or array uniforms.
    /// </summary>
    public class Shader : ObjectBase
    {
        private Shader(IntPtr cPointer) : base(cPointer)
        {
        }

        /// <summary>Builds a shader from source code; null skips a stage.</summary>
        public static Shader FromString(string vertexShader, string geometryShader, string fragmentShader)
        {
            IntPtr ptr = sfShader_createFromMemory(vertexShader, geometryShader, fragmentShader);
            if (ptr == IntPtr.Zero)
                throw new LoadingFailedException("shader from memory");
            return new Shader(ptr);
        }

        public static bool IsAvailable
        {
            get { return sfShader_isAvailable(); }
        }

        public void SetUniform(string name, float x)
        {
            sfShader_setFloatUniform(CPointer, name, x);
        }

        public void SetUniform(string name, Vec4 vector)
        {
            sfShader_setVec4Uniform(CPointer, name, vector);
        }

        [Obsolete("SetParameter is deprecated, please use SetUniform instead")]
        public void SetParameter(string name, float x)
        {
            sfShader_setFloatUniform(CPointer, name, x);
        }

        /// <summary>Passes a color as a vec4 with channels in 0..1.</summary>
        [Obsolete("SetParameter is deprecated, please use SetUniform instead")]
        public void SetParameter(string name, Color color)
        {
            sfShader_setColorUniform(CPointer, name, color);
        }

        protected override void Destroy(bool disposing)
        {
            sfShader_destroy(CPointer);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfShader_createFromMemory(string vertexShader, string geometryShader, string fragmentShader);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShader_destroy(IntPtr shader);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShader_setFloatUniform(IntPtr shader, string name, float x);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShader_setVec4Uniform(IntPtr shader, string name, Vec4 vector);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfShader_setColorUniform(IntPtr shader, string name, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern bool sfShader_isAvailable();
    }
}

namespace SFML.Graphics.Glsl
{
    /// <summary>GLSL vec4, same layout as CSFML's sfGlslVec4.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vec4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        /// <summary>
        /// SFML.Net's Vec4 can also be built from a Color, which scales each channel to 0..1; this
        /// stub only takes four floats.
        /// </summary>
        public Vec4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}
