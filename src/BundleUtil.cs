/*
 * Classifies asset bundles from their folder path and decides, per bundle type, which variant axes
 * (compression, quality, platform) a bundle is built along and whether it uses mipmaps or a
 * separate alpha. Variant.ToString turns a chosen variant into a name suffix, limited to the axes
 * named in its flags. The nested enums list the allowed options.
 */
using System;
using System.Security.Cryptography;

public class BundleUtil
{
	public static bool IsLANRATRABundle(BundleType type)
	{
		// True for exactly five of the nine types.
		return type == BundleType.Building || type == BundleType.Unit
			|| type == BundleType.UIAtlas || type == BundleType.UIImage
			|| type == BundleType.Splash;
	}

	public static bool IsGameBundle(BundleType type)
	{
		// Every type except Splash counts as a game bundle.
		return type != BundleType.Splash;
	}

	public static VariantFlags BundleVariantsForType(BundleType type)
	{
		switch (type)
		{
		case BundleType.Building:
		case BundleType.Unit:
		case BundleType.UIAtlas:
		case BundleType.UIImage:
		case BundleType.Splash:
			return VariantFlags.Compression|VariantFlags.Quality;
		case BundleType.UIPrefab:
		case BundleType.UIFont:
		case BundleType.Audio:
			return VariantFlags.Platform;
		case BundleType.Tileset:
			return VariantFlags.Compression|VariantFlags.Platform;
		// All nine members are handled above, so only a value outside the declared members reaches
		// this throw.
		default:
			throw new Exception("Unknown bundle type!");
		}

	}

	public static BundleType BundleTypeFromPath(string path)
	{
		// Checks run in order and the first contained substring wins; separators must be forward
		// slashes. For example, "Assets/Art/Game/UI/atlas_main" gives UIAtlas, while
		// "Assets/Art/Game/UI/menu" matches nothing and throws.
		if (path.Contains("/Art/Game/Buildings/")) return BundleType.Building;
		if (path.Contains("/Art/Game/Units/")) return BundleType.Unit;
		if (path.Contains("/Art/Game/UI/atlas_")) return BundleType.UIAtlas;
		if (path.Contains("/Art/Game/UI/image_")) return BundleType.UIImage;
		if (path.Contains("/Art/Game/UI/prefab_")) return BundleType.UIPrefab;
		if (path.Contains("/Art/Game/UI/font_")) return BundleType.UIFont;
		if (path.Contains("/Art/Game/Audio/")) return BundleType.Audio;
		if (path.Contains("/Art/Game/Other/tileset_")) return BundleType.Tileset;
		if (path.Contains("/Art/EventSys/")) return BundleType.Splash;

		throw new Exception("Cannot determine bundle type from folder name!");
	}

	public static bool UsesSeparateAlpha(BundleType type, Compression compression)
	{
		bool hdr = IsLANRATRABundle(type);
		bool etc = (compression == Compression.ETC);
		// These three types also pass IsLANRATRABundle, so the result is true only for Building,
		// Unit or UIAtlas with ETC.
		bool image = (type == BundleType.Building || type == BundleType.Unit || type == BundleType.UIAtlas);
		return hdr && etc && image;
	}

	public static bool UsesMipMaps(BundleType type)
	{
		return (type == BundleType.Building || type == BundleType.Unit || type == BundleType.Tileset);
	}

	public enum BundleType
	{
		Building,
		Unit,
		UIAtlas,
		UIImage,
		UIPrefab,
		UIFont,
		Audio,
		Tileset,
		Splash,
	}

	public enum Compression
	{
		ATC,
		DXT,
		ETC,
		PVRTC,
	}

	public enum Quality
	{
		HD,
		SD,
	}

	public enum Platform
	{
		Android,
		IOS,
		Standalone,
	}

	/// <summary>
	/// The values are distinct bits, so axes combine in one field, as BundleVariantsForType does.
	/// </summary>
	[Flags]
	public enum VariantFlags
	{
		Compression = 1,
		Quality = 2,
		Platform = 4,
	}

	public struct Variant
	{
		public Compression Compression;
		public Quality Quality;
		public Platform Platform;
		public VariantFlags Flags;
		public override string ToString()
		{
			string result = string.Empty;
			// Parts are added in a fixed order, and only for flagged axes. For example,
			// Compression|Quality with ETC and SD gives "_ETC_SD", and no flags give an empty
			// string.
			if ((Flags&VariantFlags.Compression) != 0) result += '_' + Compression.ToString();
			if ((Flags&VariantFlags.Quality) != 0)	   result += '_' + Quality.ToString();
			if ((Flags&VariantFlags.Platform) != 0)    result += '_' + Platform.ToString();
			return result;
		}
	}
}
