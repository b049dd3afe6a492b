/*
 * Fills and animates the victory stars on the battle result screen. ResetStars hides and shrinks
 * every star, clears the earned flags and creates the audio queue, so it must run before Animate
 * and Update use that queue. Show turns on one star for each victory the battle manager counts.
 * Each star gets the first victory type in a fixed list that appears among the battle's messages
 * and has not been shown yet. Animate scales the visible stars up one after another, and Update
 * plays a sound for each star once its scheduled time has passed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResultVictoryStarsController : MonoBehaviour
{
    /// <summary>
    /// Star slots by position. ResetStars and Show only touch the first MAX_VICTORY_STARS entries.
    /// </summary>
    public GameObject[] m_victoryObjects;
    /// <summary>
    /// Each flag keeps one victory type from filling more than one star; ResetStars clears them.
    /// </summary>
    private bool victory_50_earned = false;
    private bool victory_75_earned = false;
    private bool victory_100_earned = false;
    private bool victory_civic_earned = false;
    private bool victory_clock_earned = false;
    /// <summary>
    /// Target scale for the pop-in tween.
    /// </summary>
    private Vector3 scale = new Vector3(1, 1, 1);

    /// <summary>
    /// Ascending times in seconds, measured on elapsedTime, at which the star sound plays.
    /// </summary>
    private Queue<float> audioFireTimes;
    private float elapsedTime;

    public void ResetStars()
    {
        for (int i=0; i<GlobalVars.MAX_VICTORY_STARS; i++ )
        {
            m_victoryObjects[i].SetActive(false);
            // Drops any TweenScale left from an earlier Animate before the scale is zeroed.
            Destroy(m_victoryObjects[i].GetComponent<TweenScale>());
            m_victoryObjects[i].transform.localScale = new Vector3(0f, 0f, 0f);
        }
        victory_50_earned = false;
        victory_75_earned = false;
        victory_100_earned = false;
        victory_civic_earned = false;
        victory_clock_earned = false;

        audioFireTimes = new Queue<float>();
        elapsedTime = 0f;
    }

    public void Show()
    {
        BattleMgr battleMgr = Main.GetInstance().battleMgr;

        for (int i=0; i<GlobalVars.MAX_VICTORY_STARS; i++ )
        {
            // Star i is earned when the victory count exceeds i, so a count of 2 fills stars 0 and
            // 1.
            bool achieved = (battleMgr.GetVictoryCount ()>i)?true:false;
            // Types are tried in the order 50, 75, 100, civic, clock. With messages victory_75 and
            // victory_clock and a count of 2, star 0 gets silver and star 1 the timer.
            if (achieved)
            {
                // We have no uniqueness checking at this point, so dumping everything... 
                if (battleMgr.GetVictoryMessages().Contains(TagEnum.victory_50) && !victory_50_earned)
                {
                    // Star
                    m_victoryObjects[i].SetActive(true);
                    // Each star must have children named VictorySprite and VictoryLabel.
                    m_victoryObjects[i].transform.Find("VictorySprite").GetComponent<UISprite>().spriteName = "VictoryDamageCopper";
                    m_victoryObjects[i].transform.Find("VictoryLabel").GetComponent<UILabel>().text = Main.GetInstance ().miscMessagesMgr.GetWithLoc("battle_results_star_50");
                    victory_50_earned = true;
                }
                else if (battleMgr.GetVictoryMessages().Contains(TagEnum.victory_75) && !victory_75_earned)
                {
                    //Star
                    m_victoryObjects[i].SetActive(true);
                    m_victoryObjects[i].transform.Find("VictorySprite").GetComponent<UISprite>().spriteName = "VictoryDamageSilver";
                    m_victoryObjects[i].transform.Find("VictoryLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_star_75");
                    victory_75_earned = true;
                }
                else if (battleMgr.GetVictoryMessages().Contains(TagEnum.victory_100) && !victory_100_earned)
                {
                    // Star
                    m_victoryObjects[i].SetActive(true);
                    m_victoryObjects[i].transform.Find("VictorySprite").GetComponent<UISprite>().spriteName = "VictoryDamageGold";
                    m_victoryObjects[i].transform.Find("VictoryLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_star_100");
                    victory_100_earned = true;
                }
                else if (battleMgr.GetVictoryMessages().Contains(TagEnum.victory_civic) && !victory_civic_earned)
                {
                    // Star
                    m_victoryObjects[i].SetActive(true);
                    m_victoryObjects[i].transform.Find("VictorySprite").GetComponent<UISprite>().spriteName = "VictoryCivic";
                    m_victoryObjects[i].transform.Find("VictoryLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_star_civic");
                    victory_civic_earned = true;
                }
                else if (battleMgr.GetVictoryMessages().Contains(TagEnum.victory_clock) && !victory_clock_earned)
                {
                    // Star
                    m_victoryObjects[i].SetActive(true);
                    m_victoryObjects[i].transform.Find("VictorySprite").GetComponent<UISprite>().spriteName = "VictoryTimer";
                    m_victoryObjects[i].transform.Find("VictoryLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_star_clock");
                    victory_clock_earned = true;
                }
            }
            else
            {
                // Star
                m_victoryObjects[i].SetActive(false);
            }
        }
    }

    public void Animate(System.Action OnComplete)
    {
        // Walks the whole array, unlike ResetStars and Show, and animates only stars active in the
        // hierarchy.
        for (int i = 0; i < m_victoryObjects.Length; i++)
        {
            if (m_victoryObjects[i].gameObject.activeInHierarchy)
            {
				m_victoryObjects[i].transform.localScale = new Vector3(0f, 0f, 0f);
                TweenScale tween = TweenScale.Begin(m_victoryObjects[i], 0.3f, scale);
                // Each star starts 0.3 s after the previous index: star 0 at 0.5 s, star 2 at 1.1
                // s. The delay is counted from the index even when earlier stars are hidden.
                tween.delay = 0.5f + (i * 0.3f);
				tween.method = UITweener.Method.EaseInOut;
                // The sound is queued 0.2 s into each 0.3 s tween, so star 2 sounds at 1.3 s.
                // Delays grow with i, so the queue stays sorted for Update.
                audioFireTimes.Enqueue(tween.delay + 0.2f);
                // OnComplete is scheduled at each active star's start delay.
                Util.WaitSeconds(0.5f + (i * 0.3f), OnComplete, null);
            }
        }
    }

	private void Update()
	{
        // elapsedTime advances only while sounds are pending, starting from the zero set by
        // ResetStars.
        if(enabled && audioFireTimes.Count > 0 )
        {
		    elapsedTime += Time.deltaTime;
            // A loop rather than a single check lets one long frame fire several overdue sounds.
            while (audioFireTimes.Count > 0 && elapsedTime >= audioFireTimes.Peek() )
            {
                audioFireTimes.Dequeue();
                AudioMgr.Play(TagEnum.battle_star_earned_window);
            }
        }
	}
}
