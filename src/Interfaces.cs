using UnityEngine;

/// <summary>
/// Anything that weapons can damage.
/// </summary>
public interface IHittable
{
	int ID { get; }
	short Team { get; }
	float TotalHealth { get; }
	bool ReflectsAttacks { get; }
	bool IsPenetrable { get; }
	bool ReceiveDamage(WeaponPacket wp, ImpactPacket ip);
}

/// <summary>
/// Anything a trigger can set off.
/// </summary>
public interface ITriggerable
{
	void Fire(GameObject sender);
}

/// <summary>
/// Anything that shows a tooltip.
/// </summary>
public interface ITooltip
{
	string TooltipTitle { get; }
	string TooltipContent { get; }
}
