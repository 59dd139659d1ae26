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
            // The angle step is doubled, e.g. 4 vertices give angles of 0, 180, 360 and 540
            // degrees.
            float angle = 360f / vertexCount * i * 2f;
            vertices[i] = Quaternion.Euler(new Vector3(0f, 0f, angle)) * Vector3.right * radius;
        }

        return vertices;
    }
}
