// Stand-in for the cloud SDK's transfer utility: blocking downloads from the content servers named in CDNs, over HttpClient.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;

public static class CALLALIOTransferUtility
{
	public enum Server
	{
		CDN
	}

	/// <summary>
	/// Base URLs of the content servers, tried in turn. A setting: the environment variable
	/// GAME_CDN_URL, else the game server's cdn/ (the game's server setting: GAME_SERVER_URL, else the
	/// file server_url.txt, else this machine on port 8080).
	/// </summary>
	public static string[] CDNs = new string[] { Environment.GetEnvironmentVariable("GAME_CDN_URL") ?? GameServerURL() + "cdn/" };

	private static string GameServerURL()
	{
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		if (string.IsNullOrEmpty(url) && File.Exists("server_url.txt"))
			url = File.ReadAllText("server_url.txt").Trim();
		if (string.IsNullOrEmpty(url))
			url = "http://127.0.0.1:8080/";
		return url.EndsWith("/") ? url : url + "/";
	}

	public static int DefaultCdnIdx = 0;

	private static readonly HttpClient s_client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

	/// <summary>
	/// Seconds without an answer or data before an attempt fails.
	/// </summary>
	private const int cTIMEOUT_SECONDS = 60;

	public static string FormatRemotePath(string remotePath, Server server, int cdnIdx)
	{
		string baseUrl = CDNs[((cdnIdx % CDNs.Length) + CDNs.Length) % CDNs.Length];
		if (!baseUrl.EndsWith("/"))
			baseUrl += "/";
		return baseUrl + remotePath.TrimStart('/');
	}

	/// <summary>
	/// Downloads remotePath into the stream that outputStream gives; it is asked for again on each
	/// attempt and flushed when the body has been written. Each attempt moves to the next CDN,
	/// up to maxAttempts. Errors come back on the response unless throwOnError.
	/// </summary>
	public static Response Download(string remotePath, Func<Stream> outputStream, Server server, int maxAttempts, bool throwOnError)
	{
		Response response = new Response();
		Stopwatch watch = Stopwatch.StartNew();
		for (int attempt = 0; attempt < Math.Max(1, maxAttempts); attempt++)
		{
			try
			{
				string url = FormatRemotePath(remotePath, server, DefaultCdnIdx + attempt);
				response.StatusCode = Fetch(url, outputStream, out response.BytesReceived);
				response.Exception = null;
				break;
			}
			catch (Exception e)
			{
				response.Exception = e;
			}
		}
		response.DurationSeconds = watch.Elapsed.TotalSeconds;
		if (throwOnError && response.Exception != null)
			throw response.Exception;
		return response;
	}

	/// <summary>
	/// Downloads remotePath to the file localPath; null on success, else the last error.
	/// </summary>
	public static Exception Download(string localPath, string remotePath, Server server, int maxAttempts)
	{
		FileStream file = null;
		try
		{
			Response response = Download(remotePath, () =>
			{
				if (file != null)
					file.Dispose();
				string dir = Path.GetDirectoryName(Path.GetFullPath(localPath));
				Directory.CreateDirectory(dir);
				file = new FileStream(localPath, FileMode.Create, FileAccess.Write);
				return file;
			}, server, maxAttempts, false);
			return response.Exception;
		}
		finally
		{
			if (file != null)
				file.Dispose();
		}
	}

	private static int Fetch(string url, Func<Stream> outputStream, out long bytes)
	{
		bytes = 0;
		using (System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(cTIMEOUT_SECONDS)))
		using (HttpResponseMessage msg = s_client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token).GetAwaiter().GetResult())
		{
			if (!msg.IsSuccessStatusCode)
				throw new HttpRequestException("Download of " + url + " failed: " + (int)msg.StatusCode + " " + msg.ReasonPhrase);
			Stream output = outputStream();
			using (Stream body = msg.Content.ReadAsStreamAsync(cts.Token).GetAwaiter().GetResult())
			{
				byte[] buffer = new byte[16384];
				int read;
				while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					bytes += read;
					// The limit counts from the last data received, so a long steady download goes on.
					cts.CancelAfter(TimeSpan.FromSeconds(cTIMEOUT_SECONDS));
				}
			}
			output.Flush();
			return (int)msg.StatusCode;
		}
	}
}

/// <summary>
/// Result of a CALLALIOTransferUtility download.
/// </summary>
public class Response
{
	public int StatusCode;
	public long BytesReceived;
	public double DurationSeconds;
	public Exception Exception;
}
