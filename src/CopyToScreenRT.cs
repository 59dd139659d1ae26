/*
 * Under deferred lighting, records the render target that was active before rendering. It copies
 * the finished image there when formats match, and always passes the image on to dest.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CopyToScreenRT : MonoBehaviour {
     
	private Camera camera;
	private RenderTexture activeRT;
	
	void Start () {
		camera = GetComponent<Camera>();
	}
	
	void OnPreRender () {
		if(camera.actualRenderingPath == RenderingPath.DeferredLighting){
			activeRT = RenderTexture.active;
		}
		else{
			activeRT = null;
		}
	}
	
	void OnRenderImage (RenderTexture src, RenderTexture dest) {
		if(camera.actualRenderingPath == RenderingPath.DeferredLighting && activeRT){
			if(src.format == activeRT.format){
				Graphics.Blit(src, activeRT);
			}
			else{
				Debug.LogWarning("Cant resolve texture, because of different formats!");
			}
		}
		Graphics.Blit(src, dest);
	}
}
