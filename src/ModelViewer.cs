/*
 * Keeps a pool of live 3D preview viewers. Each viewer is a camera, two spotlights and a rotating
 * root placed far from the play area. Awake builds one viewer per unit of viewerPool's capacity,
 * which is 32, spacing them twenty units apart and hiding them. SpawnViewer takes the last pooled
 * viewer, moves it to the active list, shows the given ship, weapon or pickup in the given camera
 * rectangle and returns an ID. DespawnViewer and SetCameraPosition find an active viewer by that
 * ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelViewer : Singleton<ModelViewer> {

    public const float renderDist = 10;

    [SerializeField]
    Texture lightCookie;

    class Viewer : MonoBehaviour {
        public int ID { get; private set; }
        Object mesh;
        Camera camera;
        Light lightTop;
        Light lightBottom;
        Transform meshTransform;
		Vector3 c_meshScale;
        Transform root;

        public static Viewer Create(Vector3 pos, int id, Texture lightCookie) {
            var viewer = new GameObject("Model Viewer").AddComponent<Viewer>();
            viewer.transform.position = pos;
            viewer.ID = id;

            // make camera
            var camObj = new GameObject("Camera");
            var cam = camObj.AddComponent<Camera>();
            cam.depth = renderDist;
            cam.farClipPlane = renderDist;
            cam.clearFlags = CameraClearFlags.Depth;
            // The camera sits three units back along a 45-degree pitch, facing pos. Depth 10 with
            // depth-only clearing draws the preview over cameras of lower depth.
            cam.transform.position = pos + (Quaternion.Euler(45, 0, 0)) * Vector3.back * 3;
            cam.transform.eulerAngles = new Vector3(45, 0, 0);
            cam.transform.parent = viewer.transform;
            cam.orthographic = true;
            cam.fieldOfView = 90;
            cam.renderingPath = RenderingPath.Forward;
            cam.allowMSAA = false;
            cam.allowHDR = true;
            viewer.camera = cam;

            // A white spot from above and a dimmer spot tinted with the UI primary colour from
            // below light the model. Both are children of the viewer, so they move with it.
            camObj = new GameObject("Spot Top");
            camObj.transform.position = pos + Vector3.up * 2;
            camObj.transform.rotation = Quaternion.LookRotation(Vector3.down);
            camObj.transform.parent = viewer.transform;
            var spot = camObj.AddComponent<Light>();
            spot.color = Color.white;
            spot.intensity = 3;
            spot.type = LightType.Spot;
            spot.spotAngle = 60;
            spot.cookie = lightCookie;

            camObj.AddComponent<AlloyAreaLight>();
            viewer.lightTop = spot;


            camObj = new GameObject("Spot Bottom");
            camObj.transform.position = pos + Vector3.down * 2;
            camObj.transform.rotation = Quaternion.LookRotation(Vector3.up);
            camObj.transform.parent = viewer.transform;
            spot = camObj.AddComponent<Light>();
            spot.color = Colors.UIPrimary.Color;
            spot.intensity = 1;
            spot.type = LightType.Spot;
            spot.spotAngle = 60;
            spot.cookie = lightCookie;
            camObj.AddComponent<AlloyAreaLight>();
            viewer.lightBottom = spot;

            // Meshes are parented to this root, which Update spins at 20 degrees per second while
            // a mesh is shown.
            viewer.root = new GameObject("Root").transform;
            viewer.root.SetParent(viewer.transform, false);
            return viewer;
        }

        void Update() {
            if (meshTransform) {
                root.Rotate(Vector3.up, 20 * Time.deltaTime, Space.Self);
            }
        }

        public void SetCameraPosition(Vector2 pos) {
            var r = camera.rect;
            // Moves the centre of the viewport rectangle, in normalised screen coordinates, while
            // keeping its size.
            r.center = pos;
            camera.rect = r;
        }

		public void Show(Object meshData, Rect cameraRect) {
            // set camera rect
            camera.rect = cameraRect;
			Bounds bounds = new Bounds (transform.position, Vector3.zero);

			ShipData sd = meshData as ShipData;
			WeaponData wd = meshData as WeaponData;
			PickupData pd = meshData as PickupData;

			if (sd) {
				var ship = Ship.Create (sd, transform.position, Quaternion.identity, Composer.EnemyTeam, Colors.EnemyCommon, null, ShipClasses.Ignore);
                ship.ViewerMode = true;
				mesh = ship;
				meshTransform = ship.transform;
			} else if (wd) {
				var barrel = Barrel.CreateDummy (transform.position, Quaternion.identity, null, wd);
				mesh = barrel;
				meshTransform = barrel.transform;
			} else if (pd) {
				var model = Model.Create (pd.model, transform.position, Quaternion.identity, null, 0);
				mesh = model;
				meshTransform = model.transform;
			}

			// Renderers with zero extents are skipped; the box still contains the viewer position
			// it started from.
			var meshRenderers = meshTransform.GetComponentsInChildren<MeshRenderer> (true);
			foreach (var r in meshRenderers) {
				var bounds_ = r.bounds;
				if (bounds_.extents.magnitude > 0.0f) {
					bounds.Encapsulate (r.bounds);
				}
			}

			// The original scale is kept so Hide can restore it before the pooled object is
			// despawned.
			c_meshScale = meshTransform.localScale;
			// This normalises size: a box with half-diagonal 4 divides the scale by 2, leaving
			// every model with a half-diagonal of about 2.
			meshTransform.localScale /= (bounds.extents.magnitude * 0.5f);
		    gameObject.SetActive(true);
			// Weapons turn around their bounds centre, other models around their pivot. The root
			// is positioned first because assigning parent keeps the mesh's world position.
			root.position = wd ? bounds.center : meshTransform.position;
            meshTransform.parent = root;
		}
			

		public void Hide() {
			// Unparenting first keeps the despawned object from staying under this viewer's root.
			if (meshTransform) {
				meshTransform.localScale = c_meshScale;
				meshTransform.parent = null;
			}

			Ship ship = mesh as Ship;
			Barrel barrel = mesh as Barrel;
			Model model = mesh as Model;

			if (ship) {
				ship.Despawn ();
			} else if (barrel) {
				barrel.Despawn ();
			} else if (model) {
				model.Despawn ();
			}
			mesh = null;

		    gameObject.SetActive(false);
		}
    }

	void Awake() {
        // make some viewers
        Vector3 offset = Vector3.down * 1000 + Vector3.right * 5000;
        for(int i = 0; i < viewerPool.Capacity; i++) {
            Vector3 viewerPos = offset + Vector3.right * i * renderDist * 2;
            var viewer = Viewer.Create(viewerPos, i, lightCookie);
            viewer.transform.parent = transform;
            // Hiding at once deactivates the fresh viewer; with no mesh yet, nothing else happens.
            viewer.Hide();
            viewerPool.Add(viewer);
        }
	}

    List<Viewer> viewerPool = new List<Viewer>(32);
    List<Viewer> activeViewers = new List<Viewer>(32);

    public int SpawnViewer(Object meshData, Rect cameraRect) {
        // Takes the last pooled viewer. With all 32 viewers active, the index is -1 and the list
        // indexer throws.
        var viewer = viewerPool[viewerPool.Count - 1];
        viewerPool.Remove(viewer);
        activeViewers.Add(viewer);
        viewer.Show(meshData, cameraRect);
        return viewer.ID;
    }

    public void DespawnViewer(int id) {
        foreach(var v in activeViewers) {
            if (v.ID == id) {
                v.Hide();
                // Breaking right after Remove is required, since continuing a foreach over a
                // modified List throws.
                activeViewers.Remove(v);
                viewerPool.Add(v);
                break;
            }
        }
    }

    public void SetCameraPosition(int viewer, Vector2 pos) {
        foreach (Viewer v in activeViewers) {
            if (v.ID != viewer) continue;
            v.SetCameraPosition(pos);
            break;
        }
    }
}
