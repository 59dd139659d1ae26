/*
 * Each frame, fills the XP bar with XP divided by XPToNextLevel for the pilot that Init takes from
 * the player's ship.
 */
using UnityEngine;
using UnityEngine.UI;

public class XPBar : UIObject
{
    [SerializeField] Image xpBar;
    [SerializeField] Image xpDiffBar;

    Pilot pilot;

    public override void Init(TALSALIX.Player player, UIController uiController)
    {
        base.Init(player, uiController);
        pilot = player.Ship.Pilot;
    }

    void LateUpdate()
    {
        xpBar.fillAmount = pilot.XP / pilot.XPToNextLevel;
    }

}
