/*
 * Holds GameObject references in public fields of a MonoBehaviour, so Unity serializes them and
 * they are set by assigning assets to the component in the Inspector. No method is defined here,
 * and other code reads the fields directly from an instance of this component. A field left
 * unassigned is null to any reader, so each reference must be wired up in the scene or prefab
 * before code uses it.
 */
using UnityEngine;

public class UIPrefabFactory : MonoBehaviour
{
    public GameObject healthBar;
    public GameObject ammoBar;
    public GameObject progressBar;
    public GameObject progressBarTroops;
    public GameObject progressBarDefenders;
    public GameObject progressBarWonder;
    public GameObject progressBarCooldown;
    public GameObject progressBarResearch;
    public GameObject progressBarUniversity;
    public GameObject progressBarExpedition;
    public GameObject progressBarHire;
    public GameObject bubbleText;
    public GameObject troopTarget;
    public GameObject collectiblePopWin;
    public GameObject selectedInfoWin;
    public GameObject roadBuffIndicator;
    public GameObject confirmationPlacement;
    public GameObject goldGuitarPick;
    public GameObject foodGuitarPick;
    public GameObject oilGuitarPick;
    public GameObject battleGuitarPick;
    public GameObject treasureGuitarPick;
    public GameObject colosseumGuitarPick;
    public GameObject brandenburgGuitarPick;
    public GameObject terracottaGuitarPick;
    public GameObject ageGuitarPick;
    public GameObject clearGuitarPick;
    public GameObject FTUEGuitarPick;
    public GameObject armoryGuitarPick;
    public GameObject universityGuitarPick;
    public GameObject libraryGuitarPick;
    public GameObject emissaryGuitarPick;
    public GameObject boatGuitarPick;
    public GameObject mercenaryGuitarPick;
    public GameObject generalLevel;
    public GameObject generalLevelGuitarPick;
    public GameObject vaultGuitarPick;
    public GameObject rearmTrapGuitarPick;
    public GameObject ninjaCampGuitarPick;
    public GameObject diamondMineGuitarPick;
    /// <summary>
    /// WarLootGuitarPick and warLootGuitarPick differ only in the case of their first letter. They
    /// are two separate fields, each needs its own assignment, and readers must use the exact
    /// spelling.
    /// </summary>
    public GameObject WarLootGuitarPick;
    public GameObject GiftGuitarPick;
    public GameObject GenghisGuitarPick;
    public GameObject JoanGuitarPick;
    public GameObject VoltigeurGuitarPick;
    public GameObject expeditionGuitarPick;
    public GameObject ZuluGuitarPick;
    public GameObject NightWitchGuitarPick;
    public GameObject assignedGeneral;
    public GameObject deployTimer;
	public GameObject lootGuitarPick;
    public GameObject hourglassGuitarPick;
    public GameObject mysteriousFragmentGuitarPick;
    public GameObject museumArtifactGuitarPick;
    public GameObject crownGuitarPick;
    public GameObject buildingSpinner;
    public GameObject newCrownPassGuitarPick;
    public GameObject marcoPoloGuitarPick;
    public GameObject treasurePassGuitarPick;
    public GameObject videoGuitarPick;
    public GameObject speedUpGuitarPick;
    public GameObject rubiesGuitarPick;
    public GameObject satellitesGuitarPick;
    public GameObject lotusTempleGuitarPick;
    public GameObject warLootGuitarPick;
}
