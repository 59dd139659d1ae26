/*
 * A portrait button for one pilot that reports clicks through the callback passed to Init, with a
 * selection border shown by IsSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class PilotButton : MonoBehaviour {

    [SerializeField]
    Image portrait;
    [SerializeField]
    Image selectedBorder;
	System.Action<PilotButton> onSelected;

    public PilotData PilotData { get; private set; }

    bool _isSelected;
	public bool IsSelected {
        get {
            return _isSelected;
        } set {
            _isSelected = value;
			selectedBorder.enabled = value;
        }
    }

	public void Init(PilotData pilotData, System.Action<PilotButton> onSelected) {
		this.PilotData = pilotData;
        portrait.sprite = pilotData.portrait;
		this.onSelected = onSelected;
		IsSelected = false;
    }

	/// <summary>
	/// Init must run before any click so that the callback is set.
	/// </summary>
	public void OnClicked() {
		onSelected (this);
	}
}
