/*
 * Turns UI asset names into resource paths and loads atlases, textures, fonts and prefabs through
 * Util's caching loader. A uiBundles entry in the game config takes priority over the fixed folder
 * for each asset type. Failed loads return null, except fonts, which fall back to built-in Arial.
 * Errors are logged as severe unless the off_rails bundles are not ready yet; prefab failures are
 * always logged.
 */
using UnityEngine;

public static class UIAssetMgr {
	/// <summary>
	/// True until the off_rails loading gate is ready, so failures during early loading are not
	/// logged.
	/// </summary>
	private static bool SquelchErrors
	{
		get
		{
			return !BundleMgr.IsReady(BundleConfig.LoadingGate.off_rails);
		}
	}
	
	/// <summary>
	/// First tries to load the UIAtlas directly, then loads the prefab as a GameObject and takes
	/// its UIAtlas component.
	/// </summary>
	public static UIAtlas LoadAtlas(string atlasName)
	{
		string path = GetAssetPath(atlasName, UIAssetConfig.AssetType.atlas);
		UIAtlas atlas = Util.LoadResourceAndCacheBundle<UIAtlas>(path, ".prefab");
		
		// if UIAtlas comp was not found we look for[!] a prefab with it
		if (atlas == null)
		{
			var atlasObj = Util.LoadResourceAndCacheBundle<GameObject>(path, ".prefab");
			if (atlasObj != null)
				atlas = atlasObj.GetComponent<UIAtlas>();
		}
		
		if (atlas == null)
		{
			if (!SquelchErrors) DBG.Log("Failed to dynamically load UI atlas " + path, DBG.LogSeverity.SEVERE);
			return null;
		}
		
		return atlas;
	}
	
	/// <summary>
	/// On SD devices a missing texture is retried with an "_SD" suffix, for example
	/// UI/Source/Textures/foo becomes UI/Source/Textures/foo_SD.
	/// </summary>
	public static Texture LoadImage(string imageName)
	{
		if(imageName == "Default-Particle") {
			imageName = "default_particle";
		}
		
		string path = GetAssetPath(imageName, UIAssetConfig.AssetType.image);
		Texture texture = Util.LoadResourceAndCacheBundle<Texture2D>(path, ".png");
		if (texture == null && BundleMgr.GetDeviceVariant().Quality == BundleUtil.Quality.SD) {
			texture = Util.LoadResourceAndCacheBundle<Texture2D>(path + "_SD", ".png");
		}
		
		if (texture == null)
		{
			if (!SquelchErrors) DBG.Log("Failed to dynamically load UI texture " + path, DBG.LogSeverity.SEVERE);
			return null;
		}
		
		return texture;
	}
	
	/// <summary>
	/// Same steps as LoadImage, but with the loading-screen folder and without the name remapping.
	/// </summary>
	public static Texture LoadLoadingScreen(string imageName)
	{
		string path = GetAssetPath(imageName, UIAssetConfig.AssetType.loadingScreen);
		Texture texture = Util.LoadResourceAndCacheBundle<Texture2D>(path, ".png");
		if (texture == null && BundleMgr.GetDeviceVariant().Quality == BundleUtil.Quality.SD) {
			texture = Util.LoadResourceAndCacheBundle<Texture2D>(path + "_SD", ".png");
		}
				
		if (texture == null)
		{
			if (!SquelchErrors) DBG.Log("Failed to dynamically load UI texture " + path, DBG.LogSeverity.SEVERE);
			return null;
		}
		
		return texture;
	}
	
	/// <summary>
	/// A language-specific replacement overrides the requested font. "Arial" and every failed load
	/// return the built-in Arial font instead of null.
	/// </summary>
	public static Font LoadFont(string fontName)
	{
		string replacementFont = GetReplacementFont();
		if (replacementFont != null)
		{
			fontName = replacementFont;
		}
		
		if(fontName == "Arial")
		{
			return Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
		}
		
		string path = GetAssetPath(fontName, UIAssetConfig.AssetType.font);
		Font font = Util.LoadResourceAndCacheBundle<Font>(path, ".ttf");
		if (font == null)
		{
			if (!SquelchErrors) DBG.Log("Failed to dynamically load UI font " + fontName, DBG.LogSeverity.SEVERE);
			return Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
		}
		
		return font;
	}
	
