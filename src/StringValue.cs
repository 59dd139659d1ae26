using UnityEngine;

/// <summary>
/// A text asset holding one string.
/// </summary>
public class StringValue : ScriptableObject
{
	public string value;
}
