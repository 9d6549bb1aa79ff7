/*
 * Loads puzzle records, links between puzzles, colour palettes, achievement groups and colour
 * shuffle targets from text resources into static tables, then uses them to answer lookups and to
 * place the player when the hub starts. LoadPuzzleData has to run first: the lookups,
 * AchievementGroupWon and PositionPlayerOnHubStart all read the dictionaries it fills. Player
 * placement tries three cases in priority order: an unlock-all reposition, a return from the most
 * recent puzzle, then the most recent hub area. ComputeDelta hands its answer back through the
 * private dx/dy fields, so its caller must read them straight after calling it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Hub
{
    /// <summary>
    /// One record per scene name, built from one line of puzzle_data; thumbnail is not filled in by
    /// the loader here.
    /// </summary>
    public class PuzzleData
    {
        public int music;
        public int musicArea;
        public int palette;
        public int hard;
        public bool eyesJump;
        public string referenceName;
        public string referenceNameWithOldLetter;
        public Texture thumbnail;
    }
    /// <summary>
    /// Index of the PuzzleLine entries that leave (fromMe) and arrive at (toMe) each scene.
    /// </summary>
    public class PuzzleLineRef
    {
        public List<PuzzleLine> fromMe;
        public List<PuzzleLine> toMe;
    }
    /// <summary>
    /// Filled from the palettes resource; any colour a palette block does not list keeps the
    /// default HSV (all components zero).
    /// </summary>
    public class Palette
    {
        public HSV root;
        public Hub.HSV blue;
        public Hub.HSV green;
        public Hub.HSV orange;
        public Hub.HSV player;
        public Hub.HSV teal;
    }
    public struct HSV
    {
        public float hue;
        public float sat;
        public float val;
    }
    public struct PuzzleLine
    {
        public string from;
        public string to;
        public bool immediate;
    }
    /// <summary>
    /// Every line read from puzzle_lines, in file order.
    /// </summary>
    public static PuzzleLine[] puzzleLines;
    public static Dictionary<string, PuzzleData> puzzleData = new Dictionary<string, PuzzleData>();
    public static Dictionary<string, PuzzleLineRef> puzzleLineRefs = new Dictionary<string, PuzzleLineRef>();
    /// <summary>
    /// Assigned the same array instance as puzzleNamesForWalking, so it keeps the file order rather
    /// than a separate sort.
    /// </summary>
    public static string[] puzzleNamesSorted;
    public static string[] puzzleNamesForWalking;
    /// <summary>
    /// Same names as puzzleNamesForWalking with "hub" inserted at index 0.
    /// </summary>
    public static string[] puzzleNamesForWalkingWithHub;
    public static Dictionary<string, List<string>> achievementGroups = new Dictionary<string, List<string>>();
    public static Palette[] palettes;
    /// <summary>
    /// Output of ComputeDelta: the cell offset from a portal floor at which the player is placed.
    /// </summary>
    private static int dx;
    private static int dy;

    /// <summary>
    /// Accepts only "0" and "1"; anything else, such as "true", throws FormatException and aborts
    /// the load that called it.
    /// </summary>
    public static bool ParseBool(string arg)
    {
        switch (arg) {
            case "0": return false;
            case "1": return true;
        }
        throw new FormatException("Unable to parse bool: " + arg);
    }

    public static void LoadPuzzleData()
    {
        List<string> tempNameStore = new List<string>();
        // Carriage returns are stripped so CRLF files do not leave a '\r' stuck to the last field
        // of each line.
        string[] puzzleDataLines = (Resources.Load("puzzle_data") as TextAsset).text.Replace("\r", "").Split('\n');
        foreach (string line in puzzleDataLines)
        {
            // Blank lines, such as the one after a trailing newline, are skipped.
            if (line == "") continue;
            // Fields are separated by single spaces: scene name, music, music area, palette, hard,
            // eyes-jump flag, reference name; a line with fewer than seven fields throws
            // IndexOutOfRangeException.
            string[] parts = line.Split(' ');
            string sceneName = parts[0];
            int music = int.Parse(parts[1]);
            int musicArea = int.Parse(parts[2]);
            int palette = int.Parse(parts[3]);
            int hard = int.Parse(parts[4]);
            bool eyesJump = ParseBool(parts[5]);
            // The reference name drops the first character of the seventh field, while the full
            // field is kept alongside it; a field "Q12" gives "12" and "Q12".
            string referenceName = parts[6].Substring(1);
            string referenceNameWithOldLetter = parts[6];
            // A repeated scene name replaces the earlier record, but the name is still added to
            // tempNameStore again.
            puzzleData[sceneName] = new PuzzleData
            {
                music = music, 
                palette = palette, 
                hard = hard, 
                eyesJump = eyesJump, 
                referenceName = referenceName, 
                referenceNameWithOldLetter = referenceNameWithOldLetter,
                musicArea = musicArea
            };
            tempNameStore.Add(sceneName);
        }
        puzzleNamesForWalking = tempNameStore.ToArray();
        puzzleNamesSorted = puzzleNamesForWalking;
        // Inserted after the ToArray above, so puzzleNamesForWalking does not get the "hub" entry.
        tempNameStore.Insert(0, "hub");
        puzzleNamesForWalkingWithHub = tempNameStore.ToArray();

        List<Hub.PuzzleLine> puzzleLineList = new List<Hub.PuzzleLine>();
        // Each line holds the source scene, the destination scene and a 0/1 immediate flag.
        string[] lines = (Resources.Load("puzzle_lines") as TextAsset).text.Replace("\r", "").Split('\n');
        foreach (string line in lines)
        {
            if (line == "") continue;
            string[] parts = line.Split(' ');
            string from = parts[0];
            string to = parts[1];
            bool immediate = ParseBool(parts[2]);
            puzzleLineList.Add(new Hub.PuzzleLine
            {
                from = from,
                to = to,
                immediate = immediate
            });
        }
        Hub.puzzleLines = puzzleLineList.ToArray();

        // Gives every known scene empty fromMe/toMe lists so the indexing loop below can add to
        // them directly; an entry that already exists is kept.
        foreach (KeyValuePair<string, PuzzleData> kvp in puzzleData)
        {
            string sceneName = kvp.Key;
            if (!puzzleLineRefs.ContainsKey(sceneName))
            {
                puzzleLineRefs[sceneName] = new PuzzleLineRef();
                puzzleLineRefs[sceneName].fromMe = new List<Hub.PuzzleLine>();
                puzzleLineRefs[sceneName].toMe = new List<Hub.PuzzleLine>();
            }
        }

        // Each line is recorded under both of its endpoints; an endpoint with no puzzle_data entry
        // has no PuzzleLineRef and throws KeyNotFoundException.
        foreach (PuzzleLine line in Hub.puzzleLines)
        {
            puzzleLineRefs[line.from].fromMe.Add(line);
            puzzleLineRefs[line.to].toMe.Add(line);
        }

        List<Palette> paletteList = new List<Palette>();
        // A "palette" line starts a new palette, and each following "name hue sat val" line sets a
        // colour on the most recent one; a colour line before any "palette" line throws because
        // the list is empty.
        string[] allPaletteLines = (Resources.Load("palettes") as TextAsset).text.Replace("\r", "").Split('\n');
        foreach (string line in allPaletteLines)
        {
            if (line == "") continue;
            string[] parts = line.Split(' ');
            if (parts[0] == "palette")
            {
                paletteList.Add(new Palette());
            }
            else
            {
                HSV hsv = new HSV
                {
                    hue = Util.ParseFloat(parts[1]),
                    sat = Util.ParseFloat(parts[2]),
                    val = Util.ParseFloat(parts[3])
                };
                Palette lastPalette = paletteList[paletteList.Count - 1];
                // An unrecognised colour name is still parsed but is then discarded.
                if (parts[0] == "root")   lastPalette.root   = hsv;
                if (parts[0] == "blue")   lastPalette.blue   = hsv;
                if (parts[0] == "green")  lastPalette.green  = hsv;
                if (parts[0] == "orange") lastPalette.orange = hsv;
                if (parts[0] == "player") lastPalette.player = hsv;
                if (parts[0] == "teal")   lastPalette.teal   = hsv;
            }
        }
        palettes = paletteList.ToArray();

        // Each line is a group name followed by the level names that belong to it; a repeated
        // group name replaces the earlier list.
        string[] achievementGroupLines = (Resources.Load("achievement_groups") as TextAsset).text.Replace("\r", "").Split('\n');
        foreach (string line in achievementGroupLines)
        {
            if (line == "") continue;
            string[] parts = line.Split(' ');
            List<string> list = new List<string>();
            for (int i = 1; i < parts.Length; i++)
            {
                list.Add(parts[i]);
            }
            achievementGroups[parts[0]] = list;
        }

        // Unlike the other files, no line is skipped: the k-th line is parsed as an int and
        // written to index k of Draw.shuffleColorTargets.
        string[] colorShuffleLines = (Resources.Load("show_color_indices") as TextAsset).text.Replace("\r", "").Split('\n');
        int k = 0;
        foreach (var line in colorShuffleLines)
        {
            Draw.shuffleColorTargets[k] = int.Parse(line);
            k++;
        }
    }

    /// <summary>
    /// In the demo this is always false; otherwise it is true only when every level in the group is
    /// won, so an empty group counts as won and an unknown group name throws KeyNotFoundException.
    /// </summary>
    public static bool AchievementGroupWon(string groupName)
    {
        if (World.Demo) {
            return false;
        }

        foreach (string levelName in achievementGroups[groupName])
        {
            if (!SaveFile.IsLevelWon(levelName)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns -1 for a scene with no puzzle record.
    /// </summary>
    public static int GetSceneMusic(string sceneName)
    {
        if (puzzleData.ContainsKey(sceneName)) {
            return puzzleData[sceneName].music;
        }
        return -1;
    }

    /// <summary>
    /// Falls back to palette 0 for a scene with no puzzle record.
    /// </summary>
    public static int GetScenePalette(string sceneName)
    {
        if (puzzleData.ContainsKey(sceneName)) {
            return puzzleData[sceneName].palette;
        }
        return 0;
    }

    public static void PositionPlayerOnHubStart(Block player)
    {
        // An unlock-all reposition request takes priority; the first block whose sub-level carries
        // the requested hub area name becomes the target.
        if (World.UnlockAllRepositionAreaName != null)
        {
            Block block = null;
            foreach (Block candidate in World.blocks)
            {
                if (candidate.SubLevel != null && candidate.SubLevel.hubAreaName == World.UnlockAllRepositionAreaName)
                {
                    block = candidate;
                    break;
                }
            }
            if (block == null)
            {
                Debug.LogWarning("Failed to find block with the wanted area name. This should not happen!");
            }
            else
            {
                // When neither puzzles nor the nexus are unlocked and the target area has portals
                // but none of them is unlocked, the request is dropped, RecentArea is pointed at
                // "Area_Intro", and the method returns without moving the player.
                if (!SaveFile.Current.UnlockPuzzles && !SaveFile.Current.NexusUnlocked)
                {
                    bool hasPortal = false;
                    bool anyUnlocked = false;
                    foreach (Floor floor in block.SubLevel.floorList)
                    {
                        if (floor.Type == Floor.FloorType.LevelPortal)
                        {
                            hasPortal = true;
                            if (floor.Unlocked)
                            {
                                anyUnlocked = true;
                                break;
                            }
                        }
                    }
                    if (hasPortal && !anyUnlocked)
                    {
                        World.UnlockAllRepositionAreaName = null;
                        SaveFile.Current.RecentArea = "Area_Intro";
                        World.RecentPuzzle = null;
                        return;
                    }
                }
                // The player is written straight into the target grid cell, but only if that cell
                // is empty. The old cell is cleared first and the start fields are updated so the
                // new cell becomes the reset position.
                int unlockAllRepositionX = World.UnlockAllRepositionX;
                int unlockAllRepositionY = World.UnlockAllRepositionY;
                Level subLevel = block.SubLevel;
                if (subLevel.blocks[unlockAllRepositionX, unlockAllRepositionY] == null)
                {
                    player.OuterLevel.blocks[player.xpos, player.ypos] = null;
                    player.xpos = unlockAllRepositionX;
                    player.ypos = unlockAllRepositionY;
                    player.OuterLevel = subLevel;
                    player.xposStart = player.xpos;
                    player.yposStart = player.ypos;
                    player.OuterLevelStart = player.OuterLevel;
                    subLevel.blocks[player.xpos, player.ypos] = player;
                    World.UnlockAllRepositionAreaName = null;
                    UndoManager.UpdateIndexAreaName();
                    return;
                }
            }
            // Reached when no block matched or the target cell was occupied; the request is
            // cleared and placement falls through to the recent-puzzle and recent-area cases.
            World.UnlockAllRepositionAreaName = null;
        }
        if (World.RecentPuzzle != null)
        {
            foreach (Floor floor in World.floors) {
                // Matches the floor whose SceneName equals the most recent puzzle; only the first
                // match is used, because every path through the loop body ends in a break.
                if (!(floor.SceneName != World.RecentPuzzle)) {
                    // ComputeDelta picks a free neighbouring cell; the chosen offset is also
                    // stored as the transition offset that the animations and PlayerLookPortalExit
                    // read.
                    ComputeDelta(floor);
                    World.TransitionXPosOffset = dx;
                    World.TransitionYPosOffset = dy;
                    Movement.MoveBlock(player, floor.OuterLevel, floor.xpos + dx, floor.ypos + dy);
                    player.xposStart = player.xpos;
                    player.yposStart = player.ypos;
                    player.OuterLevelStart = player.OuterLevel;
                    // Without a pending jump-out the player is placed with no animation.
                    if (!World.doJumpOut) {
                        break;
                    }
                    World.doJumpOut = false;
                    // For eyes-jump puzzles the player is hidden and a Phantom grows from 0.15
                    // scale at the portal offset. x is negated and y is not, the same sign pattern
                    // as the draw offsets below.
                    if (puzzleData[World.RecentPuzzle].eyesJump) {
                        player.Moving = true;
                        player.Anim = Block.AnimType.STILL;
                        player.AnimT = 0f;
                        player.AnimLength = World.GetTransitionLength();
                        player.DrawIsPlayer = false;
                        World.AnyBlockMoving = true;
                        Phantom phantom = new Phantom();
                        phantom.block = player;
                        phantom.xpos = player.xpos;
                        phantom.ypos = player.ypos;
                        phantom.outerLevel = player.OuterLevel;
                        phantom.xFrom = -World.TransitionXPosOffset;
                        phantom.yFrom = World.TransitionYPosOffset;
                        phantom.xScaleFrom = 0.15f;
                        phantom.yScaleFrom = 0.15f;
                        phantom.x = phantom.xFrom;
                        phantom.y = phantom.yFrom;
                        phantom.xScale = phantom.xScaleFrom;
                        phantom.yScale = phantom.yScaleFrom;
                        phantom.animLength = World.GetTransitionLength();
                        phantom.face = true;
                        phantom.jumpOut = true;
                        player.OuterLevel.phantoms.Add(phantom);
                        FMODSquare.PlayHopOut();
                    }
                    else {
                        // Otherwise the player itself plays JUMP_OUT, starting at full scale and
                        // offset back toward the portal.
                        player.Moving = true;
                        player.Anim = Block.AnimType.JUMP_OUT;
                        player.AnimT = 0f;
                        player.AnimLength = World.GetTransitionLength();
                        player.DrawXScaleStart = 1f;
                        player.DrawYScaleStart = 1f;
                        player.DrawXOffsetStart = -World.TransitionXPosOffset;
                        player.DrawYOffsetStart = World.TransitionYPosOffset;
                        World.AnyBlockMoving = true;
                        FMODSquare.PlayHopOut();
                    }
                    PlayerLookPortalExit();
                    player.UpdateAnimation(false, false);
                    break;
                }
            }
            UndoManager.UpdateIndexAreaName();
            return;
        }
        // Falls back to placing the player in the last visited hub area, at the middle column two
        // rows from the top index; for a 9x9 area that is (4, 7).
        if (SaveFile.Current.RecentArea != null) {
            foreach (Level level in World.levels) {
                if (!(level.hubAreaName != SaveFile.Current.RecentArea)) {
                    int x = level.width / 2;
                    int y = level.height - 2;
                    if (level.hubAreaName == "_Demo_End") {
                        y = level.height - 3;
                    }
                    if (level.hubAreaName == "_Area_Tips") {
                        y = 1;
                    }
                    // If the spot is occupied the player stays where it is; a warning is logged
                    // only when the occupant is not the player itself.
                    if (level.blocks[x, y] != null) {
                        if (level.blocks[x, y].IsPlayer) {
                            break;
                        }
                        Debug.LogWarning("RecentArea placement location had a block there. Level design should not have put one here.");
                        break;
                    }
                    Movement.MoveBlock(player, level, x, y);
                    player.xposStart = player.xpos;
                    player.yposStart = player.ypos;
                    player.OuterLevelStart = player.OuterLevel;
                    break;
                }
            }
            UndoManager.UpdateIndexAreaName();
        }
    }

    /// <summary>
    /// Tries four strategies in order. First, the current transition offset. Second, a direction
    /// whose cell is free while the opposite cell is blocked (dy -1, dy +1, dx -1, dx +1). Third,
    /// any free neighbour (dy +1 first). Last, a warning and (0, -1). Example: a floor at (5,5)
    /// with offset (1,0) uses (6,5) if it is free; otherwise dy = -1 is taken if (5,4) is free and
    /// (5,6) is not.
    /// </summary>
    public static void ComputeDelta(Floor floor)
    {
        dx = World.TransitionXPosOffset;
        dy = World.TransitionYPosOffset;
        if (SpaceEmpty(floor.OuterLevel, floor.xpos + dx, floor.ypos + dy))
            return;
        for (int i = 0; i < 4; i++)
        {
            dx = 0;
            dy = 0;
            if (i == 0) dy = -1;
            if (i == 1) dy = 1;
            if (i == 2) dx = -1;
            if (i == 3) dx = 1;
            bool furtherSpaceEmpty = SpaceEmpty(floor.OuterLevel, floor.xpos + dx, floor.ypos + dy);
            bool minusSpaceEmpty = SpaceEmpty(floor.OuterLevel, floor.xpos - dx, floor.ypos - dy);
            if (furtherSpaceEmpty && !minusSpaceEmpty) {
                return;
            }
        }
        for (int i = 0; i < 4; i++)
        {
            dx = 0;
            dy = 0;
            if (i == 0) dy = 1;
            if (i == 1) dy = -1;
            if (i == 2) dx = -1;
            if (i == 3) dx = 1;
            if (SpaceEmpty(floor.OuterLevel, floor.xpos + dx, floor.ypos + dy)) {
                return;
            }
        }
        Debug.LogWarning("Free spot to place player not found");
        dx = 0;
        dy = -1;
    }
    /// <summary>
    /// The bounds check runs first, so the array indexing is skipped for out-of-range cells; a cell
    /// counts as empty only with neither a floor nor a block.
    /// </summary>
    public static bool SpaceEmpty(Level level, int xpos, int ypos)
    {
        return level.InBounds(xpos, ypos) && level.floors[xpos, ypos] == null && level.blocks[xpos, ypos] == null;
    }

    /// <summary>
    /// Points the player's eyes 0.08 along the dominant axis of the transition offset, with the y
    /// sign inverted. Ties, including a zero offset, use the y axis, and because Mathf.Sign(0) is
    /// 1, a zero offset gives y = -0.08.
    /// </summary>
    public static void PlayerLookPortalExit()
    {
        Block block = World.FindPlayerBlock();
        float x = Mathf.Sign(World.TransitionXPosOffset) * 0.08f;
        float y = -Mathf.Sign(World.TransitionYPosOffset) * 0.08f;
        block.eyeXOffsetTo = 0f;
        block.eyeYOffsetTo = 0f;
        block.LookAnimT = 0f;
        if (Mathf.Abs(World.TransitionXPosOffset) > Mathf.Abs(World.TransitionYPosOffset))
            block.eyeXOffsetTo = x;
        else
            block.eyeYOffsetTo = y;
        // Current offsets are set equal to the targets so the eyes snap there instead of animating
        // from the previous look.
        block.eyeXOffset = block.eyeXOffsetTo;
        block.eyeYOffset = block.eyeYOffsetTo;
    }
}
