/*
 * Holds plain data shapes for login rewards and exposes the player's profile as static read-only
 * properties over the playerinfo data store. Each PlayerInfoUtil property looks the store up again
 * through Facade on every access and falls back to a fixed default when the store is missing, so
 * values reflect the store's current contents. Level-up detection keeps one static snapshot:
 * OnLoginIn or ResetLastLevel copy the current level into it, and IsLevelUp compares the live
 * level against it, so it stays true until the snapshot is reset. The real-time AP and BP
 * properties estimate regeneration from a stored timestamp.
 */
using ZENLANIX;
using FC.DS;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;


public class RewardVO
{
    public int subType;
    public int count;
    public int type;//类型 1.Item 2.Card 3.Resource
    public JObject extra;
}


public class DailyBonusVO
{
    public int day;
    /// <summary>
    /// Each day's rewards are kept as raw JObjects rather than converted to RewardVO.
    /// </summary>
    public JObject[] reward;
    public int qny;

}


public class RewardInterVO
{
    public List<DailyBonusVO> gds;
    public int todayGot;
    public DailyBonusVO today;


    public DailyBonusVO tomorrow;

    /// <summary>
    /// Starts at -1 unless assigned.
    /// </summary>
    public int TimeInSecForVIP = -1;
}

public class NewLoginRewardVO
{
    public RewardInterVO loginReward;
}

public static class PlayerInfoUtil
{
    /// <summary>
    /// Snapshot of the level, taken at login or reset. It is 0 until one of those runs, so any
    /// positive level reads as a level-up before then.
    /// </summary>
    static int LastLevel = 0;
    public static void OnLoginIn()
    {
        LastLevel = level;
    }

    /// <summary>
    /// True only while the store's level is above the snapshot. An equal or lower level returns
    /// false, including 0 when the store is missing.
    /// </summary>
    public static bool IsLevelUp()
    {
        if (LastLevel < level)
            return true;
        else
            return false;
    }

    public static void ResetLastLevel()
    {
        LastLevel = level;
    }
    #region playerinfo
    /// <summary>
    /// Fetched on each access, and null if the store is missing or is not a DataStoreJson. Every
    /// property below null-checks it first, which repeats the lookup.
    /// </summary>
    public static DataStoreJson playerInfoDS
    {
        get
        {
            return Facade.Instance.dataStoreManager.GetDataStore("playerinfo") as DataStoreJson;
        }
    }

    public static JObject playerInfoObject
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue(string.Empty) as JObject;
            }
            return null;
        }
    }

    //player level
    public static int level
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("level");
            }
            return 0;
        }

    }

    //player name
    public static string name
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<string>("name");
            }
            return string.Empty;
        }
    }

    //player gold
    public static int gold
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("gold");
            }
            return 0;
        }
    }

    //player gems
    public static int gems
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("gems");
            }
            return 0;
        }
    }


    //player cur ap
    public static int curAP
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("curAP");
            }
            return 0;
        }
    }

    //player cur RealTimeap
    public static int curRealTimeAP
    {
        get
        {
            if (playerInfoDS != null)
            {
                int curAP = playerInfoDS.GetValue<int>("curAP");
                int maxAP = playerInfoDS.GetValue<int>("maxAP");
                int recoverAPSpeed = playerInfoDS.GetValue<int>("recoverAPSpeed");
                int apTiem = playerInfoDS.GetValue<int>("aptime");

                // Adds the whole recovery steps elapsed since aptime to curAP, using integer
                // division, then clamps the result to 0..maxAP. For example, curAP 10, aptime
                // 1000, Now 1900 and recoverAPSpeed 300 give 10 + 900/300 = 13, capped at maxAP.
                int temp = curAP + (ZENLANIX.Time.Now - apTiem) / recoverAPSpeed;

                return Mathf.Clamp(temp, 0, maxAP);
            }
            return 0;
        }
    }


    //player max ap
    public static int maxAP
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("maxAP");
            }
            return 1;   //for avoid NaN
        }
    }

    //player cur bp
    public static int curBP
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("curBP");
            }
            return 0;
        }
    }

    //player cur RealTimebp
    public static int curRealTimeBP
    {
        get
        {
            if (playerInfoDS != null)
            {

                int curBP = playerInfoDS.GetValue<int>("curBP");
                int maxBP = playerInfoDS.GetValue<int>("maxBP");
                int recoverBPSpeed = playerInfoDS.GetValue<int>("recoverBPSpeed");
                int bpTiem = playerInfoDS.GetValue<int>("bptime");
                // Same estimate as curRealTimeAP, using the bp fields and clamping to maxBP.
                int temp = curBP + (ZENLANIX.Time.Now - bpTiem) / recoverBPSpeed;
                return Mathf.Clamp(temp, 0, maxBP);
            }
            return 0;
        }
    }


    //player max bp
    public static int maxBP
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("maxBP");
            }
            return 1;   //for avoid NaN
        }
    }

    //is arena locked
    public static bool arenaLocked
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<bool>("arenaLocked");
            }
            return false;
        }
    }

    //get total battle cost
    public static int totalCost
    {
        get
        {
            // Reads the quest party's battle cost from DeckProxy instead of the player store, so
            // it does not depend on playerinfo being loaded.
            return DeckProxy.GetInstance().CaculateTotalBattleCost (DeckProxy.PartyType.QUEST);
        }
    }

    #region user card count

    //player uid
    public static int uid
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("uid");
            }
            return 1;
        }
    }

    public static int race
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("race");
            }
            return 0;
        }
    }

    //player total point
    public static int points
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("points");
            }
            return 0;
        }
    }


    //player exp
    public static int exp
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("exp");
            }
            return 0;
        }
    }


    //player user card count
    public static int currCardCount
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("curCard");
            }
            return 0;
        }
    }

    //player max user card count
    public static int maxCardCount
    {
        get
        {
            if (playerInfoDS != null)
            {
                return playerInfoDS.GetValue<int>("maxCard");
            }
            return 0;
        }
    }
    #endregion

    #region game center
    /// <summary>
    /// Returns the shared dictionary held in the game center dialog's static data, or null when
    /// that data has not been set. Callers must handle null.
    /// </summary>
    public static Dictionary<string, int> achievments
    {
        get
        {
            if (GameStateGameCenterDialog.mGameCenterData != null)
            {
                return GameStateGameCenterDialog.mGameCenterData.achievments;
            }
            return null;
        }
    }

    //player game center info
    public static Dictionary<string, int> leaderboard
    {
        get
        {
            if (GameStateGameCenterDialog.mGameCenterData != null)
            {
                return GameStateGameCenterDialog.mGameCenterData.leaderboard;
            }
            return null;
        }
    }
    #endregion

    /// <summary>
    /// Generic lookup of any playerinfo key as a string, returning an empty string when the store
    /// is missing.
    /// </summary>
    public static string GetValueByKey(string key)
    {
        if (playerInfoDS != null)
        {
            return playerInfoDS.GetValue<string>(key);
        }
        return string.Empty;
    }
    #endregion
}
