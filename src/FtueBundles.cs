/*
 * Copies the first-time-user guide's bundles out of Resources into the bundle folder's Game
 * directory whenever the packaged version text differs from the version recorded in the bundle
 * folder. The list of bundles comes from an HD or SD manifest chosen by device quality, and files
 * that already exist are left alone. The new version is recorded only after every listed bundle
 * has been handled, so a failure makes the next Sync try again.
 */
using System;
using System.IO;
using UnityEngine;

public class FtueBundles
{
	public static void Sync()
	{
		string packagedVersion = GetPackagedVersion();
		if (GetCurrentVersion() != packagedVersion)
		{
			string bundleFolder = BundleDownloader.BundleFolder + "/Game";
			if (!Directory.Exists(bundleFolder))
			{
				Directory.CreateDirectory (bundleFolder);
			}
			
			string bundleList = (BundleMgr.GetDeviceVariant().Quality == BundleUtil.Quality.HD) ? "ftue_bundles_hd" : "ftue_bundles_sd";
			
			TextAsset list = Resources.Load<TextAsset> (bundleList);
			if (list != null)
			{
				// Splitting on newline and trimming handles CRLF endings, and blank lines are
				// skipped.
				string[] manifest = list.text.Split ('\n');
				foreach (string bundle in manifest)
				{
					string path = bundle.Trim ();
					if (path == string.Empty)
					{
						continue;
					}
					try
					{
						string bundlePath = bundleFolder + "/" + path;
						// Existing complete files are skipped, so a sync that stopped part way
						// resumes where it left off.
						if (!File.Exists (bundlePath))
						{
							// remove incomplete bundle, when it exists
							if(File.Exists(bundlePath + ".part"))
							{
								File.Delete(bundlePath + ".part");
							}
							// extract precompiled bundle from Resources folder
							TextAsset bundleData = Resources.Load<TextAsset>(path);
							// Writing to a .part file and moving it into place afterwards means a
							// crash leaves only the .part file, which the next run deletes before
							// extracting again.
							using (var output = IOUtil.OpenWrite(bundlePath + ".part"))
							{
								output.Write(bundleData.bytes, 0, bundleData.bytes.Length);
							}
							Resources.UnloadAsset(bundleData);
							// bundle is ready to use
							File.Move(bundlePath + ".part", bundlePath);
							// exclude all ftue bundles from backup
							IOUtil.DeviceSetNoBackup(bundlePath);
						}
					}
					catch (Exception e)
					{
						// Returning here skips SetCurrentVersion, so the version stays mismatched
						// and the next Sync retries the remaining bundles.
						DBG.Log("[Bundles] Exception while trying to extract ftue bundle name: " + e, DBG.LogSeverity.ERROR);
						// those bundles are required to finish ftue
						// it will imapct on ftue npc and entire ftue process
						return;
					}
				}
			}
			Resources.UnloadAsset(list);
			
			// The version file is written only after the loop finishes without an exception.
			SetCurrentVersion(packagedVersion);
		}
	}

	private static string GetCurrentVersion()
	{
		string path = BundleDownloader.BundleFolder + "/ftue_content_version.txt";
		try
		{
			if (File.Exists(path))
			{
				// The whole file text is compared with the packaged text as is, with no trimming.
				return File.ReadAllText(path);
			}
		}
		catch(Exception e)
		{
			DBG.Log("[Bundles] Exception while trying to read ftue_version.txt: "+e, DBG.LogSeverity.ERROR);
		}
		return string.Empty;
	}

	private static void SetCurrentVersion(string version)
	{
		string path = BundleDownloader.BundleFolder + "/ftue_content_version.txt";
		try
		{
			File.WriteAllText(path, version);
			IOUtil.DeviceSetNoBackup(path);
		}
		catch(Exception e)
		{
			DBG.Log("[Bundles] Exception while trying to write ftue_version.txt: "+e, DBG.LogSeverity.ERROR);
		}
	}
	
	private static string GetPackagedVersion()
	{
		TextAsset version = Resources.Load<TextAsset>("ftue_bundles_version");
		if(version == null)
		{
			// the version doesn't exist, refuse to sync
			return string.Empty;
		}
		string result = version.text;
		Resources.UnloadAsset(version);
		
		return result;
	}
}
