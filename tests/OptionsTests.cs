/*
 * Drives the options menus through typed commands on a booted scene 0 and checks each setting's
 * effect on the engine, mixer and PlayerPrefs. A click names the button's label before the click,
 * and each click steps that setting once. One test saves settings, resets the host and boots again
 * to show they persist; another seeds out-of-range values to show they are clamped and that
 * missing ones get defaults; the last cycles settings past their highest value.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class OptionsTests : MenuTest
{
	// The mixer's value as the game set it.
	static float Mixer(string name)
	{
		// Reads GameSettings' masterMixer field, then that mixer's values dictionary; a name never
		// set throws from the indexer.
		return Get<Dictionary<string, float>>(Get<UnityEngine.Audio.AudioMixer>(Singleton<GameSettings>.Instance, "masterMixer"), "values")[name];
	}

	static AmplifyOcclusionEffect Occlusion => Camera.main.GetComponent<AmplifyOcclusionEffect>();

	[Fact]
	public void Each_option_is_saved_through_GameSettings_applied_and_still_there_in_the_next_run()
	{
		Boot();

		// Framerate OFF to 30 FPS, vsync OFF to ON, FXAA LOW to HIGH, occlusion LOW to MEDIUM;
		// Screen()[^5..] holds those four buttons and Back.
		Type("click Options", "click Graphics", "click OFF", "click OFF", "click FXAA LOW", "click LOW");
		Assert.Equal(new[] { "[30 FPS]", "[ON]", "[FXAA HIGH]", "[MEDIUM]", "[Back]" }, Screen()[^5..]);
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Equal(1, QualitySettings.vSyncCount);
		Assert.Same(UnityStandardAssets.CinematicEffects.FXAA.Preset.qualityPreset,
			((UnityStandardAssets.CinematicEffects.FXAA)Camera.main.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().current).preset);
		Assert.Equal(AmplifyOcclusionBase.SampleCountLevel.Medium, Occlusion.SampleCount);

		// Each of the Audio menu's sliders (master, game, music) eases its value (2s - s^2) onto
		// its mixer range, which ends below 0 dB for game and music.
		Type("click Back", "click Audio", "slide 1 50", "slide 2 50", "slide 3 50");
		// At 50 each slider is s = 0.5, so 2s - s^2 = 0.75 of its range.
		Assert.Equal(-20f, Mixer("masterVolume"), 3);
		Assert.Equal(-24.2f, Mixer("gameplayVolume"), 3);
		Assert.Equal(-26.75f, Mixer("musicVolume"), 3);
		Assert.Equal(50, PlayerPrefs.GetInt("MusicVolume"));
		Assert.Contains("50", Screen());

		Type("click Back", "click Controls", "click Relative to camera");
		Assert.Contains("[RELATIVE TO SHIP]", Screen());
		Type("click Bindings");
		Assert.True(Object.FindObjectOfType<Rewired.UI.ControlMapper.ControlMapper>().isOpen);
		Type("click Back");
		Assert.Equal("CONTROLS", Screen()[0]);

		// The next run reads the same PlayerPrefs file.
		Host.Reset();
		PlayerPrefs.filePath = PlayerPrefs.filePath;
		// Cleared so the assert below can only pass if Boot reapplies the saved vsync.
		QualitySettings.vSyncCount = 0;
		Boot();
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Equal(1, QualitySettings.vSyncCount);
		Assert.Equal(-20f, Mixer("masterVolume"), 3);
		Type("click Options", "click Graphics");
		Assert.Equal(AmplifyOcclusionBase.SampleCountLevel.Medium, Occlusion.SampleCount);
		Assert.Equal(new[] { "[30 FPS]", "[ON]", "[FXAA HIGH]", "[MEDIUM]", "[Back]" }, Screen()[^5..]);
		Type("click Back", "click Controls");
		Assert.Contains("[RELATIVE TO SHIP]", Screen());
	}

	[Fact]
	public void Stored_values_past_their_max_are_cut_down_and_missing_ones_take_defaults()
	{
		// Framerate 9 is above its last step (5, 120 FPS), AA 5 above 2, and volume 150 above 100.
		PlayerPrefs.SetInt("FramerateLimit", 9);
		PlayerPrefs.SetInt("AAQuality", 5);
		PlayerPrefs.SetInt("MasterVolume", 150);

		Boot();

		GameSettings settings = Singleton<GameSettings>.Instance;
		Assert.Equal(5, settings.GetSetting(GameSettings.Types.FramerateLimit));
		Assert.Equal(120, Application.targetFrameRate);
		Assert.Equal(2, settings.GetSetting(GameSettings.Types.AAQuality));
		Assert.Equal(100, settings.GetSetting(GameSettings.Types.MasterVolume));
		Assert.Equal(100, settings.GetSetting(GameSettings.Types.GameVolume));
		Assert.Equal(1, settings.GetSetting(GameSettings.Types.AOQuality));
		Assert.Equal(AmplifyOcclusionBase.SampleCountLevel.Low, Occlusion.SampleCount);
		// The -1 fallback only comes back if Boot never wrote ControlStyle; 0 shows it stored the
		// default.
		Assert.Equal(0, PlayerPrefs.GetInt("ControlStyle", -1));
	}

	[Fact]
	public void Cycling_a_setting_past_its_max_wraps_to_off()
	{
		Boot();
		Type("click Options", "click Graphics");

		Type("click LOW", "click MEDIUM", "click HIGH");
		Assert.Equal("[OFF]", Screen()[^2]);
		Assert.False(Occlusion.enabled);
		Type("click OFF", "click 30 FPS", "click 45 FPS", "click 60 FPS", "click 90 FPS");
		Assert.Equal(120, Application.targetFrameRate);
		Type("click 120 FPS");
		Assert.Equal("[OFF]", Screen()[^5]);
		// OFF sets -1, which Unity treats as no frame cap.
		Assert.Equal(-1, Application.targetFrameRate);
		Type("click FXAA LOW", "click FXAA HIGH");
		Assert.Equal("[OFF]", Screen()[^3]);
		Assert.False(Camera.main.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().enabled);
	}
}
