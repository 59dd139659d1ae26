/*
 * Asset describing one location: its difficulty, tag, level layout and intro sound string.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class Location : ScriptableObject
{
	public int difficulty;
	public string tag;
	public LevelLayout layout;
	public string introSound;

	public Location()
	{
	}
}
