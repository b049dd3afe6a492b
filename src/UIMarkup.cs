/*
 * Supplies the bracketed markup strings that UI text uses for colors and inline icons, and turns
 * game values into display strings. The public static fields hold the tag text, and the
 * GetResource* methods map a TagEnum key to one of those tags, to a localization id or to a
 * localized name. A key with no mapping gives an empty string, or "xp" for the id. The time
 * helpers split a second count into days, hours, minutes and seconds and attach unit text from
 * Main's miscMessagesMgr, so that singleton must exist before they run. GetDateStringSansYear
 * builds a month-and-day date using the current LocMgr culture.
 */
using System;
using System.Globalization;

public class UIMarkup
{
    /// <summary>
    /// Every tag here is a public static, non-readonly field. Assigning one anywhere changes it for
    /// every later reader, including the lookup methods below that return these fields. endMarkup
    /// is the closing tag placed after colored text.
    /// </summary>
    public static string endMarkup = "[-]";
    public static string goldColor = "[FFFF00]";
    public static string goldLargeIcon = "[coinlarge]";
    public static string goldIcon = "[coin]";
    public static string foodColor = "[FF00FF]";
    public static string foodIcon = "[food]";
    public static string foodLargeIcon = "[foodlarge]";
    public static string oilColor = "[7dd5a0]";
    public static string oilIcon = "[oil]";
    public static string oilLargeIcon = "[blueskull]";
    public static string gemsColor = "[00FF00]";
    public static string gemsIcon = "[crown]";
    public static string gemsLargeIcon = "[crown_big]";
    public static string rubiesIcon = "[ruby]";
    public static string rubiesLargeIcon = "[rubylarge]";
    public static string fragmentsIcon = "[fragment]";
    public static string suppliesIcon = "[tools]";
    public static string unlock1Icon = "[researcher]";
    public static string unlock2Icon = "[benefactor]";
    public static string levelup1Icon = "[blueprint]";
    public static string damageDoneIcon = "[boom]";
    public static string buildersIcon = "[work]";
    public static string timeIcon = "[time]";
    public static string pyramidIcon = "[wpyr]";
    public static string colossusIcon = "[wcol]";
    public static string xpIcon = "[xp]";
    public static string collectibleIcon = "[chest]";
    public static string videoIcon = "[video]";
    public static string wallManualIcon = "[wallmanual]";
    public static string treasureIcon = "[treasure]";
    public static string chargeUpIcon = "[chargeup]";
    public static string manualIcon = "[manual]";
    public static string speedUpMediumIcon = "[speedup2]";

    /// <summary>
    /// The fourteen collectible type tags pair one-to-one with TagEnum.collectible_type1 to
    /// collectible_type14 in GetResourceTextIcon.
    /// </summary>
    public static string collectibleType1Icon = "[fruit]";
    public static string collectibleType2Icon = "[grain]";
    public static string collectibleType3Icon = "[diamond]";
    public static string collectibleType4Icon = "[metal]";
    public static string collectibleType5Icon = "[leather]";
    public static string collectibleType6Icon = "[fur]";
    public static string collectibleType7Icon = "[tea]";
    public static string collectibleType8Icon = "[timber]";
    public static string collectibleType9Icon = "[cheese]";
    public static string collectibleType10Icon = "[salt]";
    public static string collectibleType11Icon = "[scrolls]";
    public static string collectibleType12Icon = "[silk]";
    public static string collectibleType13Icon = "[porcelain]";
    public static string collectibleType14Icon = "[marble]";

