/*
 * Stores integer game settings in PlayerPrefs, keyed by each enum name, and pushes each setting to
 * the engine or audio mixer when it changes. On Start it caches the key strings, writes defaults
 * for missing keys, lowers stored values that are above their maximum, and then applies every
 * setting. All reads and writes go through cachedKeys, so GetSetting, SetSetting and
 * IncrementSetting must not be called before Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSettings : Singleton<GameSettings> 
{
	public enum Types
	{
		PhysicsQuality,
		LightingQuality,
		MasterVolume,
		ControlStyle,
		MusicVolume,
		GameVolume,
		InputPreset,
		CameraAdjust,
		FramerateLimit,
		VSync,
		AOQuality,
		AAQuality
	}

	[SerializeField]
	private UnityEngine.Audio.AudioMixer masterMixer;

	/// <summary>
	/// The enum name for each setting, used as its PlayerPrefs key; filled in Start.
	/// </summary>
	private Dictionary<Types, string> cachedKeys = new Dictionary<Types, string>();

	private Dictionary<Types, int> defaultValues = new Dictionary<Types, int>()
	{
		{ Types.PhysicsQuality, 1 },
		{ Types.LightingQuality, 1 },
		{ Types.MasterVolume, 100 },
		{ Types.GameVolume, 100 },
		{ Types.MusicVolume, 100 },
		{ Types.ControlStyle, 0 },
		{ Types.InputPreset, 0 },
		{ Types.CameraAdjust, 100 },
		{ Types.FramerateLimit, 0 },
		{ Types.VSync, 0 },
		{ Types.AOQuality, 1 },
		{ Types.AAQuality, 1 },
	};

	/// <summary>
	/// The upper bound for each setting; IncrementSetting wraps past it to 0, and InitSettings
	/// lowers stored values to it.
	/// </summary>
	private Dictionary<Types, int> maxValues = new Dictionary<Types, int>()
	{
		{ Types.PhysicsQuality, 1 },
		{ Types.LightingQuality, 1 },
		{ Types.MasterVolume, 100 },
		{ Types.GameVolume, 100 },
		{ Types.MusicVolume, 100 },
		{ Types.ControlStyle, 1 },
		{ Types.InputPreset, 1 },
		{ Types.CameraAdjust, 100 },
		{ Types.FramerateLimit, 5 },
		{ Types.VSync, 1 },
		{ Types.AOQuality, 3 },
		{ Types.AAQuality, 2 },
	};
	
	/// <summary>
	/// Indexed by the FramerateLimit setting, so its six entries match that setting's maximum of 5;
	/// -1 leaves the platform's default rate.
	/// </summary>
	public static readonly List<int> framerateLimits = new List<int>() { -1, 30, 45, 60, 90, 120 };

	private void Start()
	{
		var keys = System.Enum.GetValues(typeof(Types));

		foreach (Types type in keys)
		{
			cachedKeys[type] = type.ToString();
		}
		
		InitSettings();

		foreach (Types type in keys)
		{
			ApplySetting(type);
		}
	}

	private void InitSettings()
	{
		var keys = System.Enum.GetValues(typeof(Types));

		foreach (Types type in keys)
		{
			if (!PlayerPrefs.HasKey(cachedKeys[type]))
			{
				SetSetting(type, defaultValues[type]);
			}
			else
			{
				//Make sure for any of the settings, if the max values have changed to be lower we prevent it
				var value = GetSetting(type);
				// Only the upper bound is enforced; a stored value below zero is kept.
				SetSetting(type, Mathf.Min(value, maxValues[type]));
			}
		}
	}

	public int GetSetting(Types type)
	{
		// PlayerPrefs.GetInt returns 0 for a key that is not yet stored.
		return PlayerPrefs.GetInt(cachedKeys[type]);
	}

	public void SetSetting(Types type, int value)
	{
		PlayerPrefs.SetInt(cachedKeys[type], value);
		ApplySetting(type);
	}

	public int IncrementSetting(Types type)
	{
		var curValue = PlayerPrefs.GetInt(cachedKeys[type]);
		// Example: a FramerateLimit of 5 becomes 6, exceeds its maximum of 5 and wraps to 0.
		curValue++;
		if (curValue > maxValues[type])
		{
			curValue = 0;
		}
		PlayerPrefs.SetInt(cachedKeys[type], curValue);
		ApplySetting(type);
		return curValue;
	}

	private void ApplySetting(Types type)
	{
		// PhysicsQuality, LightingQuality, ControlStyle and CameraAdjust have no case here, so
		// changing them only updates the stored value.
		switch (type)
		{
			case Types.MasterVolume:
			{
				ApplyMasterVolume();
				break; 
			}
			case Types.GameVolume:
			{
				ApplyGameVolume();
				break;
			}
			case Types.MusicVolume:
			{
				ApplyMusicVolume();
				break;
			}
			case Types.InputPreset:
			{
				// The stored integer is cast straight to InputTypes, and only the first player is
				// changed.
				GameManager.Instance.Players[0].inputType = (InputTypes)GetSetting(Types.InputPreset);
				break;
			}
			case Types.FramerateLimit:
			{
				ApplyFramerateLimit();
				break;
			}
			case Types.VSync:
			{
				ApplyVSync();
				break;
			}
			case Types.AOQuality:
			{
				ApplyAOQuality();
				break;
			}
			case Types.AAQuality:
			{
				ApplyAAQuality();
				break;
			}
		}
	}

	private void ApplyMasterVolume()
	{
		var sliderVal = GetSetting(Types.MasterVolume) / 100f;
		// 2s - s² eases the slider value, so 0.5 becomes 0.75; that value and the bounds 0, 1, -80
		// and 0 go to MathHelper.Compress, and the result is set on the mixer's masterVolume
		// parameter.
		var val = MathHelper.Compress((2 * sliderVal) - (sliderVal * sliderVal), 0, 1, -80, 0);
		masterMixer.SetFloat("masterVolume", val);
	}

	private void ApplyGameVolume()
	{
		var sliderVal = GetSetting(Types.GameVolume) / 100f;
		// The game slider drives five mixer parameters with the same curve, differing only in the
		// last bound passed: -5.6 for gameplay, -4 for environment, and 0 for UI, effects and
		// weapons.
		var val = MathHelper.Compress((2 * sliderVal) - (sliderVal * sliderVal), 0, 1, -80, -5.6f);
		masterMixer.SetFloat("gameplayVolume", val);
		
		//Set any of the other incremental volumes
		val = MathHelper.Compress((2 * sliderVal) - (sliderVal * sliderVal), 0, 1, -80, 0);
		masterMixer.SetFloat("uiVolume", val);
		
		val = MathHelper.Compress((2 * sliderVal) - (sliderVal * sliderVal), 0, 1, -80, -4);
		masterMixer.SetFloat("environmentVolume", val);
		
		val = MathHelper.Compress((2 * sliderVal) - (sliderVal * sliderVal), 0, 1, -80, 0);
		masterMixer.SetFloat("fxVolume", val);
		
		val = MathHelper.Compress((2 * sliderVal) - (sliderVal * sliderVal), 0, 1, -80, 0);
		masterMixer.SetFloat("weaponsVolume", val);
	}

	private void ApplyMusicVolume()
	{
		var sliderVal = GetSetting(Types.MusicVolume) / 100f;
		// Music uses the same curve, with a last bound of -9.
		var val = MathHelper.Compress((2 * sliderVal) - (sliderVal * sliderVal), 0, 1, -80, -9);
		masterMixer.SetFloat("musicVolume", val);
	}

	private void ApplyVSync()
	{
		var val = GetSetting(Types.VSync);
		// The setting goes straight to vSyncCount, so 0 turns vertical sync off and 1 syncs to
		// every refresh.
		QualitySettings.vSyncCount = val;
	}

	private void ApplyFramerateLimit()
	{
		var lim = GetSetting(Types.FramerateLimit);
		// Example: a setting of 3 selects framerateLimits[3], which is 60 frames per second.
		Application.targetFrameRate = framerateLimits[lim];
	}
	
	private void ApplyAOQuality()
	{
		var ao = GetSetting(Types.AOQuality);
		var cam = Camera.main;
		var effect = cam.GetComponent<AmplifyOcclusionEffect>();
		// A value of 0 disables occlusion; 1 to 3 choose low, medium and high sample counts.
		effect.enabled = ao > 0;
		switch(ao)
		{
			case 1:
			{
				effect.SampleCount = AmplifyOcclusionBase.SampleCountLevel.Low;
				break;
			}
			case 2:
			{
				effect.SampleCount = AmplifyOcclusionBase.SampleCountLevel.Medium;
				break;
			}
			case 3:
			{
				effect.SampleCount = AmplifyOcclusionBase.SampleCountLevel.High;
				break;
			}
		}
		
	}
	
	private void ApplyAAQuality()
	{
		var aa = GetSetting(Types.AAQuality);
		var cam = Camera.main;
		var effect = cam.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>();
		// A value of 0 disables anti-aliasing; 1 and 2 choose the FXAA performance and quality
		// presets, and higher values choose SMAA presets.
		effect.enabled = aa > 0;
		
		UnityStandardAssets.CinematicEffects.FXAA fxAA = null;
		UnityStandardAssets.CinematicEffects.SMAA sMAA = null;
		switch(aa)
		{
			case 1:
			{
				// The method is set before effect.current is read, so the cast expects current to
				// be the instance for the new method.
				effect.method = (int)UnityStandardAssets.CinematicEffects.AntiAliasing.Method.Fxaa;
				fxAA = effect.current as UnityStandardAssets.CinematicEffects.FXAA;
				fxAA.preset = UnityStandardAssets.CinematicEffects.FXAA.Preset.performancePreset;
				break;
			}
			case 2:
			{
				effect.method = (int)UnityStandardAssets.CinematicEffects.AntiAliasing.Method.Fxaa;
				fxAA = effect.current as UnityStandardAssets.CinematicEffects.FXAA;
				fxAA.preset = UnityStandardAssets.CinematicEffects.FXAA.Preset.qualityPreset;
				break;
			}
			case 3:
			{
				effect.method = (int)UnityStandardAssets.CinematicEffects.AntiAliasing.Method.Smaa;
				sMAA = effect.current as UnityStandardAssets.CinematicEffects.SMAA;
				sMAA.settings.quality = UnityStandardAssets.CinematicEffects.SMAA.QualityPreset.Low;
				break;
			}
			case 4:
			{
				effect.method = (int)UnityStandardAssets.CinematicEffects.AntiAliasing.Method.Smaa;
				sMAA = effect.current as UnityStandardAssets.CinematicEffects.SMAA;
				sMAA.settings.quality = UnityStandardAssets.CinematicEffects.SMAA.QualityPreset.Medium;
				break;
			}
			case 5:
			{
				effect.method = (int)UnityStandardAssets.CinematicEffects.AntiAliasing.Method.Smaa;
				sMAA = effect.current as UnityStandardAssets.CinematicEffects.SMAA;
				sMAA.settings.quality = UnityStandardAssets.CinematicEffects.SMAA.QualityPreset.High;
				break;
			}
		}
	}

	/// <summary>
	/// Reapplies the anti-aliasing and occlusion settings to the current main camera through the
	/// singleton instance.
	/// </summary>
	public static void ApplyQualitySetting()
	{
		var setting = QualitySettings.GetQualityLevel();
		var cam = Camera.main;

		Singleton<GameSettings>.Instance.ApplyAAQuality();
		Singleton<GameSettings>.Instance.ApplyAOQuality();
	}
}
