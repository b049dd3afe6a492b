using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class ChallengeResultData{
	public int attackerId;
	public string userName;
	public string damage;
	public int stars;
	public double battleDuration;
	
	public ChallengeResultData(){
	}
	
	//NOTE: no need to push into results - done outside.
	public void LoadObject(Dictionary<string, object> data){
		attackerId = Convert.ToInt32(data["userId"]);
		userName = (string)data["userName"];
		damage = (string)data["damage"];
		stars = Convert.ToInt32(data["stars"]);
		battleDuration = Convert.ToDouble(data["battleDurationSec"]);
	}
}

public class ChallengeMessage : IMessage, IEquatable<object> {
	
	//used by all
	public CoreMessage message;
	public string messangerName;
	public string messageString;
	public int allianceId;
	public int baseLayout;
	public bool isWorldWar;
	public string existingChallengeMessageId; //used for update
	
	public string challengeBaseKey;
	public string attackSummariesKey;
	
	public string version;
	
	//used in results
	public List<ChallengeResultData> historyData;
	public bool attackOccurred;
	
	//used in both - watch past time window on real attack...
	public int userID;
	private bool m_shouldBeShown;
	
	// Used for updating time remaining
	public double challengeEndTimeSec;
	
	//track this instance so we can set it properly once we get the other data (or set it when done/canceled)
	public bool isUpdating;
	
	/* * * * 
	 * * * * IMESSAGE
	 * * * * */
	public ChallengeMessage(){	
	}
	
	public bool ShouldBeShown(){
		return m_shouldBeShown;
	}
	
	public CoreMessage GetMessage(){
		return message;
	}
	
	private ChatSlotController m_slotController;
	
	public void Init(UnityEngine.GameObject slotContainer, ChatSlotController slotController, Action<IMessage> OnComplete){
		m_challengeHistoryRequestInFlight = false;
		
		slotController.SetMessage(messangerName, messageString, userID);
		
		//hide all the wrong buttons
		slotController.donateButton.gameObject.SetActive(false);
 		slotController.progressBar.gameObject.SetActive(false);
		slotController.replayContainer.gameObject.SetActive(false);
		slotController.acceptJoinButton.gameObject.SetActive(false);
		slotController.declineJoinButton.gameObject.SetActive(false);
		
		slotController.challengeContainer.SetActive(true);
		
		slotController.time = message.time;	
		
		m_slotController = slotController;
		
		UpdateCompleteLabel();
		
		slotController.challengeInfoWinLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_info_help");
		
		// GetTimeRemaining may fill in a default end time, so this check also sets
		// challengeEndTimeSec before it is used below.
		if(GetTimeRemaining() > 0)
			slotController.challengeDuration.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_time_remaining"), UIMarkup.GetTimeString(GetTimeRemaining(), false));
		else
			slotController.challengeDuration.text = string.Empty;
		
		UpdateAttackedStatusUi();
		m_shouldBeShown = true;
		
		NGUITools.SetActive(slotController.gameObject, true);
		
		OnComplete(this);
	}
	
	/**
	 * This gets called from several places to determine if the UI needs to update
	 * Can be called if the user attacks, when the win opens, when the data gets back, or when the data does a bad request
	 */
	public void UpdateAttackedStatusUi(){
		
		//only update if chat win currently open
		if(m_slotController == null || !WinMgr.GetInstance().HasChatWinBeenOpened())
			return;
		
		// Version is compared as a string against the current replay data version; any mismatch
		// hides attack and results, even if this player already attacked.
		if(version != GlobalVars.ReplayDataVersion.ToString()){
			SetUpWrongVersion();
		}
		else if(HasAttacked()){
			// Once results list this player, the local attempt flag is no longer needed, so it is
			// cleared before showing the stars and damage.
			Main.GetInstance().pm.ClearChallengeAttacked(message.id);
			SetUpHasAttacked();
		}
		else if(Main.GetInstance().pm.HasAttackedChallenge(message.id)){
			SetUpUpdating();
		}
		else{ 
			SetUpHasNotAttacked();
		}
	}

