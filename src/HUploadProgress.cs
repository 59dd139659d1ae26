/*
 * Shows the localised Steam communication message as a centred label with animated trailing dots.
 * Every 0.25 seconds one dot is appended until three have been added, then the text resets to the
 * bare message.
 */
using TALSALIX;
using UnityEngine;
using UnityEngine.UI;

public class HUploadProgress : MonoBehaviour
{
	private HLabel label;
	private float textTimer;
	/*
	 * Static Builder
	 */
	public HUploadProgress Create(Transform transform)
	{
		var instance = new GameObject("Upload Progress").AddComponent<HUploadProgress>();
		instance.transform.SetParent(transform, false);
		instance.Init();
		return instance;
	}

	private void Init()
	{
		string message = Singleton<StringPool>.Instance.Get("UI", "tagSteamCommunication");

		label = HLabel.CreateLabel(transform, message, HLabel.Alignments.Center);
	}

	private void LateUpdate()
	{
		// textTimer starts at 0, so the first LateUpdate updates the text immediately.
		textTimer -= Time.deltaTime;

		if (textTimer <= 0)
		{
			textTimer = 0.25f;

			string message = Singleton<StringPool>.Instance.Get("UI", "tagSteamCommunication");
			// For a 10-character message, dots are added at lengths 10, 11 and 12; at 13 the next
			// tick resets it.
			if (label.Length >= message.Length + 3)
			{
				label.SetValue(message);
			}
			else
			{
				label.SetValue(label.Text + (".").ToString());
			}
		}
	}
}
