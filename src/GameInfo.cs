/*
 * Holds the game's version label as a compile-time string constant.
 */
using UnityEngine;

public class GameInfo
{
	public const string version = "1.08b";
}
