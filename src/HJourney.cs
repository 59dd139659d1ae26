using System.Collections.Generic;
using UnityEngine;

public class HJourney : MonoBehaviour
{
    private List<HImage> nodes = new List<HImage>();
    private List<HImage> connectors = new List<HImage>();

    /// <summary>
    /// One node is drawn per colour in the list, in that colour; an empty list draws nothing.
    /// </summary>
    public static HJourney Create (Transform parent, List<Color> nodes)
    {
        var a = new GameObject ("HMap").AddComponent<HJourney>();

        a.transform.SetParent (parent, false);

        a.Init (nodes);

        return a;
    }

    private void Init (List<Color> nodes)
    {
        const float width = 400;

        for (int i = 0; i < nodes.Count; i++)
        {
            // Nodes are placed starting at x = 400 across a span of 800 units.
            var pos = Vector3.right * (width + MathHelper.FDiv (i, nodes.Count) * width * 2);

            var node = HImage.Create (transform, UIResources.TreasureSymbol, UIData.dangerAlertSize, nodes[i]);

            node.transform.localPosition = pos;

            if (i < nodes.Count - 1)
            {
                // A connector is 800 / count wide, so each is 200 for four nodes. It is centred
                // half its width to the right of node i, and the last node gets none.
                float connectorSize = (width * 2) / nodes.Count;

                var connector = HImage.Create (transform, null, new Vector2 (connectorSize, 5));

                connector.transform.localPosition = pos + Vector3.right * connectorSize / 2;

                connectors.Add (connector);
            }
        }
    }
}
