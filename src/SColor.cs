/*
 * Wraps a single read-only Color in an asset. Create builds an instance at runtime and sets the
 * private field directly.
 */
using UnityEngine;


[CreateAssetMenu]
public class SColor : ScriptableObject
{
	[SerializeField]
	Color _color;
	public Color Color { get { return _color; } }

	public static SColor Create(Color color)
	{
		SColor sColor = ScriptableObject.CreateInstance<SColor>();
		sColor._color = color;
		return sColor;
	}
}
