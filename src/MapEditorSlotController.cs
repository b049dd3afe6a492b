/*
 * Shows one slot of the map editor's entity palette: title, count, level and icon for the entity
 * described by a MapEditorSlotData, with clicks passed back through a callback. Init can be called
 * again with new data; the labels refresh every time, but the icon is rebuilt only when the tag or
 * level changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapEditorSlotController : MonoBehaviour {
    public UILabel titleLabel;
    public UILabel countLabel;
    public UILabel levelLabel;
    public GameObject frontWin;
    public tkUISprite frontSprite;
    /// <summary>
    /// Icon sprites handed to Util.SetUISprite; created once and kept across Init calls.
    /// </summary>
    private List<tkUISprite> iconSprites;
    /// <summary>
    /// Copy of frontSprite made on the first Init and used as a second icon holder.
    /// </summary>
    private GameObject iconParent;
    public UISprite backSprite;
    public UITweener slideIn;

    [HideInInspector]
    public MapEditorSlotData m_slotData;
    private System.Action<MapEditorSlotController> m_onClick;

    public EntityController GetFirstEntity()
    {
        return m_slotData.GetFirstEntity();
    }

    /// <summary>
    /// Empty when the slot holds nothing; otherwise the display name of the slot's first entity.
    /// </summary>
    private string GetTitle() {
        if (m_slotData.GetQuantity() == 0)
        {
            return string.Empty;
        }

		string title;

		EntityController entity = GetFirstEntity ();
        {
            title = entity.GetDisplayName ();
        }

        return title;
    }

    private string GetLevel()
    {
        if (m_slotData.GetQuantity() == 0)
        {
            return string.Empty;
        }

        // Only entities with a max level above zero show a level label.
        if(GetFirstEntity().GetMaxLevel() > 0)
        {
            return Main.GetInstance().miscMessagesMgr.GetWithLoc("map_editor_level") + GetFirstEntity().GetLevel().ToString();
        }

        return string.Empty;
    }

    public int GetQuantity()
    {
        return m_slotData.GetQuantity();
    }

    public string GetQuantityString()
    {
        return m_slotData.GetQuantityString();
    }

    public bool IsEntityMatch(EntityController ec)
    {
        // Any two goody-ruin variants match regardless of level; other entities must match on both
        // id and level.
        if(IsGoodyRuin(ec) && IsGoodyRuin(GetFirstEntity()))
        {
            return true;
        }
        return GetFirstEntity().entityId == ec.entityId && GetFirstEntity().GetLevel() == ec.GetLevel();
    }

    public bool IsGoodyRuin(EntityController ec)
    {
        switch(ec.entityId)
        {
            case TagEnum.GoodyRuins:
            case TagEnum.GoodyRuins2:
            case TagEnum.GoodyRuins3:
            case TagEnum.GoodyRuins4:
            case TagEnum.GoodyRuins5:
            case TagEnum.GoodyRuins6:
                return true;
            default:
                return false;
        }
    }

    public void Init(ref MapEditorSlotData slotData, System.Action<MapEditorSlotController> OnClick)
    {
        if(iconSprites == null)
        {
            iconSprites = new List<tkUISprite>();
        }
        if (iconParent == null)
        {
            // Clones frontSprite as a sibling at the same local position and unlinks its atlas,
            // leaving an empty holder for the icon.
            iconParent = NGUITools.AddChild(frontSprite.transform.parent.gameObject, frontSprite.gameObject);
            iconParent.transform.localPosition = frontSprite.transform.localPosition;

            UISprite parentSprite = iconParent.GetComponent<tkUISprite>();
            parentSprite.atlas = null;
            parentSprite.UnlinkAtlas();
        }
        // On the first Init the previous tag is NULL and the level 0, so the icon is built unless
        // the new data also has those values.
        TagEnum oldTag = TagEnum.NULL;
        int oldLevel = 0;
        if (m_slotData != null)
        {
            oldTag = m_slotData.m_tag;
            oldLevel = m_slotData.m_level;
        }

        m_onClick = OnClick;
        m_slotData = slotData;
        string eName = GetFirstEntity().name;

        countLabel.gameObject.SetActive(true);
        levelLabel.gameObject.SetActive(true);

        titleLabel.text = GetTitle();
        countLabel.text = GetQuantityString();
        levelLabel.text = GetLevel();

        // Empty labels are hidden so they take no space in the slot.
        if (countLabel.text == string.Empty)
        {
            countLabel.gameObject.SetActive(false);
        }

        if (levelLabel.text == string.Empty)
        {
            levelLabel.gameObject.SetActive(false);
        }
        
        // Both icon holders are hidden first; if the entity name has no image config, they stay
        // hidden, otherwise the helper draws the icon at 0.66 scale.
        if (oldTag != m_slotData.m_tag || oldLevel != m_slotData.m_level)
        {
            if (iconParent != null)
            {
                iconParent.SetActive(false);
            }
            frontSprite.gameObject.SetActive(false);

            UIImageConfig imageConfig = UIImageConfig.Get(eName);
            if (imageConfig != null)
            {
                float scale = 0.66f;
                Util.SetUISprite(m_slotData.m_tag, m_slotData.m_level, frontSprite, iconParent, iconSprites, imageConfig, scale);
            }
        }
        
        // Replaced on every Init; the lambda passes this slot to the stored callback.
        GetComponent<InputHandler>().OnClickAction = () => { m_onClick(this); };
    }
}
