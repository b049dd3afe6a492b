// Stand-in for the BestHTTP plug-in: HTTP requests sent with HttpClient, their callbacks run on the engine's frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Authentication;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Head,
		Post,
		Put,
		Delete,
		Patch
	}

	public enum HTTPRequestStates
	{
		Initial,
		Queued,
		Processing,
		Finished,
		Error,
		Aborted,
		ConnectionTimedOut,
		TimedOut
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public delegate void OnRequestFailedDelegate(HTTPRequest originalRequest);

	/// <summary>
	/// One request. Send() starts it in the background; the callback runs later on a frame, with
	/// the response for any HTTP status. When the request fails (no connection, time-out) the
	/// failure callback runs instead, or the callback with a null response when there is none.
	/// With UseStreaming the callback runs once for each batch of received fragments.
	/// </summary>
	public class HTTPRequest
	{
		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; set; }
		public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
		public bool DisableCache { get; set; }
		public byte[] RawData { get; set; }
		public Credentials Credentials { get; set; }
		public bool UseStreaming { get; set; }
		public int StreamFragmentSize { get; set; } = 4 * 1024;
		public OnRequestFinishedDelegate Callback { get; set; }
		public OnRequestFailedDelegate OnFailed { get; set; }

		// Set from the worker, read by the game's threads.
		private volatile int m_downloadLength;
		private volatile Exception m_exception;
		private volatile HTTPRequestStates m_state = HTTPRequestStates.Initial;
		private int m_generation;

		/// <summary>
		/// The body length the server announced, 0 until the headers have arrived.
		/// </summary>
		public int DownloadLength { get { return m_downloadLength; } }
		public Exception Exception { get { return m_exception; } }
		public HTTPRequestStates State { get { return m_state; } }
		public HTTPResponse Response { get; private set; }

		private readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback) : this(uri, methodType, callback, null)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback, OnRequestFailedDelegate onFailed)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
			OnFailed = onFailed;
		}

		public void AddHeader(string name, string value)
		{
			m_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>
		/// Replaces every value already added under this name.
		/// </summary>
		public void SetHeader(string name, string value)
		{
			m_headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			m_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public bool HasHeader(string name)
		{
			return m_headers.Exists(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
		}

		public HTTPRequest Send()
		{
			m_state = HTTPRequestStates.Queued;
			m_exception = null;
			HTTPManager.EnsureUpdater();
			m_generation = HTTPManager.Generation;
			HttpRequestMessage message = BuildMessage();
			Task.Run(() => Run(message));
			return this;
		}

		private HttpRequestMessage BuildMessage()
		{
			HttpRequestMessage message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
			if (RawData != null || MethodType == HTTPMethods.Post || MethodType == HTTPMethods.Put || MethodType == HTTPMethods.Patch)
				message.Content = new ByteArrayContent(RawData ?? new byte[0]);
			// Only Basic credentials are sent here, as an Authorization header built from the name
			// and password. Digest credentials add nothing in this stub, while BestHTTP answers a
			// server's digest challenge.
			if (Credentials != null && Credentials.Type == AuthenticationTypes.Basic)
			{
				string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials.UserName + ":" + Credentials.Password));
				message.Headers.TryAddWithoutValidation("Authorization", "Basic " + token);
			}
			if (DisableCache)
				message.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
			foreach (KeyValuePair<string, string> h in m_headers)
			{
				if (message.Headers.TryAddWithoutValidation(h.Key, h.Value))
					continue;
				if (message.Content == null)
					message.Content = new ByteArrayContent(new byte[0]);
				message.Content.Headers.Remove(h.Key);
				message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			return message;
		}

		private static HttpMethod ToHttpMethod(HTTPMethods method)
		{
			switch (method)
			{
			case HTTPMethods.Head: return HttpMethod.Head;
			case HTTPMethods.Post: return HttpMethod.Post;
			case HTTPMethods.Put: return HttpMethod.Put;
			case HTTPMethods.Delete: return HttpMethod.Delete;
			case HTTPMethods.Patch: return HttpMethod.Patch;
			default: return HttpMethod.Get;
			}
		}

		private async Task Run(HttpRequestMessage message)
		{
			m_state = HTTPRequestStates.Processing;
			HTTPResponse response = new HTTPResponse();
			using (CancellationTokenSource cts = new CancellationTokenSource(Timeout))
			{
				try
				{
					HttpClient client = HTTPManager.GetClient(ConnectTimeout);
					using (message)
					using (HttpResponseMessage reply = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cts.Token))
					{
						response.SetHeaders(reply);
						m_downloadLength = (int)(reply.Content.Headers.ContentLength ?? 0);
						using (Stream body = await reply.Content.ReadAsStreamAsync(cts.Token))
						{
							if (UseStreaming)
							{
								await ReadStreamed(body, response, cts);
							}
							else
							{
								MemoryStream all = new MemoryStream();
								await body.CopyToAsync(all, cts.Token);
								response.Data = all.ToArray();
							}
						}
					}
				}
				catch (Exception e)
				{
					bool timedOut = cts.IsCancellationRequested || e is OperationCanceledException;
					m_exception = timedOut ? new TimeoutException("Request to " + Uri + " timed out.", e) : e;
					// A connection that fails ends here as TimedOut or Error. ConnectionTimedOut
					// is never set in this stub, unlike BestHTTP, which sets it when connecting
					// runs past ConnectTimeout.
					m_state = timedOut ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
					HTTPManager.Post(Fail, m_generation);
					return;
				}
			}
			Response = response;
			HTTPManager.Post(() =>
			{
				if (UseStreaming)
				{
					// Fragments that arrived after the last delivery go out with the final call.
					response.IsStreamingFinished = true;
				}
				m_state = HTTPRequestStates.Finished;
				Deliver(response);
			}, m_generation);
		}

		private async Task ReadStreamed(Stream body, HTTPResponse response, CancellationTokenSource cts)
		{
			int fragmentSize = Math.Max(1, StreamFragmentSize);
			byte[] fragment = new byte[fragmentSize];
			int filled = 0;
			int total = 0;
			while (true)
			{
				int read = await body.ReadAsync(fragment, filled, fragmentSize - filled, cts.Token);
				// Only silence counts against the time-out while streaming.
				cts.CancelAfter(Timeout);
				if (read > 0)
				{
					filled += read;
					total += read;
				}
				if (filled == fragmentSize || (read == 0 && filled > 0))
				{
					byte[] done = new byte[filled];
					Buffer.BlockCopy(fragment, 0, done, 0, filled);
					filled = 0;
					if (response.AddFragment(done))
					{
						HTTPManager.Post(() =>
						{
							if (m_state == HTTPRequestStates.Processing)
								Deliver(response);
						}, m_generation);
					}
				}
				if (read == 0)
					break;
			}
			if (m_downloadLength == 0)
				m_downloadLength = total;
		}

		private void Deliver(HTTPResponse response)
		{
			if (Callback != null)
				Callback(this, response);
		}

		private void Fail()
		{
			if (OnFailed != null)
				OnFailed(this);
			else if (Callback != null)
				Callback(this, null);
		}
	}
}
