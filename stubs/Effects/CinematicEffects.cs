// Stand-in for UnityStandardAssets.CinematicEffects: lens and anti-aliasing effects that keep their settings.
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects
{
	public class LensAberrations : MonoBehaviour
	{
		public class Distortion { public float centerX, centerY; }
		public class Vignette { public bool enabled; public Color color; public float desaturate; }
		public class ChromaticAberration { public Color color; }

		public Distortion distortion = new Distortion();
		public Vignette vignette = new Vignette();
		public ChromaticAberration chromaticAberration = new ChromaticAberration();
	}

	public class FXAA
	{
		public class Preset
		{
			/// <summary>
			/// Both presets are empty here and differ only by reference, while the real FXAA
			/// presets carry differing settings.
			/// </summary>
			public static readonly Preset performancePreset = new Preset(), qualityPreset = new Preset();
		}

		public Preset preset = Preset.qualityPreset;
	}

	public class SMAA
	{
		public enum QualityPreset { Low, Medium, High }
		public class Settings { public QualityPreset quality = QualityPreset.High; }

		public Settings settings = new Settings();
	}

	// method picks which of the two methods is current.
	public class AntiAliasing : MonoBehaviour
	{
		public enum Method { Smaa, Fxaa }

		public int method;
		readonly SMAA smaa = new SMAA();
		readonly FXAA fxaa = new FXAA();

		public object current => method == (int)Method.Fxaa ? (object)fxaa : smaa;
	}
}
