/*
 * Declares a Weapon subclass that adds no members beyond Weapon.
 */
using UnityEngine;

public class SummonWeapon : Weapon
{

}
