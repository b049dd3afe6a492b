using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The controller for the TrainTroopsWin.
/// </summary>
public class TrainTroopsWinController : MonoBehaviour, IUpgradeWinSource, IUIWindow
{
    #region Member Variables
    public GameObject troopWin;             // The main Troop window.
    public GameObject troopGrid;            // The Troop Grid containing the TrainTroopSlot prefabs.
    public GameObject troopSlot;            // The TrainTroopSlot prefab.
    public GameObject queueWin;             // The TrainTroop Queue window.
    public GameObject queueContainer;       // The queue container.
    public GameObject fastQueueContainer;   // The fast queue container.
    public GameObject FastFxContainer;      // The fast train fx container.
    public GameObject queueGrid;            // The queue grid.
    public GameObject fastQueueGrid;        // The queue grid for FTUE.
    public GameObject queueSlot;            // The queue slot prefab.
    public GameObject finishButton;         // The finish button.
    public GameObject fastTrainButton;      // The fast trian button.
    public GameObject displayTroopsWin;     // The display troop window.
    public UISprite fastTrainIcon;          // The fast train icon.
    public UISprite hourGlassIcon;          // The hour glass icon.
    public UILabel finishButtonLabel;       // The finish button label.
    public UILabel messageTitle;            // The message window title.
    public UILabel messageBody;             // The message window body label.
    public UISprite messageSprite;          // The message win's sprite.
    public UISlider progressBar;            // The progress bar.
    public UILabel progressTimeLabel;       // The progress time label.
    public UISlider fastProgressBar;        // The fast progress bar.
    public UILabel fastProgressTimeLabel;   // The fast progress time label.
    public UILabel totalTimeLabel;          // The total time for training label.
    public UILabel fastTrainTitleLabel;     // The fast train title label.
    public UILabel fastTrainTimeLabel;      // The fast train time label.
    public UILabel finishTrainingLabel;     // The finish training label.
    public UILabel capacityLabel;           // The capacity label.
    public UILabel troopFactoryTitleLabel;  // The troop factory title label.
    public GameObject tweenContainer;       // The tween container.
    private TweenPosition[] tweens;         // Cached reference of the tween controllers in the win.

    /// <summary>
    /// Slot i of troopGrid shows troop type i, so a factory must offer at most this many troop
    /// types; UpdateUI indexes children by troop position without a bound check.
    /// </summary>
    private int NUM_TROOP_SLOTS = 10;
    /// <summary>
    /// Only the first this-many buckets from GetTroopBuckets get a queue slot; any later buckets
    /// are not shown.
    /// </summary>
    private int NUM_QUEUE_SLOTS = 10;

    /// <summary>
    /// The pending troop buy and sell analytics events.
    /// </summary>
    private static Dictionary<TagEnum, TroopEventData> m_buyEvents = new Dictionary<TagEnum, TroopEventData>( TagEnumComparer.Instance );
    /// <summary>
    /// Static so the static OnTroopBuy and OnTroopSell can record into them. Entries are cleared on
    /// enable and reported on disable, so each open-close of the window reports its totals once.
    /// </summary>
    private static Dictionary<TagEnum, TroopEventData> m_sellEvents = new Dictionary<TagEnum, TroopEventData>( TagEnumComparer.Instance );
    private EntityController m_troopFactory;        // Reference to the troop factory.
    private bool m_isInitialized = false;           // flag if this window is initialized or not.
    private bool m_isInitializing = false;
    /// <summary>
    /// Set once the first deferred queue scroll reset has been scheduled; Init clears it so a
    /// re-init defers again.
    /// </summary>
    private bool m_isQueueGridInited = false;
    #endregion

    public bool IsInitialized()
    {
      return m_isInitialized;
    }

    public bool IsInitializing()
    {
      return m_isInitializing;
    }

    public void CancelInitializing()
    {
      m_isInitializing = false;
    }

