/*
 * Sends game server requests over BestHTTP through three serial queues (chat, game actions, sync),
 * each with at most one request in flight. Callers either enqueue requests or send them at once
 * through the public SendRequest, SendAbsoluteRequest, SendAnalyticsRequest and SplunkLog methods.
 * Update ages waiting requests by Time.deltaTime and dequeues the next one whenever a queue's slot
 * is free. Every send goes through the private SendRequest, and each request's callbacks lead to
 * OnRequestComplete or RetryRequest, which free the queue slot on success or when retries run out.
 * Response times feed a nine-slot latency ring whose median GetCPUTimeBehind refreshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using BestHTTP.Authentication;
using ElreVel.Dbat.Game;
public class ServerTransportBestHTTP : IServerTransport
{
	/// <summary>
	/// Reset rebuilds this list in the order chat, game actions, sync. Lookups scan it by
	/// queueType.
	/// </summary>
	private List<ServerTransportRequestQueue> m_queues;
	private ServerTransportHelper m_helper;
	/// <summary>
	/// Holds the largest send-time delay seen during a retry chain, raised in SendRequest. Each
	/// completed non-secondary response overwrites it.
	/// </summary>
	private double m_lastResponseTimeMilliseconds;
	/// <summary>
	/// Newline-separated retry lines from LogError. It is emptied on the next 200 response, when
	/// retries run out, or when read through GetErrorLog.
	/// </summary>
	private string m_retryLog;
	private double m_lastSuccessfulSyncLocalTime;
	/// <summary>
	/// Ring of the last NUM_LATENCY_POLLS response times in milliseconds. It is written at
	/// m_latencyArrayIndex, which wraps to 0 after the last slot.
	/// </summary>
	private List<double> m_latencyArray;
	private int m_latencyArrayIndex;
	/// <summary>
	/// Only GetCPUTimeBehind recomputes this, so GetMedianLatency returns the value from the last
	/// such call.
	/// </summary>
	private double m_medianTimeBehindMS;
	private static int NUM_LATENCY_POLLS = 9;
	/// <summary>
	/// Integer division gives 9 / 2 = 4, the middle index of a sorted nine-element copy.
	/// </summary>
	private static int NUM_MEDIAN_INDEX = ServerTransportBestHTTP.NUM_LATENCY_POLLS / 2;
	public bool InitTransport(ServerInitValues initValues, Action<TimeoutRequestModel> OnTimeout)
	{
		// The helper must exist before Reset runs, because Reset calls the helper's own Reset.
		this.m_helper = new ServerTransportHelper(initValues, OnTimeout);
		this.m_queues = new List<ServerTransportRequestQueue>();
		this.Reset();
		return true;
	}
	public void CloseTransport()
	{
	}
	/// <summary>
	/// Restores the start state and rebuilds the queue list. It fills the latency ring with 100 ms,
	/// so the median reads 100 before any response arrives.
	/// </summary>
	public void Reset()
	{
		this.m_retryLog = string.Empty;
		this.m_lastResponseTimeMilliseconds = 0.0;
		this.m_lastSuccessfulSyncLocalTime = Main.GetLocalTime();
		this.m_helper.Reset();
		this.m_queues.Clear();
		this.m_queues.Add(ServerTransportRequestQueue.Get(ServerTransportQueueType.CHAT));
		this.m_queues.Add(ServerTransportRequestQueue.Get(ServerTransportQueueType.GAME_ACTIONS));
		this.m_queues.Add(ServerTransportRequestQueue.Get(ServerTransportQueueType.SYNC));
		this.m_latencyArray = new List<double>(ServerTransportBestHTTP.NUM_LATENCY_POLLS);
		for (int i = 0; i < ServerTransportBestHTTP.NUM_LATENCY_POLLS; i++)
		{
			this.m_latencyArray.Add(100.0);
		}
		this.m_latencyArrayIndex = 0;
		this.m_medianTimeBehindMS = 100.0;
	}
	public void Update()
	{
		using (new ScopeProfiler("ServerTransportBestHTTP.Update", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			foreach (ServerTransportRequestQueue current in this.m_queues)
			{
				foreach (ServerTransportData current2 in current.requests)
				{
					// Only waiting requests are aged. The in-flight request has already been
					// dequeued, so its TimeAlive stops growing.
					current2.TimeAlive += Time.deltaTime;
				}
				// A queue sends its next request only after currentRequestInFlight has been
				// cleared. This keeps each queue strictly one at a time and in order.
				if (current.requests.Count > 0 && current.currentRequestInFlight == null)
				{
					using (new ScopeProfiler("ProcessNextQueuedRequest", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
					{
						this.ProcessNextQueuedRequest(current);
					}
				}
			}
		}
	}
	private void ProcessNextQueuedRequest(ServerTransportRequestQueue queue)
	{
		queue.currentRequestInFlight = queue.requests.Dequeue();
		this.SendRequest(queue.currentRequestInFlight);
	}
	public void ClearAuthCache()
	{
		this.m_helper.authHelper.ClearCache();
	}
	public void SyncRequest(ServerTransportData data, ServerCallbacks callbacks)
	{
		this.EnqueueRequest(data, callbacks);
	}
	public void EnqueueRequestAbsolute(ServerTransportData data, ServerCallbacks callbacks)
	{
		// SendRequest then uses data.URL without any prefix and clears the binary formats for
		// absolute paths.
		data.AbsolutePath = true;
		data.callbacks = callbacks;
		// Requests with no queue type go to the game actions queue.
		if (data.QueueType == ServerTransportQueueType.NULL)
		{
			data.QueueType = ServerTransportQueueType.GAME_ACTIONS;
		}
		this.EnqueueRequest(data);
	}
	public void EnqueueRequest(ServerTransportData data, ServerCallbacks callbacks)
	{
		data.callbacks = callbacks;
		// Digest-authenticated requests keep their settings. Others are marked for compression and
		// take Main's binary post and response formats.
		if (data.StringData != null && !data.UsesDigestCredentials)
		{
			data.JSONTextShouldCompress = true;
			data.BinaryDataFormatPost = Main.GetInstance().BinaryDataFormatPost;
			data.BinaryDataFormatResponseRequest = Main.GetInstance().BinaryDataFormatResponseRequest;
		}
		if (data.QueueType == ServerTransportQueueType.NULL)
		{
			data.QueueType = ServerTransportQueueType.GAME_ACTIONS;
		}
		this.EnqueueRequest(data);
	}
	/// <summary>
	/// Stamps creation time and age only while they are still at their -1 markers, so values set by
	/// the caller are kept.
	/// </summary>
	private void EnqueueRequest(ServerTransportData data)
	{
		if (data.TimeCreated == -1.0)
		{
			data.TimeCreated = Main.getUnwarpedTime();
		}
		if (data.TimeAlive == -1f)
		{
			data.TimeAlive = 0f;
		}
		if (data.RequestType == RequestType.NULL)
		{
			DBG.Log("Request type not defined: " + data.URL, DBG.LogSeverity.WARN);
		}
		// Adds the request to every queue of the matching type. If no queue in the list has that
		// type, the request is stored nowhere.
		foreach (ServerTransportRequestQueue current in this.m_queues)
		{
			if (current.queueType == data.QueueType)
			{
				current.requests.Enqueue(data);
			}
		}
	}
	/// <summary>
	/// Builds and sends one BestHTTP request from data. It runs again on the same data object for
	/// queued sends and for every retry.
	/// </summary>
	private void SendRequest(ServerTransportData data)
	{
		if (data.TimeCreated == -1.0)
		{
			data.TimeCreated = Main.getUnwarpedTime();
		}
		if (data.TimeAlive == -1f)
		{
			data.TimeAlive = 0f;
		}
		if (data.RequestType == RequestType.NULL)
		{
			DBG.Log("Request type not defined: " + data.URL, DBG.LogSeverity.WARN);
			// A missing request type is logged, then sent as POST.
			data.RequestType = RequestType.POST;
		}
		if (data.StringData != null && !data.UsesDigestCredentials && !data.IsSplunkLog)
		{
			data.JSONTextShouldCompress = true;
			data.BinaryDataFormatPost = Main.GetInstance().BinaryDataFormatPost;
			data.BinaryDataFormatResponseRequest = Main.GetInstance().BinaryDataFormatResponseRequest;
		}
		string text;
		// Absolute URLs are sent as given and S3 URLs get the S3 prefix; both drop the binary
		// formats set just above. All other URLs get the base URL, which is the server base plus
		// the app prefix.
		if (data.AbsolutePath)
		{
			text = data.URL;
			data.BinaryDataFormatPost = BinaryDataFormat.None;
			data.BinaryDataFormatResponseRequest = BinaryDataFormat.None;
		}
		else if (data.S3)
		{
			text = this.m_helper.s3URL + data.URL;
			data.BinaryDataFormatPost = BinaryDataFormat.None;
			data.BinaryDataFormatResponseRequest = BinaryDataFormat.None;
		}
		else
		{
			text = this.m_helper.baseURL + data.URL;
		}
		// Asks for a binary response by appending bdfrr with the enum's integer value. It uses ?
		// or & depending on whether a query already exists.
		if (data.BinaryDataFormatResponseRequest != BinaryDataFormat.None)
		{
			string text2 = "bdfrr=" + Convert.ToString((int)data.BinaryDataFormatResponseRequest);
			if (!text.Contains("?"))
			{
				text = text + "?" + text2;
			}
			else
			{
				text = text + "&" + text2;
			}
		}
		HTTPRequest hTTPRequest;
		if (data.RequestType == RequestType.POST)
		{
			if (!string.IsNullOrEmpty(data.StringData))
			{
				byte[] array;
				string text3 = string.Empty;
				// PrepareDataToSend may rewrite the URL and returns the body bytes and content
				// type, so the request is created only after it runs.
				this.m_helper.PrepareDataToSend(data, text, out array, out text, out text3);
				hTTPRequest = this.CreateRequest(text, HTTPMethods.Post, data);
				if (string.IsNullOrEmpty(text3))
				{
					hTTPRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
				}
				else
				{
					hTTPRequest.AddHeader("Content-Type", text3);
				}
				hTTPRequest.RawData = array;
			}
			else
			{
				// A POST with null or empty StringData is sent with no body and no content type.
				hTTPRequest = this.CreateRequest(text, HTTPMethods.Post, data);
			}
		}
		else
		{
			hTTPRequest = this.CreateRequest(text, HTTPMethods.Get, data);
		}
		if (data.UsesBasicCredentials)
		{
			hTTPRequest.Credentials = new Credentials(AuthenticationTypes.Basic, data.Username, data.Password);
		}
		if (data.UsesDigestCredentials)
		{
			this.m_helper.authHelper.TryFillAuthHeaderBestHTTP(data, hTTPRequest);
		}
		// RequestStartTime is set once per data object and kept across retries. So num is 0 on a
		// first send; a retry 3.5 s after the start yields 3500 ms and raises the stored value if
		// it was lower.
		if (data.RequestStartTime == -1.0)
		{
			data.RequestStartTime = Main.getUnwarpedTime();
		}
		double num = (Main.getUnwarpedTime() - data.RequestStartTime) * 1000.0;
		if (num > this.m_lastResponseTimeMilliseconds)
		{
			this.m_lastResponseTimeMilliseconds = num;
		}
		hTTPRequest.Send();
	}
	/// <summary>
	/// Sends at once, bypassing the queues, and restarts the retry count. absolutePath can switch
	/// AbsolutePath on but never clears it.
	/// </summary>
	public void SendRequest(ServerTransportData data, ServerCallbacks callbacks, bool s3 = false, bool absolutePath = false)
	{
		data.S3 = s3;
		if (!data.AbsolutePath)
		{
			data.AbsolutePath = absolutePath;
		}
		data.NumRetries = 0;
		data.callbacks = callbacks;
		this.SendRequest(data);
	}
	/// <summary>
	/// Adds device_time for session requests. Completion goes to OnRequestComplete and the second
	/// callback to RetryRequest; both capture data, so the handlers work on the same object.
	/// Timeouts come from data, and caching is off.
	/// </summary>
	private HTTPRequest CreateRequest(string url, HTTPMethods httpMethod, ServerTransportData data)
	{
		if (data.HasSessionParams)
		{
			if (url.Contains("?"))
			{
				url += string.Format("&device_time={0}", Main.getUnwarpedTime());
			}
			else
			{
				url += string.Format("?device_time={0}", Main.getUnwarpedTime());
			}
		}
		return new HTTPRequest(new Uri(url), httpMethod, delegate(HTTPRequest _request, HTTPResponse _response)
		{
			this.OnRequestComplete(data, _request, _response);
		}, delegate(HTTPRequest _request)
		{
			this.RetryRequest(_request, data);
		})
		{
			ConnectTimeout = TimeSpan.FromSeconds((double)data.ServerConnectTimeoutTime),
			Timeout = TimeSpan.FromSeconds((double)data.RequestTimeoutTime),
			DisableCache = true
		};
	}
	/// <summary>
	/// Returns the header's first value. Returns defaultValue when the response, the name, the
	/// entry or its list is missing or empty.
	/// </summary>
	public static string GetHeaderFieldAsString(HTTPResponse responseIn, string fieldNameIn, string defaultValue = "")
	{
		if (responseIn == null)
		{
			return defaultValue;
		}
		if (fieldNameIn == null)
		{
			return defaultValue;
		}
		Dictionary<string, List<string>> headers = responseIn.Headers;
		if (!headers.ContainsKey(fieldNameIn))
		{
			return defaultValue;
		}
		List<string> list = headers[fieldNameIn];
		if (list == null)
		{
			return defaultValue;
		}
		if (list.Count < 1)
		{
			return defaultValue;
		}
		return Convert.ToString(list[0]);
	}
	public static int GetHeaderFieldAsInteger(HTTPResponse responseIn, string fieldNameIn, int defaultValue = 0)
	{
		int result = defaultValue;
		// The fallback is the default's own string form, so a missing header parses back to
		// defaultValue. Text such as "12a", or a number beyond the int range, makes
		// Convert.ToInt32 throw and also yields defaultValue.
		string headerFieldAsString = ServerTransportBestHTTP.GetHeaderFieldAsString(responseIn, fieldNameIn, defaultValue.ToString());
		try
		{
			result = Convert.ToInt32(headerFieldAsString);
		}
		catch (Exception)
		{
			result = defaultValue;
		}
		return result;
	}
	private void OnRequestComplete(ServerTransportData data, HTTPRequest request, HTTPResponse response)
	{
		// Counts seconds since the first send of this data, so a retried request reports the whole
		// span, waits included.
		double num = Main.getUnwarpedTime() - data.RequestStartTime;
		switch (data.QueueType)
		{
		case ServerTransportQueueType.NULL:
			Dbat.LogStat<double>("otherResponseTime", num);
			break;
		case ServerTransportQueueType.GAME_ACTIONS:
			Dbat.LogStat<double>("gameResponseTime", num);
			break;
		case ServerTransportQueueType.SYNC:
			Dbat.LogStat<double>("syncResponseTime", num);
			break;
		case ServerTransportQueueType.CHAT:
			Dbat.LogStat<double>("chatResponseTime", num);
			break;
		}
		// Secondary requests are still logged as stats but stay out of the latency ring.
		if (!data.IsSecondaryCommunication)
		{
			this.UpdateResponseTime(num * 1000.0);
		}
		// Any 200 counts as success. The retry log is sent first when retry logging is on, then
		// cleared.
		if (response.StatusCode == 200)
		{
			data.Success = true;
			if (!string.IsNullOrEmpty(this.m_retryLog))
			{
				if (GlobalVars.SPLUNK_RETRY_LOGS)
				{
					Util.ForceSplunkLog(this.m_retryLog, false, DBG.LogSeverity.SEVERE);
				}
				this.m_retryLog = string.Empty;
			}
			// Log and analytics requests stop here with only Success set. For all others the queue
			// slot is freed and the body is decoded.
			if (!data.IsSplunkLog && !data.IsAnalyticsRequest)
			{
				if (data.QueueType == ServerTransportQueueType.SYNC)
				{
					this.m_lastSuccessfulSyncLocalTime = Main.GetLocalTime();
				}
				foreach (ServerTransportRequestQueue current in this.m_queues)
				{
					// Clearing the slot lets the next Update send this queue's next request.
					if (current.currentRequestInFlight == data)
					{
						current.currentRequestInFlight = null;
					}
				}
				BinaryDataFormat binaryDataFormat = BinaryDataFormat.None;
				// The content type, compared case-insensitively, picks how the body bytes become
				// JSON text. Any other type falls back to DataAsText.
				string headerFieldAsString = ServerTransportBestHTTP.GetHeaderFieldAsString(response, "content-type", string.Empty);
				if (string.Compare(headerFieldAsString, "application/octet-stream-lanratra-json", true) == 0)
				{
					binaryDataFormat = BinaryDataFormat.Json;
				}
				else if (string.Compare(headerFieldAsString, "application/octet-stream-lanratra-json-gzip-base64", true) == 0)
				{
					binaryDataFormat = BinaryDataFormat.JsonGZipBase64;
				}
				else if (string.Compare(headerFieldAsString, "application/octet-stream-lanratra-json-gzip", true) == 0)
				{
					binaryDataFormat = BinaryDataFormat.JsonGZip;
				}
				if (binaryDataFormat != BinaryDataFormat.None)
				{
					data.StringData = string.Empty;
					byte[] input = null;
					switch (binaryDataFormat)
					{
					case BinaryDataFormat.Json:
						using (new ScopeProfiler("BIN: JsonAsBinary --> Json", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							data.StringData = LANRATRAUtil.ConvertByteArrayToUTF8String(response.Data, 0, response.Data.Length);
						}
						break;
					case BinaryDataFormat.JsonGZipBase64:
						using (new ScopeProfiler("BIN: JsonGZipBase64 --> Json", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							// This body is UTF-8 base64 text, so it is decoded to bytes,
							// gunzipped, then read as UTF-8.
							string s = LANRATRAUtil.ConvertByteArrayToUTF8String(response.Data, 0, response.Data.Length);
							byte[] array = Convert.FromBase64String(s);
							byte[] array2 = Util.DecompressGZIP(array);
							data.StringData = LANRATRAUtil.ConvertByteArrayToUTF8String(array2, 0, array2.Length);
						}
						break;
					case BinaryDataFormat.JsonGZip:
						using (new ScopeProfiler("BIN: JsonGZip --> Json", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							input = Util.DecompressGZIP(response.Data);
							data.StringData = LANRATRAUtil.ConvertByteArrayToUTF8String(input, 0, input.Length);
						}
						break;
					}
				}
				else
				{
					data.StringData = response.DataAsText;
				}
				int num2 = 0;
				// The helper may replace StringData with expanded xo data. Callbacks run only when
				// it reports no maintenance, and the notification callback is optional.
				if (!this.m_helper.CheckForServerMaintenanceAndDecompressData(data, out num2))
				{
					data.callbacks.dataReturnedCallback(data);
					if (data.callbacks.serverNotificationCallback != null)
					{
						data.callbacks.serverNotificationCallback();
					}
				}
			}
		}
		else if (response.StatusCode == 401)
		{
			// A 401 triggers a fresh send with a new digest header. The server's challenge to a
			// request sent without one is answered at once; a request whose header was refused
			// goes through the retry path, so repeated 401s are delayed and count against the
			// retry limit.
			this.m_helper.authHelper.GenerateAuthHeaderBestHTTP(data.Username, response);
			if (request.HasHeader("Authorization"))
			{
				this.RetryRequest(request, data);
			}
			else
			{
				this.SendRequest(data);
			}
		}
		else
		{
			// Every other status code goes through the retry path.
			this.RetryRequest(request, data);
		}
	}
	public string GetErrorLog()
	{
		// Reading the log clears it, so each retry line is returned only once.
		string retryLog = this.m_retryLog;
		this.m_retryLog = string.Empty;
		return retryLog;
	}
	public string GetErrorType()
	{
		return "besthttp";
	}
	/// <summary>
	/// Joins the exception's text with each inner exception's text, outermost first, separated by
	/// "\nInner\n".
	/// </summary>
	private static string GetExceptionString(Exception ex)
	{
		string text = ex.ToString();
		ex = ex.InnerException;
		if (ex != null)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(text);
			while (ex != null)
			{
				stringBuilder.Append("\nInner\n");
				stringBuilder.Append(ex.ToString());
				ex = ex.InnerException;
			}
			return stringBuilder.ToString();
		}
		return text;
	}
	private void RetryRequest(HTTPRequest request, ServerTransportData data)
	{
		// Retries while under MaxRetries, or without limit when RetryForever is set. With
		// RampingRetryTime the wait starts at REQUEST_RETRY_TIME and grows by 5 s per retry,
		// capped at 60 s. With a 2 s base the waits are 2, 7, 12 … 57, 60, 60.
		if (data.RetryForever || data.NumRetries < data.MaxRetries)
		{
			if (data.OnRetry != null)
			{
				data.OnRetry();
			}
			float num = GlobalVars.REQUEST_RETRY_TIME;
			if (data.RampingRetryTime)
			{
				if (data.lastRetryTime == 0f)
				{
					data.lastRetryTime += GlobalVars.REQUEST_RETRY_TIME;
				}
				else
				{
					data.lastRetryTime += 5f;
				}
				num = Mathf.Min(data.lastRetryTime, 60f);
			}
			// NumRetries rises only when the delayed send fires. LogError runs after that send and
			// records the new attempt number.
			Util.WaitSeconds(Main.GetInstance().initCoroutines, num, delegate
			{
				data.NumRetries++;
				this.SendRequest(data);
				this.LogError(request, data);
			}, "RetryingRequest");
		}
		else
		{
			// Once retries run out, the log is flushed and the request's queue slot is freed, so
			// the queue can move on.
			data.OnRetryFailed();
			if (GlobalVars.SPLUNK_RETRY_LOGS)
			{
				Util.ForceSplunkLog("max_retries_reached retrylog=" + this.m_retryLog, false, DBG.LogSeverity.SEVERE);
			}
			this.m_retryLog = string.Empty;
			foreach (ServerTransportRequestQueue current in Extensions._foreach<ServerTransportRequestQueue>(this.m_queues))
			{
				if (current.currentRequestInFlight == data)
				{
					current.currentRequestInFlight = null;
				}
			}
		}
	}
	private void LogError(HTTPRequest request, ServerTransportData data)
	{
		// Records a line only when retry logging is on. The line holds the request state, the
		// attempt count and the relative URL.
		if (GlobalVars.SPLUNK_RETRY_LOGS)
		{
			string str = string.Concat(new string[]
			{
				"retry:  req state: ",
				request.State.ToString(),
				" attempt: ",
				data.NumRetries.ToString(),
				" url: ",
				data.URL
			});
			this.m_retryLog = this.m_retryLog + str + "\n";
		}
	}
	public void SetDataReceivedCallback(ServerCallbacks callback)
	{
		Debug.Log("Set data received callback");
	}
	public void SendAbsoluteRequest(ServerTransportData data, ServerCallbacks callbacks)
	{
		data.AbsolutePath = true;
		data.callbacks = callbacks;
		this.SendRequest(data);
	}
	/// <summary>
	/// Analytics hits are GET requests to a full URL with no device_time, sent outside the queues.
	/// On a 200 they get only Success set.
	/// </summary>
	public void SendAnalyticsRequest(ServerTransportData data, ServerCallbacks callbacks)
	{
		data.RequestType = RequestType.GET;
		data.callbacks = callbacks;
		data.S3 = false;
		data.AbsolutePath = true;
		data.IsAnalyticsRequest = true;
		data.HasSessionParams = false;
		this.SendRequest(data);
	}
	/// <summary>
	/// Sends log text uncompressed to a full URL. IsSplunkLog stops SendRequest from turning
	/// compression back on. No callbacks are set, because completed log requests run none.
	/// </summary>
	public void SplunkLog(ServerTransportData data, ServerCallbacks callbacks)
	{
		data.JSONTextShouldCompress = false;
		data.BinaryDataFormatPost = BinaryDataFormat.None;
		data.BinaryDataFormatResponseRequest = BinaryDataFormat.None;
		data.RequestType = RequestType.POST;
		data.AbsolutePath = true;
		data.IsSplunkLog = true;
		this.SendRequest(data);
	}
	/// <summary>
	/// Returns, in seconds, the age of the oldest waiting game action. The in-flight request is not
	/// counted, and an empty queue gives 0.
	/// </summary>
	public float GetWallTimeBehind()
	{
		double num = 0.0;
		foreach (ServerTransportRequestQueue current in this.m_queues)
		{
			if (current.queueType == ServerTransportQueueType.GAME_ACTIONS)
			{
				foreach (ServerTransportData current2 in current.requests)
				{
					double num2 = Main.getUnwarpedTime() - current2.TimeCreated;
					if (num2 > num)
					{
						num = num2;
					}
				}
			}
		}
		return (float)num;
	}
	/// <summary>
	/// Returns the largest TimeCreated among waiting requests of that type, which is the newest
	/// request's creation time. Returns 0 when none wait or no queue has that type.
	/// </summary>
	public double GetAgeOfQueue(ServerTransportQueueType type)
	{
		double num = 0.0;
		foreach (ServerTransportRequestQueue current in this.m_queues)
		{
			if (current.queueType == type)
			{
				foreach (ServerTransportData current2 in current.requests)
				{
					if (current2.TimeCreated > num)
					{
						num = current2.TimeCreated;
					}
				}
				break;
			}
		}
		return num;
	}
	/// <summary>
	/// Scans TimeAlive the way GetWallTimeBehind scans creation times. As a side effect it
	/// refreshes the median from a sorted copy, leaving the ring's order intact.
	/// </summary>
	public float GetCPUTimeBehind()
	{
		double num = 0.0;
		foreach (ServerTransportRequestQueue current in this.m_queues)
		{
			if (current.queueType == ServerTransportQueueType.GAME_ACTIONS)
			{
				foreach (ServerTransportData current2 in current.requests)
				{
					double timeAlive = (double)current2.TimeAlive;
					if (timeAlive > num)
					{
						num = timeAlive;
					}
				}
			}
		}
		List<double> list = new List<double>(this.m_latencyArray);
		list.Sort();
		this.m_medianTimeBehindMS = list[ServerTransportBestHTTP.NUM_MEDIAN_INDEX];
		return (float)num;
	}
	/// <summary>
	/// Seconds of local time since the last successful sync response, or since Reset if there has
	/// been none.
	/// </summary>
	public float GetSyncDelta()
	{
		return (float)(Main.GetLocalTime() - this.m_lastSuccessfulSyncLocalTime);
	}
	public int GetQueueSize()
	{
		return this.GetQueueSize(ServerTransportQueueType.GAME_ACTIONS);
	}
	/// <summary>
	/// Counts the waiting requests only, not the in-flight one; a missing type gives 0.
	/// </summary>
	public int GetQueueSize(ServerTransportQueueType type)
	{
		foreach (ServerTransportRequestQueue current in this.m_queues)
		{
			if (current.queueType == type)
			{
				return current.requests.Count;
			}
		}
		return 0;
	}
	public int GetLastResponseTimeMilliseconds()
	{
		return (int)this.m_lastResponseTimeMilliseconds;
	}
	private void UpdateResponseTime(double timeMS)
	{
		// Writes over the oldest slot; after slot 8 the index wraps to 0.
		this.m_lastResponseTimeMilliseconds = timeMS;
		this.m_latencyArray[this.m_latencyArrayIndex] = this.m_lastResponseTimeMilliseconds;
		this.m_latencyArrayIndex = (this.m_latencyArrayIndex + 1) % ServerTransportBestHTTP.NUM_LATENCY_POLLS;
	}
	public double GetMedianLatency()
	{
		return this.m_medianTimeBehindMS;
	}
}
