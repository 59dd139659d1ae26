/*
 * Static helpers for cursor visibility and for adding layout groups with fixed settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHelper
{
    public static void ShowCursor()
    {
        // Both cursor methods keep the cursor confined to the game window; they differ only in
        // visibility.
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = true;
    }

    public static void HideCursor()
    {
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = false;
    }

    public static VerticalLayoutGroup AddVerticalLayout(GameObject go)
    {
        var vlg = go.AddComponent<VerticalLayoutGroup>();
        // Children are centred with no gap and keep their own sizes, since the group neither sets
        // nor expands their width or height.
        vlg.childAlignment = TextAnchor.MiddleCenter;
        vlg.spacing = 0f;
        vlg.childControlHeight = false;
        vlg.childControlWidth = false;
        vlg.childForceExpandHeight = false;
        vlg.childForceExpandWidth = false;

        return vlg;
    }

    public static HorizontalLayoutGroup AddHorizontalLayout(GameObject go)
    {
        var hlg = go.AddComponent<HorizontalLayoutGroup>();
        // Same settings as the vertical helper, applied along a row.
        hlg.childAlignment = TextAnchor.MiddleCenter;
        hlg.spacing = 0f;
        hlg.childControlHeight = false;
        hlg.childControlWidth = false;
        hlg.childForceExpandHeight = false;
        hlg.childForceExpandWidth = false;

        return hlg;
    }
}
