/// <summary>
/// Holds whether an automated function succeeded, together with a retry count.
/// </summary>
public struct AutomationFunctionResult
{
	public bool m_success;

	public int m_retries;
}
