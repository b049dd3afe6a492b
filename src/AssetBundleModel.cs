/*
 * Describes one asset bundle read from an XML node, derives its remote and local paths from its
 * Path, and a category and level digit from its Name, and downloads the bundle file into the local
 * path. Download reads the remote file through a BlockingHttpStream and LZMA-decompresses it to
 * disk. DownloadUniWeb instead hands CALLALIOTransferUtility.Download a decoder stream bound to
 * the output file. Both methods first delete the old file and invalidate its cache entry, and they
 * mark the entry valid and save the cache only after success. Compare orders bundles by category,
 * and by level for unit and building pairs when the comparing instance has a non-zero level.
 */
using System;

using System.IO;
using System.Collections.Generic;
using System.Globalization;

using BestHTTP;
using SevenZip.Compression.LZMA;

public class AssetBundleModel : IComparable<AssetBundleModel>, IComparer<AssetBundleModel>
{
	/// <summary>
	/// Compare uses this declaration order as the sort order, so Other sorts before UI, then Audio,
	/// Building and Unit; reordering the members changes how bundles sort.
	/// </summary>
	public enum ContentType
	{
		Other,
		UI,
		Audio,
		Building,
		Unit
	}

	public readonly AssetBundleModel.ContentType type; // The bundle type as defined by the enum above

	/// <summary>
	/// Holds the single digit that follows the first '/' in Name for units and buildings, and 0 for
	/// every other category or when that character is not a digit.
	/// </summary>
	private readonly int level; // The Unit or Building level

	/// <summary>
	/// Only DownloadUniWeb sets this, from the transfer response; Download leaves it unchanged.
	/// </summary>
	public double DownloadTimeSeconds;	

	public AssetBundleModel(BXmlNode xml)
	{
		BXmlNode ccNode  = xml.FindChild("CompressedChecksum");
		BXmlNode dccNode = xml.FindChild("DecompressedChecksum");
		BXmlNode cotCNode = xml.FindChild("ContentChecksum");
		BXmlNode nameNode = xml.FindChild("Name");
		BXmlNode pathNode = xml.FindChild("Path");
		BXmlNode assetsNode = xml.FindChild("Assets");

		// ContentChecksum is optional and is left out of this check, while the other five nodes
		// are required.
		if (ccNode.IsNull || nameNode.IsNull || pathNode.IsNull || assetsNode.IsNull || dccNode.IsNull)
		{
			throw new Exception(string.Format("{0}:{1}\n is incorrectly formatted", xml.ToString(), nameNode.FirstChild.Name));
		}

		this.CompressedChecksum = ccNode.FirstChild.Name;
		this.DecompressedChecksum = dccNode.FirstChild.Name;
		// Stays empty when the XML has no ContentChecksum node.
		this.ContentChecksum = string.Empty;

		if (cotCNode.IsValid)
		{
			this.ContentChecksum = cotCNode.FirstChild.Name;
		}

		this.Name = nameNode.FirstChild.Name;
		this.Path = pathNode.FirstChild.Name;		
		this.Assets = new List<string>();

		foreach (BXmlNode assetNode in assetsNode.Children)
		{
			this.Assets.Add(assetNode.FirstChild.Name);
		}

		// The remote path always uses '/' whatever the platform separator is, while the local path
		// converts '/' in Path to the platform separator.
		this.RemotePath = (AssetBundleDownloader.REMOTE_ASSET_BUNDLE_WITH_QUALITY_PATH + this.Path).Replace(System.IO.Path.DirectorySeparatorChar, '/');
		this.LocalPath  = AssetBundleDownloader.LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH  + this.Path.Replace('/', System.IO.Path.DirectorySeparatorChar);

		// The first match wins and Contains matches anywhere in the name, so the order of these
		// checks decides ties; for example "Units/3/Tank" becomes Unit.
		if (this.Name.Contains("UI/"))
		{
			this.type = ContentType.UI;
		}
		else if (this.Name.Contains("Buildings/"))
		{
			this.type = ContentType.Building;
		}
		else if (this.Name.Contains("Units/"))
		{
			this.type = ContentType.Unit;
		}
		else if (this.Name.Contains("Audio/"))
		{
			this.type = ContentType.Audio;
		}
		else
		{
			this.type = ContentType.Other;
		}

		this.level = 0;

		// Buildings and Units in a Level folder so now extract the level 
		if (this.type == ContentType.Building
			|| this.type == ContentType.Unit)
		{
			// For "Units/3/Tank" the marker is at index 5 and '3' gives level 3. Only one
			// character is read, so "Units/12/x" gives 1, and a non-digit makes TryParse write 0
			// to level.
			int levelMarker = Name.IndexOf('/');

			if (levelMarker != -1 && (levelMarker+1) < this.Name.Length)
			{
				char levelChar = this.Name[levelMarker+1];

				// TryParse here as theoretically someone could add a new asset type that's not in a Level folder in the future
				Int32.TryParse(levelChar.ToString(CultureInfo.InvariantCulture), out this.level);
			}
		}
    }


