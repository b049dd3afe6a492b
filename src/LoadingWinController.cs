/*
 * Runs the loading screen: a progress bar estimated from timed loading steps, a random tip
 * filtered by age, and a logo chosen by world-war state. Callers register a total expected time,
 * then start and finish named steps with estimated durations, and each frame Update turns finished
 * and running estimates into a fraction. SetSecondaryProgress can replace that estimate with a
 * direct value until it reaches 1. Enabling the window also triggers a garbage-collection pass,
 * chosen by whether the player is in the FTUE.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingWinController : MonoBehaviour {
    public UISlider progressBar;
    public UILabel tipLabel;
    public GameObject hiddenPanel;

    public GameObject progPanel;
    //ww logo with hidden logo panel

    public UISprite wwLogo;
    public GameObject regularLogo;
     
    /// <summary>
    /// One running step: its estimated duration and the unscaled time it started.
    /// </summary>
    private class LoadingStep {
        public string step;
        public float estimatedTime;
        public float timeStarted;
        
        public LoadingStep(string step, float estimatedTime, float timeStarted) {
            this.step = step;
            this.estimatedTime = estimatedTime;
            this.timeStarted = timeStarted;
        }
    }
    
    /// <summary>
    /// Steps started but not yet finished, keyed by step id.
    /// </summary>
    private Dictionary<string, LoadingStep> m_loadingSteps = new Dictionary<string, LoadingStep>();
    /// <summary>
    /// Expected total seconds, after the low-end scaling applied in RegisterLoadingBar.
    /// </summary>
    private float m_totalTime;
    /// <summary>
    /// Sum of the estimated times of finished steps.
    /// </summary>
    private float m_realTime;
    /// <summary>
    /// Time the last step finished or the bar was registered; it drives progress while no step is
    /// running.
    /// </summary>
    private float m_lastStepFinishTime;
    
    /// <summary>
    /// When true, Update shows m_secondaryProgress instead of the time estimate.
    /// </summary>
    private bool m_secondary;
    private float m_secondaryProgress;
    
    public void OnEnable() {
		bool ftue = Main.GetInstance ().pm != null && Main.GetInstance ().pm.IsInFTUE ();
		if (ftue) 
		{
			Main.GCForFtueBattleLoadScreen ();
		} 
		else 
		{
			Main.GCForAllLoadScreens ();
		}


        progressBar.value = 0f;
        LoadToolTipWithImage();
        hiddenPanel.SetActive(true);

        // && binds tighter than ||, so the world-war logo shows either when the world-war manager
        // exists and reports being away at war, or when WinMgr reports world war as active.
        if (Main.GetInstance().worldWarMgr != null && Main.GetInstance().worldWarMgr.IsAwayAtWar() ||
            WinMgr.GetInstance().IsWorldWarActive()) {

            wwLogo.gameObject.SetActive(true);
            regularLogo.SetActive(false);

        } else {

            wwLogo.gameObject.SetActive(false);
            regularLogo.SetActive(true);
        }
    }

    public void ShowBackgroundContent(bool bl)
    {
        hiddenPanel.SetActive(bl);
    }

    public void ShowProgBar(bool bl)
    {
        progPanel.SetActive(bl);
    }

    public void OnDisable() {
    }
    
    public void Update() {
        if (!m_secondary) {
            float realTime = m_realTime;

            if (m_loadingSteps.Count > 0) {
                foreach (LoadingStep step in m_loadingSteps.Values) {
                    // Each running step adds its elapsed time, capped at its estimate, so a
                    // stalled step never adds more than it was expected to take.
                    realTime += Mathf.Min(step.estimatedTime, Time.unscaledTime - step.timeStarted);
                }
            }
            else {
                // With no step running, idle time since the last finish counts toward progress.
                realTime += Time.unscaledTime - m_lastStepFinishTime;
            }

            // Example: total 10, finished steps worth 4, one running step estimated at 3 that
            // started 1 second ago: (4 + 1) / 10 = 0.5.
            float currentProgress = realTime / m_totalTime;
            
            // The 0.0001 floor keeps the bar just above zero.
            progressBar.value = System.Math.Max(currentProgress, 0.0001f);
        }
        else {
            progressBar.value = System.Math.Max(m_secondaryProgress, 0.0001f);
        }
    }

    public void RegisterLoadingBar(float totalTime) {
        DBG.Log("[LoadingBar] Registering loading bar: " + totalTime + "s", DBG.LogSeverity.INFO);
        
        // Drops any unfinished steps; the secondary-progress mode is left as it was.
        m_loadingSteps.Clear();

        float scaleDownRatio = 1.0f;
        // Low-end devices stretch the total by 1.5, so registering 10 seconds gives 15 and the bar
        // fills more slowly.
        if (ScalabilityMgr.IsLowEndDevice()) {
            scaleDownRatio = 1.5f;
        }

        m_totalTime = totalTime * scaleDownRatio;
        m_realTime = 0;
        m_lastStepFinishTime = Time.unscaledTime;
    }
    
    public void SetSecondaryProgress(float progress) {
        m_secondary = true;
        m_secondaryProgress = progress;
        
        // A value of 1 or more returns the bar to time-based mode on the next Update.
        if (progress >= 1f) {
            m_secondary = false;
        }
    }
    
    public void StartLoadingStep(string step, float time) {
        // A duplicate step id keeps the original entry and start time, and only logs a warning.
        if (!m_loadingSteps.ContainsKey(step)) {
            m_loadingSteps.Add(step, new LoadingStep(step, time, Time.unscaledTime));
        }
        else {
            DBG.Log("[LoadingBar] Loading step with step id " + step + " already exists", DBG.LogSeverity.WARN);
        }
    }
    
    public void FinishLoadingStep(string step) {
        if (m_loadingSteps.ContainsKey(step)) {
            LoadingStep loadStep = m_loadingSteps[step];
            // Credits the full estimate whatever the real duration was, and restarts the idle
            // clock.
            m_realTime += loadStep.estimatedTime;
            m_lastStepFinishTime = Time.unscaledTime;
            m_loadingSteps.Remove(step);
        }
        else {
            DBG.Log("[LoadingBar] Loading step " + step + " does not exist", DBG.LogSeverity.WARN);
        }
    }
    
    public void SetTooltip(string txt) {
        tipLabel.text = txt;
    }
    
    public void LoadToolTip() {
        // Leaves the label unchanged while the game config is not loaded.
        if (Main.GetInstance().m_configLoaded) {
            // Age comes from the local profile with a default of "0", and the stored value must
            // parse as an integer.
            int age = int.Parse(IOUtil.ReadValueFromLocalProfile("age", "0"));
            
            List<string> tips = new List<string>();
            foreach (LoadingTipConfig tip in Main.gameConfig.loadingTips) {
                // The age range is inclusive at both ends.
                if (age >= tip.minAge && age <= tip.maxAge) {
                    tips.Add(tip.GetText());
                }
            }
            
            if (tips.Count < 1) {
                tipLabel.text = string.Empty;
            }
            else {
                int lowerLimit = 0;
                int higherLimit = tips.Count - 1;
                // Integer Random.Range excludes its maximum, so the +1 includes the last index:
                // with 3 tips it returns 0, 1 or 2.
                int randIndex = Random.Range(lowerLimit, higherLimit + 1);
                tipLabel.text = tips[randIndex];
            }
            // Deactivating and reactivating the label object runs its disable and enable handling
            // again.
            tipLabel.gameObject.SetActive(false);
            tipLabel.gameObject.SetActive(true);
        }
    }

    public void LoadToolTipWithImage()
    {
        if (Main.GetInstance().m_configLoaded)
        {
            int age = int.Parse(IOUtil.ReadValueFromLocalProfile("age", "0"));

            List<KeyValuePair<string, string>> tips = new List<KeyValuePair<string, string>>();
            foreach (LoadingTipConfig tip in Main.gameConfig.loadingTips)
            {
                if (age >= tip.minAge && age <= tip.maxAge)
                {
                    // Pairs each tip's text with its image name; only the text is written to the
                    // label.
                    tips.Add(new KeyValuePair<string, string>(tip.GetText(), tip.image));
                }
            }

            if (tips.Count < 1)
            {
                tipLabel.text = string.Empty;
            }
            else
            {
                int lowerLimit = 0;
                int higherLimit = tips.Count - 1;
                int randIndex = Random.Range(lowerLimit, higherLimit + 1);
                KeyValuePair<string, string> textType = tips[randIndex];
                tipLabel.text = textType.Key;
            }
        }
    }
}
