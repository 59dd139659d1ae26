/*
 * Builds a wall segment between two points with a cap at each end and an enemy gunner ship whose
 * weapon fires from both caps. While the Padlock reports locked, the weapons cycle between bursts
 * of fire and pauses, and the caps glow in the given color. Unlocking stops the firing, darkens
 * the caps and plays a disable sound. Init is private and only reached through Create, which runs
 * it after Awake has set up the Padlock.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class Firewall : MonoBehaviour {

  //--Data--------------------------------------------
  [SerializeField] private GameObject capPrefab = null;
  [SerializeField] private ShipData gunnerPrefab = null;
  public Padlock Padlock { get; private set; }
  public bool IsWeaponActive { get; private set; }
  private FiringData firingData;

  private List<GameObject> caps = new List<GameObject>(2);
  private List<Transform> hardpoints = new List<Transform>(2);
  private List<Weapon> weapons = new List<Weapon>(2);
  private Ship gunner;

  private Color c_emissionColor;

  private float burstTimer;
  private float delayTimer;

  //--Public Methods----------------------------------
  public static Firewall Create(Vector3 from, Vector3 to, Transform parent, RoomEnvironment env, Color color, WeaponData weapon, FiringData firingData) {
    var gimmick = Instantiate(SharedAssets.Instance.fx.firewall, parent);
    gimmick.transform.position = (from + to) / 2.0f;
    gimmick.Init(from, to, env, color, weapon, firingData);
    return gimmick;
  }

  //--Private Methods---------------------------------
  private void Awake() {
    Padlock = new Padlock(OnLocked, OnUnlocked);
    gameObject.layer = LayerHelper.level;
  }

  private void Update() {
    // Alternates bursts and pauses: with burstTime 2 and burstDelay 1, the weapons are told to
    // fire every frame for about 2 seconds, then rest for about 1 second. The frame in which a
    // delay ends only rearms the burst, so firing resumes on the next frame.
    if (IsWeaponActive) {
      if (delayTimer > 0.0f) {
        delayTimer -= Time.deltaTime;
        if (delayTimer <= 0.0f) {
          burstTimer = firingData.burstTime;
        }
      } else if (burstTimer > 0.0f) {
        burstTimer -= Time.deltaTime;
        foreach (var weapon in weapons) {
          weapon.Fire(true);
        }
        if (burstTimer <= 0.0f) {
          delayTimer = firingData.burstDelay;
        }
      } else {
        // Both timers are spent, as on the first active frame, so a new burst starts here.
        burstTimer = firingData.burstTime;
      }
    }
  }

  private void Init(Vector3 from, Vector3 to, RoomEnvironment env, Color color, WeaponData weapon, FiringData firingData) {
    this.firingData = firingData;
    var rot = Quaternion.LookRotation(to - from);
    var cap_a = Instantiate(capPrefab, new Vector3(from.x, LevelGenerator.Instance.FloorHeight, from.z), rot, transform);
    var cap_b = Instantiate(capPrefab, new Vector3(to.x, LevelGenerator.Instance.FloorHeight, to.z), Quaternion.LookRotation(from - to), transform);
    var hardpoint1 = new GameObject("HP1").transform;
    // Hardpoints sit at height 0 under each cap and share its facing, so each weapon points toward
    // the other end of the wall.
    hardpoint1.position = new Vector3(cap_a.transform.position.x, 0.0f, cap_a.transform.position.z);
    hardpoint1.rotation = cap_a.transform.rotation;
    hardpoint1.SetParent(cap_a.transform, true);
    var hardpoint2 = new GameObject("HP2").transform;
    hardpoint2.position = new Vector3(cap_b.transform.position.x, 0.0f, cap_b.transform.position.z);
    hardpoint2.rotation = cap_b.transform.rotation;
    hardpoint2.SetParent(cap_b.transform, true);

    RScenery.UpdateMaterial(cap_a, env, 0.5f);
    RScenery.UpdateMaterial(cap_b, env, 0.5f);

    c_emissionColor = color;
    var mat1 = cap_a.GetComponent<MeshRenderer>().material;
    var mat2 = cap_a.GetComponent<MeshRenderer>().material;
    mat1.SetColor("_EmissonColor", color);
    mat2.SetColor("_EmissonColor", color);

    caps.Add(cap_a);
    caps.Add(cap_b);

    // The gunner is a real enemy-team ship levelled to the current difficulty, and it is passed to
    // both weapons as their owner.
    gunner = Ship.Create(gunnerPrefab, transform.position, Quaternion.identity, Composer.EnemyTeam);
    gunner.LevelUp(Composer.Level.difficulty);

    var weapon1 = Weapon.Create(weapon, gunner, hardpoint1);
    var weapon2 = Weapon.Create(weapon, gunner, hardpoint2);
    weapons.Add(weapon1);
    weapons.Add(weapon2);

    // A new firewall starts armed, unlike a forcefield, which starts off.
    SetState(true);
  }

  public void OnLocked() {
    SetState(true);
  }

  public void OnUnlocked() {
    SetState(false);
  }

  private void SetState(bool isActive) {
    IsWeaponActive = isActive;
    foreach (var slat in caps) {
      var mat = slat.GetComponent<MeshRenderer>().material;
      // Each cap gets its own material instance, so darkening one firewall leaves others made from
      // the same prefab unchanged.
      mat.SetColor("_EmissionColor", isActive ? c_emissionColor : Color.black);
    }
    if (!isActive) {
      MasterAudio.PlaySound3DAtTransformAndForget("Forcefield Disabled", transform);
    }
  }
}
