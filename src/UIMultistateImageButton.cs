/*
 * Sets the sprite on a target UISprite to match one of four states, and shows the locked sprite
 * whenever the button's Collider is missing or disabled. Setting state or isEnabled redraws only
 * when the value actually changes. OnEnable also redraws, so the sprite is correct as soon as the
 * object turns on, in edit mode too because of ExecuteInEditMode.
 */
using UnityEngine;


[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Multistate Image Button")]
public class UIMultistateImageButton : MonoBehaviour
{
    public enum ImageButtonState:byte
    {
        
        NORMAL,
        LOCKED,
        COMPLETED,
        PROGRESS
    }

    public UISprite target;
    public string normalSprite;
    public string lockedSprite;
    public string completedSprite; 
    public string progressSprite;

    ImageButtonState m_state = ImageButtonState.NORMAL;

    public ImageButtonState state
    {
        get
        {
            return m_state;
        }
        set
        {
            if (m_state != value)
            {
                m_state = value;
                UpdateImage();
            }
        }
    }

    public bool isEnabled
    {
        get
        {
            // isEnabled is read from the Collider, so a button with no Collider always reports
            // false and shows lockedSprite.
            Collider col = GetComponent<Collider>();
            return col && col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (!col) return;
            
            if (col.enabled != value)
            {
                col.enabled = value;
                UpdateImage();
            }
        }
    }

    void Awake()
    {
        if (target == null) target = GetComponentInChildren<UISprite>();
    }

    void OnEnable() { UpdateImage(); }

    void UpdateImage()
    {
        if (target != null)
        {
            if (isEnabled)
            {
                switch (state)
                {
                case ImageButtonState.NORMAL:
                    target.spriteName = normalSprite;
                    break;
                case ImageButtonState.LOCKED:
                    target.spriteName = lockedSprite;
                    break;
                case ImageButtonState.COMPLETED:
                    target.spriteName = completedSprite;
                    break;
                case ImageButtonState.PROGRESS:
                    target.spriteName = progressSprite;
                    break;
                }
            }
            else target.spriteName = lockedSprite;
            // MakePixelPerfect runs after each sprite change so the widget takes the new sprite's
            // size.
            target.MakePixelPerfect();
        }
    }

    void OnHover(bool isOver)
    {
        if (enabled && target != null)
        {
            target.MakePixelPerfect();
        }
    }

    /// <summary>
    /// A press only re-snaps the size, while a release redraws from the current state.
    /// </summary>
    void OnPress(bool pressed)
    {
        if (pressed)
        {
            target.MakePixelPerfect();
        }
        else
        {
            UpdateImage();
        }
    }
}
