// Stand-in for TextMeshPro (TMPro): UI text that keeps its text, colour, font and size; nothing drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { Left, Center, Right }

	public class TMP_FontAsset : ScriptableObject { }

	public abstract class TMP_Text : Graphic
	{
		public string text = string.Empty;
		public TMP_FontAsset font;
		public float fontSize = 36;
		public TextAlignmentOptions alignment;

		public float alpha
		{
			get => color.a;
			set => color.a = value;
		}

		// Plain estimates: half the font size per character of the longest line, 1.2 font sizes per line.
		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in text.Split('\n'))
					longest = System.Math.Max(longest, line.Length);
				return longest * fontSize * 0.5f;
			}
		}

		public float preferredHeight => text.Split('\n').Length * fontSize * 1.2f;
	}

	public class TextMeshProUGUI : TMP_Text { }
}
