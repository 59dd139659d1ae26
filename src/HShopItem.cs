/*
 * Shop tile for one pickup, showing its name, item graphic and cost in CR on a tinted button. The
 * button is interactable only while the ship's credits cover the cost. Clicking passes this tile
 * to onClicked. Pointer enter and exit both pass it to onMouseover and scale it to 1.15 or back to
 * 1 over 0.05 s. Each tween ends with Refresh, which re-checks credits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class HShopItem : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    public PickupData Pickup { get; private set; }

    private Action<HShopItem> onClicked;
    private Action<HShopItem> onMouseover;

    private RectTransform rect;
    private Image image;
    private RectTransform pickupRoot;
    private Button button;

    private Ship ship;

    public static HShopItem Create(Transform parent, PickupData pickup, Ship ship, Action<HShopItem> onClicked, Action<HShopItem> onMouseover)
    {
        HShopItem s = new GameObject("Button").AddComponent<HShopItem>();
        s.transform.SetParent(parent, false);
        s.Init(pickup, ship, onClicked, onMouseover);
        return s;
    }

    private void Init(PickupData pickup,  Ship ship, Action<HShopItem> onClicked, Action<HShopItem> onMouseover)
    {
        Pickup = pickup;
        this.ship = ship;

        this.onClicked = onClicked;
        this.onMouseover = onMouseover;

        rect = gameObject.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(160, 80);

        string nam = pickup.Name;
        HLabel n =  HLabel.CreateLabel(transform, nam, HLabel.Alignments.Center);
        n.transform.localPosition += Vector3.up * 25;

        pickupRoot = new GameObject("Pickup Root").AddComponent<RectTransform>();
        // A 200x200 holder under which HItem builds the pickup's graphic.
        pickupRoot.sizeDelta = Vector2.one * 200;
        pickupRoot.transform.SetParent(transform, false);
        HItem.Create(pickup, pickupRoot);

        HLabel c =  HLabel.CreateLabel(transform, pickup.Cost + " CR", HLabel.Alignments.Center);
        c.transform.localPosition = Vector3.down * 50;

        print(Pickup.name + " " + Pickup.Cost);

        image = gameObject.AddComponent<Image>();
        image.sprite = UIResources.Button;
        // The button sprite gets the text color at 1/8 alpha.
        image.color = UIResources.Text.Color.SetAlpha(0.125f);
        HGlow.Create(transform, new Vector2(160, 80) * 4);

        button = gameObject.AddComponent<Button>();
        button.onClick.AddListener(OnClicked);
        // The tile starts unclickable and only becomes clickable when the opening tween's
        // completion calls Refresh.
        button.interactable = false;

        LeanTween.cancel(gameObject);
        LTDescr l = LeanTween.scale(gameObject, Vector3.one, 0.125f);
        l.setEase(LeanTweenType.easeInOutCubic);
        l.setOnComplete(Refresh);
        MasterAudio.PlaySound("Menu Open");
    }


    public void Refresh()
    {
        // Cost equal to credits is allowed. A 300 CR item with 250 credits stays disabled.
        button.interactable = Pickup.Cost <= ship.Credits;
    }

    private void OnClicked()
    {
        onClicked(this);
        MasterAudio.PlaySound("Click 02");
    }

    public void OnPointerEnter (UnityEngine.EventSystems.PointerEventData eventData)
    {
        onMouseover(this);
        LeanTween.cancel(gameObject);
        // Re-checking on completion means a change in credits shows on the tile's next hover.
        LeanTween.scale(gameObject, Vector3.one * 1.15f, 0.05f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(Refresh);
        MasterAudio.PlaySound("Click 03");
    }

    public void OnPointerExit (UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Exit calls the same onMouseover as enter, so the owner receives one callback per enter
        // and per exit.
        onMouseover(this);
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(Refresh);
    }

}
