using UnityEngine;

/// <summary>Triangulates a polygon using the behaviour's preferred algorithm.</summary>
public interface IRageTriangulator
{
    /// <summary>Triangulates the specified polygon.</summary>
    /// <param name="verts">
    /// The boundary vertices of the polygon to triangulate, specified in counter-clockwise order.
    /// </param>
    /// <returns>A triangle list triangulation of <paramref name="verts"/>.</returns>
    int[] Triangulate(Vector2[] verts);
}
