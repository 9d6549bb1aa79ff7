/*
 * Each Floor is a special tile that registers in World.floors when constructed and is placed on
 * its level's floor grid by Init. UpdateAnimation advances a per-type timer AnimT, for example
 * growing an info panel while a player stands on it or popping level portals in sequence during a
 * celebration. ComputeUnlockLineShape picks how a line from a floor to an offset (dx, dy) is
 * routed, testing L-shaped routes against blocking cells, and records the exit direction on the
 * other floor.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Position and level are set by Init; the remaining fields are read by floor types that use them.
/// </summary>
public class Floor
{
    public enum FloorType
    {
        Button,
        PlayerButton,
        LevelPortal,
        Info,
        Item,
        Label,
        BreakFloor,
        FastTravel,
        GalleryFloor,
        DemoEnd,
        Smile,
        Show
    }

    // straight, horiz to vert, vert to horiz, horiz to vert (short), vert to horiz (short)

    public enum LS
    {
        Straight,
        HorizFirstL,
        VertFirstL,
        HorizFirstS,
        VertFirstS
    }

    /// <summary>
    /// dx and dy give the offset from the floor to the line's end; shape is filled by
    /// ComputeUnlockLineShape.
    /// </summary>
    public class UnlockLine
    {
        public int dx; 
        public int dy; 
        public LS shape; 
        public bool lastPortal;
        public bool finishToReception;
        public bool lit;
        public bool thick;
    }

    public Level OuterLevel;
    public int xpos;
    public int ypos;
    public FloorType Type;
    public bool EditorSelected;

    public string SceneName;
    public string SceneDisplayName;
    public bool Won;
    public bool Unlocked;
    public bool LastUnlocked;
    public bool Skipped;
    public int Hard;

    public float AnimT;
    public float ThumbnailAnimDeltaT = 1.75f;
    public Texture ThumbnailTex;
    public bool LoadedThumbnailTex;
    /// <summary>
    /// Per-floor random phase between 0 and 1000.
    /// </summary>
    public float TimeOffset = UnityEngine.Random.Range(0f, 1000f);

    public float jumpX;
    public float jumpY;
    public float jumpW;
    public float jumpH;

    public int SquareIndex;
    public UnlockLine[] UnlockLines;

    public int portalSize;
    public int SinglePortalExitDX;
    public int SinglePortalExitDY;
    public int celebrationIndex;
    public bool celebrationPopped;
    public float celebrationSizeT;

    public string info;
    public bool localizeInfo;
    public bool star;
    public bool hundredPercent;

    public string itemName;
    public bool itemAlreadyGot;
    public bool itemRequiresInfButtons;

    public int lastPartSpawnSide = -1;

    public Floor()
    {
        World.floors.Add(this);
    }

    /// <summary>
    /// Unlike Block.Init, OuterLevel is dereferenced here and must not be null; an existing floor
    /// in the cell is overwritten after the warning.
    /// </summary>
    public void Init(int x, int y, Level outerLevel, FloorType type)
    {
        xpos = x;
        ypos = y;
        OuterLevel = outerLevel;
        Type = type;

        if (OuterLevel.FilledWithWalls)
        {
            Debug.LogWarning("Trying to init floor in a level that's FilledWithWalls");
        }

        if (OuterLevel.floors[xpos, ypos] != null)
        {
            Debug.LogWarning("Trying to init floor where there already is one");
        }

        OuterLevel.floors[xpos, ypos] = this;
    }

    public void InitItem(string name)
    {
        itemName = name;
    }

    public void UpdateAnimation()
    {
        if (Type == FloorType.Info || Type == FloorType.DemoEnd)
        {
            float a = AnimT;

            // AnimT rises at 1.75 per second while a player stands on the tile, reaching 1 after
            // about 0.57 s, and falls back to 0 otherwise.
            if (OuterLevel.blocks[xpos, ypos] != null && OuterLevel.blocks[xpos, ypos].IsPlayer)
            {
                AnimT += ThumbnailAnimDeltaT * Time.deltaTime;
                if (AnimT > 1f)
                    AnimT = 1f;

                if (TouchControls.buttons.Count == 0)
                    TouchControls.ReloadButtonsDemoEndScreen();
            }
            else
            {
                AnimT -= ThumbnailAnimDeltaT * Time.deltaTime;
                if (AnimT < 0f)
                    AnimT = 0f;
            }

            // Pausing forces -0.4, so after a pause the panel takes (1 + 0.4) / 1.75 = 0.8 s to
            // open fully.
            if (World.State == World.WS.Paused)
                AnimT = -.4f;

            // Only DemoEnd pushes its value to TouchControls, and only on frames where AnimT
            // changed.
            if (Type == FloorType.DemoEnd && AnimT != a)
                TouchControls.DemoEndAnimT = AnimT;
        }
        else if (Type == FloorType.PlayerButton)
        {
            // Button timers freeze while World.DelayFinishGlow is set.
            if (!World.DelayFinishGlow)
                AnimT += Time.deltaTime;
        }
        else if (Type == FloorType.Button)
        {
            if (!World.DelayFinishGlow)
                AnimT += Time.deltaTime;
        }
        else if (Type == FloorType.Item)
        {
            AnimT += Time.deltaTime;
        }
        else if (Type == FloorType.LevelPortal)
        {
            if (OuterLevel == World.celebrationLevel)
            {
                // Pops once progress reaches this portal's place; with celebrationLength 2, 5
                // levels and index 2, it pops at celebrationT 1, since 0.5 * 4 = 2, at pitch
                // argument 2 / 4 = 0.5.
                if (!celebrationPopped && World.celebrationT / World.celebrationLength * (World.celebrationNumLevels - 1) >= celebrationIndex)
                {
                    celebrationPopped = true;

                    for (int i = 0; i < 3; i++)
                        Particle.SpawnParticlePortal(OuterLevel, this, true);
                    
                    FMODSquare.PlayCelebrationPop((float) celebrationIndex / (World.celebrationNumLevels - 1));
                }

                if (celebrationPopped)
                    celebrationSizeT += Time.deltaTime;
            }
        }
    }

    public static void ComputeUnlockLineShape(Floor floor, Floor otherFloor, UnlockLine line, bool unlockWall, List<LoadLevel.UnlockableWall> uws = null)
    {
        Level level = floor.OuterLevel;
        // A cell blocks the line if it holds any floor or a block with no sub-level and no
        // unlockerScene; when a wall list is given and unlockWall is false, any listed wall cell
        // also blocks.
        bool CheckBlocked(int x, int y)
        {
            if (level.floors[x, y] != null || (level.blocks[x, y] != null &&
                level.blocks[x, y].SubLevel == null && level.blocks[x, y].unlockerScene == null))
            {
                return true;
            }

            if (uws != null && !unlockWall)
            {
                foreach (LoadLevel.UnlockableWall uw in uws)
                {
                    if (uw.wallX == x && uw.wallY == y)
                        return true;
                }
            }

            return false;
        }

        int fx = floor.xpos;
        int fy = floor.ypos;
        int dx = line.dx;
        int dy = line.dy;

        // A zero component means a straight line; dx and dy both zero also land here with exit
        // direction 0, 0.
        if (dx == 0 || dy == 0) // straight
        {
            line.shape = LS.Straight;

            if (otherFloor != null)
            {
                otherFloor.SinglePortalExitDX = Util.SignInt(dx);
                otherFloor.SinglePortalExitDY = Util.SignInt(dy);
            }

            return;
        }

        int x; int y;
        bool blocks;

        // The L route that first runs along the longer axis is tried first, the other one second.
        bool horizLonger = Mathf.Abs(dx) >= Mathf.Abs(dy);

        for (int i = 0; i <= 1; i++)
        {
            if (horizLonger && i == 0 || !horizLonger && i == 1)
            {
                blocks = false;
                // Checks the row from the first step up to the corner's column, then the corner
                // column up to but not including the end; for dx 3, dy 2 from (0,0) it checks
                // (1,0), (2,0), (3,0), (3,1).
                for (x = fx + (int) Mathf.Sign(dx); x != fx + dx && dx != 0; x += (int) Mathf.Sign(dx))
                {
                    if (CheckBlocked(x, fy))
                        blocks = true;
                }
                for (y = fy; y != fy + dy && dy != 0; y += (int) Mathf.Sign(dy))
                {
                    if (CheckBlocked(fx + dx, y))
                        blocks = true;
                }
                if (!blocks)
                {
                    line.shape = LS.HorizFirstL;

                    // A horizontal-first L reaches the end moving vertically, so only the vertical
                    // exit sign is set.
                    if (otherFloor != null)
                        otherFloor.SinglePortalExitDY = Util.SignInt(dy);
                    
                    return;
                }
            }
            else
            {
                blocks = false;
                for (y = fy + (int) Mathf.Sign(dy); y != fy + dy && dy != 0; y += (int) Mathf.Sign(dy))
                {
                    if (CheckBlocked(fx, y))
                        blocks = true;
                }
                for (x = fx; x != fx + dx && dx != 0; x += (int) Mathf.Sign(dx))
                {
                    if (CheckBlocked(x, fy + dy))
                        blocks = true;
                }
                if (!blocks)
                {
                    line.shape = LS.VertFirstL;

                    if (otherFloor != null)
                        otherFloor.SinglePortalExitDX = Util.SignInt(dx);
                    
                    return;
                }
            }
        }

        // Both L routes are blocked; the short variant is chosen by whether the first cell
        // vertically from the floor blocks.
        if (CheckBlocked(fx, fy + (int) Mathf.Sign(dy)))
        {
            line.shape = LS.HorizFirstS;

            if (otherFloor != null)
                otherFloor.SinglePortalExitDX = Util.SignInt(dx);
            
            return;
        }

        line.shape = LS.VertFirstS;
        if (otherFloor != null)
            otherFloor.SinglePortalExitDY = Util.SignInt(dy);
    }
}
