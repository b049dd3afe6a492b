/*
 * Models a bundle shipped inside the app's Resources instead of a CDN. It always reports as
 * downloaded and has no remote path. On first load it copies the resource bytes to a file under
 * the FTUE copy folder, then loads the bundle from that file.
 */
using System;
using System.IO;
using UnityEngine;
 
using BestHTTP;
using SevenZip.Compression.LZMA;

public sealed class FTUEAssetBundleModel : AssetBundleModel
{
    public FTUEAssetBundleModel(BXmlNode xml) : base(xml)
    {
        // LocalPath becomes the raw Path, which serves both as the Resources.Load key and as the
        // suffix of the copy path.
        this.RemotePath = null;
        this.LocalPath = this.Path;
    }

    public override bool IsDownloaded { get { return true; } }

    public override UnityEngine.AssetBundle LoadUnityBundleFromFile()
    {
        // The on-disk copy is created lazily on first load and reused afterwards.
        string cacheLocalPath = GetCopyPath();
        return UnityEngine.AssetBundle.LoadFromFile(cacheLocalPath);
    }

    public override LANRATRABundle LoadLANRATRABundleFromFile()
    {
        string cacheLocalPath = GetCopyPath();
        return LANRATRABundle.FromFile(cacheLocalPath);
    }

    private string GetCopyPath()
    {
        string cacheLocalPath = AssetBundleDownloader.LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH + this.LocalPath;
        if (!File.Exists(cacheLocalPath))
        {
            CreateOnDiskCopy();
        }
        return cacheLocalPath;
    }

    // Copy the ftue asset bundle from the resources folder into the device path
    private void CreateOnDiskCopy()
    {
        string cacheLocalPath = AssetBundleDownloader.LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH + this.LocalPath;
        string localFolderPath = System.IO.Path.GetDirectoryName(cacheLocalPath);

        if (!Directory.Exists(localFolderPath))
        {
            Directory.CreateDirectory(localFolderPath);
        }

        // When the resource is missing, nothing is written and the caller still receives the copy
        // path, which does not exist.
        TextAsset assetBundleFTUE = Resources.Load<TextAsset>(LocalPath);
        if (assetBundleFTUE != null)
        {
            File.WriteAllBytes(cacheLocalPath, assetBundleFTUE.bytes);
            Resources.UnloadAsset(assetBundleFTUE);
            IOUtil.DeviceSetNoBackup(cacheLocalPath);
        }
    }

    public override Exception Download(int attempt, Decoder decoder)
    {
        //Shouldn't be ever called
        throw new InvalidOperationException();
    }


}
