// Stand-in for UnityEngine.UI graphics and selectables: Graphic, Image, Text, Selectable, Button, Slider; values kept, nothing drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		/// <summary>
		/// A plain field that stays null until set; Unity's Graphic.material gives the default
		/// material when none is set.
		/// </summary>
		public Material material;

		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Graphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		public Sprite sprite;
		public Type type;
		public FillMethod fillMethod = FillMethod.Radial360;
		public int fillOrigin;
		public bool preserveAspect;

		float fill = 1;
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}

	public class Selectable : MonoBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public bool interactable = true;
		public Transition transition = Transition.ColorTint;
		public ColorBlock colors;
		public SpriteState spriteState;

		// Interactable unless this or an enabled CanvasGroup on it or above it says otherwise.
		public bool IsInteractable()
		{
			if (!interactable)
				return false;
			// Every ancestor's groups count here; Unity stops climbing at a CanvasGroup whose
			// ignoreParentGroups is set.
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
					if (g.enabled && !g.interactable)
						return false;
			return true;
		}
	}

	// A host-side click is onClick.Invoke() on an active, interactable button.
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		public RectTransform fillRect;
		public SliderEvent onValueChanged = new SliderEvent();
		public bool wholeNumbers;

		float min, max = 1, current;

		public float minValue { get => min; set { min = value; this.value = current; } }
		public float maxValue { get => max; set { max = value; this.value = current; } }

		// Clamped to minValue..maxValue; listeners hear of each change.
		public float value
		{
			get => current;
			set
			{
				float v = Mathf.Clamp(value, min, max);
				if (wholeNumbers)
					v = Mathf.Round(v);
				if (v == current)
					return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
