/*
 * Binds a UI slider to one GameSettings value: on enable it loads the stored value into the slider
 * and label, and each user change writes the value back, updates the label and plays a click.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DarkTonic.MasterAudio;

public class SettingsSlider : MonoBehaviour 
{
	[SerializeField]
	private GameSettings.Types type;

	[SerializeField]
	private TextMeshProUGUI labelValue;
	
	private Slider slider;

	private bool ignoreValueChange;

	private void Awake()
	{
		slider = this.GetComponent<Slider>();
		slider.onValueChanged.AddListener((float a) => { this.OnSliderChanged(); });
	}

	private void OnEnable()
	{
		// The flag keeps the assignment below from firing the change listener, which would write
		// the setting back and play a click.
		ignoreValueChange = true;
		slider.value = Singleton<GameSettings>.Instance.GetSetting(type);
		labelValue.text = slider.value.ToString();
		ignoreValueChange = false;
	}

	private void OnSliderChanged()
	{
		if (ignoreValueChange)
		{
			return;
		}
		
		Singleton<GameSettings>.Instance.SetSetting(type, (int)slider.value);
		labelValue.text = slider.value.ToString();

		MasterAudio.PlaySoundAndForget("Click Slider");
	}
}
