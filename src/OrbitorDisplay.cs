/*
 * Holds a marker prefab, an Orbitor-to-Image marker map and a rotation distance, with no
 * behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OrbitorDisplay : UIObject {

    public Image orbitorMarkerPrefab;
    Dictionary<Orbitor, Image> markers = new Dictionary<Orbitor, Image>();
    float rotationDist = 21;
}
