/*
 * Adds Basic or Digest Authorization headers to outgoing requests of two HTTP request types, using
 * a cache of auth data for each account. The first TryFill call for an account only creates an
 * invalid entry and sends no header. Passing a response that carries WWW-Authenticate to the
 * matching GenerateAuthHeader method marks the entry valid: Digest when a nonce is present,
 * otherwise Basic. Later TryFill calls build the header through GetDigestHeader. ClearCache drops
 * every entry, so each account starts over.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class HTTPAuthHelper
{
	private enum AuthType
	{
		Basic,
		Digest
	}

	private class AuthData
	{
		public bool valid;
		public HTTPAuthHelper.AuthType authType;
		public string username;
		public string password;
		public string realm;
		public string nonce;
		public string qop;
		public string cnonce;
		public DateTime cnonceDate;
		/// <summary>
		/// Request counter sent as nc. It is reset to 0 on each challenge and increased before each
		/// Digest header, so the first header sends 00000001.
		/// </summary>
		public int nc;
	}

	public string serverHostname;
	public string appId;
	/// <summary>
	/// Keyed by account username. GenerateAuthHeader looks the account up with the indexer, so
	/// TryFill must have run for that account first or the lookup throws.
	/// </summary>
	private Dictionary<string, HTTPAuthHelper.AuthData> m_authInfo;
	private System.Security.Cryptography.MD5 m_md5;

	public HTTPAuthHelper()
	{
		this.m_authInfo = new Dictionary<string, HTTPAuthHelper.AuthData>();
		this.m_md5 = System.Security.Cryptography.MD5.Create();
	}

	public void ClearCache()
	{
		this.m_authInfo.Clear();
	}

	private static int SecureRandomRange(int minValue, int maxValue)
	{
		byte[] buffer = new byte[4];
		using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
		{
			rng.GetBytes(buffer);
		}
		uint value = BitConverter.ToUInt32(buffer, 0);
		// The result lies in [minValue, maxValue): for 123400 and 9999999 it is at least 123400
		// and at most 9999998. maxValue must differ from minValue, because a zero range divides by
		// zero.
		return minValue + (int)(value % (uint)(maxValue - minValue));
	}

	public void GenerateAuthHeaderBestHTTP(string account, BestHTTP.HTTPResponse response)
	{
		HTTPAuthHelper.AuthData authData = this.m_authInfo[account];
		authData.authType = HTTPAuthHelper.AuthType.Basic;
		string firstHeaderValue = response.GetFirstHeaderValue("WWW-Authenticate");
		// Realm is read for both schemes. Only a non-empty nonce switches the entry to Digest,
		// which then reads qop, resets the counter and draws a new cnonce.
		authData.realm = this.GrabHeaderVar("realm", firstHeaderValue);
		authData.nonce = this.GrabHeaderVar("nonce", firstHeaderValue);
		if (!string.IsNullOrEmpty(authData.nonce))
		{
			authData.authType = HTTPAuthHelper.AuthType.Digest;
			authData.qop = this.GrabHeaderVar("qop", firstHeaderValue);
			authData.nc = 0;
			authData.cnonce = HTTPAuthHelper.SecureRandomRange(123400, 9999999).ToString();
			// Start time of this cnonce. Once it is an hour old, TryFill stops adding a Digest
			// header until a new challenge is handled.
			authData.cnonceDate = System.DateTime.Now;
		}
		authData.valid = true;
		this.m_authInfo[account] = authData;
	}

	public void GenerateAuthHeader(string account, HTTP.Response response)
	{
		HTTPAuthHelper.AuthData authData = this.m_authInfo[account];
		authData.authType = HTTPAuthHelper.AuthType.Basic;
		string text = response.headers.Get("WWW-Authenticate");
		authData.realm = this.GrabHeaderVar("realm", text);
		authData.nonce = this.GrabHeaderVar("nonce", text);
		if (!string.IsNullOrEmpty(authData.nonce))
		{
			authData.authType = HTTPAuthHelper.AuthType.Digest;
			authData.qop = this.GrabHeaderVar("qop", text);
			authData.nc = 0;
			authData.cnonce = HTTPAuthHelper.SecureRandomRange(123400, 9999999).ToString();
			authData.cnonceDate = System.DateTime.Now;
		}
		authData.valid = true;
		this.m_authInfo[account] = authData;
	}

	public void TryFillAuthHeaderBestHTTP(ServerTransportData data, BestHTTP.HTTPRequest req)
	{
		string username = data.Username;
		string password = data.Password;
		// ExtraData must hold the request URI string, which goes into both the hashed method:uri
		// value and the uri field of the header.
		string uri = (string)data.ExtraData;
		bool flag = !string.IsNullOrEmpty(data.HTTPVerb);
		// GET by default, POST for POST requests, and any non-empty HTTPVerb overrides both.
		string method = "GET";
		if (data.RequestType == RequestType.POST)
		{
			method = "POST";
		}
		if (flag)
		{
			method = data.HTTPVerb;
		}
		if (!this.m_authInfo.ContainsKey(username))
		{
			HTTPAuthHelper.AuthData authData = new HTTPAuthHelper.AuthData();
			authData.username = username;
			authData.password = password;
			authData.valid = false;
			this.m_authInfo[username] = authData;
		}
		HTTPAuthHelper.AuthData authData2 = this.m_authInfo[username];
		// Updated on every call, so later headers use the latest password even for an existing
		// entry.
		authData2.password = password;
		if (!authData2.valid)
		{
			return;
		}
		if (authData2.authType == HTTPAuthHelper.AuthType.Digest)
		{
			if (!string.IsNullOrEmpty(authData2.cnonce))
			{
				// A Digest entry with no cnonce, or with one an hour old or more, gets no header
				// at all.
				if (System.DateTime.Now.Subtract(authData2.cnonceDate).TotalHours < 1.0)
				{
					string digestHeader = this.GetDigestHeader(authData2, uri, method);
					req.SetHeader("Authorization", digestHeader);
				}
			}
		}
		else
		{
			string digestHeader2 = this.GetDigestHeader(authData2, uri, method);
			req.SetHeader("Authorization", digestHeader2);
		}
	}

	public void TryFillAuthHeader(string user, string pw, string uri, string method, HTTP.Request req)
	{
		if (!this.m_authInfo.ContainsKey(user))
		{
			HTTPAuthHelper.AuthData authData = new HTTPAuthHelper.AuthData();
			this.m_authInfo[user] = authData;
			authData.username = user;
			authData.password = pw;
			authData.valid = false;
		}
		UnityEngine.Debug.Log(" FILL HEADER UNIWEB1 : " + user);
		HTTPAuthHelper.AuthData authData2 = this.m_authInfo[user];
		authData2.password = pw;
		if (!authData2.valid)
		{
			return;
		}
		UnityEngine.Debug.Log(" FILL HEADER UNIWEB2 : " + user);
		if (authData2.authType == HTTPAuthHelper.AuthType.Digest)
		{
			if (!string.IsNullOrEmpty(authData2.cnonce))
			{
				if (System.DateTime.Now.Subtract(authData2.cnonceDate).TotalHours < 1.0)
				{
					string digestHeader = this.GetDigestHeader(authData2, uri, method);
					req.headers.Set("Authorization", digestHeader);
				}
			}
		}
		else
		{
			string digestHeader2 = this.GetDigestHeader(authData2, uri, method);
			req.headers.Set("Authorization", digestHeader2);
		}
	}

	private string CalculateMd5Hash(string input)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(input);
		byte[] array = this.m_md5.ComputeHash(bytes);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < array.Length; i++)
		{
			byte b = array[i];
			stringBuilder.Append(b.ToString("x2"));
		}
		return stringBuilder.ToString();
	}

	private string GrabHeaderVar(string varName, string header)
	{
		// Matches only quoted values, so nonce="abc" returns abc. An unquoted value such as
		// qop=auth returns the empty string, as does a missing variable. varName is placed into
		// the pattern unescaped.
		Regex regex = new Regex(string.Format("{0}=\"([^\"]*)\"", varName));
		Match match = regex.Match(header);
		if (match.Success)
		{
			return match.Groups[1].Value;
		}
		return string.Empty;
	}

	private string GetDigestHeader(HTTPAuthHelper.AuthData authdata, string dir, string method)
	{
		if (authdata.authType == HTTPAuthHelper.AuthType.Digest)
		{
			authdata.nc++;
			string input = string.Format("{0}:{1}:{2}", authdata.username, authdata.realm, authdata.password);
			string str = this.CalculateMd5Hash(string.Format("{0}:{1}", method, dir));
			string text = this.CalculateMd5Hash(input);
			// The response is MD5 of HA1:nonce:nc:cnonce:qop:HA2, where HA1 hashes
			// username:realm:password and HA2 hashes method:uri. nc is padded to eight digits, so
			// 5 becomes 00000005.
			string input2 = string.Format("{0}:{1}:{2:00000000}:{3}:{4}:{5}", new object[]
			{
				text,
				authdata.nonce,
				authdata.nc,
				authdata.cnonce,
				authdata.qop,
				str
			});
			string arg = this.CalculateMd5Hash(input2);
			return string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", algorithm=MD5, response=\"{4}\", qop={5}, nc={6:00000000}, cnonce=\"{7}\"", new object[]
			{
				authdata.username,
				authdata.realm,
				authdata.nonce,
				dir,
				arg,
				authdata.qop,
				authdata.nc,
				authdata.cnonce
			});
		}
		// Basic scheme: the word Basic followed by the Base64 of the ASCII bytes of
		// username:password.
		string s = string.Format("{0}:{1}", authdata.username, authdata.password);
		string text2 = Convert.ToBase64String(Encoding.ASCII.GetBytes(s));
		string text3 = string.Format("Basic {0}", text2);
		UnityEngine.Debug.Log("Basic auth user: " + authdata.username);
		return text3;
	}
}