	public static GameObject LoadPrefab(string prefabName)
	{
		string path = GetAssetPath(prefabName, UIAssetConfig.AssetType.prefab);
		GameObject gameObj = Util.LoadResourceAndCacheBundle<GameObject>(path, ".prefab");
		if (gameObj == null)
		{
			DBG.Log("Failed to dynamically load UI prefab " + path, DBG.LogSeverity.SEVERE);
			return null;
		}
		
		return gameObj;
	}
	
	/// <summary>
	/// Walks the whole hierarchy depth-first and refreshes any sprite, texture and label on each
	/// object.
	/// </summary>
	public static void RefreshDependencies(GameObject obj)
	{
		UISprite uiSprite = obj.GetComponent<UISprite>();
		if (uiSprite != null)
		{
			uiSprite.RefreshDependencies();
		}
		UITexture uiTexture = obj.GetComponent<UITexture>();
		if (uiTexture != null)
		{
			uiTexture.RefreshDependencies();
		}
		UILabel uiLabel = obj.GetComponent<UILabel>();
		if (uiLabel != null)
		{
			uiLabel.RefreshDependencies();
		}
		
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			RefreshDependencies(obj.transform.GetChild(i).gameObject);
		}
	}
	
	/// <summary>
	/// Registers the owner on the asset's bundle. For images on SD devices, a path with no
	/// reference found is retried with the "_SD" suffix.
	/// </summary>
	public static void AddRef(string assetName, UIAssetConfig.AssetType type, GameObject owner)
	{
		string path = GetAssetPath(assetName, type);
		bool foundRef = BundleMgr.AddRef(path, owner);
		
		if (!foundRef && type == UIAssetConfig.AssetType.image) {
			if (BundleMgr.GetDeviceVariant().Quality == BundleUtil.Quality.SD) {
				BundleMgr.AddRef(path + "_SD", owner);
			}
		}
	}
	
	/// <summary>
	/// A config entry maps to "UI/" + bundle + "/" + name; otherwise the type picks a folder, for
	/// example prefab "Shop" becomes "UI/Prefabs/Shop". An unknown type returns null.
	/// </summary>
	public static string GetAssetPath(string assetName, UIAssetConfig.AssetType type)
	{
		if (Main.gameConfig != null && Main.gameConfig.uiBundles != null && Main.gameConfig.uiBundles.ContainsKey(assetName))
		{
			UIAssetConfig config = Main.gameConfig.uiBundles[assetName];
			return "UI/" + config.bundle + "/" + config.name;
		}
		
		
		switch (type)
		{
		case UIAssetConfig.AssetType.atlas:
			return "UI/Source/UI_atlases/" + assetName;
			
		case UIAssetConfig.AssetType.image:
			return "UI/Source/Textures/" + assetName;
			
		case UIAssetConfig.AssetType.font:
			return "UI/Source/fonts/Dynamic/" + assetName;
			
		case UIAssetConfig.AssetType.prefab:
			return "UI/Prefabs/" + assetName;
            
		case UIAssetConfig.AssetType.loadingScreen:
			return "UI/Source/" + assetName;
			
		default:
			return null;
		}
	}

	/// <summary>
	/// Only the name's presence in uiBundles counts; the type is not consulted.
	/// </summary>
	private static bool IsAssetBundled(string assetName, UIAssetConfig.AssetType type)
	{
		return (Main.gameConfig != null && Main.gameConfig.uiBundles.ContainsKey(assetName));
	}
	
	/// <summary>
	/// Returns the font mapped to the current language, or null when there is no map or no entry
	/// for that language.
	/// </summary>
	private static string GetReplacementFont()
	{
		if (GlobalVars.FontReplacements == null)
			return null;
		
		if (GlobalVars.FontReplacements.ContainsKey(LocMgr.instance.Language))
		{
			return GlobalVars.FontReplacements[LocMgr.instance.Language];
		}
		
		return null;
	}
}
