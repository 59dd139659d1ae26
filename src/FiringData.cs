/*
 * Asset holding burst timing values: burst time, delay and weight.
 */
using UnityEngine;

[CreateAssetMenu]
public class FiringData : ScriptableObject {

	public float burstTime;
	public float burstDelay;
	public float burstWeight;
}
