// Stand-in for the engine's WWW and AssetBundle: WWW reads file:// URLs and fetches http(s) through HttpClient; bundles answer from the Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
		readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public WWWForm()
		{
			m_headers["Content-Type"] = "application/x-www-form-urlencoded";
		}

		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public Dictionary<string, string> headers { get { return new Dictionary<string, string>(m_headers); } }

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in m_fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();

		readonly Task m_task;
		byte[] m_bytes;
		string m_error;
		Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_task = Task.Run(() => Fetch(url, postData, headers));
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				{
					m_error = "Malformed URL: " + url;
					return;
				}
				if (uri.IsFile)
				{
					string path = uri.LocalPath;
					if (!File.Exists(path))
					{
						m_error = "Couldn't open file " + path;
						return;
					}
					m_bytes = File.ReadAllBytes(path);
					return;
				}
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				string contentType = null;
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
						req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
				}
				using (HttpResponseMessage resp = await s_client.SendAsync(req).ConfigureAwait(false))
				{
					Dictionary<string, string> rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					rh["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					m_responseHeaders = rh;
					m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e.GetBaseException().Message;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return m_task.IsCompleted; } }
		/// <summary>
		/// Reports only 0 before the task finishes and 1 after, while Unity's WWW reports partial
		/// progress during the transfer; uploadProgress below behaves the same way.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }
		public int bytesDownloaded { get { return isDone && m_bytes != null ? m_bytes.Length : 0; } }
		public override bool keepWaiting { get { return !isDone; } }

		public string error { get { return isDone ? m_error : null; } }

		public byte[] bytes
		{
			get
			{
				if (!isDone) return new byte[0];
				return m_bytes ?? new byte[0];
			}
		}

		public string text
		{
			get
			{
				if (!isDone || m_bytes == null) return "";
				return Encoding.UTF8.GetString(m_bytes);
			}
		}

		public Dictionary<string, string> responseHeaders { get { return isDone ? m_responseHeaders : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				if (isDone && m_bytes != null) t.LoadImage(m_bytes);
				return t;
			}
		}

		public AssetBundle assetBundle
		{
			get { return isDone && m_error == null ? new AssetBundle(Path.GetFileNameWithoutExtension(url)) : null; }
		}

		/// <summary>
		/// The empty body leaves the background fetch running, unlike Unity, where disposing a WWW
		/// aborts the request and frees it.
		/// </summary>
		public void Dispose()
		{
		}

		public static string EscapeURL(string s)
		{
			return System.Web.HttpUtility.UrlEncode(s ?? "", Encoding.UTF8);
		}

		public static string UnEscapeURL(string s)
		{
			return System.Web.HttpUtility.UrlDecode(s ?? "", Encoding.UTF8);
		}

		/// <summary>
		/// The version number is ignored and nothing is cached, so every call downloads again;
		/// Unity keeps the bundle in its cache and reuses it when the version matches.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_bundle;

		public AssetBundle assetBundle { get { return m_bundle; } }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object m_asset;
		internal Object[] m_all;

		public Object asset { get { return m_asset; } }
		public Object[] allAssets { get { return m_all ?? (m_asset == null ? new Object[0] : new Object[] { m_asset }); } }
	}

	// The engine's packed bundles can't be read here: a loaded bundle answers for its assets from the Resources folder
	// (the folder named after the bundle, else the root), or has none.
	public class AssetBundle : Object
	{
		bool m_unloaded;

		internal AssetBundle(string name)
		{
			this.name = name;
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return new AssetBundle(Path.GetFileNameWithoutExtension(path));
		}

		/// <summary>
		/// The crc is ignored, so a mismatch never makes the load fail, unlike Unity.
		/// </summary>
		public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path); }

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest { m_bundle = LoadFromFile(path) };
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			return binary == null ? null : new AssetBundle("memory");
		}

		string Folder
		{
			get { return Directory.Exists(Path.Combine(Resources.Root, name)) ? name : null; }
		}

		public bool isStreamedSceneAssetBundle { get { return false; } }

		public bool Contains(string name) { return LoadAsset(name, typeof(Object)) != null; }

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

		public Object LoadAsset(string name, Type type)
		{
			if (m_unloaded || string.IsNullOrEmpty(name)) return null;
			string folder = Folder;
			string shortName = Path.GetFileNameWithoutExtension(name);
			Object o = null;
			if (folder != null) o = Resources.Load(folder + "/" + shortName, type);
			if (o == null) o = Resources.Load(shortName, type);
			return o;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { m_asset = LoadAsset(name, type) }; }

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }

		public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }

		public T[] LoadAllAssets<T>() where T : Object
		{
			Object[] all = LoadAllAssets(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}

		public Object[] LoadAllAssets(Type type)
		{
			string folder = Folder;
			if (m_unloaded || folder == null) return new Object[0];
			return Resources.LoadAll(folder, type);
		}

		public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest { m_all = LoadAllAssets() }; }

		public string[] GetAllAssetNames()
		{
			List<string> names = new List<string>();
			string folder = Folder;
			if (m_unloaded || folder == null) return names.ToArray();
			string dir = Path.Combine(Resources.Root, folder);
			foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				if (!f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
					names.Add(Path.GetRelativePath(dir, f).Replace('\\', '/').ToLowerInvariant());
			return names.ToArray();
		}

		/// <summary>
		/// This only stops later loads from this bundle: unloadAllLoadedObjects is ignored and
		/// objects already loaded stay alive, unlike Unity, where true destroys them.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			m_unloaded = true;
		}

		/// <summary>
		/// The empty body unloads nothing and leaves bundles loaded, unlike Unity.
		/// </summary>
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
	}
}
