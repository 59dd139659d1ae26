/*
 * Pooled effect that moves an entity to a point and holds it asleep for a delay. Init places the
 * entity at once, calls Sleep and plays the effect and sound; Update then counts down, wakes it,
 * calls Teleport on ships with the same point and returns itself to the pool.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Teleporter : MonoBehaviour
{
    public const float teleportDelay = 0.7f;
    private float teleportTimer;

    private Entity entity;

    public static void Create(Vector3 pos, Entity entity, float size, float duration, Color color)
    {
        var prefab = Singleton<SharedAssets>.Instance.fx.teleporter;
        var instance = PoolHelper.Get(PoolHelper.Types.Entities).Spawn(prefab.transform).GetComponent<Teleporter>();
        instance.Init(pos, entity, size, duration, color);
    }

    private void Init(Vector3 pos, Entity entity, float size, float duration, Color color)
    {
        transform.position = pos;

        this.entity = entity;
        entity.transform.position = pos;
        entity.Sleep();

        // Delay scales with duration: duration 2 gives 1.4 seconds, while effect speed 2/duration
        // and sound pitch 1/duration fall as duration grows.
        teleportTimer = teleportDelay * duration;

        FXOneshot.CreateTeleport(pos, size, color, 2f / duration);
        MasterAudio.PlaySound3DAtVector3AndForget("Teleport", pos, 1f, 1f / duration);
    }

    private void Update()
    {
        // While paused the countdown holds, so the entity stays asleep.
        if (GameManager.IsPaused) { return; }

        teleportTimer -= Time.deltaTime;

        if (teleportTimer <= 0)
        {
            entity.Wake();

            var ship = entity as Ship;

            if(ship)
            { 
                ship.Teleport(transform.position);
            }

            Despawn();
        }
    }

    private void Despawn()
    {
        PoolHelper.Get(PoolHelper.Types.Entities).Despawn(transform);
    }
}
