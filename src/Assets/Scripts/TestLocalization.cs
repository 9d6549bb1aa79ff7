/*
 * Steps a debug walkthrough through a fixed list of 80 screens (pages 0 to maxIndex) so localized
 * text can be checked one page at a time. Start saves and zeroes both volumes, forces English,
 * unlocks puzzles and shows page 0. Update must be called every frame and does nothing until Start
 * has set active: P and N step back and forward, C cycles the language and T jumps back to page 0.
 * Go turns the current index into a scene: a fast-travel stop, a hub spot, a level, a pause-menu
 * page or a gallery picture. Stop restores the saved volumes and returns to the intro hub.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using System.Linq;
public class TestLocalization
{
    /// <summary>
    /// Gate for Update; Start sets it and Stop clears it.
    /// </summary>
    public static bool active;

    /// <summary>
    /// Current page. Update keeps it within 0..maxIndex, but it is public, so other code can put it
    /// outside that range.
    /// </summary>
    public static int index;

    /// <summary>
    /// Last page number; the final branch in Go compares against it, so adding a page means raising
    /// it and adding a branch.
    /// </summary>
    public const int maxIndex = 79;

    public static void Start()
    {
        active = true;
        index = 0;
        Prefs.Language = "EN";
        curLangIndex = 0;

        // The saved values are what Stop writes back, so Start and Stop are meant to be called as
        // a pair.
        PrevMusicVolume = Prefs.MusicVolume;
        PrevSoundVolume = Prefs.SoundVolume;
        Prefs.SoundVolume = 0;
        Prefs.MusicVolume = 0;
        SaveFile.Current.UnlockPuzzles = true;

        // Also cleared every time C switches the language.
        Localization.TestUsed.Clear();


        Go();
    }

    public static void Stop()
    {
        active = false;
        SaveFile.Current.RecentArea = "Area_Intro";
        World.RecentPuzzle = null;
        World.GoToHub();
        World.State = World.WS.Playing;
        Prefs.Language = "EN";
        Prefs.MusicVolume = PrevMusicVolume;
        Prefs.SoundVolume = PrevSoundVolume;
    }


    private static int PrevMusicVolume;
    private static int PrevSoundVolume;


    public static void Update()
    {
        if(!active) { return; }

        // N is checked after P, so if both are pressed in the same frame, the step is forward.
        int indexChange = 0;
        if(Keyboard.current.pKey.wasPressedThisFrame) { indexChange = -1; }
        if(Keyboard.current.nKey.wasPressedThisFrame) { indexChange = 1; }

        // With Shift held, a held P or N repeats each time autofire has run out, then reloads it
        // to 0.15 s. Holding Shift+N for 0.5 s fires at about 0, 0.15, 0.30 and 0.45 s, so it
        // advances about four pages.
        if(Keyboard.current.shiftKey.isPressed)
        {
            if(Keyboard.current.pKey.isPressed && autofire <= 0.0f)
            {
                indexChange = -1;
                autofire = autofireLength;
            }
            if(Keyboard.current.nKey.isPressed && autofire <= 0.0f)
            {
                indexChange = 1;
                autofire = autofireLength;
            }
        }
        
        // Counts down every frame, even without Shift, so it is usually negative and the first
        // shifted press fires at once.
        autofire -= Time.deltaTime;

        if(indexChange == -1)
        {
            // At either end the index stays put but Go still runs, so the current page is
            // reloaded.
            if(index == 0)
            {
                Debug.Log("At beginning");
            }
            else
            {
                index--;
            }
            Go();
        }
        if(indexChange == 1)
        {
            if(index == maxIndex)
            {
                Debug.Log("At end");
            }
            else
            {
                index++;
            }
            Go();
        }

        // Moves to the next key in Localization.Languages order and wraps from the last key back
        // to the first. If the current language is not a key, IndexOf returns -1, so this lands on
        // the first key. Go is not called, so the page is not rebuilt.
        if(Keyboard.current.cKey.wasPressedThisFrame)
        {
            string curLang = Prefs.Language;
            string[] langKeys = Localization.Languages.Keys.ToArray();
            int langIndex = Array.IndexOf(langKeys, curLang);
            langIndex++;
            if(langIndex == langKeys.Length)
            {
                langIndex = 0;
            }

            Prefs.Language = langKeys[langIndex];
            curLangIndex = langIndex;

            Localization.TestUsed.Clear();
        }

        if(Keyboard.current.tKey.wasPressedThisFrame)
        {
            index = 0;

            Go();
        }
    }


    /// <summary>
    /// Seconds left before a Shift-held key may repeat.
    /// </summary>
    private static float autofire;
    private const float autofireLength = 0.15f;

    public static int showControls;
    public static bool rebinding;
    public static bool repeatInputDelayOff;

    /// <summary>
    /// Set to the position of the chosen language among Languages keys when C is pressed; Start
    /// resets it to 0.
    /// </summary>
    public static int curLangIndex;

    /// <summary>
    /// Clears the three page flags, then picks the page. Pages 0-23 are fast-travel stops and 29-34
    /// are the tip areas. Pages 35-36 are the reception spots and 39-57 are pause menus. Pages
    /// 58-62 are menu tips and 65-77 are gallery pictures 0-12. The other pages are single scenes.
    /// </summary>
    private static void Go()
    {
        showControls = 0;
        rebinding = false;
        repeatInputDelayOff = false;

        // Page number doubles as the fast-travel index, so page 5 shows stop 5.
        if(index >= 0 && index <= 23)
        {
            FT(index);
        }

        else if(index == 24)
        {
            // As in every hub jump in this file, RecentArea is set and RecentPuzzle cleared before
            // GoToHub is called.
            SaveFile.Current.RecentArea = "Area_Index";
            World.RecentPuzzle = null;
            World.GoToHub();
            World.State = World.WS.Playing;
        }

        else if(index == 25)
        {
            SaveFile.Current.RecentArea = "Area_Intro";
            World.RecentPuzzle = null;
            Menu(PauseMenu.M.LanguageStartup);
            // Must follow Menu, which resets Select to 0 and rebuilds OptionNames. IndexOf gives
            // -1 if the language is not listed.
            PauseMenu.Select = PauseMenu.OptionNames.IndexOf(Prefs.Language);
        }

        else if(index == 26)
        {
            // Cleared before the jump to the save-file startup level.
            World.hubLoaded = false;
            World.GoToSaveFilesStartupLevel();
            World.FirstLevelSinceStartup = true;
            World.State = World.WS.Playing;
        }

        else if(index == 27)
        {
            World.GoToLevel("enter");
            World.State = World.WS.Playing;
            // Pages 27 and 28 load the same level and differ only in this flag, 1 or 2.
            showControls = 1;
        }

        else if(index == 28)
        {
            World.GoToLevel("enter");
            World.State = World.WS.Playing;
            showControls = 2;
        }

        else if(index == 29)
        {
            Tip(0);
        }

        else if(index == 30)
        {
            Tip(1);
        }

        else if(index == 31)
        {
            Tip(2);
        }

        else if(index == 32)
        {
            Tip(3);
        }

        else if(index == 33)
        {
            Tip(4);
        }

        else if(index == 34)
        {
            Tip(5);
        }

        else if(index == 35)
        {
            Reception(false);
        }

        else if(index == 36)
        {
            Reception(true);
        }

        else if(index == 37)
        {
            World.GoToLevel("test_demo_end");
            World.State = World.WS.Playing;
        }

        else if(index == 38)
        {
            World.GoToHub();
            PauseMenu.StartCredits();
        }

        else if(index == 39)
        {
            // Pages 39 and 40 show the same pause menu, over the hub and over the "enter" level.
            Menu(PauseMenu.M.Pause);
            World.GoToHub();
        }

        else if(index == 40)
        {
            Menu(PauseMenu.M.Pause);
            World.GoToLevel("enter");
        }

        else if(index == 41)
        {
            Menu(PauseMenu.M.Settings);
        }

        else if(index == 42)
        {
            Menu(PauseMenu.M.Movement);
        }
        else if(index == 43)
        {
            Menu(PauseMenu.M.Movement);
            // Same menu as page 42, with this flag as the only difference.
            repeatInputDelayOff = true;
        }

        else if(index == 44)
        {
            Menu(PauseMenu.M.Display);
        }

        else if(index == 45)
        {
            Menu(PauseMenu.M.Controls);
        }

        else if(index == 46)
        {
            Menu(PauseMenu.M.KeyboardControls);
        }
        else if(index == 47)
        {
            Menu(PauseMenu.M.KeyboardControls);
            // Pages 46/47 and 48/49 differ only in the rebinding flag.
            rebinding = true;
        }

        else if(index == 48)
        {
            Menu(PauseMenu.M.GamepadControls);
        }
        else if(index == 49)
        {
            Menu(PauseMenu.M.GamepadControls);
            rebinding = true;
        }

        else if(index == 50)
        {
            Menu(PauseMenu.M.Bonus);
        }

        else if(index == 51)
        {
            Menu(PauseMenu.M.Language);
            PauseMenu.Select = PauseMenu.OptionNames.IndexOf(Prefs.Language);
        }

        else if(index == 52)
        {
            Menu(PauseMenu.M.SaveSlot);
            // Slot data is reread for each save-slot page, so it shows the slots currently on
            // disk.
            PauseMenu.slotData = SaveFile.ReadSlots();
        }

        else if(index == 53)
        {
            Menu(PauseMenu.M.EraseChoose);
            PauseMenu.slotData = SaveFile.ReadSlots();
        }

        else if(index == 54)
        {
            Menu(PauseMenu.M.EraseConfirm);
            PauseMenu.slotData = SaveFile.ReadSlots();
        }

        else if(index == 55)
        {
            Menu(PauseMenu.M.EraseConfirm2);
            PauseMenu.slotData = SaveFile.ReadSlots();
        }

        else if(index == 56)
        {
            Menu(PauseMenu.M.Extras);
        }

        else if(index == 57)
        {
            Menu(PauseMenu.M.CustomLevels);
        }

        else if(index == 58)
        {
            MenuTip(0);
        }

        else if(index == 59)
        {
            MenuTip(1);
        }

        else if(index == 60)
        {
            MenuTip(2);
        }

        else if(index == 61)
        {
            MenuTip(3);
        }

        else if(index == 62)
        {
            MenuTip(4);
        }

        else if(index == 63)
        {
            Menu(PauseMenu.M.Links);
        }

        else if(index == 64)
        {
            Menu(PauseMenu.M.DemoLinks);
        }

        else if(index == 65)
        {
            Gal(0);
        }

        else if(index == 66)
        {
            Gal(1);
        }

        else if(index == 67)
        {
            Gal(2);
        }

        else if(index == 68)
        {
            Gal(3);
        }

        else if(index == 69)
        {
            Gal(4);
        }

        else if(index == 70)
        {
            Gal(5);
        }

        else if(index == 71)
        {
            Gal(6);
        }

        else if(index == 72)
        {
            Gal(7);
        }

        else if(index == 73)
        {
            Gal(8);
        }

        else if(index == 74)
        {
            Gal(9);
        }

        else if(index == 75)
        {
            Gal(10);
        }

        else if(index == 76)
        {
            Gal(11);
        }

        else if(index == 77)
        {
            Gal(12);
        }

        else if(index == 78)
        {
            Menu(PauseMenu.M.Break);
        }

        else if(index == maxIndex)
        {
            Menu(PauseMenu.M.BreakMusic);
            // Highlights the second-to-last option rather than the first.
            PauseMenu.Select = PauseMenu.OptionNames.Count - 2;
        }

        else
        {
            // Only reached when index was set outside 0..maxIndex from elsewhere.
            Debug.LogWarning("Unrecognized localization test index: " + index);
        }
    }

    /// <summary>
    /// Opens the reception hub and moves the player within its outer level to (4,4), or to (4,6)
    /// for the 100% version. Block lists are recomputed after the move.
    /// </summary>
    private static void Reception(bool hundredPercent)
    {
        SaveFile.Current.RecentArea = "Area_Reception";
        World.RecentPuzzle = null;
        World.GoToHub();
        World.State = World.WS.Playing;

        int y = 4;
        if(hundredPercent)
        {
            y = 6; // 100% blocks
        }

        Block player = World.FindPlayerBlock();

        Movement.MoveBlock(player, player.OuterLevel, 4, y);
        World.ComputeBlockLists();
    }

    /// <summary>
    /// Opens the tips hub and places the player. Tip 0 goes to (3,2); any other tip n goes to
    /// (n,5), so Tip(3) uses (3,5).
    /// </summary>
    private static void Tip(int index)
    {
        SaveFile.Current.RecentArea = "_Area_Tips";
        World.RecentPuzzle = null;
        World.GoToHub();
        World.State = World.WS.Playing;

        Block player = World.FindPlayerBlock();

        if(index == 0)
        {
            Movement.MoveBlock(player, player.OuterLevel, 3, 2);
        }
        else
        {
            Movement.MoveBlock(player, player.OuterLevel, index, 5);
        }

        World.ComputeBlockLists();
    }

    /// <summary>
    /// Both values are assigned after Gallery.Start, so these are the ones left in place.
    /// </summary>
    private static void Gal(int index)
    {
        World.State = World.WS.Gallery;
        Gallery.Start();
        Gallery.galleryT = 1.0f;
        Gallery.index = index;
    }

    /// <summary>
    /// Jumps to the intro hub only when not already in a hub. It then starts fast travel with moveT
    /// at 1.0 and sets the state. FTIndex must be set before MovePlayerToFTIndex is called.
    /// </summary>
    private static void FT(int index)
    {
        if(!World.InHub())
        {
            SaveFile.Current.RecentArea = "Area_Intro";
            World.RecentPuzzle = null;
            World.GoToHub();
        }

        FastTravel.Start();
        FastTravel.moveT = 1.0f;

        World.State = World.WS.FastTravel;
        FastTravel.FTIndex = index;
        FastTravel.MovePlayerToFTIndex();
    }

    /// <summary>
    /// Select is reset to 0 before the option names are rebuilt, so any caller that needs another
    /// selection must set it after this returns.
    /// </summary>
    private static void Menu(PauseMenu.M m)
    {
        World.State = World.WS.Paused;
        PauseMenu.Menu = m;
        PauseMenu.Select = 0;
        PauseMenu.UpdateOptionNames();
    }

    private static void MenuTip(int index)
    {
        Menu(PauseMenu.M.Tips);
        PauseMenu.tipIndex = index;
    }
}
