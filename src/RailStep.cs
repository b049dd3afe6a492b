using System.Collections;
using UnityEngine;

/// <summary>
/// One step of a tutorial rail while it runs: its config, how far the player has got with it
/// (taps, troops, purchases counted against the amount it asks for) and the arrow that points at
/// what it wants touched.
/// </summary>
public class RailStep
{
	// How far above its target the pointing arrow sits.
	private static readonly Vector3 ARROW_OFFSET = new Vector3(0f, 60f, 0f);

	public RailStepConfig config;

	public int CurrentAmount;
	public int DesiredAmount;
	public bool DelayedArrowSeen;

	public RailStep(RailStepConfig config)
	{
		this.config = config;
	}

	public bool HasTags(TagEnum tag)
	{
		return config.tags.Contains(tag);
	}

	/// <summary>
	/// The name of what the step points at: the HUD button of a UI step, the troop of a summon
	/// step, the item of a purchase step, else the object it focuses or selects.
	/// </summary>
	public string GetGameObjectName()
	{
		string name = null;
		if (HasTags(TagEnum.ui))
		{
			name = config.GetAttribValue("HUD_BUTTON");
		}
		else if (HasTags(TagEnum.summon_troops))
		{
			name = config.GetAttribValue("TROOP_NAME");
		}
		else if (HasTags(TagEnum.purchase))
		{
			name = config.GetAttribValue("CREATE_NAME");
		}
		if (name == null)
		{
			name = config.GetAttribValue("FOCUS_OBJECT") ?? config.GetAttribValue("FORCE_SELECT_OBJECT") ?? config.GetAttribValue("ENSURE_SELECT_OBJECT");
		}
		return name ?? string.Empty;
	}

	public TagEnum GetGameObjectTag()
	{
		return Tag.GetTagFromString(GetGameObjectName());
	}

	/// <summary>
	/// Waits until the step's HUD object exists (windows open a frame late), then puts the arrow
	/// on it.
	/// </summary>
	public IEnumerator PositionAndRotateArrow(GameObject arrow)
	{
		string name = GetGameObjectName();
		while (arrow != null && GameObject.Find(name) == null)
		{
			yield return null;
		}
		UpdatePositionAndRotationOfArrow(arrow);
	}

	/// <summary>
	/// Keeps the arrow just above the step's HUD object, pointing down at it.
	/// </summary>
	public void UpdatePositionAndRotationOfArrow(GameObject arrow)
	{
		if (arrow == null)
		{
			return;
		}
		GameObject target = GameObject.Find(GetGameObjectName());
		if (target == null)
		{
			return;
		}
		arrow.transform.position = target.transform.position + ARROW_OFFSET;
		arrow.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
	}
}
