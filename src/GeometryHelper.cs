using UnityEngine;

public static class GeometryHelper
{
    /// <summary>
    /// Returns vertexCount points at the given radius in the XY plane, starting on +X.
    /// </summary>
    public static Vector3[] CreateVertexCircle(float radius, int vertexCount)
    {
        Vector3[] vertices = new Vector3[vertexCount];
        for (int i = 0; i < vertexCount; i++)
        {
            // The angle step is even, e.g. 4 vertices give angles of 0, 90, 180 and 270
            // degrees.
            float angle = 360f / vertexCount * i;
            vertices[i] = Quaternion.Euler(new Vector3(0f, 0f, angle)) * Vector3.right * radius;
        }

        return vertices;
    }
}
