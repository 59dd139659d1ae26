using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class FlightTests : GameTest, System.IDisposable
{
	readonly ITestOutputHelper output;
	public FlightTests(ITestOutputHelper output) { this.output = output; }

	// The pad is the process's own: what a test holds is let go for the next.
	public void Dispose()
	{
		foreach (string line in log) output.WriteLine(line);
		foreach (int axis in new[] { 3, 4, 5, 6 }) Pad.SetAxis(axis, 0f);
		foreach (int button in new[] { 0, 2, 7, 17, 18, 26, 29 }) Pad.SetButton(button, false);
		Pad.controllers.joystickCount = 0;
		typeof(GameManager).GetField("isPaused", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
	}

	static Rewired.Player Pad => Rewired.ReInput.players.GetPlayer(0);

	// Scene 0 booted (player 1 added), a player ship in the level with the input and the camera
	// that GameManager.SetupPlayer gives it, controls on.
	static TALSALIX.Player Fly(ShipData shipData, out Ship ship, out ShipCamera camera)
	{
		Scene0.Build();
		Host.Frame();
		Content.Assets();
		TALSALIX.Player player = GameManager.Instance.Players[0];
		ship = Ship.Create(shipData, Vector3.zero, Quaternion.identity, Composer.PlayerTeam);
		player.ShipID = ship.ID;
		var input = (ShipControls)Object.Instantiate(Content.Prefab(typeof(ShipControls), "Input"));
		input.gameObject.SetActive(true);
		input.Init(player);
		var prefab = (ShipCamera)Content.Prefab(typeof(ShipCamera), "Ship Camera");
		prefab.gameObject.tag = "MainCamera";
		prefab.gameObject.AddComponent<Camera>();
		prefab.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
		prefab.gameObject.AddComponent<BlurController>();
		camera = Object.Instantiate(prefab);
		camera.Init(player);
		camera.gameObject.SetActive(true);
		player.ControlsActive = true;
		return player;
	}

	[Fact]
	public void The_stick_flies_aims_and_fires_the_ship_and_the_camera_follows()
	{
		var player = Fly(Content.Ship(ShipClasses.Player, Content.Gun()), out Ship ship, out ShipCamera camera);
		Pad.controllers.joystickCount = 1;
		player.inputType = InputTypes.Joystick;
		Pad.SetAxis(3, 1f);
		Pad.SetAxis(5, 1f);
		Pad.SetButton(0, true);
		Host.Run(1f);

		// Up the screen is +z turned 45 degrees (the isometric camera); the right stick aims the
		// same way turned: x right.
		Vector3 up = Quaternion.Euler(0, 45, 0) * Vector3.forward;
		Vector3 right = Quaternion.Euler(0, 45, 0) * Vector3.right;
		Assert.True(ship.transform.position.magnitude > 0.5f);
		Assert.True(Vector3.Angle(ship.transform.position, up) < 5f);
		Assert.True(Vector3.Angle(ship.transform.forward, right) < 10f);
		var shots = Object.FindObjectsOfType<Projectile>().Where(p => p.gameObject.activeInHierarchy).ToList();
		Assert.InRange(shots.Count, 4, 6);
		Assert.All(shots, p => Assert.Equal(ship.Team, p.Team));

		// The camera goes along as the ship flies on.
		Vector3 shipFrom = ship.transform.position, cameraFrom = camera.transform.position;
		Host.Run(1f);
		Vector3 moved = ship.transform.position - shipFrom;
		Assert.True(Vector3.Dot(camera.transform.position - cameraFrom, moved) > moved.sqrMagnitude / 2f);
		Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
	}

	// A boost drive: a held afterburn takes half its cost (22.5) at once, then 22.5 a second while
	// the ship is pushed along its nose; it ends 0.3 s after letting go; without the matter for
	// its start it does not start.
	[Fact]
	public void A_held_boost_pushes_the_ship_on_for_its_matter_and_ends_when_let_go()
	{
		Fly(Content.Ship(ShipClasses.Player), out Ship ship, out _);
		Pad.SetButton(29, true);
		Host.Run(0.5f);
		Assert.True(ship.IsAfterburning);
		Assert.True(Vector3.Dot(ship.Velocity, ship.transform.forward) > 2f);
		Assert.InRange(ship.Matter, 100f - 11.25f - 22.5f * 0.5f, 100f - 11.25f - 22.5f * 0.5f + 5f);

		Pad.SetButton(29, false);
		Host.Run(0.5f);
		Assert.False(ship.IsAfterburning);
		Assert.True(ship.Velocity.magnitude < 0.1f);

		ship.Matter = 5f;
		Pad.SetButton(29, true);
		Host.Run(0.5f);
		Assert.False(ship.IsAfterburning);
		Assert.True(ship.Velocity.magnitude < 0.01f);
	}

	// Absolute control (the default) pushes up the screen, +z turned 45 degrees; relative control
	// pushes along the ship's nose (+z here).
	[Theory]
	[InlineData(ControlStyles.Absolute, 45f)]
	[InlineData(ControlStyles.Relative, 0f)]
	public void The_control_style_sets_which_way_the_stick_pushes(ControlStyles style, float yaw)
	{
		Fly(Content.Ship(ShipClasses.Player), out Ship ship, out _);
		Singleton<GameSettings>.Instance.SetSetting(GameSettings.Types.ControlStyle, (int)style);
		Pad.SetAxis(3, 1f);
		Host.Run(1f);
		Assert.True(Vector3.Angle(ship.transform.position, Quaternion.Euler(0, yaw, 0) * Vector3.forward) < 5f);
	}

	// A jump (at the end of a level) charges while held, in 0.8 s; letting go loses the charge.
	[Fact]
	public void Holding_jump_for_a_full_charge_jumps_and_letting_go_early_loses_the_charge()
	{
		Fly(Content.Ship(ShipClasses.Player), out Ship ship, out _);
		ship.CanJump = true;
		Pad.SetButton(7, true);
		Host.Run(0.5f);
		Assert.InRange(ship.JumpCharge, 0.55f, 0.7f);
		Pad.SetButton(7, false);
		Host.Frame();
		Assert.Equal(0f, ship.JumpCharge);
		Assert.False(ship.HasJumped);

		Pad.SetButton(7, true);
		Host.Run(0.9f);
		Assert.True(ship.HasJumped);
		Assert.False(ship.CanJump);
	}

	// Holding the trigger of a charged gun charges it (here fully in 1 s); letting go fires one
	// shot and empties the charge.
	[Fact]
	public void A_charged_gun_charges_while_held_and_fires_once_when_let_go()
	{
		var gun = Content.Gun();
		gun.weaponFlags.charged = true;
		gun.firerate = Content.Value(1f);
		Fly(Content.Ship(ShipClasses.Player, gun), out Ship ship, out _);
		Pad.SetButton(0, true);
		Host.Run(0.5f);
		Assert.InRange(ship.Primary.Charge, 0.45f, 0.55f);
		Assert.Empty(Object.FindObjectsOfType<Projectile>());
		Pad.SetButton(0, false);
		Host.Run(0.1f);
		Assert.Single(Object.FindObjectsOfType<Projectile>());
		Assert.Equal(0f, ship.Primary.Charge);
	}

	// While the game is paused the ship neither takes input nor drifts; unpaused it flies on.
	[Fact]
	public void While_the_game_is_paused_the_ship_takes_no_input_and_keeps_still()
	{
		Fly(Content.Ship(ShipClasses.Player), out Ship ship, out _);
		Pad.SetAxis(3, 1f);
		Host.Run(0.5f);
		GameManager.Instance.Pause(false);
		Host.Frame();
		Vector3 at = ship.transform.position;
		Host.Run(0.5f);
		Assert.Equal(at, ship.transform.position);

		GameManager.Instance.Pause();
		Host.Run(0.5f);
		Assert.False(GameManager.IsPaused);
		Assert.True(Vector3.Distance(at, ship.transform.position) > 0.2f);
	}
}
