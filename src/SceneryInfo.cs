/*
 * A component that tags an object with its scenery type.
 */
using System;
using UnityEngine;

public class SceneryInfo : MonoBehaviour
{
	public struct Flags
	{
		public bool light;

		public bool treasure;
	}

	public SceneryTypes type;
}
