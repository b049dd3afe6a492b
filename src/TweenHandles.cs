/*
 * Exposes the alpha of an attached tk2dSprite, UILabel or UISprite, along with this object's local
 * scale and world y, as plain properties. Three static strings hold the names of alpha_UILabel, y
 * and alpha_UISprite so these properties can be referred to by name.
 */
using UnityEngine;

public class TweenHandles : MonoBehaviour
{
    /// <summary>
    /// Filled on first use by alpha_UISprite.
    /// </summary>
    private UISprite m_sprite;

    public float alpha
    {
        get
        {
            return this.GetComponent<tk2dSprite>().color.a;
        }
        set
        {
            if (GetComponent<tk2dSprite>() != null)
            {
                // Color is a struct, so it is copied, changed and assigned back. The setter does
                // nothing when no tk2dSprite is attached.
                var tintColor = GetComponent<tk2dSprite>().color;
                tintColor.a = value;
                GetComponent<tk2dSprite>().color = tintColor;
            }
        }
    }

    public float alpha_UILabel
    {
        get
        {
            return GetComponent<UILabel>().alpha;
        }
        set
        {
            GetComponent<UILabel>().alpha = value;
        }
    }

    public float alpha_UISprite
    {
        get
        {
            if (m_sprite == null)
            {
                m_sprite = GetComponent<UISprite>();
            }

            return m_sprite.alpha;
        }
        set
        {
            if (m_sprite == null)
            {
                m_sprite = GetComponent<UISprite>();
            }
            
            m_sprite.alpha = value;
        }
    }

    public Vector3 scale
    {
        get
        {
            return transform.localScale;
        }
        set
        {
            var scale = transform.localScale;
            scale = value;
            transform.localScale = scale;
        }
    }

    /// <summary>
    /// The getter reads the world y and the setter writes the world y, as BubbleText tweens it to a
    /// world height.
    /// </summary>
    public float y
    {
        get
        {
            return this.transform.position.y;
        }
        set
        {
            // Vector3 is a struct, so the whole position is written back.
            var position = transform.position;
            position.y = value;
            transform.position = position;
        }
    }

    public static string ALPHA_UILABEL = "alpha_UILabel"; 
    public static string Y = "y"; //Y coordinate
    public static string ALPHA_UISPRITE = "alpha_UISprite";
}
