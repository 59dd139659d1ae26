/*
 * Scatters scaled copies of random scenery meshes in a ring around a level and returns their root.
 * Each piece is sized from its mesh bounds, placed beyond the given radius and kept only if a
 * downward sphere cast misses floor and room colliders. The kept renderers then get copies of the
 * supplied material, and the whole ring is static-batched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Backdrop : MonoBehaviour
{
    const float maxDist = 25f;
    const float height = -11f;
    const float density = 0.012f;

    public static Transform Surround(Transform parent, float radius, List<Scenery> scenery, Material material)
    {
        Transform transform = new GameObject("Backdrop Root").transform;
        transform.parent = parent;
        // The number of slots grows with radius: radius 100 gives 0.012 × 100 × 25 = 30 pieces at
        // most, one every 12 degrees.
        float count = density * radius * maxDist;
        for (int i = 0; i < count; i++)
        {
            Scenery randomElement = scenery.GetRandomElement();
            Mesh sharedMesh = randomElement.GetComponentInChildren<MeshFilter>(true).sharedMesh;
            Vector3 localScale = randomElement.transform.localScale;
            Vector3 vector = localScale.normalized * 50f;
            // Maps the mesh's bounding radius to about 50 units. For example, localScale (1,1,1)
            // and extents magnitude 2 give 50 × 0.577 / 2 ≈ 14.4 per axis, before the squash and
            // the ±35% jitter below.
            Vector3 scale = vector / sharedMesh.bounds.extents.magnitude;
            scale = Vector3.Scale(scale, new Vector3(1f, 0.75f, 1f));
            scale = Vector3.Scale(scale, (Vector3.one + UnityEngine.Random.onUnitSphere * 0.35f));
            float footprint = Mathf.Max(scale.x, scale.z)/2;
            float angle = 360f / count * i;
            float d = radius + footprint + maxDist;
            Vector3 target = height * Vector3.up;
            Vector3 normalized = Vector3.ProjectOnPlane(UnityEngine.Random.onUnitSphere, Vector3.up).normalized;
            Vector3 position = target + normalized * d;
            position = Quaternion.Euler(0f, angle, 0f) * position;
            position += Vector3.up * UnityEngine.Random.Range(-1f, 0f);
            position += parent.position;
            int layerMask = LayerHelper.floorMask | LayerHelper.roomMask;
            Ray ray = new Ray(new Vector3(position.x, 100f, position.z), Vector3.down);
            // The cast starts at y = 100 and uses the footprint as its radius. Any hit means the
            // spot overlaps level geometry, so the piece is dropped.
            if (!Physics.SphereCast(ray, footprint, float.PositiveInfinity, layerMask))
            {
                Quaternion quaternion = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 4) * 90, 0f);
                GameObject gameObject = new GameObject("Backdrop");
                gameObject.transform.SetParent(transform);
                gameObject.transform.SetPositionAndRotation(position, quaternion);
                gameObject.layer = LayerHelper.backdrop;
                gameObject.transform.localScale = scale;
                MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = randomElement.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
                MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = sharedMesh;
            }
        }
        // Makes one copy per distinct source material, so renderers that shared a material still
        // share one afterwards and can batch together. Each copy takes the source's detail normal
        // map as _Normals.
        Dictionary<Material, Material> dictionary = new Dictionary<Material, Material>();
        Renderer[] componentsInChildren = transform.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in componentsInChildren)
        {
            if (!dictionary.ContainsKey(renderer.sharedMaterial))
            {
                Material value = new Material(material);
                value.SetTexture("_Normals", renderer.sharedMaterial.GetTexture("_DetailNormalMap"));
                dictionary.Add(renderer.sharedMaterial, value);
            }
            renderer.sharedMaterial = dictionary[renderer.sharedMaterial];
        }
        StaticBatchingUtility.Combine(transform.gameObject);
        return transform;
    }
}
