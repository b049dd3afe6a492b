/*
 * Holds the server URLs and the auth helper for the transport, and shapes request and response
 * bodies. PrepareDataToSend turns StringData into body bytes, a content type and a possibly
 * rewritten URL. It uses either a binary format or, for mid-sized text, gzip and base64 under a
 * data= field with the xo URL flag. CheckForServerMaintenanceAndDecompressData handles each
 * successful response body: it either shows the maintenance screen for status 506 or expands
 * xo-compressed data back into JSON. The serverMaintenance flag it sets stays on until Reset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
public class ServerTransportHelper
{
	/// <summary>
	/// This prefix is stripped before binary encoding and put back in front of xo-compressed text.
	/// </summary>
	public const string DATA_PREFIX_STRING = "data=";
	public const string HEADER_CONTENT_TYPE = "Content-Type";
	public const string CONTENT_TYPE_X_WWW_FORM_URLENCODED = "application/x-www-form-urlencoded;charset=utf-8";
	public const string CONTENT_TYPE_LANRATRA_JSON = "application/octet-stream-lanratra-json";
	public const string CONTENT_TYPE_LANRATRA_JSON_GZIP_BASE64 = "application/octet-stream-lanratra-json-gzip-base64";
	public const string CONTENT_TYPE_LANRATRA_JSON_GZIP = "application/octet-stream-lanratra-json-gzip";
	public const string CONTENT_TYPE_OCTET_STREAM = "application/octet-stream";
	public const string HEADER_CONTENT_TYPE_X_WWW_FORM_URLENCODED = "Content-Type: application/x-www-form-urlencoded;charset=utf-8";
	public const string HEADER_CONTENT_TYPE_LANRATRA_JSON = "Content-Type: application/octet-stream-lanratra-json";
	public const string HEADER_CONTENT_TYPE_LANRATRA_JSON_GZIP_BASE64 = "Content-Type: application/octet-stream-lanratra-json-gzip-base64";
	public const string HEADER_CONTENT_TYPE_LANRATRA_JSON_GZIP = "Content-Type: application/octet-stream-lanratra-json-gzip";
	public const string HEADER_CONTENT_TYPE_OCTET_STREAM = "Content-Type: application/octet-stream";
	/// <summary>
	/// Serves as both the URL flag and the response key that mark gzip-plus-base64 bodies.
	/// </summary>
	public const string URL_PARAM_FOR_COMPRESSED_TEXT = "xo";
	public const bool ZIP_ENABLED = true;
	public Action<TimeoutRequestModel> OnTimeout;
	public string baseURL;
	public string s3URL;
	public PostAuthFunc postAuthFunc;
	public HTTPAuthHelper authHelper;
	public bool serverMaintenance;
	public ServerTransportHelper(ServerInitValues initValues, Action<TimeoutRequestModel> OnTimeout)
	{
		this.OnTimeout = OnTimeout;
		// The two parts are joined directly, so any separating slash must come from one of the
		// values.
		this.baseURL = initValues.baseURL + initValues.appURLPrefix;
		this.s3URL = initValues.s3URL;
		this.authHelper = new HTTPAuthHelper();
		this.postAuthFunc = initValues.auth_func;
	}
	public void Reset()
	{
		this.serverMaintenance = false;
	}
	/// <summary>
	/// Drops one leading data=, so "data={...}" becomes "{...}". Other strings are returned
	/// unchanged.
	/// </summary>
	private static string GetDataString(string stringIn)
	{
		string text = stringIn;
		if (text.StartsWith("data="))
		{
			text = text.Substring("data=".Length);
		}
		return text;
	}
	private static bool ShouldDataBeCompressed(ServerTransportData data, byte[] sourceBytesToSend)
	{
		int num = sourceBytesToSend.Length;
		int network_MinPOSTDataCompressionSize = GlobalVars.Network_MinPOSTDataCompressionSize;
		int network_MaxPOSTDataCompressionSize = GlobalVars.Network_MaxPOSTDataCompressionSize;
		// Compression applies only when the request allows it and the length lies strictly between
		// the two global limits. A length equal to either limit is sent uncompressed.
		return data.JSONTextShouldCompress && num > network_MinPOSTDataCompressionSize && num < network_MaxPOSTDataCompressionSize;
	}
	public void PrepareDataToSend(ServerTransportData data, string sourceUrl, out byte[] dataToSend, out string urlToSend, out string contentTypeString)
	{
		using (new SetLibGCDivisorScope(GlobalVars.LIB_GC_DIVISOR_SAVE_MEMORY, GlobalVars.LIB_GC_DIVISOR_DEFAULT))
		{
			string text = "application/x-www-form-urlencoded;charset=utf-8";
			urlToSend = sourceUrl;
			byte[] array = LANRATRAUtil.ConvertUTF8StringToByteArray(data.StringData);
			if (this.postAuthFunc != null)
			{
				// The auth function sees the bytes of the full StringData, before any conversion,
				// and its result replaces the URL.
				urlToSend = this.postAuthFunc(sourceUrl, data, array);
			}
			dataToSend = array;
			// When a binary format is set, the xo text compression below is skipped.
			if (data.BinaryDataFormatPost != BinaryDataFormat.None)
			{
				using (new ScopeProfiler("BinaryFormPostData", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					string dataString = ServerTransportHelper.GetDataString(data.StringData);
					switch (data.BinaryDataFormatPost)
					{
					case BinaryDataFormat.None:
						break;
					case BinaryDataFormat.Json:
						using (new ScopeProfiler("JsonText --> JsonBinary", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							dataToSend = LANRATRAUtil.ConvertUTF8StringToByteArray(dataString);
						}
						break;
					case BinaryDataFormat.JsonGZipBase64:
						using (new ScopeProfiler("JsonText --> JsonGZipBase64", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							byte[] array2 = LANRATRAUtil.ConvertUTF8StringToByteArray(dataString);
							byte[] inArray = Util.CompressGZIP(array2);
							string s = Convert.ToBase64String(inArray);
							dataToSend = LANRATRAUtil.ConvertUTF8StringToByteArray(s);
						}
						break;
					case BinaryDataFormat.JsonGZip:
						using (new ScopeProfiler("JsonText --> JsonGZip", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							dataToSend = Util.CompressGZIP(LANRATRAUtil.ConvertUTF8StringToByteArray(dataString));
						}
						break;
					}
					// The returned content type is the bare value, without the "Content-Type: "
					// prefix, and is used as the header value.
					switch (data.BinaryDataFormatPost)
					{
					case BinaryDataFormat.Json:
						text = "application/octet-stream-lanratra-json";
						break;
					case BinaryDataFormat.JsonGZipBase64:
						text = "application/octet-stream-lanratra-json-gzip-base64";
						break;
					case BinaryDataFormat.JsonGZip:
						text = "application/octet-stream-lanratra-json-gzip";
						break;
					default:
						// Any format value other than the three handled ones throws.
						throw new Exception("Unsupported binary data format encountered!" + data.BinaryDataFormatPost);
					}
				}
			}
			// The size test uses the whole StringData, data= prefix included. The result is
			// URL-escaped and put back under data=, so the body keeps the form content type.
			if (data.BinaryDataFormatPost == BinaryDataFormat.None && ServerTransportHelper.ShouldDataBeCompressed(data, array))
			{
				using (new ScopeProfiler("Outgoing XO (GZIP+BASE64)", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					byte[] input = Util.CompressGZIP(array);
					string text2 = Convert.ToBase64String(input);
					text2 = WWW.EscapeURL(text2);
					text2 = "data=" + text2;
					dataToSend = LANRATRAUtil.ConvertUTF8StringToByteArray(text2);
				}
				if (!urlToSend.Contains("?"))
				{
					urlToSend += "?xo";
				}
				else
				{
					urlToSend += "&xo";
				}
			}
			contentTypeString = text;
		}
	}
	/// <summary>
	/// Returns true only for a maintenance reply; every other path returns false. A body that is
	/// empty or doesn't start with '{' is left untouched. uncompressedSize stays the text length
	/// unless xo data is expanded.
	/// </summary>
	public bool CheckForServerMaintenanceAndDecompressData(ServerTransportData data, out int uncompressedSize)
	{
		string stringData = data.StringData;
		uncompressedSize = data.StringData.Length;
		if (stringData.Length == 0)
		{
			return false;
		}
		if (stringData[0] != '{')
		{
			return false;
		}
		using (new SetLibGCDivisorScope(GlobalVars.LIB_GC_DIVISOR_SAVE_MEMORY, GlobalVars.LIB_GC_DIVISOR_DEFAULT))
		{
			try
			{
				object obj = (!string.IsNullOrEmpty(stringData)) ? Util.JsonDeserialize<object>(stringData) : null;
				Dictionary<string, object> dictionary = null;
				if (obj != null && obj is Dictionary<string, object>)
				{
					dictionary = ((Dictionary<string, object>)obj);
				}
				if (dictionary != null)
				{
					object obj2;
					dictionary.TryGetValue("status_code", out obj2);
					if (obj2 != null)
					{
						int num = -1;
						if (obj2 is int)
						{
							num = (int)obj2;
						}
						else
						{
							// A string status is parsed, and num becomes 0 if parsing fails. A
							// value of any other type fails the string cast and lands in the catch
							// below.
							int.TryParse((string)obj2, out num);
						}
						if (num == 506)
						{
							this.serverMaintenance = true;
							string message = null;
							if (dictionary != null)
							{
								bool flag = false;
								object obj3 = null;
								dictionary.TryGetValue("time", out obj3);
								if (obj3 != null)
								{
									DateTime time;
									if (DateTime.TryParse(obj3.ToString(), out time))
									{
										// The time is read as UTC and shown as local short time
										// inside the localized message. If the time is missing or
										// unparseable, the body's message field is used instead,
										// which may leave the message null.
										time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
										DateTime dateTime = time.ToLocalTime();
										string withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc("server_maintenance_message");
										message = string.Format(withLoc, dateTime.ToShortTimeString());
									}
									else
									{
										flag = true;
									}
								}
								else
								{
									flag = true;
								}
								if (flag)
								{
									object obj4 = null;
									dictionary.TryGetValue("message", out obj4);
									message = ((obj4 == null) ? null : obj4.ToString());
								}
							}
							Main.GetInstance().ShowServerMaintenanceScreen(message);
							return true;
						}
					}
					if (dictionary.ContainsKey("xo"))
					{
						using (new ScopeProfiler("Incoming XO (GZIP+BASE64)", ProfileCategory.Binary, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
						{
							using (new PrintProfileScope("DecompressServerData"))
							{
								object obj5;
								dictionary.TryGetValue("data", out obj5);
								if (obj5 != null)
								{
									byte[] array = Convert.FromBase64String((string)obj5);
									byte[] array2 = Util.DecompressGZIP(array);
									DBG.Log(string.Concat(new object[]
									{
										"[Server] Compressed Data, Decoded size: ",
										array.Length,
										", Decompressed size: ",
										array2.Length
									}));
									uncompressedSize = array2.Length;
									string newValue = Encoding.UTF8.GetString(array2);
									string guid = "6a94da7b-943c-4f6d-b6a1-f1621d10eaf1";
									// The data entry is set to this marker and the dictionary is
									// re-serialized. The quoted marker is then replaced by the
									// decompressed text, so that JSON lands unescaped in the data
									// field.
									dictionary["data"] = guid;
									string text = Util.JsonSerialize(dictionary, 25);
									data.StringData = text.Replace('"' + guid + '"', newValue);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// After logging, the method returns false, so callbacks still run with StringData
				// unchanged.
				DBG.Log("Exception: " + ex.Message, DBG.LogSeverity.ERROR);
				Util.ForceSplunkLog(ex.Message, false, DBG.LogSeverity.SEVERE);
			}
		}
		return false;
	}
	public bool CheckForServerMaintenanceAndDecompressData(ServerTransportData data)
	{
		int num = 0;
		return this.CheckForServerMaintenanceAndDecompressData(data, out num);
	}
}
