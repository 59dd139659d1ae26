/*
 * Runs a turntable that shows meshes on the ship layer through its own camera, lit by two
 * spotlights, and lets player 0 spin them by dragging. Awake builds the camera, a mesh root, top
 * and bottom spots and an optional grid, all parented to this object. LoadMesh adds a normalised
 * mesh under the root, UnloadMeshes destroys the meshes and resets rotation, and FixedUpdate turns
 * the root only while a mesh is loaded. LateUpdate turns the serialized debug mesh and material
 * into a one-off load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CinematicEffects;

public class MeshViewer : MonoBehaviour
{
	[SerializeField]
	Color glowColor;

	new Camera camera;

	private Transform meshRoot;
	private bool isMeshLoaded;

	private float rotationSpeed = 2.5f;
	private float rotationDecel = 0.065f;
	/// <summary>
	/// Angular velocity in Euler degrees applied each physics step; drag input adds to it and
	/// Decelerate bleeds it off.
	/// </summary>
	private Vector3 rotationForces = new Vector3();

	private List<GameObject> meshObjs = new List<GameObject>(4);

	[SerializeField] private GameObject gridPrefab;
	private GameObject grid;

	[SerializeField] private Texture2D spotCookie;
	private Light spotTop;
	private Light spotBottom;

	[SerializeField] Mesh debugMesh;
	[SerializeField] Material debugMaterial;

	private void Awake()
	{
        #region Camera setup
		var camObj = new GameObject("Camera");
		camera = camObj.AddComponent<Camera>();
		// A depth of 10 draws after lower-depth cameras, and clearing only depth overlays the mesh
		// on the image already rendered.
		camera.depth = 10;
		camera.clearFlags = CameraClearFlags.Depth;
		// Places the camera 3 units from the root along a 45°-tilted back direction, about (0,
		// 2.12, −2.12), pitched down 45° so it faces the root.
		camera.transform.position = transform.position + Quaternion.Euler(45, 0, 0) * Vector3.back * 3;
		camera.transform.eulerAngles = new Vector3(45, 0, 0);
		camera.transform.parent = transform;
		camera.fieldOfView = 90;
		// The camera sees only the ship mask, which is why the meshes and the grid are moved onto
		// the ship layer.
		camera.cullingMask = LayerHelper.shipMask;

		// Create AA layer
		var aaLayer = camera.gameObject.AddComponent<AntiAliasing>();
		aaLayer.method = (int)AntiAliasing.Method.Fxaa;
        #endregion

		var meshRootObj = new GameObject("Mesh Root");
		meshRootObj.transform.position = transform.position;
		meshRootObj.transform.parent = transform;

		meshRoot = meshRootObj.transform;

        #region Spot topObj setup
		var topObj = new GameObject("Spot Top");
		// Both spots sit 2 units from the root and point at it, the top one white and the bottom
		// one tinted with glowColor.
		topObj.transform.position = transform.position + Vector3.up * 2;
		topObj.transform.rotation = Quaternion.LookRotation(Vector3.down);
		topObj.transform.parent = transform;
		spotTop = topObj.AddComponent<Light>();
		spotTop.color = Color.white;
		spotTop.intensity = 2;
		spotTop.type = LightType.Spot;
		spotTop.spotAngle = 60;
		spotTop.cookie = spotCookie;
		topObj.AddComponent<AlloyAreaLight>();
        #endregion

        #region Spot bottomObj setup
		var bottomObj = new GameObject("Spot Bottom");
		bottomObj.transform.position = transform.position + Vector3.down * 2;
		bottomObj.transform.rotation = Quaternion.LookRotation(Vector3.up);
		bottomObj.transform.parent = transform;
		spotBottom = bottomObj.AddComponent<Light>();
		spotBottom.color = glowColor;
		spotBottom.intensity = 1;
		spotBottom.type = LightType.Spot;
		spotBottom.spotAngle = 60;
		spotBottom.cookie = spotCookie;
		bottomObj.AddComponent<AlloyAreaLight>();
        #endregion

        #region Grid object setup
		if (gridPrefab)
		{
			// The grid is parented to the mesh root so it turns with the mesh; only the grid and
			// its direct children are moved onto the ship layer.
			var gridObj = Instantiate(gridPrefab, meshRoot.transform.position, meshRoot.transform.rotation, meshRoot.transform);
			gridObj.layer = LayerHelper.ship;
			for (int i = 0; i < gridObj.transform.childCount; i++)
			{
				gridObj.transform.GetChild(i).gameObject.layer = LayerHelper.ship;
			}
		}
        #endregion
	}

	private void LateUpdate()
	{
		// Assigning both debug fields in the inspector triggers one reload; clearing them
		// afterwards stops it repeating every frame.
		if (debugMesh && debugMaterial)
		{
			UnloadMeshes();
			LoadMesh(debugMesh, debugMaterial, Color.white, Color.black);
			debugMesh = null;
			debugMaterial = null;
		}
	}

	private void FixedUpdate()
	{
		if (!isMeshLoaded) return;

		// Forces decay every step, even without input, so a spin slows to rest.
		rotationForces = MathHelper.Decelerate(rotationForces, rotationDecel, Time.deltaTime);

		var input = Rewired.ReInput.players.GetPlayer(0);

		// While button 0 is held, vertical look input pitches around x and horizontal look input
		// yaws around y, scaled by the frame time and rotationSpeed 2.5.
		if (input.GetButton(0))
		{
			var deltaX = input.GetAxis("Look Horizontal");
			var deltaY = input.GetAxis("Look Vertical");

			rotationForces += new Vector3(-deltaY, deltaX, 0) * Time.deltaTime * rotationSpeed;
		}

		var e0 = meshRoot.transform.rotation;
		// Right-multiplying applies the spin in the root's local frame before the result is
		// round-tripped through Euler angles.
		var e1 = e0 * Quaternion.Euler(rotationForces);
		var e2 = e1.eulerAngles;
		meshRoot.transform.rotation = Quaternion.Euler(e2);
	}

	public void Close()
	{
		LeanTween.cancel(meshRoot.gameObject);
		// Shrinks the root to zero over 0.3 seconds; LoadMesh restores the scale to one.
		LeanTween.scale(meshRoot.gameObject, Vector3.zero, 0.3f).setEaseInOutCubic();
	}
	public void UnloadMeshes()
	{
		for (int i = 0; i < meshObjs.Count; i++)
		{
			UnloadMesh(meshObjs[i]);
		}
		meshObjs.Clear();
		isMeshLoaded = false;
		// Resets the rotation so the next mesh starts facing the front.
		meshRoot.transform.rotation = Quaternion.identity;
	}
	private void UnloadMesh(GameObject meshObj)
	{
		Destroy(meshObj);
	}
	public void LoadMesh(Mesh mesh, Material material, Color color, Color emissionColor)
	{
		meshRoot.transform.localScale = Vector3.one;
		// Clears any leftover spin so a new mesh appears at rest.
		rotationForces = Vector3.zero;

		var meshObj = new GameObject("Mesh");
		meshObj.layer = LayerHelper.ship;
		meshObj.transform.position = meshRoot.transform.position;
		meshObj.transform.rotation = meshRoot.transform.rotation;
		meshObj.transform.parent = meshRoot.transform;
		// Scales so the bounds' half-diagonal becomes 1 unit; for example extents (3, 4, 0) have
		// magnitude 5, giving a scale of 0.2.
		meshObj.transform.localScale = Vector3.one / mesh.bounds.extents.magnitude;
		meshObjs.Add(meshObj);

		var meshFilter = meshObj.AddComponent<MeshFilter>();
		meshFilter.mesh = mesh;

		var meshRenderer = meshObj.AddComponent<MeshRenderer>();
		meshRenderer.material = material;
		// The colours are written on the material object passed in: emission at 1.5×
		// emissionColor, rim black and team colour from color.
		material.SetColor(ShaderHelper.EmissionColorID, emissionColor * 1.5f);
		material.SetColor(ShaderHelper.RimColorID, Color.black);
		material.SetColor(ShaderHelper.Team0ColorID, color);

		isMeshLoaded = true;
	}
}
