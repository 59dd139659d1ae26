using UnityEngine;

/// <summary>
/// Scrolls a material's texture offset each frame; the detail map moves at a quarter of that speed.
/// </summary>
public class ScrollingTexture : MonoBehaviour
{
	public string				textureName = "_MainTex";					// Name of texture reference property
	
	public Vector2				uvAnimationRate = new Vector2(1.0f, 0.0f);	// UV color animation speed

	public int					materialIndex;

	Vector2						uvOffset = Vector2.zero;					// UV color offset
	MeshRenderer				renderer;									// MeshRenderer Component
	Material					material;									// Material Reference

	void Start()
	{
		renderer = GetComponent<MeshRenderer>();
		// .materials makes per-renderer copies, so other users of the material don't scroll.
		material = renderer.materials[ materialIndex ];
	}

	void LateUpdate()
	{
		// The offset keeps growing while hidden, so the scroll continues where it would have been
		// when shown again.
		uvOffset += (uvAnimationRate * Time.deltaTime);

		if ( renderer.enabled )
		{
			material.SetTextureOffset( textureName, uvOffset );

			material.SetTextureOffset("_DetailAlbedoMap", uvOffset / 4);
		}
	}
}
