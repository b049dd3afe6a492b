/*
 * Keeps a local folder of asset bundles in step with a remote bundle index. Initialize builds
 * every local and remote path from the persistent data path, the build pool branch, the platform,
 * the Android compression type and the asset quality, and picks the expected index hash.
 * LoadFromCacheOrDownload then works on a background thread. It fetches the gzipped index when its
 * hash differs from the local copy, writes a binary copy, and parses the bundle models. It
 * deletes, renames or upgrades local files to match, then downloads missing bundles on a thread
 * pool, starter bundles first. Status, Progress and Overall are shared static state that changes
 * while this runs, and user callbacks are posted to the main thread through MainThreadQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

public static class AssetBundleDownloader
{
	/// <summary>
	/// Passed to onFailure callbacks. ParseIndexMetaData supplies its own value through an out
	/// parameter; FAILED_TO_NUKE_ASSET_BUNDLES, OUT_OF_DISK_SPACE, FAILED_TO_DOWNLOAD_ASSET_BUNDLE,
	/// FAILED_TO_DOWNLOAD_REMOTE_XML, FAILED_TO_PARSE_REMOTE_XML and UNKNOWN are chosen in this
	/// class.
	/// </summary>
	public enum Error
	{
		FAILED_TO_DOWNLOAD_REMOTE_XML,
		FAILED_TO_PARSE_REMOTE_XML,
		ASSET_BUNDLES_ARE_UNAVAILABLE,
		FAILED_TO_DOWNLOAD_ASSET_BUNDLE,
		FAILED_TO_NUKE_ASSET_BUNDLES,
		OUT_OF_DISK_SPACE,
		MALFORMED_INDEX_FILE,
		UNKNOWN
	}

	/// <summary>
	/// Communicating, Downloading and Verifying count as busy: Initialize and
	/// LoadFromCacheOrDownload return early in those states without doing anything.
	/// </summary>
	public enum State
	{
		Idle,
		Communicating,
		Verifying,
		Upgrading,
		Downloading,
		Complete,
		Error
	}

	/// <summary>
	/// Success drives the shared failed flag in WaitForThreadedDownload; DownloadSize is the
	/// decoder's downloaded byte count and Duration is copied from the bundle.
	/// </summary>
	private struct DownloadResult
	{
		public bool Success;

		public long DownloadSize;

		public double Duration;
	}

	/// <summary>
	/// Root of the local cache; the fields below nest inside it. With branch B, build target T and
	/// Android compression C, the local index ends up at this root plus B/T/C/AssetBundles.xml and
	/// the bundles sit one level deeper, in the quality folder.
	/// </summary>
	public static string LOCAL_ASSET_BUNDLE_PATH;

    public static string LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH;

    public static string LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH;

	public static string LOCAL_ASSET_BUNDLE_WITH_DEVICE_PATH;

    public static string LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH;

	public static string LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH;

	/// <summary>
	/// Remote paths are relative and always joined with '/', while local paths use
	/// Path.DirectorySeparatorChar.
	/// </summary>
	public static string REMOTE_ASSET_BUNDLE_PATH;

    public static string REMOTE_ASSET_BUNDLE_WITH_BUILD_POOL_PATH;

	public static string REMOTE_ASSET_BUNDLE_WITH_DEVICE_PATH;

    public static string REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH;

	public static string REMOTE_ASSET_BUNDLE_WITH_QUALITY_PATH;

	/// <summary>
	/// Unpacked index file; the downloaded .gz sits beside it, and CURRENT_VERSION reads the
	/// installed hash from it.
	/// </summary>
	public static string LOCAL_XML_PATH;

	/// <summary>
	/// Binary copy of the index written by GenerateBXmlFile.
	/// </summary>
	public static string LOCAL_BXML_PATH;

	/// <summary>
	/// Format string whose {0} is replaced by REMOTE_VERSION: with hash H the remote file becomes
	/// AssetBundles/B/T/AssetBundles_H.xml.gz, with the compression folder before the file name on
	/// Android.
	/// </summary>
	public static string REMOTE_GZ_PATH_FORMAT;

	/// <summary>
	/// Expected index hash; a load fetches a new index only when this differs from CURRENT_VERSION.
	/// </summary>
	public static string REMOTE_VERSION;

	// https://docs.microsoft.com/en-us/windows/win32/fileio/system-error-codes--0-499-
	private const long ERROR_HANDLE_DISK_FULL = 0x27;

	// https://docs.microsoft.com/en-us/windows/win32/debug/system-error-codes--1300-1699-
	private const long ERROR_DISK_FULL = 0x70;

	/// <summary>
	/// Count of bundles finished in the current batch, reset to 0 at the start of each batch; pool
	/// threads raise it with Interlocked.Increment, and UpgradeBundles polls it against Overall.
	/// </summary>
	private static int progress;

	/// <summary>
	/// Held by the load thread while the index is fetched, parsed and applied to disk; bundle
	/// downloads start after it is released.
	/// </summary>
	public static object AssetIndexLock = new object();
 	/// <summary>
 	/// While true, each download task sleeps in one-second steps before starting its bundle, so a
 	/// paused task keeps its pool thread.
 	/// </summary>
 	public static bool pauseBundleDownload = false;

	/// <summary>
	/// When true, a cached bundle whose indexed path changed is deleted instead of renamed.
	/// Initialize resets it to false.
	/// </summary>
	public static bool StrictDeletion;

	/// <summary>
	/// Refers to the running pool only while WaitForThreadedDownload is inside its using block; set
	/// back to null afterwards.
	/// </summary>
	private static CALLALIOThreadPool pool;

	/// <summary>
	/// Reuses LZMA decoder streams across downloads. Created once by the first Initialize, and its
	/// free objects are released after each full download run.
	/// </summary>
	private static ReleasePool<LZMADecoderStream> lzmaPool;

	/// <summary>
	/// Success callback for the coroutine download path, run once every bundle has been attempted.
	/// </summary>
	private static Action BundleFinishAction;
    /// <summary>
    /// Set by OnApplicationQuit; makes WaitForThreadedDownload return at once and stops queued
    /// tasks from starting their bundle.
    /// </summary>
    private static bool terminateBundleDownload = false;

    /// <summary>
    /// Scans the local index line by line for the first line holding asset_bundle_version and takes
    /// the text between the next two double quotes. For a line such as &lt;index
    /// asset_bundle_version="abc"&gt; the result is abc. A missing file, a read error, or no match
    /// gives an empty string. A match must not start the line, since num must be above 0.
    /// </summary>
    public static string CURRENT_VERSION
	{
		get
		{
			string result = string.Empty;
			if (!File.Exists(LOCAL_XML_PATH))
			{
				return result;
			}
			try
			{
				using (StreamReader streamReader = new StreamReader(LOCAL_XML_PATH))
				{
					string text;
					while ((text = streamReader.ReadLine()) != null)
					{
						int num = text.IndexOf("asset_bundle_version", StringComparison.Ordinal);
						if (num > 0)
						{
							// Both quote searches start after the attribute name, so num2 is the
							// opening quote and num3 the closing one; if either is missing the
							// result stays empty but the scan still stops.
							int num2 = text.IndexOf('"', num + 1);
							int num3 = text.IndexOf('"', num2 + 1);
							if (num2 > 0 && num3 > 0)
							{
								result = text.Substring(num2 + 1, num3 - num2 - 1);
							}
							break;
						}
					}
				}
				return result;
			}
			catch
			{
				return result;
			}
		}
	}

	public static int Progress
	{
		get
		{
			return progress;
		}
	}

	/// <summary>
	/// Size of the current batch or upgrade set; Progress counts toward it.
	/// </summary>
	public static int Overall { get; private set; }

    public static State Status { get; set; }

    /// <summary>
    /// Set after the starter batch downloads without failure, or when the coroutine path ends;
    /// cleared by Initialize.
    /// </summary>
    public static bool StarterAssetsComplete { get; private set; }

	// for asset bundle metadata
	public static string AssetBundleCommitHash = "MANUAL";
	public static string AssetBundleCodeBranch = "MANUAL";
	public static DateTime AssetBundleTimeStamp = new DateTime();

	/// <summary>
	/// Skips all work while a load is busy. Otherwise it rebuilds every path from the current
	/// device settings, picks the expected hash, resets shared state, and only then initializes
	/// both caches. Because the paths depend on ScalabilityMgr, calling it again after a quality or
	/// compression change points the downloader at a different folder.
	/// </summary>
	public static void Initialize()
	{
		if (Status == State.Communicating || Status == State.Downloading || Status == State.Verifying)
		{
			DBG.Log("Skipping AssetBundleDownloader initialization. Already updating bundles.");
		}
		else
		{
			if (lzmaPool == null)
			{
				// The decoder is built with a preview buffer of
				// GlobalVars.BundleDownloadDataPreviewSize; on a failed download that preview is
				// logged as Base64.
				lzmaPool = new ReleasePool<LZMADecoderStream>(() => new LZMADecoderStream(null, GlobalVars.BundleDownloadDataPreviewSize));
			}
			// PersistentDataPath is appended to directly, so it must already end with a separator
			// for AssetBundles to become a subfolder.
			LOCAL_ASSET_BUNDLE_PATH = IOUtil.PersistentDataPath.Replace('/', Path.DirectorySeparatorChar) + "AssetBundles" + Path.DirectorySeparatorChar;
			REMOTE_ASSET_BUNDLE_PATH = "AssetBundles/";
            LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH = LOCAL_ASSET_BUNDLE_PATH + "FTUE/";
            LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH = LOCAL_ASSET_BUNDLE_PATH + Main.GetInstance().buildVersion.AssetBundlesBranch + Path.DirectorySeparatorChar;
			REMOTE_ASSET_BUNDLE_WITH_BUILD_POOL_PATH = REMOTE_ASSET_BUNDLE_PATH + Main.GetInstance().buildVersion.AssetBundlesBranch + "/";
            LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH + UnityEngine.Application.platform.ToBuildTargetString() + Path.DirectorySeparatorChar;
			REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = REMOTE_ASSET_BUNDLE_WITH_BUILD_POOL_PATH + UnityEngine.Application.platform.ToBuildTargetString() + "/";
			// Holds the same folder as REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH but is
			// built separately; the file name is appended after the Android branch.
			REMOTE_GZ_PATH_FORMAT = "AssetBundles/" + Main.GetInstance().buildVersion.AssetBundlesBranch + "/" + UnityEngine.Application.platform.ToBuildTargetString() + "/";
			// Only Android adds a compression folder, to the local path, the remote path and the
			// index path alike.
			if (UnityEngine.Application.platform == RuntimePlatform.Android)
			{
				LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetDeviceCompression() + Path.DirectorySeparatorChar;
				REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetDeviceCompression() + "/";
				REMOTE_GZ_PATH_FORMAT = REMOTE_GZ_PATH_FORMAT + ScalabilityMgr.GetDeviceCompression() + "/";
			}
			REMOTE_GZ_PATH_FORMAT = REMOTE_GZ_PATH_FORMAT + "AssetBundles_{0}.xml.gz";
			// The quality folder sits below the folder that holds the index, so the index path
			// does not depend on quality.
			LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH = LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetAssetQuality() + Path.DirectorySeparatorChar;
			REMOTE_ASSET_BUNDLE_WITH_QUALITY_PATH = REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetAssetQuality() + "/";
			LOCAL_XML_PATH = LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + "AssetBundles.xml";
			// String.Replace swaps every .xml in the path; if none is present the two paths match
			// and the error below is logged.
			LOCAL_BXML_PATH = LOCAL_XML_PATH.Replace(".xml", ".bxml");
			if (LOCAL_XML_PATH == LOCAL_BXML_PATH)
			{
				DBG.Log("Error Generating Asset Bundle .bxml path: " + LOCAL_BXML_PATH, DBG.LogSeverity.ERROR);
			}
			// Each platform has its own expected hash, and Android picks one per compression type.
			// A compression value matching no case leaves REMOTE_VERSION with its previous value.
			if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
			{
				REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_IPHONE;
			}
			else if (UnityEngine.Application.platform == RuntimePlatform.Android)
			{
				switch (ScalabilityMgr.GetDeviceCompression())
				{
				case ScalabilityMgr.CompressionType.ATC:
					REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_ATC;
					break;
				case ScalabilityMgr.CompressionType.DXT:
					REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_DXT;
					break;
				case ScalabilityMgr.CompressionType.ETC:
					REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_ETC;
					break;
				case ScalabilityMgr.CompressionType.PVRTC:
					REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_PVRTC;
					break;
				}
			}
			else
			{
				REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_WEBPLAYER;
			}
			StarterAssetsComplete = false;
			Status = State.Idle;
			StrictDeletion = false;
			AssetBundleCache.Initialize();
            FTUEAssetBundleCache.Initialize();
		}
	}

    /// <summary>
    /// Returns without calling either callback while already busy. A missing root folder or index
    /// leads to a full wipe first; otherwise the existing cache is checked. Both wrappers log the
    /// elapsed time and set Status to Complete or Error. They are called on the worker thread, so
    /// they queue the caller's callback onto the main thread.
    /// </summary>
    public static void LoadFromCacheOrDownload(Action onSuccess, Action <Error, Exception> onFailure)
    {
        if (Status == AssetBundleDownloader.State.Communicating || Status == AssetBundleDownloader.State.Downloading || Status == AssetBundleDownloader.State.Verifying)
        {
            DBG.Log("Already updating bundles");
            return;
        }
        Status = AssetBundleDownloader.State.Communicating;
        double startTime = PrintProfiler.GetTime();

        if (!Directory.Exists(AssetBundleDownloader.LOCAL_ASSET_BUNDLE_PATH) || !File.Exists(LOCAL_XML_PATH))
        {
            WipeAndDownloadEverything(
            delegate
            {
                DBG.Log(string.Format("Updated bundles: {0:N3}s", PrintProfiler.GetTime()-startTime));
                Status = AssetBundleDownloader.State.Complete;
                MainThreadQueue.Enqueue(onSuccess);
            },
            (Error error, Exception exception) =>
            {
                DBG.Log(string.Format("Failed to update bundles: {0:N3}s", PrintProfiler.GetTime() - startTime));
                Status = AssetBundleDownloader.State.Error;
                MainThreadQueue.Enqueue(delegate
                    {
                        onFailure(error, exception);
                    });
            }
            );
        }
        else
        {
            LoadFromCacheOrDownloadInternal(
            delegate
            {
                DBG.Log(string.Format("Updated bundles: {0:N3}s", PrintProfiler.GetTime() - startTime));
                Status = AssetBundleDownloader.State.Complete;
                MainThreadQueue.Enqueue(onSuccess);
            },
            delegate(Error error, Exception exception)
            {
                DBG.Log(string.Format("Failed to update bundles: {0:N3}s", PrintProfiler.GetTime() - startTime));
                Status = AssetBundleDownloader.State.Error;
                MainThreadQueue.Enqueue(delegate
                    {
                        onFailure(error, exception);
                    });
            }
            );
        }
    }

    /// <summary>
    /// Only raises the flag; a bundle already downloading finishes before its thread sees it.
    /// </summary>
    public static void OnApplicationQuit()
    {
        terminateBundleDownload = true;
    }

    /// <summary>
    /// Recursively removes the device-compression folder, which holds the index and every quality
    /// folder. It then reinitializes AssetBundleCache and runs the normal load, which now sees no
    /// local index and fetches one.
    /// </summary>
    private static void WipeAndDownloadEverything(Action onSuccess, Action<Error, Exception> onFailure)
    {
        if (Directory.Exists(LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH))
        {
            try
            {
                Directory.Delete(LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH, true);
            }
            catch (Exception exception)
            {
                DBG.Log("Unable to delete " + LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + "\n\n" + exception, DBG.LogSeverity.ERROR);
                // The download does not go ahead after this failure.
                onFailure(Error.FAILED_TO_NUKE_ASSET_BUNDLES, exception);
                return;
            }
        }
        AssetBundleCache.Initialize();
        LoadFromCacheOrDownloadInternal(onSuccess, onFailure);
    }

    private static void LoadFromCacheOrDownloadInternal(Action onSuccess, Action<Error, Exception> onFailure)
    {
        LoadFromCacheOrDownloadInternalAsync(onSuccess, onFailure);
    }


    /// <summary>
    /// Returns right after starting a background thread; all results arrive through the callbacks
    /// on that thread. The catch covers only building and starting the thread; anything thrown
    /// inside backgroundWork happens on the new thread after this method has returned.
    /// </summary>
    private static void LoadFromCacheOrDownloadInternalAsync(Action onSuccess, Action<Error, Exception> onFailure)
    {
        Thread thread = null;
        try
        {
            Action backgroundWork = delegate
            {
                using (PrintProfileNamedScope scope = new PrintProfileNamedScope("AssetBundleLoadThread"))
                {
                    List<AssetBundleModel> remoteBundles;
                    lock (AssetIndexLock)
                    {
                        // With assetSource fixed to Config, the hash comparison below decides
                        // whether the index is fetched.
                        Main.AssetSource assetSource = Main.AssetSource.Config;
                        if (assetSource != Main.AssetSource.Skip)
                        {
                            if (assetSource == Main.AssetSource.Latest)
                            {
                                AssetBundleDownloader.REMOTE_VERSION = Main.GetInstance().AssetHashFromServer; // hack! Set the hash to latest for AssetBundleDownloader to work
                            }
                            // For example, REMOTE_VERSION H2 against an installed H1 fetches the
                            // index again, while equal hashes reuse the files already on disk.
                            if (AssetBundleDownloader.REMOTE_VERSION != AssetBundleDownloader.CURRENT_VERSION)
                            {
                                Exception exception;
                                if ((exception = AssetBundleDownloader.DownloadIndexFile(CALLALIOTransferUtility.Server.CDN)) != null)
                                {
                                    onFailure(AssetBundleDownloader.Error.FAILED_TO_DOWNLOAD_REMOTE_XML, exception);
                                    return;
                                }
                            }
                        }
                        BXmlDocument bDocument;
                        Exception parseException;
                        AssetBundleDownloader.Error error;
                        if ((parseException = AssetBundleXMLParser.ParseIndexMetaData(out bDocument, out error)) != null)
                        {
                            onFailure(error, parseException);
                            return;
                        }
                        if ((parseException = AssetBundleXMLParser.GetAssetBundleModelsFromXml(bDocument.Root, out remoteBundles)) != null)
                        {
                            onFailure(AssetBundleDownloader.Error.FAILED_TO_PARSE_REMOTE_XML, parseException);
                            return;
                        }
                        // Runs after the index is parsed, because which files count as stale
                        // depends on the new models. UpgradeBundles blocks this thread until its
                        // coroutine finishes.
                        Dictionary<AssetBundleModel, string> bundlesToUpgrade = AssetBundleDownloader.DeleteNonIndexedFiles(remoteBundles);
                        if (bundlesToUpgrade.Count > 0)
                        {
                            AssetBundleDownloader.UpgradeBundles(bundlesToUpgrade);
                        }
                        AssetBundleDownloader.UpdateCacheFormat(remoteBundles);
                        AssetBundleLoader.MapAssetBundleModels(remoteBundles);
                    }
                    // Runs outside AssetIndexLock, so other holders of the lock can proceed during
                    // bundle downloads.
                    List<AssetBundleModel> bundlesToDownload = AssetBundleDownloader.GetBundlesToDownload(remoteBundles);
                    if (bundlesToDownload.Count == 0)
                    {
                        onSuccess();
                        return;
                    }
                    AssetBundleDownloader.Status = AssetBundleDownloader.State.Downloading;
                    List<AssetBundleModel> starterBundles;
                    List<AssetBundleModel> remainingBundles;
                    AssetBundleDownloader.PickStarterAssets(bundlesToDownload, out starterBundles, out remainingBundles);
                    // Overall and progress are reset per batch: with 3 starter and 10 other
                    // bundles, Progress runs 0 to 3 and then 0 to 10.
                    AssetBundleDownloader.Overall = starterBundles.Count;
                    AssetBundleDownloader.progress = 0;
                    bool starterAssetsAreComplete = AssetBundleDownloader.WaitForThreadedDownload(starterBundles, onFailure);
                    if (starterAssetsAreComplete)
                    {
                        AssetBundleDownloader.StarterAssetsComplete = true;
                        AssetBundleDownloader.Overall = remainingBundles.Count;
                        AssetBundleDownloader.progress = 0;
                        // The second batch runs only if every starter bundle succeeded; after a
                        // failure onFailure has already been called from DownloadAssetBundle and
                        // onSuccess is not called.
                        starterAssetsAreComplete = AssetBundleDownloader.WaitForThreadedDownload(remainingBundles, onFailure);
                    }
                    AssetBundleDownloader.lzmaPool.ReleaseFreeObjects();
                    if (starterAssetsAreComplete)
                    {
                        onSuccess();
                    }
                }
            };
            thread = new Thread(() => backgroundWork())
            {
                IsBackground = true
            };
            thread.Start();
        }
        catch (Exception exception)
        {
            onFailure(Error.UNKNOWN, exception);
        }
    }

    /// <summary>
    /// Does the same index work on the calling thread without taking AssetIndexLock, then queues a
    /// main-thread coroutine for the downloads; onSuccess is stored in BundleFinishAction for the
    /// coroutine to call.
    /// </summary>
    private static void LoadFromCacheOrDownloadInternalBlocking(Action onSuccess, Action<Error, Exception> onFailure)
    {
        try
        {
            using (ScopeProfiler backgroundScope = new ScopeProfiler("AssetBundleLoadThread", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {
                List<AssetBundleModel> remoteBundles;
                Main.AssetSource assetSource = Main.AssetSource.Config;
                if (assetSource != Main.AssetSource.Skip)
                {
                    if (assetSource == Main.AssetSource.Latest)
                    {
                        AssetBundleDownloader.REMOTE_VERSION = Main.GetInstance().AssetHashFromServer; // hack!  Set the hash to latest for AssetBundleDownloader to work
                    }
                    if (AssetBundleDownloader.REMOTE_VERSION != AssetBundleDownloader.CURRENT_VERSION)
                    {
                        Exception exception = AssetBundleDownloader.DownloadIndexFile(CALLALIOTransferUtility.Server.CDN);
                        if (exception != null)
                        {
                            onFailure(AssetBundleDownloader.Error.FAILED_TO_DOWNLOAD_REMOTE_XML, exception);
                            return;
                        }
                    }
                }
                BXmlDocument bDocument;
                Exception parseException;
                AssetBundleDownloader.Error error;
                if ((parseException = AssetBundleXMLParser.ParseIndexMetaData(out bDocument, out error)) != null)
                {
                    onFailure(error, parseException);
                    return;
                }
                if ((parseException = AssetBundleXMLParser.GetAssetBundleModelsFromXml(bDocument.Root, out remoteBundles)) != null)
                {
                    onFailure(AssetBundleDownloader.Error.FAILED_TO_PARSE_REMOTE_XML, parseException);
                    return;
                }
                Dictionary<AssetBundleModel, string> bundlesToUpgrade = AssetBundleDownloader.DeleteNonIndexedFiles(remoteBundles);
                if (bundlesToUpgrade.Count > 0)
                {
                    AssetBundleDownloader.UpgradeBundles(bundlesToUpgrade);
                }
                AssetBundleDownloader.UpdateCacheFormat(remoteBundles);
                AssetBundleLoader.MapAssetBundleModels(remoteBundles);
                // Copied to an array so the coroutine keeps a fixed list after this method
                // returns.
                AssetBundleModel[] bundlesToDownload = AssetBundleDownloader.GetBundlesToDownload(remoteBundles).ToArray();
                if (bundlesToDownload.Length == 0)
                {
                    onSuccess();
                    return;
                }
                AssetBundleDownloader.Status = AssetBundleDownloader.State.Downloading;
                AssetBundleDownloader.BundleFinishAction = onSuccess;
                AssetBundleDownloader.Overall = bundlesToDownload.Length;
                AssetBundleDownloader.progress = 0;
                // StartCoroutine has to run on the main thread, so the start is queued rather than
                // called here.
                MainThreadQueue.Enqueue(delegate
                {
                    Main.GetInstance().StartCoroutine(AssetBundleDownloader.WaitForCoroutineDownload(bundlesToDownload, onFailure));
                });
            }
        }
        catch (Exception exception)
        {
            onFailure(AssetBundleDownloader.Error.UNKNOWN, exception);
        }
    }

    /// <summary>
    /// Yields one frame before each bundle, so each download runs in its own frame and blocks it
    /// until done. A failed bundle reports through onFailure and the loop goes on to the next.
    /// After the loop the cache is saved and BundleFinishAction runs.
    /// </summary>
    private static IEnumerator WaitForCoroutineDownload(AssetBundleModel[] bundlesToDownload, Action<Error, Exception> onFailure)
	{
		using (ScopeProfiler bundleDownloadScope = new ScopeProfiler("WaitForCoroutineDownload", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			for (int i = 0; i < bundlesToDownload.Length; i++)
			{
				// Copy of the loop index used for the call below.
				int index = i;
				yield return null;
				using (ScopeProfiler scopeProfiler = new ScopeProfiler("DownloadAssetBundle", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
				{
					DownloadAssetBundle(bundlesToDownload[index], index, bundlesToDownload.Length, onFailure, true);
				}
			}

			AssetBundleCache.Save();
			StarterAssetsComplete = true;
			lzmaPool.ReleaseFreeObjects();
			BundleFinishAction();
		}
	}

	/// <summary>
	/// Returns true at once for an empty list or after quit. Each bundle becomes one pool task.
	/// Once any task sets failed, tasks that have not yet started skip their download, while
	/// running ones finish. The cache is saved after Wait whatever the outcome, and the result is
	/// true only if no task failed.
	/// </summary>
	private static bool WaitForThreadedDownload(List<AssetBundleModel> bundlesToDownload, Action<Error, Exception> onFailure)
	{
		if (bundlesToDownload.Count == 0 || terminateBundleDownload)
		{
			return true;
		}
		bool failed = false;
		// Low-end devices get the SD thread limit, others the HD one.
		int maxThreads = ScalabilityMgr.IsLowEndDevice() ? GlobalVars.MaxBundleDownloadThreadsSD : GlobalVars.MaxBundleDownloadThreadsHD;
		// The pool is kept both in the local and in the static field, and disposed when the using
		// block ends.
		using (CALLALIOThreadPool callaLioThreadPool = pool = new CALLALIOThreadPool(maxThreads))
		{
			for (int j = 0; j < bundlesToDownload.Count; j++)
			{
				int closureIndex = j;
				AssetBundleModel closureBundle = bundlesToDownload[closureIndex];
                Action myAction = delegate
                {
                    if (terminateBundleDownload) return;
                    if (!failed)
                    {
                        while (pauseBundleDownload) {
                            Thread.Sleep(1000);
                        }
                        DownloadResult res = DownloadAssetBundle(closureBundle, closureIndex, bundlesToDownload.Count, onFailure);
                        if (!res.Success)
                        {
                            // failed is shared by all tasks but only ever set to true, so
                            // concurrent writes agree.
                            failed = true;
                        }
                    }
                };
                callaLioThreadPool.Enqueue(myAction);
			}
			callaLioThreadPool.Start();
			callaLioThreadPool.Wait(100);
			AssetBundleCache.Save();
		}
		pool = null;
		return !failed;
	}

    /// <summary>
    /// Streams one bundle through a pooled LZMA decoder. On success it counts progress and logs
    /// size and speed. On failure it logs a detailed message on the main thread, maps the error to
    /// a code and calls onFailure from the current thread. In both cases it returns a result.
    /// </summary>
    private static DownloadResult DownloadAssetBundle(AssetBundleModel bundle, int index, int bundleCount, Action<Error, Exception> onFailure, bool enableProfiling = false)
	{
		double time = PrintProfiler.GetTime();
		int bytes = 0;
		int preview = 0;
		string dataPreview = null;
		long actualBytes = 0L;
		// Every decoder acquired here goes back to the pool before either return.
		LZMADecoderStream lzmaDecoder = lzmaPool.Acquire();
		Exception exception = bundle.DownloadUniWeb(lzmaDecoder, enableProfiling, ref actualBytes);
		bytes = lzmaDecoder.DownloadedBytes;
		preview = lzmaDecoder.ProcessedBytes;
		if (exception != null)
		{
			// The preview is copied before Release, since the decoder may be handed to another
			// download afterwards.
			dataPreview = Convert.ToBase64String(lzmaDecoder.DataPreview);
		}
		lzmaPool.Release(ref lzmaDecoder);
		if (exception == null)
		{
			// Interlocked because several pool threads finish bundles at the same time.
			Interlocked.Increment(ref progress);
			double kbPerSecond = 0.0;
			double elapsed = PrintProfiler.GetTime() - time;
			// Guards the division when the timer shows no elapsed time. For example, 2,097,152
			// bytes in 4 s gives 2048 KB over 4 s, or 512 K/sec.
			if (elapsed > 0.0)
			{
				kbPerSecond = ((double)actualBytes / 1024.0) / elapsed;
			}
			DBG.Log(string.Format("GOT {0}/{1}: {2:N0} byte(s) in {3:N3}s [{4:N3} K/sec] for {5}", index, bundleCount, actualBytes, elapsed, kbPerSecond, bundle.RemotePath));
			return new DownloadResult
			{
				Success = true,
				DownloadSize = bytes,
				Duration = bundle.DownloadTimeSeconds
			};
		}
		string message = string.Format("error=bundle_download_failure, bundleName={0}, cdn={1}, bundleIdx={2}, totalBundles={3}, bytesReceived={4}, bytesProcessed={5}, dataPreview={6}, stackTrace={7}", new object[]
		{
			bundle.RemotePath,
			CALLALIOTransferUtility.DefaultCdnIdx,
			index,
			bundleCount,
			bytes,
			preview,
			dataPreview,
			exception.ToString()
		});
		MainThreadQueue.Enqueue(delegate
			{
				DBG.Log(message, DBG.LogSeverity.ERROR);
			});
		// The low 16 bits of an HRESULT built from a Win32 error hold that Win32 code. 39 and 112
		// are the values of ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL, so HRESULT 0x80070070
		// masks to 112 and reports OUT_OF_DISK_SPACE.
		long win32Error = (long)(Marshal.GetHRForException(exception) & 65535);
		bool diskFull = win32Error == 39L || win32Error == 112L;
		onFailure(diskFull ? Error.OUT_OF_DISK_SPACE : Error.FAILED_TO_DOWNLOAD_ASSET_BUNDLE, exception);
		return new DownloadResult
		{
			Success = false,
			DownloadSize = bytes,
			Duration = bundle.DownloadTimeSeconds
		};
	}

	/// <summary>
	/// Each bundle lands in exactly one list, chosen by whether its Name is in
	/// GlobalVars.StarterAssetBundles, and both lists keep the input order.
	/// </summary>
	private static void PickStarterAssets(List<AssetBundleModel> bundlesToDownload, out List<AssetBundleModel> starterBundles, out List<AssetBundleModel> remainingBundles)
	{
		starterBundles = new List<AssetBundleModel>();
		remainingBundles = new List<AssetBundleModel>();
		foreach (AssetBundleModel bundle in bundlesToDownload._foreach())
		{
			if (GlobalVars.StarterAssetBundles.Contains(bundle.Name))
			{
				starterBundles.Add(bundle);
			}
			else
			{
				remainingBundles.Add(bundle);
			}
		}
	}

	/// <summary>
	/// Fills the current hash into REMOTE_GZ_PATH_FORMAT, downloads the archive beside the local
	/// index, and unpacks it over LOCAL_XML_PATH before writing the binary copy. It returns null on
	/// success or the first exception. A decompression error returns before the binary copy is
	/// written or any no-backup flag is queued.
	/// </summary>
	public static Exception DownloadIndexFile(CALLALIOTransferUtility.Server source = CALLALIOTransferUtility.Server.CDN)
	{
		string remotePath = string.Format(REMOTE_GZ_PATH_FORMAT, REMOTE_VERSION);
		// The last argument, 5, is passed straight to CALLALIOTransferUtility.Download. The .gz file is
		// kept beside the unpacked index.
		Exception ex = CALLALIOTransferUtility.Download(LOCAL_XML_PATH + ".gz", remotePath, source, 5);
		if (ex == null)
		{
			try
			{
				byte[] input = File.ReadAllBytes(LOCAL_XML_PATH + ".gz");
				byte[] bytes = Util.DecompressGZIP(input);
				File.WriteAllBytes(LOCAL_XML_PATH, bytes);
			}
			catch (Exception decompressException)
			{
				return decompressException;
			}
			// A failure here is returned to the caller, which reports it as
			// FAILED_TO_DOWNLOAD_REMOTE_XML; the no-backup flags below are queued either way.
			ex = GenerateBXmlFile(LOCAL_XML_PATH, LOCAL_BXML_PATH);
			// These three calls are queued to run on the main thread.
			MainThreadQueue.Enqueue(delegate
			{
				IOUtil.DeviceSetNoBackup(LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH);
			});
			MainThreadQueue.Enqueue(delegate
			{
				IOUtil.DeviceSetNoBackup(LOCAL_XML_PATH + ".gz");
			});
			MainThreadQueue.Enqueue(delegate
			{
				IOUtil.DeviceSetNoBackup(LOCAL_XML_PATH);
			});
		}
		return ex;
	}

	/// <summary>
	/// Loads the XML into an XmlDocument, converts it to a BXmlDocument and writes it to the
	/// destination. Errors are returned instead of thrown, and null means the file was written.
	/// </summary>
	public static Exception GenerateBXmlFile(string sourceXmlPath, string destinationBXmlPath)
	{
		try
		{
			MainThreadQueue.Enqueue(delegate
			{
				DBG.Log("Converting AssetBundle Xml->BXml: " + destinationBXmlPath);
			});
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(sourceXmlPath);
			BXmlDocument bXmlDocument = new BXmlDocument();
			bXmlDocument.Load(xmlDocument);
			using (FileStream destinationStream = IOUtil.OpenWrite(destinationBXmlPath))
			{
				bXmlDocument.Save(destinationStream, true);
			}
			MainThreadQueue.Enqueue(delegate
			{
				IOUtil.DeviceSetNoBackup(destinationBXmlPath);
			});
		}
		catch (Exception result)
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Makes disk and cache match the new index in two passes. The first deletes bundle files under
	/// the quality folder whose name is not in the index. The second checks every cache record: one
	/// whose file is gone is invalidated, and one whose indexed path changed is deleted or renamed
	/// to the new path. filesOnDisk mirrors the disk throughout.
	/// </summary>
	private static Dictionary<AssetBundleModel, string> DeleteNonIndexedFiles(List<AssetBundleModel> remoteBundles)
	{
		Dictionary<string, AssetBundleModel> bundlesByLocalPath = new Dictionary<string, AssetBundleModel>();
		Dictionary<string, AssetBundleModel> bundlesByName = new Dictionary<string, AssetBundleModel>();
		foreach (AssetBundleModel remoteBundle in remoteBundles._foreach())
		{
			bundlesByName[remoteBundle.Name] = remoteBundle;
			bundlesByLocalPath[remoteBundle.LocalPath] = remoteBundle;
		}
        // Directory.GetFiles throws if the build pool folder does not exist, so that folder is
        // expected to be present.
        string[] files = Directory.GetFiles(LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH, "*.*", SearchOption.AllDirectories);
		HashSet<string> filesOnDisk = new HashSet<string>(files);
		foreach (string file in files)
		{
			// Files outside the quality folder are left unchanged by Replace, so path == file
			// skips them and they are kept.
			string path = file.Replace(LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH, string.Empty);
			int dashIndex = path.LastIndexOf('-');
			int dotIndex = path.LastIndexOf('.');
			int separatorIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
			if (path == file || dashIndex == -1 || dotIndex == -1 || separatorIndex == -1 || separatorIndex >= dashIndex || dashIndex >= dotIndex)
			{
				continue;
			}
			// The name is the text between the last dash and the last dot, prefixed by the folder.
			// For ui\menus\abc-main.bundle that gives baseName main, folder ui\menus\ and index
			// name ui/menus/main. A file without a dash after its last separator and before its
			// last dot is skipped.
			string baseName = path.Substring(dashIndex + 1, dotIndex - dashIndex - 1);
			string folder = path.Substring(0, separatorIndex + 1);
			string indexName = folder + baseName;
			indexName = indexName.Replace(Path.DirectorySeparatorChar, '/');
			if (bundlesByName.ContainsKey(indexName))
			{
				continue;
			}
			DBG.Log(string.Format("Deleting non-indexed file: {0}", file));
			try
			{
				// Removing the path from filesOnDisk lets the cache-record pass below invalidate any
				// record that still points at the deleted file.
				filesOnDisk.Remove(file);
				File.Delete(file);
			}
			catch (Exception deleteException)
			{
				DBG.Log("Unable to delete " + file + " \n\n" + deleteException, DBG.LogSeverity.WARN);
			}
			try
			{
				AssetBundleCache.Invalidate(indexName, true);
			}
			catch (Exception invalidateException)
			{
				DBG.Log("Unable to delete " + file + " \n\n" + invalidateException, DBG.LogSeverity.WARN);
			}
		}
		Dictionary<AssetBundleModel, string> toUpgrade = new Dictionary<AssetBundleModel, string>();
		foreach (AssetBundleCache.CacheRecord cachedAssetBundleRecord in AssetBundleCache.GetCachedAssetBundleRecords())
		{
			// Record paths use '/' and are relative to the quality folder.
			string recordFile = LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH + cachedAssetBundleRecord.Path.Replace('/', Path.DirectorySeparatorChar);
			if (!filesOnDisk.Contains(recordFile))
			{
				DBG.Log("Invalidating " + cachedAssetBundleRecord + " because it DNE on disk.");
				AssetBundleCache.Invalidate(cachedAssetBundleRecord.Name, true);
				continue;
			}
			AssetBundleModel indexedBundle;
			// Records for bundles that are not in the index, or whose path has not changed, are
			// left as they are.
			if (!bundlesByName.TryGetValue(cachedAssetBundleRecord.Name, out indexedBundle) || indexedBundle.Path == cachedAssetBundleRecord.Path)
			{
				continue;
			}
			// For example, a record at ui/abc-main.bundle indexed as ui/def-main.lz changes
			// extension and is deleted. Indexed as ui/def-main.bundle, it is renamed when
			// StrictDeletion is off.
			bool extensionChanged = Path.GetExtension(indexedBundle.Path) != Path.GetExtension(cachedAssetBundleRecord.Path);
			bool upgradeInPlace = false;
			// upgradeInPlace is always false here, so nothing is ever added to the upgrade map, and the
			// returned dictionary is always empty.
			if (upgradeInPlace && !StrictDeletion)
			{
				toUpgrade.Add(indexedBundle, recordFile);
				continue;
			}
			if (StrictDeletion || extensionChanged)
			{
				AssetBundleCache.Invalidate(cachedAssetBundleRecord.Name, true);
				try
				{
					if (File.Exists(recordFile))
					{
						filesOnDisk.Remove(recordFile);
						File.Delete(recordFile);
					}
				}
				catch (Exception ex2)
				{
					DBG.Log(string.Format("Unable to delete {0}. Exception: {1}", recordFile, ex2));
				}
				continue;
			}
			try
			{
				// Anything already at the new path is removed first, because File.Move fails when
				// the destination exists.
				string localPath = indexedBundle.LocalPath;
				if (File.Exists(localPath))
				{
					filesOnDisk.Remove(localPath);
					File.Delete(localPath);
				}
				DBG.Log(string.Format("Renaming {0} to {1}", recordFile, localPath));
				File.Move(recordFile, localPath);
				// filesOnDisk must match the disk after the rename, because later records are checked
				// against it.
				filesOnDisk.Remove(recordFile);
				filesOnDisk.Add(localPath);
				// Points the cache record at the new path after the move.
				AssetBundleCache.UpdatePath(indexedBundle);
			}
			catch (Exception ex3)
			{
				// When the rename fails, the record is invalidated and the old file removed, so
				// the bundle counts as missing rather than stale.
				DBG.Log(string.Format("Exception while renaming a bundle: {0} \nInvalidating {1} because it DNE on disk.", ex3, cachedAssetBundleRecord.Name));
				AssetBundleCache.Invalidate(cachedAssetBundleRecord.Name, true);
				if (File.Exists(recordFile))
				{
					filesOnDisk.Remove(recordFile);
					File.Delete(recordFile);
				}
			}
		}
		return toUpgrade;
	}

	/// <summary>
	/// Called from the load thread. It starts the upgrade coroutine on the main thread and polls
	/// every 100 ms until progress reaches Overall. It must not be called on the main thread, which
	/// would then block the coroutine it waits for.
	/// </summary>
	private static void UpgradeBundles(Dictionary<AssetBundleModel, string> bundlesToUpgrade)
	{
		Status = State.Upgrading;
		Overall = bundlesToUpgrade.Count;
		progress = 0;
		IEnumerator coroutine = UpgradeBundlesCoroutine(bundlesToUpgrade);
		MainThreadQueue.Enqueue(delegate
		{
			Main.GetInstance().StartCoroutine(coroutine);
		});
		while (progress < Overall)
		{
			Thread.Sleep(100);
		}
	}

    /// <summary>
    /// Handles one bundle per frame. It invalidates the record, rebuilds the bundle from the
    /// existing file with BundleUpgrader, and checks the SHA-1 of the result against
    /// DecompressedChecksum. The old file is deleted in every case, and the new one too unless both
    /// steps pass. Each entry saves the cache and raises progress, which ends the wait in
    /// UpgradeBundles.
    /// </summary>
    private static IEnumerator UpgradeBundlesCoroutine(Dictionary<AssetBundleModel, string> bundlesToUpgrade)
    {
        foreach (AssetBundleModel current in bundlesToUpgrade.Keys._foreach())
        {
            DBG.Log("Upgrading bundle " + current.Name);
            AssetBundleCache.Invalidate(current, false);
            string existingPath = bundlesToUpgrade[current];
            bool upgradeSucceeded = BundleUpgrader.Upgrade(current, existingPath);
            // The checksum is computed only when the upgrade succeeded; a failed upgrade counts as
            // unverified.
            bool upgradeVerified = !upgradeSucceeded ? false : Util.CalculateFileSHA1(current.LocalPath) == current.DecompressedChecksum;
            try
            {
                // If this delete throws, the rest of the block is skipped and the bundle is not
                // validated, but progress still advances below.
                File.Delete(existingPath);
                if (!upgradeSucceeded || !upgradeVerified)
                {
                    if (File.Exists(current.LocalPath))
                    {
                        File.Delete(current.LocalPath);
                    }
                    if (!upgradeSucceeded)
                    {
                        DBG.Log("Upgrade process failed for bundle " + current.Name, DBG.LogSeverity.ERROR);
                    }
                    else
                    {
                        DBG.Log("Upgrade verification failed for bundle " + current.Name, DBG.LogSeverity.ERROR);
                    }
                }
                else
                {
                    AssetBundleCache.Validate(current);
                }
            }
            catch
            {
                DBG.Log("File error while upgrading on-disk bundle", DBG.LogSeverity.WARN);
            }
            AssetBundleCache.Save();
            progress++;
            yield return null;
        }
        System.GC.Collect();
    }

    /// <summary>
    /// Runs after the upgrade step and before AssetBundleLoader.MapAssetBundleModels. A bundle
    /// counted as downloaded whose cache record fails IsFormatUpToDate is invalidated and then
    /// validated again; all other bundles are left alone.
    /// </summary>
    private static void UpdateCacheFormat(List<AssetBundleModel> remoteBundles)
	{
		foreach (AssetBundleModel bundle in remoteBundles._foreach())
		{
			if (AssetBundleCache.IsDownloaded(bundle) && !AssetBundleCache.IsFormatUpToDate(bundle))
			{
				AssetBundleCache.Invalidate(bundle, true);
				AssetBundleCache.Validate(bundle);
			}
		}
	}

    /// <summary>
    /// Keeps bundles that are neither FTUE bundles nor already downloaded. List.Sort uses
    /// AssetBundleModel's default comparison, so that comparison sets the download order, and
    /// PickStarterAssets keeps it.
    /// </summary>
    private static List<AssetBundleModel> GetBundlesToDownload(List<AssetBundleModel> remoteBundles)
    {
        var bundlesToDownload = new List<AssetBundleModel>();
        foreach (var item in remoteBundles._foreach())
        {
            if (FTUEAssetBundleCache.IsFTUEAssetBundle(item)==false && item.IsDownloaded==false)
            {
                bundlesToDownload.Add(item);
            }
        }
        bundlesToDownload.Sort();
        return bundlesToDownload;
    }
}
