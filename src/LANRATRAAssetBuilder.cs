/*
 * Turns editor objects into bundle asset records and passes them to LANRATRABundle.BuildBundle.
 * BuildAsset inspects each object and hands it to one converter: textures become raw pixel data,
 * tk2d sprite collections keep per-sprite vertex positions and UVs, NGUI atlases get sprite
 * rectangles scaled to fractions of the atlas size, and tk2d animations get a shared sprite table
 * plus index-based clips. Format, filter and wrap enums are translated to the asset's own enums,
 * and logged errors go through the replaceable ErrorLogger.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LANRATRAAssetBuilder {
	public LANRATRAAssetBuilder() {}
	
	/// <summary>
	/// Objects that yield no asset (null, materials, unknown types) are dropped, so the bundle may
	/// hold fewer entries than were passed in.
	/// </summary>
	public static bool BuildBundle(string bundlePath, UnityEngine.Object[] assets) {
		List<LANRATRAAsset> lanratraAssets = new List<LANRATRAAsset>();
		foreach (UnityEngine.Object obj in assets) {
			LANRATRAAsset lanratraAsset = BuildAsset(obj);
			if (lanratraAsset != null) {
				lanratraAssets.Add(lanratraAsset);
			}
		}

		return LANRATRABundle.BuildBundle(bundlePath, lanratraAssets.ToArray());
	}
	
	/// <summary>
	/// The checks run in order, so a GameObject carrying several supported components is converted
	/// only by the first match: sprite collection, then animation, then NGUI atlas.
	/// </summary>
	public static LANRATRAAsset BuildAsset(UnityEngine.Object obj) {
		if (obj != null) {
			if (obj is Texture2D) {
				return CreateTextureAsset(obj as Texture2D);
			}
			else if (obj is GameObject && (obj as GameObject).GetComponent<tk2dSpriteCollectionData>() != null) { 
				tk2dSpriteCollectionData collection = (obj as GameObject).GetComponent<tk2dSpriteCollectionData>();
				return CreateComplexAtlasAsset(collection);
			}
			else if (obj is GameObject && (obj as GameObject).GetComponent<tk2dSpriteAnimation>() != null) {
				tk2dSpriteAnimation animation = (obj as GameObject).GetComponent<tk2dSpriteAnimation>();
				return CreateAnimationAsset(animation);
			}
			else if (obj is GameObject && (obj as GameObject).GetComponent<UIAtlas>() != null) {
				UIAtlas atlas = (obj as GameObject).GetComponent<UIAtlas>();
				return CreateSimpleAtlasAsset(atlas);
			} 
			else if (obj is Material) {
				//Material materials are just ignored
			}
			else {
				LogError(string.Format("Error adding asset \"{0}\" to LANRATRABundle because the type is unknown", obj.name));
			}
		}

		return null;
	}

	private static LANRATRAAsset CreateTextureAsset(Texture2D texture) {
		Texture2D source = texture;
		// Formats with no mapping are labelled RGBA32, so their pixels are copied mip by mip into
		// a real RGBA32 texture; without this the raw bytes would not match the stored format. An
		// ARGB32 texture is rewritten this way, while an RGB24 one is stored as is.
		if (texture.format != TextureFormat.RGBA32 && GetLANRATRAFormat(texture.format) == LANRATRATextureAsset.TextureFormat.RGBA32) {
			source = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, texture.mipmapCount > 1);
			// Only levels present in both textures are copied.
			int mips = Math.Min(source.mipmapCount, texture.mipmapCount);
			for (int mip = 0; mip < mips; mip++) {
				source.SetPixels32(texture.GetPixels32(mip), mip);
			}
			// false keeps the copied mip levels instead of regenerating them from level 0.
			source.Apply(false);
		}
		// MipLevels and Data come from the converted copy when one was made; Format still derives
		// from the original format, which for copied textures yields RGBA32.
		LANRATRATextureAsset ret = new LANRATRATextureAsset
		{
			Name = texture.name != null ? texture.name : "",
			Type = LANRATRAAsset.AssetType.Texture,
			Width = texture.width,
			Height = texture.height,
			MipLevels = source.mipmapCount,
			Format = GetLANRATRAFormat(texture.format),
			FilterMode = GetLANRATRAFilterMode(texture.filterMode),
			WrapMode = GetLANRATRAWrapMode(texture.wrapMode),
			Data = source.GetRawTextureData()
		};
		// The temporary copy is destroyed once its bytes are taken; the caller's texture is left
		// untouched.
		if (source != texture) {
			UnityEngine.Object.DestroyImmediate(source);
		}
		return ret;
	}

	private static LANRATRAAsset CreateComplexAtlasAsset(tk2dSpriteCollectionData collection) {
		LANRATRAComplexAtlasAsset ret = new LANRATRAComplexAtlasAsset();
		ret.Name = collection.name != null ? collection.name : "";
		ret.Type = LANRATRAAsset.AssetType.ComplexAtlas;
		// Texture and shader are read from the first sprite only, so every sprite is taken to
		// share one material, and an empty collection throws here.
		ret.TextureName = collection.spriteDefinitions[0].material.mainTexture.name;
		ret.ShaderName = collection.spriteDefinitions[0].material.shader.name;

		ret.Sprites = new LANRATRAComplexAtlasAsset.Sprite[collection.spriteDefinitions.Length];
		for (int i = 0; i < ret.Sprites.Length; i++) {
			LANRATRAComplexAtlasAsset.Sprite sprite = new LANRATRAComplexAtlasAsset.Sprite();
			sprite.Name = collection.spriteDefinitions[i].name != null ? collection.spriteDefinitions[i].name : "";

			sprite.Positions = new Vector2[collection.spriteDefinitions[i].positions.Length];
			sprite.UVs = new Vector2[collection.spriteDefinitions[i].uvs.Length];
			// The z of each position is dropped, and uvs is read at the same index, so it must
			// have at least as many entries as positions.
			for (int j = 0; j < sprite.Positions.Length; j++) {
				Vector3 position = collection.spriteDefinitions[i].positions[j];
				sprite.Positions[j] = new Vector2(position.x, position.y);

				Vector2 uv = collection.spriteDefinitions[i].uvs[j];
				sprite.UVs[j] = uv;
			}

			ret.Sprites[i] = sprite;
		}

		return ret;
	}

	private static LANRATRAAsset CreateSimpleAtlasAsset(UIAtlas atlas) {
		LANRATRASimpleAtlasAsset ret = new LANRATRASimpleAtlasAsset();
		ret.Name = atlas.name != null ? atlas.name : "";
		ret.Type = LANRATRAAsset.AssetType.SimpleAtlas;
		ret.TextureName = atlas.texture.name;
		ret.ShaderName = atlas.spriteMaterial.shader.name;
		ret.Width = atlas.GetOriginalTextureWidth();
		ret.Height = atlas.GetOriginalTextureHeight();

		ret.Sprites = new LANRATRASimpleAtlasAsset.Sprite[atlas.spriteList.Count];
		for (int i = 0; i < ret.Sprites.Length; i++) {
			LANRATRASimpleAtlasAsset.Sprite sprite = new LANRATRASimpleAtlasAsset.Sprite();
			UISpriteData data = atlas.spriteList[i];

			sprite.Name = data.name != null ? data.name : "";
			// Rect holds the left, top, right and bottom edges as fractions of the original size,
			// not a width and height: in a 512-wide atlas, x 128 and width 64 give 0.25 and 0.375.
			// A zero width or height gives infinite or NaN values.
			sprite.Rect.x = data.x / (float)ret.Width;
			sprite.Rect.y = data.y / (float)ret.Height;
			sprite.Rect.z = (data.x + data.width) / (float)ret.Width;
			sprite.Rect.w = (data.y + data.height) / (float)ret.Height;
			// Each border and padding side is divided by the size on its own axis: width for left
			// and right, height for top and bottom.
			sprite.Border.x = data.borderLeft / (float)ret.Width;
			sprite.Border.y = data.borderTop / (float)ret.Height;
			sprite.Border.z = data.borderRight / (float)ret.Width;
			sprite.Border.w = data.borderBottom / (float)ret.Height;
			sprite.Padding.x = data.paddingLeft / (float)ret.Width;
			sprite.Padding.y = data.paddingTop / (float)ret.Height;
			sprite.Padding.z = data.paddingRight / (float)ret.Width;
			sprite.Padding.w = data.paddingBottom / (float)ret.Height;

			ret.Sprites[i] = sprite;
		}

		return ret;
	}

	private static LANRATRAAsset CreateAnimationAsset(tk2dSpriteAnimation animation) {
		LANRATRAAnimationAsset ret = new LANRATRAAnimationAsset();
		ret.Name = animation.name != null ? animation.name : "";
		ret.Type = LANRATRAAsset.AssetType.Animation;

		// list and atlasList grow in step with uniqueCompare, so one index names the same atlas
		// and sprite pair in all three.
		List<string> list = new List<string>();
		List<string> atlasList = new List<string>();
		List<string> uniqueCompare = new List<string>();
		foreach (tk2dSpriteAnimationClip clip in animation.clips) {
			foreach (tk2dSpriteAnimationFrame frame in clip.frames) {
				// Frames whose spriteId lies outside their collection are left out of the table.
				if (frame.spriteId < 0 || frame.spriteId >= frame.spriteCollection.spriteDefinitions.Length) {
					continue;
				}
				string spriteName = frame.spriteCollection.spriteDefinitions[frame.spriteId].name;
				string atlasName = frame.spriteCollection.name;
				// The key joins atlas and sprite names, so a sprite name reused in two atlases
				// gives two entries.
				string compare = atlasName + "|" + spriteName;
				
				if (!uniqueCompare.Contains(compare)) {
					list.Add(spriteName);
					atlasList.Add(atlasName);
					uniqueCompare.Add(compare);
				}
			}
		}

		ret.SpriteNames = list.ToArray();
		ret.AtlasNames = atlasList.ToArray();

		List<LANRATRAAnimationAsset.Clip> clipList = new List<LANRATRAAnimationAsset.Clip>();
		foreach (tk2dSpriteAnimationClip clip in animation.clips) {
			if (clip == null) {
				continue;
			}
			LANRATRAAnimationAsset.Clip clipData = new LANRATRAAnimationAsset.Clip();

			clipData.Name = clip.name != null ? clip.name : "";
			clipData.Framerate = clip.fps;
			clipData.WrapMode = clip.wrapMode;

			// A frame skipped here keeps the default 0 and so points at the first table entry.
			// With frames A|s1, A|s2, A|s1, the table is [A|s1, A|s2] and Frames becomes [0, 1,
			// 0].
			clipData.Frames = new int[clip.frames.Length];
			for (int i = 0; i < clipData.Frames.Length; i++) {
				if (clip.frames[i].spriteId < 0 || clip.frames[i].spriteId >= clip.frames[i].spriteCollection.spriteDefinitions.Length) {
					continue;
				}
				string spriteName = clip.frames[i].spriteCollection.spriteDefinitions[clip.frames[i].spriteId].name;
				string atlasName = clip.frames[i].spriteCollection.name;
				string compare = atlasName + "|" + spriteName;
				if (uniqueCompare.Contains(compare)) {
					clipData.Frames[i] = uniqueCompare.IndexOf(compare);
				}
			} 			

			clipList.Add(clipData);
		}

		ret.Clips = clipList.ToArray();

		return ret;
	}

	public static LANRATRATextureAsset.TextureFormat GetLANRATRAFormat(TextureFormat format) {
		switch (format) {
		case TextureFormat.RGBA32:
			return LANRATRATextureAsset.TextureFormat.RGBA32;
		case TextureFormat.RGB24:
			return LANRATRATextureAsset.TextureFormat.RGB24;
		case TextureFormat.RGBA4444:
			return LANRATRATextureAsset.TextureFormat.RGBA16;
		case TextureFormat.Alpha8:
			return LANRATRATextureAsset.TextureFormat.A8;
		case TextureFormat.ETC_RGB4:
			return LANRATRATextureAsset.TextureFormat.ETC_RGB4;
		case TextureFormat.DXT1:
			return LANRATRATextureAsset.TextureFormat.DXT1_RGB4;
		case TextureFormat.DXT5:
			return LANRATRATextureAsset.TextureFormat.DXT5_RGBA8;
		case TextureFormat.ATC_RGB4:
			return LANRATRATextureAsset.TextureFormat.ATC_RGB4;
		case TextureFormat.ATC_RGBA8:
			return LANRATRATextureAsset.TextureFormat.ATC_RGBA8;
		case TextureFormat.PVRTC_RGB2:
			return LANRATRATextureAsset.TextureFormat.PVRTC_RGB2;
		case TextureFormat.PVRTC_RGBA2:
			return LANRATRATextureAsset.TextureFormat.PVRTC_RGBA2;
		case TextureFormat.PVRTC_RGB4:
			return LANRATRATextureAsset.TextureFormat.PVRTC_RGB4;
		case TextureFormat.PVRTC_RGBA4:
			return LANRATRATextureAsset.TextureFormat.PVRTC_RGBA4;
		default:
			// Unlisted formats are labelled RGBA32; CreateTextureAsset converts their data to match.
			return LANRATRATextureAsset.TextureFormat.RGBA32;
		}
	}

	/// <summary>
	/// Any mode not listed falls back to Bilinear, matching GetUnityFilterMode in
	/// LANRATRAAssetLoader.
	/// </summary>
	public static LANRATRATextureAsset.TextureFilterMode GetLANRATRAFilterMode(FilterMode mode) {
		switch (mode) {
		case FilterMode.Bilinear:
			return LANRATRATextureAsset.TextureFilterMode.Bilinear;
		case FilterMode.Trilinear:
			return LANRATRATextureAsset.TextureFilterMode.Trilinear;
		case FilterMode.Point:
			return LANRATRATextureAsset.TextureFilterMode.Point;
		}
		return LANRATRATextureAsset.TextureFilterMode.Bilinear;
	}

	/// <summary>
	/// Any other wrap mode is stored as Clamp.
	/// </summary>
	public static LANRATRATextureAsset.TextureWrapMode GetLANRATRAWrapMode(TextureWrapMode mode) {
		switch (mode) {
		case TextureWrapMode.Clamp:
			return LANRATRATextureAsset.TextureWrapMode.Clamp;
		case TextureWrapMode.Repeat:
			return LANRATRATextureAsset.TextureWrapMode.Repeat;
		}
		return LANRATRATextureAsset.TextureWrapMode.Clamp;
	}

	public static void LogError(string text) {
		ErrorLogger(text);
	}

	/// <summary>
	/// Can be reassigned to send every builder error, including failed animation saves, somewhere
	/// other than DBG.Log.
	/// </summary>
	public static Action<string> ErrorLogger = delegate(string t) { DBG.Log(t, DBG.LogSeverity.ERROR); };
}
