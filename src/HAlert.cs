/*
 * Pooled UI alert that shows a sprite and, over its duration, shrinks from 1.5 times scale to
 * normal while its rotation eases back to none. Create spawns it from the UI pool under a parent
 * and calls Init. Update advances a local clock and returns the alert to the pool once the clock
 * reaches the duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class HAlert : MonoBehaviour
{
    private const PoolHelper.Types pool = PoolHelper.Types.UI;
    private const float tweenScale = 1.5f;
    private const float rotationRate = 120f;
    
    private Vector2 size;
    private float duration;
    private float localTime;
    private HImage image;

    /// <summary>
    /// The image is built once per pooled object and reused on every spawn.
    /// </summary>
    private void Awake ()
    {
        image = HImage.Create(transform, null, Vector2.zero, Colors.UIPrimary.Color.SetAlpha(0.25f));
    }

    public static HAlert Create (Transform parent, Vector2 size, float duration, Sprite sprite)
    {
        var a = PoolHelper.Get(PoolHelper.Types.UI).Spawn(PooledAssets.Alert, parent.position, parent.rotation, parent).GetComponent<HAlert>();

        a.Init(size, duration, sprite);

        return a;
    }

    private void Init (Vector2 size, float duration, Sprite sprite)
    {
        this.size = size;
        this.duration = duration;

        image.SetImage(sprite);
        image.SetSize(size);

        UpdateScale();
        UpdateRotation();
    }

    private void Update ()
    {
        localTime += Time.deltaTime;

        if (localTime >= duration)
        {
            Despawn();
        }
        else
        {
            UpdateScale();
            UpdateRotation();
        }
    }

    private void UpdateRotation ()
    {
        // The starting angle grows with duration, so a 2 second alert starts at 240 degrees.
        var target = Quaternion.Euler(0, 0, rotationRate * duration);

        // This is the elapsed fraction from 0 to 1, not an angle.
        float zRot = localTime / duration;

        transform.localRotation = Quaternion.Lerp(target, Quaternion.identity, zRot);
    }

    private void UpdateScale ()
    {
        float scale = localTime / duration;

        transform.localScale = Vector3.Lerp(Vector3.one * tweenScale, Vector3.one, scale);
    }

    public void Despawn ()
    {
        // The clock is reset here because Init does not clear it and the pooled object is reused.
        localTime = 0;

        // The alert is detached from its parent before it goes back to the pool.
        transform.parent = null;

        PoolHelper.Get(pool).Despawn(transform);
    }
}
