/*
 * Enum codes for ad impression failures; value 7 is skipped, so later members are 8 to 10.
 */
namespace ChartboostSDK {
public enum CBImpressionError {
    Internal,
    InternetUnavailable,
    TooManyConnections,
    WrongOrientation,
    FirstSessionInterstitialsDisabled,
    NetworkFailure,
    NoAdFound,
    ImpressionAlreadyVisible =8,
    NoHostActivity,
    UserCancellation

}

}
