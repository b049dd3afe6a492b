    /// <summary>
    /// Reports expedition actions to analytics. Every public method feeds the private Send with an
    /// action name, the expedition and a general. Send reads the expedition's config for its name
    /// and citizen count, leaves the general empty for NONE, adds player info, sends, and ends the
    /// event.
    /// </summary>
    public class ExpeditionEvent : AnalyticsEvent
    {
        #region Overridables
        protected override string CallType { get { return "om_expedition"; } }
        #endregion

        #region Public
        /// <summary>
        /// Add and remove pass the general explicitly; the other actions use the general stored on
        /// the expedition.
        /// </summary>
        public void AddGeneral(ExpeditionInfo exp, TagEnum general)
        {
            Send("add_general", exp, general);
        }

        public void RemoveGeneral(ExpeditionInfo exp, TagEnum general)
        {
            Send("remove_general", exp, general);
        }

        public void Begin(ExpeditionInfo exp)
        {
            Send("send", exp, exp.general);
        }

        public void InstantFinish(ExpeditionInfo exp)
        {
            Send("instant_finish", exp, exp.general);
        }

        public void Change(ExpeditionInfo exp)
        {
            Send("change", exp, exp.general);
        }

        public void ReceiveReward(ExpeditionInfo exp)
        {
            Send("receive_reward", exp, exp.general);
        }
        #endregion

        #region Send
        private void Send(string action, ExpeditionInfo exp, TagEnum general)
        {
            ExpeditionConfig config = ExpeditionConfig.Get(exp.id);
            Call["action"]          = action;
            Call["expedition_id"]   = exp.id.ToString();
            Call["expedition_name"] = config.displayName;
            Call["citizen_count"]   = config.citizens.ToString();
            Call["general_name"]    = (general != TagEnum.NONE) ? Tag.GetStringFromTag(general) : string.Empty;
            AddStandardPlayerInfo(Main.GetInstance().pm);
            // This is the base-class Send, reached through overload resolution on its argument
            // types.
            Send(false, true);
            Analytics.EndEvent(this);
        }
        #endregion
    }
