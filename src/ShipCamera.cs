using UnityEngine;
using System;

public class ShipCamera : MonoBehaviour
{
    /// <summary>
    /// Only Follow moves the camera each frame; Intro is driven by the tween from SetIntro, and
    /// Transition leaves it where it was put.
    /// </summary>
    private enum Mode
	{
		Follow,
		Intro,
		Transition,
	}

	private Mode mode;

	#region Variables

	public float distance = 5;
	public float adjustStrength = 1.8f;
	private float height; //base height of camera to the ground

	public float followSpeed = 6; //speed of moving the camera behind player
	public float adjustSpeed = 2f; //change in angle based on mouse/joy movement while in Towards follow for ship direction
	
	private float afterburnerOffset;
	public Vector3 angle; //temporary variable for sake of changing angle while first testing
	public float zOffsetRatio; //offset of camera position over distance, also a good way to manipulate aspet ratio

	private Vector3 curFollowVelocity;
	private Vector3 enemyVelocity;
	private Vector3 enemyPos;
	private Vector3 adjustPos;
	private Vector3 cameraPosition;
	private Vector3 cameraOffset;

	private Quaternion cameraRotation;

	private TALSALIX.Player player;


	public const int YAngle = -45;
	private float enemySpeed = 1.2f;
	private float enemyStrength = 4.0f;

	/*------Shake variables-----*/
	[SerializeField]
	private Transform shakeRoot;
	private float shakeIntensity;
	private float shakeFastIntensity;

	private float shakeDecayRate = 0.7f;
	private float shakeFreq = 160f;
	private float shakeMaxMag = 1.5f;
	#endregion

	/// <summary>
	/// Must run before the first Follow frame, since Follow, SetIntro and the shake code all read
	/// player.
	/// </summary>
	public void Init(TALSALIX.Player player)
	{
		this.player = player;
	}

	void Awake () {
		name = "Ship Camera";
	}

	/// <summary>
	/// Runs after Update so this frame's ship position is used; while paused, both camera and shake
	/// freeze.
	/// </summary>
	void LateUpdate () {
		if(GameManager.IsPaused){
			return;
		}
		//basic framework to change state of camera i.e. towards player, or towards mouse, likely to add more states in the future
		switch (mode) {
			case Mode.Follow:
			//projects a ray from the default camera into the game scene to determine where player should be looking
				Follow();
				// Decay runs before apply so this frame's offset already uses the reduced
				// intensity.
				ShakeDecay();
				ApplyShake();
				break;
			case Mode.Intro:
				break;
			case Mode.Transition:
				break;
		}
	}

	public void SetTransition(){
		mode = Mode.Transition;
		// Parks the camera far above the level while nothing follows.
		transform.position = Vector3.up * 1000;
	}

	public void SetFollow(){
		mode = Mode.Follow;
	}

    void Follow()
    {

		// Without a ship nothing moves, because everything below dereferences player.Ship.
		if(!player.Ship){
			return;
		}

        Vector3 mousePos = Input.mousePosition;
        Ray ray = Camera.main.ScreenPointToRay(mousePos);

		Vector3 playerLook = Vector3.zero;

		if(player.Ship.gameObject.activeSelf){
			RaycastHit hit;
			playerLook = player.Ship.transform.position;
			if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerHelper.gamePlaneMask))
			{
				playerLook = hit.point;
			}

			Vector3 dir = (playerLook - player.Ship.transform.position);
			float lookStrength = dir.magnitude;
			const int minLook = 0;
			const int maxLook = 15;
			// Distance is clamped to 0..15, then scaled by the ease-out factor 2t - t²; at t = .5
			// the factor is .75, so 7.5 becomes 5.625.
			lookStrength = Mathf.Clamp(lookStrength, minLook, maxLook);
			float order = MathHelper.Normalize(lookStrength, 0, maxLook);
			lookStrength = lookStrength * (2f * order - order * order);

