/*
 * Declares an empty class with no members or behaviour of its own.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class GameRules
{
}
