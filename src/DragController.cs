/*
 * Static drag state for one UI item at a time: the item follows the mouse each frame and is either
 * dropped onto a target or, on the right mouse button, returned to its parent and position from
 * when the drag began.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragController : MonoBehaviour 
{
	private static GameObject itemBeingDragged;
	private static Transform startParent;
	private static Vector3 startPosition;

	public static GameObject ItemBeingDragged
	{
		get { return itemBeingDragged; }
	}

	public static Transform StartParent
	{
		get { return startParent; }
	}
	
	private void Update()
	{
		if (!itemBeingDragged)
		{
			return;
		}

		itemBeingDragged.transform.position = Input.mousePosition;

		if (Input.GetKey(KeyCode.Mouse1))
		{
			ResetDragItem();
		}
	}

	public static void SetDragItem(GameObject item)
	{
		//If we already have a drag item we just return
		if (itemBeingDragged)
		{
			return;
		}
		
		itemBeingDragged = item;

		startParent = itemBeingDragged.transform.parent;
		startPosition = itemBeingDragged.transform.position;

		itemBeingDragged.transform.SetParent(itemBeingDragged.transform.parent);
		// Turning off raycast blocking lets pointer events reach whatever lies under the dragged
		// item; both drop and reset turn it back on.
		itemBeingDragged.GetComponent<CanvasGroup>().blocksRaycasts = false;
	}

	public static void DropDragItem(Transform dropTarget)
	{
		itemBeingDragged.transform.SetParent(dropTarget);
		itemBeingDragged.transform.position = dropTarget.position;
		itemBeingDragged.GetComponent<CanvasGroup>().blocksRaycasts = true;

		// Clearing the item ends the drag, so Update stops moving it and SetDragItem accepts a new
		// one.
		itemBeingDragged = null;
	}

	public static void ResetDragItem()
	{
		if (!itemBeingDragged)
		{
			return;
		}
		
		itemBeingDragged.transform.SetParent(startParent);
		itemBeingDragged.transform.position = startPosition;
		itemBeingDragged.GetComponent<CanvasGroup>().blocksRaycasts = true;

		itemBeingDragged = null;
	}
}
