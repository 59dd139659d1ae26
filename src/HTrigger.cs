/*
 * Creates a sized rectangle filled with the menu background colour and forwards pointer enter and
 * exit events to the two callbacks passed to Create.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	Action onEnter;
	Action onExit;

	/*
	 * Static builder
	 */
	public static HTrigger Create(Transform parent, Vector2 size, Action onEnter, Action onExit)
	{
		var instance = new GameObject("Trigger").AddComponent<HTrigger>();
		instance.transform.SetParent(parent, false);
		instance.Init(size, onEnter, onExit);
		return instance;
	}

	private void Init(Vector2 size, Action onEnter, Action onExit)
	{
		// The RectTransform gives the rectangle its size, and the Image below makes it a raycast
		// target so pointer events reach it.
		var rT = gameObject.AddComponent<RectTransform>();
		rT.sizeDelta = size;
		this.onEnter = onEnter;
		this.onExit = onExit;

		var background = gameObject.AddComponent<Image>();
		background.color = UIResources.MenuBackground.Color;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// The null-conditional call lets either callback be null.
		onEnter?.Invoke();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		onExit?.Invoke();
	}
}
