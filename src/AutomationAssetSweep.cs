/*
 * Spawns entities for combinations of asset type, nation, level, display action and facing
 * direction into a test world, and records which combinations throw. RunAssetSweep loads the
 * world, fills the static position grid and permutation list, then runs Start as a coroutine on
 * Main. Start places one entity per grid cell and destroys the whole batch once all 100 cells are
 * used. It groups creation and display-change exceptions by their message and stack trace. When
 * the list is exhausted, EndSweep writes both groups to a text file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AutomationAssetSweep : MonoBehaviour 
{
	//region automation
	struct Permutation 
	{
		public TagEnum assetType;
		public Vector3 direction;
		public TagEnum action;
		public TagEnum nation;
		public int level;
		public EntityController ec;
		
		/// <summary>
		/// The entity field starts null.
		/// </summary>
		public Permutation(TagEnum type, Vector3 directionVector, TagEnum displayAction, TagEnum nationToUse, int unitLevel)
		{
			assetType = type;
			direction = directionVector;
			action = displayAction;
			nation = nationToUse;
			level = unitLevel;
			ec = null;
		}
	}
	
	/// <summary>
	/// Each of these vectors is set on isobody.direction, so every asset, nation, level and action
	/// combination yields eight permutations.
	/// </summary>
	private static List<Vector3> m_directions = new List<Vector3>()
	{
		new Vector3(0.15f, 0.15f),
		new Vector3(0, 0),
		new Vector3(1, -1),
		new Vector3(0.15f, -1),
		new Vector3(-0.15f, -0.15f),
		new Vector3(-1, -0.15f),
		new Vector3(-1, 1),
		new Vector3(-0.15f, 1),
    };
	
	/// <summary>
	/// DEFAULT stands for no nation: Start then leaves the new PlayerModel's nation as the
	/// constructor sets it.
	/// </summary>
	private static List<TagEnum> m_nations = new List<TagEnum>()
	{
		TagEnum.CHINA,
		TagEnum.ENGLAND,
		TagEnum.FRANCE,
		TagEnum.GERMANY,
		TagEnum.GREECE,
		TagEnum.JAPAN,
		TagEnum.ROME,
		TagEnum.KOREA,
		TagEnum.DEFAULT,
    };
	
	private static List<int> levels = new List<int>()
    {
        1, 2, 3, 4, 5, 6, 7 //Make sure to update XMAX and XMIN as needed to capture all assets in tiles (since they can be rotated.
    };
	
	/// <summary>
	/// Filled by BuildPositionsList; Start puts the entity of batch slot count at positions[count].
	/// </summary>
	private static List<Vector3> positions = new List<Vector3>();
	
	/// <summary>
	/// Filled by the Prepare methods and cleared when Start finishes. Action and direction are
	/// always the innermost loops, so all entries for one asset, nation and level sit next to each
	/// other, which the skip rule in Start relies on.
	/// </summary>
	private static List<Permutation> assetPermutations = new List<Permutation>();
    /// <summary>
    /// Entities in the current batch of up to MAXSLOTS, destroyed together when the batch is full.
    /// </summary>
    private static List<EntityController> m_ents = new List<EntityController>();
	
	/// <summary>
	/// Exception text (message plus stack trace) mapped to the log ids of each permutation that
	/// raised it, so an identical failure is listed once with all its affected assets.
	/// </summary>
	private static Dictionary<string, List<string>> displayChangeExcpetions = new Dictionary<string, List<string>>(); 
	private static Dictionary<string, List<string>> creationExceptions = new Dictionary<string, List<string>>();
	/// <summary>
	/// Cleanup failures are kept as bare exception text with no permutation attached.
	/// </summary>
	private static List<string> cleanupExceptions = new List<string>();
	
	private const int XMAX = 5;
	private const int XMIN = -5;
	private const int YMAX = 5;
	private const int YMIN = -5;
	private const int MAXSLOTS = 100; //CAN'T BE HIGHER THAN (XMAX-XMIN)*(YMAX-YMIN) [CURRENTLY 100 because of our bounds.]

	
	/// <summary>
	/// Holds the component whose Start coroutine does the work.
	/// </summary>
	private static GameObject masterObject;
	
	
	//region automation
	public static void RunAssetSweep()
	{
		// The world must be loaded before entities are spawned into it. Positions and permutations
		// must exist before the coroutine starts reading them.
		Main main = Main.GetInstance();
		main.LoadJustWorldByFile(main.pm, "assetautomation");
		masterObject = new GameObject("AutomationAssetSweep");
		masterObject.AddComponent("AutomationAssetSweep");
		BuildPositionsList();
		PreparePermutations();

		AutomationAssetSweep sweep = masterObject.GetComponent<AutomationAssetSweep>();
		sweep.enabled = false; // Start runs only through the coroutine below, not also from the engine.
		// The coroutine runs on Main's MonoBehaviour rather than on the new component.
		Main.GetInstance().StartCoroutine(sweep.Start());
	}
	

	/// <summary>
	/// Walks assetPermutations in order, spawning one entity per entry. For example, when the
	/// entity in slot 99 is placed, count becomes 100. The next iteration destroys that batch of
	/// 100, waits half a second and places its entity at positions[0].
	/// </summary>
	public IEnumerator Start()
	{
        EntityController ec = null;
		string permutationLogName = string.Empty;
		string lastPermutationLogName = string.Empty;
		bool exceptionOnLastPermutationCreate = false;
		
		int count = 0;
		for(int i = 0; i < assetPermutations.Count; ++i)
		{
			Permutation permutationToAdd = assetPermutations[i];
			ec = null;
			
			
			// positions holds exactly MAXSLOTS cells, so resetting here keeps positions[count] in
			// range.
			if (count >= MAXSLOTS)
			{
				foreach (EntityController ent in m_ents)
				{
					try
					{
						if (ent != null)
						{
							Destroy(ent.gameObject);
						}
					}
					catch(Exception ex)
					{
						HandleCleanupException(ex);
					}
				}
				
				m_ents.Clear();
				count = 0;
				// Destroy takes effect at the end of the frame, so the wait lets the old batch
				// disappear before new entities fill the same cells.
				yield return new WaitForSeconds(0.5f);
			}
			

			permutationLogName = BuildPermutationLogId(permutationToAdd);
            PlayerModel pm = new PlayerModel();
			if (permutationToAdd.nation != TagEnum.DEFAULT) pm.SetNation(permutationToAdd.nation, true);

			// After a failed creation, later permutations sharing its asset, nation and level (the
			// id text before [ACTION]) are skipped without trying. lastPermutationLogName is not
			// updated for skipped entries, so each one is compared with the failed id. The first
			// entry with a different prefix clears the flag and is tried.
			if (exceptionOnLastPermutationCreate)
			{
				// LastIndexOf always finds [ACTION] because BuildPermutationLogId always writes
				// it.
				if (permutationLogName.Substring(0, permutationLogName.LastIndexOf("[ACTION]")) == lastPermutationLogName.Substring(0, lastPermutationLogName.LastIndexOf("[ACTION]")))
				{
					continue;
				}
				else
				{
					exceptionOnLastPermutationCreate = false;
				}
			}
			
			lastPermutationLogName = permutationLogName;
			
			try
            {
				ec = GameObjectFactory.CreateEntityByConfig(permutationToAdd.assetType, pm);
				ec.name = "AUTOMATIONOBJECT";
                ec.SetLevel(permutationToAdd.level);
				
			}
			catch (Exception ex)
			{
				exceptionOnLastPermutationCreate = true;
				// ec is non-null here only if creation returned and naming or SetLevel threw. It
				// is not yet in m_ents and would not be removed with the batch, so it is destroyed
				// now.
				if (ec != null) Destroy(ec.gameObject);
				HandleEntityCreateException(ex, permutationLogName);
				// count is not advanced, so the next entity takes this grid cell.
				continue;
			}
			
			exceptionOnLastPermutationCreate = false;
			
			try
			{
				// Added before the steps that can throw, so an entity that fails here keeps its
				// cell and is still destroyed with its batch.
				m_ents.Add(ec);
				ec.ForcePosition(positions[count]);
				ec.gameObject.SetActive(true);
				ec.isobody.direction = permutationToAdd.direction;
                ec.ChangeDisplayState(permutationToAdd.action, TagEnum.n);
			}
			catch (Exception ex)
			{
	            HandleChangeDisplayException(ex, permutationLogName);
			}
			
			count += 1;
			// Yields one frame after every 25 placements, so a full batch of 100 spans four
			// frames.
			if ((count%25) == 0)
			{
				yield return 0;
			}			
		}
		
		// Cleared so the permutations are not replayed; the exception maps and positions stay as
		// they are.
		assetPermutations.Clear();
		EndSweep();
        yield return 0;
    }
	
	
	private void HandleChangeDisplayException(Exception ex, string perumtation)
	{
		// Failures with the same message and stack trace share one key. For example, two
		// permutations failing with the same text on the same line end up as two ids in one list.
		string exceptionKey = (ex.Message + " - " + ex.StackTrace);
		if (displayChangeExcpetions.ContainsKey(exceptionKey))
		{
			displayChangeExcpetions[exceptionKey].Add(perumtation);
		}
		else
		{
			displayChangeExcpetions.Add(exceptionKey, new List<string>(){perumtation});
		}

	}

	private void HandleEntityCreateException(Exception ex, string permutation)
	{
		// Same grouping as for display changes, but in a separate map so EndSweep can report
		// creation failures under their own heading.
		string exceptionKey = (ex.Message + " - " + ex.StackTrace);
		if (creationExceptions.ContainsKey(exceptionKey))
		{
			creationExceptions[exceptionKey].Add(permutation);
		}
		else
		{
			creationExceptions.Add(exceptionKey, new List<string>(){permutation});
		}
		
	}
	
	
	private void HandleCleanupException(Exception ex)
	{
		string exceptionKey = (ex.Message + " - " + ex.StackTrace);
		cleanupExceptions.Add(exceptionKey);
	}

	
	
	/// <summary>
	/// Produces text such as [AUTOMATION] [ASSET] then the asset name, followed by [NATION],
	/// [LEVEL], [ACTION] and [DIRECTION], each tag directly followed by its value. Start compares
	/// the text before [ACTION] to tell whether two permutations share asset, nation and level.
	/// </summary>
	private static string BuildPermutationLogId(Permutation permutationToId)
	{
		
		string logId = "[AUTOMATION] [ASSET]";
		logId += permutationToId.assetType.ToString() + " [NATION]";
		logId += permutationToId.nation + " [LEVEL]";
		logId += permutationToId.level + " [ACTION]";
		logId += permutationToId.action.ToString() + " [DIRECTION]";
		logId += permutationToId.direction;
		
		return logId;
	}

	
	/// <summary>
	/// This call order is the order in which Start spawns the asset groups; each call appends to
	/// assetPermutations.
	/// </summary>
	private static void PreparePermutations()
	{

		PrepareFaunaPermutations();
		PrepareEconoUnitsPermutations();
		PrepareMercPermutations();
		PrepareDefenderPermutations();
		PrepareTroopPermutations();
		PrepareCitizenPermutations();

	}

	/// <summary>
	/// Each merc type gets every level and direction for the troop actions other than salute and
	/// die, always with the DEFAULT nation.
	/// </summary>
	private static void PrepareMercPermutations()
	{
		//Mercenaries
		foreach (TagEnum mercType in GlobalVars.mercTypes)
		{
			foreach (int level in levels)
			{
				//Troop Animations
				foreach (TagEnum action in GlobalVars.troopActions)
				{
					//Skip salute and die since they aren't used on mercs.
					if (action == TagEnum.salute || action == TagEnum.die) continue;

					foreach (Vector3 directionVector in m_directions)
					{
						Permutation newPermutation = new Permutation(mercType, directionVector, action, TagEnum.DEFAULT, level);
						assetPermutations.Add(newPermutation);
					}
				}
			}
		}
	}

	/// <summary>
	/// Caravans and merchants are built only at level 1 with the DEFAULT nation, skipping die.
	/// </summary>
	private static void PrepareEconoUnitsPermutations()
	{
		//Caravan
        foreach (TagEnum action in GlobalVars.caravanActions)
		{
			if (action == TagEnum.die) continue;
			
			foreach (Vector3 directionVector in m_directions)
			{
				Permutation newPermutation = new Permutation(TagEnum.caravan, directionVector, action, TagEnum.DEFAULT, 1);
				assetPermutations.Add(newPermutation);
			}
		}
		
		//Merchant
		foreach (TagEnum action in GlobalVars.merchantActions)
		{
			if (action == TagEnum.die) continue;
			
			foreach (Vector3 directionVector in m_directions)
			{
				Permutation newPermutation = new Permutation(TagEnum.merchant, directionVector, action, TagEnum.DEFAULT, 1);
				assetPermutations.Add(newPermutation);
			}
		}
	}

	/// <summary>
	/// Fauna use level 1 and the DEFAULT nation. Unlike the other groups, no action is skipped
	/// here, die included.
	/// </summary>
	private static void PrepareFaunaPermutations()
	{
		//Fauna
		foreach (TagEnum faunaType in GlobalVars.faunaTypes)
		{

			//Animations
			foreach (TagEnum action in GlobalVars.faunaActions)
			{
				
				foreach (Vector3 directionVector in m_directions)
				{
					Permutation newPermutation = new Permutation(faunaType, directionVector, action, TagEnum.DEFAULT, 1);
					assetPermutations.Add(newPermutation);
				}
			}
		}
	}

	private static void PrepareDefenderPermutations()
	{
		//Defenders
		foreach (TagEnum defenderType in GlobalVars.defenderTypes)
		{
			foreach (int level in levels)
			{
				//Troop Animations
				foreach (TagEnum action in GlobalVars.troopActions)
				{
					//Skip salute and die since they aren't used on defenders
					if (action == TagEnum.salute || action == TagEnum.die) continue;
					
					foreach (Vector3 directionVector in m_directions)
					{
						Permutation newPermutation = new Permutation(defenderType, directionVector, action, TagEnum.DEFAULT, level);
						assetPermutations.Add(newPermutation);
					}
				}
			}
		}
	}

	/// <summary>
	/// Troops run over every nation and level. Above level 3 the loop's nation is kept and DEFAULT
	/// is skipped. Levels 1 to 3 are always entered with DEFAULT, whatever nation the loop is on.
	/// </summary>
	private static void PrepareTroopPermutations()
	{

		bool hasMultipleAttacks;
		bool hasSaluteAnim;
		
		
		foreach (TagEnum troopType in GlobalVars.troopTypes)
		{
			//Elements of the permutations which may not be valid for a given troop type.
			hasMultipleAttacks = DoesTroopHaveAttack2(troopType);
			hasSaluteAnim = DoesTroopSalute(troopType);
			
			
			foreach (TagEnum nation in m_nations)
			{
				foreach (int level in levels)
				{
					if (level > 3 && nation == TagEnum.DEFAULT) continue; //skips the default troops. They don't exist above level 3
					
					//Troop Animations
					foreach (TagEnum action in GlobalVars.troopActions)
					{
						// Troops without two attack animations skip the second attack pose.
						// Salute is kept only for troops tagged saluteanim.
						if((action == TagEnum.attack2 && !hasMultipleAttacks) || (action == TagEnum.salute && !hasSaluteAnim) || action == TagEnum.die)
						{
							continue;
						}
						
						foreach (Vector3 directionVector in m_directions)
						{
							if (level > 3)
							{
								Permutation newPermutation = new Permutation(troopType, directionVector, action, nation, level);
								assetPermutations.Add(newPermutation);
							}
							else
							{
								Permutation newPermutation = new Permutation(troopType, directionVector, action, TagEnum.DEFAULT, level);
								assetPermutations.Add(newPermutation);
							}
						}
					}


					// battering ram stuffs to create the sapper troops
					if (troopType == TagEnum.batteringram)
					{
						//Sapper Animations
						foreach (TagEnum action in GlobalVars.sapperActions)
						{
							
							// Sapper actions use the same attack2 and salute checks, but die is
							// not filtered out here.
							if((action == TagEnum.attack2 && !hasMultipleAttacks) || (action == TagEnum.salute && !hasSaluteAnim))
							{
								continue;
							}
							
							foreach (Vector3 directionVector in m_directions)
							{
								if (level > 3)
								{
									Permutation newPermutation = new Permutation(troopType, directionVector, action, nation, level);
									assetPermutations.Add(newPermutation);
								}
								else
								{
									Permutation newPermutation = new Permutation(troopType, directionVector, action, TagEnum.DEFAULT, level);
									assetPermutations.Add(newPermutation);
								}
							}
						}

					}

				}
							
			}
		}
	}

	/// <summary>
	/// True only when the troop's config exists and declares exactly two attack animations.
	/// </summary>
	private static bool DoesTroopHaveAttack2(TagEnum troopType)
	{
		EntityConfig troopConfig = Main.gameConfig.entities[troopType];
		
		
		if (troopConfig != null && troopConfig.troopHelperConfig.attackAnimations == 2)
		{
			return true;
		}
		
		return false;
	}


    private static bool DoesTroopSalute(TagEnum troopType)
    {
        EntityConfig troopConfig = Main.gameConfig.entities[troopType];


        // Tags are stored as ushort values, so the enum is cast before the lookup.
        if (troopConfig != null && troopConfig.tagConfig.tags.Contains((ushort)TagEnum.saluteanim))
        {
            return true;
        }

        return false;
    }
	

	/// <summary>
	/// Both citizen types follow the troop rule for nation and level, skipping only die.
	/// </summary>
	private static void PrepareCitizenPermutations()
	{
		TagEnum[] citizenTypes = new TagEnum[]
		{
			TagEnum.citizen,
			TagEnum.citizen_f
		};
		
		
		
		foreach (TagEnum citizenType in citizenTypes)
		{
			foreach (TagEnum nation in m_nations)
			{
				foreach (int level in levels)
				{
					//Troop Animations
					foreach (TagEnum action in GlobalVars.citizenActions)
					{
						
						//Skip these animations for citizens
						if (action == TagEnum.die)
						{
							continue;
						}					
						
						foreach (Vector3 directionVector in m_directions)
						{
							if (level > 3)
							{
								Permutation newPermutation = new Permutation(citizenType, directionVector, action, nation, level);
								assetPermutations.Add(newPermutation);
							}
							else
							{
								Permutation newPermutation = new Permutation(citizenType, directionVector, action, TagEnum.DEFAULT, level);
								assetPermutations.Add(newPermutation);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Produces 100 cells, with x and y each running from -5 to 4. x is the outer loop, so cells
	/// fill column by column: positions[0] is (-5,-5), positions[1] is (-5,-4) and positions[10] is
	/// (-4,-5).
	/// </summary>
	private static void BuildPositionsList()
	{
		for(int i = XMIN; i < XMAX; ++i)
		{
			for(int j = YMIN; j < YMAX; ++j)
			{
				positions.Add(new Vector3(i,j));
			}
		}
	}

	/// <summary>
	/// Creates or overwrites the report file. It lists each creation exception with the ids it
	/// affected, then each display-change exception the same way.
	/// </summary>
	private static void EndSweep()
	{
		System.IO.StreamWriter regularLog = System.IO.File.CreateText("/temp/automationassetsweeptest.txt");
		
		regularLog.WriteLine("NEMESIS AUTOMATION - ASSET SWEEP");
		regularLog.WriteLine(DateTime.Now.ToString("F"));
		regularLog.WriteLine("=======================");
		regularLog.WriteLine();
		regularLog.WriteLine("EXCEPTIONS ON ENTITY CREATION AND ASSOCIATED ASSETS");
		regularLog.WriteLine("=======================");
		
		foreach (KeyValuePair<string, List<string>> pair in creationExceptions)
		{
			regularLog.WriteLine("[ENTITY CREATION EXCEPTION]");
			regularLog.WriteLine(pair.Key);
			regularLog.WriteLine(" ");
			regularLog.WriteLine("Assets Affected:");
			
			foreach(string perm in pair.Value)
			{
				regularLog.WriteLine(perm);
			}
		}
		
		regularLog.WriteLine();
		regularLog.WriteLine();
		regularLog.WriteLine("EXCEPTIONS ON DISPLAY CHANGE AND ASSOCIATED ASSETS");
		regularLog.WriteLine("=======================");
		
		foreach (KeyValuePair<string, List<string>> pair in displayChangeExcpetions)
		{
			regularLog.WriteLine("[DISPLAY CHANGE EXCEPTION]");
			regularLog.WriteLine(pair.Key);
			regularLog.WriteLine(" ");
			regularLog.WriteLine("Assets Affected:");

			foreach(string perm in pair.Value)
			{
				regularLog.WriteLine(perm);
			}
		}
		
		// Close flushes the buffered text to the file.
		regularLog.Close();
	}
	//endregion automation
}
