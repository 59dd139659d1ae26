/*
 * Shows a pooled drone model that orbits its owning ship, bobs up and down and spins while it
 * does. Create spawns the object from the FX pool, and Init builds the model and sets the orbit
 * radius from the ship's size. Each Update looks the ship up again by id. While the ship sleeps,
 * Update hides the model and drops the glow, then restores both when it wakes. When the lookup
 * fails, the drone despawns itself and its model.
 */
using UnityEngine;

/// <summary>
/// Orbits the ship and spins around the drone's rotation axis
/// </summary>
public class DroneModel : MonoBehaviour
{
    private const float orbitSpeedX = 10;
    private const float orbitSpeedY = 2f;
    private const float rotationRate = 20f;
    private const float smoothRate = 6;

    /// <summary>
    /// Holds the ship's entity id rather than a reference. It is looked up every frame and set to
    /// -1 by Despawn.
    /// </summary>
    int owner;
    DroneData droneData;
    Vector3 orbitOffset;
    float orbitDist;

    private Model model;
    [SerializeField] Glow glowPrefab;
    FXGlow glow;

    public static DroneModel Create(int owner, DroneData droneData)
    {
        var obj = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.DroneModel).GetComponent<DroneModel>();
        obj.Init(owner, droneData);
        return obj;
    }

    private void Init(int owner, DroneData droneData)
    {
        this.owner = owner;
        this.droneData = droneData;
        var ship = Entity.Get(owner) as Ship;

        model = Model.Create(droneData.droneModel, transform.position, transform.rotation, transform, (int)Layers.Drone);
        // The orbit radius is the larger of the ship's x and y size plus 0.25, so a size of (2, 1)
        // gives 2.25. The drone starts on the ship's local forward axis.
        orbitDist = Mathf.Max(ship.Size.x, ship.Size.y) + 0.25f;
        orbitOffset = Vector3.forward * orbitDist;
    }

    // Update is called once per frame
    public void Update()
    {
        var ship = Entity.Get(owner) as Ship;

        if (ship)
        {
            // Lag Reduction
            if (ship.IsSleeping && model.gameObject.activeSelf)
            {
                model.gameObject.SetActive(false);

                if (glow)
                {
                    glow.Despawn();
                    glow = null;
                }
            }
            else if (!ship.IsSleeping)
            {
                if (!model.gameObject.activeSelf)
                {
                    model.gameObject.SetActive(true);
                }

                if (!glow)
                {
                    glow = FXGlow.Create(transform.position, transform, glowPrefab, 5, droneData.color.Color);
                }
            }

            if (ship.IsTeleporting)
            {
                // Snaps the drone to the ship during a teleport so the lerp below doesn't sweep it
                // across the level.
                transform.position = ship.transform.position;
            }

            float spd = orbitSpeedX + ship.Velocity.magnitude * 0.5f;
            float dist = Vector3.Distance(transform.position, ship.transform.position);
            // Speed is 10 plus half the ship's speed, divided by 1 plus twice any distance beyond
            // the orbit radius. A ship moving at 10 gives 15, and being 1 unit too far cuts that
            // to 15 / 3 = 5.
            spd /= (1 + Mathf.Max(dist - orbitDist, 0) * 2);

            // spd is multiplied by orbitSpeedX again, so an spd of 15 turns the offset 150 degrees
            // per second around the ship's local y axis.
            orbitOffset = Quaternion.Euler(0, spd * orbitSpeedX * Time.deltaTime, 0) * orbitOffset;

            float y = Mathf.Sin(Time.time * 2) * 0.35f;
            // The y value is overwritten each frame with a sine bob of amplitude 0.35, so height
            // never builds up.
            orbitOffset = new Vector3(orbitOffset.x, y, orbitOffset.z);
            Vector3 relativeOrbitPos = ship.transform.TransformPoint(orbitOffset);

            // The step factor is smoothRate times deltaTime, about 0.1 at 60 fps, so the drone
            // trails its target point.
            transform.position = Vector3.Lerp(transform.position, relativeOrbitPos, smoothRate * Time.deltaTime);

            var targetRot = transform.rotation;
            if (droneData.rotationDir != Vector3.zero)
            {
                var localRot = transform.TransformDirection(droneData.rotationDir.normalized);
                // The spin also scales with spd, so the drone spins more slowly while it lags
                // behind.
                targetRot *= Quaternion.Euler(localRot * spd * Time.deltaTime);
            }

            if (droneData.directional)
            {
                var euler = targetRot.eulerAngles;
                // A directional drone keeps the pitch and roll from its spin but takes the ship's
                // yaw.
                euler = new Vector3(euler.x, ship.transform.rotation.eulerAngles.y, euler.z);
                targetRot = Quaternion.Euler(euler);
            }

            transform.rotation = targetRot;
        }
        else
        {
            Despawn();
        }
    }

    public void Despawn()
    {
        // Clears the owner, then returns the model and this object's transform to the FX pool.
        owner = -1;
        model.Despawn();
        model = null;
        PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
    }
}
