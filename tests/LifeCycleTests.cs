using UnityEngine;
using Xunit;

public class LifeCycleTests : GameTest
{
	[Fact]
	public void A_game_component_starts_then_scrolls_its_texture_each_frame()
	{
		var go = new GameObject("Belt");
		var renderer = go.AddComponent<MeshRenderer>();
		var material = new Material(Shader.Find("Standard"));
		renderer.materials = new[] { material };
		go.AddComponent<ScrollingTexture>();

		Host.Run(1f);
		Assert.Equal(1f, material.GetTextureOffset(Shader.PropertyToID("_MainTex")).x, 3);

		// Hidden, the offset is not written, and it moves on again once shown.
		renderer.enabled = false;
		Host.Run(0.5f);
		Assert.Equal(1f, material.GetTextureOffset(Shader.PropertyToID("_MainTex")).x, 3);
		renderer.enabled = true;
		Host.Frame();
		Assert.True(material.GetTextureOffset(Shader.PropertyToID("_MainTex")).x > 1.5f);
	}
}
