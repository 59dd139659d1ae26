/*
 * Builds a barrier between two points from a stretched plane, a thin box collider, two end caps
 * with glow effects and a looping ambient sound. The Padlock toggles it: locked turns it on and
 * unlocked turns it off, and each toggle also marks the area blocked or walkable in the A*
 * pathfinding graph. While it is on, bodies on the ship, projectile or pickup layers that hit it
 * are pushed back. It refuses all damage and reports that it reflects attacks.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using DarkTonic.MasterAudio;

public class Forcefield : MonoBehaviour, IHittable {

  //--Data--------------------------------------------
  [SerializeField] private GameObject planePrefab = null;
  [SerializeField] private GameObject capPrefab = null;
  [SerializeField] private GameObject glowPrefab = null;
  [SerializeField] private AudioClip ambientSound = null;

  public Padlock Padlock { get; private set; }
  public bool IsFieldActive => collider.enabled;

  private GameObject plane;
  private new BoxCollider collider;

  private Color c_emissionColor;
  private AudioSource ambience;

  private List<GameObject> caps = new List<GameObject>(2);
  private List<GameObject> glows = new List<GameObject>(2);

  //--Public Methods----------------------------------
  public static Forcefield Create(Vector3 from, Vector3 to, Transform parent, RoomEnvironment env, Color color) {
    var instance = Instantiate(SharedAssets.Instance.fx.forcefield, parent);
    instance.transform.position = (from + to) / 2.0f;
    instance.Init(from, to, env, color);
    return instance;
  }

  //--Private Methods---------------------------------
  private void Awake() {
    Padlock = new Padlock(OnLocked, OnUnlocked);
    // Components are added in code. The kinematic, fully frozen Rigidbody keeps the barrier still
    // while it still raises collision events when moving bodies hit its collider.
    collider = gameObject.AddComponent<BoxCollider>();
    gameObject.layer = LayerHelper.level;

    ambience = gameObject.AddComponent<AudioSource>();
    ambience.clip = ambientSound;
    ambience.volume = 0.3f;
    ambience.spatialBlend = 1.0f;
    ambience.minDistance = 10.0f;
    ambience.maxDistance = 30.0f;
    ambience.dopplerLevel = 0.0f;
    ambience.pitch = 1.0f;
    ambience.loop = true;
    ambience.playOnAwake = false;
    ambience.rolloffMode = AudioRolloffMode.Linear;
    var rbody = gameObject.AddComponent<Rigidbody>();
    rbody.useGravity = false;
    rbody.isKinematic = true;
    rbody.constraints = 
      RigidbodyConstraints.FreezePositionX 
      | RigidbodyConstraints.FreezePositionY
      | RigidbodyConstraints.FreezePositionZ
      | RigidbodyConstraints.FreezeRotationX
      | RigidbodyConstraints.FreezeRotationY
      | RigidbodyConstraints.FreezeRotationZ;
  }

  private void Init(Vector3 from, Vector3 to, RoomEnvironment env, Color color) {
    var dist = Vector3.Distance(from, to);

    var pos = (from + to) / 2.0f;
    pos.Set(pos.x, LevelGenerator.Instance.FloorHeight, pos.z);
    var rot = Quaternion.LookRotation(to - from);
    plane = Instantiate(planePrefab, pos, rot, transform);
    // The plane's local z axis points from one end to the other, so scaling z by the distance
    // makes the plane span the gap.
    plane.transform.localScale = new Vector3(8.0f, 3.0f, dist);

    plane.GetComponent<MeshRenderer>().material.SetColor("_TintColor", color * 1.5f);

    var colliderWidth = 0.25f;
    Vector3 localColliderDims = new Vector3(colliderWidth, plane.transform.localScale.y, plane.transform.localScale.z);
    // Rotating the local size into world axes gives the box size. For ends at (0,0,0) and
    // (10,0,0), local (0.25, 3, 10) becomes about (10, 3, -0.25), which is why SetState takes
    // absolute values.
    Vector3 colliderDims = plane.transform.TransformDirection(localColliderDims);
    collider.size = colliderDims;

    var cap_a = Instantiate(capPrefab, new Vector3(from.x, LevelGenerator.Instance.FloorHeight, from.z), rot, transform);
    var cap_b = Instantiate(capPrefab, new Vector3(to.x, LevelGenerator.Instance.FloorHeight, to.z), Quaternion.LookRotation(from - to), transform);

    RScenery.UpdateMaterial(cap_a, env, 0.5f);
    RScenery.UpdateMaterial(cap_b, env, 0.5f);

    c_emissionColor = color;
    var mat1 = cap_a.GetComponent<MeshRenderer>().material;
    var mat2 = cap_a.GetComponent<MeshRenderer>().material;
    mat1.SetColor("_EmissonColor", color);
    mat2.SetColor("_EmissonColor", color);

    caps.Add(cap_a);
    caps.Add(cap_b);

    foreach (var cap in caps) {
      var renderer = cap.GetComponent<MeshRenderer>();
      var mesh = cap.GetComponent<MeshFilter>().mesh;
      var posOffset = cap.transform.forward * mesh.bounds.extents.z * cap.transform.localScale.z;
      var upOffset = renderer.bounds.extents.y;
      // The glow is placed at the cap's first child, so the cap prefab needs at least one child.
      var glowPos = cap.transform.GetChild(0).position;
      var glow = Instantiate(glowPrefab, glowPos, Quaternion.identity, cap.transform);
      var main = glow.GetComponent<ParticleSystem>().main;
      // Particles keep the field color but use a low fixed alpha.
      main.startColor = color.SetAlpha(0.0627451f);
      var light = glow.GetComponent<Light>();
      light.color = color;
      glows.Add(glow);
    }

    // A new forcefield starts off until its Padlock is locked.
    SetState(false);
  }

  public void OnLocked() {
    SetState(true);
  }

  public void OnUnlocked() {
    SetState(false);
  }

  private void SetState(bool isFieldOn) {

    plane.gameObject.SetActive(isFieldOn);
    collider.enabled = isFieldOn;

    var guo = new GraphUpdateObject();
    // Each side of the update box is at least LevelScale, so even the thin side covers a usable
    // area. With a size of (10, 3, -0.25) and a LevelScale of 4, the box is (10, 4, 4).
    Vector3 bound_size = new Vector3(
        Mathf.Max(Mathf.Abs(collider.size.x), LevelGenerator.Instance.LevelScale),
        Mathf.Max(Mathf.Abs(collider.size.y), LevelGenerator.Instance.LevelScale),
        Mathf.Max(Mathf.Abs(collider.size.z), LevelGenerator.Instance.LevelScale)
        );
    guo.bounds = new Bounds(transform.position, bound_size);
    guo.modifyWalkability = true;
    // Walkability is the inverse of the field: turning it on blocks pathing through the box, and
    // turning it off clears that block.
    guo.setWalkability = !isFieldOn;
    AstarPath.active.UpdateGraphs(guo);

    foreach (var slat in caps) {
      var mat = slat.GetComponent<MeshRenderer>().material;
      mat.SetColor("_EmissionColor", isFieldOn ? c_emissionColor : Color.black);
    }
    // Glows are hidden along with the field, and their particles are started again each time it
    // turns on.
    foreach (var glow in glows) {
      glow.gameObject.SetActive(isFieldOn);
      if (isFieldOn) {
        var ps = glow.GetComponent<ParticleSystem>();
        ps.Play();
      }
    }
    if (isFieldOn) {
      ambience.Play();
    } else {
      ambience.Stop();
    }
    if (!isFieldOn) {
      MasterAudio.PlaySound3DAtTransformAndForget("Forcefield Disabled", transform);
    }
  }

  private void OnCollisionEnter(Collision collision) {
    if (collision.gameObject.layer == LayerHelper.ship) {
      var ship = collision.gameObject.GetComponent<Ship>();
      // Ships and pickups get the contact normal as given, while projectiles get it negated.
      ship.ForcefieldKnockback(collision.contacts[0].point, collision.contacts[0].normal, collision.relativeVelocity);
    } else if (collision.gameObject.layer == LayerHelper.projectile) {
      var projectile = collision.gameObject.GetComponent<Projectile>();
      projectile.ForcefieldKnockback(collision.contacts[0].point, -collision.contacts[0].normal, collision.relativeVelocity);
    } else if (collision.gameObject.layer == LayerHelper.pickup) {
      var pickup = collision.gameObject.GetComponent<Pickup>();
      pickup.ForcefieldKnockback(collision.contacts[0].point, collision.contacts[0].normal, collision.relativeVelocity);
    }
  }

  public bool ReceiveDamage(WeaponPacket wp, ImpactPacket ip) {
    // Damage is always refused, and the members below give the field an ID and health of -1 and
    // enemy-team membership.
    return false;
  }
  public int ID => -1;
  public short Team => Composer.EnemyTeam;
  public float TotalHealth => -1;
  public bool ReflectsAttacks => true;
  public bool IsPenetrable => false;
}
