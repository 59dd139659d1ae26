using UnityEngine;

/// <summary>
/// Places this rect beside alignTarget, to the right, or to the left when mirrored, with spacing
/// between them.
/// </summary>
public class AlignToSize : MonoBehaviour 
{
	[SerializeField]
	private float spacing;

	[SerializeField]
	private bool mirror;

	[SerializeField]
	private RectTransform alignTarget;

	private RectTransform rectTransform;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	private void LateUpdate()
	{
		float xtarget = 0;
		//If we're not mirrored we pivot to the right
		if (!mirror)
		{
			// e.g. a target 100 wide and this 40 wide, both with pivot 0.5 and spacing 10, gives
			// an offset of 50+20+10=80.
			xtarget = alignTarget.sizeDelta.x * (1 - alignTarget.pivot.x) //The left side of the target 
			          + rectTransform.sizeDelta.x * rectTransform.pivot.x //The left side of this obj
			          + spacing; //Distance between this obj and target
		}
		//Else, we pivot to the left
		else 
		{
			xtarget = -alignTarget.sizeDelta.x * alignTarget.pivot.x //The left side of the target 
			          + rectTransform.sizeDelta.x * (rectTransform.pivot.x - 1) //The left side of this obj
			          - spacing; //Distance between this obj and target
		}
		

		rectTransform.transform.localPosition = alignTarget.transform.localPosition + (Vector3.right * xtarget);
	}
}
