/// <summary>
/// Delegate type that takes no arguments and returns a yes-or-no answer.
/// </summary>
public delegate bool CanDoDelegate();
