/*
 * Shader property ids looked up once by Shader.PropertyToID when the class first initialises, so
 * material calls can pass the int instead of a name string each time.
 */
using UnityEngine;

/// <summary>
/// Shader property ids used by the materials of the game.
/// </summary>
public static class ShaderHelper
{
	public static readonly int EmissionColorID = Shader.PropertyToID("_EmissionColor");
	public static readonly int TintColorID = Shader.PropertyToID("_TintColor");
	public static readonly int MainTexID = Shader.PropertyToID("_MainTex");
	public static readonly int ColorID = Shader.PropertyToID("_Color");
	/// <summary>
	/// Four team colour slots, numbered 0 to 3 in the property names, each with its own id.
	/// </summary>
	public static readonly int Team0ColorID = Shader.PropertyToID("_TeamColor0");
	public static readonly int Team1ColorID = Shader.PropertyToID("_TeamColor1");
	public static readonly int Team2ColorID = Shader.PropertyToID("_TeamColor2");
	public static readonly int Team3ColorID = Shader.PropertyToID("_TeamColor3");
	public static readonly int RimColorID = Shader.PropertyToID("_RimColor");
	public static readonly int RimWeightID = Shader.PropertyToID("_RimWeight");
	public static readonly int RimPowerID = Shader.PropertyToID("_RimPower");
}
