using System.Collections.Generic;

/// <summary>
/// Knows which downloaded bundle holds each asset, from the bundle index that the downloader read.
/// </summary>
public static class AssetBundleLoader
{
	private static Dictionary<string, AssetBundleModel> s_bundlesByAsset = new Dictionary<string, AssetBundleModel>();
	private static Dictionary<string, AssetBundleModel> s_bundlesByName = new Dictionary<string, AssetBundleModel>();

	public static void MapAssetBundleModels(List<AssetBundleModel> bundles)
	{
		lock (s_bundlesByAsset)
		{
			s_bundlesByAsset.Clear();
			s_bundlesByName.Clear();
			foreach (AssetBundleModel bundle in bundles)
			{
				s_bundlesByName[bundle.Name] = bundle;
				if (bundle.Assets == null)
				{
					continue;
				}
				foreach (string asset in bundle.Assets)
				{
					s_bundlesByAsset[asset] = bundle;
				}
			}
		}
	}

	/// <summary>
	/// The bundle holding the asset at path (with or without its extension), or null.
	/// </summary>
	public static AssetBundleModel GetBundleForAsset(string path)
	{
		lock (s_bundlesByAsset)
		{
			AssetBundleModel bundle;
			if (s_bundlesByAsset.TryGetValue(path, out bundle) || s_bundlesByAsset.TryGetValue(System.IO.Path.GetFileNameWithoutExtension(path), out bundle))
			{
				return bundle;
			}
			return null;
		}
	}

	public static AssetBundleModel GetBundle(string name)
	{
		lock (s_bundlesByAsset)
		{
			AssetBundleModel bundle;
			return s_bundlesByName.TryGetValue(name, out bundle) ? bundle : null;
		}
	}
}
