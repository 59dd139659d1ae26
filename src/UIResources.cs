/*
 * A central lookup for shared UI assets: fonts, colors, sprites, materials, an audio clip, a mesh
 * viewer, a slider and a Rewired ControlMapper, all assigned in the Inspector on one singleton
 * instance. Every static property dereferences Instance, so these can only be read once Instance
 * returns a valid object. Each getter returns whatever was assigned, which is null if a slot was
 * left empty. GetTechSymbol maps a TechTypes value to its symbol sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired.UI.ControlMapper;

public class UIResources : Singleton<UIResources>
{
    /// <summary>
    /// These fonts are returned by FontLabel, FontTitle and FontText.
    /// </summary>
    [SerializeField] private TMP_FontAsset fontLabel;
    [SerializeField] private TMP_FontAsset fontTitle;
    [SerializeField] private TMP_FontAsset fontText;
    /// <summary>
    /// These colors are stored as SColor and returned as they are by MenuBackground and Text.
    /// </summary>
    [SerializeField] private SColor menuBackground;
    [SerializeField] private SColor text;
    /// <summary>
    /// These button sprite variants are returned by Button, ButtonFilled and ButtonFaded.
    /// </summary>
    [SerializeField] private Sprite button;
    [SerializeField] private Sprite buttonFilled;
    [SerializeField] private Sprite buttonFaded;
    [SerializeField] private Sprite bar;
    /// <summary>
    /// These materials are returned by Scanlines, Shiftlines and GlowMaterial.
    /// </summary>
    [SerializeField] private Material scanlines;
    [SerializeField] private Material shiftlines;
    [SerializeField] private Material glowMaterial;
    [SerializeField] private AudioClip menuAmbience;
    [SerializeField] private MeshViewer meshViewer;
    /// <summary>
    /// Each sprite from here to orbitor is returned unchanged by the static property of the same
    /// name in PascalCase, for example homingLock through HomingLock.
    /// </summary>
    [SerializeField] private Sprite glow;
    [SerializeField] private Sprite container;
    [SerializeField] private Sprite progressBar;
    [SerializeField] private Sprite crosshair;
    [SerializeField] private Sprite homingLock;
    [SerializeField] private Sprite homingAlert;
    [SerializeField] private Sprite dangerAlert;
    [SerializeField] private Sprite differenceSymbol;
    [SerializeField] private Sprite equalSymbol;
    [SerializeField] private Sprite enemySymbol;
    [SerializeField] private Sprite treasureSymbol;
    [SerializeField] private Sprite currencySymbol;
    [SerializeField] private Sprite glowBox;
    [SerializeField] private Sprite circle;
    [SerializeField] private Sprite orbitor;
    /// <summary>
    /// These component references are returned by the Slider and ControlMapper properties.
    /// </summary>
    [SerializeField] private Slider slider;
    [SerializeField] private ControlMapper controlMapper;
    /// <summary>
    /// The sprites from exoticSymbol to biotechSymbol have no property of their own; GetTechSymbol
    /// returns them by TechTypes value.
    /// </summary>
    [SerializeField] private Sprite exoticSymbol;
    [SerializeField] private Sprite energySymbol;
    [SerializeField] private Sprite kineticSymbol;
    [SerializeField] private Sprite munitionSymbol;
    [SerializeField] private Sprite explosiveSymbol;
    [SerializeField] private Sprite antimatterSymbol;
    [SerializeField] private Sprite biotechSymbol;
    [SerializeField] private Sprite shieldSymbol;

    /// <summary>
    /// Properties are static, so callers write UIResources.FontLabel instead of fetching the
    /// instance themselves.
    /// </summary>
    public static TMP_FontAsset FontLabel
    {
        get
        {
            // Reads the instance field on every access rather than caching it, so the result
            // reflects the current assignment.
            return Instance.fontLabel;
        }
    }

    public static TMP_FontAsset FontTitle
    {
        get
        {
            return Instance.fontTitle;
        }
    }

    public static TMP_FontAsset FontText
    {
        get
        {
            return Instance.fontText;
        }
    }

    public static SColor MenuBackground
    {
        get
        {
            return Instance.menuBackground;
        }
    }

    public static SColor Text
    {
        get
        {
            return Instance.text;
        }
    }

    public static Sprite Button
    {
        get
        {
            return Instance.button;
        }
    }

    public static Sprite ButtonFilled
    {
        get
        {
            return Instance.buttonFilled;
        }
    }

    public static Sprite ButtonFaded
    {
        get
        {
            return Instance.buttonFaded;
        }
    }

    public static Sprite Bar
    {
        get
        {
            return Instance.bar;
        }
    }

    public static Material Scanlines
    {
        get
        {
            return Instance.scanlines;
        }
    }

    public static Material Shiftlines
    {
        get
        {
            return Instance.shiftlines;
        }
    }

    public static Material GlowMaterial
    {
        get
        {
            return Instance.glowMaterial;
        }
    }

    public static AudioClip MenuAmbience
    {
        get
        {
            return Instance.menuAmbience;
        }
    }

    public static MeshViewer MeshViewer
    {
        get
        {
            return Instance.meshViewer;
        }
    }

    public static Sprite Glow
    {
        get
        {
            return Instance.glow;
        }
    }

    public static Sprite Container
    {
        get
        {
            return Instance.container;
        }
    }

    public static Sprite ProgressBar
    {
        get
        {
            return Instance.progressBar;
        }
    }

    public static Sprite Crosshair
    {
        get
        {
            return Instance.crosshair;
        }
    }

    public static Sprite HomingLock
    {
        get
        {
            return Instance.homingLock;
        }
    }

    public static Sprite HomingAlert
    {
        get
        {
            return Instance.homingAlert;
        }
    }

    public static Sprite DangerAlert
    {
        get
        {
            return Instance.dangerAlert;
        }
    }

    public static Sprite DifferenceSymbol
    {
        get
        {
            return Instance.differenceSymbol;
        }
    }

    public static Sprite EqualSymbol
    {
        get
        {
            return Instance.equalSymbol;
        }
    }

    public static Sprite EnemySymbol
    {
        get
        {
            return Instance.enemySymbol;
        }
    }

    public static Sprite TreasureSymbol
    {
        get
        {
            return Instance.treasureSymbol;
        }
    }

    public static Sprite CurrencySymbol
    {
        get
        {
            return Instance.currencySymbol;
        }
    }

    public static Sprite GlowBox
    {
        get
        {
            return Instance.glowBox;
        }
    }

    public static Sprite Circle
    {
        get
        {
            return Instance.circle;
        }
    }

    public static Sprite Orbitor
    {
        get
        {
            return Instance.orbitor;
        }
    }

    public static Slider Slider
    {
        get
        {
            return Instance.slider;
        }
    }

    public static ControlMapper ControlMapper
    {
        get
        {
            return Instance.controlMapper;
        }
    }

    /// <summary>
    /// Energy, Kinetic, Exotic, Munition, Explosive, Antimatter and Biotech each map to their own
    /// sprite. A value that matches none of these seven cases, such as an undefined or combined
    /// one, returns null.
    /// </summary>
    public static Sprite GetTechSymbol(TechTypes techTypes)
    {
        switch (techTypes)
        {
            case TechTypes.Energy:
                return Instance.energySymbol;
            case TechTypes.Kinetic:
                return Instance.kineticSymbol;
            case TechTypes.Exotic:
                return Instance.exoticSymbol;
            case TechTypes.Munition:
                return Instance.munitionSymbol;
            case TechTypes.Explosive:
                return Instance.explosiveSymbol;
            case TechTypes.Antimatter:
                return Instance.antimatterSymbol;
            case TechTypes.Biotech:
                return Instance.biotechSymbol;
        }

        return null;
    }
}