			if(player.Ship.IsAfterburning){
				// Afterburning moves the lead multiplier from 2 toward 2.5 at 2 per second, so it
				// takes a quarter second.
				afterburnerOffset = Mathf.MoveTowards(afterburnerOffset, .5f, Time.deltaTime * 2);
			}
			else{
				afterburnerOffset = Mathf.MoveTowards(afterburnerOffset, 0, Time.deltaTime * 2);
			}
			playerLook = player.Ship.transform.position + dir.normalized * lookStrength * (2.0f + afterburnerOffset);

		}
		else{
			// With the ship hidden there is no cursor lead, and the camera aims at the ship
			// itself.
			playerLook = player.Ship.transform.position;
		}


        //current camera rotation
        Quaternion rot = transform.rotation;

        //used for final camera rotation
        Quaternion newRot = Quaternion.LookRotation((Quaternion.Euler(angle) * Vector3.forward));

        //smooth between these two camera rotations
        float overTime = Time.fixedDeltaTime * 5f;
        // The easing step uses fixedDeltaTime, so its per-frame amount does not follow frame time.
        Quaternion rotation = Quaternion.Lerp(rot, newRot, overTime);

		
        //offset = strength to mouse positioning --> used after to add to desired final camera distance of player position.
        Vector3 offset = new Vector3(0.0f, 0.0f, -distance);
        // Keyboard lead is a fifth of the look offset from the group centre, times adjustStrength;
        // 10 units at 1.8 gives 3.6.
        Vector3 adjust = (playerLook - Composer.AveragePlayerPosition) / 5f * adjustStrength;

        float dist = Vector3.Distance(transform.position, Composer.AveragePlayerPosition);
		// Height eases toward 0 at a factor of 10 per second.
		height = Mathf.Lerp(height, 0, 10 * Time.deltaTime);
        Vector3 middlePoint = new Vector3(Composer.AveragePlayerPosition.x, height, Composer.AveragePlayerPosition.z);

        //z offset is needed so that camera isnt staring straight down, also helps to cut down emphasis with forward moving mines, etc
        middlePoint += Vector3.ProjectOnPlane((Composer.AveragePlayerPosition - transform.position).normalized * distance * zOffsetRatio, Vector3.up);

        // The camera sits distance units back along its rotated view from the middle point.
        Vector3 position = rotation * offset + middlePoint;

		// Joystick play leads along ship facing by a fixed 1.25 * adjustStrength instead of the
		// cursor offset.
		if(player.inputType == InputTypes.MouseKeyboard){
			position += adjust;
		}
		else if(player.inputType == InputTypes.Joystick){
			position += player.Ship.transform.forward * 1.25f * adjustStrength;
		}
		
        cameraRotation = rotation;

        cameraPosition = position;

		// While teleporting, infinite speed gives SmoothDamp a zero smooth time and no speed cap,
		// so the camera effectively snaps; followSpeed 6 gives about 0.17 s.
		float currentSpeed = !player.Ship.IsTeleporting ? followSpeed : float.PositiveInfinity;
		Vector3 nPos = Vector3.SmoothDamp(transform.position, cameraPosition, ref curFollowVelocity, 1.0f / currentSpeed, currentSpeed);
		transform.position = nPos;
		transform.rotation = cameraRotation;
    }

	/// <summary>
	/// Starts 100 units back along the view direction and eases out to the ship's follow spot; any
	/// running tween on this object is cancelled first, and player.Ship must exist.
	/// </summary>
	public void SetIntro(float duration){
		mode = Mode.Intro;
		Vector3 offset = Quaternion.Euler(angle) * Vector3.forward;
		this.transform.position = -offset * 100;
		LeanTween.cancel(gameObject);
		var tween = LeanTween.move(gameObject, player.Ship.transform.position - offset * distance, duration);
		tween.setEaseOutExpo();
	}
    /*---Shake implmentation---*/
    private void ApplyShake(){
		Vector3 shake = MathHelper.GetShake(shakeIntensity + shakeFastIntensity);
		// Capped at shakeMaxMag so stacked impacts never push the shake root further than 1.5.
		shakeRoot.transform.localPosition = Vector3.ClampMagnitude(shake, shakeMaxMag);
    }

    public void ReceiveScreenShake(Vector3 sourcePos, float intensity, ScreenShakeParams p){
		// Raw intensity is scaled by 0.1125, so 2000 becomes 225.
		intensity *= 225f / 2000;
		
		// Both layers get the same kick and differ only in how fast they decay.
		shakeIntensity += intensity;
		shakeFastIntensity += intensity;

		player.hud.Shake(intensity * 2);

    }

    private void ShakeDecay(){
		// The fast layer passes twice the slow layer's rate, 0.24 against 0.12.
		shakeIntensity = MathHelper.Decelerate(shakeIntensity, 120f/1000f, Time.deltaTime, 71f);
		shakeFastIntensity = MathHelper.Decelerate(shakeFastIntensity, 240f/1000f, Time.deltaTime, 71f);
    }

    /*--------*/
    
	public static float ClampAngle(float angle, float min, float max) {
		// Wraps only one turn, so the input must lie within -720..720 for the clamp to see an
		// angle in -360..360.
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawSphere(cameraPosition + adjustPos, 3);
	}

}
