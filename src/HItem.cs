/*
 * Layout entry for a pickup. It reserves 30 by 30 space and asks ModelViewer for a viewer, then
 * keeps that viewer's camera on this object's viewport position under player one's UI camera. The
 * viewer is released when the entry is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class HItem : MonoBehaviour
{
    private int viewer;
    private HLabel label;

    public static HItem Create (PickupData item, Transform parent)
    {
        var a = new GameObject("HItem").AddComponent<HItem>();

        a.transform.SetParent (parent, false);

        a.Init(item);

        return a;
    }

    private void Init (PickupData item)
    {
        viewer = Singleton<ModelViewer>.Instance.SpawnViewer(item, new Rect(Vector3.zero, 0.25f * Vector2.one));

        var layout = gameObject.AddComponent<LayoutElement>();

        layout.minWidth = 30;
        layout.minHeight = 30;
    }

    private void LateUpdate ()
    {
        // A negative ID means no viewer exists, so the camera is left alone.
        if(viewer >= 0)
        {
            var canvas = Singleton<GameManager>.Instance.Players[0].canvas;
            var camera = Singleton<GameManager>.Instance.Players[0].uiCamera;

            var pos = camera.WorldToViewportPoint(transform.position);

            Singleton<ModelViewer>.Instance.SetCameraPosition(viewer, pos);
        }
    }

    private void OnDestroy ()
    {
        // The viewer is handed back whatever its ID, including a negative one.
        Singleton<ModelViewer>.Instance.DespawnViewer(viewer);
    }
}