    // ------------------------------------------------
    // properties
    // ------------------------------------------------
    public string CompressedChecksum { get; protected set; }
    public string ContentChecksum { get; protected set; }
    public string DecompressedChecksum { get; protected set; }
    public string Name { get; protected set; }
	public string RemotePath { get; protected set; }
	public string LocalPath { get; protected set; }
	public string Path { get; protected set; }
    public List<string> Assets { get; private set; }
    /// <summary>
    /// Downloaded state comes from the cache record, not from whether the file exists.
    /// </summary>
    public virtual bool IsDownloaded { get { return AssetBundleCache.IsDownloaded(this); } }


    // ------------------------------------------------
    // public methods
    // ------------------------------------------------
    public virtual Exception Download(int attempt, Decoder decoder)
    {
        // Removes the old file and cache entry first, so a failed or partial download never leaves
        // a bundle marked valid.
        Delete(true);

        BlockingHttpStream cdnStream = new BlockingHttpStream();
        try
        {
            IOUtil.EnsureFileDirectoryExists(LocalPath);

            // Attempt 0 uses the current default CDN and each retry moves to the next one,
            // wrapping around; with 3 CDNs and default 2, attempt 1 gives index 0.
            int cdnIdx = (CALLALIOTransferUtility.DefaultCdnIdx + attempt) % CALLALIOTransferUtility.CDNs.Length;
            string url = CALLALIOTransferUtility.FormatRemotePath(RemotePath, CALLALIOTransferUtility.Server.CDN, cdnIdx);
            cdnStream.Download(url);

            using (var outputFileStream = IOUtil.OpenWrite(LocalPath))
            {
                Util.DecompressLZMA(cdnStream, outputFileStream, decoder, false);
            }

            // Only a successful download reaches this line, so later downloads start from the CDN
            // that worked.
            CALLALIOTransferUtility.DefaultCdnIdx = cdnIdx;

            // The no-backup flag is queued to run on the main thread instead of being set here.
            MainThreadQueue.Enqueue(() => { IOUtil.DeviceSetNoBackup(LocalPath); });

            AssetBundleCache.Validate(this);
            AssetBundleCache.Save();
            return null;
        }
        catch (Exception e)
        {
            // Any failure is returned, not thrown, and the entry is left invalid so the bundle
            // counts as not downloaded.
            AssetBundleCache.Invalidate(this, true);
            return e;
        }
    }

    /// <summary>
    /// Each time the transfer asks for an output stream, the file is rewound and truncated before
    /// the decoder is pointed at it, so the output always starts from an empty file.
    /// </summary>
    private static Func<Stream> GetOutputStreamFunc(LZMADecoderStream decoderStream, FileStream fileStream)
    {
        Func<Stream> outputStream = () => { fileStream.Position = 0; fileStream.SetLength(0); decoderStream.SetOutputStream(fileStream); return decoderStream; };
        return outputStream;
    }

