/*
 * Builds one leaderboard row with fixed local offsets from its centre: a faint panel, avatar,
 * rank, shortened name, score, a rendered ship sprite, a pilot portrait, and the short names of
 * two weapons. The subscores array is read by position: [1] is a ship index, [2] a pilot index,
 * and [3] and [4] are weapon indexes. Entry [0] is not read here. Create parents the row before
 * Init, so children are laid out in the parent's space.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;

public class HScoreEntry : MonoBehaviour 
{
    private HLabel labelRank;
    private HLabel labelName;
    private HLabel labelScore;
    private HLabel labelMission;
    private HLabel labelPrimary;
    private HLabel labelSecondary;
    private HImage avatar;
    private HImage pilot;
    private HImage ship;


    public static HScoreEntry Create (int rank, string name, Sprite avatar, int score, int[] subscores, Transform parent)
    {
        HScoreEntry h = new GameObject("Score Entry").AddComponent<HScoreEntry>();
        h.transform.SetParent(parent, false);
        h.Init(rank,  name, avatar, score, subscores);
        return h;
    }


    private void Init(int rank, string name, Sprite avatar, int score, int[] subscores)
    {
        GameData gd = Singleton<GameManager>.Instance.GetGameData;

        UnityEngine.UI.Image panel = new GameObject("Panel").AddComponent<UnityEngine.UI.Image>();
        panel.transform.SetParent(transform, false);
        panel.rectTransform.sizeDelta = new Vector2(350, 18);
        // Alpha of 4/255 only barely tints the row.
        panel.color = Colors.UIPrimary.Color.SetAlpha(4/255.0f);

        this.avatar = HImage.Create(transform, avatar, Vector2.one * 18, Color.white, false);
        this.avatar.transform.localPosition = Vector3.left * 105;

        labelRank = HLabel.CreateLabel(transform, "#" + rank, HLabel.Alignments.Left);
        labelRank.transform.localPosition += Vector3.left * 155;

        // Names are cut to 16 characters. A 20-character name shows its first 16, and shorter
        // names are unchanged.
        labelName = HLabel.CreateLabel(transform, name.Substring(0, Mathf.Min(name.Length, 16)), HLabel.Alignments.Left);
        labelName.transform.localPosition += Vector3.left * 88.5f;

        labelScore = HLabel.CreateText(transform, score.ToString(), HLabel.Alignments.Left);
        labelScore.transform.localPosition += Vector3.right * 140;

        // Expects at least five subscores, with [1] and [2] valid indexes into the ship and pilot
        // lists. The ship is rendered in that pilot's colors.
        ShipData opp_sd = gd.Ships.GetShips()[subscores[1]];
        Sprite opp_gfx = ModelSpriter.RenderShip(opp_sd, gd.Pilots.GetPilots()[subscores[2]].shipColors);

        ship = HImage.Create(transform, opp_gfx, Vector2.one * 22, Color.white, false);
        ship.transform.localPosition += Vector3.right * 50;


        pilot = HImage.Create(transform, gd.Pilots.GetPilots()[subscores[2]].portrait, Vector2.one * 18, Color.white.SetAlpha(0.75f), false);
        pilot.transform.localPosition += Vector3.right * 37.5f;

        List<WeaponData> weapons = gd.PickupLibrary.GetWeapons();

        // An index past the list end shows the localized unknown tag instead. For example, with 4
        // weapons an index of 4 fails 4 <= 3 and falls back.
        string pr = subscores[3] <= weapons.Count - 1 ? weapons[subscores[3]].NameShort : Singleton<StringPool>.Instance.Get("UI", "tagUnknownS");

        labelPrimary = HLabel.CreateText(transform, pr, HLabel.Alignments.Left);
        labelPrimary.SetColor(Colors.UIPrimary.Color.SetAlpha(0.4f));

        string se = subscores[4] <= weapons.Count - 1 ? weapons[subscores[4]].NameShort : Singleton<StringPool>.Instance.Get("UI", "tagUnknownS");

        labelSecondary = HLabel.CreateText(transform, se, HLabel.Alignments.Left);
        labelSecondary.SetColor(Colors.UIPrimary.Color.SetAlpha(0.4f));

        // The row's own size comes from the shared UIData.scoreEntrySize, not from the 350x18
        // panel.
        gameObject.AddComponent<RectTransform>().sizeDelta = UIData.scoreEntrySize;

        // Both weapon labels share one x offset and sit 3 units above and below it, stacking the
        // two names.
        labelPrimary.transform.localPosition   += Vector3.right * 13.5f + Vector3.up * 3;
        labelSecondary.transform.localPosition += Vector3.right * 13.5f + Vector3.down * 3;
    }
}
