/*
 * Moves this object to the first player's ship position after each frame's updates.
 */
using UnityEngine;

public class ListenerFollower : MonoBehaviour 
{
	private void LateUpdate()
	{
		transform.position = GameManager.Instance.Players[0].Ship.transform.position;
	}
}
