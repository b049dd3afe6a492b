using UnityEngine;

/// <summary>
/// A progress bar shown over an entity: a slider, its text, the workers on the job and an icon
/// (small or large sprite child). type tells which pool the bar goes back to.
/// </summary>
public class ProgressBarController : MonoBehaviour
{
	public TagEnum type;

	public UISlider slider;
	public UILabel label;
	public UILabel workersLabel;
	public GameObject workersContainer;

	public void SetSlider(float value)
	{
		UISlider target = slider != null ? slider : GetComponent<UISlider>();
		if (target != null)
		{
			target.value = Mathf.Clamp01(value);
		}
	}

	public void SetText(string text)
	{
		UILabel target = label;
		if (target == null)
		{
			Transform labelTransform = transform.Find("Label");
			target = labelTransform != null ? labelTransform.GetComponent<UILabel>() : null;
		}
		if (target != null)
		{
			target.text = text;
		}
	}

	/// <summary>
	/// Shows the sprite child named spriteChild with the given sprite and hides the other icon
	/// children ("isSpriteSmall", "isSpriteLarge").
	/// </summary>
	public void SetIcon(string spriteName, string spriteChild)
	{
		foreach (string childName in new string[] { "isSpriteSmall", "isSpriteLarge" })
		{
			Transform child = transform.Find(childName);
			if (child != null && childName != spriteChild)
			{
				child.gameObject.SetActive(false);
			}
		}
		Transform iconTransform = transform.Find(spriteChild);
		if (iconTransform == null)
		{
			return;
		}
		UISprite sprite = iconTransform.GetComponent<UISprite>();
		if (sprite != null)
		{
			sprite.spriteName = spriteName;
		}
		iconTransform.gameObject.SetActive(true);
	}

	/// <summary>
	/// No workers hides the worker count.
	/// </summary>
	public void SetWorkers(int count)
	{
		if (workersContainer != null)
		{
			workersContainer.SetActive(count > 0);
		}
		if (workersLabel != null)
		{
			workersLabel.text = count > 0 ? NumericFormatter.ToDelimitedString(count) : string.Empty;
			workersLabel.gameObject.SetActive(count > 0);
		}
	}
}
