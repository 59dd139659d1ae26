/*
 * On start, writes a fixed version string into the first TextMeshProUGUI found on this object or
 * its children.
 */
using UnityEngine;

using TMPro;
public class VersionDisplay : MonoBehaviour
{
    TextMeshProUGUI label;

	// Use this for initialization
	void Start ()
    {
        label = GetComponentInChildren<TextMeshProUGUI>();
        label.text = "1.08b";
	}
	
}
