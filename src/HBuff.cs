using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pooled widget that labels a buff with its equipment string and shows the buff's remaining
/// lifetime as a progress bar, placed below a ship on player one's canvas. The ship and the buff
/// are stored as entity IDs and looked up through Entity.Get on each access. When either lookup
/// fails, LateUpdate returns the widget to the pool.
/// </summary>
public class HBuff : MonoBehaviour
{
    private HLabel label;
    private HProgressBar bar;
    private int shipID;
    private int buffID;

    private Ship Ship { get { return Entity.Get(shipID) as Ship; } }
    private Buff Buff { get { return Entity.Get(buffID) as Buff; } }

    public static HBuff Create (int ship, int buff)
    {
        var a = PoolHelper.Get(PoolHelper.Types.UI).Spawn(PooledAssets.HBuff).GetComponent<HBuff>();

        a.transform.SetParent(Singleton<GameManager>.Instance.Players[0].canvas.transform, false);

        a.Init(ship, buff);

        return a;
    }

    /// <summary>
    /// The label and the half-size bar are built once per pooled object; Init only fills them in.
    /// </summary>
    private void Awake ()
    {
        label = HLabel.CreateLabel(transform, string.Empty, HLabel.Alignments.Left);
        bar = HProgressBar.Create(transform, UIData.progressBarSize / 2, Colors.UIPrimary.Color);
    }

    private void Init (int ship, int buff)
    {
        shipID = ship;
        buffID = buff;

        string val = Singleton<StringPool>.Instance.Get("Equipment", Buff.BuffData.tag);

        label.SetValue(val);
        // The label is moved left by its own width, plus a quarter of the full bar width, plus a 5
        // unit gap.
        label.transform.localPosition = (label.Width + UIData.progressBarSize.x / 4 + 5) * Vector3.left;

        UpdatePosition();
    }

    private void UpdatePosition ()
    {
        // A point 1.5 units below the ship, along the camera's up, is projected onto the canvas.
        transform.position = Singleton<GameManager>.Instance.Players[0].ui.WorldToCanvasPoint(Ship.transform.position + Camera.main.transform.up * -1.5f);
    }

    private void LateUpdate ()
    {
        if (!Ship || !Buff)
        {
            Despawn();

            return;
        }

        bar.SetValue(Buff.LifetimePercent);

        UpdatePosition();
    }

    public void Despawn ()
    {
        // The IDs are cleared so the reused instance no longer refers to the old entities.
        shipID = -1;
        buffID = -1;
        
        PoolHelper.Get(PoolHelper.Types.UI).Despawn(transform);
    }
}
