/*
 * Builds and drives a heads-up display for one player's ship. Create attaches the component under
 * a parent and runs Init, which builds every on-screen element once. Update then refreshes each
 * element from the ship's live state every frame, and LateUpdate applies screen shake. The visible
 * state machine in UpdatePlayer, Show, Hide and the fade callbacks decides whether the whole
 * display fades in or out. It does this through a single CanvasGroup alpha that Update also forces
 * to 0 while the game is paused. Pooled images are created up front and only toggled and moved
 * afterwards: 64 homing alerts, 32 danger alerts and 8 orbitor markers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TALSALIX;

public class ShipHud : MonoBehaviour
{
    private Player player;
    private CanvasGroup group;
    /// <summary>
    /// Defaults to Visible, the first enum value, so a HUD created for a living ship does not
    /// replay the fade-in on its first frame.
    /// </summary>
    private States state;

    private HProgressBar hullBar;
    private HProgressBar energyBar;
    private HProgressBar fuelBar;
    private HProgressBar xpBar;
    private HProgressBar teleportBar;
    private HProgressBar chargeBar;
    private HProgressBar powerBar;
    private HLabel powerValue;
    private HWeapon primary;
    private HWeapon secondary;
    private HLabel scoreLabel;
    private HLabel ammoLabel;
    private HLabel completeLabel;
    private HLabel completeHint;
    private Image crosshair;
    private Image homingLock;
    private Transform homingAlertRoot;
    private Transform dangerAlertRoot;
    private HPickup interactableDisplay;
    private HLabel enemyCount;
    private HImage enemySymbol;
    private HLabel treasureCount;
    private HImage treasureSymbol;
    private HLabel hullValue;
    private HLabel energyValue;
    private HImage portrait;
    private HLabel levelLabel;
    private HLabel moveSpeedLabel;
    private HLabel turnSpeedLabel;
    private HLabel droneLabel;
    private HLabel consumableLabel;
    private HLabel driveLabel;
    private HLabel keysLabel;
    private Image flash;
    private Image teleport;
    private Image explosionFlash;

    /// <summary>
    /// Current shake strength, raised by Shake, kept within 0..shakeMagMax, and eased back down
    /// every LateUpdate.
    /// </summary>
    private float shakeIntensity;

    /// <summary>
    /// The capacity given here is the pool size: InitHomingAlerts creates exactly Capacity images,
    /// so 64 alerts exist.
    /// </summary>
    private List<HImage> homingAlerts = new List<HImage>(64);
    /// <summary>
    /// Pool size for danger alerts; InitDangerAlerts creates one image per slot of this capacity,
    /// 32 in all.
    /// </summary>
    private List<HImage> dangerAlerts = new List<HImage>(32);
    /// <summary>
    /// One marker per orbitor slot; UpdateOrbitors fills them in order and hides the rest.
    /// </summary>
    private HImage[] orbitors = new HImage[8];
    
    private float shakeMagMax = 10f;
    /// <summary>
    /// Reads player.Ship on every access, so it follows whichever ship the player currently has.
    /// </summary>
    private Ship Ship { get { return player.Ship; } }

    enum States { Visible, Hidden, FadingIn, FadingOut }

    /// <summary>
    /// Init runs straight after AddComponent, so the player and its ship must already exist:
    /// several Init steps call Update methods that read Ship.
    /// </summary>
    public static ShipHud Create(Transform parent, Player player)
    {
        ShipHud hud = new GameObject("Ship HUD").AddComponent<ShipHud>();
        hud.transform.SetParent(parent, false);
        hud.Init(player);
        return hud;
    }

    /// <summary>
    /// The order of the Init calls matters. InitPortrait, InitTurnSpeed and InitPowerBar place
    /// themselves relative to energyBar, InitMoveSpeed relative to hullBar, and InitLevel relative
    /// to xpBar, so those bars must already exist.
    /// </summary>
    void Init(Player player)
    {
        this.player = player;
        group = gameObject.AddComponent<CanvasGroup>();
        // The HUD never takes mouse input, so clicks pass through to whatever lies beneath it.
        group.blocksRaycasts = false;
        group.interactable = false;
        RectTransform rt = gameObject.AddComponent<RectTransform>();
        // The root rect covers the screen size at creation time; the full-screen overlays later
        // use twice the screen width to cover it with margin.
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);

        InitCrosshair();
        InitHomingLock();
        InitHomingAlerts();
        InitDangerAlerts();
        InitHullBar();
        InitEnergyBar();
        InitXPBar();
        InitTeleportBar();
        InitWeapons();
        InitOrbitors();
        InitPortrait();     
        InitCompleteLabel();
        InitInteractable();
        InitTurnSpeed();
        InitMoveSpeed();
        InitLevel();
        InitScore();
        InitChargeBar();
        InitFlash();
        InitTeleport();
        InitExplosionFlash();
        InitPowerBar();
    }

    void Update()
    {
        // Pausing hides the HUD outright. After unpause, alpha is restored here only when the
        // state is Visible; during a fade the tween callback owns the alpha instead.
        if (GameManager.IsPaused)
        {
            group.alpha = 0f;
        }
        else if (state == States.Visible)
        {
            group.alpha = 1f;
        }

        // This runs before the alive check so the HUD can still start fading out once the ship
        // dies or disappears.
        UpdatePlayer();

        // Every element update below dereferences Ship and its weapons, so they are skipped
        // entirely unless a living ship exists.
        if (!player.Ship || player.Ship.State != Ship.StateTypes.Alive) return;

        UpdateCrosshair();
        UpdateHomingLock();
        UpdateHomingAlerts();
        UpdateDangerAlerts();
        UpdateHullBar();
        UpdateEnergyBar();
        UpdateXPBar();
        UpdateTeleportBar();
        UpdateWeapons();
        UpdatePickups();
        UpdateOrbitors();
        UpdateCompleteLabel();
        UpdateInteractable();
        UpdateTurnSpeed();
        UpdateMoveSpeed();
        UpdateLevel();
        UpdateScore();
        UpdateChargeBar();
        UpdateFlash();
        UpdateExplosionFlash();
        UpdateTeleport();
        UpdateBuffs();
        UpdatePowerBar();
    }

    void LateUpdate()
    {
        // This is done in LateUpdate, which runs after every Update, so Shake calls made this
        // frame already count. The same intensity feeds both the position offset and the Euler
        // rotation.
        transform.localPosition = MathHelper.GetShake(shakeIntensity);
        transform.localRotation = Quaternion.Euler(MathHelper.GetShake(shakeIntensity));
        Decay();
    }

    public void Shake(float magnitude)
    {
        // Input is scaled by 1.5 and clamped. For example, intensity 9 followed by Shake(2) gives
        // 12, which is capped at shakeMagMax 10. A negative magnitude can lower the intensity but
        // never below 0.
        shakeIntensity += magnitude * 1.5f;
        shakeIntensity = Mathf.Clamp(shakeIntensity, 0f, shakeMagMax);
    }

    void Decay()
    {
        shakeIntensity = MathHelper.Decelerate(shakeIntensity, 0.08f, Time.deltaTime, 71f);
    }

   

    void UpdatePlayer()
    {
        // The HUD hides when no ship exists. It also hides when the ship is neither shopping nor
        // teleporting and is inactive, not alive, or has jumped. Shopping or teleporting therefore
        // keeps it shown even when those other conditions hold.
        if (!player.Ship || (!player.Ship.IsShopping && !player.Ship.IsTeleporting && (!player.Ship.gameObject.activeSelf || 
            player.Ship.State != Ship.StateTypes.Alive || player.Ship.HasJumped)))
        {
            // These early returns stop Hide or Show from being restarted every frame, which would
            // cancel and replay the tween.
            if (state == States.FadingOut || state == States.Hidden) return;
            Hide();
        }
        else
        {
            if (state == States.FadingIn || state == States.Visible) return;
            Show();
        }
    }

    void InitInteractable()
    {
        interactableDisplay = HPickup.Create(transform);
        UpdateInteractable();
    }

    void UpdateInteractable()
    {
        // Both stay null unless something is found; the final check uses that to hide the display.
        Interactable interactable = null;
        Pickup pickup = null;
        // Compared against the squared speed, so the prompt only appears while the ship moves
        // slower than 4 units per second.
        int stableVelocity = 16;

        if(Ship.Velocity.sqrMagnitude < stableVelocity)
        {
            // A nearby interactable takes precedence; pickups are only looked for when none is
            // found.
            interactable = Ship.GetClosestInteractable();
            if (interactable)
            {
                // Display is called again only when the panel was hidden or the target changed,
                // not every frame. The position still follows the target each frame.
                if (!interactableDisplay.gameObject.activeSelf || interactableDisplay.DisplayedPickup != interactable)
                {
                    interactableDisplay.Display(interactable);
                }
                interactableDisplay.gameObject.SetActive(true);
                interactableDisplay.transform.position = player.ui.WorldToCanvasPoint(interactable.transform.position);
            }
            else
            {
                pickup = Ship.GetClosestInteractablePickup();
                if (pickup)
                {
                    if (!interactableDisplay.gameObject.activeSelf || interactableDisplay.DisplayedPickup != pickup.PickupData)
                    {
                        // Weapon pickups of the primary and secondary class are shown through the
                        // WeaponData overload. Every other pickup type uses the general PickupData
                        // overload.
                        switch (pickup.PickupData.Type)
                        {
                            case PickupTypes.Weapon:
                                WeaponData wd = pickup.PickupData as WeaponData;
                                switch (wd.weaponClass)
                                {
                                    case WeaponClass.Primary:
                                        interactableDisplay.Display(pickup.PickupData as WeaponData);
                                        break;
                                    case WeaponClass.Secondary:
                                        interactableDisplay.Display(pickup.PickupData as WeaponData);
                                        break;
                                }
                                break;
                            default:
                                interactableDisplay.Display(pickup.PickupData);
                                break;
                        }
                    }
                    interactableDisplay.gameObject.SetActive(true);
                    interactableDisplay.transform.position = player.ui.WorldToCanvasPoint(pickup.transform.position);
                }
            }
        }
        if (!interactable && !pickup)
        {
            interactableDisplay.gameObject.SetActive(false);
        }
    }

    void InitCrosshair()
    {
        crosshair = new GameObject("Crosshair").AddComponent<Image>();
        crosshair.transform.SetParent(transform, false);
        crosshair.sprite = UIResources.Crosshair;
        crosshair.color = Colors.UIPrimary.Color;
        crosshair.rectTransform.sizeDelta = UIData.crosshairSize;
    }

    void UpdateCrosshair()
    {
        // The crosshair is only visible with mouse and keyboard input, but its position is still
        // tracked. UpdateOrbitors anchors to it only while it is active.
        crosshair.gameObject.SetActive(player.inputType == InputTypes.MouseKeyboard);
        Vector3 point = Camera.main.ScreenToViewportPoint(Input.mousePosition);
        crosshair.transform.position = ViewportToCanvasPoint(point);
    }

    void InitHomingLock()
    {
        homingLock = new GameObject("Homing Lock").AddComponent<Image>();
        homingLock.transform.SetParent(transform, false);
        homingLock.sprite = UIResources.HomingLock;
        homingLock.preserveAspect = true;
        homingLock.rectTransform.pivot = new Vector2(0.5f, 0.615f); // slight offset on the Y axis so homing lock moves to ONTO the target, not on IT
        homingLock.color = Colors.UIPrimary.Color;
        homingLock.rectTransform.sizeDelta = UIData.homingLockSize;
        UpdateHomingLock();
    }

    void UpdateHomingLock()
    {
        // While paused, the lock keeps its last position, rotation and visibility.
        if (GameManager.IsPaused) return;

        // The lock only shows for a homing secondary weapon that has a valid target id (0 or
        // more), ammo left, and a target entity that still resolves. Any other case hides it.
        if (Ship.Secondary.WeaponData.homingData)
        {
            // animate when target changes
            if (Ship.Secondary.HomingTarget >= 0 && Ship.Secondary.Shots > 0)
            {
                Entity target = Entity.Get(Ship.Secondary.HomingTarget);
                if (target)
                {
                    homingLock.enabled = true;

                    if (Ship.Secondary.HomingTargetChangedThisFrame)
                    {
                        // On a target change, the running scale tween is cancelled and the lock
                        // pops to 1.3 times its size, then eases back to normal size over 0.35
                        // seconds.
                        LeanTween.cancel(homingLock.gameObject);
                        homingLock.transform.localScale = Vector3.one * 1.3f;
                        LTDescr anim = LeanTween.scale(homingLock.gameObject, Vector2.one, 0.35f);
                        anim.setEaseOutCubic();
                    }

                    homingLock.transform.position = player.ui.WorldToCanvasPoint(target.transform.position);
                    // The negative forward axis spins the lock clockwise at 200 degrees per
                    // second.
                    homingLock.transform.Rotate(-Vector3.forward * 200 * Time.deltaTime);
                }
                else
                {
                    HideHomingLock();
                }
            }
            else
            {
                HideHomingLock();
            }
        }
        else
        {
            HideHomingLock();
        }
    }

    void HideHomingLock()
    {
        homingLock.enabled = false;
    }

    void InitHomingAlerts()
    {
        homingAlertRoot = new GameObject("Homing Alerts").transform;
        homingAlertRoot.SetParent(transform, false);

        // Capacity is 64 here because the list was created with that capacity and is still empty.
        for (int i = 0; i < homingAlerts.Capacity; i++)
        {
            var alert = HImage.Create(homingAlertRoot, UIResources.HomingAlert, UIData.homingAlertSize, false);
            homingAlerts.Add(alert);
        }
        UpdateHomingAlerts();
    }

    void UpdateHomingAlerts()
    {
        // Counts alerts placed this frame; only projectiles inside the viewport use up a slot.
        int i = 0;
        foreach (int id in Ship.IncomingHomingProjectiles)
        {
            Entity entity = Entity.Get(id);

            if (entity)
            {
                if (MathHelper.IsPositionInViewport(entity.transform.position))
                {
                    // The pop-in scale animation plays only when a slot turns on, not on every
                    // frame it stays visible.
                    if (!homingAlerts[i].gameObject.activeSelf)
                    {
                        homingAlerts[i].gameObject.SetActive(true);
                        LeanTween.cancel(homingAlerts[i].gameObject);
                        homingAlerts[i].gameObject.transform.localScale = Vector3.one * 1.75f;
                        LTDescr anim = LeanTween.scale(homingAlerts[i].gameObject, Vector3.one, 0.35f);
                        anim.setEaseOutCubic();
                    }
                    homingAlerts[i].transform.position = player.ui.WorldToCanvasPoint(entity.transform.position);
                    i++;
                }

                // Stops once every pooled alert is in use; any further incoming projectiles get no
                // marker.
                if (i > homingAlerts.Count - 1) break;
            }
        }

        // turn off extra alerts
        for (int j = i; j < homingAlerts.Count; j++)
        {
            homingAlerts[j].gameObject.SetActive(false);
        }
    }

    void InitDangerAlerts()
    {
        dangerAlertRoot = new GameObject("Danger Alerts").transform;
        dangerAlertRoot.SetParent(transform, false);

        for (int i = 0; i < dangerAlerts.Capacity; i++)
        {
            var alert = HImage.Create(dangerAlertRoot, UIResources.DangerAlert, UIData.dangerAlertSize, Colors.UIPrimary.Color.SetAlpha(0.5f), false);
            dangerAlerts.Add(alert);
        }
        UpdateDangerAlerts();
    }

    void UpdateDangerAlerts()
    {
        // Works the same way as UpdateHomingAlerts, but with its own 32-slot pool, and it plays a
        // warning sound each time a slot turns on.
        int i = 0;

        foreach (int id in Ship.IncomingDangerProjectiles)
        {
            // The cast yields null for entities that are not projectiles, so those are skipped
            // like missing ids.
            Entity entity = Entity.Get(id) as Projectile;

            if (entity)
            {
                if (MathHelper.IsPositionInViewport(entity.transform.position))
                {
                    if (!dangerAlerts[i].gameObject.activeSelf)
                    {
                        dangerAlerts[i].gameObject.SetActive(true);
                        LeanTween.cancel(dangerAlerts[i].gameObject);
                        dangerAlerts[i].gameObject.transform.localScale = Vector3.one * 1.75f;
                        LTDescr anim = LeanTween.scale(dangerAlerts[i].gameObject, Vector3.one, 0.35f);
                        anim.setEaseOutCubic();
                        MasterAudio.PlaySound("Danger Warning");
                    }
                    dangerAlerts[i].transform.position = player.ui.WorldToCanvasPoint(entity.transform.position);
                    i++;
                }

                if (i > dangerAlerts.Count - 1) break;
            }
        }

        // turn off extra alerts
        for (int j = i; j < dangerAlerts.Count; j++)
        {
            dangerAlerts[j].gameObject.SetActive(false);
        }
    }

    void InitAmmoLabel()
    {
        ammoLabel = HLabel.CreateValue(transform, HLabel.Alignments.Left);
        ammoLabel.transform.localPosition = new Vector2(247.5f, -143 - 62);
    }

    void UpdateAmmoLabel()
    {
        if (Ship.Secondary.MatterCost > 0f)
        {
            ammoLabel.SetValue(Ship.Secondary.Shots);
        }
        else
        {
            ammoLabel.SetValue(999);
        }
    }

    void InitWeapons()
    {
        primary = HWeapon.Create(transform, Ship, WeaponClass.Primary);
        primary.transform.localPosition = new Vector2(-330, -143 - 57);
        secondary = HWeapon.Create(transform, Ship, WeaponClass.Secondary);
        secondary.transform.localPosition = new Vector2(280f, -143 - 57);
    }

    void UpdateWeapons()
    {
        // The callback receives each PickupData from the ship's pickup buffer, and the weapon
        // slots are refreshed only for the pickups that affect them.
        Ship.GetPickupBuffer(delegate (PickupData p)
        {
            switch (p.Type)
            {
                case PickupTypes.Weapon:
                    WeaponData wd = p as WeaponData;
                    // A weapon pickup fully refreshes only the slot of its own class, including
                    // cost.
                    if (wd.weaponClass == WeaponClass.Primary)
                    {
                        primary.UpdateWeapon();
                        primary.UpdateTech();
                        primary.UpdateDamage();
                        primary.UpdateCost();
                    }
                    else if (wd.weaponClass == WeaponClass.Secondary)
                    {
                        secondary.UpdateWeapon();
                        secondary.UpdateTech();
                        secondary.UpdateDamage();
                        secondary.UpdateCost();
                    }
                    break;
                case PickupTypes.Upgrade:
                case PickupTypes.Bonus:
                    // Because of the short-circuit, the BonusData cast is only evaluated for Bonus
                    // pickups. Upgrades and power bonuses refresh weapon, tech and damage on both
                    // slots, but not cost.
                    if (p.Type == PickupTypes.Upgrade || (p as BonusData).bonusType == BonusTypes.Power)
                    {
                        primary.UpdateWeapon();
                        primary.UpdateTech();
                        primary.UpdateDamage();
                        secondary.UpdateWeapon();
                        secondary.UpdateTech();
                        secondary.UpdateDamage();
                    }
                    break;
            }
        });
    }

    void UpdateBuffs()
    {
        Ship.GetBuffBuffer(delegate (int b)
        {
            // Each buffered buff value creates a new buff display bound to this ship's ID.
            HBuff.Create(Ship.ID, b);
        });
    }

    void InitOrbitors()
    {
        for (int i = 0; i < orbitors.Length; i++)
        {
            orbitors[i] = HImage.Create(transform, UIResources.Orbitor, 6 * Vector2.one, false);
        }
    }

    void UpdateOrbitors()
    {
        // The slot index restarts at 0 every frame, so orbitors always fill the pool from the
        // front.
        int i = 0;
        Ship.GetOrbitors(delegate (Orbitor o)
        {
            // This is the orbitor's position in ship-local space; only its direction is used,
            // normalized to a fixed radius of 21 around the anchor.
            Vector3 direction = Ship.transform.InverseTransformPoint(o.transform.position);
            // With the mouse crosshair showing, markers circle the crosshair. Otherwise they
            // circle the ship's projected position, converted into this HUD's local space.
            Vector3 anchor = crosshair.gameObject.activeSelf ? crosshair.transform.localPosition : transform.InverseTransformPoint(player.ui.WorldToCanvasPoint(Ship.transform.position));
            orbitors[i].transform.localPosition = anchor + direction.normalized * 21;
            orbitors[i].gameObject.SetActive(true);
            i++;
        });
        for (int j = i; j < orbitors.Length; j++)
        {
            orbitors[j].gameObject.SetActive(false);
        }
    }

    void InitCompleteLabel()
    {
        completeLabel = HLabel.CreateLabel(transform, Singleton<StringPool>.Instance.Get("UI", "tagLevelComplete"), HLabel.Alignments.Center);
        // This works out to 190 units above centre, 10 below the score label; the hint sits 5
        // lower at 185.
        completeLabel.transform.localPosition = Vector3.up * 200 + Vector3.down * 2 * 5f;
  
        completeHint = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Center);
        completeHint.transform.localPosition = Vector3.up * 200 + Vector3.down * 3 * 5f;
    }
    
    void UpdateCompleteLabel()
    {
        completeLabel.gameObject.SetActive(Ship.CanJump);

        if (Ship.CanJump)
        {
            if (!completeHint.gameObject.activeSelf)
            {
                // The hint text, with the bound jump input, is built once when the hint turns on,
                // not every frame.
                string hint = "Hold " + player.GetInputMap(InputMaps.Jump) + " to jump";
                completeHint.SetText(hint);
                completeHint.gameObject.SetActive(true);
            }
            else
            {
                // The alpha pulses between 0.25 and 1.0 (0.625 ± 0.375), one cycle about every
                // 1.57 seconds because of the factor 4 on time.
                float val = 0.625f + Mathf.Sin(Time.time * 4) * 0.375f;
                completeHint.SetColor(Colors.UIPrimary.Color.SetAlpha(val));
            }
        }
        else
        {
            completeHint.gameObject.SetActive(false);
        }
    }

    void InitHullBar()
    {
        hullBar = HProgressBar.Create(transform, UIData.hudBarSize, Colors.Hull.Color.SetAlpha(2f/3f));
        // The hull bar sits 195 below centre; the energy bar goes 5 plus one bar height lower, and
        // the XP bar below both.
        hullBar.transform.localPosition = Vector3.down * 195;
        hullValue = HLabel.CreateText(hullBar.transform, string.Empty, HLabel.Alignments.Center);
    }

    void UpdateHullBar()
    {
        hullBar.SetValue(Ship.HullPercent);

        // Rounding alone could show 0 on a ship that still has hull left; for example, 0.4 rounds
        // to 0 and is then lifted to 1 while alive.
        int hull = Mathf.RoundToInt(Ship.Hull);

        if (Ship.State == Ship.StateTypes.Alive)
        {
            hull = Mathf.Max(1, hull);
        }

        hullValue.SetValue(hull);
    }

    void InitEnergyBar()
    {
        energyBar = HProgressBar.Create(transform, UIData.hudBarSize, Colors.Energy.Color.SetAlpha(2f / 3f));
        energyBar.transform.localPosition = Vector3.down * (200 + UIData.hudBarSize.y);
        energyValue = HLabel.CreateText(energyBar.transform, string.Empty, HLabel.Alignments.Center);
    }

    void UpdateEnergyBar()
    {
        energyBar.SetValue(Ship.MatterPercent);
        energyValue.SetValue(Mathf.RoundToInt(Ship.Matter));
    }

    void InitXPBar()
    {
        // The XP bar is a third of the height of the other bars, placed three bar heights below
        // the 200 line.
        xpBar = HProgressBar.Create(transform, new Vector2(UIData.hudBarSize.x, UIData.hudBarSize.y / 3), Colors.Data.Color.SetAlpha(0.5f));
        xpBar.transform.localPosition = Vector3.down * (200 + UIData.hudBarSize.y * 3);
    }

    void InitPortrait()
    {
        float size = 28;
        // The portrait sits to the right of the energy bar, half the bar width plus half the
        // portrait size plus a 5-unit gap from the bar's centre.
        Vector3 start = energyBar.transform.localPosition + Vector3.right * (UIData.hudBarSize.x / 2 + size / 2 + 5);

        // The glow is created first so the portrait drawn after it appears on top; the glow is
        // 1.75 times the portrait size.
        var glow = HImage.Create(transform, UIResources.GlowBox, Vector2.one * size * 1.75f, Colors.UIPrimary.Color.SetAlpha(0.5f), false);
        glow.transform.localPosition = start;

        var portrait = HImage.Create(transform, Ship.Pilot.Data.portrait, Vector2.one * size, Color.white, false);
        portrait.transform.localPosition = start;
    }

    void InitLevel()
    {
        var label = HLabel.CreateText(transform, "LVL", HLabel.Alignments.Left);
        // The caption sits 60 units beyond the XP bar's left edge, and the value sits 17.5 units
        // to the right of the caption. The TS and MS rows use the same layout against the energy
        // and hull bars.
        label.transform.localPosition = xpBar.transform.localPosition + Vector3.left * (UIData.hudBarSize.x / 2 + 60);
        label.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));
        levelLabel = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Left);
        levelLabel.transform.localPosition = label.transform.localPosition + Vector3.right * 17.5f;
        levelLabel.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));
    }

    void UpdateLevel()
    {
        levelLabel.SetValue(Ship.Level);
    }

    void InitScore()
    {
        scoreLabel = HLabel.CreateLabel(transform, string.Empty, HLabel.Alignments.Center);
        scoreLabel.transform.localPosition = Vector3.up * 200;
        scoreLabel.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));
    }

    void UpdateScore()
    {
        // The top-centre label shows the session's collected data, rounded to a whole number.
        scoreLabel.SetValue(Mathf.RoundToInt(player.trackerSession.DataCollected));
    }

    void InitTurnSpeed()
    {
        var label = HLabel.CreateText(transform, "TS", HLabel.Alignments.Left);
        label.transform.localPosition = energyBar.transform.localPosition + Vector3.left * (UIData.hudBarSize.x / 2 + 60);
        label.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));
        turnSpeedLabel = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Left);
        turnSpeedLabel.transform.localPosition = label.transform.localPosition + Vector3.right * 17.5f;
        turnSpeedLabel.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));
    }

    void UpdateTurnSpeed()
    {
        int speed = Mathf.RoundToInt(Ship.TurnSpeed);
        turnSpeedLabel.SetValue(speed);
    }

    void InitMoveSpeed()
    {
        var label = HLabel.CreateText(transform, "MS", HLabel.Alignments.Left);
        label.transform.localPosition = hullBar.transform.localPosition + Vector3.left * (UIData.hudBarSize.x / 2 + 60);
        label.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));
        moveSpeedLabel = HLabel.CreateText(transform, string.Empty, HLabel.Alignments.Left);
        moveSpeedLabel.transform.localPosition = label.transform.localPosition + Vector3.right * 17.5f;
        moveSpeedLabel.SetColor(Colors.UIPrimary.Color.SetAlpha(0.5f));
    }

    void UpdateMoveSpeed()
    {
        // The speed is refreshed only while the composer has a spawner; otherwise the label keeps
        // its last value.
        Spawner spawner = Singleton<Composer>.Instance.Spawner;
        if (spawner)
        {
            int speed = Mathf.RoundToInt(Ship.MoveSpeed);
            moveSpeedLabel.SetValue(speed);
        }
    }

    void InitKeys()
    {
        keysLabel = HLabel.CreateText(transform, "KEYS", HLabel.Alignments.Left);
        keysLabel.transform.localPosition = Vector3.left * 330 + Vector3.up * 200;
    }

    void UpdateKeys()
    {
        keysLabel.SetValue(Ship.Keys);
    }

    void UpdatePickups()
    {
        Ship.GetPickupBuffer(delegate (PickupData p)
        {
            switch (p.Type)
            {
                case PickupTypes.Drive:
                    break;
                case PickupTypes.Consumable:
                    break;
                case PickupTypes.Drone:
                    break;
            }
        });
    }

    void InitConsumable()
    {
        consumableLabel = HLabel.CreateLabel(transform, "Consumable", HLabel.Alignments.Center);
        consumableLabel.transform.localPosition = new Vector2(-198.00002f, -200f);
        UpdateConsumable();
    }

    void UpdateConsumable()
    {
        if(!Ship.Consumable)
        {
            consumableLabel.SetText(string.Empty);
        }
        else
        {
            string tag = Singleton<StringPool>.Instance.Get("Equipment", Ship.Consumable.tag);
            consumableLabel.SetText(tag);
        }
    }

    void InitDrive()
    {
        driveLabel = HLabel.CreateLabel(transform, "Drive", HLabel.Alignments.Center);
        driveLabel.transform.localPosition = new Vector2(198.00002f, -200f);
        UpdateDrive();
    }

    void UpdateDrive()
    {
        if (!Ship.Drive)
        {
            driveLabel.SetText(string.Empty);
        }
        else
        {
            string tag = Singleton<StringPool>.Instance.Get("Equipment", Ship.Drive.TagShort);
            driveLabel.SetText(tag);
        }
    }

    void InitDrone()
    {
        droneLabel = HLabel.CreateLabel(transform, "Drone", HLabel.Alignments.Center);
        droneLabel.transform.localPosition = new Vector2(-198.00002f, -200f);
        UpdateDroneLabel();
    }

    void UpdateDroneLabel()
    {
        if (!Ship.Drone.DroneData)
        {
            droneLabel.SetText(string.Empty);
        }
        else
        {
            string tag = Singleton<StringPool>.Instance.Get("Equipment", Ship.Drone.DroneData.TagShort);
            droneLabel.SetText(tag);
        }
    }
    
    void UpdateXPBar()
    {
        // Fills the bar with the fraction of XP gathered toward the next level.
        xpBar.SetValue(Ship.Pilot.XP / Ship.Pilot.XPToNextLevel);
    }

    void InitTeleportBar()
    {
        teleportBar = HProgressBar.Create(transform, UIData.progressBarSize, Colors.UIPrimary.Color);
        teleportBar.transform.localPosition = Vector3.up * (200 - UIData.progressBarSize.y * 5);
    }

    void UpdateTeleportBar()
    {
        // The bar is shown only while some jump charge exists, and JumpCharge is passed straight
        // to the bar as its value.
        if (player.Ship.JumpCharge > 0f)
        {
            teleportBar.gameObject.SetActive(true);
            teleportBar.SetValue(Ship.JumpCharge);
        }
        else
        {
            teleportBar.gameObject.SetActive(false);
        }
    }

    void InitPowerBar()
    {
        powerBar = HProgressBar.Create(transform, new Vector2(UIData.progressBarSize.x / 4, UIData.progressBarSize.y), Colors.UIPrimary.Color);
        // Rotated a quarter turn so this short bar fills vertically. It is placed left of the
        // energy bar by half the bar width plus two progress-bar heights.
        powerBar.transform.localRotation = Quaternion.Euler(0, 0, 90);
        powerBar.transform.localPosition = energyBar.transform.localPosition + Vector3.left * (UIData.hudBarSize.x * 0.5f + UIData.progressBarSize.y * 2);
        powerBar.SetColor(Colors.UIPrimary.Color.SetAlpha(0.25f));

        powerValue = HLabel.CreateText(powerBar.transform, "PWR", HLabel.Alignments.Center);
        // Adds the caption as a child of the bar and raises it 1.75 bar heights from its default
        // spot.
        powerValue.transform.localPosition += Vector3.up * UIData.progressBarSize.y * 1.75f;
    }

    void UpdatePowerBar()
    {
        int power = Ship.Power;
        // Power is measured against 2, so a Power of 1 shows a half-full bar and 2 a full one.
        powerBar.SetValue(MathHelper.FDiv(power, 2f));
    }

    void InitChargeBar()
    {
        chargeBar = HProgressBar.Create(transform, new Vector2(UIData.progressBarSize.x, UIData.progressBarSize.y / 2), Colors.UIPrimary.Color);
        chargeBar.transform.localPosition = Vector3.down * (200 - UIData.progressBarSize.y * 8);
    }

    void UpdateChargeBar()
    {
        Weapon primary = player.Ship.Primary;
        // Only charged primaries use the bar. A charge of 0.1 or less keeps it hidden, so a tiny
        // charge does not flash it on.
        if (primary.WeaponData.weaponFlags.charged)
        {
            if (primary.Charge > 0.1f)
            {
                chargeBar.gameObject.SetActive(true);
                chargeBar.SetValue(primary.Charge);
            }
            else
            {
                chargeBar.gameObject.SetActive(false);
            }
        }
        else
        {
            chargeBar.gameObject.SetActive(false);
        }
    }

    void InitFlash()
    {
        flash = new GameObject("Flash").AddComponent<Image>();
        flash.transform.SetParent(transform, false);
        // A square twice the screen width covers the whole screen at any aspect ratio, with margin
        // for the shake offset. Made the last sibling at creation, it draws over elements created
        // before it; the teleport and explosion overlays follow the same pattern.
        flash.rectTransform.sizeDelta = Vector2.one * Screen.width * 2;
        flash.transform.SetAsLastSibling();
    }

    void UpdateFlash()
    {
        float alpha = flash.color.a;
        if (Ship.IsBlinded)
        {
            // Blindness fades in fast, at 4 per second (0 to 0.8 in 0.2 seconds), and fades out
            // slowly, at 0.5 per second (0.8 to 0 in 1.6 seconds).
            alpha = Mathf.MoveTowards(alpha, 0.8f, 4 * Time.deltaTime);
        }
        else
        {
            alpha = Mathf.MoveTowards(alpha, 0, 0.5f * Time.deltaTime);
        }
        flash.color = flash.color.SetAlpha(alpha);
    }

    void InitTeleport()
    {
        teleport = new GameObject("Teleport").AddComponent<Image>();
        teleport.transform.SetParent(transform, false);
        teleport.rectTransform.sizeDelta = Vector2.one * Screen.width * 2;
        teleport.transform.SetAsLastSibling();
    }

    void UpdateTeleport()
    {
        float alpha = teleport.color.a;
        if (Ship.IsTeleporting)
        {
            // Teleporting holds the overlay at a fixed 0.25; afterwards it falls by 2 per second,
            // clearing in 0.125 seconds.
            alpha = 0.25f;
        }
        else
        {
            alpha = Mathf.MoveTowards(alpha, 0f, 2f * Time.deltaTime);
        }
        teleport.color = teleport.color.SetAlpha(alpha);
    }

    void InitExplosionFlash()
    {
        explosionFlash = new GameObject("Explosion Flash").AddComponent<Image>();
        explosionFlash.transform.SetParent(transform, false);
        explosionFlash.rectTransform.sizeDelta = Vector2.one * Screen.width * 2;
        explosionFlash.transform.SetAsLastSibling();
    }

    void UpdateExplosionFlash()
    {
        float alpha = explosionFlash.color.a;
        if (Ship.ExplosionFlash)
        {
            // While the flag is set, the ship's intensity is used directly as alpha; once it
            // clears, the alpha drains at 1 per second.
            alpha = Ship.ExplosionFlashIntensity;
        }
        else
        {
            alpha = Mathf.MoveTowards(alpha, 0f, Time.deltaTime);
        }
        explosionFlash.color = explosionFlash.color.SetAlpha(alpha);
    }

    Vector3 ViewportToCanvasPoint(Vector2 point)
    {
        Rect rect = player.canvas.GetComponent<RectTransform>().rect;

        // Viewport coordinates run 0..1 with the origin at the bottom-left, while the canvas rect
        // is centred. Subtracting 0.5 recentres them: on a 1920-wide canvas, x 0.75 becomes 480.
        // The canvas transform then turns this into a world position.
        float xPos = rect.width * (point.x - 0.5f);
        float yPos = rect.height * (point.y - 0.5f);
        Vector3 locPos = player.canvas.transform.TransformPoint(new Vector3(xPos, yPos, 0));

        return locPos;
    }

    public void Show()
    {
        state = States.FadingIn;
        // Any running fade on the group is cancelled first so a Show and a Hide never both drive
        // the alpha. The fade in takes 1 second; Hide's fade out takes 0.5.
        LeanTween.cancel(group.gameObject);
        LTDescr twn = LeanTween.value(group.gameObject, 0f, 1f, 1f);
        twn.setEaseInOutCubic();
        twn.setOnUpdate(OnFadeCallback);
        twn.setOnComplete(OnShowComplete);
        MasterAudio.PlaySoundAndForget("UI Startup");
    }

    public void Hide()
    {
        state = States.FadingOut;
        LeanTween.cancel(group.gameObject);
        LTDescr twn = LeanTween.value(group.gameObject, 1f, 0f, 0.5f);
        twn.setEaseInOutCubic();
        twn.setOnUpdate(OnFadeCallback);
        twn.setOnComplete(OnHideComplete);
    }

    void OnFadeCallback(float val)
    {
        // The rounded Perlin noise acts as a flicker switch, so the alpha jumps between 0 and half
        // the tween value. For example, a value of 0.8 gives 0.4 when the noise rounds to 1 and 0
        // when it rounds to 0.
        group.alpha = val * Mathf.RoundToInt(Mathf.PerlinNoise(Time.time * 7, 0)) * 0.5f;
    }

    void OnShowComplete()
    {
        // On completion the state settles and the alpha snaps to a full 1, replacing the flicker's
        // half-strength value. Update keeps it at 1 from then on.
        state = States.Visible;
        group.alpha = 1;
    }

    void OnHideComplete()
    {
        // Finishes the fade out by setting the alpha to exactly 0 and marking the HUD as Hidden,
        // so UpdatePlayer will call Show again when the ship returns.
        state = States.Hidden;
        group.alpha = 0;
    }
}