	/**
	 * Can be called to update the time on the chat message (for example, after data is loaded)
	 */
	public void UpdateCompleteLabel(){
		if(m_slotController!=null){
			SetTime(m_slotController);
		}
	}

	public void UpdateMessageString(string message){
		this.messageString = message;
	}
	
	public string GetMessageString(){
		return messageString;
	}
	
	private void SetTime(ChatSlotController slotController){
		
		double secondsSinceMessage = Main.getTime() - message.time;
		
		// Under a minute shows the "new" label; after that the age is shown without seconds.
		if(secondsSinceMessage > 60){
			slotController.SetTime(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_time"), UIMarkup.GetTimeStringSansSeconds(secondsSinceMessage)));
		}
		else
			slotController.SetTime(Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_new_timestamp"));
	}
	
	public void Destroy(){
		m_shouldBeShown = false;
		// Needs a bound slot; throws if ReleaseSlotController ran first.
		NGUITools.Destroy(m_slotController.gameObject);
	}
	
	//this is just for timer sake...
	public void ReleaseSlotController(){
		m_slotController = null;
	}
	
	public ChatSlotController GetSlotController(){
		return m_slotController;
	}
	
	public void SetSlotController(ChatSlotController slot){
		m_slotController = slot;
	}
	
	public override int GetHashCode(){
		return message.id.GetHashCode();
	}
	
	/// <summary>
	/// Equality and hash use only the core message id, so an updated copy of the same challenge
	/// matches the existing entry in sets and lookups.
	/// </summary>
	public override bool Equals(object obj){
		IMessage item = obj as IMessage;
		
		if(item == null)
			return false;
		
		return message.id.Equals(item.GetMessage().id);
	}
	
	 /* * * * 
	 * * * * HELPER METHODS
	 * * * * */
	private void SetUpWrongVersion(){

		if(m_slotController == null)
			return;

		//base setup for generic challenge
		m_slotController.challengeStarContainer.SetActive(false);
		m_slotController.challengeAttackButton.SetActive(false);
		m_slotController.challengeCancelButton.SetActive(false);
		m_slotController.challengeResultsButton.SetActive(false);
		m_slotController.challengeSameBuildLabel.gameObject.SetActive(true);
		m_slotController.challengeSameBuildLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_version");
		m_slotController.challengeTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_title");
		
		//doesn't matter if this instance isn't tracked as updating... replace whether we are updating...
	}
	
	private void SetUpHasNotAttacked(){
		
		if(m_slotController==null)
			return;
		
		//base setup for generic challenge
		m_slotController.challengeStarContainer.SetActive(false);
		m_slotController.challengeAttackButton.SetActive(true);
		m_slotController.challengeCancelButton.SetActive(IsChallenger());
		m_slotController.challengeResultsButton.SetActive(false);
		m_slotController.challengeSameBuildLabel.gameObject.SetActive(false);			
		
		string buttonText = "chat_challenge_attack";
		
		m_slotController.challengeAttackButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc(buttonText);
		m_slotController.challengeCancelButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_results");
		m_slotController.challengeTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_title");
		
		//set the grey buttons accordingly
		UIButton cancelButton = m_slotController.challengeCancelButton.GetComponent<UIButton>();
		// The cancel button acts as the results button for the challenger; it stays visible but
		// greyed when no attack has occurred, and its click then shows a message instead.
		if(attackOccurred){
			cancelButton.normalSprite = "ButtonGreen";
			cancelButton.hoverSprite = "ButtonGreen";
			cancelButton.pressedSprite = "ButtonGreen";
		}
		else{
			cancelButton.normalSprite = "ButtonDEAD";
			cancelButton.hoverSprite = "ButtonDEAD";
			cancelButton.pressedSprite = "ButtonDEAD";
		}
		
		UIButton attackButton = m_slotController.challengeAttackButton.GetComponent<UIButton>();
		// Only the sprite is greyed when time runs out; the click handler checks the time again
		// because the button stays clickable.
		if(GetTimeRemaining() <= 0){
			attackButton.normalSprite = "ButtonDEAD";
			attackButton.hoverSprite = "ButtonDEAD";
			attackButton.pressedSprite = "ButtonDEAD";
		}
		else{
			attackButton.normalSprite = "ButtonGreen";
			attackButton.hoverSprite = "ButtonGreen";
			attackButton.pressedSprite = "ButtonGreen";
		}
		
		//setup the buttons
		UIEventListener.Get(m_slotController.challengeAttackButton).onClick = delegate(UnityEngine.GameObject go){
			
			//Exit the time challenged is over
			if(GetTimeRemaining() <= 0){
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_expired"));
				return;
			}		
			
			WinMgr.GetInstance().ShowBattlePrepWin(StartFriendlyBattle,
			                                       Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_prep_desc_friendly"),
			                                       false, false);
		};
		
		UIEventListener.Get(m_slotController.challengeCancelButton).onClick = delegate(UnityEngine.GameObject go){
			if(attackOccurred){
				ShowResults();
			}
			else{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_no_battles"));
			}
		};
	}
	
	private void SetUpHasAttacked(){
		
		if(m_slotController==null)
			return;

		//base setup for generic challenge
		m_slotController.challengeStarContainer.SetActive(true);
		m_slotController.challengeAttackButton.SetActive(false);
		m_slotController.challengeCancelButton.SetActive(false);
		m_slotController.challengeResultsButton.SetActive(true);
		m_slotController.challengeSameBuildLabel.gameObject.SetActive(false);			
		
		//setup custom labels
		m_slotController.challengeResultsButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_results");
		m_slotController.challengeYouEarnedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_you_got");
		m_slotController.challengeTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_title");
		
		ChallengeResultData userData = GetMyResult();
		if(userData != null){
			// damage is kept as the server's string, so the percent sign is only appended and no
			// rounding happens here.
			m_slotController.challengeDamageLabel.text = userData.damage+"%";
			// Each star sprite shows when stars exceed its index minus one, e.g. 3 stars lights
			// sprites 1 to 3. Values above 5 show all five, zero or negative show none.
			m_slotController.challengeStarSprite1.gameObject.SetActive(userData.stars > 0);
			m_slotController.challengeStarSprite2.gameObject.SetActive(userData.stars > 1);
			m_slotController.challengeStarSprite3.gameObject.SetActive(userData.stars > 2);
			m_slotController.challengeStarSprite4.gameObject.SetActive(userData.stars > 3);
			m_slotController.challengeStarSprite5.gameObject.SetActive(userData.stars > 4);
		}
		else{
			m_slotController.challengeDamageLabel.text = "0%";
			m_slotController.challengeStarSprite1.gameObject.SetActive(false);
			m_slotController.challengeStarSprite2.gameObject.SetActive(false);
			m_slotController.challengeStarSprite3.gameObject.SetActive(false);
			m_slotController.challengeStarSprite4.gameObject.SetActive(false);
			m_slotController.challengeStarSprite5.gameObject.SetActive(false);
		}
		
		//setup the buttons
		UIEventListener.Get(m_slotController.challengeResultsButton).onClick = delegate(UnityEngine.GameObject go){
			ShowResults();
		};
	}
	
	/// <summary>
	/// Static, so one results request blocks the results buttons on every challenge message until
	/// its callback runs. Init resets it for all instances.
	/// </summary>
	private static bool m_challengeHistoryRequestInFlight = false;
	
	private bool IsChallenger(){
		return (Main.GetInstance().pm.id.id == userID);
	}
	
	private bool HasAttacked(){
		
		// historyData must be set before the UI is built; a null list throws here.
		foreach(ChallengeResultData crd in historyData){
			if(Main.GetInstance().pm.id.id == crd.attackerId)
				return true;
		}
		return false;
	}
	
	private ChallengeResultData GetMyResult(){
		foreach(ChallengeResultData crd in historyData){
			if(Main.GetInstance().pm.id.id == crd.attackerId)
				return crd;
		}
		return null;
	}
	
	private double GetTimeRemaining(){
		// A missing end time is treated as 24 hours after posting, e.g. posted at 1000 gives an
		// end of 1000 + 86400 = 87400. The default is written back, so later calls reuse it.
		if(challengeEndTimeSec < 1){	//default to 24 hours
			challengeEndTimeSec = message.time + 24*60*60;
		}
		
		return challengeEndTimeSec - Main.getTime();
	}
	
	private void ShowResults(){
		
		//if we are already asking, don't do again
		if(m_challengeHistoryRequestInFlight)
			return;
		
		//hide the donated troops
		if(WinMgr.GetInstance().IsDonatedTroopsWinActive())
			WinMgr.GetInstance().HideDonatedTroopsWin();
		
		//show the progress
		WinMgr.GetInstance().ShowSavingAnimation();
		
		//request from server full data
		m_challengeHistoryRequestInFlight = true;
		Main.GetInstance().GetServer().GetFriendlyBattleResults(userID, allianceId,
		                                                        delegate(List<AttackHistoryData> attackHistoryDatas){
			WinMgr.GetInstance().HideSavingAnimation();
			// The flag is cleared only in this callback, so results stay blocked until the server
			// answers.
			m_challengeHistoryRequestInFlight = false;
			
			//sort by stars, most first
			attackHistoryDatas.Sort(delegate(AttackHistoryData a, AttackHistoryData b) { 
				return b.starsWon.CompareTo(a.starsWon);
			});
			
			if(!GlobalVars.inMapEditorMode){
				WinMgr.GetInstance().ShowAllianceBattleResultsWin(attackHistoryDatas, isWorldWar);
			}
		});
	}
	
	//fires when user chose target with a challenge active
	//track that this message was updaing, so when it loads the next time it shows correctly
	private void StartFriendlyBattle(){
		PlayerModel pm = Main.GetInstance().pm;
		
		//it's possible the attack occurred already and just wasnt loaded (from the other device?)
		if(HasAttacked()){
			pm.ClearChallengeAttacked(message.id);
			SetUpHasAttacked();
			return;
		}
		
		//maybe user already attacked...
		if(pm.HasAttackedChallenge(message.id)){
			SetUpUpdating();
			return;
		}
		
		//hide any browser showing world war
		if(WinMgr.GetInstance().IsWorldWarActive())
			WinMgr.GetInstance().HideWorldWar();
		
		//track right away - user may not attack
		QuestMgr.AddLifetimeStat(TagEnum.STAT_friendly_battle_attacks, 1);
		
		//show the loading window for safe measure (occurs after challenge, usually blank loader)
		WinMgr.GetInstance().SetLoadingWinActive(true);
		
		//save user has attempted to start challnge now (in case of timeout, etc)
		pm.RegisterChallengeAttack(message.id);
		// Saved before the battle loads so a timeout or crash mid-load still leaves the attempt
		// recorded; UpdateAttackedStatusUi then shows "updating" instead of the attack button
		// until results list this player.
		if(!isWorldWar) pm.StoreAttackBlessings();
		pm.StoreSpoilsOfWarTechs();
		Main.GetInstance().SavePlayerModelImmediate();
		SetUpUpdating();

		//timer before loading
		Util.WaitSeconds(2f, delegate(){
			
			//hide the chat win
			WinMgr.GetInstance().HideChatWin();
			
			//hide battle prep (covers when world war happens from world war win)
			WinMgr.GetInstance().HideBattlePrepWin();
			
			PlayerID target = new PlayerID();
			target.id = userID;
			
			//start friendly battle 
			Main.GetInstance().StartFriendlyBattle(target, baseLayout, isWorldWar, this);
		});
	}
	
	private void SetUpUpdating(){
		if(m_slotController!=null){
			m_slotController.challengeStarContainer.SetActive(false);
			m_slotController.challengeAttackButton.SetActive(false);
			m_slotController.challengeCancelButton.SetActive(false);
			m_slotController.challengeResultsButton.SetActive(false);
			m_slotController.challengeSameBuildLabel.gameObject.SetActive(true);
			m_slotController.challengeSameBuildLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_updating");
			m_slotController.challengeTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("chat_challenge_title");
			// Set only when a slot is bound, so calls with no slot never mark this instance as
			// updating.
			isUpdating = true;
		}
	}
}
