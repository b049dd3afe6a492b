// Stand-in for the engine's Camera and Screen: state, and a simple orthographic screen/world mapping; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> s_enabled = new List<Camera>();

		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public int eventMask { get; set; } = -1;

		public static Camera main
		{
			get
			{
				foreach (Camera c in s_enabled)
					if (c.gameObject.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public static Camera current { get { return null; } }

		public static Camera[] allCameras { get { return s_enabled.ToArray(); } }

		public static int allCamerasCount { get { return s_enabled.Count; } }

		internal override void OnEnabled()
		{
			s_enabled.Add(this);
		}

		internal override void OnDisabled(bool objectInactive)
		{
			s_enabled.Remove(this);
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
			set
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		/// <summary>
		/// This has no setter here, and ResetAspect does nothing, unlike Unity, where aspect can be
		/// set and ResetAspect returns it to the screen ratio.
		/// </summary>
		public float aspect
		{
			get
			{
				Rect p = pixelRect;
				return p.height == 0f ? 1f : p.width / p.height;
			}
		}

		// World units per pixel: the view is 2*orthographicSize high (perspective cameras use the height at distance z).
		float UnitsPerPixel(float z)
		{
			float h = pixelRect.height;
			if (h <= 0f) return 0f;
			float viewHeight = orthographic ? 2f * orthographicSize : 2f * Mathf.Abs(z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return viewHeight / h;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect p = pixelRect;
			float u = UnitsPerPixel(position.z);
			Vector3 local = new Vector3((position.x - p.center.x) * u, (position.y - p.center.y) * u, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float u = UnitsPerPixel(local.z);
			if (u == 0f) return new Vector3(p.center.x, p.center.y, local.z);
			return new Vector3(local.x / u + p.center.x, local.y / u + p.center.y, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width == 0f ? 0f : (position.x - p.x) / p.width, p.height == 0f ? 0f : (position.y - p.y) / p.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) { return ScreenToWorldPoint(ViewportToScreenPoint(position)); }

		public Vector3 WorldToViewportPoint(Vector3 position) { return ScreenToViewportPoint(WorldToScreenPoint(position)); }

		public Ray ScreenPointToRay(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
				return new Ray(origin, transform.forward);
			}
			// The ray starts at the camera position, unlike Unity, whose perspective ray starts on
			// the near plane.
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
			return new Ray(transform.position, far - transform.position);
		}

		public Ray ViewportPointToRay(Vector3 position) { return ScreenPointToRay(ViewportToScreenPoint(position)); }

		/// <summary>
		/// This is empty here, unlike Unity, which renders the camera into its target.
		/// </summary>
		public void Render() { }

		public void ResetAspect() { }
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5,
		Landscape = 3
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public sealed class Screen
	{
		/// <summary>
		/// This size changes only through SetResolution, unlike Unity, which reports the actual
		/// window size.
		/// </summary>
		static int s_width = 1920;
		static int s_height = 1080;

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		public static float dpi { get { return 96f; } }
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = -2;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static Rect safeArea { get { return new Rect(0f, 0f, s_width, s_height); } }
		public static Resolution currentResolution { get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new Resolution[] { currentResolution }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_width = width;
			s_height = height;
			fullScreen = fullscreen;
		}

		/// <summary>
		/// preferredRefreshRate is ignored here, and currentResolution keeps reporting 60.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			SetResolution(width, height, fullscreen);
		}
	}
}
