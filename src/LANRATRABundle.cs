/*
 * Packs several assets into one file behind a header of versioned magic, asset count, a
 * type-and-offset table and then the names. FromFile parses only that header. Each LoadAsset call
 * reopens the file, seeks to one asset's offset and passes the stream to LANRATRAAsset.Create,
 * while BuildBundle writes the same layout.
 */
using System;
using System.IO;
using System.Text;

public class LANRATRABundle
{
	public string Filename;
	public AssetInfo[] Assets;
	
	public class AssetInfo
	{
		public string Name;
		public LANRATRAAsset.AssetType Type;
		public int DataOffset;
	}
	
	/// <summary>
	/// The version occupies the top byte of the stored magic, so VERSION 1 is written and expected
	/// as 0x01474842, and any other value fails ParseHeader.
	/// </summary>
	private const uint LANRATRA_MAGIC = 0x00474842;
	private const byte VERSION = 1;
	
	public static LANRATRABundle FromFile(string filename)
	{
		LANRATRABundle bundle = new LANRATRABundle();
		bundle.Filename = filename;
		return bundle.ParseHeader() ? bundle : null;
	}
	
	public LANRATRAAsset LoadAsset(string name, LANRATRAAsset.AssetType type)
	{
        using (new ScopeProfiler("LoadAsset", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
			// Linear search that returns the first entry matching both type and name, or null when
			// none does.
			for (int i = 0; i < Assets.Length; i++)
			{
				if (Assets[i].Type == type && Assets[i].Name == name)
				{
					return LoadAsset(i);
				}
			}
			return null;
		}
	}
	
	public LANRATRAAsset LoadAsset(int idx)
	{
		if (idx < 0 || idx >= Assets.Length)
			return null;

		// The stream closes when this block exits, so Create must finish reading before it
		// returns.
		using (Stream f = File.OpenRead(Filename))
		{
			f.Seek(Assets[idx].DataOffset, SeekOrigin.Begin);
			LANRATRAAsset asset = LANRATRAAsset.Create(Assets[idx].Name, Assets[idx].Type, f);
			return asset;
		}
	}
	
	private bool ParseHeader()
	{
		using (Stream file = File.OpenRead(Filename))
		{
			BinaryReader br = new BinaryReader(file);
			uint magic = br.ReadUInt32();
			if (magic != (LANRATRA_MAGIC | ((uint)VERSION << 24)))
			{
				DBG.Log("LANRATRABundle was not in the correct format", DBG.LogSeverity.ERROR);
				return false;
			}
			// Read in the assets
			int numAssets = br.ReadInt32();
			Assets = new AssetInfo[numAssets];
			for (int i = 0; i < numAssets; i++)
			{
				Assets[i] = new AssetInfo();
				Assets[i].Type = (LANRATRAAsset.AssetType)br.ReadInt32();
				Assets[i].DataOffset = br.ReadInt32();
			}
			for (int i = 0; i < numAssets; i++)
			{
				int nameLen = br.ReadInt32();
				Assets[i].Name = Encoding.UTF8.GetString(br.ReadBytes(nameLen));
			}
		}
		return true;
	}
	
	public static bool BuildBundle(string filename, LANRATRAAsset[] assets)
	{
		bool success = true;
		using (Stream file = File.Open(filename, FileMode.Create, FileAccess.Write))
		{
			BinaryWriter bw = new BinaryWriter(file);
			bw.Write(LANRATRA_MAGIC | ((uint)VERSION << 24));
			bw.Write(assets.Length);
			// Fill the header
			MemoryStream headers = new MemoryStream();
			for (int i = 0; i < assets.Length; i++)
			{
				BinaryWriter headerWriter = new BinaryWriter(headers);
				byte[] name = Encoding.UTF8.GetBytes(assets[i].Name);
				headerWriter.Write(name.Length);
				headerWriter.Write(name);
			}
			// Header size is 8 bytes for magic and count, 8 per asset for type and offset, plus
			// the name block; assets named "a" and "bc" give 8 + 16 + 11 = 35.
			int dataStart = 8 + assets.Length * 8 + (int)headers.Position;
			MemoryStream data = new MemoryStream();
			for (int i = 0; i < assets.Length; i++)
			{
				bw.Write((int)assets[i].Type);
				bw.Write((int)(dataStart + data.Position));
				// A false Save does not stop the loop; the file is still written and the failure
				// shows only in the return value.
				success &= assets[i].Save(data);
			}
			headers.WriteTo(file);
			data.WriteTo(file);
			
			headers.Dispose();
			data.Dispose();
			file.Flush();
		}
		return success;
	}
}
