/*
 * Wraps a pooled mesh object that either shows a static mesh or acts as an effect copied from
 * another Model's mesh: a hit flash, a spawn flash, a freeze shell or a cloak. Each Create method
 * spawns an instance from the Model pool and runs the matching Init, which records the kind in
 * type. The flashes tween an extrusion value and despawn themselves when done, while the other
 * kinds stay until Despawn is called. Most setters write colors and floats into the renderer's
 * per-instance material.
 */
using UnityEngine;

public class Model : MonoBehaviour {

  //--Data----------------------------------------
  public Bounds WorldBounds => renderer.bounds;
  public Bounds LocalBounds {
    get {
      // A Unity object converts to false when it is missing, so a model with no mesh falls back to
      // its renderer's bounds in world space.
      if (filter.sharedMesh) {

        return filter.sharedMesh.bounds;
      } else {
        return WorldBounds;
      }
    }
  }

  public const float hitFlashDuration = 0.1f;
  public const float freezeSizeAdd = 0.05f;

  private MeshRenderer renderer;
  private MeshFilter filter;

  public const PoolHelper.Types pool = PoolHelper.Types.Model;

  private enum Types {
    Static, HitFlash, SpawnFlash, FreezeShell, Cloak
  }

  /// <summary>
  /// Read by Despawn and GrowFreezeShell to tell which kind this pooled instance currently is.
  /// </summary>
  private Types type = Types.Static;

  //----------------------------------------------
  public static Model Create(MeshData meshData, Vector3 pos, Quaternion rot, Transform parent, int layer) {
    var m = PoolHelper.Get(PoolHelper.Types.Model).Spawn(SharedAssets.Instance.fx.model.transform, pos, rot, parent).gameObject.GetComponent<Model>();
    m.Init(meshData);
    m.gameObject.layer = layer;
    return m;
  }

  public static Model CreateHitFlash(Model source, Transform parent) {
    var flash = PoolHelper.Get(PoolHelper.Types.Model).Spawn(SharedAssets.Instance.fx.model.transform, parent.position, parent.rotation, parent).gameObject.GetComponent<Model>();
    flash.InitHitFlash(source);
    return flash;
  }

  public static Model CreateSpawnFlash(Model source, Transform parent) {
    var flash = PoolHelper.Get(PoolHelper.Types.Model).Spawn(SharedAssets.Instance.fx.model.transform, parent.position, parent.rotation, parent).gameObject.GetComponent<Model>();
    flash.InitSpawnFlash(source);
    return flash;
  }

  public static Model CreateFreezeShell(Model source, Transform parent) {
    var shell = PoolHelper.Get(PoolHelper.Types.Model).Spawn(SharedAssets.Instance.fx.model.transform, parent.position, parent.rotation, parent).gameObject.GetComponent<Model>();
    shell.InitFreezeShell(source);
    return shell;
  }

  public static Model CreateCloakMesh(Model source, Color color, Transform parent) {
    var cloak = PoolHelper.Get(PoolHelper.Types.Model).Spawn(SharedAssets.Instance.fx.model.transform, parent.position, parent.rotation, parent).gameObject.GetComponent<Model>();
    cloak.InitCloakMesh(source, color);
    return cloak;
  }

  /// <summary>
  /// Hit and spawn flashes cancel their tween here; the parent and layer are cleared so a reused
  /// instance does not inherit them.
  /// </summary>
  public void Despawn() {
    // Only the two flash kinds start a tween in this class, and Despawn is also their tween's
    // completion callback.
    if (type == Types.HitFlash || type == Types.SpawnFlash) {
      LeanTween.cancel(gameObject);
    }
    transform.parent = null;
    gameObject.layer = 0;
    PoolHelper.Get(PoolHelper.Types.Model).Despawn(transform);
  }

  //----------------------------------------------
  private void Awake() {
    // Renderer and filter are added once per pooled object and reused by every later Init.
    renderer = gameObject.AddComponent<MeshRenderer>();
    filter = gameObject.AddComponent<MeshFilter>();
  }

  private void Init(MeshData meshData) {
    // Each Init resets type, so a reused instance drops its previous kind.
    type = Types.Static;
    renderer.material = meshData.material;
    filter.sharedMesh = meshData.mesh;
    transform.localScale = meshData.scale;
    transform.localRotation = Quaternion.Euler(meshData.rotation);
  }

  private void InitHitFlash(Model source) {
    type = Types.HitFlash;
    filter.sharedMesh = source.filter.sharedMesh;
    renderer.material = SharedAssets.Instance.fx.damageFlash;
    transform.localScale = Vector3.one;
    // Extrusion eases from 0.5 to hitFlashDuration (0.1) over 0.1 seconds, after which the flash
    // despawns.
    var from = 0.5f;
    var to = hitFlashDuration;
    LeanTween.value(gameObject, from, to, hitFlashDuration).setEaseOutCubic().setOnUpdate(OnHitFlashUpdate).setOnComplete(Despawn);
  }

