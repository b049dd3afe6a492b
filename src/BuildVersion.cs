/// <summary>
/// The version and branch of this build.
/// </summary>
public class BuildVersion
{
	public enum BuildBranch
	{
		Dev,
		QA,
		QAADK,
		Stage,
		Live,
		LiveADK,
		LiveFacebook,
		LiveAsia,
		LiveADKAsia
	}

	public const string DataVersion = "1";

	public int VersionMajor = 1;
	public int VersionMinor = 0;
	public int VersionBuild = 0;
	public BuildBranch Branch = BuildBranch.Dev;
	public string Language
	{
		// Read from LocMgr on every get, not stored here.
		get { return LocMgr.instance.Language; }
	}

	public string AssetBundlesBranch
	{
		// The branch's enum name, for example "LiveAsia".
		get { return Branch.ToString(); }
	}

	public string MasterVersionString
	{
		// With the defaults this gives "1.0.0".
		get { return VersionMajor + "." + VersionMinor + "." + VersionBuild; }
	}

	public string DisplayVersionString
	{
		// For example "1.0.0 (Dev)"; GetVersionString gives the master string without the branch.
		get { return MasterVersionString + " (" + Branch + ")"; }
	}

	public string GetVersionString()
	{
		return MasterVersionString;
	}
}
