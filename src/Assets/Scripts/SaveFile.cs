/*
 * Keeps the save in use as one SaveData in Current and moves it to and from text files under
 * Application.persistentDataPath. Load reads slot.txt for the slot number, then parses that slot's
 * file into Current. Save rewrites the whole file from Current, so WinLevel, AttemptLevel and
 * changes to the fields live only in memory until Save runs. ReadSlots parses every slot file
 * afresh for the menus and leaves Current alone.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

// Save slots: save<N>.txt in the data folder, "key=value" lines ("won=" and "attempted=" once per puzzle);
// slot.txt holds the slot in use.
public class SaveFile
{
    public class SaveData
    {
        public bool NexusUnlocked;
        public bool UnlockPuzzles;
        public string RecentArea;
        public HashSet<string> LevelWon = new HashSet<string>();
        public HashSet<string> LevelAttempted = new HashSet<string>();
        public float Playtime; // seconds
        public bool Randomize;
        public bool RandomizeMusic;
        /// <summary>
        /// Save never writes this field, so a SaveData from Load or Read always has it false.
        /// </summary>
        public bool AllWonComputedForMenu; // set by ReadSlots for the slot menus
    }

    // Draw.SlotString's test texts show one slot of each kind: empty, normal, clear, all clear
    public const int NumSlots = 4;
    public static SaveData Current = new SaveData();
    static int slot;

    // the slot in use, remembered between runs
    public static int Slot
    {
        get { return slot; }
        // Writes slot.txt at once but leaves Current as it is, so the next Save puts whatever
        // Current holds into the new slot's file.
        set
        {
            slot = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(DataPath("slot.txt"), value.ToString());
        }
    }

    static string DataPath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    static string SlotPath(int n)
    {
        return DataPath("save" + n + ".txt");
    }

    public static void Load()
    {
        string slotFile = DataPath("slot.txt");
        // No slot.txt means slot 0; text that is not an integer makes int.Parse throw, and any
        // integer is taken as it is.
        slot = File.Exists(slotFile) ? int.Parse(File.ReadAllText(slotFile).Trim()) : 0;
        Current = Read(slot);
    }

    static SaveData Read(int n)
    {
        SaveData data = new SaveData();
        if (!File.Exists(SlotPath(n)))
            return data;
        foreach (string line in File.ReadAllLines(SlotPath(n)))
        {
            // Only the first '=' splits, so "won=a=b" adds "a=b"; lines without '=' and unknown
            // keys are skipped, and a repeated single-value key keeps its last line.
            int eq = line.IndexOf('=');
            if (eq < 0)
                continue;
            string value = line.Substring(eq + 1);
            switch (line.Substring(0, eq))
            {
                case "NexusUnlocked": data.NexusUnlocked = Util.ParseBool(value); break;
                case "UnlockPuzzles": data.UnlockPuzzles = Util.ParseBool(value); break;
                case "RecentArea": data.RecentArea = value; break;
                // Uses the invariant culture to match Save's "R" format; text that fails to parse
                // leaves Playtime at 0.
                case "Playtime": float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out data.Playtime); break;
                case "Randomize": data.Randomize = Util.ParseBool(value); break;
                case "RandomizeMusic": data.RandomizeMusic = Util.ParseBool(value); break;
                case "won": data.LevelWon.Add(value); break;
                case "attempted": data.LevelAttempted.Add(value); break;
            }
        }
        return data;
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        using (StreamWriter writer = new StreamWriter(SlotPath(slot)))
        {
            writer.WriteLine("NexusUnlocked=" + (Current.NexusUnlocked ? "1" : "0"));
            writer.WriteLine("UnlockPuzzles=" + (Current.UnlockPuzzles ? "1" : "0"));
            // A null area writes no line, so Read leaves it null again.
            if (Current.RecentArea != null)
                writer.WriteLine("RecentArea=" + Current.RecentArea);
            writer.WriteLine("Playtime=" + Current.Playtime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteLine("Randomize=" + (Current.Randomize ? "1" : "0"));
            writer.WriteLine("RandomizeMusic=" + (Current.RandomizeMusic ? "1" : "0"));
            foreach (string level in Current.LevelWon)
                writer.WriteLine("won=" + level);
            foreach (string level in Current.LevelAttempted)
                writer.WriteLine("attempted=" + level);
        }
    }

    public static void Erase(int n)
    {
        // Leaves Current and slot.txt alone, so after erasing the slot in use, the next Save
        // writes Current back into it.
        File.Delete(SlotPath(n));
    }

    public static SaveData[] ReadSlots()
    {
        SaveData[] slots = new SaveData[NumSlots];
        for (int i = 0; i < NumSlots; i++)
        {
            slots[i] = Read(i);
            slots[i].AllWonComputedForMenu = AllWon(slots[i]);
        }
        return slots;
    }

    public static bool IsEmpty(SaveData data)
    {
        // Only the two sets count, so a slot whose file holds just flags or playtime is reported
        // empty.
        return data.LevelWon.Count == 0 && data.LevelAttempted.Count == 0;
    }

    public static bool AllWon(SaveData data)
    {
        // True when every puzzle key is in LevelWon; extra names in LevelWon change nothing, and
        // with no puzzles at all the result is true.
        foreach (string level in Hub.puzzleData.Keys)
        {
            if (!data.LevelWon.Contains(level))
                return false;
        }
        return true;
    }

    public static bool IsLevelWon(string level)
    {
        return Current.LevelWon.Contains(level);
    }

    public static void WinLevel(string level)
    {
        Current.LevelWon.Add(level);
    }

    public static void AttemptLevel(string level)
    {
        Current.LevelAttempted.Add(level);
    }

    public static void MakeSave100Percent()
    {
        foreach (string level in Hub.puzzleData.Keys)
            WinLevel(level);
        Current.NexusUnlocked = true;
    }
}
