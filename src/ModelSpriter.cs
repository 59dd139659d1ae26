/*
 * Renders a ship, weapon or pickup model into a sprite through a one-off offscreen camera. Render
 * sets up the camera, isolates the lighting and binds a temporary render texture. RenderPreview
 * spawns the model far below the scene, frames it, renders it and reads back the pixels. Render
 * then wraps those pixels in a sprite and restores the screen resolution, scene lights and ambient
 * intensity it changed. The public methods are thin entry points that only fix the kind of data
 * passed in.
 */
using System;
using UnityEngine;

public class ModelSpriter {

	private static readonly Vector3 renderPos = Vector3.down * 1000.0f;

	public static Sprite RenderPickup (PickupData pickupData) {
		return Render (pickupData);
	}

	public static Sprite RenderWeapon (WeaponData weaponData) {
		return Render (weaponData);
	}

	public static Sprite RenderShip (ShipData shipData, ShipColors colors) {
		return Render (shipData, colors);
	}

    private static Sprite Render (UnityEngine.Object meshData, ShipColors colors = null) {
		int prevWidth = Screen.width;
        int prevHeight = Screen.height;
        bool prevFullscreen = Screen.fullScreen;
        // The resolution is switched to the preview size for the duration of the render and
        // restored before returning.
        Screen.SetResolution(UIData.previewRenderSize, UIData.previewRenderSize, true);

        GameObject obj = new GameObject("Preview Camera");
        Camera c = obj.AddComponent<Camera>();
        // The camera is disabled so it only draws on the explicit Render call in RenderPreview.
        c.enabled = false;
        c.orthographic = true;
        c.orthographicSize = 1;
        c.renderingPath = RenderingPath.Forward;
        c.depthTextureMode = DepthTextureMode.Depth;
        c.depth = 1000;
        c.allowHDR = true;
        c.allowMSAA = false;
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = new Color(0, 0, 0, 0);
        c.farClipPlane = 100;
        c.orthographicSize = 1.5f;

        // Every scene light is turned off and ambient light is zeroed, so only the camera's own
        // directional light shades the model. The previous enabled states are recorded so they can
        // be restored afterwards.
        Light[] lights = GameObject.FindObjectsOfType<Light>();
        bool[] lightsEnabled = new bool[lights.Length];
        for (int i = 0; i < lights.Length; i++) {
            lightsEnabled[i] = lights[i].enabled;
            lights[i].enabled = false;
        }

        var ambientIntensity = RenderSettings.ambientIntensity;
        RenderSettings.ambientIntensity = 0;

        Light l = obj.gameObject.AddComponent<Light>();
        l.type = LightType.Directional;
        l.color = Color.white;
        l.shadows = LightShadows.Hard;
        l.intensity = 1;

		RenderTexture rt = RenderTexture.GetTemporary (UIData.previewRenderSize, UIData.previewRenderSize, 24);
        // Making the texture active is what lets ReadPixels in RenderPreview read from it.
        RenderTexture.active = rt;
        c.targetTexture = rt;

		Texture2D tex = RenderPreview (c, meshData, colors);

		Sprite sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f));

        Screen.SetResolution(prevWidth, prevHeight, prevFullscreen);

        c.targetTexture = null;
        RenderTexture.active = null;
        rt.Release();
        for (int i = 0; i < lights.Length; i++) {
            lights[i].enabled = lightsEnabled[i];
        }
        RenderSettings.ambientIntensity = ambientIntensity;

        GameObject.Destroy(obj);
        return sprite;
	}

	private static Texture2D RenderPreview (Camera c, object meshData, ShipColors colors) {
		// The bounds start as a zero-size box at renderPos, so that point always lies inside the
		// framed area.
		Bounds b = new Bounds (renderPos, Vector3.zero);
		Ship ship = null;
		Barrel barrel = null;
		Model model = null;
        Transform t = null;
        // meshData is expected to be one of these three types; t is only assigned inside these
        // branches.
        if (meshData is ShipData) {
			ship = Ship.Create (meshData as ShipData, renderPos, Quaternion.identity, Composer.EnemyTeam, colors, null, ShipClasses.Ignore);
            ship.ViewerMode = true;
			MeshRenderer[] renderers = ship.GetComponentsInChildren<MeshRenderer> ();
            foreach(var r in renderers) {
                b.Encapsulate(r.bounds);
            }
            
            t = ship.transform;
        } else if (meshData is WeaponData) {
			barrel = Barrel.CreateDummy (renderPos, Quaternion.identity, null, meshData as WeaponData);
			MeshRenderer[] renderers = barrel.GetComponentsInChildren<MeshRenderer> (true);
            foreach(var r in renderers) {
                var bounds = r.bounds;
                // For weapons, inactive children are included too, so renderers with zero-size
                // bounds are skipped rather than pulling the box toward their positions.
                if (bounds.extents != Vector3.zero) {
                    b.Encapsulate(r.bounds);
                }
            }
            t = barrel.transform;
        } else if (meshData is PickupData) {
			PickupData pd = meshData as PickupData;
			model = Model.Create (pd.model, renderPos, Quaternion.identity, null, 0);
			MeshRenderer[] renderers = model.GetComponentsInChildren<MeshRenderer> ();
            foreach(var r in renderers) {
                b.Encapsulate(r.bounds);
            }
            t = model.transform;
        }

        if (ship) {
            c.transform.rotation = Quaternion.Euler(45, 135, 0);
        } else if (barrel) {
            c.transform.rotation = Quaternion.Euler(0, 90, 0);
            t.rotation = Quaternion.identity;
        } else {
            c.transform.rotation = Quaternion.Euler(0, 180, 0);
            t.rotation = Quaternion.identity;
        }
        // Each dot product measures how far a local axis lies along the view direction. One minus
        // it keeps the axes that lie across the view.
        float xDot = Mathf.Abs(Vector3.Dot(t.right, c.transform.forward));
        float yDot = Mathf.Abs(Vector3.Dot(t.up, c.transform.forward));
        float zDot = Mathf.Abs(Vector3.Dot(t.forward, c.transform.forward));

        // Example: extents (1, 0.5, 2) with the camera looking along the model's z axis give (2,
        // 1, 0), so c_dist is about 2.24.
        Vector3 halfScale = Vector3.Scale(new Vector3(1 - xDot, 1 - yDot, 1 - zDot), b.extents * 2);
		float c_dist = halfScale.magnitude;
        // The camera backs off c_dist from the box centre and uses the same value as its
        // orthographic half-height, so the view spans twice c_dist vertically.
        c.transform.position = b.center - c.transform.forward * c_dist;

		string meshName = (meshData as ScriptableObject).name;
		DebugGizmo gizmo = DebugGizmo.Create (c.transform.position, 1, Color.red, meshName);
		gizmo.transform.rotation = c.transform.rotation;
		c.orthographicSize = c_dist;

		Texture2D tex = new Texture2D (c.targetTexture.width, c.targetTexture.height, TextureFormat.ARGB32, true);
        tex.wrapMode = TextureWrapMode.Clamp;
		c.Render ();
		// ReadPixels copies from the active render texture set in Render, and Apply then uploads
		// the result.
		tex.ReadPixels (new Rect (0, 0, c.targetTexture.width, c.targetTexture.height), 0, 0);
		tex.Apply ();
		
        // The spawned model is removed only after its pixels have been read.
        if (ship) {
            ship.Despawn ();
        } else if (barrel) {
            barrel.Despawn ();
        } else if (model) {
            model.Despawn ();
        }

		return tex;
	}
}
