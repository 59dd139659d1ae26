/*
 * Asset holding the speed, deceleration and turn tuning values for movement.
 */
using UnityEngine;

[CreateAssetMenu]
public class MovementPreset : ScriptableObject {
  public float moveSpeed;
  public float moveDecel;
  public float turnSpeed;
  public float turnAccel;
  public float turnDecel;
}
