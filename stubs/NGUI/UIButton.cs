// Stand-in for the NGUI plug-in: UIButtonColor, UIButton, UIButtonScale and UIImageButton (button state, colours, sprites, onClick).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State changes recolour the target's widget at once, and UIButton also swaps its sprite; unlike
/// NGUI, which tweens the colour over duration unless instant, this stub ignores both duration and
/// instant.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	// The object whose widget takes the colours (this object if not set).
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] protected bool mInitDone;
	[SerializeField] protected Color mDefaultColor = Color.white;
	[SerializeField] bool mDefaultColorSet;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	// The colour shown in the normal state (the widget's own colour unless set).
	public Color defaultColor
	{
		get
		{
			Init();
			return mDefaultColor;
		}
		set
		{
			Init();
			mDefaultColor = value;
			mDefaultColorSet = true;
			if (mState == State.Normal) ApplyColor(State.Normal);
		}
	}

	public virtual bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set { enabled = value; }
	}

	protected void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		if (w != null && !mDefaultColorSet) mDefaultColor = w.color;
		OnInit();
	}

	protected virtual void OnInit() { }

	protected virtual void Awake()
	{
		Init();
	}

	protected virtual void OnEnable()
	{
		Init();
		SetState(isEnabled ? State.Normal : State.Disabled, true);
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && tweenTarget != null) SetState(State.Normal, true);
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	public virtual void SetState(State state, bool instant)
	{
		Init();
		mState = state;
		ApplyColor(state);
	}

	void ApplyColor(State state)
	{
		if (tweenTarget == null) return;
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		if (w == null) return;
		switch (state)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = mDefaultColor; break;
		}
	}
}

public class UIButton : UIButtonColor
{
	// The button whose onClick is running.
	public static UIButton current;

	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] string mNormalSprite;

	// The sprite shown in the normal state (the target sprite's own unless set).
	public string normalSprite
	{
		get
		{
			Init();
			return mNormalSprite;
		}
		set
		{
			Init();
			mNormalSprite = value;
			if (mState == State.Normal) ApplySprite(State.Normal);
		}
	}

	public override bool isEnabled
	{
		get { return base.isEnabled; }
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected override void OnInit()
	{
		UISprite sprite = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
		if (mNormalSprite == null && sprite != null) mNormalSprite = sprite.spriteName;
	}

	public override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		ApplySprite(state);
	}

	void ApplySprite(State state)
	{
		UISprite sprite = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
		if (sprite == null || mNormalSprite == null) return;
		string name = mNormalSprite;
		if (state == State.Hover && !string.IsNullOrEmpty(hoverSprite)) name = hoverSprite;
		else if (state == State.Pressed && !string.IsNullOrEmpty(pressedSprite)) name = pressedSprite;
		else if (state == State.Disabled && !string.IsNullOrEmpty(disabledSprite)) name = disabledSprite;
		sprite.spriteName = name;
	}

	// Sent by the input system on a click: runs onClick while the button is enabled.
	protected virtual void OnClick()
	{
		// Unlike NGUI, which ignores right and middle mouse clicks here, this stub runs onClick
		// for any click.
		if (current != null || !isEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}

public class UIButtonScale : MonoBehaviour
{
	// The transform that is scaled (this one if not set).
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;

	[System.NonSerialized] Vector3 mScale;
	[System.NonSerialized] bool mStarted;

	void Start()
	{
		if (mStarted) return;
		mStarted = true;
		if (tweenTarget == null) tweenTarget = transform;
		mScale = tweenTarget.localScale;
	}

	void OnDisable()
	{
		if (mStarted && tweenTarget != null)
		{
			TweenScale tc = tweenTarget.GetComponent<TweenScale>();
			if (tc != null)
			{
				tc.value = mScale;
				tc.enabled = false;
			}
		}
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		Start();
		// On release this goes back to the rest scale even if the pointer still hovers, unlike
		// NGUI, which returns to the hover scale.
		TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : mScale);
	}

	void OnHover(bool isOver)
	{
		if (!enabled) return;
		Start();
		TweenScale.Begin(tweenTarget.gameObject, duration, isOver ? Vector3.Scale(mScale, hover) : mScale);
	}
}

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	public bool isEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return col != null && col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col == null || col.enabled == value) return;
			col.enabled = value;
			UpdateImage();
		}
	}

	void Awake()
	{
		if (target == null) target = GetComponentInChildren<UISprite>();
	}

	void OnEnable()
	{
		UpdateImage();
	}

	void UpdateImage()
	{
		if (target == null) return;
		// Unlike NGUI, this ignores hover: after a release over the button the normal sprite
		// shows, where NGUI shows hoverSprite.
		target.spriteName = isEnabled ? normalSprite : disabledSprite;
	}

	void OnHover(bool isOver)
	{
		if (isEnabled && target != null) target.spriteName = isOver ? hoverSprite : normalSprite;
	}

	void OnPress(bool pressed)
	{
		if (!isEnabled || target == null) return;
		if (pressed) target.spriteName = pressedSprite;
		else UpdateImage();
	}
}