    /// <summary>
    /// Returns the failure instead of throwing, and reports the size of the decompressed file
    /// through the ref argument.
    /// </summary>
    public Exception DownloadUniWeb(LZMADecoderStream decoderStream, bool enableProfiling, ref long numBytesDownloadedRefIn)
    {
        using (ScopeProfiler outerProf = new ScopeProfiler("DownloadUniWeb", ProfileCategory.Network, enableProfiling))
        {
            try
            {
                // Reset first so that a failure before the file length is read reports zero bytes.
                numBytesDownloadedRefIn = 0;

                using (ScopeProfiler prof = new ScopeProfiler("DeleteOld", ProfileCategory.Network, enableProfiling))
                    Delete(!enableProfiling);

                using (ScopeProfiler prof = new ScopeProfiler("CreateDirectory", ProfileCategory.Network, enableProfiling))
                    IOUtil.EnsureFileDirectoryExists(LocalPath);

                Response response = null;
                BeginSample("OpenOutputFile", enableProfiling);
                using (var outputFileStream = IOUtil.OpenWrite(LocalPath))
                {
                    // Closes the sample opened just before the file was opened, so the sample
                    // covers only the open call.
                    EndSample(enableProfiling);

                    using (ScopeProfiler prof = new ScopeProfiler("UniWebDownload", ProfileCategory.Network, enableProfiling))
                    {
                        response = CALLALIOTransferUtility.Download(RemotePath, AssetBundleModel.GetOutputStreamFunc(decoderStream, outputFileStream), CALLALIOTransferUtility.Server.CDN, 5, false);
                        DownloadTimeSeconds = response.DurationSeconds;
                    }

                    // The length of the decompressed output written so far, read before the file
                    // is closed.
                    numBytesDownloadedRefIn = outputFileStream.Length;
                }

                // A transfer error comes back in the response rather than as an exception, so the
                // cache is validated only when it is null; otherwise the entry stays invalid from
                // Delete.
                if (response.Exception == null)
                {
                    MainThreadQueue.Enqueue(() => { IOUtil.DeviceSetNoBackup(LocalPath); });

                    using (ScopeProfiler prof = new ScopeProfiler("SaveCache", ProfileCategory.Network, enableProfiling))
                    {
                        AssetBundleCache.Validate(this);
                        AssetBundleCache.Save();
                    }
                }

                return response.Exception;
            }
            catch (Exception e)
            {
                AssetBundleCache.Invalidate(this, !enableProfiling);
                return e;
            }
        }
    }

    /// <summary>
    /// BeginSample and EndSample touch the profiler only when the flag is set, and callers must
    /// pair them with the same flag.
    /// </summary>
    public static void BeginSample(string name, bool enableProfiling)
    {
        if (enableProfiling)
            UnityEngine.Profiling.Profiler.BeginSample(name);
    }

    public static void EndSample(bool enableProfiling)
    {
        if (enableProfiling)
            UnityEngine.Profiling.Profiler.EndSample();
    }

    public virtual UnityEngine.AssetBundle LoadUnityBundleFromFile()
    {
        using (new ScopeProfiler("LoadAssetBundle:" + this.Name))
        {
            return UnityEngine.AssetBundle.LoadFromFile(LocalPath);
        }
    }

    public virtual LANRATRABundle LoadLANRATRABundleFromFile()
    {
        return LANRATRABundle.FromFile(LocalPath);
    }

    // ------------------------------------------------
    // Local methods
    // ------------------------------------------------
	private void Delete(bool printMessage)
    {
        if (File.Exists(LocalPath))
        {
            File.Delete(LocalPath);

            if (printMessage)
            {
                DBG.Log(string.Format("Deleting {0}", LocalPath));
            }
        }
        // Invalidates the cache even when no file exists, so a stale entry cannot report as
        // downloaded.
        AssetBundleCache.Invalidate(this, printMessage);
    } 

    // IComparer implementation
    public int Compare(AssetBundleModel left, AssetBundleModel right)
    {
        // Levels are compared only when both bundles are units or buildings and this instance's
        // level is non-zero. For example, a Unit at level 2 against a Building at level 1 returns
        // a positive value; any other pair falls back to category order.
        if (left.type == ContentType.Unit
            || left.type == ContentType.Building)
        {
            if (right.type == ContentType.Unit
                || right.type == ContentType.Building)
            {
                if (this.level != 0)
                {
                    return left.level.CompareTo(right.level);
                }
            }
        }

        return left.type.CompareTo(right.type);
    }

    // IComparable implementation
    public int CompareTo(AssetBundleModel other)
    {
        // Passes this as left, so the level check in Compare uses this bundle's own level.
        return Compare(this, other);
    }

    public override string ToString()
    {
        return Name;
    }
}
