// Stand-in for LlockhamIndustries.Decals: a projection renderer that keeps its properties and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace LlockhamIndustries.Decals
{
	public enum MaskMethod { DrawOnEverythingExcept, OnlyDrawOn }

	// A decal's look (material asset); nothing of it is read.
	public class Projection : ScriptableObject { }

	public class ProjectionRenderer : MonoBehaviour
	{
		public bool MaskLayer1;
		public MaskMethod MaskMethod;
		public readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
		public readonly Dictionary<int, float> floats = new Dictionary<int, float>();

		public void SetColor(int index, Color color) => colors[index] = color;
		public void SetFloat(int index, float value) => floats[index] = value;
		public void UpdateProperties() { }

		public void ResetProperties(bool updateImmediately)
		{
			colors.Clear();
			floats.Clear();
		}
	}
}
