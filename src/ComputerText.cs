/*
 * Types a string into a UI label one character every 0.1 seconds through a coroutine, showing a
 * block image while typing runs and hiding it once the last character is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class ComputerText : MonoBehaviour 
{
	private string text;
	private int curIndex;

	[SerializeField]
	private UnityEngine.UI.Text label;

	[SerializeField]
	private Image block;
	
	private float delayPerCharacter = 0.1f;

	StringBuilder sb = new StringBuilder();
	private Coroutine typing;

	/// <summary>
	/// The builder is cleared, so each new text replaces earlier ones.
	/// </summary>
	public void DisplayText(string text)
	{
		this.text = text;
		curIndex = 0;
		sb.Length = 0;
		// Stopping the running coroutine first keeps two typers from appending to the same builder
		// at once.
		if (typing != null) StopCoroutine(typing);
		typing = StartCoroutine(UpdateText());
	}
	
	IEnumerator UpdateText()
	{
		block.enabled = true;

		while (curIndex < text.Length)
		{
			sb.Append(text[curIndex]);
			label.text = sb.ToString();
			curIndex++;
			yield return new WaitForSeconds(delayPerCharacter);
		}

		block.enabled = false;
	}
}
