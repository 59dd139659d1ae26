/*
 * Works as a destructible wall that blocks pathing until it is detonated, either by a trigger
 * through Fire or by its padlock's callback. Create instantiates the prefab and then tints it.
 * AddPathBlocker has to be called on its own to mark the area as blocked. Detonate plays the blast
 * effects, clears that same area and deactivates the object.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class Barricade : MonoBehaviour, ITriggerable
{
    [SerializeField]
    DecalData decal;

    public Padlock Padlock { get; private set; }

    private void Awake()
    {
        // The padlock is given Detonate as its callback, so opening the padlock blows up the
        // barricade.
        Padlock = new Padlock(null, Detonate);
        gameObject.layer = (int)Layers.Barricade;

        var col = gameObject.AddComponent<BoxCollider>();
        col.size = Vector3.one;


        // The box collider has unit size, so it scales with the transform to 1 x 0.35 x 0.5 times
        // LevelScale.
        transform.localScale = new Vector3(1, 0.35f, 0.5f) * LevelGenerator.Instance.LevelScale;
    }

    public static Barricade Create(Vector3 pos, Quaternion rot, Transform parent, RoomEnvironment env, Color color)
    {
        var obj = Instantiate(SharedAssets.Instance.fx.barricade, pos, rot, parent);
        obj.Init(env, color);
        return obj;
    }

    public void AddPathBlocker()
    {
        // Blocks a cube with sides of LevelScale centred on the barricade. Detonate passes the
        // same centre and size with false to undo it, so the two calls must stay matched.
        PathingHelper.ModifyPathing(transform.position, Vector3.one * LevelGenerator.Instance.LevelScale, true);
    }

    public void Fire(GameObject sender)
    {
        Detonate();
    }


    private void Init(RoomEnvironment env, Color color)
    {
        RScenery.UpdateMaterial(gameObject, env, 0.5f);
        gameObject.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", color);
    }

    public void Detonate()
    {
        // Once the object is inactive, later calls return here, so the effects and the pathing
        // change happen only once.
        if (!gameObject.activeSelf)
        {
            return;
        }

        // The effect origin is flattened to y 0, while the decal below uses the floor height
        // instead.
        Vector3 pos = new Vector3(transform.position.x, 0, transform.position.z);

        FXExplosion.CreateFast(pos, Vector3.up, null, 24);
        FXExplosion.CreateSlow(pos, Vector3.up, null, 24);
        FXExplosion.CreateSlow(pos, Vector3.up, null, 12);
        FXShockwave.Create(pos, 64, 0.5f, Colors.Blast.Color);
        FXFlash.Create(pos, Vector3.up, null, 24, Colors.Blast.Color);
        Blast.Create(pos, 0, 4, 0.75f, Colors.Blast.Color / 2, 1);
        Debris.SpawnDebris(4, 8, pos, 12, false, Vector3.up, Vector3.zero);
        ScreenShaker.DoShake(pos, new ScreenShakeParams(50, 2, 2));
        FXDecal.Create(new Vector3(pos.x, LevelGenerator.Instance.FloorHeight, pos.z), Vector3.up, decal, Colors.Blast.Color);
        MasterAudio.PlaySound3DAtVector3AndForget("Explosive Crack", pos);

        // Uses the unflattened position so it matches the area that AddPathBlocker blocked.
        PathingHelper.ModifyPathing(transform.position, Vector3.one * LevelGenerator.Instance.LevelScale, false);
        gameObject.SetActive(false);
    }
}
