// Stand-in for UnityStandardAssets.ImageEffects: camera effects that keep their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		public float blurSpread;
	}

	public class GlobalFog : MonoBehaviour
	{
		public bool heightFog;
		public float height;
		public float heightDensity;
		public float startDistance;
	}
}
