/*
 * Ship picker for one player. It shows the chosen ship's preview sprite, its localized name, and
 * four stats scaled by the ship's modifiers. Clicking toggles an HSelector grid of every ship's
 * preview. A separately instantiated MeshViewer holds the 3D mesh of the player's current ship in
 * pilot colors. previewSprites is rendered from ships in the same order, so an index into one
 * matches the other. Choosing a ship writes player.ShipData, updates the viewer and labels, and
 * calls onSelected. Destroying the panel frees the previews and the viewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

public class HShip : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.ISelectHandler, UnityEngine.EventSystems.IDeselectHandler
{
    private TALSALIX.Player player;
    private MeshViewer meshViewer;
    private HSelector selector;
    private HImage preview;

    private HLabel labelName;
    private HLabel labelHullTitle; HLabel labelHullValue;
    private HLabel labelEnergyTitle; HLabel labelEnergyValue;
    private HLabel labelMoveSpeedTitle; HLabel labelMoveSpeedValue;
    private HLabel labelTurnSpeedTitle; HLabel labelTurnSpeedValue;

    /// <summary>
    /// Parallel to ships and owned here; every entry is destroyed in UnloadPreviews.
    /// </summary>
    private List<Sprite> previewSprites = new List<Sprite>();
    /// <summary>
    /// Ship currently shown; it is null until the first OnShipSelected.
    /// </summary>
    private ShipData ship;
    private List<ShipData> ships;

    private Action onSelected;


    public static HShip Create(TALSALIX.Player player, Transform parent, Action onSelected)
    {
        HShip h = new GameObject("HShip").AddComponent<HShip>();
        h.transform.SetParent(parent, false);
        h.Init(player, onSelected);
        return h;
    }

    private void Init(TALSALIX.Player player, Action onSelected)
    {
        this.player = player;
        this.onSelected = onSelected;

        // The viewer is not parented to this panel, so OnDestroy must destroy it explicitly.
        meshViewer = MonoBehaviour.Instantiate(UIResources.MeshViewer);

        ships = Singleton<GameManager>.Instance.GetGameData.Ships.GetShips();

        HBackground.Create(transform, new Vector2(400, 450));
        HGlow.Create(transform, new Vector2(50, 50) * 4);

        preview = HImage.Create(transform, null, new Vector2(50, 50), Color.white, false);

        labelName = HLabel.CreateLabel(transform, string.Empty, HLabel.Alignments.Center);
        labelName.transform.localPosition += Vector3.down * 30;

        string ht = Singleton<StringPool>.Instance.Get("UI", "tagHull");


        labelHullTitle = HLabel.CreateLabel(transform, ht, HLabel.Alignments.Left);
        // Each title sits 10 units below the entry above it, and each value 5 below its title. The
        // stats column starts 25 units left and 40 below centre: the name is 30 down, then 10
        // more.
        labelHullTitle.transform.localPosition = labelName.transform.localPosition + Vector3.down * 5 * 2 + Vector3.left * 50/2;

        labelHullValue = HLabel.CreateText(transform, "000", HLabel.Alignments.Left);
        labelHullValue.transform.localPosition = labelHullTitle.transform.localPosition + Vector3.down * 5;


        string et = Singleton<StringPool>.Instance.Get("UI", "tagEnergy");


        labelEnergyTitle = HLabel.CreateLabel(transform, et, HLabel.Alignments.Left);
        labelEnergyTitle.transform.localPosition = labelHullValue.transform.localPosition + Vector3.down * 5 * 2;

        labelEnergyValue = HLabel.CreateText(transform, "000", HLabel.Alignments.Left);
        labelEnergyValue.transform.localPosition = labelEnergyTitle.transform.localPosition + Vector3.down * 5;


        string ms = Singleton<StringPool>.Instance.Get("UI", "tagMoveSpeed");


        labelMoveSpeedTitle = HLabel.CreateLabel(transform, ms, HLabel.Alignments.Left);
        labelMoveSpeedTitle.transform.localPosition = labelEnergyValue.transform.localPosition + Vector3.down * 5 * 2;

        labelMoveSpeedValue = HLabel.CreateText(transform, "000", HLabel.Alignments.Left);
        labelMoveSpeedValue.transform.localPosition = labelMoveSpeedTitle.transform.localPosition + Vector3.down * 5;

        string ts = Singleton<StringPool>.Instance.Get("UI", "tagTurnSpeed");


        labelTurnSpeedTitle = HLabel.CreateLabel(transform, ts, HLabel.Alignments.Left);
        labelTurnSpeedTitle.transform.localPosition = labelMoveSpeedValue.transform.localPosition + Vector3.down * 5 * 2;

        labelTurnSpeedValue = HLabel.CreateText(transform, "000", HLabel.Alignments.Left);
        labelTurnSpeedValue.transform.localPosition = labelTurnSpeedTitle.transform.localPosition + Vector3.down * 5;


        UnityEngine.UI.Button button = gameObject.AddComponent<UnityEngine.UI.Button>();
        button.onClick.AddListener(OnClicked);

        // Previews must exist before OnShipSelected, because SetShip indexes previewSprites.
        RefreshPreviews();

        // If the player has no ship, a random index in [0, ships.Count) is used.
        int index = !player.ShipData ? UnityEngine.Random.Range(0, ships.Count) : ships.IndexOf(player.ShipData);
        // ship is still null here, so this first call always passes the sd != ship test and fills
        // in the labels.
        OnShipSelected(index);
    }


    public void Refresh()
    {
        // Re-renders the mesh and every preview with the player's current pilot colors, then
        // re-shows the current ship's sprite.
        UpdateMeshViewer();
        RefreshPreviews();

        int index = ships.IndexOf(ship);
        preview.SetImage(previewSprites[index]);
    }


    private void UpdateMeshViewer()
    {
        // Unloading first keeps only one ship mesh in the viewer.
        meshViewer.UnloadMeshes();

        // Reads player.ShipData rather than a parameter, so SetShip depends on OnShipSelected
        // assigning player.ShipData before calling it.
        MeshData meshData       = player.ShipData.modelData.meshData;
        ShipColors shipColors   = player.PilotData.shipColors;

        meshViewer.LoadMesh(meshData.mesh, meshData.material, shipColors.primary.Color, shipColors.fx.Color);
    }


    private void SetShip(ShipData sd)
    {
        UpdateMeshViewer();

        int index       = ships.IndexOf(sd);
        preview.SetImage(previewSprites[index]);

        string name     = Singleton<StringPool>.Instance.Get("Actors", sd.tag);
        labelName.SetText(name, 1);

        // Each stat is the base times (1 + modifier), rounded. For example, hull 100 with
        // maxHullMod 0.25 gives 125, and turn speed 90 with a modifier of -0.1 gives 81.
        int hull        = Mathf.RoundToInt(sd.hull.value * (1 + sd.modifier.maxHullMod));
        int energy      = Mathf.RoundToInt(sd.energy.value * (1 + sd.modifier.maxEnergyMod));
        int moveSpeed   = Mathf.RoundToInt(sd.movement.moveSpeed * (1 + sd.modifier.moveSpeed));
        int turnSpeed   = Mathf.RoundToInt(sd.movement.turnSpeed * (1 + sd.modifier.turnSpeed));

        labelHullValue.SetText(hull.ToString(), 1);
        labelEnergyValue.SetText(energy.ToString(), 1);
        labelMoveSpeedValue.SetText(moveSpeed.ToString(), 1);
        labelTurnSpeedValue.SetText(turnSpeed.ToString(), 1);
    }


    private void OnClicked()
    {
        // An open selector is closed without a choice. Once the selector destroys itself after a
        // pick, this reference tests false again and the next click reopens it.
        if (selector)
        {
            Destroy(selector.gameObject);
            preview.enabled = true;
        }
        else
        {
            // Passing the current index makes the grid tint the current ship.
            int index = ships.IndexOf(ship);
            selector = HSelector.Create(transform, previewSprites, index, OnShipSelected);
            preview.enabled = false;
        }

        MasterAudio.PlaySound("Click 02");
    }


    public void OnSelect (UnityEngine.EventSystems.BaseEventData eventData)
    {
        // Only the preview scales, not the whole panel.
        LeanTween.cancel(preview.gameObject);
        LeanTween.scale(preview.gameObject, Vector3.one * 1.15f, 0.05f).setEase(LeanTweenType.easeInOutCubic);
        MasterAudio.PlaySound("Click 03");
    }


    public void OnDeselect (UnityEngine.EventSystems.BaseEventData eventData)
    {
        LeanTween.cancel(preview.gameObject);
        LeanTween.scale(preview.gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeInOutCubic);
    }


    public void OnPointerEnter (UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnSelect(eventData);
    }


    public void OnPointerExit (UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnDeselect(eventData);
    }


    private void OnShipSelected(int index)
    {
        ShipData sd = ships[index];

        // Picking the same ship skips the reload but still shows the preview and calls onSelected.
        if (sd != ship)
        {
            ship = sd;
            player.ShipData = ships[index];
            SetShip(sd);
        }

        preview.enabled = true;
        onSelected();
    }

    private void OnDestroy()
    {
        UnloadPreviews();
        Destroy(meshViewer.gameObject);
    }


    private void UnloadPreviews()
    {
        foreach(Sprite sprite in previewSprites)
        {
            // Destroying both the texture and the sprite frees what RenderShip made for each
            // entry.
            Destroy(sprite.texture);
            Destroy(sprite);
        }

        previewSprites.Clear();
    }
    

    private void RefreshPreviews()
    {
        // Clearing first stops repeated refreshes from piling up sprites.
        UnloadPreviews();

        foreach (ShipData sd in ships)
        {
            Sprite combined = ModelSpriter.RenderShip(sd, player.PilotData.shipColors);
            previewSprites.Add(combined);
        }
    }
}
