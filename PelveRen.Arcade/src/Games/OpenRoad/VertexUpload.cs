using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>Puts a list of vertices into a vertex buffer on the graphics card.</summary>
public static class VertexUpload
{
    /// <summary>Null for an empty list, so nothing is drawn for it.</summary>
    public static VertexBuffer? Of<T>(GraphicsDevice device, VertexDeclaration declaration, List<T> vertices) where T : struct
    {
        if (vertices.Count == 0) return null;
        var buffer = new VertexBuffer(device, declaration, vertices.Count, BufferUsage.WriteOnly);
        buffer.SetData(vertices.ToArray());
        return buffer;
    }
}
