using UnityEngine;

/// <summary>
/// Shared result buffers for the non-allocating physics queries.
/// </summary>
public static class PhysicsHelper
{
	public enum cBufferTypes { Default }

	const int bufferSize = 256;

	public static Collider[][] cBuffers = { new Collider[bufferSize] };
	public static RaycastHit[][] hBuffers = { new RaycastHit[bufferSize] };
}
