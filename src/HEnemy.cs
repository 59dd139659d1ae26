/*
 * List entry for an enemy ship. It reserves 50 by 50 layout space and puts the ship's localized
 * name 25 units below its centre. It also asks ModelViewer for a viewer, moves that viewer's
 * camera each LateUpdate to this object's viewport position under player one's UI camera, and
 * releases the viewer when the entry is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class HEnemy : MonoBehaviour
{
    private int viewer;
    private HLabel label;

    public static HEnemy Create (ShipData ship, Transform parent)
    {
        var a = new GameObject("HEnemy").AddComponent<HEnemy>();
        a.transform.SetParent(parent, false);

        a.Init(ship);

        return a;
    }

    private void Init (ShipData ship)
    {
        var layout = gameObject.AddComponent<LayoutElement>();

        layout.minWidth = 50;
        layout.minHeight = 50;

        string name = Singleton<StringPool>.Instance.Get("Actors", ship.tag);

        label = HLabel.CreateText(transform, name, HLabel.Alignments.Center);
        label.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));

        label.transform.localPosition += Vector3.down * 25;

        viewer = Singleton<ModelViewer>.Instance.SpawnViewer(ship, new Rect(Vector3.zero, 0.25f * Vector2.one));
    }

    private void LateUpdate ()
    {
        // A negative ID means no viewer was spawned, so the camera is not moved.
        if(viewer >= 0)
        {
            var canvas = Singleton<GameManager>.Instance.Players[0].canvas;
            var camera = Singleton<GameManager>.Instance.Players[0].uiCamera;

            // The viewport point is 0 to 1 across the UI camera, and that is the form
            // SetCameraPosition receives.
            var pos = camera.WorldToViewportPoint(transform.position);

            Singleton<ModelViewer>.Instance.SetCameraPosition(viewer, pos);
        }
    }

    private void OnDestroy ()
    {
        Singleton<ModelViewer>.Instance.DespawnViewer(viewer);
    }
}
