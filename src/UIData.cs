/*
 * Holds shared UI sizes, timings, sound names and text sizes as static fields and constants.
 * GetScaledPosition stretches an offset laid out for the 800x600 reference size to the current
 * screen shape.
 */
using UnityEngine;

public class UIData {
    /// <summary>
    /// The reference layout; GetScaledPosition compares the screen's aspect against its 4:3 shape.
    /// </summary>
    public static readonly Vector2 uiSize = new Vector2(800, 600);

    public static readonly Vector2 menuSize = new Vector2(800, 450);

    public static readonly Vector2 sliderSize = new Vector2(100, 10);

    public static int previewRenderSize = 512;

    // Render time
    public static float fadeTime = 2.5f;

    // Spacing constants
    public static float panelSpacing = 5f;

    // Bar sizes
    public static readonly Vector2 progressBarSize = new Vector2(100, 5);
    public static readonly Vector2 hudBarSize = new Vector2(120, 5);

    // Sprite constants
    // Scaled factor isn't used so that the cross is centered.
    public static readonly Vector2 crosshairSize = Vector2.one * 25f;
    public static readonly Vector2 homingLockSize = Vector2.one * 50f;
    public static readonly Vector2 homingAlertSize = Vector2.one * 20f;
    public static readonly Vector2 dangerAlertSize = Vector2.one * 20f;

    // Leaderboard
    public readonly static Vector2 leaderboardSize = new Vector2(800, 200);

    public readonly static Vector2 scoreEntrySize = new Vector2(100, 20);

    public readonly static Vector2 symbolSize = new Vector2(5, 5);

    public readonly static Vector2 perkSymbolSize = new Vector2(15, 15);

    /// <summary>
    /// Text and Label share the value 5, so they compare equal.
    /// </summary>
    public enum TextSize
    {
        // Default size
        Text = 5,

        // Label size
        Label = 5,

        // Value / Price size
        Value = 15,

        // Title
        Title = 24,

        Weapon = 10
    };

    // LeanTween openCloseEasing constant
    public const float openTime = 0.125f;
    public const LeanTweenType easing = LeanTweenType.easeInOutCubic;

    // HighlightableButton constants
    public const float buttonSpacing = 20f;
    public const float buttonX = 100f;
    public const float buttonY = 20f;

    /// <summary>
    /// The same values as menuSize, as plain float constants.
    /// </summary>
    public const float menuX = 800f;
    public const float menuY = 450f;

    public const float highlightTime = 0.05f;
    public const float highlightSize = 1.15f;

    // Sounds
    public const string highlightSound = "Click 03";
    public const string openSound = "Menu Open";
    public const string closeSound = "Menu Close";
    public const string clickSound = "Click 02";
    public const string perkSound = "Room Power On";
    public const string textSound = "Text Click";

    public const float letterDelay = 0.05f;

    // Selectable constants
    public const float selectableX = 30f;
    public const float selectableY = 30f;

    public const float selectableSpacing = 5f;

    // Shop constants
    public const float shopItemSize = 90f;

    public const float pilotX = 50f;
    public const float pilotY = 50f;

    public const float textSpacing = 5f;

    // HUD constants
    public const float edgeX = 330f;
    public const float edgeY = 200f;
    public const float titleY = 96f;
    public const float enemySize = 50f;

    // Bar constants
    public const float valueChangeTime = 0.15f;

    public const int discreteBarCount = 3;

    public const float barFillRate = 4f;

    // Level indicator
    public const float levelX = 160f;
    public const float levelY = 80f;

    // Cross
    public const float homingLockRotationRate = 200f;
    public const string homingLockSound = "Homing Lock";
    public const string homingWarningSound = "Homing UI Warning";
    public const string dangerWarningSound = "Danger Warning";
    public const float orbitorDist = 21f;
    public const float orbitorSize = 6f;

    public const float listDelay = 0.125f;

    public const float loadingDelay = 0.25f;

    public static Vector2 GetScaledPosition(Vector2 offset)
    {
        // Each ratio is 1 plus the screen's aspect minus the reference aspect in that direction.
        // Example, with FDiv giving the plain quotient, at 1920x1080: xRatio is about 1 + 1.778 -
        // 1.333 = 1.444 and yRatio is 1 + 0.5625 - 0.75 = 0.8125, so (100, 100) becomes about
        // (144, 81). At 800x600, both ratios are 1.
        float xRatio = 1f + MathHelper.FDiv(Screen.width, Screen.height) - uiSize.x / uiSize.y;
        float yRatio = 1f + MathHelper.FDiv(Screen.height, Screen.width) - uiSize.y / uiSize.x;

        return Vector2.Scale(offset, new Vector2(xRatio, yRatio));
    }
}
