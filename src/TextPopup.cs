/*
 * Spawns short-lived floating labels on the first player's canvas for damage, weapon impacts,
 * pickups, bonuses, level-ups and messages. Each static Do method takes an instance from the "UI"
 * pool through Create. A private Display method then sets its type, text, colour and lifetime,
 * restarts its scale and fade tweens and places it once. After that, LateUpdate counts the
 * lifetime down and moves the label to its type's world point converted to canvas space, returning
 * it to the pool when time runs out. Damage labels are shared per target through a static
 * dictionary so that quick hits add up, and the pool's OnDespawned call resets the instance and
 * removes that entry.
 */
using System.Collections.Generic;
using System.Text;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextPopup : MonoBehaviour {
    private TextMeshProUGUI label;
    private Image image;
    private int value;
    /// <summary>
    /// Seconds left before despawn. Each Display method sets it to Duration and LateUpdate counts
    /// it down; zero means the popup is idle.
    /// </summary>
    private float lifetime;
    /// <summary>
    /// Full lifetime in seconds for the current type. The offset methods divide lifetime by it, so
    /// 1 - lifetime / Duration runs from 0 at display to 1 at expiry.
    /// </summary>
    private float Duration
    {
        get
        {
            switch (type)
            {
                case Types.Damage:
                    return 1.6f;
                case Types.Equipment:
                    return 4f;
                case Types.Bonus:
                    return 4f;
                case Types.Attribute:
                    return 5f;
                case Types.LevelUp:
                    return 5f;
                case Types.Message:
                    return 5f;
                case Types.Impact:
                    return 1.6f;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// World point used when there is no parent or rigidbody to follow.
    /// </summary>
    private Vector3 origin;
    private Transform parent;
    private Rigidbody rigidbody;
    /// <summary>
    /// Stacking slot for attribute popups: each step lowers the label by a third of a unit. Reset
    /// to 0 on despawn.
    /// </summary>
    private int index;
    /// <summary>
    /// Entity id of the ship for damage and impact popups; set to -1 after despawn.
    /// </summary>
    private int target;
    /// <summary>
    /// While the target ship is alive, its position is copied into lastTargetPosition each frame.
    /// Once it dies or disappears, the label keeps moving from the last copied point.
    /// </summary>
    private bool targetIsAlive;
    private Vector3 lastTargetPosition;

    /// <summary>
    /// Reused between displays and cleared before each new text, so no new builder is made per
    /// popup.
    /// </summary>
    private StringBuilder sb = new StringBuilder(24);
    private float damageBuffer;
    private Vector3 localOffset;
    private Types type;

    /// <summary>
    /// The open damage popup for each target id, so DoDamagePopup adds to the label already on
    /// screen instead of spawning another.
    /// </summary>
    private static Dictionary<int, TextPopup> damagePopups = new Dictionary<int, TextPopup>();
    private static Dictionary<int, TextPopup> impactPopups = new Dictionary<int, TextPopup>();

    private static Canvas Canvas
    {
        get
        {
            // All popups are parented to the first player's canvas, whichever player caused them.
            return Singleton<GameManager>.Instance.Players[0].canvas;
        }
    }

    private Ship Ship
    {
        get
        {
            // Looks the target up by id on every access; the as cast yields null when the entity
            // is not a Ship.
            return Entity.Get(target) as Ship;
        }
    }

    private void Awake()
    {
        label = GetComponentInChildren<TextMeshProUGUI>();
        image = GetComponentInChildren<Image>();
        // The image starts hidden; only bonus and impact displays turn it on.
        image.enabled = false;
    }

    private void LateUpdate()
    {
        if (lifetime > 0)
        {
            switch (type)
            {
                case Types.Damage:
                    // Re-checked each frame so the offset methods stop following a ship that is
                    // gone or no longer Alive.
                    targetIsAlive = Ship && Ship.State == Ship.StateTypes.Alive;
                    // Because each hit resets lifetime, Duration - lifetime is the time since the
                    // last hit. Example: hits of 10 and 5 arriving 0.3 s apart show 15. If no
                    // further hit comes within 0.5 s, value is cleared, and the next hit shows
                    // only its own damage.
                    if (Duration - lifetime >= 0.5f)
                    {
                        value = 0;
                    }
                    break;
                case Types.Impact:
                    targetIsAlive = Ship && Ship.State == Ship.StateTypes.Alive;
                    break;
            }

            // The position is updated only while lifetime stays positive; on the frame it reaches
            // zero, the popup goes back to the pool instead.
            lifetime -= Time.deltaTime;
            if (lifetime > 0)
            {
                UpdatePosition();
            }
            else
            {
                Despawn();
            }
        }
    }

    public void Despawn()
    {
        // Returning to the pool triggers OnDespawned, which resets this instance.
        PoolHelper.Get(PoolHelper.Types.UI).Despawn(transform);
    }

    private void FixedUpdate()
    {
        // Only pickup and bonus popups get a rigidbody.
        if (rigidbody)
        {
            UpdateRigidbody();
        }
    }

    private Vector3 GetDamageOffset()
    {
        if (targetIsAlive)
        {
            lastTargetPosition = Ship.transform.position;
        }
        // Rises from 2 to 4 units above the ship along the camera's up. Example: halfway through
        // the 1.6 s lifetime, 2 + 0.5 * 2 = 3 units.
        var offset = lastTargetPosition + Camera.main.transform.up * (2f + (1 - lifetime / Duration) * 2f);
        return offset;
    }

    private Vector3 GetImpactOffset()
    {
        if (targetIsAlive)
        {
            // localOffset is in the ship's local space, so the anchor follows the ship as it
            // turns.
            lastTargetPosition = Ship.transform.TransformPoint(localOffset);
        }
        var factor = 1 - lifetime / Duration;
        // The drift direction is localOffset with its y part removed, applied in world space. By
        // expiry, the label has moved 3 units along it and risen 2 units.
        var hDir = Vector3.ProjectOnPlane(localOffset, Vector3.up).normalized;
        var offset = lastTargetPosition + Camera.main.transform.up * factor * 2f + hDir * factor * 3f;
        return offset;
    }

    private Vector3 GetPickupOffset()
    {
        // Follows the rigidbody when one was spawned, otherwise stays at origin; rises 3 units
        // over the lifetime.
        var offset = rigidbody?rigidbody.transform.position:origin;
        offset += Camera.main.transform.up * ((1 - lifetime / Duration) * 3.0f);
        return offset;
    }

    private Vector3 GetAttributeBonusOffset()
    {
        var offset = rigidbody ? rigidbody.transform.position : origin;
        // Example: an index 3 popup sits 1 unit below an index 0 popup shown at the same moment.
        offset += Camera.main.transform.up * ((1 - lifetime / Duration) * 3.0f - index / 3f);
        if (parent)
        {
            // With a parent, the base point is shifted by the parent's position.
            offset += parent.transform.position;
        }

        return offset;
    }

    private Vector3 GetLevelUpOffset()
    {
        // Needs a parent; the label starts 1 unit above it and ends 4 units above.
        var offset = parent.transform.position + Camera.main.transform.up * (1f + (1 - lifetime / Duration) * 3f);
        return offset;
    }

    private Vector3 GetMessageOffset()
    {
        var off = parent ? parent.position : origin;
        // Unlike the other types, this rises along world up rather than camera up, from 1 to 5
        // units.
        var offset = off + Vector3.up * (1f + (1 - lifetime / Duration) * 4f);
        return offset;
    }

    private void UpdatePosition()
    {
        var offset = Vector3.zero;
        switch (type)
        {
            case Types.Damage:
                offset = GetDamageOffset();
                break;
            case Types.Equipment:
                offset = GetPickupOffset();
                break;
            case Types.Bonus:
                offset = GetPickupOffset();
                break;
            case Types.Attribute:
                offset = GetAttributeBonusOffset();
                break;
            case Types.LevelUp:
                offset = GetLevelUpOffset();
                break;
            case Types.Message:
                offset = GetMessageOffset();
                break;
            case Types.Impact:
                offset = GetImpactOffset();
                break;
        }

        // Each type yields a world point, which is converted to a point on the first player's
        // canvas. An unlisted type would use the world origin.
        transform.position = Singleton<GameManager>.Instance.Players[0].ui.WorldToCanvasPoint(offset);
    }

    private void UpdateRigidbody()
    {
        // Caps speed at 12 before the deceleration step.
        rigidbody.velocity = Vector3.ClampMagnitude(rigidbody.velocity, 12f);
        rigidbody.velocity = MathHelper.Decelerate(rigidbody.velocity, 0.09f, Time.deltaTime, 71f);
    }

    public static void DoLevelUpPopup(Transform parent, LevelUpPacket lvlPacket)
    {
        var tp = Create();

        tp.DisplayLevelUp(parent, lvlPacket);
    }

    public static void DoMessagePopup(Transform parent, string msg)
    {
        var tp = Create();
        tp.DisplayMessage(parent, Vector3.zero, msg);
    }

    public static void DoMessagePopup(Vector3 origin, string msg)
    {
        var tp = Create();
        tp.DisplayMessage(null, origin, msg);
    }

    public static void DoPickupPopup(Pickup pickup, string text)
    {
        var tp = Create();
        tp.CreateRigidbody(pickup.transform.position);

        tp.DisplayPickup(pickup, text);
    }

    public static void DoBonusPopup(Vector3 origin, float bonus, BonusTypes bonusType)
    {
        var tp = Create();
        tp.CreateRigidbody(origin);

        tp.DisplayBonus(origin, bonus, bonusType);
    }

    public static void DoBonusFullPopup(Vector3 origin, BonusTypes bonusType)
    {
        var tp = Create();
        tp.CreateRigidbody(origin);

        tp.DisplayBonusFull(origin, bonusType);
    }

    public static void DoDamagePopup(int target, float damage, WeaponPacket damagePacket)
    {
        TextPopup tp = null;
        // Reuses the target's open damage popup so its total keeps growing.
        if (!damagePopups.TryGetValue(target, out tp))
        {
            tp = Create();
            damagePopups.Add(target, tp);
        }
        tp.DisplayDamage(target, damage, damagePacket);
    }

    public static void DoImpactPopup(int target, WeaponPacket wp, ImpactPacket ip)
    {
        var tp = Create();

        tp.DisplayImpact(target, wp, ip);
    }

    private static TextPopup Create()
    {
        var tp = PoolManager.Pools["UI"].Spawn(Singleton<SharedAssets>.Instance.fx.textPopup.transform, Canvas.transform).GetComponent<TextPopup>();
        // Sibling index 0 makes it the first child of the canvas, so it is drawn beneath the
        // canvas's other children.
        tp.transform.SetSiblingIndex(0);

        return tp;
    }

    private void DisplayLevelUp(Transform parent, LevelUpPacket lvlPacket)
    {
        type = Types.LevelUp;
        this.parent = parent;
        this.lifetime = Duration;

        sb.Remove(0, sb.Length);

        sb.Append("LEVEL ");
        sb.Append(lvlPacket.level);
        sb.Append("!");
        if (lvlPacket.bonusMsg.Length > 0)
        {
            sb.Append("\n");
            sb.Append(lvlPacket.bonusMsg);
        }

        label.text = sb.ToString();
        label.color = GlobalColours.Get(GlobalColours.Types.UIText);

        transform.localScale = 4 * Vector3.one;
        // Cancelling first stops a reused instance's earlier tweens from fighting the new ones.
        // Scale shrinks from 4 to 1 in 0.5 s, while alpha fades from 1 to 0 over the whole
        // lifetime.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.5f).setEaseOutCubic();
        LeanTween.value(gameObject, 1, 0, Duration).setEaseInOutCubic().setOnUpdate(OnAlphaCallback);

        UpdatePosition();
    }

    private void DisplayMessage(Transform parent, Vector3 origin, string msg)
    {
        type = Types.Message;
        this.parent = parent;
        this.origin = origin;
        this.lifetime = Duration;

        sb.Remove(0, sb.Length);

        sb.Append(msg);

        label.text = sb.ToString();
        label.color = GlobalColours.Get(GlobalColours.Types.UIText);

        transform.localScale = 2 * Vector3.one;
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.5f).setEaseOutCubic();
        LeanTween.value(gameObject, 1, 0, Duration).setEaseInOutCubic().setOnUpdate(OnAlphaCallback);

        UpdatePosition();
    }

    private void DisplayPickup(Pickup pickup, string text)
    {
        type = Types.Equipment;
        this.origin = pickup.transform.position;
        this.lifetime = Duration;

        label.text = text;
        label.color = GlobalColours.Get(GlobalColours.Types.UIText);

        transform.localScale = 4 * Vector3.one;
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.5f).setEaseOutCubic();
        LeanTween.value(gameObject, 1, 0, Duration).setEaseInOutCubic().setOnUpdate(OnAlphaCallback);

        UpdatePosition();
    }

    private void DisplayBonus(Vector3 origin, float bonus, BonusTypes bonusType)
    {
        type = Types.Bonus;
        this.origin = origin;
        this.lifetime = Duration;

        label.color = GlobalColours.Get(GlobalColours.Types.UIText);

        sb.Remove(0, sb.Length);

        // Every branch sets image.enabled, because a pooled instance may still have the image on
        // from an earlier use.
        if (bonusType == BonusTypes.Ammo)
        {
            sb.Append("Ammo");
            image.enabled = false;
        }
        else if (bonusType == BonusTypes.Fuel)
        {
            sb.Append("Fuel");
            image.enabled = false;
        }
        else if (bonusType == BonusTypes.Matter)
        {
            sb.Append("Matter");
            image.enabled = false;
        }
        else if (bonusType == BonusTypes.Credits)
        {
            sb.Append("+ ");
            sb.Append(Mathf.RoundToInt(bonus));
            image.enabled = false;
            // Credits and Data halve the lifetime (4 s to 2 s) and start at half alpha. The fade
            // below starts from the label's current alpha, so it runs from 0.5 to 0.
            lifetime *= 0.5f;

            label.color = Colors.Credits.Color.SetAlpha(0.5f);
        }
        else if (bonusType == BonusTypes.Data)
        {
            sb.Append("+ ");
            sb.Append(Mathf.RoundToInt(bonus));
            image.enabled = false;
            lifetime *= 0.5f;

            label.color = Colors.Data.Color.SetAlpha(0.5f);
        }
        else if (bonusType == BonusTypes.Power)
        {
            sb.Append("+ 1 Power");
            image.enabled = false;
        }
        else
        {
            // Any other bonus type shows the rounded amount with its symbol sprite.
            sb.Append("+ ");
            sb.Append(Mathf.RoundToInt(bonus));
            image.enabled = true;
            image.sprite = Singleton<SharedAssets>.Instance.GetBonusSymbol(bonusType);
        }

        label.text = sb.ToString();

        transform.localScale = 4 * Vector3.one;
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.5f).setEaseOutCubic();
        LeanTween.value(gameObject, label.color.a, 0, lifetime).setEaseInOutCubic().setOnUpdate(OnAlphaCallback);

        UpdatePosition();
    }

    private void DisplayBonusFull(Vector3 origin, BonusTypes bonusType)
    {

    }

    private void DisplayDamage(int target, float damage, WeaponPacket damagePacket)
    {
        if (damage <= 0)
        {
            return;
        }

        type = Types.Damage;
        this.target = target;

        // Example: at a HullPercent of 0.25, scale is 1.25, so the label starts at 5x and settles
        // at 1.25x.
        float scale = 1.5f - Ship.HullPercent;
        transform.localScale = 4 * Vector3.one * scale;
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one * scale, 0.5f).setEaseOutCubic();
        LeanTween.value(gameObject, 1, 0, Duration).setEaseOutCubic().setOnUpdate(OnAlphaCallback);

        damageBuffer += damage;

        // Each hit is rounded before adding, so two hits of 3.4 show 6, not 7.
        int thisDamage = Mathf.RoundToInt(damage);
        value += thisDamage;
        damageBuffer += damage - thisDamage;

        sb.Remove(0, sb.Length);
        sb.Append(value.ToString());

        label.text = sb.ToString();
        // The player's own ship gets a light red, the average of red and white; other ships use
        // the UI text colour.
        label.color = Ship.ShipClass != ShipClasses.Player ? GlobalColours.Get(GlobalColours.Types.UIText) : (Color.red + Color.white) / 2f;
        image.enabled = false;

        // Each hit restarts the lifetime, so a steady stream of hits keeps the label up.
        lifetime = Duration;
        targetIsAlive = true;

        UpdatePosition();
    }

    private void DisplayImpact(int target, WeaponPacket wp, ImpactPacket ip)
    {
        // When the resulting damage is zero or negative, nothing is shown and the instance goes
        // straight back to the pool.
        if (wp.Damage * ip.DamageMod <= 0)
        {
            Despawn();
            return;
        }
        type = Types.Impact;
        this.target = target;

        // The impact point is jittered within a sphere of a quarter of the collision radius, then
        // stored in the ship's local space.
        localOffset = Ship.transform.InverseTransformPoint(ip.Point + Random.insideUnitSphere * Ship.CollisionRadius / 4f);

        transform.localScale = 2 * Vector3.one;
        LeanTween.cancel(gameObject);
        // Shrinks from 2x to 0.75x.
        LeanTween.scale(gameObject, 0.75f * Vector3.one, 0.5f).setEaseOutCubic();
        LeanTween.value(gameObject, 1, 0, Duration).setEaseOutCubic().setOnUpdate(OnAlphaCallback);

        sb.Remove(0, sb.Length);
        int display = Mathf.RoundToInt(wp.Damage * ip.DamageMod);
        sb.Append(display);

        label.text = sb.ToString();
        image.sprite = UIResources.GetTechSymbol(wp.TechType);
        image.enabled = true;

        lifetime = Duration;
        targetIsAlive = true;

        UpdatePosition();
    }

    private void CreateRigidbody(Vector3 pos)
    {
        // A separate pooled physics body at the given point; GetPickupOffset makes the label
        // follow it.
        rigidbody = PoolHelper.Get(PoolHelper.Types.UI).Spawn(Singleton<SharedAssets>.Instance.fx.popupRigidbody.transform, pos, Quaternion.identity).GetComponent<Rigidbody>();
        rigidbody.gameObject.layer = LayerHelper.ui;
        // Velocity is zeroed because a pooled body may carry motion from earlier use.
        rigidbody.velocity = Vector3.zero;
    }

    private void OnAlphaCallback(float val)
    {
        // The fade tween drives the label and image alpha together.
        label.color = label.color.SetAlpha(val);
        image.color = image.color.SetAlpha(val);
    }

    /// <summary>
    /// Called by the pool on despawn; it resets the state so the next spawn starts fresh.
    /// </summary>
    private void OnDespawned()
    {
        value = 0;
        lifetime = 0;
        index = 0;
        image.enabled = false;
        parent = null;
        origin = Vector3.zero;
        // CleanUp must run before target becomes -1, since it removes the dictionary entry keyed
        // by target.
        CleanUp();
        target = -1;
        if (rigidbody)
        {
            // The rigidbody is returned to the pool together with the label.
            PoolHelper.Get(PoolHelper.Types.UI).Despawn(rigidbody.transform);
            rigidbody = null;
        }
        damageBuffer = 0;
    }

    private void OnDestroy()
    {
        // Keeps the static dictionary from holding a destroyed instance.
        CleanUp();
    }

    private void CleanUp()
    {
        // Only damage and impact types are keyed by target.
        switch (type)
        {
            case Types.Damage:
                damagePopups.Remove(target);
                break;
            case Types.Impact:
                impactPopups.Remove(target);
                break;
        }
    }

    private enum Types
    {
        Damage,
        Bonus,
        Equipment,
        Attribute,
        LevelUp,
        Message,
        Impact
    }
}
