/*
 * Pop-up that shows a message and a collectible's name and icon. Init must set the type and
 * message before the object is enabled, because OnEnable reads them. OnAnimFinished destroys the
 * pop-up.
 */
using UnityEngine;

public class CollectiblePopWin : MonoBehaviour
{
	public UILabel messageLabel;
	public UILabel itemLabel;

	public UISprite sprite;
		 
	private TagEnum m_type;
	private string m_message;

	public void Init(TagEnum type, string message)
	{
		m_type = type;
		m_message = message;
	}

	public void OnEnable()
	{
		string itemName = CollectibleConfig.Get(m_type).GetDisplayName();

		messageLabel.text = m_message;
		itemLabel.text = itemName;

		sprite.SetUISpriteNameUsingXmlId(m_type.ToString(), false);
	}

	public void OnAnimFinished()
	{
		Destroy(gameObject);
	}
}