    private void OnEnable()
    {
      // Drops totals already reported by the previous OnDisable so they are not sent twice.
      m_buyEvents.Clear();
      m_sellEvents.Clear();
    }

    public GameObject GetGameObject()
    {
      return gameObject;
    }

    /// <summary>
    /// Handle the Mono OnDisable event.
    /// </summary>
    private void OnDisable()
    {
        // Reports aggregated analytics before persisting.
        ProcessTroopBuyEvents();
        ProcessTroopSellEvents();

        // Every troop factory is persisted, not only m_troopFactory.
        foreach( EntityController troopFactory in Main.GetInstance().tagQuery.Get( TagEnum.troop_factory ) )
        {
            troopFactory.ForcePersistIfDirty();
        }
    }

    /// <summary>
    /// Init the Train Troops Win.
    /// Initializes the grid of troop slots.
    /// Initializes the grid of queue slots.
    /// </summary>
    public void Init()
    {
      m_isInitializing = true;
      m_isQueueGridInited = false;
      // The slot template stays under the window and is hidden; only AddChild copies appear in the
      // grids.
      Util.Parent(troopSlot.gameObject, this.gameObject);
      NGUITools.SetActive(troopSlot, false);
      NGUITools.SetActive(queueSlot, false);
      // Run on Main's coroutine host, because Unity will not start a coroutine on a component
      // whose GameObject is inactive.
      Main.GetInstance().StartCoroutine( _Init() );
    }

    /// <summary>
    /// Coroutine version of Init.
    /// This is so that the initalize process can potentially be spread across multiple frames, if needed.
    /// Namely, so that we don't need to wait for TroopManager to finish it's full initailization and we can
    /// start instantiating UI elements while TroopManager loads other player data.
    /// </summary>
    private IEnumerator _Init()
    {
      // This is here because not everything might be initialized. If any dependency is not initialized, wait until it's fully initialized.
      while( Main.GetInstance().troopMgr == null )
      {
        yield return 0;
      }

      //Create the troop slots.
      for( int i = 0; i < NUM_TROOP_SLOTS; ++i )
      {
          GameObject instantiatedSlot = troopGrid.AddChild(troopSlot);
          UIEventListener.Get(instantiatedSlot).onPress = (go, state) =>
          {
              OnSlotPress();
          };
          NGUITools.SetActive(instantiatedSlot, true);
      }

      // Create the queue slots.
      for( int i = 0; i < NUM_QUEUE_SLOTS; ++i )
      {
        GameObject instantiatedSlot = queueGrid.AddChild(queueSlot);
        // Queue slots start hidden; UpdateQueueWin activates only those with troops.
        NGUITools.SetActive(instantiatedSlot, false);

        // Initiailize the Queue Slot's TrainTroopsWinController reference.
        TroopQueueSlotController queueSlotScript = instantiatedSlot.GetComponent<TroopQueueSlotController>();
        // Gives the slot its back-reference to this window.
        queueSlotScript.Init(this);
      }

      // Setup the Finish Button.
      UIEventListener.Get(finishButton).onClick = go => {
        DBG.AddEventHistory("train_troops_finish");

        // A false CanBuyThrough with enough gems is treated as the troop limit being exceeded.
        if( m_troopFactory.CanBuyThrough() )
        {
            m_troopFactory.DoBuyThrough();
            // Saves right after the gem spend so the purchase is persisted.
            Main.GetInstance().SavePlayerState();
        }
        else
        {
            if( m_troopFactory.GetBuyThroughCost() > Main.GetInstance().pm.GetTotalStat( TagEnum.GEMS ) )
            {
                WinMgr.GetInstance().NotEnoughCrowns();
            }
            else
            {
                GlobalMessage.Add( Main.GetInstance().miscMessagesMgr.GetWithLoc( "train_exceed_max_troops" ) );
            }
        }

        // Runs whichever branch was taken.
        WinMgr.GetInstance().UpdateNavgrid();

      };

      // Initialize the display troops window.
      displayTroopsWin.GetComponent<DisplayTroopsWinController>().Init( Main.GetInstance().troopMgr );

      finishTrainingLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc( "traintroop_finish_training" );

      // When this is skipped, tweens stays null and the Slide methods do not animate.
      if (tweenContainer != null && GlobalVars.TrainNavSlide)
      {
        tweens = tweenContainer.GetComponents<TweenPosition>();
      }

      m_isInitialized = true;
      // Extra frame after m_isInitialized is set, before the coroutine ends.
      yield return 0; // Always hang around for an extra frame at the end, just in case.
    }

