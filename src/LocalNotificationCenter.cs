/*
 * Collects the game's pending timed events (troop production, upgrades, research, expeditions,
 * land clearing, resource caps, peace treaty, events, league, alliance gifts and coalitions) and
 * queues local notifications for them with LocalNotificationService. ScheduleLocalNotifications is
 * the entry point. It stops early unless the player is at home. Otherwise it runs the category
 * helpers, each gated by the player's notification setting when filtering is on and all of them
 * when it is off, and then calls FinalizeNotifications so the queued set is sent. The helpers read
 * game state through Main's singleton and its tag queries and keep no state of their own. Most of
 * them drop items with less than an hour left.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LocalNotificationCenter
{

  /// <summary>
  /// Created by Instance on first access and shared by every caller after that.
  /// </summary>
  private static LocalNotificationCenter s_instance = null;

  //attempt to ensure singleton classes
  private LocalNotificationCenter () 
  {
  }

  public static LocalNotificationCenter Instance
  {
    get
    {
      if (s_instance == null)
        s_instance = new LocalNotificationCenter();
      
      return s_instance;
    }
  }

  /// <summary>
  /// Runs one scheduling pass. Helpers only add to the service's queue, and nothing is sent until
  /// FinalizeNotifications at the end, so every helper has to run before that call.
  /// </summary>
  public void ScheduleLocalNotifications()
  {
    ClearWidgetTimers();
    // Leaves without scheduling anything unless the player is at home. Widget timers were already
    // cleared above, so they stay cleared in that case.
    if ( Main.GetInstance().IsAtPeacefulHome() == false )
      return;

    PlayerModel playerModel = Main.GetInstance().pm;

    // With filtering on, each category runs only if the player model has its setting tag. With
    // filtering off, the else branch runs every category unconditionally.
    if ( GlobalVars.NotificationFilteringEnabled )
    {
      if ( playerModel.HasNotificationSetting( TagEnum.notif_troop_factory ) )
      {
        // Troop factory notifications are also skipped while the active rail is "train", and a
        // null RailsMgr counts as not being on it. The unfiltered branch below has no such check.
        if ( RailsMgr.Instance == null || RailsMgr.Instance.RailId != "train" )
        {
          ScheduleTroopFactoryLocalNotifications();
        }
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_upgrade ) )
      {
        ScheduleUpgradeLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_university_research ) )
      {
        ScheduleUniversityResearchLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_library_research ) )
      {
        ScheduleLibraryResearchLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_armory_research ) )
      {
        ScheduleArmoryResearchLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_expedition ) )
      {
        ScheduleExpeditionLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_expansion ) )
      {
        ScheduleClearingLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_citizens_free ) )
      {
        ScheduleCitizenLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_farm_harvest ) )
      {
        ScheduleFarmCapLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_caravan_harvest ) )
      {
        ScheduleCaravanCapLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_peace_treaty ) )
      {
        SchedulePeaceTreatyLocalNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_ctw ) )
      {
        ScheduleCTWNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_events ) )
      {
        ScheduleEventSystemNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_league_boat ) )
      {
        ScheduleLeagueNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_alliance_gift_expiration ) )
      {
        ScheduleAllianceGiftExpirationNotifications();
      }
      if ( playerModel.HasNotificationSetting( TagEnum.notif_coalitions ) )
      {
        ScheduleCoalitionNotifs();
      }
    }
    else
    {
      ScheduleTroopFactoryLocalNotifications();
      ScheduleUpgradeLocalNotifications();
      ScheduleUniversityResearchLocalNotifications();
      ScheduleLibraryResearchLocalNotifications();
      ScheduleArmoryResearchLocalNotifications();
      ScheduleExpeditionLocalNotifications();
      ScheduleClearingLocalNotifications();
      ScheduleCitizenLocalNotifications();
      ScheduleFarmCapLocalNotifications();
      ScheduleCaravanCapLocalNotifications();
      SchedulePeaceTreatyLocalNotifications();
      ScheduleCTWNotifications();
      ScheduleEventSystemNotifications();
      ScheduleLeagueNotifications();
      ScheduleAllianceGiftExpirationNotifications();
      ScheduleCoalitionNotifs();
    }

    // Sends everything queued by the helpers above, ordered by fire time, and saves the ids
    // returned for them.
    LocalNotificationService.Instance.FinalizeNotifications();
    RegisterWidgetTimers();
  }

  /// <summary>
  /// Clears out what an earlier pass sent, which includes entries still left in the service's
  /// pending queue. Calling this before ScheduleLocalNotifications keeps a new pass from resending
  /// them.
  /// </summary>
  public void InvalidateLocalNotifications()
  {
    LocalNotificationService.Instance.InvalidateAllNotifications();
  }

  /// <summary>
  /// Keeps a single notification: the one with the latest fireDate across all troop factories, so
  /// it fires when the last factory finishes. Because the comparison is strict, the first one found
  /// wins a tie. For example, factories ending at 10:00 and 10:30 yield only the 10:30
  /// notification.
  /// </summary>
  private void ScheduleTroopFactoryLocalNotifications()
  {
    LocalNotif notification = null;

    foreach (EntityController troopFactory in Main.GetInstance().tagQuery.Get(TagEnum.troop_factory))
    {
      LocalNotif possibleNotification = troopFactory.GetTroopFactoryLocalNotification();
      if (possibleNotification != null)
      {
        if (notification == null)
        {
          notification = possibleNotification;
        }
        else if (possibleNotification.fireDate > notification.fireDate)
        {
          notification = possibleNotification;
        }
      }
    }

    if (notification != null)
    {
      AddWidgetTimer(TagEnum.notif_troops, notification.fireDate);
      LocalNotificationService.Instance.ScheduleNotification(notification);
    }
  }

  private void ScheduleUpgradeLocalNotifications()
  {
    // Cutoff in seconds, compared against the job time left. Upgrades that finish sooner get no
    // push notification.
    int UPGRADE_TIME_CUTOFF = 60 * 60;	// 1 hour

    // Buildings:
    foreach (EntityController building in Main.GetInstance().tagQuery.Get(TagEnum.building))
    {
      LocalNotif upgradeLocalNotif = building.GetUpgradeLocalNotification();

      // For buildings and ports, a widget timer is added for any upgrade that has a notification,
      // but the push needs at least an hour left. With 1800 s left only the timer is added, and
      // with 5400 s both are.
      if (upgradeLocalNotif != null && building.IsUpgrading())
      {
        AddWidgetTimer(building.entityId, upgradeLocalNotif.fireDate, building.GetDisplayName(), building.GetLevel()==0);

        if (building.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF)
        {
          LocalNotificationService.Instance.ScheduleNotification(upgradeLocalNotif);
        }
      }
    }

    // Traps:
    foreach (EntityController trapInstance in Main.GetInstance().tagQuery.Get(TagEnum.trap))
    {
      // Traps check the cutoff before anything else, so both the widget timer and the push need at
      // least an hour left.
      if (trapInstance.IsUpgrading()
        && trapInstance.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF)
      {
        LocalNotif upgradeLocalNotif = trapInstance.GetUpgradeLocalNotification();

        AddWidgetTimer(trapInstance.entityId, upgradeLocalNotif.fireDate, trapInstance.GetDisplayName(), trapInstance.GetLevel()==0);

        if (upgradeLocalNotif != null)
        {
          LocalNotificationService.Instance.ScheduleNotification(upgradeLocalNotif);
        }
      }
    }

    // Alliance Gates
    foreach (EntityController gate in Main.GetInstance().tagQuery.Get(TagEnum.alliance_gate))
    {
      // Alliance gates follow the same order as traps: the cutoff check comes before the widget
      // timer and the push.
      if (gate.IsUpgrading()
        && gate.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF)
      {
        LocalNotif upgradeLocalNotif = gate.GetUpgradeLocalNotification();

        AddWidgetTimer(gate.entityId, upgradeLocalNotif.fireDate, gate.GetDisplayName(), gate.GetLevel()==0);

        if (upgradeLocalNotif != null)
        {
          LocalNotificationService.Instance.ScheduleNotification(upgradeLocalNotif);
        }
      }
    }

    // Ports:
    foreach (EntityController port in Main.GetInstance().tagQuery.Get(TagEnum.port))
    {
      LocalNotif upgradeLocalNotif = port.GetUpgradeLocalNotification();

      if (upgradeLocalNotif != null && port.IsUpgrading())
      {
        AddWidgetTimer(port.entityId, upgradeLocalNotif.fireDate, port.GetDisplayName(), port.GetLevel()==0);

        if (port.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF)
        {
          LocalNotificationService.Instance.ScheduleNotification(upgradeLocalNotif);
        }
      }
    }

    // Roads:
    var roadInstances = Main.GetInstance().tagQuery.Get(TagEnum.road);
    // The network flag is read from the first road only. When it is set, each road with at least
    // an hour left contributes the notification of the road returned by its GetUpgradingRoad.
    if (roadInstances.Count > 0 && roadInstances[0].IsRoadNetworkUpgrading())
    {
      foreach (EntityController roadInstance in roadInstances)
      {
        if (roadInstance.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF)
        {
          EntityController upgradingRoad = roadInstance.GetUpgradingRoad();
          if (upgradingRoad != null)
          {
            LocalNotif upgradeLocalNotif = upgradingRoad.GetUpgradeLocalNotification();

            AddWidgetTimer(upgradingRoad.entityId, upgradeLocalNotif.fireDate, upgradingRoad.GetDisplayName(), upgradingRoad.GetLevel()==0);

            if (upgradeLocalNotif != null)
            {
              LocalNotificationService.Instance.ScheduleNotification(upgradeLocalNotif);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Queues one notification for each expansion that is being cleared and has at least an hour of
  /// job time left. No widget timer is added.
  /// </summary>
  private void ScheduleClearingLocalNotifications()
  {
    int UPGRADE_TIME_CUTOFF = 60 * 60;  // 1 hour

    foreach (EntityController expansion in Main.GetInstance().tagQuery.Get(TagEnum.expansion))
    {
      if (expansion.IsBeingCleared()) {
        LocalNotif clearingReturnNotif = expansion.GetClearingLocalNotification();

        if (clearingReturnNotif != null && expansion.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF) {
          LocalNotificationService.Instance.ScheduleNotification(clearingReturnNotif);
        }
      }
    }
  }

  /// <summary>
  /// The skill returned by GetShortestResearchSkill supplies both the widget label and the time
  /// tested against the cutoff. The widget timer is added for any research with a notification,
  /// while the push needs that skill's GetMasteryResearchTime to be at least an hour.
  /// </summary>
  private void ScheduleUniversityResearchLocalNotifications()
  {
    int UPGRADE_TIME_CUTOFF = 60*60;  //1 hour;
    LocalNotif universityResearchLocalNotif = null;
    EntityController universityInstance = Main.GetInstance().tagQuery.GetOne(TagEnum.university);

    if (universityInstance != null)
    {
      MasterySkillConfig mastery = universityInstance.GetShortestResearchSkill();

      if (mastery != null && universityInstance.IsResearching())
      {
        universityResearchLocalNotif = universityInstance.GetUniversityLocalNotification();

        if (universityResearchLocalNotif != null)
        {
          AddWidgetTimer(TagEnum.notif_research, universityResearchLocalNotif.fireDate, mastery.GetDisplayName());

          if (universityInstance.GetMasteryResearchTime(mastery) >= UPGRADE_TIME_CUTOFF)
            LocalNotificationService.Instance.ScheduleNotification (universityResearchLocalNotif);
        }
      }
    }
  }

  /// <summary>
  /// Needs the single library to be researching with at least an hour of job time left. No widget
  /// timer is added.
  /// </summary>
  private void ScheduleLibraryResearchLocalNotifications()
  {
    int UPGRADE_TIME_CUTOFF = 60*60;  //1 hour;

    LocalNotif libraryResearchLocalNotif = null;
    EntityController libraryInstance = Main.GetInstance().tagQuery.GetOne(TagEnum.library);

    if (libraryInstance != null && (bool) libraryInstance.IsResearching())
    {
      libraryResearchLocalNotif = libraryInstance.GetLibraryLocalNotification();

      if (libraryResearchLocalNotif != null && libraryInstance.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF)
        LocalNotificationService.Instance.ScheduleNotification (libraryResearchLocalNotif);

    }
  }

    /// <summary>
    /// Same rule as the library, applied to the single armory instance.
    /// </summary>
    private void ScheduleArmoryResearchLocalNotifications()
    {
        int UPGRADE_TIME_CUTOFF = 60 * 60;  //1 hour;

        LocalNotif armoryResearchLocalNotif = null;
        EntityController armoryInstance = Main.GetInstance().tagQuery.GetOne(TagEnum.armory);

        if (armoryInstance != null && armoryInstance.IsResearching())
        {
            armoryResearchLocalNotif = armoryInstance.GetArmoryLocalNotification();

            if (armoryResearchLocalNotif != null && armoryInstance.GetJobTimeLeft() >= UPGRADE_TIME_CUTOFF)
                LocalNotificationService.Instance.ScheduleNotification(armoryResearchLocalNotif);

        }
    }

  /// <summary>
  /// Works from the expedition id given by GetShortestExpedition. Its info must exist, its config
  /// must resolve, and the port must be on an expedition. The widget timer is filed under
  /// notif_research whenever a notification exists. The push needs at least an hour left on that
  /// expedition.
  /// </summary>
  private void ScheduleExpeditionLocalNotifications()
  {
    int UPGRADE_TIME_CUTOFF = 60*60;  //1 hour;

    LocalNotif expeditionLocalNotif = null;
    EntityController portInstance = Main.GetInstance().tagQuery.GetOne(TagEnum.port);

    if (portInstance != null)
    {
      int shortestExpeditionID = portInstance.GetShortestExpedition ();
      ExpeditionInfo expeditionInfo = portInstance.pm.sm.GetExpeditionInfo( shortestExpeditionID );

      if (expeditionInfo != null)
      {
        ExpeditionConfig config = ExpeditionConfig.Get( portInstance.pm.sm.GetExpeditionInfo( shortestExpeditionID ).id );

        if (config != null && portInstance.IsOnExpedition())
        {
          expeditionLocalNotif = portInstance.GetExpeditionLocalNotification();

          if (expeditionLocalNotif != null)
          {
            AddWidgetTimer(TagEnum.notif_research, expeditionLocalNotif.fireDate, config.GetDisplayName());

            if (portInstance.GetExpeditionTimeLeft(shortestExpeditionID) >= UPGRADE_TIME_CUTOFF)
              LocalNotificationService.Instance.ScheduleNotification (expeditionLocalNotif);
          }
        }
      }

    }
  }

  /// <summary>
  /// Chooses the citizen with the greatest job time left and schedules only that citizen's
  /// notification. Because the comparison is strict, the first of several equal citizens wins.
  /// </summary>
  private void ScheduleCitizenLocalNotifications()
  {
    var citizenInstances = Main.GetInstance().tagQuery.Get(TagEnum.citizen);

    //collect citizen instance with longest time left
    EntityController citizenInstanceShortestTime = null;

    foreach (EntityController citizenInstance in citizenInstances)
    {
      //if current citizen has the longest time
      if ((citizenInstanceShortestTime == null) || (citizenInstance.GetJobTimeLeft() > citizenInstanceShortestTime.GetJobTimeLeft()))
      {
        citizenInstanceShortestTime = citizenInstance;
      }
    }

    //if there was a citizen
    if (citizenInstanceShortestTime != null)
    {
      LocalNotif citizenFreedNotif = citizenInstanceShortestTime.GetCitizenLocalNotification();

      if (citizenFreedNotif != null)
      {
        // Moves the fire time an hour past what the citizen reports, so 14:00 becomes 15:00. This
        // changes the returned notification object itself.
        citizenFreedNotif.fireDate = citizenFreedNotif.fireDate.AddMinutes(60);
        LocalNotificationService.Instance.ScheduleNotification(citizenFreedNotif);
      }
    }
  }

  /// <summary>
  /// Among farms whose stored food is at or below their cap, keeps the notification of the farm
  /// with the largest time until cap. The running maximum starts at 0 and the test is strict, so a
  /// farm with 0 or less is never picked. Times of 600 and 1800 pick the 1800 farm, and if every
  /// farm is at 0 nothing is scheduled.
  /// </summary>
  private void ScheduleFarmCapLocalNotifications()
  {
    double maxTimeUntilFarmCap = 0;
    LocalNotif closestFarmCapNotification = null;

    foreach (EntityController farmInstance in Main.GetInstance().tagQuery.Get(TagEnum.food_mine))
    {
      // check to see if the farm is already capped
      if (farmInstance.GetFoodAvailableInGenerator() <= farmInstance.GetGeneratorFoodCap())
      {
        double currentTimeUntilFarmCap = farmInstance.GetTimeUntilCap();
        if (currentTimeUntilFarmCap > maxTimeUntilFarmCap)
        {
          maxTimeUntilFarmCap = currentTimeUntilFarmCap;
          closestFarmCapNotification = farmInstance.GetFarmCapNotification();
        }
      }
    }

    if (closestFarmCapNotification != null)
      LocalNotificationService.Instance.ScheduleNotification(closestFarmCapNotification);
  }

  /// <summary>
  /// Same selection as the farm version, but with &gt;=. That lets a caravan with 0 time until cap
  /// be picked, and a later caravan wins a tie.
  /// </summary>
  private void ScheduleCaravanCapLocalNotifications()
  {
    double maxTimeUntilCaravanCap = 0;
    LocalNotif closestCaravanCapNotification = null;

    foreach (EntityController caravanInstance in Main.GetInstance().tagQuery.Get(TagEnum.caravan))
    {
      // check to see if the gold buildings are already capped
      if (caravanInstance.GetGoldAvailableInGenerator() <= caravanInstance.GetGeneratorGoldCap())
      {
        double currentTimeUntilCaravanCap = caravanInstance.GetTimeUntilCap();
        if (currentTimeUntilCaravanCap >= maxTimeUntilCaravanCap)
        {
          maxTimeUntilCaravanCap = currentTimeUntilCaravanCap;
          closestCaravanCapNotification = caravanInstance.GetGoldCapNotification();
        }
      }
    }

    if (closestCaravanCapNotification != null)
      LocalNotificationService.Instance.ScheduleNotification(closestCaravanCapNotification);
  }

  private void ScheduleOilWellCapLocalNotifications()
  {
    double maxTimeUntilOilWellCap = 0;
    LocalNotif closestOilWellCapNotification = null;

    foreach (EntityController oilWellInstance in Main.GetInstance().tagQuery.Get(TagEnum.oil_mine))
    {
      // check to see if the oil well is already capped
      if (oilWellInstance.GetOilAvailableInGenerator() <= oilWellInstance.GetGeneratorOilCap())
      {
        double currentTimeUntilOilWellCap = oilWellInstance.GetTimeUntilCap();
        if (currentTimeUntilOilWellCap > maxTimeUntilOilWellCap)
        {
          maxTimeUntilOilWellCap = currentTimeUntilOilWellCap;
          closestOilWellCapNotification = oilWellInstance.GetOilWellCapNotification();
        }
      }
    }

    if (closestOilWellCapNotification != null)
      LocalNotificationService.Instance.ScheduleNotification(closestOilWellCapNotification);
  }

  private void ScheduleMuseumCapLocalNotifications()
  {
    double maxTimeUntilMuseumCap = 0;
    LocalNotif closestMuseumCapNotification = null;

    EntityController museumInstance = Main.GetInstance().tagQuery.GetOne(TagEnum.museum);

    if (museumInstance != null && museumInstance.GetFragmentAvailable() <= museumInstance.GetFragmentCap())
    {
      double currentTimeUntilMuseumCap = museumInstance.GetTimeUntilCap();
      if (currentTimeUntilMuseumCap > maxTimeUntilMuseumCap)
      {
        maxTimeUntilMuseumCap = currentTimeUntilMuseumCap;
        closestMuseumCapNotification = museumInstance.GetFragmentCapNotification();
      }
    }

    if (closestMuseumCapNotification != null)
      LocalNotificationService.Instance.ScheduleNotification(closestMuseumCapNotification);
  }

  /// <summary>
  /// Queues the peace treaty notification when the status model provides one, and adds a shield
  /// widget timer 15 minutes after its fire date.
  /// </summary>
  private void SchedulePeaceTreatyLocalNotifications()
  {
    PlayerStatusModel playerStatusModel = Main.GetInstance().player.GetPlayerStatusModel();

    if (playerStatusModel != null)
    {
      LocalNotif peaceTreatyClosedNotification = playerStatusModel.GetPeaceTreatyLocalNotification();
      if (peaceTreatyClosedNotification != null)
      {
        LocalNotificationService.Instance.ScheduleNotification(peaceTreatyClosedNotification);
        AddWidgetTimer(TagEnum.notif_shield, peaceTreatyClosedNotification.fireDate.AddMinutes(15));
      }
    }
  }

  /// <summary>
  /// Runs only while CTW events are enabled, no CTW event is active, and the player meets the CTW
  /// manager's age requirement.
  /// </summary>
  private void ScheduleCTWNotifications()
  {
    if (!GlobalVars.CTW_EVENTS_ENABLED)
      return;

    if (!GlobalVars.CTW_EVENT_ACTIVE)
    {
      CTWEventMgr ctwEventMgr = Main.GetInstance().campaignMgr.GetCTWEventMgr();
      if (ctwEventMgr != null)
      {
        if (ctwEventMgr.DoesPlayerMeetAgeRequirement(Main.GetInstance().pm))
        {
          LocalNotif ctwNotification = ctwEventMgr.GetCTWNotification();

          // Current game time as a DateTime, Main.getTime() seconds after Main.epochStart.
          // Notifications that are not later than this are not scheduled.
          DateTime currentTime = Main.epochStart.AddSeconds(Main.getTime());
          if (ctwNotification != null && ctwNotification.fireDate > currentTime)
            LocalNotificationService.Instance.ScheduleNotification(ctwNotification);
        }
      }
    }
  }

  /// <summary>
  /// This evaluates event configuration and schedules notifications for the player if necessary.
  /// Only notifications whose fire date is still in the future are scheduled.
  /// </summary>
  private void ScheduleEventSystemNotifications()
  {
    if (!GlobalVars.EventSystemEnabled)
      return;

    // If no event detail is available then no notifications
    if (GlobalVars.EventSystemHash != "0" &&
        GlobalVars.EventDetailHash != "0" &&
        WinMgr.GetInstance().IsEventWinReady())
    {
      // Reached only when neither hash is "0" and the event window is ready. Each fire date here
      // is compared with Main.getUnwarpedTime(), whereas the CTW check uses Main.getTime().
      LocalNotif notification = QuestMgr.instance.GetEventStartNotification();
      if (notification != null && notification.fireDate > Main.epochStart.AddSeconds(Main.getUnwarpedTime()) )
      {
        LocalNotificationService.Instance.ScheduleNotification(notification);
      }
      if (Main.gameConfig.eventConfig != null)
      {
        notification = QuestMgr.instance.GetEventProgressNotification();
        Quest q = QuestMgr.instance.GetEventQuest(TagEnum.event_main);
        if (q != null) {
          // Picks the sub-quest after the main quest's current amount, clamped to 1..5. An amount
          // of 0 gives event_quest1, 2 gives event_quest3, and 7 stays at event_quest5.
          Quest subQuest = QuestMgr.instance.GetEventQuest(Tag.GetTagFromString("event_quest" + Mathf.Clamp(q.GetCurrentAmount()+1, 1, 5)));
          if (subQuest != null) {
            // The progress push needs a fire date that is in the future and before the event
            // config's endDate. The sub-quest must also be unfinished, with progress of at least
            // 15% of its goal after truncation: a goal of 200 needs 30, and a goal of 10 needs 1.
            if (notification != null && notification.fireDate > Main.epochStart.AddSeconds(Main.getUnwarpedTime()) &&
                notification.fireDate < Main.gameConfig.eventConfig.endDate &&
                !subQuest.IsComplete() && subQuest.GetCurrentAmount() >= (int)(0.15f * subQuest.GetAppropriateGoalAmount()))
            {
              LocalNotificationService.Instance.ScheduleNotification(notification);
            }
          }
          else {
            DBG.Log("Unable to schedule event progress notification due to null event quest " + Mathf.Clamp(q.GetCurrentAmount()+1, 1, 5), DBG.LogSeverity.WARN);
          }
        }
        else {
          DBG.Log("Unable to schedule event progress notification due to null event main quest", DBG.LogSeverity.WARN);
        }
      }

      // The reward-claim, end and pre-reward-end notifications are each queued on their own
      // whenever their fire date is still ahead.
      notification = QuestMgr.instance.GetEventRewardClaimNotification();
      if (notification != null && notification.fireDate > Main.epochStart.AddSeconds(Main.getUnwarpedTime()))
      {
        LocalNotificationService.Instance.ScheduleNotification(notification);
      }
      notification = QuestMgr.instance.GetEventEndNotification();
      if (notification != null && notification.fireDate > Main.epochStart.AddSeconds(Main.getUnwarpedTime()))
      {
        LocalNotificationService.Instance.ScheduleNotification(notification);
      }

      notification = QuestMgr.instance.GetEventPreRewardEndNotification();
      if (notification != null && notification.fireDate > Main.epochStart.AddSeconds(Main.getUnwarpedTime()))
      {
        LocalNotificationService.Instance.ScheduleNotification(notification);
      }

    }
  }

  /// <summary>
  /// Queues the league boat notification whenever LeagueMgr returns one. No time cutoff applies.
  /// </summary>
  public void ScheduleLeagueNotifications()
  {
    LocalNotif notification = LeagueMgr.instance.GetLeagueBoatLocalNotification();
    if (notification != null) {
      LocalNotificationService.Instance.ScheduleNotification(notification);
    }
  }

  /// <summary>
  /// Schedules one notification, for the gift that expires soonest among those expiring more than
  /// two hours from now.
  /// </summary>
  public void ScheduleAllianceGiftExpirationNotifications()
  {
    Player player = Main.GetInstance().player;
    if (player != null) {
      List<AllianceGiftData> allianceGifts = player.GetAllianceGifts();
      if (allianceGifts != null) {
        AllianceGiftData recentlyExpiredGift = null;
        foreach (AllianceGiftData entry in allianceGifts) {
          //Only want to schedule notifications for gifts that are at least 2 hours away            
          if (entry.expireTime > Main.getUnwarpedTime() + Consts.SECONDS_PER_HOUR * 2) {
            // Keeps the earliest expiry seen so far. On equal times the first gift stays.
            if (recentlyExpiredGift == null || recentlyExpiredGift.expireTime > entry.expireTime) {
              recentlyExpiredGift = entry;
            }
          }
        }
        if (recentlyExpiredGift != null) {
          LocalNotif notification = recentlyExpiredGift.GetAllianceGiftExpirationNotification();
          if (notification != null) {
            LocalNotificationService.Instance.ScheduleNotification(notification);
          }
        }
      }
    }
  }

  /// <summary>
  /// Needs a plan-day start time above eight hours (28800 s), a world-war dot for the player, a
  /// player age of at least 6 and an embassy. Then it queues either a repair push, when the embassy
  /// age is below 1, or a form-coalition push when slots are free. In both cases dayStartTime is
  /// used as the seconds until the push fires.
  /// </summary>
  public void ScheduleCoalitionNotifs()
  {
    Player player = Main.GetInstance().player;
    if (player != null)
    {
      WorldWarDotData playerDot = Main.GetInstance().worldWarMgr.GetDot(Main.GetInstance().pm.id.id);
      double dayStartTime = Main.GetInstance().worldWarMgr.GetPlanDayStartTime();
      double pushDelay = 8 * 60 * 60;
      if (dayStartTime > pushDelay && playerDot != null)
      {
        EntityController embassyInstance = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
        if (Main.GetInstance().pm.GetAge() >= 6 && embassyInstance != null)
        {
          //if embassy is damaged, schedule repair notification instead of form coalition notification
          if (embassyInstance.GetAge() < 1)
          {
            ScheduleRepairCoalitions(dayStartTime);
          }
          else if (embassyInstance.GetAge() > 0)
          {
            int numActiveCoalitions = playerDot.GetActiveCoalitions().Count;
            int maxCoalitions = embassyInstance.GetMaxStats().Get ( TagEnum.COALITIONS );
            // Free slots are the embassy's COALITIONS stat minus the player's active coalitions.
            // With 3 allowed and 2 active, 1 slot is free and the push is scheduled. With 0 or
            // fewer, nothing is scheduled.
            int availableCoalitionSlots = maxCoalitions - numActiveCoalitions;


            if(availableCoalitionSlots > 0)
            {
              ScheduleFormCoalitions(dayStartTime);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Builds a notification that fires timeRemaining seconds after the current UTC time. It uses the
  /// shared upgrade title and the embassy repair body, both localized through miscMessagesMgr.
  /// </summary>
  public void ScheduleRepairCoalitions(double timeRemaining)
  {
    LocalNotif embassyRepairNotification = LocalNotificationFactory.Instance.CreateNotification(  Main.GetInstance().miscMessagesMgr.GetWithLoc ("notification_upgrade_title"),
                                                                                                  Main.GetInstance().miscMessagesMgr.GetWithLoc ("notification_repair_embassy_body"),
                                                                                                  timeRemaining);
    if (embassyRepairNotification != null)
    {
      LocalNotificationService.Instance.ScheduleNotification(embassyRepairNotification);
    }
  }

  /// <summary>
  /// Same as the repair version, but with the form-coalitions body.
  /// </summary>
  public void ScheduleFormCoalitions(double timeRemaining)
  {
    LocalNotif formCoalsNotification = LocalNotificationFactory.Instance.CreateNotification(  Main.GetInstance().miscMessagesMgr.GetWithLoc ("notification_upgrade_title"),
                                                                                              Main.GetInstance().miscMessagesMgr.GetWithLoc ("notification_form_coalitions_body"),
                                                                                              timeRemaining);
    if (formCoalsNotification != null)
    {
      LocalNotificationService.Instance.ScheduleNotification(formCoalsNotification);
    }
  }


  public void ClearWidgetTimers ()
  {
  }

  private void InitializeWidgetNotificationDictionary()
  {
  }

  public void AddWidgetTimer(TagEnum key, DateTime finishTime, string name="", bool initialBuild=false )
  {
  }

  public void RegisterWidgetTimers()
  {
  }

  public void RegisterWidgetPlayButton ()
  {
  }
   
}
