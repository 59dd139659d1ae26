using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates an empty named object under a parent and gives it a RectTransform of the given size, so
/// it can hold space in a UI hierarchy.
/// </summary>
public class HBackground : MonoBehaviour
{
    private RectTransform rect;

    public static HBackground Create (Transform parent, Vector2 size)
    {
        var a = new GameObject("HBackground").AddComponent<HBackground>();

        // Passing false keeps local position and scale, so the object sits relative to the parent.
        a.transform.SetParent(parent, false);

        a.Init(size);

        return a;
    }

    private void Init (Vector2 size)
    {
        rect = gameObject.AddComponent<RectTransform>();
        rect.sizeDelta = size;
    }

    private void Update ()
    {
        
    }
}
