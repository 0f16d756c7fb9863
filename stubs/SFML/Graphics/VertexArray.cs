// Stand-in for SFML.Net's SFML.Graphics.VertexArray, written from the game's callers. The vertices are
// kept in a managed list and drawn with CSFML's sfRenderWindow_drawPrimitives /
// sfRenderTexture_drawPrimitives; Draw is public so that DisplayObject can draw it through dynamic.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SFML.System;

namespace SFML.Graphics
{
    public class VertexArray : Drawable
    {
        private readonly List<Vertex> vertices = new List<Vertex>();

        public VertexArray(PrimitiveType type, uint vertexCount)
        {
            PrimitiveType = type;
            Resize(vertexCount);
        }

        public PrimitiveType PrimitiveType { get; set; }

        public Vertex this[uint index]
        {
            get { return vertices[(int)index]; }
            set { vertices[(int)index] = value; }
        }

        /// <summary>Grows with default vertices or drops the ones past the new count.</summary>
        public void Resize(uint vertexCount)
        {
            if (vertexCount < vertices.Count)
                vertices.RemoveRange((int)vertexCount, vertices.Count - (int)vertexCount);
            while (vertices.Count < vertexCount)
                vertices.Add(new Vertex(new Vector2f(0, 0), Color.White));
        }

        public void Draw(RenderTarget target, RenderStates states)
        {
            if (vertices.Count > 0)
                target.Draw(vertices.ToArray(), PrimitiveType, states);
        }
    }
}
