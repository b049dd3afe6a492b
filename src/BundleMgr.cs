using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loaded asset bundles: the variant this device uses, whether the bundles a loading gate needs
/// are in, and which live objects use which bundle (AddRef), so a bundle stays loaded while any of
/// them is alive.
/// </summary>
public static class BundleMgr
{
	private static Dictionary<string, List<GameObject>> s_refs = new Dictionary<string, List<GameObject>>();

	public static BundleUtil.Variant GetDeviceVariant()
	{
		BundleUtil.Variant variant = new BundleUtil.Variant();
		variant.Compression = (BundleUtil.Compression)Enum.Parse(typeof(BundleUtil.Compression), ScalabilityMgr.GetDeviceCompression().ToString());
		variant.Quality = ScalabilityMgr.GetAssetQuality();
		switch (Application.platform)
		{
		case RuntimePlatform.Android:
			variant.Platform = BundleUtil.Platform.Android;
			break;
		case RuntimePlatform.IPhonePlayer:
			variant.Platform = BundleUtil.Platform.IOS;
			break;
		default:
			variant.Platform = BundleUtil.Platform.Standalone;
			break;
		}
		variant.Flags = BundleUtil.VariantFlags.Compression | BundleUtil.VariantFlags.Quality | BundleUtil.VariantFlags.Platform;
		return variant;
	}

	/// <summary>
	/// The install and preload gates need the starter bundles; the others need every bundle.
	/// </summary>
	public static bool IsReady(BundleConfig.LoadingGate gate)
	{
		if (AssetBundleDownloader.Status == AssetBundleDownloader.State.Complete)
		{
			return true;
		}
		switch (gate)
		{
		case BundleConfig.LoadingGate.install:
		case BundleConfig.LoadingGate.preload:
			return AssetBundleDownloader.StarterAssetsComplete;
		default:
			return false;
		}
	}

	/// <summary>
	/// Records that owner uses the bundle holding path; false when no bundle holds it.
	/// </summary>
	public static bool AddRef(string path, GameObject owner)
	{
		AssetBundleModel bundle = AssetBundleLoader.GetBundleForAsset(path);
		if (bundle == null)
		{
			return false;
		}
		List<GameObject> owners;
		if (!s_refs.TryGetValue(bundle.Name, out owners))
		{
			owners = new List<GameObject>();
			s_refs[bundle.Name] = owners;
		}
		owners.RemoveAll(o => o == null);
		if (!owners.Contains(owner))
		{
			owners.Add(owner);
		}
		return true;
	}

	/// <summary>
	/// How many live objects use the bundle.
	/// </summary>
	public static int GetRefCount(string bundleName)
	{
		List<GameObject> owners;
		if (!s_refs.TryGetValue(bundleName, out owners))
		{
			return 0;
		}
		owners.RemoveAll(o => o == null);
		return owners.Count;
	}
}
