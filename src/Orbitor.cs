/*
 * A pooled satellite entity that circles its owner ship and fires its own weapon until it runs out
 * of shots, then explodes. Init builds the model in the owner's colours, plus a weapon parented to
 * this transform. The orbitor moves only when Orbit is called with its slot index and the total
 * count. Recoil from Fire builds up in localForces, which Orbit clamps and then slows down.
 */
using UnityEngine;

public class Orbitor : Entity
{    
    public OrbitorData OrbitorData { get; private set; }
    public Weapon Weapon { get; private set; }

    private Model model;
    
    private Ship owner;
    public float Health { get; private set; }
    public int Shots { get; private set; }

    private Vector3 localForces;
    private float localTime;

    public static Orbitor Create(OrbitorData orbitorData, Ship owner)
    {
        Orbitor o = PoolHelper.Get(PoolHelper.Types.Entities).Spawn(PooledAssets.Orbitor).GetComponent<Orbitor>();
        o.Init(orbitorData, owner);
        return o;
    }

    private void Init(OrbitorData orbitorData, Ship owner)
    {
        this.OrbitorData = orbitorData;
        this.owner = owner;

        model = Model.Create(orbitorData.meshData, transform.position, transform.rotation, transform, 9);
        model.SetEmission(owner.ShipColors.fx.Color);
        model.SetTeamColor(owner.ShipColors.primary.Color);

        Model.CreateSpawnFlash(model, model.transform);

        FXFlash.Create(model.transform.position, Vector3.zero, model.transform, 8, owner.ShipColors.fx.Color);

        Weapon = global::Weapon.Create(orbitorData.weapon, owner, transform);
        Weapon.IsOrbitorWeapon = true;

        // The shot supply is 150 scaled by the owner's orbitor ammo modifier. For example, a
        // modifier of 0.2 gives 180.
        Shots = Mathf.RoundToInt(150 * (1 + owner.ShipModifier.orbitorAmmoMod));
    }

    public bool Fire()
    {
        if (Weapon.Fire(false))
        {
            // Recoil pushes back by half of 1/Firerate. For example, a Firerate of 4 adds 0.125.
            localForces += Vector3.back * 1f / Weapon.Firerate * 0.5f;
            Shots--;

            // A true return means this shot used the last of the supply and the orbitor has
            // exploded and despawned.
            if(Shots <= 0)
            {
                Explode();
                return true;
            }
        }

        return false;
    }

    public void ResetOrbit()
    {
        localTime = 0;
    }

    public void Orbit(int index, int count)
    {
        float orbitDist = 0.85f;
        // Each axis of the recoil offset is clamped to ±0.85 before use.
        localForces = new Vector3(Mathf.Clamp(localForces.x, -orbitDist, orbitDist), Mathf.Clamp(localForces.y, -orbitDist, orbitDist), Mathf.Clamp(localForces.z, -orbitDist, orbitDist));

        float baseAngle = MathHelper.FDiv(index, count) * 360f;
        
        // Orbit speed is 180 degrees per second, plus 15 for each unit of the owner's forward
        // local speed, in either direction.
        float modSpeed = Mathf.Abs(owner.LocalVelocity.z) * 15 + 180;

        // localTime advances the same way for every slot, so the spacing between orbitors set by
        // baseAngle holds.
        localTime += modSpeed * Time.deltaTime;

        Vector3 localAngle = Quaternion.Euler(0, 0, baseAngle + localTime) * Vector3.right;

        // The circle lies in the owner's local XY plane and is scaled per axis. X reaches past
        // half the ship width by the model's scaled y extent plus recoil, Y is fixed at 0.85, and
        // Z bobs with time plus recoil.
        float newX = owner.Size.x / 2 + model.LocalBounds.extents.y * transform.localScale.y + localForces.x;
        float newY = orbitDist;
        float newZ = Mathf.Sin(Time.time) / 8f + localForces.z;

        localAngle += Vector3.forward;
        localAngle = Vector3.Scale(localAngle, new Vector3(newX, newY, newZ));

        transform.position = owner.transform.position + owner.transform.TransformDirection(localAngle);
        // Faces along the owner's forward direction, with up pointing away from the ship.
        transform.rotation = Quaternion.LookRotation(owner.transform.forward, transform.position - owner.transform.position);

        Decell();
    }

    private void InheritVelocity()
    {
        localForces -= transform.InverseTransformDirection(owner.Velocity) * 0.05f * Time.deltaTime;
        localForces.y -= owner.LocalVelocity.z * 0.05f * Time.deltaTime;
    }

    private void Decell()
    {
        if (localForces == Vector3.zero)
        {
            return;
        }

        localForces = MathHelper.Decelerate(localForces, 0.03f, Time.deltaTime);
    }

    public void Explode()
    {
        FXExplosion.CreateSlow(model.transform.position, Vector3.up, owner.ModelRoot, 2f);
        Debris.SpawnDebris(3f, 1f, model.transform.position, 10f, true, Vector3.up, owner.FXVelocity);
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("Ship Explosion", model.transform.position, 0.5f);
        Despawn();
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();

        // The model and weapon are released and cleared, so a reused orbitor gets new ones from
        // Init.
        model.Despawn();
        model = null;

        Weapon.Despawn();
        Weapon = null;

        localForces = Vector3.zero;
        localTime = 0;
    }
}
