using UnityEngine;

public partial class Weapon
{
	/// <summary>
	/// Hit of a blast of radius around origin on col: true when the nearest point of col's bounds
	/// lies within radius. The damage factor is damageMod times the falloff at that distance
	/// (Constant: 1, ExpIn: GetMagnitude); the push points from origin to the target.
	/// </summary>
	private static bool GetRadiusImpact(Vector3 origin, float radius, Collider col, DamageFalloffTypes falloffType, float damageMod, out ImpactPacket ip)
	{
		Bounds b = col.bounds;
		Vector3 min = b.center - b.extents, max = b.center + b.extents;
		Vector3 point = new Vector3(Mathf.Clamp(origin.x, min.x, max.x), Mathf.Clamp(origin.y, min.y, max.y), Mathf.Clamp(origin.z, min.z, max.z));
		float dist = Vector3.Distance(origin, point);
		if (dist > radius)
		{
			ip = default(ImpactPacket);
			return false;
		}

		float falloff = falloffType == DamageFalloffTypes.ExpIn ? GetMagnitude(dist, radius) : 1f;
		Vector3 targetPos = col.transform.position;
		Vector3 dir = targetPos - origin;
		ip = new ImpactPacket(point, dir, -dir, col.gameObject.layer, targetPos, 10f, damageMod * falloff);
		return true;
	}
}
