/*
 * Holds one alliance gift (size tier, item list, giver, expiry) and answers timing questions
 * against the game clock: whether it can still be claimed, whether it is past expiry, and when a
 * local notification should warn of expiry. Equality compares expiry, size and item lists as
 * multisets, ignoring gifterName. Static helpers map a cost to a size tier and a tier to its
 * display name.
 */
using System;
using System.Collections.Generic;

public class AllianceGiftData : IEquatable<AllianceGiftData>
{
	public int giftSize;
    public List<string> items;
    public string gifterName;
    public long expireTime;

    public const int ALLIANCE_GIFT_WARNING_TIME_SEC = 7200;

    public AllianceGiftData(int giftSize, List<string> items, string gifterName, long expireTime)
    {
        this.giftSize = giftSize;
        this.items = items;
        this.gifterName = gifterName;
        this.expireTime = expireTime;
    }

    /// <summary>
    /// Claimable up to and including the expiry second; CanClear is its exact complement.
    /// </summary>
    public bool CanClaim()
    {
        return expireTime - Main.getTime() >= 0;
    }

    public bool CanClear()
    {
        return expireTime - Main.getTime() < 0;
    }

    public LocalNotif GetAllianceGiftExpirationNotification()
    {
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            // Uses unwarped time, unlike CanClaim, and schedules the warning 7200 seconds before
            // expiry. For example, 10000 left gives a notification in 2800, while 7200 or less
            // gives null.
            double remainingTime = expireTime - Main.getUnwarpedTime();
            double timeUntilWarning = remainingTime - ALLIANCE_GIFT_WARNING_TIME_SEC;
            if (remainingTime > 0 && timeUntilWarning > 0)
            {
                return LocalNotificationFactory.Instance.CreateNotification(
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_alliance_gift_title"),
                    Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_alliance_gift_body"),
                    timeUntilWarning);
            }
        }
        return null;
    }

    #region IEquatable
    public bool Equals(AllianceGiftData other)
    {
        if (other == null)
        {
            return false;
        }

        bool isEqual = true;
        if (other.expireTime != expireTime || giftSize != other.giftSize)
        {
            isEqual = false;
        }
        else if ((other.items == null) != (items == null))
        {
            isEqual = false;
        }
        else if (other.items != null)
        {
            // Removing each of our items from a copy counts duplicates, so [a,a,b] and [a,b,b]
            // differ. Items left over in the copy also make the two unequal.
            List<string> tempItems = new List<string>(other.items);
            foreach (string item in items)
            {
                if (!tempItems.Remove(item))
                {
                    isEqual = false;
                    break;
                }
            }
            if (tempItems.Count > 0)
            {
                isEqual = false;
            }
        }
        return isEqual;
    }
    #endregion

    public static string GetNameBySize(int size)
    {
		AllianceGiftConfig gift = AllianceGiftConfig.GetGiftBySize(size);
		return gift.GetDisplayName();
    }

    /// <summary>
    /// The size tiers GetSize gives.
    /// </summary>
    public enum GiftSize
    {
        SMALL = 0,
        MEDIUM = 1,
        LARGE = 2,
        EXTRA_LARGE = 3
    }

    /// <summary>
    /// Cost bands: below 500 gives -1, 500 to 999 SMALL, 1000 to 1999 MEDIUM, 2000 to 4999 LARGE,
    /// and 5000 and up EXTRA_LARGE; e.g. 1500 gives 1.
    /// </summary>
    public static int GetSize(double cost)
    {
        if (cost >= 500 && cost < 1000)
        {
            return 0;
        }
        else if (cost >= 1000 && cost < 2000)
        {
            return 1;
        }
        else if (cost >= 2000 && cost < 5000)
        {
            return 2;
        }
        else if (cost >= 5000)
        {
            return 3;
        }
        else
        {
            return -1;
        }
    }
}
