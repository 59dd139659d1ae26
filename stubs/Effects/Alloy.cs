// Stand-in for Alloy's area light: its settings kept, nothing lit.
using UnityEngine;

public class AlloyAreaLight : MonoBehaviour
{
	public float Radius;
	public bool HasSpecularHighlight = true;
}
