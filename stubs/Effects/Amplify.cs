// Stand-in for the Amplify colour-grading and occlusion camera effects: settings kept, nothing drawn.
using UnityEngine;

public class AmplifyColorBase : MonoBehaviour
{
	public Texture LutTexture;
	public Texture LutBlendTexture;
}

public class AmplifyOcclusionBase : MonoBehaviour
{
	public enum SampleCountLevel { Low, Medium, High }

	public SampleCountLevel SampleCount = SampleCountLevel.Medium;
	public Color Tint = Color.black;
}

public class AmplifyOcclusionEffect : AmplifyOcclusionBase { }
