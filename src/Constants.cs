using UnityEngine;

/// <summary>
/// Use this class to put all your hard coded strings and values, for example: job title names, time and unit conversions like seconds to milliseconds.
/// This makes the code more readable and controls all values which can be changed in a single file.
/// </summary>
public class Constants
{
    // Unit conversions
    public const float SECONDS_TO_MINUTES = 1f / 60f;
    public const float SECONDS_TO_HOURS = 1f / 3600f;
    /// <summary>
    /// Literal reciprocals rounded to about seven digits: 1 / 86400 for days and 1 / 604800 for
    /// weeks, so a day of seconds gives roughly 1.0 rather than exactly 1.
    /// </summary>
    public const float SECONDS_TO_DAYS = 1.157407e-05f;
    public const float SECONDS_TO_WEEKS = 1.65343e-06f;
    public const float MINUTES_TO_HOURS = 1f / 60f;
    public const int MINUTES_TO_SECONDS = 60;
    public const int HOURS_TO_SECONDS = 3600;
    public const int DAYS_TO_SECONDS = 86400;
    public const int WEEKS_TO_SECONDS = 604800;
    /// <summary>
    /// Multiples of WEEKS_TO_SECONDS, e.g. two weeks is 2 * 604800 = 1209600 seconds.
    /// </summary>
    public const int TWO_WEEKS_TO_SECONDS = 1209600;
    public const int THREE_WEEKS_TO_SECONDS = 1814400;
    public const int FOUR_WEEKS_TO_SECONDS = 2419200;
 }