    /// <summary>
    /// Set the EntityController to be the current troop factory.
    /// </summary>
    /// <param name="troopFactory">The EntityController of the troop factory.</param>
    public void SetTroopFactory(EntityController troopFactory)
    {
      m_troopFactory = troopFactory;
    }

    public EntityController GetTroopFactory()
    {
      return m_troopFactory;
    }

    /// <summary>
    /// Show the TrainTroopsWin.
    /// </summary>
    public void Show()
    {
      Main.GetInstance().StartCoroutine( _Show() );
    }

    /// <summary>
    /// Coroutine version of Show. Waits until the window is initialized.
    /// </summary>
    private IEnumerator _Show()
    {
        // Show may be called before _Init finishes; this polls once per frame until it has.
        while( m_isInitialized == false )
        {
            yield return 0;
        }

        // Activating fires OnEnable, which clears the pending analytics totals.
        gameObject.SetActive( true );
        UpdateUI();

        RefreshSlots();
    }

    /// <summary>
    /// Update the UI to reflect any changes in the models.
    /// </summary>
    public void UpdateUI()
    {
      if( !m_isInitialized )
      {
        return;
      }

      // Requires SetTroopFactory to have been called before Show; m_troopFactory is used without a
      // null check.
      troopFactoryTitleLabel.text = m_troopFactory.GetDisplayName();

      //Update the UI from the player's profile data.
      List<TagEnum> troops = m_troopFactory.GetTroopTypes();
      int troopIdx = 0;
      foreach( TagEnum troopType in troops )
      {
        GameObject slot = troopGrid.transform.GetChild( troopIdx ).gameObject;
        slot.SetActive( true );
        TrainTroopSlotController trainTroopSlotController = slot.GetComponent<TrainTroopSlotController>();
        trainTroopSlotController.Init( troopType, m_troopFactory );
        slot.name = Tag.GetStringFromTag( troopType ) + "_slot";
        ++troopIdx;


      }

      // Hides slots left over from a factory with more troop types.
      for( int i = troopIdx; i < NUM_TROOP_SLOTS; ++i )
      {
        GameObject slot = troopGrid.transform.GetChild( i ).gameObject;
        slot.SetActive( false );
      }

      // because of navgrid added widget, need to reposition and relocate the win
      troopGrid.GetComponent<UIGrid>().repositionNow = true;

      troopWin.GetComponent<UIScrollView>().ResetPosition();

      UpdateMessageWin();
      // The costly scroll reset happens here on a full refresh; FixedUpdate passes false.
      UpdateQueueWin( true );
      UpdateCapacityLabel();

      displayTroopsWin.GetComponent<DisplayTroopsWinController>().UpdateUI();

      // Oil and air barracks show oil. For event buildings, the first troop whose cost is oil or
      // gold decides, and with neither, food is shown.
      bool isOil = m_troopFactory.GetTagComponent().HasTag(TagEnum.oil_barracks) ||
            m_troopFactory.GetTagComponent().HasTag(TagEnum.air_barracks);
      bool isGold = false;
      if(m_troopFactory.IsEventBuilding())
      {
        isOil = false;
        foreach(TagEnum e in troops)
        {
          // Looks up the config at the factory's level, not the troop's upgrade level.
          TroopLevelConfig c = TroopConfig.GetLevelConfig(e, m_troopFactory.GetLevel());
          if(c.buildCostType == TagEnum.OIL)
          {
            isOil = true;
            break;
          }
          else if(c.buildCostType == TagEnum.GOLD)
          {
            isGold = true;
            break;
          }
        }
      }

      // Exactly one resource display is left visible.
      if( isOil )
      {
        WinMgr.GetInstance().HideTrainingCurrentFood();
        WinMgr.GetInstance().HideTrainingCurrentGold();
        WinMgr.GetInstance().ShowTrainingCurrentOil();
      }
      else if(isGold)
      {
        WinMgr.GetInstance().HideTrainingCurrentFood();
        WinMgr.GetInstance().HideTrainingCurrentOil();
        WinMgr.GetInstance().ShowTrainingCurrentGold();
      }
      else
      {
        WinMgr.GetInstance().HideTrainingCurrentOil();
        WinMgr.GetInstance().HideTrainingCurrentGold();
        WinMgr.GetInstance().ShowTrainingCurrentFood();
      }
    }

