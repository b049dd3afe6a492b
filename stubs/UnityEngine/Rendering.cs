// Stand-in for the engine's rendering parts (renderers, materials, shaders, meshes, render textures, fonts, sounds, particles): state only, nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();

		public static Shader Find(string name)
		{
			// Any name gives a new Shader carrying that name, unlike Unity, which returns null
			// when no shader of that name is found.
			return new Shader { name = name };
		}

		public static int PropertyToID(string name)
		{
			lock (s_propertyIds)
			{
				int id;
				if (!s_propertyIds.TryGetValue(name, out id))
				{
					id = s_propertyIds.Count + 1;
					s_propertyIds[name] = id;
				}
				return id;
			}
		}

		public int renderQueue { get; set; } = 2000;
		public bool isSupported { get { return true; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		readonly Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		int m_renderQueue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader == null ? "" : shader.name;
		}

		public Material(Material source)
		{
			if (source == null) return;
			shader = source.shader;
			name = source.name;
			m_renderQueue = source.m_renderQueue;
			foreach (KeyValuePair<string, Texture> p in source.m_textures) m_textures[p.Key] = p.Value;
			foreach (KeyValuePair<string, Color> p in source.m_colors) m_colors[p.Key] = p.Value;
			foreach (KeyValuePair<string, float> p in source.m_floats) m_floats[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector4> p in source.m_vectors) m_vectors[p.Key] = p.Value;
		}

		internal override object MemberwiseCloneObject() { return new Material(this); }

		public Shader shader { get; set; }

		public int renderQueue
		{
			get { return m_renderQueue >= 0 ? m_renderQueue : (shader != null ? shader.renderQueue : 2000); }
			set { m_renderQueue = value; }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		public void SetTexture(string name, Texture value) { m_textures[name] = value; }
		public Texture GetTexture(string name) { Texture t; return m_textures.TryGetValue(name, out t) ? t : null; }
		public void SetColor(string name, Color value) { m_colors[name] = value; }
		public Color GetColor(string name) { Color c; return m_colors.TryGetValue(name, out c) ? c : Color.white; }
		public void SetFloat(string name, float value) { m_floats[name] = value; }
		public float GetFloat(string name) { float f; return m_floats.TryGetValue(name, out f) ? f : 0f; }
		public void SetInt(string name, int value) { m_floats[name] = value; }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public void SetVector(string name, Vector4 value) { m_vectors[name] = value; }
		public Vector4 GetVector(string name) { Vector4 v; return m_vectors.TryGetValue(name, out v) ? v : Vector4.zero; }

		/// <summary>
		/// True only for a name already set through one of the setters, unlike Unity, which asks
		/// whether the material's shader declares the property.
		/// </summary>
		public bool HasProperty(string name)
		{
			return m_textures.ContainsKey(name) || m_colors.ContainsKey(name) || m_floats.ContainsKey(name) || m_vectors.ContainsKey(name);
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		int[] m_triangles = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			set { m_triangles = value == null ? new int[0] : (int[])value.Clone(); }
		}

		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public int vertexCount { get { return m_vertices.Length; } }

		public Bounds bounds
		{
			get
			{
				if (m_vertices.Length == 0) return new Bounds();
				Bounds b = new Bounds(m_vertices[0], Vector3.zero);
				foreach (Vector3 v in m_vertices) b.Encapsulate(v);
				return b;
			}
		}

		public void Clear() { Clear(true); }

		public void Clear(bool keepVertexLayout)
		{
			m_vertices = new Vector3[0];
			m_triangles = new int[0];
			uv = new Vector2[0];
			colors = new Color[0];
			colors32 = new Color32[0];
			normals = new Vector3[0];
		}

		public void RecalculateBounds() { }
		/// <summary>
		/// Does nothing, so normals stay whatever was last assigned, unlike Unity, which computes
		/// them from the triangles and vertices.
		/// </summary>
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		/// <summary>
		/// Always false, unlike Unity, where it is true while any camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return false; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				if (m_materials.Length == 0) m_materials = new Material[1];
				m_materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// Like the engine, the first use of material gives this renderer its own copy.
		public Material material
		{
			get
			{
				if (m_materials.Length == 0) m_materials = new Material[] { new Material((Shader)null) };
				if (!m_ownMaterial.Contains(0))
				{
					if (m_materials[0] != null) m_materials[0] = new Material(m_materials[0]);
					else m_materials[0] = new Material((Shader)null);
					m_ownMaterial.Add(0);
				}
				return m_materials[0];
			}
			set
			{
				sharedMaterial = value;
				m_ownMaterial.Add(0);
			}
		}

		HashSet<int> m_ownMaterial = new HashSet<int>();

		internal override void AfterClone()
		{
			m_ownMaterial = new HashSet<int>();
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_materials.Length; i++)
				{
					if (m_ownMaterial.Contains(i)) continue;
					m_materials[i] = m_materials[i] == null ? new Material((Shader)null) : new Material(m_materials[i]);
					m_ownMaterial.Add(i);
				}
				return (Material[])m_materials.Clone();
			}
			set
			{
				sharedMaterials = value;
				for (int i = 0; i < m_materials.Length; i++) m_ownMaterial.Add(i);
			}
		}

		public Bounds bounds
		{
			// A zero-size box at the transform's position, unlike Unity, which gives the
			// world-space box around what the renderer draws.
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; }
		}

		public Mesh mesh
		{
			// Returns the same mesh as sharedMesh, unlike Unity, where the first read of mesh
			// gives this filter its own copy.
			get { return m_mesh; }
			set { m_mesh = value; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
		public Vector2 pivot { get; set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	// Holds play state only: nothing is emitted.
	public sealed class ParticleSystem : Component
	{
		bool m_playing;
		bool m_paused;
		double m_startTime;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public float time { get { return m_playing ? (float)(Time.s_time - m_startTime) : 0f; } set { m_startTime = Time.s_time - value; } }
		public int particleCount { get { return 0; } }
		public bool isPlaying { get { return m_playing && !m_paused && (loop || Time.s_time - m_startTime < duration); } }
		public bool isStopped { get { return !isPlaying && !m_paused; } }
		public bool isPaused { get { return m_paused; } }
		public bool isEmitting { get { return isPlaying; } }

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			if (!m_playing || !m_paused) m_startTime = Time.s_time;
			m_playing = true;
			m_paused = false;
			if (withChildren) foreach (ParticleSystem p in ChildSystems()) p.Play(false);
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			m_playing = false;
			m_paused = false;
			if (withChildren) foreach (ParticleSystem p in ChildSystems()) p.Stop(false);
		}

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }

		public void Pause() { Pause(true); }

		public void Pause(bool withChildren)
		{
			if (m_playing) m_paused = true;
			if (withChildren) foreach (ParticleSystem p in ChildSystems()) p.Pause(false);
		}

		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Emit(int count) { }
		public void Simulate(float t) { }

		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }

		IEnumerable<ParticleSystem> ChildSystems()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
				if (p != this) yield return p;
		}
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		RGB565 = 4,
		ARGB4444 = 5,
		Default = 7
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public int antiAliasing { get; set; } = 1;
		public bool IsCreated() { return m_created; }
		public bool Create() { m_created = true; return true; }
		public void Release() { m_created = false; }
		public void DiscardContents() { }

		bool m_created;

		public static RenderTexture active { get; set; }

		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary keeps nothing, unlike Unity, which
		/// pools released temporaries and may hand one back.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }

		public Material material { get; set; }
		public string[] fontNames { get; set; } = new string[0];
		public bool dynamic { get { return true; } }
		public int fontSize { get; set; } = 16;
		public int lineHeight { get; set; } = 16;

		public void RequestCharactersInTexture(string characters) { }
		public void RequestCharactersInTexture(string characters, int size) { }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
		public bool HasCharacter(char c) { return true; }

		public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
		/// <summary>
		/// Always empty, unlike Unity, which lists the fonts installed on the system.
		/// </summary>
		public static string[] GetOSInstalledFontNames() { return new string[0]; }
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 1;
		public int frequency { get; set; } = 44100;
		public bool LoadAudioData() { return true; }
		public bool UnloadAudioData() { return true; }
	}
}
