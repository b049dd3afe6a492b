/*
 * Loads a world from file and creates every combination of asset type, nation and level one at a
 * time, recording any exceptions raised along the way. RunAssetSweep loads the world, attaches
 * this component to a new object, fills the static permutation list and starts the Start
 * coroutine. Start walks that list, destroying the previous entity and then creating and placing
 * the next, with a pause between permutations. Exceptions are grouped by message and stack trace
 * in static dictionaries, and EndSweep writes them to a text report once the list is exhausted.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

public class AutomationBuildingSweep : MonoBehaviour {
    static EntityController ec;

    /// <summary>
    /// Nations paired with each asset type; DEFAULT marks combinations that leave the new player
    /// model's nation as it was created.
    /// </summary>
    private static List<TagEnum> m_nations = new List<TagEnum>
    {
        TagEnum.CHINA,
        TagEnum.ENGLAND,
        TagEnum.FRANCE,
        TagEnum.GERMANY,
        TagEnum.GREECE,
        TagEnum.JAPAN,
        TagEnum.ROME,
        TagEnum.DEFAULT
    };

    //just try levels 1 through 7
    private static List<int> levels = new List<int> { 1, 2, 3, 4, 5, 6, 7 };

    // Stores all the permutations of assets, nations and building levels to cycle through
    private static List<Permutation> assetPermutations = new List<Permutation>();
    //keep track of exceptions on CmSetDisplay
    private static Dictionary<string, List<string>> displayChangeExcpetions = new Dictionary<string, List<string>>();

    //hold on to exceptions during creation
    private static Dictionary<string, List<string>> creationExceptions = new Dictionary<string, List<string>>();

    private static List<string> cleanupExceptions = new List<string>();

    static GameObject masterObject;

    // Set once the sweep coroutine for this component has begun, so only one pass runs.
    private bool m_sweepStarted;

    /// <summary>
    /// BuildPermutations must fill the list before the coroutine starts reading it, and the
    /// component must be added before GetComponent can return it.
    /// </summary>
    public static void RunAssetSweep()
    {
        var main = Main.GetInstance();
        main.LoadJustWorldByFile(main.pm, "assetautomation");

        masterObject = new GameObject("AutomationBuildingSweep");
        masterObject.AddComponent("AutomationBuildingSweep");

        BuildPermutations();

        main.StartCoroutine(masterObject.GetComponent<AutomationBuildingSweep>().Start());
    }

    // Use this for initialization
    public IEnumerator Start()
    {
        // Unity also runs an IEnumerator Start as a coroutine by itself, alongside the
        // StartCoroutine call in RunAssetSweep, so the second entry exits here.
        if (m_sweepStarted)
        {
            yield break;
        }
        m_sweepStarted = true;

        // Carries the entity from the previous iteration so that the next pass can destroy it
        // before creating its replacement.
        EntityController ec = null;
        string permutationLogName = string.Empty;
        int count = 0;
        for (int typeIndex = 0; typeIndex < assetPermutations.Count; typeIndex++)
        {
            //cache a reference to the current model so we can use the members more easily
            var permutationToAdd = assetPermutations[typeIndex];

            try
            {
                if (ec != null)
                {
                    UnityEngine.Object.Destroy(ec.gameObject);
                }
            }
            catch (Exception e)
            {
                HandleCleanupException(e);
            }

            permutationLogName = BuildPermutationLogId(permutationToAdd);
            var pm = new PlayerModel();
            if (permutationToAdd.nation != TagEnum.DEFAULT)
            {
                pm.SetNation(permutationToAdd.nation, true);
            }

            // If any of these three calls throws, the permutation is logged as a creation failure
            // and skipped with continue, which also skips the wait, so the next permutation starts
            // in the same frame.
            try
            {
                ec = GameObjectFactory.CreateEntityByConfig(permutationToAdd.assetType, pm);
                ec.name = "AUTOMATIONOBJECT";
                ec.SetLevel(permutationToAdd.level);
            }
            catch (Exception e)
            {
                if (ec != null)
                {
                    UnityEngine.Object.DestroyObject(ec.gameObject);
                }

                HandleEntityCreateException(e, permutationLogName);
                continue;
            }

            // Placement and activation failures are only recorded; the entity stays and is
            // destroyed at the start of the next iteration.
            try
            {
                ec.ForcePosition(new Vector3(0, 0));
                ec.gameObject.SetActive(true);
            }
            catch (Exception e)
            {
                HandleChangeDisplayException(e, permutationLogName);
            }

            ++count;

            // With 8 nations and 7 levels there are 56 permutations per asset type, so each type
            // takes about 42 seconds.
            yield return new WaitForSeconds(.75f);
        }

        // Emptying the list means a later RunAssetSweep rebuilds it from scratch instead of
        // appending to leftover entries.
        assetPermutations.Clear();
        EndSweep();
        yield return 0;
    }

    /// <summary>
    /// A C# struct constructor must assign every field, so ec and isStorage get defaults here.
    /// </summary>
    struct Permutation {
        public TagEnum assetType;
        public TagEnum nation;
        public int level;
        public EntityController ec;
        public Boolean isStorage;

        public Permutation(TagEnum type, TagEnum nationToUse, int typeLevel)
        {
            assetType = type;
            nation = nationToUse;
            level = typeLevel;
            isStorage = false;
            ec = null;
        }
    }

    /// <summary>
    /// Order is asset type, then nation, then level, so all 56 combinations for one asset type run
    /// back to back.
    /// </summary>
    private static void BuildPermutations()
    {
        foreach (TagEnum type in Enum.GetValues(typeof(TagEnum)))
        {
            foreach (TagEnum nation in m_nations)
            {
                foreach (int typeLevel in levels)
                {
                    assetPermutations.Add(new Permutation(type, nation, typeLevel));
                }
            }
        }
    }

    //set up exception handling.  Keep track of .*how many* of each exception in order 
    //to make fixing the issues easier
    private void HandleChangeDisplayException(Exception ex, string perumtation)
    {
        // Keying on message plus stack trace groups identical failures from the same call site,
        // and each key collects the log ids of the permutations that hit it.
        var exVal = ex.Message + " - " + ex.StackTrace;

        if (displayChangeExcpetions.ContainsKey(exVal))
        {
            displayChangeExcpetions[exVal].Add(perumtation);
        }
        else
        {
            displayChangeExcpetions.Add(exVal, new List<string> { perumtation });
        }
    }

    private void HandleEntityCreateException(Exception ex, string permutation)
    {
        var exVal = ex.Message + " - " + ex.StackTrace;

        if (creationExceptions.ContainsKey(exVal))
        {
            creationExceptions[exVal].Add(permutation);
        }
        else
        {
            creationExceptions.Add(exVal, new List<string> { permutation });
        }
    }

    private void HandleCleanupException(Exception ex)
    {
        // Cleanup failures are kept as a flat list with no permutation id attached.
        var exVal = ex.Message + " - " + ex.StackTrace;
        cleanupExceptions.Add(exVal);
    }

    //---- HELPERS

    /// <summary>
    /// Builds a context to log individual permutations
    /// </summary>
    private static string BuildPermutationLogId(Permutation permutationToId)
    {
        // Each label follows its value: nation CHINA at level 3 gives "[AUTOMATION] [ASSET]" +
        // type + " [TYPE]CHINA [NATION]3 [LEVEL]".
        var logId = "[AUTOMATION] [ASSET]";
        logId += permutationToId.assetType.ToString() + " [TYPE]";
        logId += permutationToId.nation + " [NATION]";
        logId += permutationToId.level + " [LEVEL]";
        return logId;
    }

    /// <summary>
    /// File.CreateText overwrites any existing report at this fixed path. Each distinct exception
    /// appears once, followed by every permutation id that raised it; creation failures are listed
    /// first, then display failures.
    /// </summary>
    private static void EndSweep()
    {
        //lets get a log to get us in the ballpark
        var file = File.CreateText("/temp/automationassetsweeptest.txt");
        file.WriteLine("NEMESIS AUTOMATION - ASSET SWEEP");
        file.WriteLine(DateTime.Now.ToString("F"));
        file.WriteLine("=======================");
        file.WriteLine();
        file.WriteLine("EXCEPTIONS ON ENTITY CREATION AND ASSOCIATED ASSETS");
        file.WriteLine("=======================");

        foreach (var warning in creationExceptions)
        {
            file.WriteLine("[ENTITY CREATION EXCEPTION]");
            file.WriteLine(warning.Key);
            file.WriteLine(" ");
            file.WriteLine("Assets Affected:");

            foreach (var affected in warning.Value)
            {
                file.WriteLine(affected);
            }
        }

        file.WriteLine();
        file.WriteLine();
        file.WriteLine("EXCEPTIONS ON DISPLAY CHANGE AND ASSOCIATED ASSETS");
        file.WriteLine("=======================");
        foreach (var warning in displayChangeExcpetions)
        {
            file.WriteLine("[DISPLAY CHANGE EXCEPTION]");
            file.WriteLine(warning.Key);
            file.WriteLine(" ");
            file.WriteLine("Assets Affected:");

            foreach (var affected in warning.Value)
            {
                file.WriteLine(affected);
            }
        }

        //finally, close
        file.Close();
    }
}
