/*
 * Shows a full-screen black overlay whose CanvasGroup alpha is tweened to fade in or out, then
 * runs a callback and optionally destroys itself. Create builds the object, Init adds the
 * CanvasGroup and Image and stores the settings, and Play starts the tween chosen by type.
 * OnAlphaUpdate writes each tweened value into the group, and OnComplete runs once the tween ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HTransition : MonoBehaviour
{
	public enum Types
	{
		FadeIn,
		FadeOut,
	}

	private Image background;
	private CanvasGroup group;

	private Types type;
	private float duration;
	private Action onComplete;
	private bool destroy;

	/*
	 * Static builder
	 */
	public static void Create(Transform parent, Types type, float duration, Action onComplete, bool destroy = true)
	{
		var instance = new GameObject("Transistion").AddComponent<HTransition>();
		instance.transform.SetParent(parent, false);
		instance.Init(type, duration, onComplete, destroy);
		instance.Play();
	}

	private void Init(Types type, float duration, Action onComplete, bool destroy = true)
	{
		group = gameObject.AddComponent<CanvasGroup>();

		background = gameObject.AddComponent<Image>();
		// The size is taken from the screen's pixel dimensions at creation and is not updated if
		// the resolution changes later.
		background.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
		background.color = Color.black;

		this.type = type;
		this.duration = duration;
		this.onComplete = onComplete;
		this.destroy = destroy;
	}

	private void Play()
	{
		switch (type)
		{
			case Types.FadeIn: FadeIn(); break;
			case Types.FadeOut: FadeOut(); break;
		}
	}

	private void FadeIn()
	{
		// Cancels any tween already running on this object so two tweens do not write alpha at the
		// same time.
		LeanTween.cancel(gameObject);
		LTDescr lt = LeanTween.value(gameObject, 0, 1, duration);
		lt.setEase(LeanTweenType.easeInOutCubic);
		lt.setOnUpdate(OnAlphaUpdate);
		lt.setOnComplete(OnComplete);
	}

	private void FadeOut()
	{
		LeanTween.cancel(gameObject);
		// Starts from the current alpha, so a fade-out that begins partway through a fade-in
		// continues from there; a fresh CanvasGroup starts at 1, fading from 1 to 0.
		LTDescr lt = LeanTween.value(gameObject, group.alpha, 0, duration);
		lt.setEase(LeanTweenType.easeInOutCubic);
		lt.setOnUpdate(OnAlphaUpdate);
		lt.setOnComplete(OnComplete);
	}

	private void OnAlphaUpdate(float val)
	{
		group.alpha = val;
	}

	private void OnComplete()
	{
		if (onComplete != null) onComplete();
		// The callback runs before the object is destroyed, so it can still use the overlay.
		if (destroy) Destroy(gameObject);
	}
}
