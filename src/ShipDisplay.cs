/*
 * Shows a pooled floating label over a ship with its name, portrait, hull bar and, for boss and
 * rival classes, its non-melee weapon names. A static dictionary holds one label per ship, so
 * calling AddDisplay again for the same ship refreshes the existing label instead of spawning a
 * new one. Each refresh restarts a countdown. LateUpdate keeps the label above the ship on the
 * first player's canvas until the countdown ends or the ship is gone or not alive, then returns it
 * to the "UI" pool, where OnDespawned drops its dictionary entry.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using PathologicalGames;
using TMPro;
using UnityEngine.UI;

public class ShipDisplay : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI labelName;
    [SerializeField] private TextMeshProUGUI labelArmor;
    [SerializeField] private TextMeshProUGUI labelPrimary;
    [SerializeField] private TextMeshProUGUI labelSecondary;
    [SerializeField] private Image barHull;
    [SerializeField] private Image portrait;

    private Ship ship;
    private float lifetime;
    /// <summary>
    /// Seconds a label stays up after each Display call, counted down with Time.deltaTime.
    /// </summary>
    private float duration = 10;

    private StringBuilder sb = new StringBuilder();

    /// <summary>
    /// Entries are removed in CleanUp so that a despawned label is never looked up again for its
    /// old ship.
    /// </summary>
    static Dictionary<Ship, ShipDisplay> displays = new Dictionary<Ship, ShipDisplay>();

    static Canvas Canvas {
        get {
            return GameManager.Instance.Players[0].canvas;
        }
    }

    private void Awake() {
        labelPrimary.color = Colors.UIPrimary.Color.SetAlpha(0.5f);
        labelSecondary.color = Colors.UIPrimary.Color.SetAlpha(0.5f);
    }

    void LateUpdate() {
        if (lifetime > 0) {
            // A destroyed Unity object compares false here, so the label despawns before any field
            // of the ship is read.
            if (!ship) {
                lifetime = 0;
                PoolManager.Pools["UI"].Despawn(transform);
                return;
            }
            barHull.fillAmount = ship.HullPercent;
            lifetime -= Time.deltaTime;
            // Any state other than Alive ends the label on this frame, even if time is left.
            if (ship.State != Ship.StateTypes.Alive)
                 lifetime = 0;
            if (lifetime > 0) {
                // The 1.4-unit offset along the camera's up vector keeps the label above the ship
                // on screen whichever way the camera is turned.
                transform.position = GameManager.Instance.Players[0].ui.WorldToCanvasPoint(ship.transform.position + Camera.main.transform.up * 1.4f);
            }
            else {
                PoolManager.Pools["UI"].Despawn(transform);
            }
        }
    }

    private void Display(Ship ship) {
        this.ship = ship;

        labelName.text = ship.Pilot ? ship.Pilot.Data.Name : ship.ShipData.Name;
        if (ship.Pilot) {
            portrait.sprite = ship.Pilot.Data.portrait;
            portrait.enabled = true;
        }
        else {
            portrait.enabled = false;
        }

        // Melee weapons never get a label, even on a boss or rival.
        bool showWeapons = ship.ShipClass == ShipClasses.Boss || ship.ShipClass == ShipClasses.Rival;
        if (ship.Primary && ship.Primary.WeaponData.weaponType != WeaponTypes.Melee && showWeapons == true) {
            labelPrimary.text = ship.Primary.WeaponData.NameShort;
            labelPrimary.enabled = true;
        }
        else {
            labelPrimary.enabled = false;
        }


        if (ship.Secondary && ship.Secondary.WeaponData.weaponType != WeaponTypes.Melee && showWeapons == true) {
            labelSecondary.text = ship.Secondary.WeaponData.NameShort;
            labelSecondary.enabled = true;
        }
        else {
            labelSecondary.enabled = false;
        }

        // A class not listed here keeps whatever colour and scale the pooled label already had.
        switch (ship.ShipClass) {
        case ShipClasses.Common:
            labelName.color = GlobalColours.Get(GlobalColours.Types.UIText);
            transform.localScale = Vector3.one;
            break;
        case ShipClasses.Elite:
            labelName.color = new Color(1f, 0.85f, 0.44f);
            transform.localScale = Vector3.one * 1.15f;
            break;
        case ShipClasses.Boss:
            labelName.color = new Color(1, 0.45f, 0.67f);
            transform.localScale = Vector3.one * 1.25f;
            break;
        case ShipClasses.Rival:
            labelName.color = new Color(0.89f, 0.52f, 1f);
            transform.localScale = Vector3.one * 1.25f;
            break;
        }

        // Resetting lifetime both starts a new label and extends one that is already showing, for
        // example back to 10 seconds with 3 left.
        lifetime = duration;
    }

    public static void AddDisplay(Ship ship) {
        ShipDisplay d = null;
        if (!displays.TryGetValue(ship, out d)) {
            d = Create();
            displays.Add(ship, d);
        }
        d.Display(ship);


    }

    static ShipDisplay Create() {
        ShipDisplay d =  PoolManager.Pools["UI"].Spawn(SharedAssets.Instance.fx.actorDisplay.transform, Canvas.transform).GetComponent<ShipDisplay>();
        // As the first sibling, the label draws behind the canvas's other children.
        d.transform.SetAsFirstSibling();
        return d;
    }

    private void OnDespawned() {
        CleanUp();
    }

    private void OnDestroy() {
        CleanUp();
    }

    void CleanUp() {
        // Clearing ship makes a second call do nothing, so OnDespawned followed by OnDestroy
        // removes the entry only once.
        if (ship) {
            displays.Remove(ship);
            ship = null;
        }
    }
}
