/*
 * Keeps an achieved flag and a sent-to-Steam flag for each fixed id in achNames. Init builds the
 * table, Achieve marks one entry and ClearAll resets both flags on every entry. Init must run
 * before Achieve, which indexes the dictionary directly, so an id missing from achNames throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;

public class Achievements
{
    public class Ach
    {
        public bool achieved;
        public bool steamSet; // SteamSquare.Update sends achieved ones to Steam and sets this
    }

    public static string[] achNames = new string[]
    {
        "ACH_100_PERCENT",
        "ACH_200_SOLVED",
        "ACH_APPENDIX_CORE",
        "ACH_CHALLENGE_PUZZLE",
        "ACH_CYCLIC",
        "ACH_DOUBLE",
        "ACH_EPSILON",
        "ACH_EVEN",
        "ACH_FRIEND",
        "ACH_GAME_CLEAR",
        "ACH_HELLO_THERE",
        "ACH_INFINITY",
        "ACH_INVERSE",
        "ACH_LEVEL_SELECT_SELECT",
        "ACH_OBLONG",
        "ACH_OH_DEAR",
        "ACH_ONE",
        "ACH_PARADOX_PARADOX",
        "ACH_RECURSE",
        "ACH_SIDE_PUZZLE",
        "ACH_SOLID",
        "ACH_TIDY",
    };

    /// <summary>
    /// Keyed by the strings in achNames, and empty until Init runs.
    /// </summary>
    public static Dictionary<string, Ach> achs = new Dictionary<string, Ach>();

    public static void Init()
    {
        // Because the table is cleared first, a second Init replaces every entry with a fresh,
        // unachieved one.
        achs.Clear();
        foreach (string name in achNames)
        {
            achs[name] = new Ach();
        }
    }

    public static void Achieve(string id)
    {
        achs[id].achieved = true;
    }

    public static void ClearAll()
    {
        foreach (Ach ach in achs.Values)
        {
            ach.achieved = false;
            ach.steamSet = false;
        }
    }
}
