/// <summary>
/// The debug terminal of a debug interrupt: a tap opens it, and the typed command runs here.
/// Commands: "god" toggles god mode, "reset" restarts the game, "resume" ends the interrupt.
/// </summary>
public class TerminalHelper
{
	public void OpenTerminal()
	{
		DBG.Log("terminal open", DBG.LogSeverity.INFO, DBG.Category.System);
	}

	public void ExecuteTerminalCommand(string command)
	{
		Main main = Main.GetInstance();
		main.isWaitingTerminalCommand = false;
		switch ((command ?? string.Empty).Trim().ToLowerInvariant())
		{
		case "god":
			Main.godMode = !Main.godMode;
			DBG.Log("god mode " + (Main.godMode ? "on" : "off"), DBG.LogSeverity.INFO, DBG.Category.System);
			break;
		case "reset":
			main.isInDebugInterrupt = false;
			main.SoftReset();
			break;
		case "resume":
			main.isInDebugInterrupt = false;
			break;
		default:
			DBG.Log("unknown terminal command: " + command, DBG.LogSeverity.WARN, DBG.Category.System);
			break;
		}
	}
}
