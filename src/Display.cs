using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How an entity looks: the sprites of its current display state (and of a secondary state shown
/// over it) under a child object, with its shadow, glows, facing, colour, fades and the modes of
/// selecting, moving and placing. The states come from the entity's DisplayConfig.
/// </summary>
public class Display : MonoBehaviour
{
	public const string SECONDARY = "secondary";

	// Seconds of a fade when the caller gives none.
	private const float FADE_TIME = 1f;
	// Alpha of a building shown before it is bought.
	private const float ALPHA_MODE_ALPHA = 0.5f;
	// Depth offset that puts a dragged entity in front of all others.
	private const float FULL_FRONTAL_Z_OFFSET = -100f;
	private const float BLIP_TIME = 0.2f;
	private const float BLIP_SCALE = 0.1f;
	private const float WARP_IN_TIME = 0.5f;
	// How fast the shown facing turns to the body's direction (per second).
	private const float TURN_RATE = 10f;

	private static readonly string[] DIRECTION_NAMES = { "e", "ne", "n", "nw", "w", "sw", "s", "se" };

	/// <summary>
	/// The facing shown; it follows the body's direction over a few frames.
	/// </summary>
	public Vector3 interpolatedDirection = new Vector3(0f, -1f, 0f);

	private class Layer
	{
		public List<GameObject> objects = new List<GameObject>();
		public List<DisplayAssetConfig> assets = new List<DisplayAssetConfig>();
		public bool shown = true;
	}

	[NonSerialized]
	private Layer m_primary = new Layer();
	[NonSerialized]
	private Layer m_secondary = new Layer();
	[NonSerialized]
	private Layer m_shadow = new Layer();
	[NonSerialized]
	private Layer m_generalGlow = new Layer();
	[NonSerialized]
	private Layer m_auraGlow = new Layer();

	private GameObject m_display;
	private EntityController m_ec;
	private DisplayConfig m_config;

	private string m_state = string.Empty;
	private string m_assetState = string.Empty;
	private string m_secondaryState;
	private TagEnum m_lastAction = TagEnum.NULL;
	private string m_lastDirectionName = "s";
	private bool m_animationsPlaying = true;

	private bool m_hidden = false;
	private float m_fadeAlpha = 1f;
	private bool m_fading = false;
	private float m_fadeFrom;
	private float m_fadeTo;
	private float m_fadeDuration;
	private float m_fadeTime;
	private Action m_fadeComplete;

	private bool m_blipping = false;
	private float m_blipTime;
	private bool m_warping = false;
	private float m_warpTime;

	private Color m_entityColor = Color.white;
	private bool m_tintMode = false;
	private Color m_tintColor = Color.white;
	private bool m_alphaMode = false;
	private bool m_selectMode = false;
	private bool m_moveMode = false;
	private bool m_outlineAttackers = false;
	private bool m_moving = false;
	private Color m_footprintColor = Color.green;

	private bool m_fullFrontal = false;
	private float m_zDepthOffset;

	private bool m_shadowShown = true;
	private bool m_generalGlowShown = false;
	private bool m_auraGlowShown = false;
	private bool m_generalLevelShown = false;
	private int m_generalLevel;

	/// <summary>
	/// The child object that holds the entity's sprites; hiding the display deactivates it.
	/// </summary>
	public GameObject display
	{
		get
		{
			if (m_display == null)
			{
				m_display = new GameObject("display");
				m_display.transform.parent = transform;
				m_display.transform.localPosition = new Vector3(0f, 0f, m_zDepthOffset);
				m_display.transform.localScale = Vector3.one;
			}
			return m_display;
		}
	}

	public DisplayConfig config
	{
		get
		{
			if (m_config == null)
			{
				m_config = DisplayConfig.Get(ec != null ? ec.c : null);
			}
			return m_config;
		}
	}

	public Color EntityColor
	{
		get { return m_entityColor; }
		set
		{
			m_entityColor = value;
			ApplyColor();
		}
	}

	private EntityController ec
	{
		get
		{
			if (m_ec == null)
			{
				m_ec = GetComponent<EntityController>();
			}
			return m_ec;
		}
	}

	#region life cycle

	/// <summary>
	/// Takes the entity's display config afresh and shows its default state, in full colour,
	/// with no mode, glow or fade left from an earlier use of this object.
	/// </summary>
	public void Reset()
	{
		m_config = DisplayConfig.Get(ec != null ? ec.c : null);
		m_fading = false;
		m_fadeComplete = null;
		m_fadeAlpha = 1f;
		m_blipping = false;
		m_warping = false;
		display.transform.localScale = Vector3.one;

		ClearLayer(m_primary);
		ClearLayer(m_secondary);
		ClearLayer(m_shadow);
		ClearLayer(m_generalGlow);
		ClearLayer(m_auraGlow);

		m_entityColor = Color.white;
		m_tintMode = false;
		m_tintColor = Color.white;
		m_alphaMode = false;
		m_selectMode = false;
		m_moveMode = false;
		m_outlineAttackers = false;
		m_moving = false;
		m_footprintColor = Color.green;
		m_fullFrontal = false;
		m_zDepthOffset = m_config.zDepthOffset;
		ApplyZDepth();
		m_generalGlowShown = false;
		m_auraGlowShown = false;
		m_generalLevelShown = false;
		m_generalLevel = 0;
		m_animationsPlaying = true;

		if (ec != null && ec.isobody != null)
		{
			interpolatedDirection = ec.isobody.direction;
		}
		else
		{
			interpolatedDirection = new Vector3(0f, -1f, 0f);
		}
		m_lastDirectionName = GetDirectionName(interpolatedDirection, "s");

		m_secondaryState = null;
		m_state = m_config.defaultState;
		m_assetState = m_config.defaultState;
		m_lastAction = Tag.GetTagFromString(m_state);
		List<DisplayAssetConfig> assets;
		if (m_config.states.TryGetValue(m_assetState, out assets))
		{
			BuildLayer(m_primary, assets);
		}
		m_shadowShown = true;
		BuildLayer(m_shadow, m_config.shadowAssets);

		m_hidden = false;
		display.SetActive(true);
		ApplyColor();
		ApplyAnimation(true);
		UpdateShadowPosition();
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		UpdateDirection(dt);
		UpdateFade(dt);
		UpdateScaleTweens(dt);
	}

	/// <summary>
	/// A dead entity loses its shadow, glows and general level; its death look is set by its
	/// helpers.
	/// </summary>
	public void OnDeath()
	{
		HideGeneralGlow();
		HideAuraGlow();
		HideGeneralLevel();
		m_shadowShown = false;
		ShowLayer(m_shadow, false);
	}

	/// <summary>
	/// Stops fades and tweens (their callbacks are dropped) and ends every mode and glow.
	/// </summary>
	public void OnRemovedFromSimulation()
	{
		m_fading = false;
		m_fadeComplete = null;
		m_fadeAlpha = 1f;
		m_blipping = false;
		m_warping = false;
		display.transform.localScale = Vector3.one;
		HideGeneralGlow();
		HideAuraGlow();
		HideGeneralLevel();
		m_selectMode = false;
		m_moveMode = false;
		m_outlineAttackers = false;
		m_moving = false;
		m_tintMode = false;
		EndFullFrontal();
		ApplyColor();
	}

	/// <summary>
	/// Builds the sprites of every shown layer again, for a look that changed under the same
	/// state names (a new level or nation).
	/// </summary>
	public void InvalidateDisplay()
	{
		m_config = DisplayConfig.Get(ec != null ? ec.c : null);
		List<DisplayAssetConfig> assets;
		ClearLayer(m_primary);
		if (m_config.states.TryGetValue(m_assetState, out assets) || m_config.states.TryGetValue(m_config.defaultState, out assets))
		{
			BuildLayer(m_primary, assets);
		}
		ClearLayer(m_secondary);
		if (m_secondaryState != null && m_config.states.TryGetValue(m_secondaryState, out assets))
		{
			BuildLayer(m_secondary, assets);
		}
		ClearLayer(m_shadow);
		BuildLayer(m_shadow, m_config.shadowAssets);
		ShowLayer(m_shadow, m_shadowShown);
		if (m_generalGlowShown)
		{
			ClearLayer(m_generalGlow);
			BuildLayer(m_generalGlow, m_config.generalGlowAssets);
		}
		ApplyColor();
		ApplyAnimation(true);
		UpdateShadowPosition();
	}

	#endregion

	#region states

	public bool HasState(string state)
	{
		return config.states.ContainsKey(state);
	}

	public bool HasSecondaryState(string state)
	{
		return config.states.ContainsKey(state);
	}

	public string GetState()
	{
		return m_state;
	}

	/// <summary>
	/// The action of the state shown last (TagEnum.NULL for a state that is no action).
	/// </summary>
	public TagEnum GetLastAction()
	{
		return m_lastAction;
	}

	/// <summary>
	/// Shows a state. Changing to the state already shown does nothing unless forced. A state
	/// without assets of its own keeps the sprites shown (a unit walking with its idle art).
	/// restartAnimation false keeps the clips' place when the new state plays the same clips.
	/// </summary>
	public void changeState(string state, bool restartAnimation = true, bool force = false)
	{
		SetState(state, state, restartAnimation, force);
	}

	/// <summary>
	/// Shows the state named state with the assets of another state (the default look of a
	/// building at its level: changeState("default", "level_3", false)).
	/// </summary>
	public void changeState(string state, string assetState, bool restartAnimation)
	{
		SetState(state, assetState, restartAnimation, false);
	}

	private void SetState(string state, string assetState, bool restartAnimation, bool force)
	{
		if (!force && state == m_state && assetState == m_assetState)
		{
			return;
		}
		m_state = state;
		m_lastAction = Tag.GetTagFromString(state);
		List<DisplayAssetConfig> assets;
		if (config.states.TryGetValue(assetState, out assets))
		{
			if (force || assetState != m_assetState || m_primary.objects.Count == 0)
			{
				ClearLayer(m_primary);
				BuildLayer(m_primary, assets);
				ApplyColor();
				restartAnimation = true;
			}
			m_assetState = assetState;
		}
		else if (m_primary.objects.Count == 0 && config.states.TryGetValue(config.defaultState, out assets))
		{
			m_assetState = config.defaultState;
			BuildLayer(m_primary, assets);
			ApplyColor();
			restartAnimation = true;
		}
		ApplyAnimation(restartAnimation);
	}

	public void ChangeSecondaryState(string state)
	{
		if (state == m_secondaryState)
		{
			return;
		}
		m_secondaryState = state;
		ClearLayer(m_secondary);
		List<DisplayAssetConfig> assets;
		if (config.states.TryGetValue(state, out assets))
		{
			BuildLayer(m_secondary, assets);
			ApplyColor();
		}
	}

	/// <summary>
	/// "secondary" takes the secondary state away; the name of the state shown goes back to the
	/// default state.
	/// </summary>
	public void RemoveCurrentState(string state)
	{
		if (state == SECONDARY)
		{
			m_secondaryState = null;
			ClearLayer(m_secondary);
		}
		else if (state == m_state)
		{
			SetState(config.defaultState, config.defaultState, true, false);
		}
	}

	/// <summary>
	/// A crown dock shows its fill (empty or filled) over its level: the secondary state
	/// "level_N_filled" when the config has it, else "filled".
	/// </summary>
	public void ChangeCrownDockDisplayState(TagEnum fill)
	{
		string fillName = Tag.GetStringFromTag(fill);
		string levelFill = m_assetState + "_" + fillName;
		if (HasSecondaryState(levelFill))
		{
			ChangeSecondaryState(levelFill);
		}
		else if (HasSecondaryState(fillName))
		{
			ChangeSecondaryState(fillName);
		}
		else
		{
			RemoveCurrentState(SECONDARY);
		}
	}

	/// <summary>
	/// Plays an action's state from its start so that its clip lasts time seconds; the entity
	/// changes back when the time is up.
	/// </summary>
	public void DoInteruptingAnimation(TagEnum action, float time)
	{
		SetState(Tag.GetStringFromTag(action), Tag.GetStringFromTag(action), true, true);
		m_lastAction = action;
		if (time <= 0f)
		{
			return;
		}
		foreach (tk2dAnimatedSprite sprite in GetAnimatedSprites(m_primary))
		{
			if (sprite.currentClip != null && sprite.currentClip.frames != null && sprite.currentClip.frames.Length > 0)
			{
				sprite.ClipFps = sprite.currentClip.frames.Length / time;
			}
		}
	}

	#endregion

	#region animation and facing

	public void PlayAnimations()
	{
		m_animationsPlaying = true;
		ApplyAnimation(false);
	}

	public void StopAnimations()
	{
		m_animationsPlaying = false;
		ApplyAnimation(false);
	}

	/// <summary>
	/// The facing shown is taken at once from interpolatedDirection, without waiting for a frame.
	/// </summary>
	public void ForceLastDirectionNameToCurrent()
	{
		m_lastDirectionName = GetDirectionName(interpolatedDirection, m_lastDirectionName);
		ApplyAnimation(false);
	}

	private void UpdateDirection(float dt)
	{
		if (ec == null || ec.isobody == null)
		{
			return;
		}
		Vector3 target = ec.isobody.direction;
		if ((target - interpolatedDirection).sqrMagnitude > 0.000001f)
		{
			interpolatedDirection = Vector3.Lerp(interpolatedDirection, target, dt * TURN_RATE);
		}
		string directionName = GetDirectionName(interpolatedDirection, m_lastDirectionName);
		if (directionName != m_lastDirectionName)
		{
			m_lastDirectionName = directionName;
			ApplyAnimation(false);
		}
	}

	/// <summary>
	/// One of eight compass names for a direction on the ground; a direction of no length keeps
	/// the last name.
	/// </summary>
	private static string GetDirectionName(Vector3 direction, string lastName)
	{
		if (direction.x * direction.x + direction.y * direction.y < 0.000001f)
		{
			return lastName;
		}
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		int sector = Mathf.RoundToInt(angle / 45f);
		sector = ((sector % 8) + 8) % 8;
		return DIRECTION_NAMES[sector];
	}

	/// <summary>
	/// Each animated sprite plays the clip of the state and facing ("walk_se"), else the clip of
	/// its asset's image, from its start when restart is asked; it stands still while animations
	/// are stopped.
	/// </summary>
	private void ApplyAnimation(bool restart)
	{
		string animationName = m_assetState + "_" + m_lastDirectionName;
		ApplyAnimation(m_primary, animationName, restart);
		ApplyAnimation(m_secondary, animationName, restart);
	}

	private void ApplyAnimation(Layer layer, string animationName, bool restart)
	{
		for (int i = 0; i < layer.objects.Count; i++)
		{
			GameObject go = layer.objects[i];
			if (go == null)
			{
				continue;
			}
			tk2dAnimatedSprite sprite = go.GetComponent<tk2dAnimatedSprite>();
			if (sprite == null)
			{
				continue;
			}
			tk2dSpriteAnimationClip clip = FindClip(go, animationName);
			if (clip == null && layer.assets[i].imageConfig != null)
			{
				clip = FindClip(go, layer.assets[i].imageConfig.collectionId);
			}
			if (clip != null && (restart || sprite.currentClip != clip))
			{
				sprite.Play(clip);
			}
			if (!m_animationsPlaying)
			{
				sprite.Stop();
			}
			else if (sprite.currentClip != null)
			{
				sprite.state |= tk2dAnimatedSprite.State.Playing;
			}
		}
	}

	private static tk2dSpriteAnimationClip FindClip(GameObject go, string clipName)
	{
		tk2dSpriteAnimation library = go.GetComponent<tk2dSpriteAnimation>();
		if (library == null || library.clips == null)
		{
			return null;
		}
		foreach (tk2dSpriteAnimationClip clip in library.clips)
		{
			if (clip != null && clip.name == clipName)
			{
				return clip;
			}
		}
		return null;
	}

	private List<tk2dAnimatedSprite> GetAnimatedSprites(Layer layer)
	{
		List<tk2dAnimatedSprite> sprites = new List<tk2dAnimatedSprite>();
		foreach (GameObject go in layer.objects)
		{
			if (go != null && go.GetComponent<tk2dAnimatedSprite>() != null)
			{
				sprites.Add(go.GetComponent<tk2dAnimatedSprite>());
			}
		}
		return sprites;
	}

	#endregion

	#region shown, hidden, fades and tweens

	public bool IsHidden()
	{
		return m_hidden;
	}

	/// <summary>
	/// Shows the display; a fade-out under way is dropped and the display is in full alpha again.
	/// </summary>
	public void Show()
	{
		if (!m_fading || m_fadeTo < m_fadeFrom)
		{
			m_fading = false;
			m_fadeComplete = null;
			m_fadeAlpha = 1f;
		}
		m_hidden = false;
		display.SetActive(true);
		ApplyColor();
	}

	public void Hide()
	{
		m_hidden = true;
		display.SetActive(false);
	}

	/// <summary>
	/// Shows the display only while its entity is alive in the simulation.
	/// </summary>
	public void TryShow()
	{
		if (ec != null && ec.InSimulation && !ec.IsDead())
		{
			Show();
		}
	}

	/// <summary>
	/// Shows the display from clear to full alpha over duration seconds, then calls onComplete.
	/// </summary>
	public void FadeIn(Action onComplete = null, float duration = FADE_TIME)
	{
		m_hidden = false;
		display.SetActive(true);
		StartFade(0f, 1f, duration, onComplete);
	}

	/// <summary>
	/// Fades the display to clear over duration seconds, hides it and then calls onComplete.
	/// </summary>
	public void FadeOut(Action onComplete = null, float duration = FADE_TIME)
	{
		StartFade(m_fadeAlpha, 0f, duration, onComplete);
	}

	private void StartFade(float from, float to, float duration, Action onComplete)
	{
		m_fadeFrom = from;
		m_fadeTo = to;
		m_fadeDuration = duration;
		m_fadeTime = 0f;
		m_fadeComplete = onComplete;
		m_fadeAlpha = from;
		m_fading = true;
		ApplyColor();
		if (duration <= 0f)
		{
			UpdateFade(0f);
		}
	}

	private void UpdateFade(float dt)
	{
		if (!m_fading)
		{
			return;
		}
		m_fadeTime += dt;
		float t = m_fadeDuration > 0f ? Mathf.Clamp01(m_fadeTime / m_fadeDuration) : 1f;
		m_fadeAlpha = Mathf.Lerp(m_fadeFrom, m_fadeTo, t);
		ApplyColor();
		if (t < 1f)
		{
			return;
		}
		m_fading = false;
		if (m_fadeTo <= 0f)
		{
			Hide();
		}
		Action onComplete = m_fadeComplete;
		m_fadeComplete = null;
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// A short swell of the sprites (a building set down after a move).
	/// </summary>
	public void Blip()
	{
		m_blipping = true;
		m_blipTime = 0f;
	}

	/// <summary>
	/// The sprites grow from nothing to full size (a troop warping in).
	/// </summary>
	public void DoWarpInTween()
	{
		m_warping = true;
		m_warpTime = 0f;
		display.transform.localScale = Vector3.zero;
	}

	private void UpdateScaleTweens(float dt)
	{
		if (!m_blipping && !m_warping)
		{
			return;
		}
		float scale = 1f;
		if (m_warping)
		{
			m_warpTime += dt;
			float t = Mathf.Clamp01(m_warpTime / WARP_IN_TIME);
			scale *= t;
			m_warping = t < 1f;
		}
		if (m_blipping)
		{
			m_blipTime += dt;
			float t = Mathf.Clamp01(m_blipTime / BLIP_TIME);
			scale *= 1f + BLIP_SCALE * Mathf.Sin(t * Mathf.PI);
			m_blipping = t < 1f;
		}
		display.transform.localScale = new Vector3(scale, scale, 1f);
	}

	#endregion

	#region colour and modes

	/// <summary>
	/// A building not yet bought is shown half clear.
	/// </summary>
	public void SetAlphaMode(bool alphaMode)
	{
		m_alphaMode = alphaMode;
		ApplyColor();
	}

	public void StartTintMode(Color tint)
	{
		m_tintMode = true;
		m_tintColor = tint;
		ApplyColor();
	}

	public void SetSelectMode(bool selected)
	{
		m_selectMode = selected;
	}

	/// <summary>
	/// While moved, the footprint is shown in its colour; outline_attackers also marks the
	/// attackers' range (placing a draggable).
	/// </summary>
	public void SetMoveMode(bool moving = true, bool outline_attackers = false)
	{
		m_moveMode = moving;
		m_outlineAttackers = moving && outline_attackers;
	}

	public void SetFootprintColor(Color color)
	{
		m_footprintColor = color;
	}

	public void OnMoveStart()
	{
		m_moving = true;
		FullFrontal();
	}

	public void OnMoveComplete()
	{
		m_moving = false;
		UpdateShadowPosition();
	}

	/// <summary>
	/// Puts the entity in front of every other while it is dragged.
	/// </summary>
	public void FullFrontal()
	{
		m_fullFrontal = true;
		m_zDepthOffset = FULL_FRONTAL_Z_OFFSET;
		ApplyZDepth();
	}

	public void EndFullFrontal()
	{
		m_fullFrontal = false;
		m_zDepthOffset = config.zDepthOffset;
		ApplyZDepth();
	}

	public float GetZDepthOffset()
	{
		return m_zDepthOffset;
	}

	private void ApplyZDepth()
	{
		Vector3 local = display.transform.localPosition;
		display.transform.localPosition = new Vector3(local.x, local.y, m_zDepthOffset);
	}

	/// <summary>
	/// Every sprite of the entity takes its colour (tinted in tint mode) with the alpha of the
	/// fade and of alpha mode; the shadow and glows take the alpha only.
	/// </summary>
	private void ApplyColor()
	{
		float alpha = m_fadeAlpha * (m_alphaMode ? ALPHA_MODE_ALPHA : 1f);
		Color color = m_tintMode ? m_entityColor * m_tintColor : m_entityColor;
		color.a = m_entityColor.a * alpha;
		Color plain = new Color(1f, 1f, 1f, alpha);
		ApplyColor(m_primary, color);
		ApplyColor(m_secondary, color);
		ApplyColor(m_shadow, plain);
		ApplyColor(m_generalGlow, plain);
		ApplyColor(m_auraGlow, plain);
	}

	private static void ApplyColor(Layer layer, Color color)
	{
		foreach (GameObject go in layer.objects)
		{
			if (go == null)
			{
				continue;
			}
			foreach (tk2dBaseSprite sprite in go.GetComponentsInChildren<tk2dBaseSprite>(true))
			{
				sprite.color = color;
			}
		}
	}

	#endregion

	#region shadow, glows and general level

	public bool HasShadow()
	{
		return m_shadow.objects.Count > 0;
	}

	public void ShowShadow()
	{
		m_shadowShown = true;
		if (m_shadow.objects.Count == 0)
		{
			BuildLayer(m_shadow, config.shadowAssets);
			ApplyColor();
		}
		ShowLayer(m_shadow, true);
		UpdateShadowPosition();
	}

	/// <summary>
	/// The shadow stays on the ground under the body, whatever its height.
	/// </summary>
	public void UpdateShadowPosition()
	{
		if (m_shadow.objects.Count == 0 || ec == null || ec.isobody == null)
		{
			return;
		}
		Vector3 ground = ec.isobody.position;
		ground.z = 0f;
		Vector3 screen = IsoTransform.iso2Screen(ground);
		for (int i = 0; i < m_shadow.objects.Count; i++)
		{
			if (m_shadow.objects[i] != null)
			{
				m_shadow.objects[i].transform.position = screen + m_shadow.assets[i].offset;
			}
		}
	}

	public void ShowGeneralGlow()
	{
		m_generalGlowShown = true;
		if (m_generalGlow.objects.Count == 0)
		{
			BuildLayer(m_generalGlow, config.generalGlowAssets);
			ApplyColor();
		}
		ShowLayer(m_generalGlow, true);
	}

	public void HideGeneralGlow()
	{
		m_generalGlowShown = false;
		ClearLayer(m_generalGlow);
	}

	/// <summary>
	/// Shows the aura glow of the config, or, for an entity whose config has none, a glow made
	/// from the image of the aura's particle type.
	/// </summary>
	public void ShowOrManuallySetupAuraGlow(string particleType)
	{
		m_auraGlowShown = true;
		ClearLayer(m_auraGlow);
		if (config.auraGlowAssets.Count > 0)
		{
			BuildLayer(m_auraGlow, config.auraGlowAssets);
		}
		else if (!string.IsNullOrEmpty(particleType))
		{
			DisplayAssetConfig glow = new DisplayAssetConfig();
			glow.layer = DisplayConfig.LAYER_AURA_GLOW;
			glow.assetName = particleType;
			glow.imageConfig = ImageConfig.Get(particleType);
			glow.hasImage = glow.imageConfig != null;
			BuildLayer(m_auraGlow, new List<DisplayAssetConfig> { glow });
		}
		ApplyColor();
	}

	public void HideAuraGlow()
	{
		m_auraGlowShown = false;
		ClearLayer(m_auraGlow);
	}

	public void ShowGeneralLevel(int level)
	{
		m_generalLevel = level;
		m_generalLevelShown = true;
	}

	public void HideGeneralLevel()
	{
		m_generalLevelShown = false;
	}

	#endregion

	#region sprites

	/// <summary>
	/// One sprite per asset with an image, under the display object at the asset's offset and
	/// depth, flipped when the asset says so.
	/// </summary>
	private void BuildLayer(Layer layer, List<DisplayAssetConfig> assets)
	{
		if (assets == null)
		{
			return;
		}
		foreach (DisplayAssetConfig asset in assets)
		{
			if (!asset.hasImage || string.IsNullOrEmpty(asset.assetName) || ImageConfig.Get(asset.assetName) == null)
			{
				continue;
			}
			GameObject go = GameObjectFactory.createSpriteByConfig(asset.assetName);
			if (go == null)
			{
				continue;
			}
			go.transform.parent = display.transform;
			go.transform.localPosition = asset.offset + new Vector3(0f, 0f, asset.depthSortOffset);
			go.transform.localScale = new Vector3(asset.flipH ? -1f : 1f, 1f, 1f);
			go.SetActive(layer.shown);
			layer.objects.Add(go);
			layer.assets.Add(asset);
		}
	}

	private void ShowLayer(Layer layer, bool shown)
	{
		layer.shown = shown;
		foreach (GameObject go in layer.objects)
		{
			if (go != null)
			{
				go.SetActive(shown);
			}
		}
	}

	/// <summary>
	/// The layer's sprites go back to the sprite pool.
	/// </summary>
	private void ClearLayer(Layer layer)
	{
		foreach (GameObject go in layer.objects)
		{
			if (go != null)
			{
				GameObjectFactory.DismissSprite(go);
			}
		}
		layer.objects.Clear();
		layer.assets.Clear();
		layer.shown = true;
	}

	#endregion
}
