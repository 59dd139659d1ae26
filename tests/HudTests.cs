using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The HUD: ShipHud and its bars as SetupPlayer creates it, the level intro, the ship stat
/// rows.
/// </summary>
public class HudTests : GameTest
{
	// Player 1 flying a ship with a pilot, the HUD made as SetupPlayer makes it.
	static Ship Hud()
	{
		Scene0.Build();
		Host.Frame();
		// Scene 1's Composer with a level under way.
		Set(Content.IdleComposer(), "level", new Level());
		var pd = Content.PilotType("Ava", Content.Gun(), Content.Gun());
		Ship ship = Content.Flying(pd);
		TALSALIX.Player player = Singleton<GameManager>.Instance.Players[0];
		player.trackerSession = Tracker.Create(ship.ID, player, null, false, false);
		player.uiRoot = new GameObject("Player 1 UI").transform;
		player.uiRoot.SetParent(player.canvas.transform, false);
		player.uiGroup = player.uiRoot.gameObject.AddComponent<CanvasGroup>();
		player.hud = ShipHud.Create(player.uiGroup.transform, player);
		return ship;
	}

	// The game's text tables and the content's own (names of ships, locations), as scene 0 holds
	// them.
	static void Strings(string pool, string lines)
	{
		var strings = (StringPool)Content.Prefab(typeof(StringPool), "StringPool");
		var tables = new List<TextAsset> { new TextAsset(lines) { name = pool } };
		foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Text"), "*.txt"))
			tables.Add(new TextAsset(System.IO.File.ReadAllText(file)) { name = System.IO.Path.GetFileNameWithoutExtension(file) });
		Set(strings, "textAssets", tables);
		strings.gameObject.SetActive(true);
	}

	static float Fill(string bar) => Get<Image>(Get<HProgressBar>(Singleton<GameManager>.Instance.Players[0].hud, bar), "bar").fillAmount;

	[Fact]
	public void The_hud_follows_the_ships_hull_and_xp()
	{
		Ship ship = Hud();
		ship.Pilot.XP += 25;
		// The HUD fades in over a second.
		Host.Run(1.2f);

		CanvasGroup group = Singleton<GameManager>.Instance.Players[0].hud.GetComponent<CanvasGroup>();
		Assert.Equal(1f, group.alpha);
		Assert.Equal(1f, Fill("hullBar"), 3);
		Assert.Equal(0.5f, Fill("xpBar"), 3);

		ship.Hull = 40;
		Host.Frame();
		Assert.Equal(0.4f, Fill("hullBar"), 3);
		// (The ship, flying outside any room here, logs its own terrain lookups.)
		Assert.Empty(log.FindAll(l => l.Contains("ShipHud")));
	}

	// While homing missiles close in on the ship, the HUD marks each one in view (not one behind
	// the camera) and the player UI's homing warning shows its image and label; all of it hides
	// once none does.
	[Fact]
	public void Homing_warnings_show_while_missiles_home_in()
	{
		Ship ship = Hud();
		// The UI prefab's warning: an image and a label under it.
		var go = new GameObject("Homing Warning");
		go.SetActive(false);
		new GameObject("Image").AddComponent<Image>().transform.SetParent(go.transform, false);
		new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(go.transform, false);
		var warning = go.AddComponent<HomingWarning>();
		warning.startActive = true;
		warning.Init(Singleton<GameManager>.Instance.Players[0], null);
		// Two missiles in flight (held still here), one ahead of the camera and one behind it.
		var prefab = Content.Prefab(typeof(Projectile), "Missile");
		var missiles = new List<Projectile>();
		foreach (float z in new[] { 5f, -5f })
		{
			var m = PoolHelper.Get(PoolHelper.Types.Projectile).Spawn(prefab.transform, Camera.main.transform.position + Vector3.forward * z, Quaternion.identity).GetComponent<Projectile>();
			m.gameObject.SetActive(false);
			missiles.Add(m);
		}
		Host.Run(1.2f);
		Transform alerts = Singleton<GameManager>.Instance.Players[0].hud.transform.Find("Homing Alerts");
		int Marked() { int n = 0; for (int i = 0; i < alerts.childCount; i++) if (alerts.GetChild(i).gameObject.activeSelf) n++; return n; }

		foreach (Projectile m in missiles) ship.RegisterIncomingHomingProjectile(m);
		Host.Frame();
		Assert.Equal(1, Marked());
		Assert.True(warning.GetComponentInChildren<Image>().enabled);
		Assert.True(warning.GetComponentInChildren<TMPro.TextMeshProUGUI>().enabled);

		Host.Frame();
		Assert.Equal(0, Marked());
		Assert.False(warning.GetComponentInChildren<Image>().enabled);
		Assert.False(warning.GetComponentInChildren<TMPro.TextMeshProUGUI>().enabled);
	}

