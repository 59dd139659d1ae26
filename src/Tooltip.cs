/*
 * Fills a tooltip's title and description text from an ITooltip source.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public Text title;
    public Text description;

    public void Init(ITooltip tooltipObject)
    {
        title.text = tooltipObject.TooltipTitle;
        description.text = tooltipObject.TooltipContent;
    }
}
