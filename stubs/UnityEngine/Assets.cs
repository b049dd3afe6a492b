// Stand-in for the engine's ScriptableObject and textures: textures hold their size and bytes and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t))
						return CreateInstance(t);
			}
			return null;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			System.Reflection.MethodInfo awake = type.GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (awake != null) awake.Invoke(so, null);
			System.Reflection.MethodInfo onEnable = type.GetMethod("OnEnable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (onEnable != null) onEnable.Invoke(so, null);
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34,
		ATC_RGB4 = 35,
		ATC_RGBA8 = 36,
		ETC2_RGB = 45,
		ETC2_RGBA8 = 47
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
		public Vector2 texelSize { get { return new Vector2(m_width == 0 ? 0f : 1f / m_width, m_height == 0 ? 0f : 1f / m_height); } }
	}

	public class Texture2D : Texture
	{
		byte[] m_data;
		readonly bool m_mipChain;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
		{
			m_width = width;
			m_height = height;
			this.format = format;
			m_mipChain = mipChain;
		}

		public TextureFormat format { get; private set; }

		public int mipmapCount
		{
			get
			{
				if (!m_mipChain) return 1;
				int n = 1, s = Math.Max(m_width, m_height);
				while (s > 1) { s >>= 1; n++; }
				return n;
			}
		}

		/// <summary>
		/// This is always true, and the markNonReadable and makeNoLongerReadable arguments are
		/// ignored, unlike Unity, where they make the texture unreadable.
		/// </summary>
		public bool isReadable { get { return true; } }

		// Reads the size from a PNG/JPEG header; the pixels stay as the file's bytes.
		internal static Texture2D FromImageFile(string file, string name)
		{
			byte[] data = File.ReadAllBytes(file);
			Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			t.LoadImage(data);
			t.name = name;
			return t;
		}

		public bool LoadImage(byte[] data)
		{
			return LoadImage(data, false);
		}

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
			{
				m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				m_data = data;
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF) { i++; continue; }
					byte marker = data[i + 1];
					int len = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						m_height = (data[i + 5] << 8) | data[i + 6];
						m_width = (data[i + 7] << 8) | data[i + 8];
						m_data = data;
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		/// <summary>
		/// This gives the stored bytes as they are, so after LoadImage it is the PNG or JPEG file
		/// itself. Unity gives decoded pixels in the texture's format.
		/// </summary>
		public byte[] GetRawTextureData() { return m_data == null ? new byte[0] : (byte[])m_data.Clone(); }

		public void LoadRawTextureData(byte[] data) { m_data = data == null ? null : (byte[])data.Clone(); }

		public void LoadRawTextureData(IntPtr data, int size)
		{
			m_data = new byte[size];
			System.Runtime.InteropServices.Marshal.Copy(data, m_data, 0, size);
		}

		/// <summary>
		/// No encoding happens here: the stored bytes come back, which after LoadRawTextureData are
		/// raw bytes rather than a PNG.
		/// </summary>
		public byte[] EncodeToPNG() { return m_data == null ? new byte[0] : (byte[])m_data.Clone(); }

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		public bool Resize(int width, int height)
		{
			m_width = width;
			m_height = height;
			return true;
		}

		/// <summary>
		/// Pixels are not stored here: reads give clear or default colours sized from width and
		/// height, and writes are dropped, unlike Unity.
		/// </summary>
		public Color GetPixel(int x, int y) { return Color.clear; }
		public void SetPixel(int x, int y, Color color) { }
		public Color[] GetPixels() { return new Color[m_width * m_height]; }
		public void SetPixels(Color[] colors) { }
		public Color32[] GetPixels32(int miplevel) { return new Color32[Math.Max(1, m_width >> miplevel) * Math.Max(1, m_height >> miplevel)]; }
		public void SetPixels32(Color32[] colors, int miplevel) { }

		public static Texture2D whiteTexture { get { return new Texture2D(4, 4) { name = "UnityWhite" }; } }
		public static Texture2D blackTexture { get { return new Texture2D(4, 4) { name = "UnityBlack" }; } }
	}
}
