/*
 * Keeps the player's settings in static fields and reads or writes them as a whole. Load starts
 * from DefaultPrefs and overrides only the keys it finds in the file. Save rewrites the entire
 * file from the fields and then appends the key rebinds. The menus change a field and then call
 * Save.
 */
using System.IO;
using UnityEngine;

// Settings, in prefs.txt in the data folder: "key=value" lines, then one "guid overridePath" line per key rebind.
public class Prefs
{
    public static string Language;
    public static int MusicVolume;
    public static int SoundVolume;
    public static int MoveDelay;
    public static int EnterSpeedIndex;
    public static bool AllowSkippingAnimation;
    public static bool DisableParticles;
    public static bool InstantZoom;
    public static bool Grid;
    public static bool LeftHand;

    static string FilePath()
    {
        return Path.Combine(Application.persistentDataPath, "prefs.txt");
    }

    public static void DefaultPrefs()
    {
        if (Language == null)
            Language = "Default"; // not chosen yet (World.Awake asks); once chosen, a reset keeps it
        MusicVolume = 100;
        SoundVolume = 100;
        MoveDelay = 150;
        EnterSpeedIndex = 0; // "1x" in Projection.EnterSpeedNames
        AllowSkippingAnimation = false;
        DisableParticles = false;
        InstantZoom = false;
        Grid = false;
        LeftHand = false;
        // A reset also drops every key rebind, so the rebind lines in Load are applied on top of
        // no rebinds.
        Controls.UnbindAll();
    }

    public static void Load()
    {
        DefaultPrefs();
        if (!File.Exists(FilePath()))
            return;
        foreach (string line in File.ReadAllLines(FilePath()))
        {
            // A line counts as a rebind when its first space comes before any '='. A key=value
            // line whose value has spaces, such as "Language=Simplified Chinese", is still read as
            // a setting.
            int eq = line.IndexOf('=');
            int space = line.IndexOf(' ');
            if (space > 0 && (eq < 0 || space < eq))
            {
                Controls.ReadRebind(line.Substring(0, space), line.Substring(space + 1));
                continue;
            }
            // Lines of neither form are skipped, and unknown keys match no case, so they are
            // ignored.
            if (eq < 0)
                continue;
            string value = line.Substring(eq + 1);
            switch (line.Substring(0, eq))
            {
                case "Language": Language = value; break;
                // The fallback is the current value, which DefaultPrefs has just set.
                case "MusicVolume": MusicVolume = Int(value, MusicVolume); break;
                case "SoundVolume": SoundVolume = Int(value, SoundVolume); break;
                case "MoveDelay": MoveDelay = Int(value, MoveDelay); break;
                case "EnterSpeedIndex": EnterSpeedIndex = Int(value, EnterSpeedIndex); break;
                case "AllowSkippingAnimation": AllowSkippingAnimation = Util.ParseBool(value); break;
                case "DisableParticles": DisableParticles = Util.ParseBool(value); break;
                case "InstantZoom": InstantZoom = Util.ParseBool(value); break;
                case "Grid": Grid = Util.ParseBool(value); break;
                case "LeftHand": LeftHand = Util.ParseBool(value); break;
            }
        }
    }

    public static void Save()
    {
        // The data folder is created on the first save, and the writer replaces the whole file.
        Directory.CreateDirectory(Application.persistentDataPath);
        using (StreamWriter writer = new StreamWriter(FilePath()))
        {
            writer.WriteLine("Language=" + Language);
            writer.WriteLine("MusicVolume=" + MusicVolume);
            writer.WriteLine("SoundVolume=" + SoundVolume);
            writer.WriteLine("MoveDelay=" + MoveDelay);
            writer.WriteLine("EnterSpeedIndex=" + EnterSpeedIndex);
            writer.WriteLine("AllowSkippingAnimation=" + Bool(AllowSkippingAnimation));
            writer.WriteLine("DisableParticles=" + Bool(DisableParticles));
            writer.WriteLine("InstantZoom=" + Bool(InstantZoom));
            writer.WriteLine("Grid=" + Bool(Grid));
            writer.WriteLine("LeftHand=" + Bool(LeftHand));
            Controls.WriteRebinds(writer);
        }
    }

    // a line cut short keeps the default
    static int Int(string value, int fallback)
    {
        // For example, "MoveDelay=" or "MoveDelay=fast" leaves MoveDelay at 150.
        return int.TryParse(value, out int v) ? v : fallback;
    }

    static string Bool(bool b)
    {
        // Bools are written as 1 and 0, and Load passes that text to Util.ParseBool.
        return b ? "1" : "0";
    }
}
