/*
 * Turns artifacts into currencies once the server confirms the breakdown: each one is paid out,
 * removed from the inventory and logged. Payouts go through RewardBreakdown, which caps each
 * currency.
 */
using System;

partial class MuseumData
{
	public void BreakdownArtifact(System.Collections.Generic.List<Artifact> artifacts, Action onComplete)
	{
		Main.GetInstance().GetServer().BreakDownArtifact(artifacts, delegate(bool success)
		{
			if (success)
			{
                // A batch of two or more counts as a multiple breakdown. The same flag is passed
                // to every per-artifact event.
                bool multipleBreakdown = artifacts.Count > 1;
				if (multipleBreakdown)
				{
                    Analytics.GetEvent<MuseumActionEvent>(null).BreakDownMultiple(artifacts.Count);
				}

				for (int i = 0; i < artifacts.Count; i++)
				{
				    var artifact = artifacts[i];
                    if (artifact.category == ArtifactCategory.LEGENDARY)
                    {
                        HandleBreakdownLegendary(artifacts[i]);
                    }
                    else
                    {
                        HandleBreakdownNonLegendary(artifacts[i]);
                    }

                    Analytics.GetEvent<MuseumActionEvent>(null).BreakDown(artifact, multipleBreakdown);
                }
			}
			
	        // This runs on failure too, so the callback alone does not show whether anything was
	        // removed.
	        if (onComplete != null)
	        {
                onComplete();
	        }
		});
	}
    
    #region Breakdown functions

    private void HandleBreakdownNonLegendary(Artifact artifact)
    {
        // A non-legendary artifact gives fragments equal to its renown, plus level-up currency
        // from its modified worth.
        RewardBreakdown(artifact.renown, TagEnum.MYSTERIOUS_FRAGMENT);

        int worth = Util.GetModifiedArtifactBlueprintWorth(artifact.worth);
        RewardBreakdown(worth, TagEnum.ARTIFACT_LEVELUP1);

        RemoveArtifactFromInventory(artifact);
    }

    private void HandleBreakdownLegendary(Artifact artifact)
    {
        var keyValuePairs = artifact.LegendaryBreakdownPayout();

        foreach (var keyValue in keyValuePairs)
        {
            RewardBreakdown(keyValue.Value, keyValue.Key);
        }

        RemoveArtifactFromInventory(artifact);
    }

    private void RewardBreakdown(int amountToAdd, TagEnum currencyTag)
    {
        // Clamps the amount to the room left under the overflow limit. With a limit of 1000, 950
        // held and 100 to add, only 50 is added. Nothing is added once the holding reaches the
        // limit.
        int availableToAdd = GlobalVars.CurrencyOverflowLimit - Main.GetInstance().pm.sm.GetCurrency(currencyTag);
        if (amountToAdd > availableToAdd)
        {
            amountToAdd = availableToAdd;
        }

        if (amountToAdd > 0)
        {
            Main.GetInstance().pm.sm.SimAdd(currencyTag, amountToAdd);
        }
    }

    #endregion
}
