/*
 * Draws a gizmo wire box around the combined world bounds of every child mesh renderer found in
 * Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BoundsRenderer : MonoBehaviour
{
    Renderer[] renderers;

    void Awake()
    {
        renderers = GetComponentsInChildren<MeshRenderer>();
    }

    void OnDrawGizmos()
    {
        if(renderers.Length > 0)
        {
            // Starting from the first renderer, not from an empty Bounds, keeps the world origin
            // out of the box.
            var combinedBounds = renderers[0].bounds;
            if (renderers.Length > 1)
            {
                for (int i = 1; i < renderers.Length; i++)
                {
                    combinedBounds.Encapsulate(renderers[i].bounds);
                }
            }

            Gizmos.DrawWireCube(combinedBounds.center, combinedBounds.extents * 2f);
        }
    }
}
