/*
 * On the OnDespawned message, detaches the object from any parent so it stops following it.
 */
using UnityEngine;

public class ResetTransform : MonoBehaviour
{
	void OnDespawned()
	{
		transform.parent = null;
	}
}
