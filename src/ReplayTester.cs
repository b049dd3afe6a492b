using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/*
 * Description: ReplayTester is used to record specific variables and function results on replay debug builds.
 * After the battle or the replay, it will compile the log of recorded varaibles and function results into
 * a CSV file where each data id is a column and each row corresponds to a particular frame.
 * The ReplayTester singleton is instantiated in the Main class, then it is accessed through calls like
 * Main.GetInstance().replayTester.<function name> for the rest of the codebase.
 */
public class ReplayTester
{
    // Singleton
    public static ReplayTester m_instance;

    private int m_maxRecordedFixedUpdateCount;

    // Represents a map from <frame number, value recorded at that frame>
    private Dictionary<int, int> battleRandFloatCalls;
    private Dictionary<int, int> replayRandFloatCalls;

    // Represents a map from <data id, <frame number, all messages associated with that data id for that frame>>
    public Dictionary<string, Dictionary<int, List<string>>> replayCalls;

    private bool stopTick;

    public ReplayTester()
    {
        ResetReplayTester();
        m_instance = this;
    }

    public ReplayTester Instance
    {
        get
        {
            return m_instance;
        }
    }

    /* Description: Resets all variables to their default state
    */
    public void ResetReplayTester()
    {
        m_maxRecordedFixedUpdateCount = 0;
        battleRandFloatCalls = new Dictionary<int, int>();
        replayRandFloatCalls = new Dictionary<int, int>();
        replayCalls = new Dictionary<string, Dictionary<int, List<string>>>();
        stopTick = false;
    }

    /* Description: Resets the replayCalls dictionary to an empty dictionary
    */
    public void ResetReplayCalls()
    {
        if (replayCalls == null)
        {
            replayCalls = new Dictionary<string, Dictionary<int, List<string>>>();
        }
        else
        {
            replayCalls.Clear();
        }
    }

    /* Description: Records a message for one of the selected data names
     * Parameters:
     * @id: The data id to associate the recorded message with
     * @message: A string of the message to record
     */
    public void RecordReplayCall(string id, string message)
    {
        if (!replayCalls.ContainsKey(id))
        {
            replayCalls.Add(id, new Dictionary<int, List<string>>());
        }

        Dictionary<int, List<string>> currCall = replayCalls[id];
        // Rows are grouped by the fixed-update count, so every message recorded in the same fixed
        // step falls under one "Frame:" row.
        int currFixedUpdateCount = Main.GetInstance().GetFixedUpdateCount();

        // A data id can get several messages in one frame; they are kept in call order.
        if (currCall.ContainsKey(currFixedUpdateCount))
        {
            currCall[currFixedUpdateCount].Add(message);
        }
        else
        {
            currCall.Add(currFixedUpdateCount, new List<string>());
            currCall[currFixedUpdateCount].Add(message);
        }
    }

    /* Description: Records information relevant to the hash generated for the positions of an entity
     */
    public void RecordPositionHash()
    {
        List<EntityController> list = new List<EntityController>();
        list.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.player_troop));
        list.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.defender));

        // The sum wraps silently on overflow because the project does not compile in checked mode.
        // Addition also ignores order, so swapping two entities' positions gives the same hash.
        int hash = 0;
        foreach (EntityController entity in list)
        {
            hash += (int)entity.isobody.position.GetHashCode();
        }
            
        // This goes through the Main instance's tester rather than this object, so the value lands
        // wherever that instance points.
        Main.GetInstance().replayTester.RecordReplayCall("position_hash", hash.ToString());
    }

    /*
     * Description: Compile the recorded data from replayCalls into a CSV file
     */
    public void LogReplayInfo()
    {
        string replayLogFileName = string.Empty;
        if (Main.GetInstance().IsInReplay())
        {
            // Replay logs also carry the player id, so logs of the same replay from different
            // players get distinct names.
            replayLogFileName += Main.GetInstance().battleMgr.GetBattleConfig().replay.GetUniqueId().ToString()
                                + "_replay_log_"
                                + Main.GetInstance().pm.id.id.ToString();
        }
        else
        {
            replayLogFileName += Main.GetInstance().GetCurrentReplayId().ToString()
                                + "_battle_log";
        }
        replayLogFileName += ".csv";

        // Each inner list becomes one CSV column: first the "Data ID" header, then a "Frame: n"
        // cell followed by that frame's messages.
        List<List<string>> recordedData = new List<List<string>>();

        // Go through the entire recorded data, compiling all of it into a list of lists, which represents every data
        // name that has been recorded (the outermost list), and every row of the CSV file for that data name
        foreach (KeyValuePair<string, Dictionary<int, List<string>>> dataByName in replayCalls)
        {
            List<string> rowsForData = new List<string>();

            Dictionary<int, List<string>> dataForAllFrames = dataByName.Value;
            // Frame markers sit inline with the messages, so rows in different columns do not line
            // up by frame. For example, a column with 3 messages in frame 5 occupies rows 1 to 4,
            // while a column with 1 message per frame puts frame 6 on row 3.
            rowsForData.Add("Data ID: " + dataByName.Key);
            foreach (KeyValuePair<int, List<string>> dataForCurrFrame in dataForAllFrames)
            {
                rowsForData.Add("Frame: " + dataForCurrFrame.Key);

                foreach (string message in dataForCurrFrame.Value)
                {
                    rowsForData.Add(message);
                }
            }

            recordedData.Add(rowsForData);
        }
        
        /* Description: Loop through all the data compiled and write them into a string to log
         * 
         * First, we go through the list of lists to find the max number of rows of replayCalls.
         * Then, from that max row number, we loop through each list and add its corresponding row to the cvsBuilder,
         * and add a ',' to split each column. This is also where the effect of each column representing a different
         * data name is achieved.
         */
        
        // cvsBuilder will be used to create the string for the csv contents
        StringBuilder cvsBuilder = new StringBuilder();

        int maxRows = 0;
        foreach (List<string> dataForName in recordedData)
        { 
            maxRows = Math.Max(maxRows, dataForName.Count);
        }

        // Shorter columns are padded with empty cells up to maxRows, so every row has exactly one
        // comma per data id, including a trailing one.
        for (int i = 0; i < maxRows; i++)
        {
            for (int j = 0; j < recordedData.Count; j++)
            { 
                List<string> dataForName = recordedData[j];
                if (i < dataForName.Count)
                {
                    // Messages are written as they are, without quoting, so a message containing a
                    // comma or newline spills into extra cells or rows.
                    cvsBuilder.Append(dataForName[i]);
                }

                cvsBuilder.Append(",");
            }

            cvsBuilder.AppendLine();
        }
        
        // Output the string generated into a CSV file, either locally or through the server
        if (GlobalVars.ReplayDebugWriteLocal)
        {
            StreamWriter sw = new StreamWriter(replayLogFileName);
            sw.Write(cvsBuilder.ToString());
            sw.Close();
        }
        else
        {
            Main.GetInstance().GetServer().LogReplayData(replayLogFileName, cvsBuilder.ToString());
        }

        // Recorded calls are cleared after every log, whether it was written locally or sent to
        // the server, so each log holds only the data since the previous one.
        ResetReplayCalls();
    }

    public void ResetReplayRandFloatCalls()
    {
        replayRandFloatCalls.Clear();
    }

    public void ResetBattleRandFloatCalls()
    {
        battleRandFloatCalls.Clear();
    }

    public void Tick()
    {
    }

    public delegate void ErrorCallback(string error);
}
