/*
 * Describes a stored blob as a set of named values kept in one dictionary. Each typed property
 * reads and writes one key of that dictionary, so GetBlobPropertiesJSON can serialize them all at
 * once. StaticInit sets the data version and mobile flag for the whole process, and each later
 * constructor copies them into the new instance.
 */
using System.Collections.Generic;
using Prime31;
using UnityEngine;

public class BlobDesc
{
	private static int m_dataVersion;
	private static bool m_isMobile;
	private Dictionary<string, object> m_props;
	/// <summary>
	/// Kept outside m_props, so it does not appear in the JSON from GetBlobPropertiesJSON.
	/// </summary>
	public string Data { get; set; }

	public int PlayerId
	{
		get
		{
			return (int)this.m_props["playerid"];
		}
		set
		{
			this.m_props["playerid"] = value;
		}
	}

	public string PlayerName
	{
		get
		{
			return (string)this.m_props["playername"];
		}
		set
		{
			this.m_props["playername"] = value;
		}
	}

	public string BlobType
	{
		get
		{
			return (string)this.m_props["blobtype"];
		}
		set
		{
			this.m_props["blobtype"] = value;
		}
	}

	public int BlobKey
	{
		get
		{
			return (int)this.m_props["blobkey"];
		}
		set
		{
			this.m_props["blobkey"] = value;
		}
	}

	public bool IsMobile
	{
		get
		{
			return (bool)this.m_props["ismobile"];
		}
		set
		{
			this.m_props["ismobile"] = value;
		}
	}

	public int BlobVersion
	{
		get
		{
			return (int)this.m_props["blobversion"];
		}
		set
		{
			this.m_props["blobversion"] = value;
		}
	}

	public bool UseGroupNamingScheme
	{
		get
		{
			return (bool)this.m_props["groupnaming"];
		}
		set
		{
			this.m_props["groupnaming"] = value;
		}
	}

	public BlobDesc()
	{
		this.m_props = new Dictionary<string, object>();
		this.m_props["playerid"] = 0;
		this.m_props["playername"] = string.Empty;
		this.m_props["blobtype"] = string.Empty;
		this.m_props["blobkey"] = -1;
		// The static values are copied at construction time, so an instance built before
		// StaticInit gets version 0 and ismobile false.
		this.m_props["blobversion"] = BlobDesc.m_dataVersion;
		this.m_props["ismobile"] = BlobDesc.m_isMobile;
		this.m_props["groupnaming"] = false;
	}

	public static void StaticInit(int dataVersion)
	{
		BlobDesc.m_dataVersion = dataVersion;
		BlobDesc.m_isMobile = Util.IsMobileDevice();
	}

	public string GetBlobPropertiesJSON()
	{
		return Util.JsonSerialize(this.m_props, 25);
	}
}
