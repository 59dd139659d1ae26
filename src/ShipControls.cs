/*
 * Turns one player's Rewired input into ship commands each frame. Init must supply the player
 * before Update runs, since every step reads it. Update moves the UI cursor even while paused,
 * then stops on pause or disabled controls, picks the input type and handles the pause button. It
 * drives the ship only when it exists, is active and is not dying: aim, movement by the chosen
 * control style, afterburn, weapons, use, jump and drone.
 */
using System.IO;
using System.Linq;
using TALSALIX;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShipControls : MonoBehaviour
{
    // Rewired action ids
    private const int ActionPrimary = 0;
    /// <summary>
    /// Each id must match the corresponding action id in the Rewired input setup.
    /// </summary>
    private const int ActionSecondary = 2;
    private const int ActionVerticalAxis = 3;
    private const int ActionHorizontalAxis = 4;
    private const int ActionRightJoyX = 5;
    private const int ActionRightJoyY = 6;
    private const int ActionJump = 7;
    private const int ActionUse = 17;
    private const int ActionPause = 18;
    private const int ActionDrone = 26;
    private const int ActionAfterburn = 29;

    /// <summary>
    /// Offset drawn in the editor as a gizmo line from this object.
    /// </summary>
    public Vector3 debugPos;

    private TALSALIX.Player player;

    private Ship Ship
    {
        get { return player.Ship; }
    }

    public void Init(TALSALIX.Player player)
    {
        this.player = player;
    }

    private void Update()
    {
        // cache the player object reference
        Rewired.Player rPlayer = ReInput.players.GetPlayer(player.id);

        // Screen pixels, converted to 0-1 viewport coordinates for the UI cursor.
        Vector3 mousePos = Input.mousePosition;

        // always update cursor position, regardless of pause state, so the menu feels responsive
        player.ui.CursorPosition = Camera.main.ScreenToViewportPoint(mousePos);

        // input handling needs to stop when paused
        if (GameManager.IsPaused)
            return;

        if (!player.ControlsActive)
            return;

        // determine input type by checking type of last interaction
        // The controller follows the type of the most recently active device. With no joystick
        // attached it always falls back to mouse and keyboard.
        Rewired.Controller lastActive = rPlayer.controllers.GetLastActiveController();
        // When the last active controller is null or of another type, inputType keeps last frame's
        // value.
        if (rPlayer.controllers.joystickCount == 0)
        {
            player.inputType = InputTypes.MouseKeyboard;
        }
        else if (lastActive != null && lastActive.type == Rewired.ControllerType.Joystick)
        {
            player.inputType = InputTypes.Joystick;
        }
        else if (lastActive != null && (lastActive.type == Rewired.ControllerType.Mouse || lastActive.type == Rewired.ControllerType.Keyboard))
        {
            player.inputType = InputTypes.MouseKeyboard;
        }

        // open the pause menu
        if (rPlayer.GetButtonDown(ActionPause))
        {
            HMenu.Create(HMenu.MenuTypes.Pause);
            // Returning here keeps the menu press from also moving or firing the ship this frame.
            return;
        }

        // Unity's bool check covers both a missing and a destroyed ship.
        if (!Ship || !Ship.gameObject.activeSelf)
            return;

        if (Ship.State == Ship.StateTypes.Dying)
            return;

        Ray ray = new Ray();
        RaycastHit mouseRay;
        float mouseRayLength = 0.0f;

        // Point player's sight based on input device
        Vector3 lookAtPos;
        if (player.inputType == InputTypes.Joystick)
        {
            lookAtPos = new Vector3(rPlayer.GetAxis(ActionRightJoyX), 0.0f, rPlayer.GetAxis(ActionRightJoyY));
            // A centred stick skips RegisterLookAt, so no look target is registered this frame.
            if (lookAtPos != Vector3.zero)
            {
                mouseRayLength = 1.0f;
                // Turns the stick 45 degrees about Y to match the angled camera: up (0,0,1)
                // becomes about (0.71,0,0.71), which is then offset from the ship.
                lookAtPos = Quaternion.Euler(0, 45, 0) * lookAtPos;
                lookAtPos = Ship.transform.position + lookAtPos;
                Ship.RegisterLookAt(lookAtPos, mouseRayLength);
            }
        }
        else if (player.inputType == InputTypes.MouseKeyboard)
        {
            mouseRayLength = 1.0f;
            ray = Camera.main.ViewportPointToRay(player.ui.CursorPosition);
            // Only the game plane layer is hit; a miss registers no look target.
            if (Physics.Raycast(ray, out mouseRay, float.PositiveInfinity, LayerHelper.gamePlaneMask))
            {
                Ship.RegisterLookAt(mouseRay.point, mouseRayLength);
            }
        }

        Vector3 movement = Vector3.zero;
        float moveSpeed = rPlayer.GetAxis(ActionVerticalAxis);
        float lateralSpeed = rPlayer.GetAxis(ActionHorizontalAxis);
        ControlStyles controlStyle = (ControlStyles)Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.ControlStyle);
        switch (controlStyle)
        {
            case ControlStyles.Absolute:
                // Absolute axes as seen in ISO camera
                movement = new Vector3(
                    lateralSpeed,
                    0,
                    moveSpeed);
                // Same 45 degree turn: right (1,0,0) becomes about (0.71,0,-0.71).
                movement = Quaternion.Euler(0, 45, 0) * movement;
                break;

            case ControlStyles.Relative:
                // Relative axes with respect to ship
                movement += Vector3.ProjectOnPlane(Ship.transform.forward, Vector3.up).normalized * moveSpeed;
                movement += Vector3.ProjectOnPlane(Ship.transform.right, Vector3.up).normalized * lateralSpeed;
                break;
        }
        
        // Clamps diagonals: both axes at 1 give a magnitude of about 1.41, capped to 1.
        float movementAmt = Mathf.Min(movement.magnitude, 1.0f);
        Ship.Move(movement, movementAmt);

        // The press frame triggers only the discrete burst; later held frames run the continuous
        // one.
        if (rPlayer.GetButtonDown(ActionAfterburn))
            Ship.AfterburnDiscrete();
        else if (rPlayer.GetButton(ActionAfterburn))
            Ship.AfterburnContinous();

        if (rPlayer.GetButton(ActionPrimary) && Ship.Primary)
        {
            // Charged weapons build charge while held; others call Fire on every held frame.
            if (Ship.Primary.WeaponData.weaponFlags.charged)
                Ship.Primary.ChargeUp();
            else
                Ship.Primary.Fire(false);

            // also fire orbitors
            Ship.FireOrbitors();
        }

        if (rPlayer.GetButton(ActionSecondary) && Ship.Secondary)
            Ship.Secondary.Fire(false);
        
        // Use and drone act once per press, while jump charges on every held frame.
        if (rPlayer.GetButtonDown(ActionUse))
        {
            Ship.UseClosestInteractable();
        }

        if (rPlayer.GetButton(ActionJump))
        {
            Ship.ChargeJump();
        }

        if (rPlayer.GetButtonDown(ActionDrone))
        {
            Ship.ActivateDrone();
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(this.transform.position, this.transform.position + debugPos);
    }
}
