using System.Collections.Generic;

public partial class ClientModel {

	/// <summary>
	/// Returns the troop level, raised by the donation perk when the config maps the perk to a
	/// higher level; never below the troop's own level.
	/// </summary>
	public int GetDonateLevel(TagEnum troopType) {
		int donateUpgrade = GetTotalStat(TagEnum.alliance_perk_donation_upgrade);
		int normalLevel = GetTroopLevel(troopType);
		if (donateUpgrade > 0 && Main.gameConfig.troopAges.ContainsKey(troopType)) {
			Dictionary<int, int> upgrades = Main.gameConfig.troopAges[troopType];
			// An exact perk match uses that level directly.
			if (upgrades.ContainsKey(donateUpgrade)) {
				int donateLevel = upgrades[donateUpgrade];
				if (donateLevel > 0 && donateLevel > normalLevel) {
					normalLevel = donateLevel;
				}
			}
			else {
				// Find the max provided level.
				int maxProvidedLevel = 0;
				foreach (int upgradeLevel in upgrades.Keys) {
					if (upgradeLevel > maxProvidedLevel) {
						maxProvidedLevel = upgradeLevel;
					}
				}
				// A perk above every configured key uses the highest key's level, e.g. keys 1 and
				// 3 with perk 5 use key 3. A perk that falls between keys gives no boost.
				if (donateUpgrade > maxProvidedLevel) {
					// We have exceeded the max level given, so grant max level ignoring donation upgrades.
					int donateLevel = upgrades[maxProvidedLevel];
					if (donateLevel > 0 && donateLevel > normalLevel) {
						normalLevel = donateLevel;
					}
				}

			}
		}
		return normalLevel;
	}

	/// <summary>
	/// These coefficients are shared by other code, so changing any value alters how stored values
	/// are encoded and decoded.
	/// </summary>
	private static FuzzingCoefficients serverCrownCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 4197233315,
		xor2 = 600678164
	};

	private static FuzzingCoefficients serverStarterCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 4197233315,
		xor2 = 600678164
	};

	public static FuzzingCoefficients amountCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 882503663,
		xor2 = 3544255921
	};

	public static FuzzingCoefficients spellCountCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 3096770492,
		xor2 = 2610937087
	};

	public static FuzzingCoefficients spellLevelCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 842641608,
		xor2 = 1201871419
	};

	public static FuzzingCoefficients cmCoef = new FuzzingCoefficients () {
        random = 123456789,
		xor1 = 2714890842,
		xor2 = 2267776551
	};
}
