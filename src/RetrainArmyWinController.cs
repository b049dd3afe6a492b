using UnityEngine;

/// <summary>
/// Offers to rebuild the army lost in the last battle at once. Any resources the player lacks
/// are paid in crowns; retraining closes the window.
/// </summary>
public class RetrainArmyWinController : MonoBehaviour
{
	/// <summary>
	/// Coefficients for the fuzzed costs the retrain tallies.
	/// </summary>
	public static FuzzingCoefficients retrainCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 2913476501,
		xor2 = 1475302887
	};

	public UILabel titleLabel;
	public UILabel bodyLabel;
	public GameObject closeButton;
	public GameObject retrainButton;
	public UILabel retrainButtonLabel;

	public void Init()
	{
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("retrain_army_title");
		bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("retrain_army_body");
		retrainButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("retrain_army_button");

		UIEventListener.Get(retrainButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("retrain_army_confirm");
			Util.InstantRetrainAll(Main.GetInstance().pm);
		};
	}
}
