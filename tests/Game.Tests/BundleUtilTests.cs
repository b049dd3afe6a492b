/*
 * Checks how BundleUtil classifies an asset bundle from its folder path and what it derives from
 * that type: whether it is a game bundle or one counted by IsLANRATRABundle, whether it uses mip
 * maps, and which variant flags it gets.
 */
using System;
using Xunit;

public class BundleUtilTests
{
	[Fact]
	public void ABundlesFolderGivesItsTypeAndItsVariants()
	{
		BundleUtil.BundleType type = BundleUtil.BundleTypeFromPath("Assets/Art/Game/Buildings/townhall_01");
		Assert.Equal(BundleUtil.BundleType.Building, type);
		Assert.True(BundleUtil.IsLANRATRABundle(type));
		Assert.True(BundleUtil.UsesMipMaps(type));
		Assert.Equal(BundleUtil.VariantFlags.Compression | BundleUtil.VariantFlags.Quality, BundleUtil.BundleVariantsForType(type));
		Assert.Equal(BundleUtil.BundleType.UIPrefab, BundleUtil.BundleTypeFromPath("Assets/Art/Game/UI/prefab_hud"));
		Assert.False(BundleUtil.IsLANRATRABundle(BundleUtil.BundleType.UIPrefab));
		Assert.False(BundleUtil.IsGameBundle(BundleUtil.BundleTypeFromPath("Assets/Art/EventSys/splash")));
		// A path outside the known folders makes BundleTypeFromPath throw, and Assert.Throws only
		// passes for exactly System.Exception, not for a subclass of it.
		Assert.Throws<Exception>(() => BundleUtil.BundleTypeFromPath("Assets/Somewhere/else"));
	}
}
