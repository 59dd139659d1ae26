/*
 * Asset holding a spread type and amount, creatable from Unity's Create menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class SpreadData : ScriptableObject
{
    public SpreadTypes type;
    public float amount;
}
