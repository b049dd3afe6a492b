using UnityEngine;

/// <summary>
/// The vault window: the resources kept safe from raids.
/// </summary>
public class VaultWinController : PopupWinController
{
	/// <summary>
	/// The text is set on every open, so it shows the current state.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("vault_title");
	}
}
