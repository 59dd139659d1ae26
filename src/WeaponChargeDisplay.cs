using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads the primary weapon each frame, but only while the player has a ship.
/// </summary>
public class WeaponChargeDisplay : UIObject
{
    [SerializeField] Image indicator;

    bool chargedLastFrame;

	// Update is called once per frame
	void Update ()
    {
        if(player.Ship)
        {
            Weapon weapon = player.Ship.Primary;
        }
	}
}
