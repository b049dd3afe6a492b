/*
 * Disposable scope structs measure either elapsed time or the change in managed memory between
 * construction and Dispose, then report the difference through Dbat.LogStat, as in a using block.
 * Dbat is a static API for initialising, connecting, updating, tagging sessions, logging events
 * and stats, filtering them by name, and registering handlers whose delegate types it declares.
 */
using UnityEngine;
using System;
using System.Security;
using ElreVel.Dbat.Core;

namespace ElreVel.Dbat.Game
{
  /// <summary>
  /// As a struct, default(DbatLogStatDurationOfScope&lt;T&gt;) skips the constructors, leaving
  /// scalar 0 and statName null, so disposing it logs a zero duration under a null name.
  /// </summary>
  public struct DbatLogStatDurationOfScope<T>: IDisposable where T : struct
  {
    private string statName;
    private double before;
    private double scalar;
    public DbatLogStatDurationOfScope(string name)
    {
      statName = name;
      before = Dbat.GetTimeSinceInit();
      scalar = 1.0;
    }
    /// <summary>
    /// scalar multiplies the raw difference; for example 1000.0 turns a delta of 0.25 into 250
    /// before conversion.
    /// </summary>
    public DbatLogStatDurationOfScope(string name, double scalar)
    {
      statName = name;
      before = Dbat.GetTimeSinceInit();
      this.scalar = scalar;
    }
    public void Dispose()
    {
      double after = Dbat.GetTimeSinceInit();
      double delta = (after - before) * scalar;
      // Convert.ChangeType rounds to integral types, so 2.5 becomes 2 for Int32, and it throws
      // inside Dispose for an out-of-range value or an unconvertible T.
      T duration = (T) System.Convert.ChangeType(delta, typeof(T));
      Dbat.LogStat<T>(statName, duration);
    }
  }

  public struct DbatLogStatMemoryOfScope<T>: IDisposable where T: struct
  {
    private string statName;
    private long before;
    public DbatLogStatMemoryOfScope(string name)
    {
      statName = name;
      // Passing false reads the heap total without forcing a collection, so a collection inside
      // the scope can make the delta negative.
      before = GC.GetTotalMemory(false);
    }
    public void Dispose()
    {
      long after = GC.GetTotalMemory(false);
      long delta = after - before;
      // A negative delta throws OverflowException when T is unsigned.
      T memory = (T) System.Convert.ChangeType(delta, typeof(T));
      Dbat.LogStat<T>(statName, memory);
    }
  }

  public class Dbat
  {
    public delegate void AMNewTestRunIdHandler(Int32 testRunId, Int32 amPlanId);
    public delegate void AMTestCaseIdHandler(Int32 trTestCaseId, Int64 amTestCaseId, Int32 amTestPlanId);
    public delegate void ActionHandler(ActionId id, ActionArguments arguments);
    public delegate void ErrorHandler(string message);
    public delegate void SessionIDUpdateHandler(string sessionId);
    public delegate string TimeProvider();
    public static void Init(ClientSpec clientSpec, ProductSpec productSpec,
        ErrorHandler errorHandler, TimeProvider provider = null)
    {
    }

    public static void Connect(string address, Int32 port)
    {
    }

    public static void Disconnect()
    {
    }

    public static bool IsConnected()
    {
      return false;
    }

    public static void Update(Int32 timeSteps)
    {
    }

    public static void Flush()
    {
    }

    public static void FlushEventsAndStats()
    {
    }

    public static void UpdatePrimary(double primaryTime)
    {
    }

    public static void UpdateSecondary(double secondaryTime)
    {
    }

    public static void AddSessionTag(string tag)
    {
    }

    public static void RemoveSessionTag(string tag)
    {
    }

    public static void SetSessionTimeToLive(Int32 seconds)
    {
    }

    public static string GetSessionID()
    {
      return String.Empty;
    }

    public static void LogEvent(string eventName, params object[] nameValuePairs)
    {
    }

	/// <summary>
	/// Both scope structs call this from Dispose with the value Convert.ChangeType produced.
	/// </summary>
	public static void LogStat<T>(string statName, T value) where T : struct
    {
    }

    public static void SendActionResponse(ActionId id, params object[] nameValuePairs)
    {
    }

	public static void RegisterActionHandler(string actionName,
        ActionHandler handler)
    {
    }

    /// <summary>
    /// Both duration scopes read this clock once at construction and once at disposal.
    /// </summary>
    public static double GetTimeSinceInit()
    {
      return 0;
    }

    public static void RegisterSessionUpdateCallback(SessionIDUpdateHandler handler)
    {
    }

    public static void RegisterTestRunIdReceivedCallback(AMNewTestRunIdHandler handler)
    {
    }

    public static void RegisterTestCaseIdReceivedCallback(AMTestCaseIdHandler handler)
    {
    }

    public static void SetFilterOutStatEnabled(string statName, bool enabled)
    {
    }

    public static void SetFilterOutEventEnabled(string eventName, bool enabled)
    {
    }
    public static bool IsStatFilteredOut(string statName)
    {
      return false;
    }

    public static bool IsEventFilteredOut(string eventName)
    {
      return false;
    }
  }
}
