/*
 * Shows the input name bound to action inputId for this component's Rewired player, shortening
 * common mouse and trigger names. It hides both its label and its image unless every object in
 * dependencies is active.
 */
using Rewired;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InputLabel : UIObject
{
    public int inputId;
    [SerializeField]
    TextMeshProUGUI label;
    Image image;

    public List<GameObject> dependencies = new List<GameObject>();
    
    private void Start()
    {
        Rewired.Player player = ReInput.players.GetPlayer(this.player.id);
        // The binding is read once in Start, so a later rebind is not reflected until the
        // component starts again.
        label.text = InputShorthand(player.controllers.maps.GetFirstElementMapWithAction(inputId, true).elementIdentifierName);

        image = GetComponent<Image>();
    }

    private void LateUpdate()
    {
        bool show = true;
        // An empty dependencies list leaves the label shown.
        foreach (var dependency in dependencies)
        {
            if (!dependency.activeSelf)
                show = false;
        }

        label.enabled = show;
        image.enabled = show;
    }

    /// <summary>
    /// Unknown names pass through unchanged; for example "Left Trigger +" becomes "Left Trigger".
    /// </summary>
    public static string InputShorthand(string inputName)
    {
        switch (inputName)
        {
            case "Right Mouse Button": return "RMB";
            case "Left Mouse Button": return "LMB";
            case "Left Trigger +": return "Left Trigger";
            case "Right Trigger +": return "Right Trigger";

            default: return inputName;
        }
    }
}
