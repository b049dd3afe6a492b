/*
 * Collects local notifications for a scheduling pass and hands them to CALLALIONotifications.
 * ScheduleNotification stores each one in a map keyed by the seconds until it fires.
 * FinalizeNotifications sends them earliest first, keeps the ids returned for them, and writes
 * those ids to a text file joined by '&'. InvalidateAllNotifications reads that file back, cancels
 * each id, and empties both the id list and the pending map.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class LocalNotificationService
{
  const string fileName = "notificationIds.txt";
  private static LocalNotificationService s_instance = null;
  /// <summary>
  /// Ids of sent notifications, as strings in send order. They are only removed by
  /// CancelNotifications or replaced by LoadNotificationIds.
  /// </summary>
  private List<string> notificationIdList = new List<string>();
  private string notificationsFilePath { get; set; }

  /// <summary>
  /// Notifications waiting to be sent, keyed by the seconds from scheduling time until their fire
  /// date.
  /// </summary>
  private Dictionary<double, LocalNotif> m_androidNotifications = new Dictionary<double, LocalNotif>();

  //attempt to ensure singleton classes
  private LocalNotificationService ()
  {
    // The id file lives at Application.persistentDataPath/notificationIds.txt.
    notificationsFilePath = Application.persistentDataPath + "/" + fileName;
  }

  public static LocalNotificationService Instance
  {
    get
    {
      if (s_instance == null)
        s_instance = new LocalNotificationService();
      
      return s_instance;
    }
  }

  public void ScheduleNotification(LocalNotif notification)
  {
    // The key is the seconds between the fire date and now, both in UTC, so a date already past
    // gives a negative key. A later notification with exactly the same key is dropped with a
    // warning.
    double timeToFireAtSeconds = (notification.fireDate.ToUniversalTime() - DateTime.Now.ToUniversalTime()).TotalSeconds;

    if ( m_androidNotifications.ContainsKey(timeToFireAtSeconds) )
    {
      DBG.Log("tried to schedule a notification with a duplicate time", DBG.LogSeverity.WARN);
      return;
    }
    m_androidNotifications.Add(timeToFireAtSeconds, notification); 
  }
  
  public void InvalidateAllNotifications()
  {
    LoadNotificationIds();
    CancelNotifications();
  }

  public void FinalizeNotifications ()
  {
    string notificationMessage = string.Empty;
    List<double> alarmTiming = new List<double>(m_androidNotifications.Keys);
    // Sorting the keys makes the send order earliest first.
    alarmTiming.Sort();

    int notificationCount = 0;
    foreach ( double time in alarmTiming )
    {
      // The cast truncates toward zero, so 3599.7 s becomes 3599.
      int requestedFireTime = (int)time;
      LocalNotif notification = m_androidNotifications[time];
      // The message grows with each send. With bodies A, B and C at 120, 3600 and 7200 s, the
      // first send carries A with number 1, the second A and B on two lines with number 2, and the
      // third all three with number 3.
      if ( notificationCount > 0 ) notificationMessage += "\n";
      notificationMessage += notification.alertBody;
      notificationCount++;
      SendAndroidNotification(requestedFireTime, notification, notificationMessage, notificationCount);
    }
    // Writes every id in the list, including ones from earlier sends that were never cancelled.
    // The pending map is not cleared here.
    Instance.SaveNotificationIds();
  }

  private void SendAndroidNotification (int secondsFromNow, LocalNotif notification, string bigMessage, int number)
  {
    int notificationId = CALLALIONotifications.scheduleNotification( secondsFromNow, notification.alertAction, 
                                                      notification.alertBody, notification.alertAction,
                                                      bigMessage, number);
    notificationIdList.Add( notificationId.ToString() );
  }

  public void SaveNotificationIds()
  {
    // File.CreateText replaces any earlier file. An empty list writes an empty line, which
    // LoadNotificationIds reads as no ids.
    string ids = String.Join("&", notificationIdList.ToArray());
    StreamWriter writer = File.CreateText(notificationsFilePath);
    if (writer != null)
    {
      writer.WriteLine(ids);
      writer.Close();
    }
  }

  private void LoadNotificationIds()
  {
 
    if(notificationIdList == null)
      notificationIdList = new List<string>();
      
    notificationIdList.Clear();

    if (!File.Exists(notificationsFilePath))
    {
      return;
    }
    try
    {
      StreamReader file = new StreamReader(notificationsFilePath);
      // Only the first line is read, which is the single line SaveNotificationIds writes.
      string ids = file.ReadLine();
      file.Close();
      if (ids != null && ids.Length > 0)
      {
        //check if this is same android notification or updated one
        string[] strIds = ids.Split('&');

        for (int i = 0; i < strIds.Length; i++)
          notificationIdList.Add(strIds[i]);
      }
    }
    catch (Exception e)
    {
      // A read failure is logged, and the list keeps whatever was added before the failure.
      DBG.Log(e.ToString(), DBG.LogSeverity.ERROR);
    }
  }

  private void CancelNotifications()
  {
    int notificationCount = notificationIdList.Count;

    for (int i = 0; i < notificationCount; i++)
    {
        int notificationId;
        // Entries that do not parse as integers are skipped.
        if (Int32.TryParse(notificationIdList[i], out notificationId))
        {
          CALLALIONotifications.cancelNotification(notificationId);
        }

    }

    // After cancelling, the saved file is rewritten empty and the queued notifications are
    // dropped, so the next pass starts from nothing.
    notificationIdList.Clear();
    SaveNotificationIds();
    m_androidNotifications.Clear();
  }

  public void SetNotificationBadgeNumbers()
  {
  }
}
