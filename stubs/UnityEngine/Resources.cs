// Stand-in for the engine's Resources and TextAsset: assets read from a folder ($GAME_RESOURCES_DIR or ./Resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_bytes = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes, string name)
		{
			m_bytes = bytes;
			this.name = name;
		}

		public byte[] bytes { get { return m_bytes; } }

		public string text
		{
			get
			{
				int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
			}
		}

		public long dataSize { get { return m_bytes.Length; } }

		public override string ToString() { return text; }
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;

		public Object asset { get { return m_asset; } }
	}

	public sealed class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] s_imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };

		// $GAME_RESOURCES_DIR, or the folder Resources under the current directory.
		internal static string Root
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
				return string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "Resources") : Path.GetFullPath(env);
			}
		}

		static bool Has(string[] list, string ext)
		{
			return Array.IndexOf(list, ext.ToLowerInvariant()) >= 0;
		}

		// The files whose path (less the extension) under the root is the asked-for path.
		static List<string> Candidates(string path)
		{
			List<string> found = new List<string>();
			if (path == null) return found;
			string root = Root;
			string full = Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
			string dir = Path.GetDirectoryName(full);
			string baseName = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return found;
			foreach (string f in Directory.GetFiles(dir))
			{
				string fn = Path.GetFileName(f);
				if (fn.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
				if (Path.GetFileNameWithoutExtension(fn) == baseName || fn == baseName) found.Add(f);
			}
			return found;
		}

		// Builds the asset a file stands for, of the asked-for type (or the one its extension says), or null.
		internal static Object FromFile(string file, Type type)
		{
			string ext = Path.GetExtension(file);
			string name = Path.GetFileNameWithoutExtension(file);
			if (type == null || type == typeof(Object))
			{
				if (Has(s_textExtensions, ext)) type = typeof(TextAsset);
				else if (Has(s_imageExtensions, ext)) type = typeof(Texture2D);
				else if (ext.Equals(".prefab", StringComparison.OrdinalIgnoreCase)) type = typeof(GameObject);
				else return null;
			}
			if (type == typeof(TextAsset))
				return Has(s_textExtensions, ext) ? new TextAsset(File.ReadAllBytes(file), name) : null;
			if (type == typeof(GameObject))
			{
				if (Has(s_textExtensions, ext) || Has(s_imageExtensions, ext)) return null;
				// The prefab file's contents are not read: the asset is an empty GameObject named
				// after the file, unlike Unity, where it carries the prefab's components and
				// children.
				GameObject go = new GameObject(name);
				go.m_isAsset = true;
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (Has(s_textExtensions, ext) || Has(s_imageExtensions, ext)) return null;
				GameObject go = new GameObject(name);
				go.m_isAsset = true;
				return go.AddComponent(type);
			}
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				if (!Has(s_imageExtensions, ext)) return null;
				return Texture2D.FromImageFile(file, name);
			}
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				return so;
			}
			Object o;
			try { o = (Object)Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return null; }
			o.name = name;
			return o;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		// Like the engine, loading the same asset again gives the same object (until it is destroyed or EngineHost.Reset).
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		internal static void ClearCache()
		{
			lock (s_loaded) s_loaded.Clear();
		}

		static Object Cached(string file, Type type)
		{
			Object o;
			lock (s_loaded)
			{
				if (!s_loaded.TryGetValue(file, out o) || o == null) o = null;
			}
			if (o != null)
			{
				if (type == null || type.IsInstanceOfType(o)) return o;
				GameObject go = o as GameObject;
				if (go != null && typeof(Component).IsAssignableFrom(type))
					return go.GetComponent(type) ?? go.AddComponent(type);
			}
			Object made = FromFile(file, type);
			if (made != null && o == null)
			{
				Component c = made as Component;
				lock (s_loaded) s_loaded[file] = c != null ? c.gameObject : made;
			}
			return made;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			List<string> files = Candidates(path);
			foreach (string f in files)
			{
				Object o = Cached(f, systemTypeInstance);
				if (o != null) return o;
			}
			// A prefab with no file is a blank placeholder (Placeholder.cs), the same one each time.
			if (files.Count == 0 && path != null && systemTypeInstance == typeof(GameObject))
			{
				string key = "placeholder:" + path;
				Object o;
				lock (s_loaded)
				{
					if (!s_loaded.TryGetValue(key, out o) || o == null)
						s_loaded[key] = o = Placeholder.CreateAsset(System.IO.Path.GetFileName(path));
				}
				return o;
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			// The load happens during this call, so the asset is already set when the request is
			// returned, unlike Unity, which may finish the load on later frames.
			return new ResourceRequest { m_asset = Load(path) };
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest { m_asset = Load<T>(path) };
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(Root, (path ?? "").Replace('\\', '/').TrimStart('/'));
			if (Directory.Exists(dir))
			{
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
					Object o = Cached(f, systemTypeInstance);
					if (o != null && systemTypeInstance.IsInstanceOfType(o)) list.Add(o);
				}
			}
			else
			{
				Object o = Load(path, systemTypeInstance);
				if (o != null) list.Add(o);
			}
			return list.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		public static T GetBuiltinResource<T>(string path) where T : Object
		{
			return (T)GetBuiltinResource(typeof(T), path);
		}

		// The engine's own resources (fonts, meshes): a named empty asset of the type.
		public static Object GetBuiltinResource(Type type, string path)
		{
			Object o = Load(path, type);
			if (o != null) return o;
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
			try { o = (Object)Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return null; }
			o.name = Path.GetFileNameWithoutExtension(path);
			return o;
		}

		/// <summary>
		/// Does nothing, unlike Unity, which frees the asset's memory; the cache still returns the
		/// same object on the next Load.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
