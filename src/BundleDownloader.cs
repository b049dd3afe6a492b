using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;

/// <summary>
/// Downloads single bundles (splash screens, event art) into a folder on worker threads, each only
/// once its permission is given. A relative URL is fetched from the content server, a full one as
/// it is; a file already in the folder counts as downloaded.
/// </summary>
public static class BundleDownloader
{
	private static readonly HttpClient s_client = new HttpClient();

	public static string BundleFolder
	{
		get { return Application.persistentDataPath + "/Bundles"; }
	}

	/// <summary>
	/// The download of one URL and the bundle it gives.
	/// </summary>
	public class Job
	{
		public readonly string Url;
		public readonly string LocalPath;
		private volatile bool m_complete;

		public Job(string url, string localPath)
		{
			Url = url;
			LocalPath = localPath;
		}

		public bool IsComplete
		{
			get { return m_complete; }
		}

		internal void SetComplete()
		{
			m_complete = true;
		}

		/// <summary>
		/// Loads one asset from the downloaded bundle and lets the bundle go again.
		/// </summary>
		public T LoadDetachedAsset<T>(string name) where T : UnityEngine.Object
		{
			if (!m_complete)
			{
				return null;
			}
			AssetBundle bundle = AssetBundle.LoadFromFile(LocalPath);
			if (bundle == null)
			{
				return null;
			}
			T asset = bundle.LoadAsset<T>(name);
			bundle.Unload(false);
			return asset;
		}
	}

	/// <summary>
	/// How many threads may run, which items may download (Permissions, by index), the callbacks
	/// (index and whether the file was already there; index and the error), and Abort to stop.
	/// </summary>
	public class DownloadControl
	{
		public readonly bool[] Permissions;
		private readonly int m_maxThreads;
		private readonly Action<int, bool> m_onDownloaded;
		private readonly Action<int, Exception> m_onFailed;
		private int m_runningThreads;
		private volatile bool m_aborted;

		public DownloadControl(int maxThreads, Action<int, bool> onDownloaded, Action<int, Exception> onFailed, bool[] permissions)
		{
			m_maxThreads = Math.Max(1, maxThreads);
			m_onDownloaded = onDownloaded;
			m_onFailed = onFailed;
			Permissions = permissions;
		}

		public int RunningThreads
		{
			get { return m_runningThreads; }
		}

		public void Abort()
		{
			m_aborted = true;
		}

		internal int MaxThreads { get { return m_maxThreads; } }
		internal bool Aborted { get { return m_aborted; } }
		internal void ThreadStarted() { Interlocked.Increment(ref m_runningThreads); }
		internal void ThreadEnded() { Interlocked.Decrement(ref m_runningThreads); }
		internal void Downloaded(int index, bool preexisting) { if (m_onDownloaded != null) m_onDownloaded(index, preexisting); }
		internal void Failed(int index, Exception e) { if (m_onFailed != null) m_onFailed(index, e); }
	}

	public static Job[] Start(string folder, string[] urls, DownloadControl control)
	{
		Directory.CreateDirectory(folder);
		Job[] jobs = new Job[urls.Length];
		for (int i = 0; i < urls.Length; i++)
		{
			jobs[i] = new Job(urls[i], Path.Combine(folder, Path.GetFileName(new Uri(new Uri("http://localhost/"), urls[i]).AbsolutePath)));
		}
		int next = -1;
		for (int t = 0; t < Math.Min(control.MaxThreads, urls.Length); t++)
		{
			control.ThreadStarted();
			Thread thread = new Thread(delegate ()
			{
				try
				{
					int index;
					while (!control.Aborted && (index = Interlocked.Increment(ref next)) < jobs.Length)
					{
						Run(jobs[index], index, control);
					}
				}
				finally
				{
					control.ThreadEnded();
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}
		return jobs;
	}

	private static void Run(Job job, int index, DownloadControl control)
	{
		if (File.Exists(job.LocalPath))
		{
			job.SetComplete();
			control.Downloaded(index, true);
			return;
		}
		while (!control.Permissions[index])
		{
			if (control.Aborted)
			{
				return;
			}
			Thread.Sleep(50);
		}
		try
		{
			string temp = job.LocalPath + ".part";
			if (job.Url.StartsWith("http://") || job.Url.StartsWith("https://"))
			{
				byte[] data = s_client.GetByteArrayAsync(job.Url).GetAwaiter().GetResult();
				File.WriteAllBytes(temp, data);
			}
			else
			{
				Exception error = CALLALIOTransferUtility.Download(temp, job.Url, CALLALIOTransferUtility.Server.CDN, 3);
				if (error != null)
				{
					throw error;
				}
			}
			File.Move(temp, job.LocalPath, true);
			job.SetComplete();
			control.Downloaded(index, false);
		}
		catch (Exception e)
		{
			control.Failed(index, e);
		}
	}
}
