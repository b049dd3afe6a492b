/// <summary>
/// Audio curve choice: none, linear or exponential, with None as 0.
/// </summary>
public enum AudioCurve
{
    None,
    Linear,
    Exponential
}
