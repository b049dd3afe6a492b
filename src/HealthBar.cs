/*
 * Wraps an instantiated slider prefab as a health bar that follows an entity's overlay anchor.
 * Attach colours the bar with the entity's colour and sizes it by whether the entity is a
 * building. Fill values are clamped into the slider's range of 0 to 1.
 */
using System;
using UnityEngine;

public class HealthBar
{
	public HealthBar(GameObject gameObject)
	{
		this.gameObject = gameObject;
		m_slider = gameObject.GetComponent<UISlider>();
		m_slider.value = 1f;
	}

	public GameObject gameObject { get; private set; }

	public void SetScale(Vector3 scale)
	{
		gameObject.transform.localScale = scale;
	}

	public void Attach(EntityController ec)
	{
		assignedEntity = ec;
		SetColor(ec.GetEntityColor());
		ec.GetOverlayComponent().addOverlayTopAnchor(gameObject);
		gameObject.transform.localPosition = Vector3.zero;
		// Building bars are 1.5 times wider than the bars of other entities.
		if (Tag.HasTag(ec, TagEnum.building))
		{
			SetScale(HealthBar.BuildingScale);
		}
		else
		{
			SetScale(HealthBar.OtherScale);
		}
	}

	/// <summary>
	/// Passes through to SetHealthPercentage and applies the same clamping.
	/// </summary>
	public void SetPercentFill(float percentage)
	{
		SetHealthPercentage(percentage);
	}

	public void SetHealthPercentage(float percentage)
	{
		// The value is clamped, so 1.3 shows as full and -0.2 shows as empty.
		m_slider.value = Mathf.Clamp(percentage, 0f, 1f);
	}

	public void UpdateColor()
	{
		if (assignedEntity != null)
		{
			SetColor(assignedEntity.GetEntityColor());
		}
	}

	public void SetColor(Color color)
	{
		try
		{
			// If no "Foreground" child exists, Find returns null and the exception is caught and
			// logged here.
			GameObject gameObject = this.gameObject.transform.Find("Foreground").gameObject;
			gameObject.GetComponent<UISprite>().color = color;
		}
		catch (Exception ex)
		{
			DBG.Log(ex.Message, DBG.LogSeverity.SEVERE);
		}
	}

	public void Disable()
	{
		gameObject.SetActive(false);
	}

	public void Enable()
	{
		gameObject.SetActive(true);
	}

	public static HealthBar InstantiateHealthBar()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(WinMgr.GetInstance().uiPrefabs.healthBar);
		// Tags the new object with an empty controller component.
		gameObject.AddComponent<HealthBarController>();
		return new HealthBar(gameObject);
	}

	public EntityController assignedEntity;

	private UISlider m_slider;

	private static Vector3 BuildingScale = new Vector2(1.5f, 1f);

	private static Vector3 OtherScale = new Vector2(1f, 1f);
}
