/*
 * Initialize reads the FTUEAssetBundles text resource, parses it as XML, converts it to a
 * BXmlDocument, and indexes every AssetBundle element found anywhere under the root. Each bundle
 * is stored under each of its asset paths and under its own name. Asset paths with exactly three
 * segments also get a lowercase key with the middle folder dropped, which InferAssetPath uses.
 * IsEnabled is set only when a full load succeeds, so IsFTUEAssetBundle returns false until then.
 */
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Lightweight asset bundle lookup table loaded from the FTUEAssetBundles resource.
/// </summary>
public static class FTUEAssetBundleCache {
    //----------------------------------------------------------------------------------

    public static bool IsEnabled { get; private set; }

    static readonly Dictionary<string, AssetBundleModel> s_assetBundles = new Dictionary<string, AssetBundleModel>();
    static readonly Dictionary<string, string> s_fullPaths = new Dictionary<string, string>();

    /// <summary>
    /// Load the asset bundle cache.
    /// </summary>
    public static void Initialize() {
        using (ScopeProfiler timester = new ScopeProfiler("FTUEAssetBundleCache.Initialize", ProfileCategory.General))
        {
            // Load file
            var textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>("FTUEAssetBundles");
            if (textAsset == null)
            {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(textAsset.text);

            BXmlDocument xDoc = new BXmlDocument();
            xDoc.Load(xmlDoc);
            BXmlNode root = xDoc.Root;
            if (root.IsNull || !root.HasChildren)
            {
                return;
            }

            foreach (var assetBundleRecord in root.AllDescendents)
            {
                if (assetBundleRecord.Name == "AssetBundle")
                {
                    var model = new FTUEAssetBundleModel(assetBundleRecord);
                    foreach (var asset in model.Assets)
                    {
                        s_assetBundles[asset] = model;
                        // Example: asset "UI/Icons/Coin" splits into "ui", "icons", "coin", giving
                        // key "ui/coin" mapped to the original-case "UI/Icons/Coin"; paths with
                        // any other segment count get no key.
                        string[] parts = asset.ToLower().Split('/');
                        if (parts.Length == 3)
                        {
                            string key = parts[0] + "/" + parts[2]; // bundle/name, excluding mid folder
                            s_fullPaths[key] = asset;
                        }
                    }
                    // The bundle-name entry is written after the asset entries, and later bundles
                    // overwrite earlier ones with the same key.
                    s_assetBundles[model.Name] = model;
                }
            }

            IsEnabled = true;
        }
    }

    /// <summary>
    /// Both inputs are lowercased to match the keys built in Initialize; returns null when no
    /// three-segment asset produced that key.
    /// </summary>
    public static string InferAssetPath(string bundleFolder, string resourceName)
    {
        string key = bundleFolder.ToLower() + "/" + resourceName.ToLower();
        return s_fullPaths.ContainsKey(key) ? s_fullPaths[key] : null;
    }

    public static AssetBundleModel GetFTUEAssetBundle(string resource)
    {
        AssetBundleModel assetBundleModel;
        s_assetBundles.TryGetValue(resource, out assetBundleModel);
        return assetBundleModel;
    }

    public static bool IsFTUEAssetBundle(AssetBundleModel assetBundleModel)
    {
        if (!IsEnabled)
        {
            return false;
        }
        // A bundle with no assets never counts; otherwise a matching content checksum is enough,
        // and failing that the decompressed checksums must match.
        if(assetBundleModel.Assets.Count > 0)
        {
            var ftueAssetBundleModel = GetFTUEAssetBundle(assetBundleModel.Name);
            if(ftueAssetBundleModel == null)
            {
                return false;
            }
            if(ftueAssetBundleModel.ContentChecksum == assetBundleModel.ContentChecksum)
            {
                return true;
            }
            return ftueAssetBundleModel.DecompressedChecksum == assetBundleModel.DecompressedChecksum;
        }
        return false;
    }
}
