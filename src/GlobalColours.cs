/*
 * Holds the game's serialized palette as a singleton, made of single colours keyed by the Types
 * enum and ColorTheme presets keyed by ColorTheme.Presets. The static Get and GetPreset read
 * through Instance, so a GlobalColours object must exist in the scene before either is called.
 * GetColor and SetColor map an enum value to its matching field through a switch. A new enum
 * member therefore needs a case in each switch before it can be read or written.
 */
using UnityEngine;

public class GlobalColours : Singleton<GlobalColours>
{
	/// <summary>
	/// GetColor maps all 24 members, while SetColor covers only 16 of them.
	/// </summary>
	public enum Types { Shield, Hull, Power, Energy, Kinetic, Exotic, UIText, UIBackground, UIBorder, UIPanel, Weapon, Fuel, Currency,
		SecurityLevel1, SecurityLevel2, SecurityLevel3, Munition, Explosive, Antimatter, PickupConsumable, PickupPrimary, PickupSecondary, PickupTech, PickupObjective };

	/// <summary>
	/// Colours are set in the inspector; until then, default leaves each one transparent black.
	/// </summary>
	[SerializeField] Color shield = default;
	[SerializeField] Color hull = default;
	[SerializeField] Color fuel = default;
	[SerializeField] Color currency = default;
	[SerializeField] Color power = default;
	[SerializeField] Color energy = default;
	[SerializeField] Color kinetic = default;
	[SerializeField] Color exotic = default;
	[SerializeField] Color weapon = default;
	[SerializeField] Color uiText = default;
	[SerializeField] Color uiBackground = default;
	[SerializeField] Color uiBorder = default;
	[SerializeField] Color uiPanel = default;
	[SerializeField] Color securityLevel1 = default;
	[SerializeField] Color securityLevel2 = default;
	[SerializeField] Color securityLevel3 = default;
	[SerializeField] Color munition = default;
	[SerializeField] Color explosive = default;
	[SerializeField] Color antimatter = default;
	[SerializeField] Color pickupConsumable = default;
	[SerializeField] Color pickupPrimary = default;
	[SerializeField] Color pickupSecondary = default;
	[SerializeField] Color pickupTech = default;
	[SerializeField] Color pickupObjective = default;

	/// <summary>
	/// Themes are serialized references; an unassigned one stays null, and GetPreset returns it as
	/// null.
	/// </summary>
	[SerializeField] ColorTheme energyGreen = default;
	[SerializeField] ColorTheme kineticYellow = default;
	[SerializeField] ColorTheme missileYellow = default;
	[SerializeField] ColorTheme energyBlue = default;
	[SerializeField] ColorTheme exoticPink = default;
	[SerializeField] ColorTheme blast = default;
	[SerializeField] ColorTheme enemyBullet = default;
	[SerializeField] ColorTheme enemyHoming = default;
	[SerializeField] ColorTheme antimatterPurple = default;
	[SerializeField] ColorTheme enemyBounce = default;
	[SerializeField] ColorTheme friendly = default;

	/// <summary>
	/// Static shortcut that forwards to the singleton's GetColor.
	/// </summary>
	public static Color Get(Types type)
	{
		return Instance.GetColor(type);
	}
	public Color GetColor(Types type)
	{
		switch (type)
		{
			case Types.Shield:
				return shield;
			case Types.Hull:
				return hull;
			case Types.Power:
				return power;
			case Types.Energy:
				return energy;
			case Types.Kinetic:
				return kinetic;
			case Types.Exotic:
				return exotic;
			case Types.UIText:
				return uiText;
			case Types.UIBackground:
				return uiBackground;
			case Types.UIBorder:
				return uiBorder;
			case Types.UIPanel:
				return uiPanel;
			case Types.Weapon:
				return weapon;
			case Types.Fuel:
				return fuel;
			case Types.Currency:
				return currency;
			case Types.SecurityLevel1:
				return securityLevel1;
			case Types.SecurityLevel2:
				return securityLevel2;
			case Types.SecurityLevel3:
				return securityLevel3;
			case Types.Munition:
				return munition;
			case Types.Explosive:
				return explosive;
			case Types.Antimatter:
				return antimatter;
			case Types.PickupConsumable:
				return pickupConsumable;
			case Types.PickupPrimary:
				return pickupPrimary;
			case Types.PickupSecondary:
				return pickupSecondary;
			case Types.PickupTech:
				return pickupTech;
			case Types.PickupObjective:
				return pickupObjective;
			// Every Types member has a case above, so white is returned only for an integer cast
			// to Types that lies outside the enum, such as (Types)99.
			default:
				return Color.white;
		}
	}
	/// <summary>
	/// Writes only Shield through Currency, plus Munition, Explosive and Antimatter. For the three
	/// security levels and the five pickup types the switch matches nothing, and no colour changes.
	/// </summary>
	public void SetColor(Types type, Color color)
	{
		switch (type)
		{
			case Types.Shield:
				shield = color;
				break;
			case Types.Hull:
				hull = color;
				break;
			case Types.Power:
				power = color;
				break;
			case Types.Energy:
				energy = color;
				break;
			case Types.Kinetic:
				kinetic = color;
				break;
			case Types.Exotic:
				exotic = color;
				break;
			case Types.UIText:
				uiText = color;
				break;
			case Types.UIBackground:
				uiBackground = color;
				break;
			case Types.UIBorder:
				uiBorder = color;
				break;
			case Types.UIPanel:
				uiPanel = color;
				break;
			case Types.Weapon:
				weapon = color;
				break;
			case Types.Fuel:
				fuel = color;
				break;
			case Types.Currency:
				currency = color;
				break;
			case Types.Munition:
				munition = color;
				break;
			case Types.Explosive:
				explosive = color;
				break;
			case Types.Antimatter:
				antimatter = color;
				break;
		}
	}

	/// <summary>
	/// Returns the singleton's theme for the preset, or null for any preset without a case, so
	/// callers have to handle null.
	/// </summary>
	public static ColorTheme GetPreset(ColorTheme.Presets preset)
	{
		switch (preset)
		{
			case ColorTheme.Presets.EnergyGreen:
				return Instance.energyGreen;
			case ColorTheme.Presets.KineticYellow:
				return Instance.kineticYellow;
			case ColorTheme.Presets.MissileYellow:
				return Instance.missileYellow;
			case ColorTheme.Presets.EnergyBlue:
				return Instance.energyBlue;
			case ColorTheme.Presets.ExoticPink:
				return Instance.exoticPink;
			case ColorTheme.Presets.Blast:
				return Instance.blast;
			case ColorTheme.Presets.EnemyBullet:
				return Instance.enemyBullet;
			case ColorTheme.Presets.EnemyHoming:
				return Instance.enemyHoming;
			case ColorTheme.Presets.AntimatterPurple:
				return Instance.antimatterPurple;
			case ColorTheme.Presets.EnemyBounce:
				return Instance.enemyBounce;
			case ColorTheme.Presets.Friendly:
				return Instance.friendly;
			default:
				return null;
		}
	}

}
