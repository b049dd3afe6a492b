/*
 * Holds global static switches for log destinations and for per-category profiling, and maps each
 * ProfileCategory value to its switch.
 */
using System;

public class ProfileSettings
{
	public static bool LogToUnity = true;

	/// <summary>
	/// Defaults to false, unlike the other flags, which start true.
	/// </summary>
	public static bool LogToDbat;

	public static bool LogToHud = true;

	public static bool ProfileGeneral = true;

	public static bool ProfileNetwork = true;

	public static bool ProfileSerailization = true;

	public static bool ProfileMessageProcessing = true;

	public static bool ProfileGamePlay = true;

	public static bool ProfileGraphics = true;

	public static bool ProfileBinary = true;

	public static bool IsCategoryEnabled(ProfileCategory cat)
	{
		switch (cat)
		{
		// None is always disabled, whatever the flags say.
		case ProfileCategory.None:
			return false;
		case ProfileCategory.General:
			return ProfileSettings.ProfileGeneral;
		case ProfileCategory.Network:
			return ProfileSettings.ProfileNetwork;
		case ProfileCategory.Serialization:
			return ProfileSettings.ProfileSerailization;
		case ProfileCategory.MessageProcessing:
			return ProfileSettings.ProfileMessageProcessing;
		case ProfileCategory.GamePlay:
			return ProfileSettings.ProfileGamePlay;
		case ProfileCategory.Graphics:
			return ProfileSettings.ProfileGraphics;
		case ProfileCategory.Binary:
			return ProfileSettings.ProfileBinary;
		default:
			// Any category without a case here throws, so a new ProfileCategory member needs both
			// a matching flag and a case.
			throw new Exception("Missing flag to control profile category");
		}
	}
}
