/*
 * Roof that fades out to reveal a room and fades back in. Hide swaps the opaque mesh for the
 * transparent and shadow-casting ones and tweens the transparent materials' alpha to 0. Show
 * tweens the alpha back to 1 and, when the tween ends, restores the opaque mesh. A static set
 * records roofs that are fading out or hidden, which IsAnyRoofHidden reports on. OnDestroy removes
 * a roof from that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class Roof : MonoBehaviour
{
	public GameObject opaque;
	[FormerlySerializedAs("fade")]
	public GameObject transparent;
	public GameObject shadowcaster;
	MeshCollider trigger;

	/// <summary>
	/// Shared by all roofs. A roof joins when a fade-out starts and leaves when a fade-in starts or
	/// when it is destroyed.
	/// </summary>
	static HashSet<Roof> hiddenRoofs = new HashSet<Roof>();
	public static bool IsAnyRoofHidden { get { return hiddenRoofs.Count > 0; } }

	Room room;
	State state;
	Material[] transparentMaterials;
	float fadeSpeed = 4;

	public Roof()
	{

	}

	void Awake()
	{
		gameObject.layer = LayerHelper.viewer;
		// .materials returns instances for this renderer, so alpha changes affect only this roof.
		transparentMaterials = transparent.GetComponent<MeshRenderer>().materials;
	}

	public void Init(Room room)
	{
		this.room = room;
		Scale(transform.localScale);
	}

	enum State
	{
		Limbo,
		Visible,
		Hidden,
		FadingIn,
		FadingOut
	}

	/// <summary>
	/// Uniform scaling
	/// </summary>
	public void Scale(Vector3 scale)
	{
		// y becomes the smaller of x and z, so a scale of (10, 3, 6) becomes (10, 6, 6).
		scale.Set(scale.x, Mathf.Min(scale.x, scale.z), scale.z);
		transform.localScale = scale;
	}

	public void Show()
	{
		SetAlpha(1);
	}

	public void Hide()
	{
		SetAlpha(0);
	}

	void SetAlpha(float alpha)
	{
		if (alpha < 1)
		{
			LeanTween.cancel(gameObject);
			state = State.FadingOut;
			hiddenRoofs.Add(this);

			opaque.gameObject.SetActive(false);
			// The transparent mesh is shown before the tween starts, so the fade-out is visible.
			transparent.gameObject.SetActive(true);
			shadowcaster.gameObject.SetActive(true);

			// The tween starts from the first material's current alpha, so an interrupted fade
			// carries on from where it stopped. It lasts 1/fadeSpeed, which is 0.25 s.
			var tween = LeanTween.value(gameObject, transparentMaterials[0].GetColor("_Color").a, alpha, 1f / fadeSpeed);
			tween.setEase(LeanTweenType.easeOutSine);
			tween.setOnUpdate(OnValueCallback);
			tween.setOnComplete(OnTransparentFadeCompleted);
		} else if (alpha >= 1f)
		{
			LeanTween.cancel(gameObject);
			state = State.FadingIn;
			hiddenRoofs.Remove(this);

			// During a fade-in, the transparent mesh stays active; the opaque mesh returns only
			// when the tween completes.
			var tween = LeanTween.value(gameObject, transparentMaterials[0].GetColor("_Color").a, alpha, 1f / fadeSpeed);
			tween.setEase(LeanTweenType.easeOutSine);
			tween.setOnUpdate(OnValueCallback);
			tween.setOnComplete(OnOpaqueFadeCompleted);
		}
	}

	void OnValueCallback(float val)
	{
		SetMaterialAlpha(val);
	}

	void SetMaterialAlpha(float alpha)
	{
		// Every transparent material gets the same alpha, and its RGB is kept.
		foreach (var material in transparentMaterials)
		{
			var color = material.GetColor("_Color");
			material.SetColor("_Color", color.SetAlpha(alpha));
		}
	}

	void OnTransparentFadeCompleted()
	{
		state = State.Hidden;
	}

	void OnOpaqueFadeCompleted()
	{
		opaque.gameObject.SetActive(true);
		transparent.gameObject.SetActive(false);
		shadowcaster.gameObject.SetActive(false);
		state = State.Visible;
	}

	void OnDestroy()
	{
		// Removing the roof here stops a destroyed roof from keeping IsAnyRoofHidden true.
		if (hiddenRoofs.Contains(this))
		{
			hiddenRoofs.Remove(this);
		}
	}
}
