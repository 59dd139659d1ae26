/*
 * Starts a drag of its own GameObject through DragController when BeginDrag is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragHandler : MonoBehaviour 
{
	public void BeginDrag()
	{
		DragController.SetDragItem(gameObject);
	}
}