    /// <summary>
    /// Refresh the troop cost slots based on the troops created by the currently selected troop factory.
    /// </summary>
    public void RefreshSlots()
    {
      // Only refreshes slots; UpdateUI must already have bound each slot to its troop type.
      List<TagEnum> troops = m_troopFactory.GetTroopTypes();
      for( int i = 0; i < troopGrid.transform.childCount; ++i )
      {
        GameObject slot = troopGrid.transform.GetChild( i ).gameObject;
        if( i < troops.Count )
        {
          slot.SetActive(true);
          slot.GetComponent<TrainTroopSlotController>().UpdateUI();
        }
        else
        {
          slot.SetActive(false);
        }
      }

      // Reposition lays the grid out immediately, unlike repositionNow, which waits for the grid's
      // next update.
      troopGrid.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Update the queue window labels to reflect any changes to the troop queue.
    /// resetPosition = true is expensive... Try to call it only once
    /// </summary>
    public void UpdateQueueWin(bool resetPosition = false)
    {
      using( new ScopeProfiler( "UpdateNavGrid", ProfileCategory.General ) )
      {
        WinMgr.GetInstance().UpdateNavgrid();
      }

      using( new ScopeProfiler( "numTroopsInQueue", ProfileCategory.General ) )
      {
        int numTroopsInQueue = m_troopFactory.GetEnqueuedTroopPopulation();

        bool hasTroopsInQueue = ( numTroopsInQueue > 0 );
        NGUITools.SetActive( queueWin, hasTroopsInQueue );
        // With nothing enqueued, the labels and progress bar keep their last values while hidden.
        if( !hasTroopsInQueue )
        {
          return;
        }
      }

      using( new ScopeProfiler( "UpdateLabels", ProfileCategory.General ) )
      {
        //Update all labels.
        finishButtonLabel.text = m_troopFactory.GetBuyThroughCost().ToString() + UIMarkup.GetResourceTextIcon( TagEnum.GEMS );
        // Example: 300 s in queues, 60 s queue time and 20 s remaining gives 300 - (60 - 20) = 260
        // s. A negative result shows as 0.
        double totalTime = m_troopFactory.GetRemainingTimeInQueues() - ( m_troopFactory.GetQueueTime() - m_troopFactory.GetRemainingTimeInQueue() );
        totalTimeLabel.text = UIMarkup.GetTimeString( ( totalTime < 0 ) ? 0 : totalTime, false );
      }

      using( new ScopeProfiler( "SetActive", ProfileCategory.General ) )
      {
        //Update the queue slots.
        List<TroopBucket> enqueuedBuckets = m_troopFactory.GetTroopBuckets();

        for( int i = 0; i < NUM_QUEUE_SLOTS; ++i )
        {
          // Fills children in reverse, so bucket 0 goes to child 9 and bucket 9 goes to child 0.
          TroopQueueSlotController troopQueueSlot = queueGrid.transform.GetChild( NUM_QUEUE_SLOTS - 1 - i ).gameObject.GetComponent<TroopQueueSlotController>();
          bool hasTroopsInSlot = ( i < enqueuedBuckets.Count ) && ( enqueuedBuckets[i].Count > 0 );
          if( hasTroopsInSlot )
          {
            troopQueueSlot.amount = enqueuedBuckets[i].Count;
            troopQueueSlot.troopName = enqueuedBuckets[i].Type;

            // Only the front bucket drives the progress bar and time label.
            if( i == 0 )
            {
              // Example: 20 s left of 60 s gives 1 - 0.333 = 0.667.
              progressBar.value = 1 - (float)( m_troopFactory.GetRemainingTimeInQueue() / m_troopFactory.GetQueueTime() );
              int seconds = (int)m_troopFactory.GetRemainingTimeInQueue();
              // The int cast truncates toward zero, so a remaining time between -1 and 0 becomes 0
              // and shows as a time rather than "stopped".
              if( seconds < 0 )
              {
                progressTimeLabel.text = UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc( "train_stopped" );
              }
              else
              {
                progressTimeLabel.text = UIMarkup.GetTimeString( (int)m_troopFactory.GetRemainingTimeInQueue(), false );
              }
            }

            troopQueueSlot.UpdateUI();
          }

          NGUITools.SetActive( troopQueueSlot.gameObject, hasTroopsInSlot );
        }
      }


      if( resetPosition )
      {
        if( !m_isQueueGridInited )
        {
          // The first reset waits for the UI, and the callback re-checks the objects because the
          // window may be destroyed by then.
          Util.WaitForUI( () => {
            if( (queueGrid != null) && (queueGrid.GetComponent<UIGrid>() != null) && (queueGrid.GetComponentInParent<UIScrollView>() != null) ) // because "queueContainer" might not yet be destroyed, but detroyed behind the sence
            {
              queueGrid.GetComponent<UIGrid>().repositionNow = true;
              queueGrid.GetComponentInParent<UIScrollView>().ResetPosition();
            }
          });

          // Set when the reset is scheduled, not when the callback runs.
          m_isQueueGridInited = true;
        }
        else
        {
          queueGrid.GetComponent<UIGrid>().repositionNow = true;
          queueGrid.GetComponentInParent<UIScrollView>().ResetPosition();
        }
      }
    }

    /// <summary>
    /// Update the troop capacity label.
    /// </summary>
    public void UpdateCapacityLabel()
    {
      int enqueuedPop = 0;
      // Any cap stat other than AIR_TROOPS counts ground factories.
      TagEnum capStat = m_troopFactory.CapStat();

      TagEnum factoryType = TagEnum.NULL;
      if( capStat == TagEnum.AIR_TROOPS )
      {
          factoryType = TagEnum.air_factory;
      }
      else
      {
          factoryType = TagEnum.ground_factory;
      }

      IList<EntityController> troopFactories = Main.GetInstance().tagQuery.Get( factoryType );
      foreach( EntityController troopFactory in troopFactories )
      {
        enqueuedPop += troopFactory.GetEnqueuedTroopPopulation();
      }

      // Example: 5 enqueued across same-kind factories plus 40 existing against a capacity of 50
      // shows "…: 45/50".
      int situationPopulation = enqueuedPop + Main.GetInstance().troopMgr.GetTotalTroopPopulation( capStat );
      string fromTxt = string.Empty;
      // The wording follows this factory's air_factory tag, not capStat.
      if( m_troopFactory.HasTag( TagEnum.air_factory ) )
      {
          fromTxt = Main.GetInstance().miscMessagesMgr.GetWithLoc( "air_capacity" );
      }
      else
      {
          fromTxt = Main.GetInstance().miscMessagesMgr.GetWithLoc( "traintroop_capacity" );
      }

      // The after-training wording is used whenever any same-kind factory has troops enqueued.
      if( enqueuedPop > 0 )
      {
        if( m_troopFactory.HasTag( TagEnum.air_factory ) )
        {
            fromTxt = Main.GetInstance().miscMessagesMgr.GetWithLoc( "train_airtroop_after_training" );
        }
        else
        {
            fromTxt = Main.GetInstance().miscMessagesMgr.GetWithLoc( "traintroop_after_training" );
        }
      }
      capacityLabel.text = string.Format
      (
        "{0}: {1}/{2}"
      , fromTxt
      , situationPopulation.ToDelimitedString()
      , Main.GetInstance().troopMgr.GetTroopCapacity( capStat ).ToDelimitedString()
      );
    }

    /// <summary>
    /// Update the message window labels.
    /// </summary>
    public void UpdateMessageWin()
    {
      int enqueuedPop = 0;
      // Sums every troop factory regardless of air or ground, unlike UpdateCapacityLabel.
      IList<EntityController> troopFactories = Main.GetInstance().tagQuery.Get( TagEnum.troop_factory );
      foreach( EntityController troopFactory in troopFactories )
      {
        enqueuedPop += troopFactory.GetEnqueuedTroopPopulation();
      }

      int totalTroops = Main.GetInstance().troopMgr.GetTotalTroopPopulation( m_troopFactory.CapStat() );
      int troopCapacity = Main.GetInstance().troopMgr.GetTroopCapacity( m_troopFactory.CapStat() );
      // Reaching capacity exactly counts as the limit, e.g. 45 + 5 against 50.
      if( totalTroops + enqueuedPop >= troopCapacity )
      {
        messageTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc( "traintroop_hit_limit_title" );
        messageBody.text = Main.GetInstance().miscMessagesMgr.GetWithLoc( "traintroop_hit_limit" );
        // Opaque red at the limit; half-transparent white for the hint.
        Color spriteColor = new Color( 1.0f, 0.0f, 0.0f, 1.0f );
        messageSprite.color = spriteColor;
      }
      else
      {
        messageTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc( "global_hint" );
        messageBody.text = Main.GetInstance().miscMessagesMgr.GetWithLoc( "traintroop_hint" );
        Color spriteColor = new Color( 1.0f, 1.0f, 1.0f, 0.5f );
        messageSprite.color = spriteColor;
      }
    }

    /// <summary>
    /// Handler for when a troop slot's button has been pressed.
    /// </summary>
    /// <returns>The on slot press.</returns>
    private System.Action OnSlotPress()
    {
      return () =>
      {
          UpdateQueueWin( true );
      };
    }

    /// <summary>
    /// Find the slot controller in question.
    /// </summary>
    /// <returns>The TrainTroopSlotController corresponding to the troop name passed in. Null if no such slot exists.</returns>
    /// <param name="troopName">The string of the name of the troop to locate the slot controller of.</param>
    public TrainTroopSlotController FindTroopSlotController( string troopName )
    {
      // Scans only the first NUM_TROOP_SLOTS children, hidden ones included.
      for( int i = 0; i < NUM_TROOP_SLOTS; ++i )
      {
        TrainTroopSlotController slot = troopGrid.transform.GetChild( i ).gameObject.GetComponent<TrainTroopSlotController>();
        if( slot.GetTroopName() == troopName )
        {
          return slot;
        }
      }

      return null;
    }

    /// <summary>
    /// Handle the Mono FixedUpdate event.
    /// </summary>
    private void FixedUpdate()
    {
      // Runs at the physics rate, so possibly zero or several times per frame, and only while the
      // window is active. It skips the costly scroll reset.
      UpdateQueueWin( false );
    }

    /// <summary>
    /// Record a troop buy for the analytics events.
    /// </summary>
    /// <param name="troopKey">The Tag associated with the troop you're adding.</param>
    public static void OnTroopBuy( TagEnum troopKey, TagEnum resourceKey, int costAmount )
    {
      // The wallet and cap snapshot is kept only from the first buy of each troop type in a
      // session.
      int walletSize = Main.GetInstance().pm.GetTotalStat( resourceKey );
      int cap = Main.GetInstance().pm.GetTotalMaxStat( resourceKey );

      if( m_buyEvents.ContainsKey( troopKey ) )
      {
        m_buyEvents[troopKey].resourceKey = resourceKey;
        // Cost and quantity accumulate; the resource and level take the latest buy's values.
        m_buyEvents[troopKey].costAmount += costAmount;
        m_buyEvents[troopKey].troopLevel = TroopConfig.GetUpgradeLevel( troopKey );
        ++m_buyEvents[troopKey].quantity;
      }
      else
      {
        m_buyEvents[troopKey] = new TroopEventData();
        m_buyEvents[troopKey].resourceKey = resourceKey;
        m_buyEvents[troopKey].costAmount = costAmount;
        m_buyEvents[troopKey].troopLevel = TroopConfig.GetUpgradeLevel( troopKey );
        m_buyEvents[troopKey].quantity = 1;
        m_buyEvents[troopKey].walletSize = walletSize;
        m_buyEvents[troopKey].cap = cap;
      }
    }

    /// <summary>
    /// Report the Troop Buy Events.
    /// </summary>
    private static void ProcessTroopBuyEvents()
    {
      foreach( TagEnum troopKey in m_buyEvents.Keys )
      {
        TroopEventData eventData = m_buyEvents[troopKey];
        if(eventData.quantity > 0)
        {
          // Reports the level read at report time, not the stored troopLevel.
          Analytics.Platform.SpendEvent("buy", "troops", string.Empty, eventData.resourceKey, eventData.costAmount, Tag.GetStringFromTag( troopKey ), TroopConfig.GetUpgradeLevel( troopKey ), eventData.quantity, eventData.walletSize, eventData.cap);
        }
      }
    }

    /// <summary>
    /// Sell the troop key.
    /// </summary>
    /// <param name="troopKey">The Tag associated with the troop to sell.</param>
    public static void OnTroopSell( TagEnum troopKey, TagEnum resourceKey, int costAmount )
    {
      int walletSize = Main.GetInstance().pm.GetTotalStat( resourceKey );
      int cap = Main.GetInstance().pm.GetTotalMaxStat( resourceKey );

      // A refund of a troop with a pending buy nets against that buy, e.g. three buys at 10 then
      // one refund leaves quantity 2 and cost 20. A quantity at or below 0 is not reported.
      if( m_buyEvents.ContainsKey( troopKey ) )
      {
        m_buyEvents[troopKey].costAmount -= costAmount;
        --m_buyEvents[troopKey].quantity;
      }
      else if( m_sellEvents.ContainsKey( troopKey ) )
      {
        m_sellEvents[troopKey].resourceKey = resourceKey;
        m_sellEvents[troopKey].costAmount += costAmount;
        m_sellEvents[troopKey].troopLevel = TroopConfig.GetUpgradeLevel( troopKey );
        ++m_sellEvents[troopKey].quantity;
      }
      else
      {
        m_sellEvents[troopKey] = new TroopEventData();
        m_sellEvents[troopKey].resourceKey = resourceKey;
        m_sellEvents[troopKey].costAmount = costAmount;
        m_sellEvents[troopKey].troopLevel = TroopConfig.GetUpgradeLevel( troopKey );
        m_sellEvents[troopKey].quantity = 1;
        m_sellEvents[troopKey].walletSize = walletSize;
        m_sellEvents[troopKey].cap = cap;
      }
    }

    /// <summary>
    /// Report the Troop Sell Events.
    /// </summary>
    private static void ProcessTroopSellEvents()
    {
      foreach( TagEnum troopKey in m_sellEvents.Keys )
      {
        TroopEventData eventData = m_sellEvents[troopKey];
        if(eventData.quantity > 0)
        {
          // Refund totals are sent negated, e.g. quantity 2 and cost 20 become -2 and -20.
          Analytics.Platform.SpendEvent("buy", "troops", string.Empty, eventData.resourceKey, -eventData.costAmount, Tag.GetStringFromTag( troopKey ), TroopConfig.GetUpgradeLevel( troopKey ), -eventData.quantity, eventData.walletSize, eventData.cap);
        }
      }
    }

    public void SetScrollLock(bool onoff)
    {
      if(onoff)
      {
        // A zero custom movement vector stops drags from scrolling; unlocking restores horizontal
        // movement.
        troopWin.GetComponent<UIScrollView>().movement = UIScrollView.Movement.Custom;
        troopWin.GetComponent<UIScrollView>().customMovement.x = 0;
        troopWin.GetComponent<UIScrollView>().customMovement.y = 0;
      }
      else
      {
        troopWin.GetComponent<UIScrollView>().movement = UIScrollView.Movement.Horizontal;
      }
    }

    /// <summary>
    /// Tween index mapping: 0 is right-on, 1 right-off, 2 left-on, 3 left-off. A non-empty array
    /// therefore needs at least four TweenPosition components.
    /// </summary>
    public void SlideRightOff(System.Action onFinished = null)
    {
      if (tweens != null && tweens.Length > 0)
      {
        // Resets before enabling so the tween replays from its start.
        tweens[1].ResetToBeginning();
        tweens[1].enabled = true;
        // NGUI's SetOnFinished replaces earlier callbacks, so only the latest onFinished runs.
        tweens[1].SetOnFinished(
          () =>
          {
            if (onFinished != null)
            {
              onFinished();
            }
          });
      }
      else
      {
        // Without tweens, the callback runs at once.
        if (onFinished != null)
        {
          onFinished();
        }
      }
    }

    public void SlideRightOn(System.Action onFinished = null)
    {
      if (tweens != null && tweens.Length > 0)
      {
        tweens[0].ResetToBeginning();
        tweens[0].enabled = true;
        tweens[0].SetOnFinished(
          () =>
          {
            if (onFinished != null)
            {
              onFinished();
            }
          });
      }
      else
      {
        if (onFinished != null)
        {
          onFinished();
        }
      }
    }

    public void SlideLeftOn(System.Action onFinished = null)
    {
      if (tweens != null && tweens.Length > 0)
      {
        tweens[2].ResetToBeginning();
        tweens[2].enabled = true;
        tweens[2].SetOnFinished(
          () =>
          {
            if (onFinished != null)
            {
              onFinished();
            }
          });
      }
      else
      {
        if (onFinished != null)
        {
          onFinished();
        }
      }
    }

    public void SlideLeftOff(System.Action onFinished = null)
    {
      if (tweens != null && tweens.Length > 0)
      {
        tweens[3].ResetToBeginning();
        tweens[3].enabled = true;
        tweens[3].SetOnFinished(
          () =>
          {
            if (onFinished != null)
            {
              onFinished();
            }
          });
      }
      else
      {
        if (onFinished != null)
        {
          onFinished();
        }
      }
    }

    /// <summary>
    /// Handles the IUpgradeWinSource callback for when one of the entities has a state change. (e.g. upgrade starts)
    /// </summary>
    /// <param name="upgradedType">Upgraded type.</param>
    public void OnEntityUpgradeStateChanged( TagEnum upgradedType )
    {
      {
        // Refreshes the slots and display window; the queue window is left to FixedUpdate.
        RefreshSlots();

        // Update the display troops window.
        DisplayTroopsWinController displayController = displayTroopsWin.GetComponent<DisplayTroopsWinController>();
        displayController.UpdateUI();
      }
    }
  }

  /// <summary>
  /// Aggregated data for a troop buy or sell event.
  /// </summary>
  public class TroopEventData
  {
    public TagEnum resourceKey;
    public int costAmount;
    public int troopLevel;
    public int quantity;
    public int walletSize;
    public int cap;
  }