	// An enemy the player hits shows its name and hull over it (weapons only for bosses and
	// rivals) until the display's ten seconds run out.
	[Fact]
	public void A_hit_enemy_shows_its_name_and_hull_for_ten_seconds()
	{
		Strings("Actors", "Common ship=Sentry drone\n");
		Ship ship = Hud();
		ShipData sd = Content.Ship(ShipClasses.Common, Content.Gun());
		sd.aiData = ScriptableObject.CreateInstance<AIData>();
		foreach (var f in typeof(AIData).GetFields())
			if (f.FieldType == typeof(FloatValue)) f.SetValue(sd.aiData, Content.Value(1f));
		Ship enemy = Ship.Create(sd, new Vector3(0, 0, 10), Quaternion.identity, Composer.EnemyTeam);

		var wp = new WeaponPacket();
		wp.Update(ship.Primary.WeaponData, ship.ShipData, ship.ShipClass, new WeaponModifier(), ship.ID, 0, ship.Team, false, Color.white, 0f, false);
		enemy.ReceiveDamage(wp, new ImpactPacket(enemy.transform.position, Vector3.forward, Vector3.back, 9, enemy.transform.position, 20f));
		Host.Frame();

		ShipDisplay display = Object.FindObjectOfType<ShipDisplay>();
		Assert.NotNull(display);
		Assert.Equal("Sentry drone", Get<TMPro.TextMeshProUGUI>(display, "labelName").text);
		Assert.Equal(enemy.HullPercent, Get<Image>(display, "barHull").fillAmount, 3);
		Assert.True(enemy.HullPercent < 1);
		Assert.False(Get<TMPro.TextMeshProUGUI>(display, "labelPrimary").enabled);

		Host.Run(10.1f);
		Assert.False(display.gameObject.activeSelf);
	}

	// The player's ship warns "HULL CRITICAL" on the hit that takes its hull to a third or less,
	// once: not on the hits before or after it.
	[Fact]
	public void Hull_critical_warns_once_on_the_hit_that_crosses_a_third()
	{
		Ship ship = Hud();
		// The ship camera (the main camera) with its damage vignette.
		GameObject main = Camera.main.gameObject;
		main.AddComponent<UnityStandardAssets.CinematicEffects.LensAberrations>();
		main.AddComponent<DamageAberration>();
		ShipData enemy = Content.Ship(ShipClasses.Common, Content.Gun());
		int Warnings() => System.Array.FindAll(Object.FindObjectsOfType<TextPopup>(), p => p.gameObject.activeSelf && Get<TMPro.TextMeshProUGUI>(p, "label").text == "HULL CRITICAL").Length;

		var counts = new List<int>();
		foreach (float damage in new[] { 50f, 20f, 10f })
		{
			WeaponData gun = Content.Gun();
			gun.aiDamage = Content.Value(damage);
			var wp = new WeaponPacket();
			wp.Update(gun, enemy, ShipClasses.Common, new WeaponModifier(), -1, 0, Composer.EnemyTeam, true, Color.white, 0f, false);
			ship.ReceiveDamage(wp, new ImpactPacket(ship.transform.position, Vector3.forward, Vector3.back, 9, ship.transform.position, 20f));
			Host.Frame();
			counts.Add(Warnings());
		}
		Assert.Equal(new[] { 0, 1, 1 }, counts);
	}
}
