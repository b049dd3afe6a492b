// Stand-in for the BestHTTP plug-in: the response of a request, with its headers, body and streamed fragments.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		public int StatusCode { get; private set; }

		/// <summary>
		/// Header names are kept in lower case, as the plug-in does; lookups ignore case.
		/// </summary>
		public Dictionary<string, List<string>> Headers { get; private set; }

		/// <summary>
		/// The whole body; null for a streamed request.
		/// </summary>
		public byte[] Data { get; internal set; }

		public bool IsStreamingFinished { get; internal set; }

		private string m_dataAsText;
		private List<byte[]> m_fragments = new List<byte[]>();

		public string DataAsText
		{
			get
			{
				if (Data == null)
					return string.Empty;
				return m_dataAsText ?? (m_dataAsText = Encoding.UTF8.GetString(Data));
			}
		}

		internal HTTPResponse()
		{
			Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		}

		internal void SetHeaders(HttpResponseMessage reply)
		{
			StatusCode = (int)reply.StatusCode;
			foreach (KeyValuePair<string, IEnumerable<string>> h in reply.Headers)
				AddHeader(h.Key, h.Value);
			foreach (KeyValuePair<string, IEnumerable<string>> h in reply.Content.Headers)
				AddHeader(h.Key, h.Value);
		}

		private void AddHeader(string name, IEnumerable<string> values)
		{
			List<string> list;
			string key = name.ToLowerInvariant();
			if (!Headers.TryGetValue(key, out list))
				Headers[key] = list = new List<string>();
			list.AddRange(values);
		}

		public string GetFirstHeaderValue(string name)
		{
			List<string> values;
			if (Headers.TryGetValue(name, out values) && values.Count > 0)
				return values[0];
			return null;
		}

		/// <summary>
		/// True when the list was empty, so the receiver must be told of the new batch.
		/// </summary>
		internal bool AddFragment(byte[] fragment)
		{
			lock (m_fragments)
			{
				m_fragments.Add(fragment);
				return m_fragments.Count == 1;
			}
		}

		/// <summary>
		/// The fragments received since the last call, or null when there are none.
		/// </summary>
		public List<byte[]> GetStreamedFragments()
		{
			lock (m_fragments)
			{
				if (m_fragments.Count == 0)
					return null;
				List<byte[]> result = m_fragments;
				m_fragments = new List<byte[]>();
				return result;
			}
		}
	}
}
