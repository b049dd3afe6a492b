/*
 * One queued troop entry in the training window. Its remove button sells one troop back through
 * the window's slot controller and then refreshes the queue and the message window. Holding the
 * button repeats the removal through ButtonRepeater.
 */
using UnityEngine;


public class TroopQueueSlotController : MonoBehaviour	
{
	public int amount;
	public float time;
	public TagEnum troopName;
	public int bucketIndex;
	public int timeLeft;
	
	public UILabel amountLabel;
	public UISprite itemSprite;
	
	public GameObject removeButton;
	
	UIEventListener.VoidDelegate m_onClick;
	
	ButtonRepeater m_repeater;

	/// <summary>
	/// Init must run first, because Update calls the delegate stored here when the button is held.
	/// </summary>
	public void Init(TrainTroopsWinController winController)
	{
		m_onClick = delegate(GameObject go){
			
			//wish myself good luck
			winController.FindTroopSlotController(troopName.ToString()).SellTroop();
			winController.UpdateQueueWin(true);
			winController.UpdateMessageWin();
		};
		
		UIEventListener.Get(removeButton).onClick += m_onClick;
		m_repeater = removeButton.GetComponent<ButtonRepeater>();
	}
	
		public void Update(){
		// Repeats a click only while the button is held, the rails allow repeat clicks and the
		// repeater's timing allows the next one.
		if(m_repeater != null && m_repeater.IsPressed() && RailsMgr.Instance.CanHoldRepeatClick() && m_repeater.IsClickReady()){
			m_repeater.RegisterClick();
			m_onClick(this.gameObject);
		}
	}

	
	/// <summary>
	/// Releases the repeater's press so it does not remain pressed after the slot is hidden.
	/// </summary>
	public void OnDisable(){
		if(m_repeater){
			m_repeater.OnPress(false);
		}
	}
	
	
	/// <summary>
	/// The sprite depends on both the troop type and the player's level for it, and it is sized
	/// pixel-perfect at 90 percent.
	/// </summary>
	public void UpdateUI(){
		amountLabel.text = "[x]" + amount;
		
		
		int lev = Main.GetInstance().pm.GetTroopLevel(troopName);
		string icon = Util.GetUnitSpriteName(troopName, lev);
		
		itemSprite.SetUISpriteNameUsingXmlId(icon);
		
		WinMgr.MakePixelPerfectTimesPercent(itemSprite, 0.9f);
	}
	
	
}
