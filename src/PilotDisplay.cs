/*
 * Shows a pilot: assigning PilotData fills the name from the Actors string table by tagName and
 * sets the portrait.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PilotDisplay : MonoBehaviour {

    [SerializeField]
    TextMeshProUGUI labelName;
    [SerializeField]
    Image portrait;
    [SerializeField]
    TextMeshProUGUI labelSpeciality;

	public PilotData PilotData {
		set {
            labelName.text = Singleton<StringPool>.Instance.Get("Actors", value.tagName);
			portrait.sprite = value.portrait;
		}
	}
}
