/*
 * Asset settings for fragments: the weapon data they use, how many there are, and homing and
 * airburst flags.
 */
using UnityEngine;

[CreateAssetMenu]
public class FragmentData : ScriptableObject
{
    public const float impactFudge = 0.05f;

    public WeaponData weaponData;
    public int count;
    public bool homing;
    public bool airburst;
}
