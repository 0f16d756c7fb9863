// Stand-in for SFML.Net's SFML.Graphics.BlendMode, RenderStates, Vertex, PrimitiveType, Drawable and
// RenderTarget, written from the game's callers. RenderStates is turned into CSFML's sfRenderStates
// (blend mode, 3x3 transform, texture, shader) when something is drawn.
using System;
using System.Runtime.InteropServices;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Gives the blend, render-state, vertex and primitive types and the Drawable and RenderTarget
    /// interfaces that drawing goes through; a draw call flattens RenderStates into MarshalData,
    /// replacing Texture and Shader with their native pointers, or zero when they are null.
    /// BlendMode here offers only Alpha and None, without SFML.Net's Add and Multiply. RenderTarget
    /// lacks many of SFML.Net's members, such as drawing a vertex range or MapCoordsToPixel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlendMode
    {
        public enum Factor
        {
            Zero,
            One,
            SrcColor,
            OneMinusSrcColor,
            DstColor,
            OneMinusDstColor,
            SrcAlpha,
            OneMinusSrcAlpha,
            DstAlpha,
            OneMinusDstAlpha
        }

        public enum Equation
        {
            Add,
            Subtract,
            ReverseSubtract
        }

        public Factor ColorSrcFactor;
        public Factor ColorDstFactor;
        public Equation ColorEquation;
        public Factor AlphaSrcFactor;
        public Factor AlphaDstFactor;
        public Equation AlphaEquation;

        public static readonly BlendMode Alpha = new BlendMode(Factor.SrcAlpha, Factor.OneMinusSrcAlpha, Equation.Add, Factor.One, Factor.OneMinusSrcAlpha, Equation.Add);
        public static readonly BlendMode None = new BlendMode(Factor.One, Factor.Zero);

        public BlendMode(Factor sourceFactor, Factor destinationFactor)
            : this(sourceFactor, destinationFactor, Equation.Add, sourceFactor, destinationFactor, Equation.Add)
        {
        }

        public BlendMode(Factor colorSourceFactor, Factor colorDestinationFactor, Equation colorBlendEquation,
                         Factor alphaSourceFactor, Factor alphaDestinationFactor, Equation alphaBlendEquation)
        {
            ColorSrcFactor = colorSourceFactor;
            ColorDstFactor = colorDestinationFactor;
            ColorEquation = colorBlendEquation;
            AlphaSrcFactor = alphaSourceFactor;
            AlphaDstFactor = alphaDestinationFactor;
            AlphaEquation = alphaBlendEquation;
        }
    }

    public struct RenderStates
    {
        public BlendMode BlendMode;
        public Transform Transform;
        public Texture Texture;
        public Shader Shader;

        public RenderStates(BlendMode blendMode) : this(blendMode, Transform.Identity, null, null)
        {
        }

        public RenderStates(BlendMode blendMode, Transform transform, Texture texture, Shader shader)
        {
            BlendMode = blendMode;
            Transform = transform;
            Texture = texture;
            Shader = shader;
        }

        public static RenderStates Default
        {
            get { return new RenderStates(BlendMode.Alpha, Transform.Identity, null, null); }
        }

        /// <summary>The sfRenderStates layout: blend mode (6 ints), 9 floats, texture and shader pointers.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MarshalData
        {
            public BlendMode blendMode;
            public Transform transform;
            public IntPtr texture;
            public IntPtr shader;
        }

        internal MarshalData Marshal()
        {
            MarshalData data;
            data.blendMode = BlendMode;
            data.transform = Transform;
            data.texture = Texture != null ? Texture.CPointer : IntPtr.Zero;
            data.shader = Shader != null ? Shader.CPointer : IntPtr.Zero;
            return data;
        }
    }

    public enum PrimitiveType
    {
        Points,
        Lines,
        LineStrip,
        Triangles,
        TriangleStrip,
        TriangleFan,
        Quads
    }

    /// <summary>Same layout as CSFML's sfVertex: position, color, texture coordinates.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vertex
    {
        public Vector2f Position;
        public Color Color;
        public Vector2f TexCoords;

        public Vertex(Vector2f position, Color color) : this(position, color, new Vector2f(0, 0))
        {
        }

        public Vertex(Vector2f position, Color color, Vector2f texCoords)
        {
            Position = position;
            Color = color;
            TexCoords = texCoords;
        }
    }

    public interface Drawable
    {
        void Draw(RenderTarget target, RenderStates states);
    }

    /// <summary>Implemented by RenderWindow and RenderTexture.</summary>
    public interface RenderTarget
    {
        Vector2u Size { get; }
        View DefaultView { get; }
        View GetView();
        void SetView(View view);
        Vector2f MapPixelToCoords(Vector2i point, View view);
        void Clear();
        void Clear(Color color);
        void Draw(Drawable drawable);
        void Draw(Drawable drawable, RenderStates states);
        void Draw(Vertex[] vertices, PrimitiveType type, RenderStates states);
    }
}
