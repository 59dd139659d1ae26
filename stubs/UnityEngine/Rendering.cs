// Stand-in for UnityEngine rendering (renderers, materials, meshes, textures, cameras, lights, screen): properties kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum CursorLockMode { None, Locked, Confined }

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		/// <summary>
		/// A plain array here, apart from sharedMaterial and material; Unity's materials gives
		/// copies of the renderer's own materials, the first being material.
		/// </summary>
		public Material[] materials = new Material[0];

		// World box around the MeshFilter's mesh, or an empty box at the transform.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Vector3 min = filter.sharedMesh.bounds.min, max = filter.sharedMesh.bounds.max;
				Bounds b = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				return b;
			}
		}

		// A renderer's own material: the shared one copied on first use, as in Unity.
		public Material material
		{
			get
			{
				if (sharedMaterial != null && !ownMaterial)
				{
					sharedMaterial = new Material(sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = false; }
		}
		[System.NonSerialized] bool ownMaterial;

		// The values of the block last set on this renderer; Get copies them into the caller's block.
		[System.NonSerialized] Dictionary<int, object> block;
		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.values = block == null ? new Dictionary<int, object>() : new Dictionary<int, object>(block); }
		public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new Dictionary<int, object>(properties.values); }
	}

	// Per-renderer overrides of material values, kept per property id.
	public class MaterialPropertyBlock
	{
		internal Dictionary<int, object> values = new Dictionary<int, object>();
		public void SetColor(int id, Color value) { values[id] = value; }
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		public float startWidth = 1f, endWidth = 1f;
		public Color startColor = Color.white, endColor = Color.white;
		public int numCapVertices;
		public bool useWorldSpace = true;
		Vector3[] positions = new Vector3[2];

		public int positionCount
		{
			get { return positions.Length; }
			set { System.Array.Resize(ref positions, value); }
		}

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }

		public void SetPositions(Vector3[] values)
		{
			for (int i = 0; i < values.Length && i < positions.Length; i++)
				positions[i] = values[i];
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float minVertexDistance = 0.1f;
		public Gradient colorGradient = new Gradient();
		public AnimationCurve widthCurve = new AnimationCurve();

		/// <summary>
		/// Does nothing here; Unity's Clear removes every point of the trail.
		/// </summary>
		public void Clear() { }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id))
			{
				id = ids.Count + 1;
				ids[name] = id;
			}
			return id;
		}

		/// <summary>
		/// Always gives a new shader with that name; Unity's Find gives null when no such shader
		/// exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	// Values are kept per property id (names go through Shader.PropertyToID).
	public class Material : Object
	{
		public Shader shader;
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			values = new Dictionary<int, object>(source.values);
			offsets = new Dictionary<int, Vector2>(source.offsets);
		}

		T Get<T>(int id) { object v; return values.TryGetValue(id, out v) && v is T ? (T)v : default(T); }

		public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int id, Color value) { values[id] = value; }
		public Color GetColor(string name) { return Get<Color>(Shader.PropertyToID(name)); }
		public Color GetColor(int id) { return Get<Color>(id); }
		public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int id, float value) { values[id] = value; }
		public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
		public Vector4 GetVector(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
		public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
		public void SetTexture(int id, Texture value) { values[id] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
		public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
		public void SetTextureOffset(int id, Vector2 value) { offsets[id] = value; }
		public Vector2 GetTextureOffset(int id) { Vector2 v; offsets.TryGetValue(id, out v); return v; }
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Gives the shared mesh itself; Unity's mesh getter gives the filter its own copy of the
		/// shared mesh on first use.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// format and mipChain are ignored here; Unity builds the texture in that format, with
		/// mipmaps when mipChain is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
		public void Apply() { }
		/// <summary>
		/// Empty here, so the bytes are dropped; Unity loads them as the texture's pixel data.
		/// </summary>
		public void LoadRawTextureData(byte[] data) { }
		/// <summary>
		/// Reads nothing here; Unity copies pixels from the active render target into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
	}

	public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7, DefaultHDR = 9 }

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTextureFormat format;

		/// <summary>
		/// depthBuffer is ignored and each call makes a new texture; Unity hands one out from a
		/// pool of temporary textures.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return new RenderTexture { width = width, height = height };
		}

		public void Release() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot };
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
		public bool orthographic, allowHDR = true, allowMSAA = true;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor;
		public DepthTextureMode depthTextureMode;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public int cullingMask = -1;

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera")
						return c;
				return null;
			}
		}

		/// <summary>
		/// UsePlayerSettings always turns into Forward here; Unity takes the path set in the player
		/// settings.
		/// </summary>
		public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }
		/// <summary>
		/// Only the target texture or the screen sets these; Unity also scales them by the camera's
		/// viewport rect.
		/// </summary>
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public void Render() { }

		// Half the view height at depth z: a plain perspective (or orthographic) projection.
		float HalfHeight(float z) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(l.z);
			return new Vector3(0.5f + 0.5f * l.x / (h * aspect), 0.5f + 0.5f * l.y / h, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 l = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, position.z);
			return transform.position + transform.rotation * l;
		}

		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }

		// From the near plane, away from the camera through the point.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows;
		public Texture cookie;
	}

	public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }

	public class ReflectionProbe : Behaviour
	{
		public Vector3 size;
		public float blendDistance;
		public ReflectionProbeClearFlags clearFlags;
		public Color backgroundColor;

		public int RenderProbe() { return 0; }
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
		static int level;

		public static int GetQualityLevel() { return level; }
	}

	public static class RenderSettings
	{
		public static Rendering.AmbientMode ambientMode;
		public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor;
		public static float ambientIntensity = 1f;
		public static bool fog;
		public static Color fogColor;
		public static float fogDensity;
		public static Material skybox;
	}

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
		public static bool fullScreen = true;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}
}

namespace UnityEngine.Rendering
{
	public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}
