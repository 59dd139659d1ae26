/*
 * Named layer indices and the bit masks built from them. Each single mask sets bit n for layer n,
 * and each combined mask ORs several of those bits together.
 */
using UnityEngine;

public class LayerHelper
{
    public const int level = 8;
    public const int ship = 9;
    public const int pickupTrigger = 10;
    public const int danger = 11;
    public const int debris = 12;
    public const int pickup = 13;
    public const int floor = 14;
    public const int backdrop = 15;
    public const int dynamicLevel = 16;
    public const int map = 17;
    public const int gamePlane = 18;
    public const int node = 19;
    public const int room = 20;
    public const int portal = 21;
    public const int projectile = 23;
    public const int camera = 24;
    public const int shipTrigger = 25;
    public const int fire = 26;
    public const int fx = 27;
    public const int interactable = 28;
    public const int viewer = 29;
    public const int visibilityBlocker = 30;
    public const int ui = 5;
    public const int movementBlocker = 31;

    /// <summary>
    /// Example: ship is 9, so shipMask is 1 &lt;&lt; 9 = 512.
    /// </summary>
    public const int shipMask = 1 << ship;
    public const int pickupMask = 1 << pickup;
    /// <summary>
    /// Level, ship and projectile give 256 | 512 | 8388608 = 8389376.
    /// </summary>
    public const int hittableMask = (1 << level) | (1 << ship) | (1 << projectile);
    public const int hittableNoProjectilesMask = (1 << level) | (1 << ship);
    public const int damageBlockMask = (1 << level) | (1 << dynamicLevel);
    public const int visibilityMask = (1 << level) | (1 << dynamicLevel) | (1 << visibilityBlocker);
    public const int levelMask = 1 << level;
    public const int gamePlaneMask = 1 << gamePlane;
    public const int nodeMask = 1 << node;
    /// <summary>
    /// Shift binds tighter than |, so this equals the parenthesized form used elsewhere, with bits
    /// 8, 19, 30 and 31.
    /// </summary>
    public const int nodeRayMask = 1 << level | 1 << node | 1 << visibilityBlocker | 1 << movementBlocker;
    public const int roomMask = 1 << room;
    public const int projectileMask = 1 << projectile;
    public const int cameraMask = 1 << camera;
    public const int viewerMask = 1 << viewer;
    /// <summary>
    /// aiMovementMask and movementMask hold the same bits, 8 and 31. Layer 31 is the int sign bit,
    /// so masks that contain movementBlocker are negative as int values while the bit pattern stays
    /// the same.
    /// </summary>
    public const int aiMovementMask = (1 << level) | (1 << movementBlocker);
    public const int movementMask = (1 << level) | (1 << movementBlocker);
    public const int floorMask = 1 << floor;
    public const int backdropMask = 1 << backdrop;
    public const int dynamicLevelMask = 1 << dynamicLevel;
    public const int dangerMask = 1 << danger;
    public const int debrisMask = 1 << debris;
    public const int portalMask = 1 << portal;
    public const int interactableMask = 1 << interactable;

}
