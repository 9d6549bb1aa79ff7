/*
 * Plays all of the game's music and sound effects through FMOD Studio. Init must run once before
 * anything else: it turns each event path into a GUID and resolves each parameter ID that later
 * calls use. Update runs every frame. It sets bus volumes and starts or stops the pause and
 * credits music on each change of state. It also picks one area music track, reading World,
 * PauseMenu, Hub, Break and SaveFile state to do so, and it drives that track's parameters. The
 * Play methods and DoImpulseMovedSounds each create a one-shot instance, start it and release it
 * at once.
 */
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using System;
using System.Linq;

public class FMODSquare : MonoBehaviour
{
    /// <summary>
    /// The position in this array is the music index that AreaNameToFMODIndex,
    /// Hub.puzzleData[...].musicArea and Update use. Pause must stay at 20 and Credits at 21 to
    /// match Menu_Paused and Menu_Credits.
    /// </summary>
    public static string[] AreaRefs = new string[] {"event:/Music/Area_00_Intro", "event:/Music/Area_01_Enter", "event:/Music/Area_02_Empty", "event:/Music/Area_03_Eat", "event:/Music/Area_04_Reference", "event:/Music/Area_05_Center", "event:/Music/Area_06_Clone", "event:/Music/Area_07_Transfer", "event:/Music/Area_08_Open", "event:/Music/Area_09_Flip", "event:/Music/Area_10_Cycle", "event:/Music/Area_11_Swap", "event:/Music/Area_12_Player", "event:/Music/Area_13_Possess", "event:/Music/Area_14_Wall", "event:/Music/Area_15_InfiniteExit", "event:/Music/Area_16_InfiniteEnter", "event:/Music/Area_17_MultiInfinite", "event:/Music/Area_18_Reception", "event:/Music/Area_19_Appendix", "event:/Music/Pause", "event:/Music/Credits"};
    static string PauseRef = "event:/Music/Pause";
    static string CreditsRef = "event:/Music/Credits";
    static string MoveRef = "event:/SFX/Move";
    static string BumpRef = "event:/SFX/Bump";
    static string EnterRef = "event:/SFX/Enter";
    static string PossessRef = "event:/SFX/Possess";
    static string UndoRef = "event:/SFX/Undo";
    static string RedoRef = "event:/SFX/Redo";
    static string RestartRef = "event:/SFX/Restart";
    static string BoxOnTargetRef = "event:/SFX/BoxOnTarget";
    static string BoxOffTargetRef = "event:/SFX/BoxOffTarget";
    static string WinRef = "event:/SFX/Win";
    static string HopIntoPuzzleRef = "event:/SFX/HopIntoPuzzle";
    static string HopOutOfPuzzleRef = "event:/SFX/HopOutOfPuzzle";
    static string LandingRef = "event:/SFX/Landing";
    static string ChallengeOneShotRef = "event:/SFX/ChallengeOneShot";
    static string SpecialOneShotRef = "event:/SFX/SpecialOneShot";
    static string MenuOpenRef = "event:/SFX/MenuOpen";
    static string MenuUpRef = "event:/SFX/MenuUp";
    static string MenuDownRef = "event:/SFX/MenuDown";
    static string MenuSelectRef = "event:/SFX/MenuSelect";
    static string MenuVolumeSliderRef = "event:/SFX/MenuVolumeSlider";
    static string MenuMusicVolumeSliderRef = "event:/SFX/MenuMusicVolumeSlider";
    static string MenuCloseRef = "event:/SFX/MenuClose";
    static string HubWallPopRef = "event:/SFX/HubWallPop";
    static string CelebrationPopRef = "event:/SFX/CelebrationPop";
    static string CelebrationBigPopRef = "event:/SFX/CelebrationBigPop";
    static string PauseSnapshotRef = "snapshot:/Pause";
    static string ReverseSnapshotRef = "snapshot:/Reverse";
    static string MusicBus = "bus:/MusicSettingsMenu";
    static string SFXBus = "bus:/SFXSettingsMenu";
    /// <summary>
    /// Maps a save-file area name to an index in AreaRefs. Several names share one track: every
    /// Reception-family name maps to 18, and the Appendix-family names map to 19. A name that is
    /// not listed makes Update log a warning and play no area music.
    /// </summary>
    public static Dictionary<string, int> AreaNameToFMODIndex = new Dictionary<string, int>()
    {
        {"Area_Intro",			0},
        {"Area_Enter",			1},
        {"_Area_Tips",			1},
        {"Area_Empty",			2},
        {"Area_Eat",			3},
        {"Area_Reference",		4},
        {"Area_Center",			5},
        {"Area_Clone",			6},
        {"Area_Transfer",		7},
        {"Area_Open",			8},
        {"Area_Flip",			9},
        {"Area_Cycle",			10},
        {"Area_Swap",			11},
        {"Area_Player",			12},
        {"Area_Possess",		13},
        {"Area_Wall",			14},
        {"Area_InfiniteExit",	15},
        {"Area_InfiniteEnter",	16},
        {"Area_MultiInfinite",	17},
        {"Area_Reception",		18},
        {"Area_Index",			18},
        {"Area_Gallery",		18},
        {"Area_Challenge",		18},
        {"_Area_100Percent",	18},
        {"Area_Appendix",		19},
        {"Area_Priority",		19},
        {"Area_Extrude",		19},
        {"Area_Push",			19},
        {"_Demo_End",			4},
        {"Menu_Paused",			20},
        {"Menu_Credits",		21},
    };
    /// <summary>
    /// Caches the GUID so that later CreateInstance calls can skip the path lookup. Storing the
    /// same path again just overwrites the entry with the same value.
    /// </summary>
    static void StoreGUID(string eventRef)
    {
        stringToGUID[eventRef] = RuntimeManager.PathToGUID(eventRef);
    }
    /// <summary>
    /// Must run before Update or any Play method, because those index stringToGUID and the
    /// parameter IDs filled in here. A missing key would throw KeyNotFoundException.
    /// </summary>
    public void Init()
    {
        instance = this;
        if (!DoFMODLogic)
            return;
        for (int i = 0; i < AreaRefs.Length; i++)
            StoreGUID(AreaRefs[i]);
        StoreGUID(PauseRef);
        StoreGUID(CreditsRef);
        StoreGUID(MoveRef);
        StoreGUID(BumpRef);
        StoreGUID(EnterRef);
        StoreGUID(PossessRef);
        StoreGUID(UndoRef);
        StoreGUID(RedoRef);
        StoreGUID(RestartRef);
        StoreGUID(BoxOnTargetRef);
        StoreGUID(BoxOffTargetRef);
        StoreGUID(WinRef);
        StoreGUID(HopIntoPuzzleRef);
        StoreGUID(HopOutOfPuzzleRef);
        StoreGUID(LandingRef);
        StoreGUID(ChallengeOneShotRef);
        StoreGUID(SpecialOneShotRef);
        StoreGUID(MenuOpenRef);
        StoreGUID(MenuUpRef);
        StoreGUID(MenuDownRef);
        StoreGUID(MenuSelectRef);
        StoreGUID(MenuVolumeSliderRef);
        StoreGUID(MenuMusicVolumeSliderRef);
        StoreGUID(MenuCloseRef);
        StoreGUID(HubWallPopRef);
        StoreGUID(CelebrationPopRef);
        StoreGUID(CelebrationBigPopRef);

        // Builds one AreaParams per AreaRefs entry so that Update can index it by currentArea.
        areaParams = new AreaParams[AreaRefs.Length];
        for (int i = 0; i < AreaRefs.Length; i++)
        {
            string aRef = AreaRefs[i];
            // The Pause and Credits entries get empty AreaParams and no parameter lookup, because
            // their music is started separately in Update.
            if (aRef == PauseRef || aRef == CreditsRef)
            {
                areaParams[i] = new AreaParams();
                continue;
            }
            areaParams[i] = new AreaParams()
            {
                InPuzzle = GlobalParamID(aRef, "InPuzzle"),
                PlayerOutside = GlobalParamID(aRef, "PlayerOutside"),
                Paused = GlobalParamID(aRef, "Paused"),
                ChallengePuzzle = GlobalParamID(aRef, "ChallengePuzzle"),
            };
            // In demo builds only index 1 looks up InTheVoid. Every other area keeps the default
            // PARAMETER_ID value.
            if (i == 1 || !World.Demo)
                areaParams[i].InTheVoid = GlobalParamID(aRef, "InTheVoid");
            // Only the intro track (index 0) has a Title parameter, so its ID is kept in its own
            // field.
            if (i == 0)
                Area0Title = GlobalParamID(aRef, "Title");
        }
        MovePush = GlobalParamID(MoveRef, "Push");
        UndoPush = GlobalParamID(UndoRef, "Push");
        RedoPush = GlobalParamID(RedoRef, "Push");
        EnterLength = GlobalParamID(EnterRef, "Length");
        EnterDepthChange = GlobalParamID(EnterRef, "DepthChange");
        EnterInf = GlobalParamID(EnterRef, "InfinityEnter");
        PossessNum = GlobalParamID(PossessRef, "Possess");
        WinLength = GlobalParamID(WinRef, "Length");
        CelebrationPopT = GlobalParamID(CelebrationPopRef, "PopT");
        LandingDepthChange = GlobalParamID(LandingRef, "DepthChange");
        
        // Both snapshots are started once here and keep running. Afterwards only their parameters,
        // or the global "Reverse" parameter, change from frame to frame.
        PauseSnapshot = RuntimeManager.CreateInstance(PauseSnapshotRef);
        PauseSnapshotPaused = LocalParamID(PauseSnapshot, "Paused");
        PauseSnapshot.start();

        ReverseSnapshot = RuntimeManager.CreateInstance(ReverseSnapshotRef);
        ReverseSnapshot.start();

        Music = RuntimeManager.GetBus(MusicBus);
        SFX = RuntimeManager.GetBus(SFXBus);
    }
    /// <summary>
    /// IDs resolved once in Init, so that per-frame and per-sound calls set parameters by ID
    /// instead of by name.
    /// </summary>
    static PARAMETER_ID Area0Title;
    static PARAMETER_ID PauseSnapshotPaused;
    static PARAMETER_ID MovePush;
    static PARAMETER_ID UndoPush;
    static PARAMETER_ID RedoPush;
    static PARAMETER_ID EnterLength;
    static PARAMETER_ID EnterDepthChange;
    static PARAMETER_ID EnterInf;
    static PARAMETER_ID PossessNum;
    static PARAMETER_ID WinLength;
    static PARAMETER_ID CelebrationPopT;
    static PARAMETER_ID LandingDepthChange;
    /// <summary>
    /// A value of -1 means no area music instance exists. Area is valid only while this is greater
    /// than -1.
    /// </summary>
    static int currentArea = -1;
    static EventInstance Area;
    /// <summary>
    /// This flag records whether a Pause music instance currently exists, so that Update acts only
    /// when the paused state changes. The credits flag works the same way for Credits.
    /// </summary>
    static bool pause = false;
    static EventInstance Pause;
    static bool credits = false;
    static EventInstance Credits;
    static EventInstance Win;
    static EventInstance PauseSnapshot;
    static EventInstance ReverseSnapshot;
    /// <summary>
    /// Cached parameter IDs for one area music event. Update writes all five of them every frame
    /// while that area is playing.
    /// </summary>
    struct AreaParams
    {
        public PARAMETER_ID InPuzzle;
        public PARAMETER_ID PlayerOutside;
        public PARAMETER_ID Paused;
        public PARAMETER_ID ChallengePuzzle;
        public PARAMETER_ID InTheVoid;
    }
    static AreaParams[] areaParams;
    static bool DoFMODLogic = true;
    static FMODSquare instance;
    public static void Update()
    {
        if (!DoFMODLogic)
            return;
        // quitOutT runs from 1 down to 0 over the quit fade. It caps the music volume so that the
        // music fades out along with the screen.
        float quitOutT = 1;
        if (World.QuitFadeOut)
            quitOutT = 1 - World.QuitFadeOutT / World.QuitFadeOutLength;
        if (quitOutT < 0)
            quitOutT = 0;

        // The volume is squared to give a curve that sounds more even. Example: MusicVolume 50
        // gives 0.5, which becomes 0.25. If a quit fade is three quarters done, quitOutT is 0.25,
        // the minimum is 0.25, and the volume set is 0.0625.
        float musicVol = Mathf.Min(Prefs.MusicVolume / 100f, quitOutT);
        musicVol *= musicVol;
        Music.setVolume(musicVol);

        float soundVol = Prefs.SoundVolume / 100f;
        soundVol *= soundVol;
        SFX.setVolume(soundVol);

        // Paused counts only the real pause menu. The break menu, the stuck title screen and the
        // language startup menu are not treated as pauses.
        bool onTitle = Draw.CameraMode == Draw.CM.Title && Draw.TitleStuck;
        bool paused = World.State == World.WS.Paused
            && !PauseMenu.InBreakMenu()
            && !onTitle
            && PauseMenu.Menu != PauseMenu.M.LanguageStartup;
        // Pause music is created on the frame pausing begins. It is stopped with a fade-out and
        // released on the frame pausing ends, so at most one instance exists at a time.
        if (paused && !pause)
        {
            pause = true;
            Pause = RuntimeManager.CreateInstance(stringToGUID[PauseRef]);
            Pause.start();
        }
        else if (!paused && pause)
        {
            pause = false;
            Pause.stop(STOP_MODE.ALLOWFADEOUT);
            Pause.release();
        }

        PauseSnapshot.setParameterByID(PauseSnapshotPaused, paused ? 1 : 0);

        FMOD.Studio.System sys = RuntimeManager.StudioSystem;
        sys.setParameterByName("Reverse", World.AudioUndoMode ? 1 : 0);

        // Credits music is kept off while paused, so the pause track and the credits track never
        // overlap.
        bool inCredits = (World.State == World.WS.Credits || World.EndZoom) && !onTitle && !paused;
        if (inCredits && !credits)
        {
            credits = true;
            Credits = RuntimeManager.CreateInstance(stringToGUID[CreditsRef]);
            Credits.start();
        }
        else if (!inCredits && credits)
        {
            credits = false;
            Credits.stop(STOP_MODE.ALLOWFADEOUT);
            Credits.release();
        }

        bool fastTravel = World.State == World.WS.FastTravel;
        bool menuOpen = paused || inCredits;

        // A null RecentArea falls back to the intro track.
        string recentArea = SaveFile.Current.RecentArea ?? "Area_Intro";
        if (!AreaNameToFMODIndex.TryGetValue(recentArea, out int area))
            area = -1;

        // The rules below run in order, and a later one overrides an earlier one. The order is:
        // recent area, then the puzzle's own musicArea, then the title (0), then language startup
        // and credits (-1 each), then a custom level's choice, then random music, and last break
        // music. Example: a randomized track is still replaced by break music during a break.
        if (Hub.puzzleData.ContainsKey(World.currentLevelName) && Hub.puzzleData[World.currentLevelName].musicArea != -1)
            area = Hub.puzzleData[World.currentLevelName].musicArea;

        if (area == -1)
            Debug.LogWarning("in FMOD update, area was -1. This should not happen. recentArea: " + recentArea);
        // An out-of-range index is turned into -1 so that AreaRefs is never indexed past its end.
        if (area >= AreaRefs.Length)
        {
            Debug.LogWarning("in FMOD update, area was greater than num areas. This should not happen. recentArea: " + recentArea);
            area = -1;
        }

        if (onTitle)
            area = 0;
        if (World.State == World.WS.Paused
            && PauseMenu.Menu == PauseMenu.M.LanguageStartup
            && !World.LanguageStartupAnim)
            area = -1;
        if (inCredits)
            area = -1;
        if (World.currentLevelName == "custom_level")
            area = World.customLevelMusic;
        if (SaveFile.Current.RandomizeMusic && World.randomMusic != -1)
            area = World.randomMusic;

        if ((World.State == World.WS.Break && !Break.leaving)
            || PauseMenu.InBreakMenu())
            area = Break.breakMusic;

        // When the track changes, the old instance fades out and is released before the new one is
        // created. Setting area to -1 leaves nothing playing.
        if (area != currentArea)
        {
            if (currentArea > -1)
            {
                Area.stop(STOP_MODE.ALLOWFADEOUT);
                Area.release();
            }
            currentArea = area;
            if (currentArea > -1)
            {
                string aRef = AreaRefs[currentArea];
                Area = RuntimeManager.CreateInstance(stringToGUID[aRef]);
                SetAreaPaused(menuOpen);
                Area.start();
            }
        }

        if (currentArea > -1)
        {
            AreaParams param = areaParams[currentArea];
            bool breaks = World.State == World.WS.Break || PauseMenu.InBreakMenu();
            // InPuzzle is also forced on for the title, fast travel and breaks, even though those
            // take place in the hub.
            bool inPuzzle = !World.InHub() || onTitle || fastTravel || breaks;
            bool challengePuzzle = Hub.puzzleData.ContainsKey(World.currentLevelName) && Hub.puzzleData[World.currentLevelName].hard == 1;
            // In the hub, when the recent area is the challenge area and no challenge music area
            // is set, the track plays in its puzzle and challenge mode (except on the title
            // camera).
            if (World.InHub() && SaveFile.Current.RecentArea == "Area_Challenge" && World.challengeMusicArea == -1 && Draw.CameraMode != Draw.CM.Title)
            {
                inPuzzle = true;
                challengePuzzle = true;
            }
            // The off value is 0.05 rather than 0.
            Area.setParameterByID(param.InPuzzle, inPuzzle ? 1 : 0.05f);
            Area.setParameterByID(param.PlayerOutside, World.PlayerOutside || onTitle || fastTravel ? 1 : 0);
            bool inVoid = World.WentToInfZone;
            // Being in the void also sets the Paused parameter, the same as an open menu or the
            // credits.
            Area.setParameterByID(param.Paused, menuOpen || inVoid ? 1 : 0);
            Area.setParameterByID(param.ChallengePuzzle, challengePuzzle ? 1 : 0);
            Area.setParameterByID(param.InTheVoid, inVoid ? 1 : 0);
            if (currentArea == 0)
                Area.setParameterByID(Area0Title, onTitle ? 1 : 0);
        }

        SetAreaPaused(menuOpen);
    }
    static void SetAreaPaused(bool paused)
    {
        if (currentArea == -1)
            return;
    }
    /// <summary>
    /// Release right after start lets FMOD free the instance once it finishes, so the caller keeps
    /// no handle to it.
    /// </summary>
    static void StartAndRelease(string eventRef)
    {
        EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[eventRef]);
        snd.start();
        snd.release();
    }
    public static void PlayBump()
    {
        StartAndRelease(BumpRef);
    }
    public static void PlayUndo(bool push)
    {
        EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[UndoRef]);
        snd.setParameterByID(UndoPush, push ? 1 : 0);
        snd.start();
        snd.release();
    }
    public static void PlayRedo(bool push)
    {
        EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[RedoRef]);
        snd.setParameterByID(RedoPush, push ? 1 : 0);
        snd.start();
        snd.release();
    }
    public static void PlayRestart()
    {
        StartAndRelease(RestartRef);
    }
    public static void PlayBoxOnTarget()
    {
        StartAndRelease(BoxOnTargetRef);
    }
    public static void PlayBoxOffTarget()
    {
        StartAndRelease(BoxOffTargetRef);
    }
    /// <summary>
    /// Selects the one-shot by difficulty: 1 plays the challenge sound, 2 plays the special sound,
    /// and any other value plays the normal hop-in sound.
    /// </summary>
    public static void PlayHopIn(int hard)
    {
        string eventRef = HopIntoPuzzleRef;
        if (hard == 1) eventRef = ChallengeOneShotRef;
        if (hard == 2) eventRef = SpecialOneShotRef;
        StartAndRelease(eventRef);
    }
    public static void PlayHopOut()
    {
        StartAndRelease(HopOutOfPuzzleRef);
    }
    /// <summary>
    /// Passes the signed depth change straight into the event's DepthChange parameter.
    /// </summary>
    public static void PlayLanding(int depthChange)
    {
        EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[LandingRef]);
        snd.setParameterByID(LandingDepthChange, depthChange);
        snd.start();
        snd.release();
    }
    public static void PlayMenuOpen()
    {
        StartAndRelease(MenuOpenRef);
    }
    public static void PlayMenuUp()
    {
        StartAndRelease(MenuUpRef);
    }
    public static void PlayMenuDown()
    {
        StartAndRelease(MenuDownRef);
    }
    public static void PlayMenuSelect()
    {
        StartAndRelease(MenuSelectRef);
    }
    public static void PlayMenuVolumeSlider()
    {
        StartAndRelease(MenuVolumeSliderRef);
    }
    public static void PlayMenuMusicVolumeSlider()
    {
        StartAndRelease(MenuMusicVolumeSliderRef);
    }
    public static void PlayMenuClose()
    {
        StartAndRelease(MenuCloseRef);
    }
    public static void PlayHubWallPop()
    {
        StartAndRelease(HubWallPopRef);
    }
    public static void PlayCelebrationPop(float popT)
    {
        EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[CelebrationPopRef]);
        snd.setParameterByID(CelebrationPopT, popT);
        snd.start();
        snd.release();
    }
    public static void PlayCelebrationBigPop()
    {
        StartAndRelease(CelebrationBigPopRef);
    }
    /// <summary>
    /// The handle stays in Win, but it is released at once, so the event still plays its full
    /// length and is then freed.
    /// </summary>
    public static void StartWin()
    {
        Win = RuntimeManager.CreateInstance(stringToGUID[WinRef]);
        Win.setParameterByID(WinLength, 1.5f);
        Win.start();
        Win.release();
    }
    /// <summary>
    /// Per-block summary of one turn's moves. It records whether the block entered or exited at
    /// least once, and whether any of those moves was infinite.
    /// </summary>
    class BlockMove
    {
        public bool enter, exit, inf;
        public int depthChange;
    }
    /// <summary>
    /// Collects this turn's Movement.moves per block and sorts each block into entered only, exited
    /// only, or both. It then plays one sound per category that is present. While possessing, it
    /// plays Possess with the value +1, -1 or 0. Otherwise it plays Enter with DepthChange +1, -1
    /// or 0, and then one Move sound.
    /// </summary>
    public static void DoImpulseMovedSounds(Block playerBlock, float animLength)
    {
        if (!DoFMODLogic)
            return;

        animLength = 0.4f / 1;

        // One block can appear in several moves in a single turn. It is merged into one BlockMove
        // so that a block which both enters and exits counts as "both" and not as two separate
        // sounds.
        Dictionary<Block, BlockMove> blocks = new Dictionary<Block, BlockMove>();
        bool push = false;
        foreach (Movement.Move move in Movement.moves)
        {
            if (!blocks.ContainsKey(move.block))
                blocks[move.block] = new BlockMove();
            BlockMove blockMove = blocks[move.block];

            if (move.moveType == Movement.MoveType.Enter)
            {
                blockMove.enter = true;
                blockMove.depthChange++;
                if (move.infEnterNum != -1)
                    blockMove.inf = true;
            }
            else if (move.moveType == Movement.MoveType.Exit)
            {
                blockMove.exit = true;
                blockMove.depthChange--;
                if (move.infExitNum != -1)
                    blockMove.inf = true;
            }

            // Moving any block other than the player counts as a push. The result selects the push
            // variant of the Move sound and is also stored on the current undo turn.
            if (move.block != playerBlock)
                push = true;
        }
        UndoManager.CurrentTurn.PushSound = push;

        bool aEnter = false, aExit = false, aBoth = false;
        bool aEnterInf = false, aExitInf = false, aBothInf = false;
        foreach (KeyValuePair<Block, BlockMove> par in blocks)
        {
            BlockMove blockMove = par.Value;
            if (blockMove.enter && !blockMove.exit)
            {
                aEnter = true;
                if (blockMove.inf)
                    aEnterInf = true;
            }
            else if (!blockMove.enter && blockMove.exit)
            {
                aExit = true;
                if (blockMove.inf)
                    aExitInf = true;
            }
            else if (blockMove.enter && blockMove.exit)
            {
                aBoth = true;
                if (blockMove.inf)
                    aBothInf = true;
            }
        }

        if (Movement.Possess)
        {
            if (aEnter)
            {
                EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[PossessRef]);
                snd.setParameterByID(PossessNum, 1);
                snd.start();
                snd.release();
            }
            if (aExit)
            {
                EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[PossessRef]);
                snd.setParameterByID(PossessNum, -1);
                snd.start();
                snd.release();
            }
            // The neutral Possess sound plays when some block both entered and exited, or when no
            // block entered or exited at all. In a pure enter or exit turn only the signed sounds
            // play.
            if (aBoth || (!aEnter && !aExit))
            {
                EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[PossessRef]);
                snd.setParameterByID(PossessNum, 0);
                snd.start();
                snd.release();
                return;
            }
        }
        else
        {
            if (aEnter)
            {
                EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[EnterRef]);
                snd.setParameterByID(EnterDepthChange, 1);
                snd.setParameterByID(EnterInf, aEnterInf ? 1 : 0);
                snd.setParameterByID(EnterLength, animLength);
                snd.start();
                snd.release();
            }
            if (aExit)
            {
                EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[EnterRef]);
                snd.setParameterByID(EnterDepthChange, -1);
                snd.setParameterByID(EnterInf, aExitInf ? 1 : 0);
                snd.setParameterByID(EnterLength, animLength);
                snd.start();
                snd.release();
            }
            if (aBoth)
            {
                // The shorter length is used only for the combined enter-and-exit sound.
                animLength = 0.2f / 1;

                EventInstance snd = RuntimeManager.CreateInstance(stringToGUID[EnterRef]);
                snd.setParameterByID(EnterDepthChange, 0);
                snd.setParameterByID(EnterInf, aBothInf ? 1 : 0);
                snd.setParameterByID(EnterLength, animLength);
                snd.start();
                snd.release();
            }
            EventInstance snd2 = RuntimeManager.CreateInstance(stringToGUID[MoveRef]);
            snd2.setParameterByID(MovePush, push ? 1 : 0);
            snd2.start();
            snd2.release();
        }
    }

    /// <summary>
    /// Reads a parameter ID from a live instance's own event description. Init uses it for the
    /// pause snapshot.
    /// </summary>
    static PARAMETER_ID LocalParamID(EventInstance inst, string param)
    {
        inst.getDescription(out EventDescription eventDesc);
        eventDesc.getParameterDescriptionByName(param, out PARAMETER_DESCRIPTION parameter);
        return parameter.id;
    }
    /// <summary>
    /// If the event or the parameter is not found, this only logs a warning and still returns
    /// whatever ID the lookup left. Init therefore never stops on a missing parameter.
    /// </summary>
    static PARAMETER_ID GlobalParamID(string eventName, string param)
    {
        EventDescription eventDesc = RuntimeManager.GetEventDescription(eventName);
        if (!eventDesc.isValid())
            Debug.LogWarning('"' + eventName + "\" gave an invalid event description");
        eventDesc.getParameterDescriptionByName(param, out PARAMETER_DESCRIPTION parameter);
        if (((string)parameter.name).Length == 0)
            Debug.LogWarning(eventName + "'s param \"" + param + "\" not found");
        return parameter.id;
    }
    static Bus Music;
    static Bus SFX;
    static Dictionary<string, Guid> stringToGUID = new Dictionary<string, Guid>();
}