  private void InitSpawnFlash(Model source) {
    type = Types.SpawnFlash;
    filter.sharedMesh = source.filter.sharedMesh;
    renderer.material = SharedAssets.Instance.fx.damageFlash;
    transform.localScale = Vector3.one;
    var duration = 0.5f;
    // A spawn flash eases extrusion from 1.5 to 0 over half a second and reuses the hit-flash
    // update callback.
    var from = 1.5f;
    var to = 0.0f;
    LeanTween.value(gameObject, from, to, duration).setEaseOutCubic().setOnUpdate(OnHitFlashUpdate).setOnComplete(Despawn);
  }

  private void InitFreezeShell(Model source) {
    type = Types.FreezeShell;
    filter.sharedMesh = source.filter.sharedMesh;
    // The freeze shell shares one material asset instead of getting its own instance.
    renderer.sharedMaterial = SharedAssets.Instance.fx.freezeMaterial;
    var parent = transform.parent;
    // Detaching first makes the scale apply in world space, and assigning the parent back keeps
    // that world scale. A source local scale of (1,1,1) gives a shell of 1.05 in world terms.
    transform.parent = null;
    transform.localScale = source.transform.localScale * (1.0f + (freezeSizeAdd));
    transform.parent = parent;
  }

  public void GrowFreezeShell(Model source, float stackCount) {
    if (type != Types.FreezeShell) {
      Debug.LogError("Attemped to grow non-freeze model");
      return;
    }
    var parent = transform.parent;
    transform.parent = null;
    // Scale grows linearly with stacks: a stackCount of 3 gives 1 + 3 × 0.05 = 1.15 times the
    // source's local scale.
    transform.localScale = source.transform.localScale * (1.0f + (stackCount * freezeSizeAdd));
    transform.parent = parent;
  }

  private void InitCloakMesh(Model source, Color color) {
    type = Types.Cloak;
    filter.sharedMesh = source.filter.sharedMesh;
    renderer.material = SharedAssets.Instance.fx.cloakMaterial;
    renderer.material.SetColor("_Glow", color);
    // The cloak reuses the source material's _BumpMap texture as its _Normals input.
    renderer.material.SetTexture("_Normals", source.renderer.material.GetTexture("_BumpMap"));
    transform.localScale = Vector3.one;
  }

  private void OnHitFlashUpdate(float val) {
    // Drives the _Extrusion float of this instance's material, and both flash tweens use it.
    renderer.material.SetFloat("_Extrusion", val);
  }

  public void Show() {
    renderer.enabled = true;
  }

  public void Hide() {
    renderer.enabled = false;
  }

  public void SetSharedMaterial(Material material) {
    renderer.sharedMaterial = material;
  }

  public void SetEmission(Color color) {
    renderer.material.SetColor(ShaderHelper.EmissionColorID, color);
  }

  public void SetTint(Color color) {
    renderer.material.SetColor(ShaderHelper.TintColorID, color);
  }

  public void SetColor(Color color) {
    renderer.material.SetColor(ShaderHelper.ColorID, color);
  }

  public void SetTeamColor(Color color) {
    // Only the first team slot gets a color, and the other three are set to black.
    renderer.material.SetColor(ShaderHelper.Team0ColorID, color);
    renderer.material.SetColor(ShaderHelper.Team1ColorID, Color.black);
    renderer.material.SetColor(ShaderHelper.Team2ColorID, Color.black);
    renderer.material.SetColor(ShaderHelper.Team3ColorID, Color.black);
  }

  public void SetSceneryColors(Color color1, Color color2) {
    renderer.material.SetColor(ShaderHelper.Team0ColorID, color1);
    renderer.material.SetColor(ShaderHelper.Team1ColorID, color2);
    renderer.material.SetColor(ShaderHelper.Team2ColorID, Color.black);
    renderer.material.SetColor(ShaderHelper.Team3ColorID, Color.black);
  }

  public void SetPickupColor(Color color) {
    // The first three slots share the color, and the fourth is black.
    renderer.material.SetColor(ShaderHelper.Team0ColorID, color);
    renderer.material.SetColor(ShaderHelper.Team1ColorID, color);
    renderer.material.SetColor(ShaderHelper.Team2ColorID, color);
    renderer.material.SetColor(ShaderHelper.Team3ColorID, Color.black);
  }

  public void SetRimColor(Color color, float weight) {
    renderer.material.SetFloat(ShaderHelper.RimWeightID, weight);
    // Rim power is fixed at 2, so only the weight and color come from the caller.
    renderer.material.SetFloat(ShaderHelper.RimPowerID, 2.0f);
    renderer.material.SetColor(ShaderHelper.RimColorID, color);
  }
}
