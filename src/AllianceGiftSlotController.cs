/*
 * Fills one alliance gift row from an AllianceGiftData and wires its buttons. Init uses CanClaim
 * to pick between a claimable look (open button, green remaining-time label) and an expired look
 * (clear button, greyed labels, time hidden). Either button passes the gift to the player object,
 * then flags the attack history window's gift list dirty and refreshes its log and notifications.
 */
using System;
using UnityEngine;

public class AllianceGiftSlotController : MonoBehaviour
{
	// Instance variables
	public UISprite sprite;
    public UILabel titleLabel;
    public UILabel senderNameLabel;
    public UILabel sendTimeLabel;
    public UILabel clearButtonLabel;
    public UILabel claimButtonLabel;
    public GameObject claimButton;
    public GameObject clearButton;
    public GameObject infoButton;

    int m_id;
    AllianceGiftData m_gift;
	
	public int GetId() {
		return m_id;
	}
	
	public void UpdateId() {
		m_id += 1;
	}
	
	public void Init(AllianceGiftData gift)
	{
        m_gift = gift;
        
        // The sprite key is built from giftSize: size 3 gives "alliance_gift_3".
        string giftToSpriteKey = "alliance_gift_" + m_gift.giftSize;
        sprite.SetUISpriteNameUsingXmlId(giftToSpriteKey);
		WinMgr.MakePixelPerfectTimesPercent(sprite, 1);

		titleLabel.text = AllianceGiftData.GetNameBySize(m_gift.giftSize);
        senderNameLabel.text = m_gift.gifterName;

		if(m_gift.CanClaim())
		{
			claimButton.SetActive(true);
			clearButton.SetActive(false);
			// Math.Abs keeps the time positive on either side of expireTime. With expireTime 1000
			// and current time 400, the label shows the string for 600.
			sendTimeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label") + " " + UIMarkup.GetTimeString(Math.Abs(m_gift.expireTime - Main.getTime()));
            sendTimeLabel.gameObject.SetActive(true);
			
			titleLabel.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			senderNameLabel.color = new Color(1.0f, 0.8f, 0.02f, 1.0f);
			sendTimeLabel.color = new Color(0.36f, 0.97f, 0.36f, 1.0f);
		}
		else
		{
			claimButton.SetActive(false);
			clearButton.SetActive(true);
			// The expired text is still built from the same absolute difference, but the label is
			// hidden further down, so it isn't seen.
			sendTimeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("expired") + " " + UIMarkup.GetTimeString(Math.Abs(m_gift.expireTime - Main.getTime()));
			titleLabel.color = new Color(0.7f, 0.7f, 0.7f, 1.0f);
			senderNameLabel.color = new Color(0.7f, 0.7f, 0.7f, 1.0f);
			sendTimeLabel.color = new Color(1.0f, 0.52f, 0.52f, 1.0f);

            // We don't show the date when an alliance gift expired
            sendTimeLabel.gameObject.SetActive(false);
		}
        
        clearButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_clear");
        claimButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_open");
        
		// Handlers are assigned with = rather than added, so calling Init again on a reused slot
		// replaces the earlier handlers. They read m_gift at click time, so they act on the latest
		// gift.
		UIEventListener.Get(claimButton).onClick = delegate(GameObject go) {
            ClaimGift();
		};
		
		UIEventListener.Get(clearButton).onClick = delegate(GameObject go) {
            ClearGift();
		};
        
        // infoButton may be left unset; in that case no info handler is registered.
        if (infoButton != null)
        {
            UIEventListener.Get(infoButton).onClick = delegate(GameObject go) {
                WinMgr.GetInstance().ShowGiftInfoWin(m_gift.giftSize);
            };
        }
	}
    
    void ClaimGift() {
        Main.GetInstance().player.AllianceGiftClaim(m_gift);
        // The gift list is flagged dirty after the player call and before the log and notification
        // refreshes.
        WinMgr.GetInstance().attackHistoryWin.SetAllianceGiftsDirty();
        WinMgr.GetInstance().attackHistoryWin.UpdateGiftsLog();
        WinMgr.GetInstance().attackHistoryWin.UpdateNotifs();

    }
    
    void ClearGift() {
        Main.GetInstance().player.AllianceGiftClear(m_gift);
        WinMgr.GetInstance().attackHistoryWin.SetAllianceGiftsDirty();
        WinMgr.GetInstance().attackHistoryWin.UpdateGiftsLog();
        WinMgr.GetInstance().attackHistoryWin.UpdateNotifs();
    }
}
