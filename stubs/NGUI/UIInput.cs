// Stand-in for the NGUI plug-in: UIInput, a text field that keeps its value, shows it on its label and runs onChange/onSubmit.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	// The input whose callbacks are running.
	public static UIInput current;

	// The label that shows the value (or defaultText while the value is empty).
	public UILabel label;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	// Called when the input becomes selected.
	[System.NonSerialized] public System.Action onSelected;

	[SerializeField] string mValue = "";
	[SerializeField] string mDefaultText;
	[System.NonSerialized] bool mSelected;

	public string defaultText
	{
		get { return mDefaultText ?? ""; }
		set
		{
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			Run(onChange);
		}
	}

	public bool isSelected
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			mSelected = value;
			if (value && onSelected != null) onSelected();
			UpdateLabel();
		}
	}

	void Awake()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (mDefaultText == null && label != null) mDefaultText = label.text;
	}

	// Sent by the input system when the field gains or loses focus.
	void OnSelect(bool selected)
	{
		isSelected = selected;
	}

	// The player confirmed the value (the enter key).
	public void Submit()
	{
		Run(onSubmit);
	}

	void UpdateLabel()
	{
		if (label == null) return;
		label.text = string.IsNullOrEmpty(mValue) && !mSelected ? defaultText : mValue;
	}

	void Run(List<EventDelegate> list)
	{
		UIInput before = current;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = before;
		}
	}
}
