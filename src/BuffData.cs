using UnityEngine;

[CreateAssetMenu]
public class BuffData : ScriptableObject {
	public string tag;

	/// <summary>
	/// Seconds between heal ticks; hullBonus and matterBonus act as per-second rates.
	/// </summary>
	public const float bonusInterval = .5f;
	public float duration;
	public bool cloak; //ending can have unpleasant visible pop
	public bool shield; //ending is commonly taking damage

	public float hullBonus;
	public float matterBonus;
	public WeaponModifier weaponModifier;
	public ShipModifier shipModifier;
}
