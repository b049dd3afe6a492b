/*
 * Drives one territory marker on the world war map. It binds a WorldWarDotData entry, then tints
 * and labels the marker by side and phase, and shows stars, damage sprites, donation icons and
 * particle effects. It also animates the marker when it is selected. Init must run first, because
 * it wires every child widget and the click handler; SetPlayer then binds the data and calls
 * InitUI, which applies renderer color, stars and sprite at once. PlayUpdateSequence later runs a
 * coroutine that raises m_currentStarCount one step at a time and calls UpdateUI, so stars and
 * damage states appear gradually while InitStars and InitSprite stand aside. Selection state is
 * held partly by the window controller and partly by the static isSelecting flag, which every
 * marker's click handler reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldWarDotController : MonoBehaviour
{
	/// <summary>
	/// Factor for WinMgr.MakePixelPerfectTimesPercent; InitSprite and UpdateSprite pass the same
	/// 0.006 as a literal.
	/// </summary>
	private const float spriteScale = 0.006f;

	/// <summary>
	/// Resting and selected container scales per map size; InitSprite writes the same pairs as
	/// literals: 1.0 and 1.5 for other maps, 1.2 and 1.7 for FIFTY, 1.4 and 1.9 for TEN.
	/// </summary>
	private const float largeScale = 1f;

	private const float largeScaleSelected = 1.5f;

	private const float mediumScale = 1.2f;

	private const float mediumScaleSelected = 1.7f;

	private const float smallScale = 1.4f;

	private const float smallScaleSelected = 1.9f;

	/// <summary>
	/// Resting and selected container heights in the same order; InitSprite uses 0 and 0.25 for
	/// other maps, 0.1 and 0.4 for FIFTY, 0.1 and 0.45 for TEN.
	/// </summary>
	private const float largePos = 0f;

	private const float largePosSelected = 0.25f;

	private const float mediumPos = 0.1f;

	private const float mediumPosSelected = 0.4f;

	private const float smallPos = 0.1f;

	private const float smallPosSelected = 0.45f;

	/// <summary>
	/// Height of the recommended container above the marker; UpdateSword uses 1.2 for TEN, 1.0 for
	/// FIFTY and 0.8 otherwise.
	/// </summary>
	private const float smallSwordOffset = 1.2f;

	private const float mediumSwordOffset = 1f;

	private const float largeSwordOffset = 0.8f;

	private GameObject m_dotInfo;

	private UILabel label;

	private UILabel levelLabel;

	private UISprite levelSprite;

	private GameObject starSlotsContainer;

	private GameObject starsContainer;

	private UISprite sprite;

	private UISprite donationSprite;

	private UISprite strongholdDonationSprite;

	/// <summary>
	/// Sprite tints: allies on battle day, enemies on planning day, and the player on battle day;
	/// levelSpriteColor tints the ally level badge, while enemies get red.
	/// </summary>
	private Color goodGuyColor = new Color(0.58f, 0.7f, 0.97f);

	private Color badGuyColor = new Color(0.87f, 0.54f, 0.54f);

	private Color playerColor = new Color(1f, 1f, 1f);

	private Color levelSpriteColor = new Color(0.25f, 0.5f, 1f);

	/// <summary>
	/// Shared by every marker: Select sets it and the rise tween clears it when it finishes, so all
	/// markers ignore clicks while one is moving up.
	/// </summary>
	public static bool isSelecting = false;

	private GameObject m_selectParticle;

	private GameObject m_recommendedParticle;

	private GameObject m_smokeParticle;

	private GameObject m_conquerParticle;

	private GameObject m_damageSmokeParticle;

	private GameObject m_damageParticle;

	private Transform spriteContainer;

	private List<UISprite> starSlots;

	private List<UISprite> stars;

	/// <summary>
	/// Index 0 raises the marker and index 1 lowers it; when there are none, MoveUp and MoveDown
	/// shift z directly.
	/// </summary>
	private TweenPosition[] tween;

	/// <summary>
	/// For tweenScales, tweenScalePos and textTweenPos, index 0 plays on select and index 1 on
	/// unselect; InitSprite fills the from and to values of the first two scale and position
	/// tweens.
	/// </summary>
	private TweenScale[] tweenScales;

	private TweenPosition[] tweenScalePos;

	private TweenPosition[] textTweenPos;

	private WorldWarDotData m_dot;

	/// <summary>
	/// Number of stars drawn so far; during UpdateSequence it trails m_dot.stars and drives
	/// UpdateStars and UpdateSprite.
	/// </summary>
	private int m_currentStarCount;

	private WorldWarMgr m_worldWarMgr;

	/// <summary>
	/// True while UpdateSequence runs; InitStars and InitSprite then return at once, so they don't
	/// snap the display to the final star count mid-animation.
	/// </summary>
	private bool m_playingSequence;

	/// <summary>
	/// Static, so every marker with the same team color shares one material.
	/// </summary>
	private static Dictionary<Color, Material> m_materialCache = new Dictionary<Color, Material>();

	private GameObject recommendedContainer;

	/// <summary>
	/// Set once InitSprite has laid out the sprite and tween ranges; Reset clears it so the next
	/// binding redoes the layout.
	/// </summary>
	private bool m_spriteInit;

	/// <summary>
	/// Unbinds the data and hides labels and donation icons by alpha only; stars, sprite and
	/// particles stay as they are until InitUI or InitStars runs again.
	/// </summary>
	public void Reset()
	{
		m_dot = null;
		label.alpha = 0f;
		levelLabel.alpha = 0f;
		levelSprite.alpha = 0f;
		donationSprite.alpha = 0f;
		strongholdDonationSprite.alpha = 0f;
		m_spriteInit = false;
	}

	/// <summary>
	/// Must run before any other method, since it finds every child widget, fills the star lists
	/// and installs the click handler; it ends with InitUI, which shows the neutral state because
	/// m_dot is null.
	/// </summary>
	public void Init(GameObject dotInfo)
	{
		m_dotInfo = dotInfo;
		m_dot = null;
		m_currentStarCount = 0;
		m_worldWarMgr = Main.GetInstance().worldWarMgr;
		m_playingSequence = false;
		m_spriteInit = false;
		recommendedContainer = WinMgr.GetInstance().worldWarWin.recommendedContainer;
		Util.Parent(m_dotInfo, base.gameObject);
		tween = base.gameObject.GetComponents<TweenPosition>();
		// When the rise finishes, the marker drops back down if another marker was selected while
		// it was moving.
		tween[0].AddOnFinished(delegate
		{
			isSelecting = false;
			if (WinMgr.GetInstance().worldWarWin.GetSelectedDotController() != this)
			{
				MoveDown();
			}
		});
		// Init expects this child layout under dotInfo; Transform.Find returns null for a missing
		// child, and the next member access on it throws.
		Transform transform = dotInfo.transform.Find("textContainer");
		label = transform.Find("Label").GetComponent<UILabel>();
		label.gameObject.SetActive(false);
		textTweenPos = transform.gameObject.GetComponents<TweenPosition>();
		spriteContainer = dotInfo.transform.Find("spriteContainer");
		sprite = spriteContainer.Find("sprite").GetComponent<UISprite>();
		starSlotsContainer = spriteContainer.Find("starSlotsContainer").gameObject;
		starsContainer = spriteContainer.Find("starsContainer").gameObject;
		levelLabel = spriteContainer.Find("LevelLabel").GetComponent<UILabel>();
		levelSprite = spriteContainer.Find("LevelLabel").Find("LevelSprite").GetComponent<UISprite>();
		donationSprite = spriteContainer.Find("DonationSprite").GetComponent<UISprite>();
		strongholdDonationSprite = spriteContainer.Find("StrongholdDonationSprite").GetComponent<UISprite>();
		tweenScales = spriteContainer.gameObject.GetComponents<TweenScale>();
		tweenScalePos = spriteContainer.gameObject.GetComponents<TweenPosition>();
		// Stars and slots are collected in child order, and InitStars and UpdateStars use that
		// order to decide which ones to light.
		starSlots = new List<UISprite>();
		stars = new List<UISprite>();
		if (starsContainer != null)
		{
			for (int i = 0; i < starsContainer.transform.childCount; i++)
			{
				GameObject gameObject = starsContainer.transform.GetChild(i).gameObject;
				UISprite component = gameObject.GetComponent<UISprite>();
				if (component != null)
				{
					stars.Add(component);
				}
			}
		}
		if (starSlotsContainer != null)
		{
			for (int j = 0; j < starSlotsContainer.transform.childCount; j++)
			{
				GameObject gameObject2 = starSlotsContainer.transform.GetChild(j).gameObject;
				UISprite component2 = gameObject2.GetComponent<UISprite>();
				if (component2 != null)
				{
					starSlots.Add(component2);
				}
			}
		}
		// The sound plays before the guards below, so a click that is then ignored still makes a
		// sound.
		UIEventListener.Get(m_dotInfo).onClick = delegate
		{
			if (IsRecommended())
			{
				AudioMgr.Play(TagEnum.recommended_target);
			}
			else
			{
				AudioMgr.Play(TagEnum.territory_tap);
			}
			DBG.AddEventHistory("world_war_win_dot_click:" + base.transform.name);
			if (m_dot == null)
			{
				return;
			}
			if (isSelecting)
			{
				return;
			}
			RailsMgr instance = RailsMgr.Instance;
			if (!instance.ShouldAllowWorldWarAction())
			{
				return;
			}
			WorldWarWinController worldWarWin = WinMgr.GetInstance().worldWarWin;
			// Planning day: unselect the current marker and close the donation windows, then
			// toggle; clicking the selected marker again leaves nothing selected.
			if (m_worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
			{
				if (worldWarWin.GetSelectedDotController() != null)
				{
					worldWarWin.GetSelectedDotController().Unselect();
					WinMgr.GetInstance().HideWorldWarDonateTroopsWin();
					WinMgr.GetInstance().worldWarHud.HideMyDonatedTroopsWin();
				}
				if (worldWarWin.GetSelectedDotController() != this)
				{
					worldWarWin.SetSelectedDotController(this);
					worldWarWin.GetSelectedDotController().Select();
				}
				else
				{
					worldWarWin.SetSelectedDotController(null);
				}
				worldWarWin.UpdateSwapWin();
			}
			else if (m_worldWarMgr.GetState() == WorldWarState.BATTLE_DAY || m_worldWarMgr.GetState() == WorldWarState.RESULTS)
			{
				// Battle day and results use the same toggle but refresh the attack window; in
				// other states a click does nothing past the guards.
				if (worldWarWin.GetSelectedDotController() != null)
				{
					worldWarWin.GetSelectedDotController().Unselect();
				}
				if (worldWarWin.GetSelectedDotController() != this)
				{
					worldWarWin.SetSelectedDotController(this);
					worldWarWin.GetSelectedDotController().Select();
				}
				else
				{
					worldWarWin.SetSelectedDotController(null);
				}
				worldWarWin.UpdateAttackWin();
			}
		};
		InitUI();
	}

	/// <summary>
	/// Binds a territory entry; the star count is synced only when no sequence is running, so an
	/// animation in progress keeps its place.
	/// </summary>
	public void SetPlayer(WorldWarDotData dotData)
	{
		m_dot = dotData;
		if (!m_playingSequence)
		{
			m_currentStarCount = m_dot.stars;
		}
		// The label shows for the player always, for allies only on planning day and for enemies
		// always; the name is passed through Util.UnicodeUnEscape and wrapped in UIMarkup color
		// tags.
		if (m_dot.IsPlayer())
		{
			label.gameObject.SetActive(true);
			label.color = Color.white;
			label.gradientTop = Color.white;
			label.gradientBottom = Color.white;
			label.text = UIMarkup.playerColor + Util.UnicodeUnEscape(dotData.clanMember.id.name) + UIMarkup.endMarkup;
			sprite.color = Color.white;
		}
		else if (m_dot.IsGoodGuy() && m_worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
		{
			label.gameObject.SetActive(true);
			label.color = Color.white;
			label.gradientTop = Color.white;
			label.gradientBottom = Color.white;
			label.text = UIMarkup.goodColor + Util.UnicodeUnEscape(dotData.clanMember.id.name) + UIMarkup.endMarkup;
		}
		else if (!m_dot.IsGoodGuy())
		{
			label.gameObject.SetActive(true);
			label.color = Color.white;
			label.gradientTop = Color.white;
			label.gradientBottom = Color.white;
			label.text = UIMarkup.badColor + Util.UnicodeUnEscape(dotData.clanMember.id.name) + UIMarkup.endMarkup;
		}
		else
		{
			label.gameObject.SetActive(false);
		}
		// The level badge shows the 1-based position in the side's list: the third entry gives
		// index 2 and text 3, and an entry not found gives -1 and text 0.
		int num = -1;
		if (m_dot.IsGoodGuy())
		{
			num = m_worldWarMgr.GetGoodGuys().IndexOf(m_dot);
			// On battle day allies are tinted while the player gets playerColor; enemies are
			// tinted only on planning day.
			if (m_worldWarMgr.GetState() == WorldWarState.BATTLE_DAY)
			{
				if (m_dot.IsPlayer())
				{
					sprite.color = playerColor;
				}
				else
				{
					sprite.color = goodGuyColor;
				}
			}
			else
			{
				sprite.color = Color.white;
			}
			levelSprite.color = levelSpriteColor;
		}
		else
		{
			num = m_worldWarMgr.GetBadGuys().IndexOf(m_dot);
			if (m_worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
			{
				sprite.color = badGuyColor;
			}
			else
			{
				sprite.color = Color.white;
			}
			levelSprite.color = Color.red;
		}
		num++;
		levelLabel.text = num.ToString();
		// Re-applies renderer color, stars and sprite for the new data.
		InitUI();
	}

	public WorldWarDotData GetDot()
	{
		return m_dot;
	}

	/// <summary>
	/// Looks up a material for the color, or copies this renderer's shared material and sets its
	/// _TC color; the first marker to ask for a color supplies the base material for all later
	/// ones.
	/// </summary>
	private void UpdateRendererWithTeamColor(Color color)
	{
		Material value;
		if (!m_materialCache.TryGetValue(color, out value))
		{
			value = new Material(GetComponent<Renderer>().sharedMaterial);
			value.SetColor("_TC", color);
			m_materialCache.Add(color, value);
		}
		GetComponent<Renderer>().sharedMaterial = value;
	}

	/// <summary>
	/// Empties the shared cache; later lookups create fresh material copies.
	/// </summary>
	public static void ClearMaterialCache()
	{
		m_materialCache.Clear();
	}

	public void InitUI()
	{
		// An unbound marker hides its level label and takes the neutral color; for allies, the
		// player's own dot is found by comparing the clan member id with the player id.
		levelLabel.gameObject.SetActive(true);
		if (m_dot == null)
		{
			levelLabel.gameObject.SetActive(false);
			UpdateRendererWithTeamColor(GlobalVars.WorldWarNeutralColor);
		}
		else if (m_dot.IsGoodGuy())
		{
			bool flag = m_dot.clanMember.id.id == Main.GetInstance().pm.GetPlayerID().id;
			if (flag)
			{
				UpdateRendererWithTeamColor(GlobalVars.WorldWarPlayerColor);
			}
			else
			{
				UpdateRendererWithTeamColor(GlobalVars.WorldWarGoodGuyColor);
			}
		}
		else
		{
			UpdateRendererWithTeamColor(GlobalVars.WorldWarBadGuyColor);
		}
		// Stars and sprite are set before the container switch; both return early during a
		// sequence, leaving what UpdateSequence drew.
		InitStars();
		InitSprite();
		// Star slots and stars stay hidden for the whole planning day.
		if (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
		{
			starSlotsContainer.SetActive(false);
			starsContainer.SetActive(false);
		}
		else
		{
			starSlotsContainer.SetActive(true);
			starsContainer.SetActive(true);
		}
	}

	/// <summary>
	/// Same container rule as the end of InitUI.
	/// </summary>
	private void Show()
	{
		if (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
		{
			starSlotsContainer.SetActive(false);
			starsContainer.SetActive(false);
		}
		else
		{
			starSlotsContainer.SetActive(true);
			starsContainer.SetActive(true);
		}
	}

	private void Hide()
	{
		starSlotsContainer.SetActive(false);
		starsContainer.SetActive(false);
	}

	/// <summary>
	/// Raises the marker on select, by tween[0] or by moving z by -0.6; the depth bump draws sprite
	/// and stars above markers still at depths 1 and 2.
	/// </summary>
	private void MoveUp()
	{
		if (tween.Length < 1)
		{
			float x = base.gameObject.transform.localPosition.x;
			float y = base.gameObject.transform.localPosition.y;
			float z = base.gameObject.transform.localPosition.z;
			base.gameObject.transform.localPosition = new Vector3(x, y, z - 0.6f);
		}
		else
		{
			tween[0].ResetToBeginning();
			tween[0].enabled = true;
		}
		sprite.depth = 2;
		foreach (UISprite item in stars)
		{
			item.depth = 3;
		}
	}

	/// <summary>
	/// Opposite of MoveUp: tween[1] or z by +0.6, and depths back to 1 for the sprite and 2 for the
	/// stars.
	/// </summary>
	public void MoveDown()
	{
		if (tween.Length < 1)
		{
			float x = base.gameObject.transform.localPosition.x;
			float y = base.gameObject.transform.localPosition.y;
			float z = base.gameObject.transform.localPosition.z;
			base.gameObject.transform.localPosition = new Vector3(x, y, z + 0.6f);
		}
		else
		{
			tween[1].ResetToBeginning();
			tween[1].enabled = true;
		}
		sprite.depth = 1;
		foreach (UISprite item in stars)
		{
			item.depth = 2;
		}
	}

	/// <summary>
	/// Raises and enlarges the marker, shows the target particle and places the sword; if the
	/// marker belongs to the side not on display, it switches the map to that side before applying
	/// the window alpha.
	/// </summary>
	public void Select()
	{
		isSelecting = true;
		MoveUp();
		ScaleUp();
		// The particle is made once and reused; TEN maps use the small target effect and others
		// the large one, and it is re-parented if it has been moved elsewhere.
		if (m_selectParticle == null)
		{
			TagEnum tagEnum = ((m_worldWarMgr.GetMap() == WorldWarMap.TEN) ? TagEnum.world_war_target_10 : TagEnum.world_war_target_50);
			ParticleEffectsMgr.instance.Play(out m_selectParticle, tagEnum, base.transform.position);
			if (m_selectParticle != null)
			{
				Util.Parent(m_selectParticle.gameObject, m_dotInfo);
				m_selectParticle.transform.localPosition = new Vector3(0f, -0.5f, 0f);
			}
		}
		else
		{
			if (m_selectParticle.transform.parent != m_dotInfo.transform)
			{
				Util.Parent(m_selectParticle.gameObject, m_dotInfo);
				m_selectParticle.transform.localPosition = new Vector3(0f, -0.5f, 0f);
			}
			m_selectParticle.SetActive(true);
		}
		UpdateSword();
		if (WinMgr.GetInstance().worldWarWin.ShouldShowGoodGuys() != m_dot.IsGoodGuy())
		{
			WinMgr.GetInstance().worldWarWin.SetShouldShowGoodGuys(m_dot.IsGoodGuy());
			WinMgr.GetInstance().worldWarWin.UpdateZoomVisibility();
		}
		UpdateZoomVisibility(WinMgr.GetInstance().worldWarWin.GetAlpha());
	}

	/// <summary>
	/// Reverses Select; the recommended container goes back to the window and is hidden only on
	/// battle day for an enemy marker.
	/// </summary>
	public void Unselect()
	{
		MoveDown();
		ScaleDown();
		if (m_selectParticle != null)
		{
			m_selectParticle.SetActive(false);
		}
		if (m_worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && !m_dot.IsGoodGuy())
		{
			Util.Parent(recommendedContainer, WinMgr.GetInstance().worldWarWin.gameObject);
			recommendedContainer.SetActive(false);
		}
		// Non-player allies outside planning day hide their level badge and stars once unselected,
		// matching the rule in UpdateZoomVisibility.
		if (m_dot.IsGoodGuy() && !m_dot.IsPlayer() && m_worldWarMgr.GetState() != WorldWarState.PLANNING_DAY)
		{
			levelLabel.alpha = 0f;
			levelSprite.alpha = 0f;
			UISprite[] componentsInChildren = starSlotsContainer.GetComponentsInChildren<UISprite>();
			foreach (UISprite uISprite in componentsInChildren)
			{
				uISprite.alpha = 0f;
			}
			UISprite[] componentsInChildren2 = starsContainer.GetComponentsInChildren<UISprite>();
			foreach (UISprite uISprite2 in componentsInChildren2)
			{
				uISprite2.alpha = 0f;
			}
		}
	}

	/// <summary>
	/// True only when the recommended particle exists and is active; the click handler uses it to
	/// choose the sound.
	/// </summary>
	public bool IsRecommended()
	{
		bool flag = true;
		return m_recommendedParticle != null && m_recommendedParticle.activeSelf == flag;
	}

	/// <summary>
	/// On battle day, when the window says an attack is possible, moves the shared recommended
	/// container onto this marker at a height set by the map size; otherwise hides it.
	/// </summary>
	public void UpdateSword()
	{
		bool flag = false;
		if (!flag && m_worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && WinMgr.GetInstance().worldWarWin.CanAttack())
		{
			Util.Parent(recommendedContainer, m_dotInfo);
			float num = 0.8f;
			if (m_worldWarMgr.GetMap() == WorldWarMap.TEN)
			{
				num = 1.2f;
			}
			else if (m_worldWarMgr.GetMap() == WorldWarMap.FIFTY)
			{
				num = 1f;
			}
			recommendedContainer.transform.localPosition = new Vector3(0f, num, 0f);
			recommendedContainer.SetActive(true);
		}
		else
		{
			recommendedContainer.SetActive(false);
		}
	}

	/// <summary>
	/// Creates the recommended particle once and afterwards only reactivates it.
	/// </summary>
	public void RecommendedOn()
	{
		if (m_recommendedParticle == null)
		{
			TagEnum tagEnum = TagEnum.world_war_target;
			ParticleEffectsMgr.instance.Play(out m_recommendedParticle, tagEnum, base.transform.position);
			if (m_recommendedParticle != null)
			{
				Util.Parent(m_recommendedParticle.gameObject, m_dotInfo);
				m_recommendedParticle.transform.localPosition = new Vector3(0f, -0.5f, 0f);
			}
		}
		else
		{
			m_recommendedParticle.SetActive(true);
		}
	}

	/// <summary>
	/// Only deactivates, so RecommendedOn can reuse the same particle.
	/// </summary>
	public void RecommendedOff()
	{
		if (m_recommendedParticle != null)
		{
			m_recommendedParticle.SetActive(false);
		}
	}

	public void PlaySwapEffect()
	{
	}

	/// <summary>
	/// Applies the window's zoom alpha. The level badge is hidden for unselected allies outside
	/// planning day and for dots with 5 or more stars, and otherwise follows alpha. Stars are
	/// hidden on planning day and for unselected non-player allies. The player's label and badge
	/// follow alpha last, overriding any hiding above.
	/// </summary>
	public void UpdateZoomVisibility(float alpha)
	{
		if (m_dot == null)
		{
			return;
		}
		if (m_dot.IsGoodGuy() && WinMgr.GetInstance().worldWarWin.GetSelectedDotController() != this && m_worldWarMgr.GetState() != WorldWarState.PLANNING_DAY)
		{
			levelLabel.alpha = 0f;
			levelSprite.alpha = 0f;
		}
		else if (m_dot.stars >= 5)
		{
			levelLabel.alpha = 0f;
			levelSprite.alpha = 0f;
		}
		else
		{
			levelLabel.alpha = alpha;
			levelSprite.alpha = alpha;
		}
		donationSprite.alpha = alpha;
		strongholdDonationSprite.alpha = alpha;
		if ((m_dot.IsGoodGuy() && !m_dot.IsPlayer() && WinMgr.GetInstance().worldWarWin.GetSelectedDotController() != this) || m_worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
		{
			UISprite[] componentsInChildren = starSlotsContainer.GetComponentsInChildren<UISprite>();
			foreach (UISprite uISprite in componentsInChildren)
			{
				uISprite.alpha = 0f;
			}
			UISprite[] componentsInChildren2 = starsContainer.GetComponentsInChildren<UISprite>();
			foreach (UISprite uISprite2 in componentsInChildren2)
			{
				uISprite2.alpha = 0f;
			}
		}
		else
		{
			UISprite[] componentsInChildren3 = starSlotsContainer.GetComponentsInChildren<UISprite>();
			foreach (UISprite uISprite3 in componentsInChildren3)
			{
				uISprite3.alpha = alpha;
			}
			UISprite[] componentsInChildren4 = starsContainer.GetComponentsInChildren<UISprite>();
			foreach (UISprite uISprite4 in componentsInChildren4)
			{
				uISprite4.alpha = alpha;
			}
		}
		// The label sits below the marker on planning day and above it otherwise.
		if (m_worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
		{
			label.gameObject.transform.localPosition = new Vector3(0f, -0.85f, -0.1f);
		}
		else
		{
			label.gameObject.transform.localPosition = new Vector3(0f, 0.36f, -0.1f);
		}
		if (m_dot.IsPlayer())
		{
			label.alpha = alpha;
			levelLabel.alpha = alpha;
			levelSprite.alpha = alpha;
		}
	}

	/// <summary>
	/// Snaps stars to m_dot.stars without effects: with stars = 2, the first two star children show
	/// and the rest hide, while all slots show.
	/// </summary>
	public void InitStars()
	{
		if (m_playingSequence)
		{
			return;
		}
		if (m_dot == null)
		{
			foreach (UISprite slot in starSlots)
			{
				slot.gameObject.SetActive(false);
			}
			foreach (UISprite star in stars)
			{
				star.gameObject.SetActive(false);
			}
			return;
		}
		foreach (UISprite starSlot in starSlots)
		{
			starSlot.gameObject.SetActive(true);
		}
		int num = 0;
		int starCount = m_dot.stars;
		foreach (UISprite star2 in stars)
		{
			star2.depth = 2;
			if (num < starCount)
			{
				if (!star2.gameObject.activeSelf)
				{
					star2.gameObject.SetActive(true);
				}
			}
			else
			{
				star2.gameObject.SetActive(false);
			}
			num++;
		}
	}

	/// <summary>
	/// Layout happens once per binding; the donation icons are recomputed on every call.
	/// </summary>
	public void InitSprite()
	{
		if (m_playingSequence)
		{
			return;
		}
		if (m_dot == null)
		{
			sprite.gameObject.SetActive(false);
			donationSprite.gameObject.SetActive(false);
			strongholdDonationSprite.gameObject.SetActive(false);
			return;
		}
		if (!m_spriteInit)
		{
			m_spriteInit = true;
			Vector3 localPosition = new Vector3(0f, -0.5f, -0.06f);
			// The sprite name is built from the age: age 3 gives WorldWar_Age3,
			// WorldWar_Age3_Damage at ContentionStarReq stars or more, and WorldWar_Destroyed at
			// ConquerStarReq or more; the conquer check comes first, so it wins when both are met.
			string text = "WorldWar_Age";
			text += m_dot.clanMember.age;
			if (m_dot.stars >= Main.GetInstance().worldWarMgr.GetConfig().ConquerStarReq)
			{
				text = "WorldWar_Destroyed";
			}
			else if (m_dot.stars >= Main.GetInstance().worldWarMgr.GetConfig().ContentionStarReq)
			{
				text += "_Damage";
			}
			sprite.gameObject.SetActive(true);
			sprite.SetUISpriteNameUsingXmlId(text, false);
			WinMgr.MakePixelPerfectTimesPercent(sprite, 0.006f);
			sprite.transform.localPosition = localPosition;
			WorldWarMap map = Main.GetInstance().worldWarMgr.GetMap();
			// Each map size sets the resting container pose and the grow and shrink tween ranges
			// that ScaleUp and ScaleDown replay.
			if (map == WorldWarMap.TEN)
			{
				spriteContainer.localPosition = new Vector3(0f, 0.1f, -0.1f);
				spriteContainer.localScale = new Vector3(1.4f, 1.4f, 1.4f);
				tweenScales[0].from = new Vector3(1.4f, 1.4f, 1.4f);
				tweenScales[0].to = new Vector3(1.9f, 1.9f, 1.9f);
				tweenScales[1].from = new Vector3(1.9f, 1.9f, 1.9f);
				tweenScales[1].to = new Vector3(1.4f, 1.4f, 1.4f);
				tweenScalePos[0].from = new Vector3(0f, 0.1f, -0.1f);
				tweenScalePos[0].to = new Vector3(0f, 0.45f, -0.1f);
				tweenScalePos[1].from = new Vector3(0f, 0.45f, -0.1f);
				tweenScalePos[1].to = new Vector3(0f, 0.1f, -0.1f);
			}
			else if (map == WorldWarMap.FIFTY)
			{
				spriteContainer.localPosition = new Vector3(0f, 0.1f, -0.1f);
				spriteContainer.localScale = new Vector3(1.2f, 1.2f, 1.2f);
				tweenScales[0].from = new Vector3(1.2f, 1.2f, 1.2f);
				tweenScales[0].to = new Vector3(1.7f, 1.7f, 1.7f);
				tweenScales[1].from = new Vector3(1.7f, 1.7f, 1.7f);
				tweenScales[1].to = new Vector3(1.2f, 1.2f, 1.2f);
				tweenScalePos[0].from = new Vector3(0f, 0.1f, -0.1f);
				tweenScalePos[0].to = new Vector3(0f, 0.4f, -0.1f);
				tweenScalePos[1].from = new Vector3(0f, 0.4f, -0.1f);
				tweenScalePos[1].to = new Vector3(0f, 0.1f, -0.1f);
			}
			else
			{
				spriteContainer.localPosition = new Vector3(0f, 0f, -0f);
				spriteContainer.localScale = new Vector3(1f, 1f, 1f);
				tweenScales[0].from = new Vector3(1f, 1f, 1f);
				tweenScales[0].to = new Vector3(1.5f, 1.5f, 1.5f);
				tweenScales[1].from = new Vector3(1.5f, 1.5f, 1.5f);
				tweenScales[1].to = new Vector3(1f, 1f, 1f);
				tweenScalePos[0].from = new Vector3(0f, 0f, -0f);
				tweenScalePos[0].to = new Vector3(0f, 0.25f, -0f);
				tweenScalePos[1].from = new Vector3(0f, 0.25f, -0f);
				tweenScalePos[1].to = new Vector3(0f, 0f, -0f);
			}
		}
		// Troop pop is summed from donated troops plus the pending donations recorded in psm for
		// this territory. For example, donated pop 10 and pending 5 give 15, so with
		// totalDonatedTroops 20 the icon shows. The spell icon does the same with spell counts.
		// Only allied dots that are not the player's own can show either icon.
		if (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
		{
			int num = 0;
			foreach (TroopModel currentDonatedTroop in m_dot.currentDonatedTroops)
			{
				num += TroopConfig.GetLevelConfig(currentDonatedTroop.troopType, currentDonatedTroop.level).popValue;
			}
			int value = 0;
			Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop.TryGetValue(m_dot.position, out value);
			num += value;
			int num2 = 0;
			foreach (SpellBucket currentDonatedTroopSpell in m_dot.currentDonatedTroopSpells)
			{
				num2 += currentDonatedTroopSpell.count;
			}
			int value2 = 0;
			Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory.TryGetValue(m_dot.position, out value2);
			num2 += value2;
			bool flag = m_dot.clanMember.id.id == Main.GetInstance().pm.GetPlayerID().id;
			donationSprite.gameObject.SetActive(num < m_dot.totalDonatedTroops && m_dot.IsGoodGuy() && !flag);
			strongholdDonationSprite.gameObject.SetActive(num2 < m_dot.totalDonatedTroopSpells && m_dot.IsGoodGuy() && !flag);
		}
		else
		{
			donationSprite.gameObject.SetActive(false);
			strongholdDonationSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Animated refresh, run only when bound; it reads m_currentStarCount rather than snapping to
	/// the data.
	/// </summary>
	public void UpdateUI()
	{
		if (m_dot != null)
		{
			UpdateStars();
			UpdateSprite();
		}
	}

	/// <summary>
	/// Star i lights while i is below m_currentStarCount and not above m_dot.stars. A star that
	/// turns on here gets a burst and a sound, with an extra sound when the count is 3 or 5. Stars
	/// already lit stay lit without repeating effects.
	/// </summary>
	public void UpdateStars()
	{
		try
		{
			foreach (UISprite starSlot in starSlots)
			{
				starSlot.gameObject.SetActive(true);
			}
			int num = 0;
			foreach (UISprite star in stars)
			{
				if (num < m_currentStarCount && num <= m_dot.stars)
				{
					if (!star.gameObject.activeSelf)
					{
						star.gameObject.SetActive(true);
						PlayStarBurst(star.gameObject);
						if (m_currentStarCount == 3)
						{
							AudioMgr.Play(TagEnum.three_star);
							AudioMgr.Play(TagEnum.ww_star);
						}
						else if (m_currentStarCount == 5)
						{
							AudioMgr.Play(TagEnum.five_star);
							AudioMgr.Play(TagEnum.ww_star);
						}
						else
						{
							AudioMgr.Play(TagEnum.ww_star);
						}
					}
				}
				else
				{
					star.gameObject.SetActive(false);
				}
				num++;
			}
		}
		catch (Exception ex)
		{
			DBG.Log("Updating world war stars but map is unloaded. " + ex, DBG.LogSeverity.WARN);
		}
	}

	/// <summary>
	/// Steps the sprite by m_currentStarCount, so during a sequence the marker turns damaged, then
	/// destroyed, as stars arrive; each particle method creates its effect only once, and reaching
	/// conquest also hides the damage smoke.
	/// </summary>
	public void UpdateSprite()
	{
		try
		{
			Vector3 localPosition = new Vector3(0f, -0.5f, 0f);
			string text = "WorldWar_Age";
			text += m_dot.clanMember.age;
			if (m_currentStarCount >= Main.GetInstance().worldWarMgr.GetConfig().ConquerStarReq)
			{
				text = "WorldWar_Destroyed";
				StopDamageSmokeParticle();
				PlayConquerParticle();
				PlaySmokeParticle();
			}
			else if (m_currentStarCount >= Main.GetInstance().worldWarMgr.GetConfig().ContentionStarReq)
			{
				text += "_Damage";
				PlayDamageParticle();
				PlayDamageSmokeParticle();
			}
			// The sprite is reset only when its name changes, keeping its size and position
			// otherwise.
			if (sprite.spriteName != text)
			{
				sprite.SetUISpriteNameUsingXmlId(text, false);
				WinMgr.MakePixelPerfectTimesPercent(sprite, 0.006f);
				sprite.transform.localPosition = localPosition;
			}
			// Same donation icon rule as in InitSprite.
			if (Main.GetInstance().worldWarMgr.GetState() == WorldWarState.PLANNING_DAY)
			{
				int num = 0;
				foreach (TroopModel currentDonatedTroop in m_dot.currentDonatedTroops)
				{
					num += TroopConfig.GetLevelConfig(currentDonatedTroop.troopType, currentDonatedTroop.level).popValue;
				}
				int value = 0;
				Main.GetInstance().psm.pendingTroopDonationsByTerritoryAsPop.TryGetValue(m_dot.position, out value);
				num += value;
				int num2 = 0;
				foreach (SpellBucket currentDonatedTroopSpell in m_dot.currentDonatedTroopSpells)
				{
					num2 += currentDonatedTroopSpell.count;
				}
				int value2 = 0;
				Main.GetInstance().psm.pendingTroopSpellDonationsByTerritory.TryGetValue(m_dot.position, out value2);
				num2 += value2;
				bool flag = m_dot.clanMember.id.id == Main.GetInstance().pm.GetPlayerID().id;
				donationSprite.gameObject.SetActive(num < m_dot.totalDonatedTroops && m_dot.IsGoodGuy() && !flag);
				strongholdDonationSprite.gameObject.SetActive(num2 < m_dot.totalDonatedTroopSpells && m_dot.IsGoodGuy() && !flag);
			}
			else
			{
				donationSprite.gameObject.SetActive(false);
				strongholdDonationSprite.gameObject.SetActive(false);
			}
		}
		catch (Exception ex)
		{
			DBG.Log("Updating world war sprite but map is unloaded. " + ex, DBG.LogSeverity.WARN);
		}
	}

	/// <summary>
	/// Starts the animation only if stars are still to be shown and none is running; the coroutine
	/// runs on Main, so disabling this component does not stop it.
	/// </summary>
	public void PlayUpdateSequence()
	{
		if (m_dot != null && m_currentStarCount < m_dot.stars && !m_playingSequence)
		{
			Main.GetInstance().StartCoroutine(UpdateSequence());
		}
	}

	private IEnumerator UpdateSequence()
	{
		// Set before waiting, so InitStars and InitSprite already stand aside while the world
		// loads.
		m_playingSequence = true;
		while (!GlobalVars.isWorldFinishedPopulating || WinMgr.GetInstance().IsLoadingWinActive())
		{
			yield return new WaitForFixedUpdate();
		}
		// Each tick waits 0.9 s, draws at the current count, then raises it. From count 1 with 3
		// stars, ticks draw at 1, 2 and 3 and leave the count at 4. A Reset that nulls m_dot ends
		// the loop.
		while (m_dot != null && m_currentStarCount <= m_dot.stars)
		{
			yield return new WaitForSeconds(0.9f);
			UpdateUI();
			m_currentStarCount++;
		}
		m_playingSequence = false;
	}

	/// <summary>
	/// Conquer effect, made once and parented to the dot; its children's shared materials get
	/// render queue 4050, which changes every renderer that uses those materials.
	/// </summary>
	private void PlayConquerParticle()
	{
		if (m_conquerParticle == null)
		{
			TagEnum tagEnum = TagEnum.world_war_conquer_node;
			ParticleEffectsMgr.instance.Play(out m_conquerParticle, tagEnum, base.transform.position);
			if (m_conquerParticle != null)
			{
				Util.Parent(m_conquerParticle.gameObject, m_dotInfo);
				m_conquerParticle.transform.localPosition = new Vector3(0f, -0.5f, 0f);
				for (int i = 0; i < m_conquerParticle.transform.childCount; i++)
				{
					GameObject gameObject = m_conquerParticle.transform.GetChild(i).gameObject;
					ParticleSystem component = gameObject.GetComponent<ParticleSystem>();
					if (component != null && component.GetComponent<Renderer>() != null)
					{
						component.GetComponent<Renderer>().sharedMaterial.renderQueue = 4050;
					}
				}
			}
		}
	}

	/// <summary>
	/// Smoke gets a copied material at queue 4010, so it draws before the 4050 effects and leaves
	/// the shared material untouched.
	/// </summary>
	private void PlaySmokeParticle()
	{
		if (m_smokeParticle == null)
		{
			TagEnum tagEnum = TagEnum.world_war_node_smoke;
			ParticleEffectsMgr.instance.Play(out m_smokeParticle, tagEnum, base.transform.position);
			if (m_smokeParticle != null)
			{
				Util.Parent(m_smokeParticle.gameObject, m_dotInfo);
				m_smokeParticle.transform.localPosition = new Vector3(0f, -0.5f, 0f);
				if (m_smokeParticle.GetComponent<ParticleSystem>().GetComponent<Renderer>() != null)
				{
					Material material = new Material(m_smokeParticle.GetComponent<ParticleSystem>().GetComponent<Renderer>().sharedMaterial);
					material.renderQueue = 4010;
					m_smokeParticle.GetComponent<ParticleSystem>().GetComponent<Renderer>().material = material;
				}
			}
		}
	}

	/// <summary>
	/// Damage effect, made once; it sets queue 4050 on its children's shared materials, as the
	/// conquer effect does.
	/// </summary>
	private void PlayDamageParticle()
	{
		if (m_damageParticle == null)
		{
			TagEnum tagEnum = TagEnum.world_war_damage_node;
			ParticleEffectsMgr.instance.Play(out m_damageParticle, tagEnum, base.transform.position);
			if (m_damageParticle != null)
			{
				Util.Parent(m_damageParticle.gameObject, m_dotInfo);
				m_damageParticle.transform.localPosition = new Vector3(0f, -0.5f, 0f);
				for (int i = 0; i < m_damageParticle.transform.childCount; i++)
				{
					GameObject gameObject = m_damageParticle.transform.GetChild(i).gameObject;
					ParticleSystem component = gameObject.GetComponent<ParticleSystem>();
					if (component != null && component.GetComponent<Renderer>() != null)
					{
						component.GetComponent<Renderer>().sharedMaterial.renderQueue = 4050;
					}
				}
			}
		}
	}

	/// <summary>
	/// Damage smoke, made once, with a copied material at queue 4010; StopDamageSmokeParticle only
	/// deactivates it, and since the field stays set, this method won't show it again.
	/// </summary>
	private void PlayDamageSmokeParticle()
	{
		if (m_damageSmokeParticle == null)
		{
			TagEnum tagEnum = TagEnum.world_war_damage_node_smoke;
			ParticleEffectsMgr.instance.Play(out m_damageSmokeParticle, tagEnum, base.transform.position);
			if (m_damageSmokeParticle != null)
			{
				Util.Parent(m_damageSmokeParticle.gameObject, m_dotInfo);
				m_damageSmokeParticle.transform.localPosition = new Vector3(0f, -0.5f, 0f);
				if (m_damageSmokeParticle.GetComponent<ParticleSystem>().GetComponent<Renderer>() != null)
				{
					Material material = new Material(m_damageSmokeParticle.GetComponent<ParticleSystem>().GetComponent<Renderer>().sharedMaterial);
					material.renderQueue = 4010;
					m_damageSmokeParticle.GetComponent<ParticleSystem>().GetComponent<Renderer>().material = material;
				}
			}
		}
	}

	private void StopDamageSmokeParticle()
	{
		if (m_damageSmokeParticle != null)
		{
			m_damageSmokeParticle.SetActive(false);
		}
	}

	/// <summary>
	/// Plays a burst on a star, tilted by the number after the first underscore in the star's name:
	/// a star named with _3 gets z 36 degrees, and numbers outside 1 to 5 get no rotation. Every
	/// burst copies its materials at queue 4050.
	/// </summary>
	private void PlayStarBurst(GameObject star)
	{
		GameObject obj;
		ParticleEffectsMgr.instance.Play(out obj, TagEnum.world_war_star_burst, star.transform.position);
		if (obj != null)
		{
			Util.Parent(obj, star);
			int num = Convert.ToInt32(star.name.Split('_')[1]);
			Vector3 euler = new Vector3(0f, 0f, 0f);
			switch (num)
			{
			case 1:
				euler = new Vector3(70f, 0f, -10f);
				break;
			case 2:
				euler = new Vector3(70f, 0f, 14f);
				break;
			case 3:
				euler = new Vector3(70f, 0f, 36f);
				break;
			case 4:
				euler = new Vector3(70f, 0f, -14f);
				break;
			case 5:
				euler = new Vector3(70f, 0f, 10f);
				break;
			}
			obj.transform.eulerAngles = euler;
			if (obj.GetComponent<ParticleSystem>().GetComponent<Renderer>() != null)
			{
				Material material = new Material(obj.GetComponent<ParticleSystem>().GetComponent<Renderer>().sharedMaterial);
				material.renderQueue = 4050;
				obj.GetComponent<ParticleSystem>().GetComponent<Renderer>().material = material;
			}
			for (int i = 0; i < obj.transform.childCount; i++)
			{
				GameObject gameObject = obj.transform.GetChild(i).gameObject;
				if (gameObject.GetComponent<ParticleSystem>().GetComponent<Renderer>() != null)
				{
					Material material2 = new Material(gameObject.GetComponent<ParticleSystem>().GetComponent<Renderer>().sharedMaterial);
					material2.renderQueue = 4050;
					gameObject.GetComponent<ParticleSystem>().GetComponent<Renderer>().material = material2;
				}
			}
		}
	}

	/// <summary>
	/// Plays the grow and lift tweens whose ranges InitSprite set; the label tween plays only on
	/// battle day.
	/// </summary>
	private void ScaleUp()
	{
		tweenScales[0].ResetToBeginning();
		tweenScales[0].enabled = true;
		tweenScalePos[0].ResetToBeginning();
		tweenScalePos[0].enabled = true;
		if (m_worldWarMgr.GetState() == WorldWarState.BATTLE_DAY)
		{
			textTweenPos[0].ResetToBeginning();
			textTweenPos[0].enabled = true;
		}
	}

	/// <summary>
	/// Plays the shrink and drop tweens, the reverse of ScaleUp, with the same battle-day rule for
	/// the label.
	/// </summary>
	private void ScaleDown()
	{
		tweenScales[1].ResetToBeginning();
		tweenScales[1].enabled = true;
		tweenScalePos[1].ResetToBeginning();
		tweenScalePos[1].enabled = true;
		if (m_worldWarMgr.GetState() == WorldWarState.BATTLE_DAY)
		{
			textTweenPos[1].ResetToBeginning();
			textTweenPos[1].enabled = true;
		}
	}
}
