// Stand-in for the UniWeb HTTP plug-in (namespace HTTP): requests and responses with their header tables.
using System;
using System.Collections.Generic;

namespace HTTP
{
	/// <summary>
	/// Header names compare without case; a name may hold several values.
	/// </summary>
	public class Headers
	{
		private Dictionary<string, List<string>> m_headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The first value of the header, or null when it is absent.
		/// </summary>
		public string Get(string name)
		{
			List<string> values;
			if (m_headers.TryGetValue(name, out values) && values.Count > 0)
				return values[0];
			return null;
		}

		/// <summary>
		/// Replaces every value of the header with this one.
		/// </summary>
		public void Set(string name, string value)
		{
			m_headers[name] = new List<string> { value };
		}
	}

	public class Request
	{
		public Headers headers = new Headers();
	}

	public class Response
	{
		public Headers headers = new Headers();
	}
}
