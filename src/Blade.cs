/*
 * Shows a blade model spinning about a set axis. Callers call Spin every frame to speed it up
 * toward the data's rate. On frames without a Spin, LateUpdate slows it at half that rate. Create
 * takes the object from the FX pool, and Despawn clears its state and returns it.
 */
using UnityEngine;

public class Blade : MonoBehaviour
{
    private BladeData bladeData;
    private Model model;

    private float spinRate;
    private bool spunThisFrame;

    public static Blade Create(Transform parent, Vector3 pos, BladeData bladeData, float size)
    {
        Blade blade = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.Blade, pos, Quaternion.identity, parent).GetComponent<Blade>();
        blade.Init(bladeData, size);
        return blade;
    }

    private void Init(BladeData bladeData, float size)
    {
        this.bladeData = bladeData;
        model = Model.Create(bladeData.model, transform.position, transform.rotation, null, 9);
        model.transform.localScale = Vector3.one * size;
        model.transform.parent = transform;
    }

    public void Spin()
    {
        spunThisFrame = true;
        // The speed changes by up to bladeData.spinRate per second, so it reaches full speed in
        // about a second. For example, a rate of 720 at 60 fps adds 12 per call.
        spinRate = Mathf.MoveTowards(spinRate, bladeData.spinRate, bladeData.spinRate * Time.deltaTime);
    }

    private void LateUpdate()
    {
        // The flag must be set by Spin earlier in the same frame. Clearing it here means the next
        // frame slows down unless Spin runs again.
        if (!spunThisFrame)
        {
            spinRate = Mathf.MoveTowards(spinRate, 0, bladeData.spinRate * 0.5f * Time.deltaTime);
        }
        else
        {
            spunThisFrame = false;
        }

        transform.localRotation *= Quaternion.Euler(bladeData.spinDir * spinRate * Time.deltaTime);
    }

    public void Despawn()
    {
        model.Despawn();
        model = null;
        // Spin state is reset so a reused blade starts from rest.
        spinRate = 0;
        spunThisFrame = false;

        PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
    }
}
