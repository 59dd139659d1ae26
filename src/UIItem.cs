/*
 * Shows and hides a tooltip for this item, built from tooltipPrefab and filled from tooltipObject.
 */
using UnityEngine;

public class UIItem : MonoBehaviour
{
    public Tooltip tooltipPrefab;
    protected ITooltip tooltipObject;

    private Tooltip tooltip;

    public void ShowTooltip()
    {
        // At most one tooltip exists per item.
        if (tooltip) return;
        tooltip = Instantiate(tooltipPrefab);
        // Only the tooltip's first child is moved to this item's position.
        tooltip.transform.GetChild(0).transform.position = transform.position;
        // tooltipObject is read here, so it must be set before this call.
        tooltip.Init(tooltipObject);
    }

    public void HideTooltip()
    {
        if (!tooltip) return;
        // The field is not cleared. Unity's check treats a destroyed object as false, so once
        // destruction completes, a later ShowTooltip makes a new tooltip.
        Destroy(tooltip.gameObject);
    }
}