    /// <summary>
    /// Some color fields hold the same tag text: baseColor and white, successColor and greenColor,
    /// foodColor and transColor, gemsColor and bonusColor, orangeColor and discountColor.
    /// Reassigning one field does not change its twin.
    /// </summary>
    public static string baseColor = "[FFFFFF]";
    public static string white = "[FFFFFF]";
    public static string errorColor = "[f65940]";
    public static string darkRedColor = "[D05648]";
    public static string darkGreenColor = "[61B600]";
    public static string successColor = "[83ff97]";
    public static string grayColor = "[888888]";
    public static string blueColor = "[3C82BE]";
    public static string yellowColor = "[FBD35B]";
    public static string brownColor = "[3E2614]";
    public static string darkBrownColor = "[5A4231]";
    public static string darkPaleGreenColor = "[4C9430]";
    public static string beigeBodyColor = "[DAB885]";
    public static string beigeTitleColor = "[FFFCD5]";
    public static string lightblueColor = "[74D7E1]";
    public static string lightPurpleColor = "[b387ff]";
    public static string timedquestblueColor = "[00c0ff]";
    public static string lightgrayColor = "[cccccc]";
    public static string marketgrayColor = "[666666]";
    public static string transColor = "[FF00FF]";
    public static string emphasisColor = "[418b0b]";
    public static string captchaColor = "[ffc000]";
    public static string upgradeColor = "[5DF75D]";
    public static string playerColor = "[1AFFFF]";
    public static string goodColor = "[94B2F7]";
    public static string badColor = "[DE8A8A]";
    public static string selectedItemNameColor = "[fffcd5]";
    public static string levelColor = "[ffe114]";
    public static string titleColor = "[DDDD99]";
    public static string greenColor = "[83ff97]";
    public static string orangeColor = "[FFCC04]";
    public static string bonusColor = "[00FF00]";

    /// <summary>
    /// Each rarity color has a matching Dead variant with its own tag.
    /// </summary>
    public static string commonColor = "[FFFFFF]";
    public static string commonColorDead = "[9C9C9C]";
    public static string uncommonColor = "[40ff26]";
    public static string uncommonColorDead = "[276227]";
    public static string rareColor = "[09F5FF]";
    public static string rareColorDead = "[205F62]";
    public static string legendaryColor = "[FFD13A]";
    public static string legendaryColorDead = "[694D02]";

    public static string discountColor = "[FFCC04]";

    static readonly CultureInfo m_japanese = new CultureInfo("ja-JP");
    static readonly CultureInfo m_chinese = new CultureInfo("zh-cn");
    static readonly CultureInfo m_korean = new CultureInfo("ko-KR");
    /// <summary>
    /// These cultures are matched with Equals in GetDateStringSansYear to pick the date format that
    /// also drops leading zeros.
    /// </summary>
    static readonly CultureInfo m_spanish = new CultureInfo("es-MX");
    static readonly CultureInfo m_portuguese = new CultureInfo("pt-BR");
    static readonly CultureInfo m_russian = new CultureInfo("ru-RU");
    static readonly CultureInfo m_turkish = new CultureInfo("tr-tr");
    static readonly CultureInfo m_italian = new CultureInfo("it-it");

    /// <summary>
    /// Only GOLD, FOOD, OIL and GEMS get a color tag. Every other key, including the LARGE
    /// variants, gives an empty string, so concatenating the result adds no markup.
    /// </summary>
    public static string GetResourceTextColor(TagEnum key)
    {
        switch (key)
        {
            case TagEnum.GOLD:
                return goldColor;

            case TagEnum.FOOD:
                return foodColor;

            case TagEnum.OIL:
                return oilColor;

            case TagEnum.GEMS:
                return gemsColor;
        }
        return string.Empty;
    }

