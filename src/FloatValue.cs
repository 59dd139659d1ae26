/*
 * An asset holding one float, which can be created from the Unity asset menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class FloatValue : ScriptableObject
{
    public float value;
}
