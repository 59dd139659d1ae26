/*
 * Sets up the shared exploder singleton with a force, an optional direction, a fragment count and
 * whether to destroy the original, then asks it to fragment the target, which it tags "Exploder"
 * first.
 */
using Exploder;
using Exploder.Utils;

public class FXHelper
{
	// Exploders
	
	public static void ExplodeObject (UnityEngine.GameObject target, float force, int fragments, bool destroyOriginal, UnityEngine.Vector3 forceDir, Exploder.ExploderObject.OnExplosion callback = null)
	{
		target.tag = "Exploder";

		var exploderOb = ExploderSingleton.Instance;
		ExploderUtils.SetActive(exploderOb.gameObject, true);
		
		exploderOb.Force = force;
		// A zero direction turns the force vector off, since a zero vector has no direction to
		// normalize.
		exploderOb.UseForceVector = forceDir != UnityEngine.Vector3.zero;
		exploderOb.ForceVector = forceDir.normalized;

		exploderOb.TargetFragments = fragments;
		exploderOb.DestroyOriginalObject = destroyOriginal;
		exploderOb.ExplodeObject(target, callback);
	}
}
