/*
 * Pickup settings for a bonus. Its auto-pickup rule and its light, despawn and lifetime flags all
 * depend on bonusType.
 */
using UnityEngine;

[CreateAssetMenu]
public class BonusData : PickupData {

	public BonusTypes bonusType;
	public float bonusValue;

	public override PickupTypes Type => PickupTypes.Bonus;
	/// <summary>
	/// Hull and Matter are taken only while the ship is below full (percent under 1), and Power
	/// only while Power is under 2. Data and Credits are always taken, and any other type never is.
	/// </summary>
	public override bool IsAutoPickup(Ship ship)
	{
		switch (bonusType)
		{
			case BonusTypes.Hull:
				return ship.HullPercent < 1;
			case BonusTypes.Data:
				return true;
			case BonusTypes.Matter:
				return ship.MatterPercent < 1;
			case BonusTypes.Credits:
				return true;
			case BonusTypes.Power:
				return ship.Power < 2;
			default:
				break;
		}
		return false;
	}

    public override bool IsInteractable => false;
	public override bool UseLight => bonusType != BonusTypes.Data;
	public override bool Despawns => bonusType != BonusTypes.Power;
    public override float Lifetime{
		get{
			if(bonusType == BonusTypes.Matter){
				// Matter lasts twice the base lifetime, e.g. a base of 10 gives 20.
				return base.Lifetime * 2;
			}
			return base.Lifetime;
		}
	}
}
