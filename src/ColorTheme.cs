/*
 * Holds a primary and a secondary color on an object and raises Changed whenever Set copies new
 * colors in. In Awake, any preset other than None is loaded from GlobalColours through Set, so
 * listeners added after Awake miss that first change.
 */
using UnityEngine;

public class ColorTheme : MonoBehaviour {
	public delegate void ColorThemeEvent (ColorTheme sender);

	public Color primary;
	public Color secondary;
	public Presets preset;

	public event ColorThemeEvent Changed;
	public void OnChanged () { if (Changed != null) Changed (this); }

	void Awake ()
	{
		if (preset != Presets.None) {
			Set(GlobalColours.GetPreset (preset));
		}
	}

	public void Set (ColorTheme ct)
	{
		primary = ct.primary;
		secondary = ct.secondary;
		OnChanged ();
	}

	public enum Presets
	{
		None,
		EnergyGreen,
		KineticYellow,
		MissileYellow,
		EnergyBlue,
		ExoticPink,
		Blast,
		EnemyBullet,
		EnemyHoming,
		AntimatterPurple,
		EnemyBounce,
		Friendly
	}
}
