using UnityEngine;

/// <summary>
/// Editor window for laying out a world.
/// </summary>
public class WorldEditorWinController : PopupWinController
{
	/// <summary>
	/// The text is set on every open, so it shows the current state.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_editor_title");
	}
}