    /// <summary>
    /// Maps a resource key to its inline icon tag, and any key not matched by a case gives
    /// string.Empty.
    /// </summary>
    public static string GetResourceTextIcon(TagEnum key)
    {
        switch (key)
        {
            case TagEnum.GOLD:
                return goldIcon;

            case TagEnum.FOOD:
                return foodIcon;

            case TagEnum.GOLDLARGE:
                return goldLargeIcon;

            case TagEnum.FOODLARGE:
                return foodLargeIcon;

            case TagEnum.OIL:
                return oilIcon;

            case TagEnum.OILLARGE:
                return oilLargeIcon;

            case TagEnum.GEMS:
                return gemsIcon;

            case TagEnum.GEMSLARGE:
                return gemsLargeIcon;

            case TagEnum.RUBIES:
                return rubiesIcon;

            case TagEnum.RUBIESLARGE:
                return rubiesLargeIcon;

            case TagEnum.MYSTERIOUS_FRAGMENT:
                return fragmentsIcon;

            // MYSTERIOUS_FRAGMENT_LARGE has no tag of its own and returns the same fragmentsIcon
            // as the normal key.
            case TagEnum.MYSTERIOUS_FRAGMENT_LARGE:
                return fragmentsIcon;

            case TagEnum.ARTIFACT_SUPPLIES:
                return suppliesIcon;

            case TagEnum.ARTIFACT_UNLOCK1:
                return unlock1Icon;

            case TagEnum.ARTIFACT_UNLOCK2:
                return unlock2Icon;

            case TagEnum.ARTIFACT_LEVELUP1:
                return levelup1Icon;

            case TagEnum.BUILDERS:
                return buildersIcon;

            case TagEnum.XP:
                return xpIcon;

            case TagEnum.COLLECTIBLE:
                return collectibleIcon;

            case TagEnum.collectible_type1:
                return collectibleType1Icon;

            case TagEnum.collectible_type2:
                return collectibleType2Icon;

            case TagEnum.collectible_type3:
                return collectibleType3Icon;

            case TagEnum.collectible_type4:
                return collectibleType4Icon;

            case TagEnum.collectible_type5:
                return collectibleType5Icon;

            case TagEnum.collectible_type6:
                return collectibleType6Icon;

            case TagEnum.collectible_type7:
                return collectibleType7Icon;

            case TagEnum.collectible_type8:
                return collectibleType8Icon;

            case TagEnum.collectible_type9:
                return collectibleType9Icon;

            case TagEnum.collectible_type10:
                return collectibleType10Icon;

            case TagEnum.collectible_type11:
                return collectibleType11Icon;

            case TagEnum.collectible_type12:
                return collectibleType12Icon;

            case TagEnum.collectible_type13:
                return collectibleType13Icon;

            case TagEnum.collectible_type14:
                return collectibleType14Icon;

            // COALITION reuses the generic collectible icon instead of a tag of its own.
            case TagEnum.COALITION:
                return collectibleIcon;

            case TagEnum.archive_upgrade_wall:
                return wallManualIcon;

            case TagEnum.TREASURE:
                return treasureIcon;

            case TagEnum.archive_speedup_generic:
                return speedUpMediumIcon;

        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the localization id for a resource; any key not listed falls through to "xp".
    /// </summary>
    public static string GetResourceXmlId(TagEnum resourceKey)
    {
        // The checks run top to bottom and the first match returns. LARGE variants such as
        // GOLDLARGE, and BUILDERS, XP and TREASURE, reach the final "xp" even though
        // GetResourceTextIcon handles them.
        if (resourceKey == TagEnum.GOLD)
        {
            return "bonuses_Gold";
        }
        if (resourceKey == TagEnum.FOOD)
        {
            return "bonuses_Food";
        }
        if (resourceKey == TagEnum.OIL)
        {
            return "bonuses_Oil";
        }
        if (resourceKey == TagEnum.GEMS)
        {
            return "bonuses_Crowns";
        }
        if (resourceKey == TagEnum.COLLECTIBLE)
        {
            return "bonuses_Goods";
        }
        if (resourceKey == TagEnum.RUBIES)
        {
            return "ruby";
        }
        if (resourceKey == TagEnum.MYSTERIOUS_FRAGMENT)
        {
            return "mysterious_fragment";
        }
        if (resourceKey == TagEnum.ARTIFACT_SUPPLIES)
        {
            return "artifact_supplies";
        }
        if (resourceKey == TagEnum.ARTIFACT_UNLOCK1)
        {
            return "artifact_unlock1";
        }
        if (resourceKey == TagEnum.ARTIFACT_UNLOCK2)
        {
            return "artifact_unlock2";
        }
        if (resourceKey == TagEnum.ARTIFACT_LEVELUP1)
        {
            return "artifact_levelup1";
        }
        if (resourceKey == TagEnum.collectible_type1)
        {
            return "collectible_type1";
        }
        if (resourceKey == TagEnum.collectible_type2)
        {
            return "collectible_type2";
        }
        if (resourceKey == TagEnum.collectible_type3)
        {
            return "collectible_type3";
        }
        if (resourceKey == TagEnum.collectible_type4)
        {
            return "collectible_type4";
        }
        if (resourceKey == TagEnum.collectible_type5)
        {
            return "collectible_type5";
        }
        if (resourceKey == TagEnum.collectible_type6)
        {
            return "collectible_type6";
        }
        if (resourceKey == TagEnum.collectible_type7)
        {
            return "collectible_type7";
        }
        if (resourceKey == TagEnum.collectible_type8)
        {
            return "collectible_type8";
        }
        if (resourceKey == TagEnum.collectible_type9)
        {
            return "collectible_type9";
        }
        if (resourceKey == TagEnum.collectible_type10)
        {
            return "collectible_type10";
        }
        if (resourceKey == TagEnum.collectible_type11)
        {
            return "collectible_type11";
        }
        if (resourceKey == TagEnum.collectible_type12)
        {
            return "collectible_type12";
        }
        if (resourceKey == TagEnum.collectible_type13)
        {
            return "collectible_type13";
        }
        if (resourceKey == TagEnum.collectible_type14)
        {
            return "collectible_type14";
        }
        return "xp";
    }

    /// <summary>
    /// Each listed key is resolved through Main's miscMessagesMgr.GetWithLoc on every call, so
    /// Main.GetInstance() must already be set up. Collectible types, XP, the LARGE variants and any
    /// other key return an empty string without touching Main.
    /// </summary>
    public static string GetResourceTextName(TagEnum key)
    {
        switch (key)
        {
            case TagEnum.GOLD:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_gold");

            case TagEnum.FOOD:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_food");

            case TagEnum.OIL:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_oil");

            case TagEnum.GEMS:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_crowns");

            case TagEnum.RUBIES:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_rubies");

            case TagEnum.BUILDERS:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_builders");

            case TagEnum.MYSTERIOUS_FRAGMENT:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_mysterious_fragments");

            case TagEnum.ARTIFACT_SUPPLIES:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_artifact_supplies");

            case TagEnum.ARTIFACT_UNLOCK1:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_artifact_unlock1");

            case TagEnum.ARTIFACT_UNLOCK2:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_artifact_unlock2");

            case TagEnum.ARTIFACT_LEVELUP1:
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_text_artifact_levelup1");
        }
        return string.Empty;
    }

    /// <summary>
    /// Matches only the exact uppercase ids, because a string switch compares case-sensitively. A
    /// value such as "facebook", or a null name, matches no case and returns an empty string.
    /// </summary>
    public static string GetSocialNetworkName(string name)
    {
        switch (name)
        {
            case("GOOGLEPLAY"):
                return "Google Play";

            case("GAMECENTER"):
                return "Game Center";

            case("FACEBOOK"):
                return "Facebook";
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds a league icon tag from the numbers, so league 3, division 2 gives "[L3_2]". League
    /// -1, or a season other than the one LeagueMgr reports, gives the fixed "[LE_E]" tag.
    /// </summary>
    public static string GetLeagueTextIcon(int league, int division, int season)
    {
        // Because || short-circuits, LeagueMgr.instance is not read when league is -1.
        if (league == -1 || LeagueMgr.instance.GetCurrentSeason() != season)
        {
            return "[LE_E]";
        }
        return "[L" + league + "_" + division + "]";
    }

    /// <summary>
    /// With showAll false, only the two largest units are shown, starting at the largest nonzero
    /// one, and smaller units are dropped by truncating, not rounding. With showAll true, every
    /// nonzero unit from days down to seconds is listed.
    /// </summary>
    public static string GetTimeString(double seconds, bool showAll = false)
    {
        // The using block disposes the ScopeProfiler on every exit, including the early returns,
        // so each call is timed as one scope.
        using (new ScopeProfiler("GetTimeString", ProfileCategory.General))
        {
            string result;
            if (!showAll)
            {
                // The cast truncates toward zero, so 86399 s gives 0 days and falls through to the
                // hour branch.
                int days = (int)(seconds / 86400.0);
                if (days > 0)
                {
                    // The factor is slightly above 1/3600, so an exact 7200 s gives about
                    // 2.00000005 and still truncates to 2. For example, 93784 s gives 1 day with
                    // 7384 s left, which is 2 hours, shown as 1 day 2 hours with the minutes
                    // dropped.
                    int hour = (int)((seconds - days * 86400) * 0.00027777778450399637);
                    if (hour > 0)
                    {
                        return days + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_day") + " " + hour + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_hour");
                    }
                    return days + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_day");
                }
                // This line is reached only when seconds is below 86400, so hours is 0 to 23 here.
                int hours = (int)(seconds / 3600.0);
                if (hours > 0)
                {
                    // Minutes use the same approach with a factor slightly above 1/60. For
                    // example, 3725 s gives 1 hour with 125 s left, which becomes 2 minutes.
                    int minute2 = (int)((seconds - hours * 3600) * 0.01666666753590107);
                    if (minute2 > 0)
                    {
                        return hours + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_hour") + " " + minute2 + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_minute");
                    }
                    return hours + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_hour");
                }
                int miniutes = (int)(seconds / 60.0);
                if (miniutes > 0)
                {
                    // seconds is reused to hold the leftover whole seconds. For example, 125.7
                    // gives 2 minutes and (int)5.7 = 5, shown as 2 minutes 5 seconds; a zero
                    // remainder shows the minutes alone.
                    seconds = (int)(seconds - miniutes * 60);
                    if (seconds > 0.0)
                    {
                        return miniutes + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_minute") + " " + (int)seconds + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_second");
                    }
                    return miniutes + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_minute");
                }
                // Under a minute the fraction is cut off, so 0.9 prints 0 seconds. Negative input
                // also lands here, because every larger unit truncates to 0 or below, so -90
                // prints -90 seconds.
                return (int)seconds + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_second");
            }
            // Every part after the days is appended with a leading space, so with no whole days
            // the result begins with a space. For example, 3725 s becomes a space, then 1 hour, 2
            // minutes and 5 seconds, and zero seconds gives an empty string.
            result = string.Empty;
            int days2 = (int)(seconds / 86400.0);
            if (days2 > 0)
            {
                result += days2 + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_day");
            }
            int hours2 = (int)((seconds - days2 * 86400) * 0.00027777778450399637);
            if (hours2 > 0)
            {
                result += " " + hours2 + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_hour");
            }
            // seconds % 3600 removes whole hours, and whole days too since a day is 24 hours,
            // before the rest is scaled to minutes.
            int minute = (int)(seconds % 3600.0 * 0.01666666753590107);
            if (minute > 0)
            {
                result += " " + minute + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_minute");
            }
            // % 60 keeps only the seconds inside the current minute, and the cast drops any
            // fraction.
            seconds = (int)(seconds % 60.0);
            if (seconds > 0.0)
            {
                result += " " + (int)seconds + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_second");
            }
            return result;
        }
    }

    /// <summary>
    /// seconds is a target time on the same clock as Main.getUnwarpedTime(), not a duration, and
    /// the result counts the whole days left.
    /// </summary>
    public static string GetAutoOpenTimeString(int seconds)
    {
        using (new ScopeProfiler("GetAutoOpenTimeString", ProfileCategory.General))
        {
            int DAY = 86400;
            string label = Main.GetInstance().miscMessagesMgr.GetWithLoc("time_day");
            int duration = seconds - (int)Main.getUnwarpedTime();
            // Integer division truncates toward zero, so 1.9 days left (164160 s) shows 1.
            // Anything under a day, or already past, gives 0 or less and is shown as "<1" with the
            // day label.
            int ret = duration / DAY;
            if (ret <= 0)
            {
                return "<1" + label;
            }
            return ret + label;
        }
    }

    /// <summary>
    /// Math.Round rounds half to even by default, so 2.5 becomes 2 and 3.5 becomes 4 before
    /// formatting with showAll false.
    /// </summary>
    public static string GetRoundedTimeString(double seconds)
    {
        return GetTimeString(Math.Round(seconds));
    }

    /// <summary>
    /// Follows the short form of GetTimeString but starts at weeks and never shows seconds. For
    /// example, 700000 s gives 1 week with 95200 s left, which is 1 day. Anything under 60 s
    /// returns an empty string, so short durations produce no text at all.
    /// </summary>
    public static string GetTimeStringSansSeconds(double seconds)
    {
        int weeks = (int)(seconds / 604800.0);
        if (weeks > 0)
        {
            int days2 = (int)((seconds - weeks * 604800) / 86400.0);
            if (days2 > 0)
            {
                return weeks + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_week") + " " + days2 + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_day");
            }
            return weeks + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_week");
        }
        int days = (int)(seconds / 86400.0);
        if (days > 0)
        {
            int hour2 = (int)((seconds - days * 86400) * 0.00027777778450399637);
            if (hour2 > 0)
            {
                return days + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_day") + " " + hour2 + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_hour");
            }
            return days + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_day");
        }
        int hours = (int)(seconds / 3600.0);
        if (hours > 0)
        {
            int minute2 = (int)((seconds - hours * 3600) * 0.01666666753590107);
            if (minute2 > 0)
            {
                return hours + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_hour") + " " + minute2 + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_minute");
            }
            return hours + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_hour");
        }
        int miniutes = (int)(seconds / 60.0);
        if (miniutes > 0)
        {
            seconds = (int)(seconds - miniutes * 60);
            return miniutes + Main.GetInstance().miscMessagesMgr.GetWithLoc("time_minute");
        }
        return string.Empty;
    }

    public static string GetDateStringSansYear(double seconds)
    {
        // seconds counts from Main.epochStart. AddSeconds throws ArgumentOutOfRangeException if
        // the result falls outside DateTime's range.
        DateTime date = Main.epochStart.AddSeconds(seconds);
        CultureInfo culture = LocMgr.instance.GetCultureInfo();
        // Languages that LocMgr counts as Asian use the culture's own month-day pattern instead of
        // an edited short date pattern.
        if (LocMgr.IsAsianLanguage(culture.Name))
        {
            return date.ToString(culture.DateTimeFormat.MonthDayPattern);
        }
        if (culture.Equals(m_spanish) || culture.Equals(m_portuguese) || culture.Equals(m_russian) || culture.Equals(m_turkish) || culture.Equals(m_italian))
        {
            // The three year Replace calls run in this order so that a year joined by a slash
            // loses the slash too: dd/MM/yyyy becomes dd/MM, then MM and dd shrink to M and d to
            // drop leading zeros, giving d/M. Separators other than a slash stay behind when the
            // year is removed.
            string dateString2 = culture.DateTimeFormat.ShortDatePattern.ToString().Replace("/yyyy", string.Empty).Replace("yyyy/", string.Empty).Replace("yyyy", string.Empty).Replace("MM", "M")
                .Replace("dd", "d");
            return date.ToString(dateString2);
        }
        // Other cultures keep their digit widths and only the year is stripped, so M/d/yyyy
        // becomes M/d.
        string dateString = culture.DateTimeFormat.ShortDatePattern.ToString().Replace("/yyyy", string.Empty).Replace("yyyy/", string.Empty).Replace("yyyy", string.Empty);
        return date.ToString(dateString);
    }
}
