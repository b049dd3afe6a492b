using System;

/// <summary>
/// While one of these is alive (a using block), saves of the player state are held back; the
/// last one to be disposed makes the one save that was asked for in the meantime.
/// Main.SavePlayerState asks IsDeferring first and, if so, calls RequestSave instead of saving.
/// </summary>
public class DeferSavePlayerStateObject : IDisposable
{
	private static int s_depth;
	private static bool s_savePending;
	private bool m_disposed;

	public DeferSavePlayerStateObject()
	{
		s_depth++;
	}

	public static bool IsDeferring
	{
		get { return s_depth > 0; }
	}

	public static void RequestSave()
	{
		s_savePending = true;
	}

	public void Dispose()
	{
		if (m_disposed)
		{
			return;
		}
		m_disposed = true;
		s_depth--;
		if (s_depth == 0 && s_savePending)
		{
			s_savePending = false;
			Main.GetInstance().SavePlayerState();
		}
	}
}
