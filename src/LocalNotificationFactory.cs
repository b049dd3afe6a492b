/*
 * Builds LocalNotif objects with the title in alertAction, the body in alertBody and a badge
 * number of 1. One overload sets the fire date deltaTime seconds after the current UTC time, and
 * the other uses the given DateTime unchanged. Instance creates one shared factory on first use.
 */
using UnityEngine;
using System;

public class LocalNotificationFactory
{
  private static LocalNotificationFactory s_instance = null;

  //attempt to ensure singleton classes
  private LocalNotificationFactory () 
  {
  }

  public static LocalNotificationFactory Instance
  {
    get
    {
      if (s_instance == null)
        s_instance = new LocalNotificationFactory();
      
      return s_instance;
    }
  }
  
  public LocalNotif CreateNotification( string title, string body, double deltaTime )
  {
    // A deltaTime of 3600 gives a fire date one hour after DateTime.UtcNow.
    return new LocalNotif() 
    { 
      alertAction = title, 
      alertBody = body, 
      fireDate = DateTime.UtcNow.Add(TimeSpan.FromSeconds(deltaTime)), 
      applicationIconBadgeNumber = 1,
    };
  }

  public LocalNotif CreateNotification ( string title, string body, System.DateTime dateTime)
  {
    return new LocalNotif()
    {
      alertAction = title,
      alertBody = body,
      fireDate = dateTime,
      applicationIconBadgeNumber = 1,
    };
  }
}
