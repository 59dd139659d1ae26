/*
 * Shows a ship's name with its level as text below it, both left aligned, under a given parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class HEnemyDetails : MonoBehaviour
{
    public static HEnemyDetails Create (Transform parent, ShipData shipData)
    {
        var a = new GameObject ("HEnemyDetails").AddComponent<HEnemyDetails>();

        a.transform.SetParent (parent, false);

        a.Init(shipData);

        return a;
    }

    private void Init (ShipData shipData)
    {
        var text = HLabel.CreateLabel(transform, shipData.Name, HLabel.Alignments.Left);

        var lvl = HLabel.CreateText(transform, shipData.level.ToString(), HLabel.Alignments.Left);

        // The level is placed 10 units below the name.
        lvl.transform.localPosition = text.transform.localPosition + Vector3.down * 10;
    }
}
