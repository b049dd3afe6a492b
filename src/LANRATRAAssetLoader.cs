/*
 * Rebuilds Unity objects from bundle assets on demand and caches them in one static dictionary
 * shared by all bundles. Load maps the requested type to an asset type, derives a 64-bit key from
 * the bundle filename hash and the asset's index, and builds the object only on a cache miss.
 * Atlases load their textures, and animations load their sprite collections, through Load as well,
 * so shared dependencies are built once and reused. Unload and DestroyCache destroy cached
 * objects, while Untrack only forgets one and leaves it alive for the caller.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class LANRATRAAssetLoader {
	/// <summary>
	/// Maps asset keys to built objects; components are stored as themselves, so destroying one
	/// means destroying its host GameObject.
	/// </summary>
	private static Dictionary<ulong, UnityEngine.Object> Objects = new Dictionary<ulong, UnityEngine.Object>();

	public static T Load<T>(LANRATRABundle bundle, string assetName) where T : UnityEngine.Object {
		LANRATRAAsset.AssetType assetType = AssetTypeFromType(typeof(T));

		ulong id = GetAssetIdentifier(bundle, assetName, assetType);
		// 0 marks an asset that the bundle does not list under this name and type.
		if (id == 0) {
			return null;
		}

		if (!Objects.ContainsKey(id)) {
			UnityEngine.Object obj = BuildObject(bundle, assetName, assetType);
			if (obj == null) {
				return null;
			}

			Objects[id] = obj;
		}

		return Objects[id] as T;
	}

	/// <summary>
	/// Drops the cache entry before destroying, so a later Load rebuilds the object. Components are
	/// created on their own GameObjects, so the whole GameObject is destroyed.
	/// </summary>
	public static void Unload(LANRATRABundle bundle, string assetName, LANRATRAAsset.AssetType assetType) {
		ulong id = GetAssetIdentifier(bundle, assetName, assetType);
		if (Objects.ContainsKey(id)) {
			UnityEngine.Object obj = Objects[id];
			Objects.Remove(id);
			UnityEngine.Object.Destroy(obj is Component ? ((Component)obj).gameObject : obj);
		}
	}

	/// <summary>
	/// The object stays alive and is no longer destroyed by Unload or DestroyCache; the caller owns
	/// it, and a later Load builds a fresh one.
	/// </summary>
	public static void Untrack(LANRATRABundle bundle, string assetName, LANRATRAAsset.AssetType assetType) {
		ulong id = GetAssetIdentifier(bundle, assetName, assetType);
		if (Objects.ContainsKey(id)) {
			Objects.Remove(id);
		}
	}

	/// <summary>
	/// Assets that were never loaded have no cache entry, and Unload skips them.
	/// </summary>
	public static void UnloadAll(LANRATRABundle bundle) {
		foreach (LANRATRABundle.AssetInfo info in bundle.Assets) {
			Unload(bundle, info.Name, info.Type);
		}
	}

	public static void DestroyCache() {
		foreach (UnityEngine.Object obj in Objects.Values) {
			UnityEngine.Object.Destroy(obj is Component ? ((Component)obj).gameObject : obj);
		}
		Objects.Clear();
	}

	/// <summary>
	/// The filename hash fills the upper 32 bits and the index of the first asset matching name and
	/// type fills the lower 32: hash 0x1234ABCD and index 5 give 0x1234ABCD00000005.
	/// </summary>
	private static ulong GetAssetIdentifier(LANRATRABundle bundle, string name, LANRATRAAsset.AssetType type) {
		ulong bundleId = (uint)bundle.Filename.GetHashCode();
		bundleId = bundleId << 32;

		for (int i = 0; i < bundle.Assets.Length; i++) {
			if (bundle.Assets[i].Name == name && bundle.Assets[i].Type == type) {
				return bundleId | (uint)i;
			}
		}

		return 0;
	}

	public static LANRATRAAsset.AssetType AssetTypeFromType(System.Type t) {
		if (t == typeof(Texture2D)) {
			return LANRATRAAsset.AssetType.Texture;
		} else if (t == typeof(tk2dSpriteCollectionData)) {
			return LANRATRAAsset.AssetType.ComplexAtlas;
		} else if (t == typeof(UIAtlas)) {
			return LANRATRAAsset.AssetType.SimpleAtlas;
		} else if (t == typeof(tk2dSpriteAnimation)) {
			return LANRATRAAsset.AssetType.Animation;
		}

		// Any other type maps to Binary, for which BuildObject builds nothing, so Load of such a
		// type returns null.
		return LANRATRAAsset.AssetType.Binary;
	}

	/// <summary>
	/// Returns null when the bundle yields no asset of that name and type, when the record is of
	/// another class, or for Binary.
	/// </summary>
	private static UnityEngine.Object BuildObject(LANRATRABundle bundle, string assetName, LANRATRAAsset.AssetType assetType) {
		if (assetType == LANRATRAAsset.AssetType.Texture) {
			LANRATRATextureAsset texAsset = bundle.LoadAsset(assetName, assetType) as LANRATRATextureAsset;
			if (texAsset != null) {
				return BuildTexture(texAsset);
			}
		}
		
		if (assetType == LANRATRAAsset.AssetType.ComplexAtlas) {
			LANRATRAComplexAtlasAsset complexAsset = bundle.LoadAsset(assetName, assetType) as LANRATRAComplexAtlasAsset;
			if (complexAsset != null) {
				return BuildTk2dCollection(bundle, complexAsset);
			}
		}

		if (assetType == LANRATRAAsset.AssetType.SimpleAtlas) {
			LANRATRASimpleAtlasAsset simpleAsset = bundle.LoadAsset(assetName, assetType) as LANRATRASimpleAtlasAsset;
			if (simpleAsset != null) {
				return BuildNGUIAtlas(bundle, simpleAsset);
			}
		}

		if (assetType == LANRATRAAsset.AssetType.Animation) {
			LANRATRAAnimationAsset animationAsset = bundle.LoadAsset(assetName, assetType) as LANRATRAAnimationAsset;
			if (animationAsset != null) {
				return BuildTk2dAnimation(bundle, animationAsset);
			}
		}
	
		return null;
	}
	
	private static Texture2D BuildTexture(LANRATRATextureAsset asset) {
		// The mip flag must match how the asset was built, because LoadRawTextureData expects
		// bytes for exactly this size, format and mip chain.
		Texture2D tex = new Texture2D(asset.Width, asset.Height, GetUnityFormat(asset.Format), asset.MipLevels > 1);
		tex.name = asset.Name;
		tex.filterMode = GetUnityFilterMode(asset.FilterMode);
		tex.wrapMode = GetUnityWrapMode(asset.WrapMode);
		tex.LoadRawTextureData(asset.Data);
		// No mip regeneration, and the CPU copy is released, so the texture can no longer be read
		// back from script.
		tex.Apply(false, true);
		return tex;
	}
	
	private static tk2dSpriteCollectionData BuildTk2dCollection(LANRATRABundle bundle, LANRATRAComplexAtlasAsset asset) {
		// The component lives on an inactive GameObject hidden from the hierarchy.
		GameObject container = new GameObject();
		container.SetActive(false);
		container.hideFlags = HideFlags.HideInHierarchy;
		tk2dSpriteCollectionData collection = container.AddComponent<tk2dSpriteCollectionData>();
		collection.name = asset.Name;
		
		collection.spriteDefinitions = new tk2dSpriteDefinition[asset.Sprites.Length];

		// Goes through the cache, so several atlases naming one texture share a single Texture2D.
		Texture2D texture = Load<Texture2D>(bundle, asset.TextureName);
		Shader shader = Resources.Load(Util.GetShaderAssetName(asset.ShaderName)) as Shader;
		Material material = new Material(shader);
		material.mainTexture = texture;
		material.name = texture.name;
		if (asset.ShaderName.EndsWith("_SeparateAlpha")) {
			// The name is built from the texture name with "_SD" removed; otherwise a fixed alpha
			// name is tried.
			string diffuseName = asset.TextureName.Replace("_SD", string.Empty);
			Texture2D alpha = Load<Texture2D>(bundle, diffuseName + "_SeparateAlpha");
			if (alpha == null) {
				alpha = Load<Texture2D>(bundle, "atlas0_SeparateAlpha");
			}

			// Only separate-alpha shaders receive the alpha texture and a white _TC colour.
			material.SetTexture("_SepAlphaTex", alpha);
			material.SetColor("_TC", Color.white);
		}

		for (int i = 0; i < asset.Sprites.Length; i++) {
			tk2dSpriteDefinition def = new tk2dSpriteDefinition();
			def.name = asset.Sprites[i].Name;
			def.material = material;
			def.positions = new Vector3[asset.Sprites[i].Positions.Length];
			def.uvs = new Vector2[asset.Sprites[i].UVs.Length];
			// Bounds are two zero vectors, and each position gets z 0 because the asset stores 2D
			// points.
			def.boundsData = new Vector3[2];
			for (int j = 0; j < def.positions.Length; j++) {
				Vector2 position = asset.Sprites[i].Positions[j];
				Vector2 uv = asset.Sprites[i].UVs[j];
				def.positions[j] = new Vector3(position.x, position.y, 0);
				def.uvs[j] = uv;
			}

			collection.spriteDefinitions[i] = def;
		}

		return collection;
	}

	private static UIAtlas BuildNGUIAtlas(LANRATRABundle bundle, LANRATRASimpleAtlasAsset asset) {
		GameObject container = new GameObject();
		container.SetActive(false);
		container.hideFlags = HideFlags.HideInHierarchy;
		UIAtlas atlas = container.AddComponent<UIAtlas>();
		atlas.name = asset.Name;

		Texture2D texture = Load<Texture2D>(bundle, asset.TextureName);
		Shader shader = Resources.Load(Util.GetShaderAssetName(asset.ShaderName)) as Shader;
		atlas.spriteMaterial = new Material(shader);
		atlas.spriteMaterial.mainTexture = texture;
		atlas.spriteMaterial.name = texture.name;
		if (asset.ShaderName.EndsWith("_SeparateAlpha")) {
			string diffuseName = asset.TextureName.Replace("_SD", string.Empty);
			// Unlike the tk2d path, there is no fallback alpha texture and _TC is not set.
			Texture2D alpha = Load<Texture2D>(bundle, diffuseName + "_SeparateAlpha");
			atlas.spriteMaterial.SetTexture("_SepAlphaTex", alpha);
		}

		atlas.mOriginalWidth = asset.Width;
		atlas.mOriginalHeight = asset.Height;
		for (int i = 0; i < asset.Sprites.Length; i++) {
			UISpriteData sprite = new UISpriteData();
			sprite.name = asset.Sprites[i].Name;
			// Reverses the builder's scaling and truncates toward zero: with width 512, 0.25 and
			// 0.375 give x 128 and width 192 - 128 = 64.
			sprite.x = (int)(asset.Sprites[i].Rect.x * asset.Width);
			sprite.y = (int)(asset.Sprites[i].Rect.y * asset.Height);
			sprite.width = (int)(asset.Sprites[i].Rect.z * asset.Width) - sprite.x;
			sprite.height = (int)(asset.Sprites[i].Rect.w * asset.Height) - sprite.y;
			sprite.borderLeft = (int)(asset.Sprites[i].Border.x * asset.Width);
			sprite.borderTop = (int)(asset.Sprites[i].Border.y * asset.Height);
			sprite.borderRight = (int)(asset.Sprites[i].Border.z * asset.Width);
			sprite.borderBottom = (int)(asset.Sprites[i].Border.w * asset.Height);
			sprite.paddingLeft = (int)(asset.Sprites[i].Padding.x * asset.Width);
			sprite.paddingTop = (int)(asset.Sprites[i].Padding.y * asset.Height);
			sprite.paddingRight = (int)(asset.Sprites[i].Padding.z * asset.Width);
			sprite.paddingBottom = (int)(asset.Sprites[i].Padding.w * asset.Height);

			atlas.spriteList.Add(sprite);
		}

		return atlas;
	}

	private static tk2dSpriteAnimation BuildTk2dAnimation(LANRATRABundle bundle, LANRATRAAnimationAsset asset) {
		GameObject container = new GameObject();
		container.SetActive(false);
		container.hideFlags = HideFlags.HideInHierarchy;
		tk2dSpriteAnimation animation = container.AddComponent<tk2dSpriteAnimation>();
		animation.name = asset.Name;
		
		animation.clips = new tk2dSpriteAnimationClip[asset.Clips.Length];
		for (int i = 0; i < animation.clips.Length; i++) {
			tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip();
			LANRATRAAnimationAsset.Clip clipData = asset.Clips[i];
			clip.name = clipData.Name;
			clip.fps = clipData.Framerate;
			clip.wrapMode = clipData.WrapMode;
			 
			clip.frames = new tk2dSpriteAnimationFrame[clipData.Frames.Length];
			for (int j = 0; j < clip.frames.Length; j++) {
				// index picks matching entries from AtlasNames and SpriteNames, which the builder
				// filled in step.
				int index = clipData.Frames[j];
				
				tk2dSpriteAnimationFrame frame = new tk2dSpriteAnimationFrame();
				// Loaded through the cache, so every frame from one atlas shares one collection
				// object.
				frame.spriteCollection = Load<tk2dSpriteCollectionData>(bundle, asset.AtlasNames[index]);
				
				// spriteId becomes the first definition whose name matches; if none matches, it
				// keeps the value a new frame starts with.
				for (int k = 0; k < frame.spriteCollection.spriteDefinitions.Length; k++) {
					if (frame.spriteCollection.spriteDefinitions[k].name == asset.SpriteNames[index]) {
						frame.spriteId = k;
						break;
					}
				}

				clip.frames[j] = frame;
			}

			animation.clips[i] = clip;
		}

		return animation;
	}
	
	
	/// <summary>
	/// Inverse of GetLANRATRAFormat in LANRATRAAssetBuilder; an unknown value falls back to RGBA32.
	/// </summary>
	public static TextureFormat GetUnityFormat(LANRATRATextureAsset.TextureFormat format) {
		switch (format) {
		case LANRATRATextureAsset.TextureFormat.RGBA32:
			return TextureFormat.RGBA32;
		case LANRATRATextureAsset.TextureFormat.RGB24:
			return TextureFormat.RGB24;
		case LANRATRATextureAsset.TextureFormat.RGBA16:
			return TextureFormat.RGBA4444;
		case LANRATRATextureAsset.TextureFormat.A8:
			return TextureFormat.Alpha8;
		case LANRATRATextureAsset.TextureFormat.ETC_RGB4:
			return TextureFormat.ETC_RGB4;
		case LANRATRATextureAsset.TextureFormat.DXT1_RGB4:
			return TextureFormat.DXT1;
		case LANRATRATextureAsset.TextureFormat.DXT5_RGBA8:
			return TextureFormat.DXT5;
		case LANRATRATextureAsset.TextureFormat.ATC_RGB4:
			return TextureFormat.ATC_RGB4;
		case LANRATRATextureAsset.TextureFormat.ATC_RGBA8:
			return TextureFormat.ATC_RGBA8;
		case LANRATRATextureAsset.TextureFormat.PVRTC_RGB2:
			return TextureFormat.PVRTC_RGB2;
		case LANRATRATextureAsset.TextureFormat.PVRTC_RGBA2:
			return TextureFormat.PVRTC_RGBA2;
		case LANRATRATextureAsset.TextureFormat.PVRTC_RGB4:
			return TextureFormat.PVRTC_RGB4;
		case LANRATRATextureAsset.TextureFormat.PVRTC_RGBA4:
			return TextureFormat.PVRTC_RGBA4;
		default:
			return TextureFormat.RGBA32;
		}
	}
	
	/// <summary>
	/// Unknown values fall back to Bilinear here, and to Clamp in GetUnityWrapMode below, as in the
	/// builder.
	/// </summary>
	public static FilterMode GetUnityFilterMode(LANRATRATextureAsset.TextureFilterMode mode) {
		switch (mode) {
		case LANRATRATextureAsset.TextureFilterMode.Bilinear:
			return FilterMode.Bilinear;
		case LANRATRATextureAsset.TextureFilterMode.Trilinear:
			return FilterMode.Trilinear;
		case LANRATRATextureAsset.TextureFilterMode.Point:
			return FilterMode.Point;
		}
		return FilterMode.Bilinear;
	}
	
	public static TextureWrapMode GetUnityWrapMode(LANRATRATextureAsset.TextureWrapMode mode) {
		switch (mode) {
		case LANRATRATextureAsset.TextureWrapMode.Clamp:
			return TextureWrapMode.Clamp;
		case LANRATRATextureAsset.TextureWrapMode.Repeat:
			return TextureWrapMode.Repeat;
		}
		return TextureWrapMode.Clamp;
	}
}
