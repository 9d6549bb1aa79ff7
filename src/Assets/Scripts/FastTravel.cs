/*
 * Runs the fast-travel state, where the player steps up and down a list of hub floors. Start
 * resets the timers, finds the neighbouring floors and sets eye-offset targets. Update runs every
 * frame: it eases the eyes and handles input. Confirm or right returns to play and records the
 * jump as an undoable turn. Undo, escape or cancel returns to play and undoes the last turn. Up
 * and down move the player to the neighbouring floor, repeating after a delay, and they update
 * RecentArea, which FMODSquare uses to choose music.
 */
using System.Collections.Generic;
using UnityEngine;
using static Draw;
using static Level;
using static Prefs;
using static SaveFile;
using static World;

public class FastTravel
{
    enum Dir
    {
        Up,
        Down,
    }
    /// <summary>
    /// The held directions in the order they were pressed. The last entry decides the direction, so
    /// the newer key wins when both are held.
    /// </summary>
    static List<Dir> dirs = new List<Dir>();
    public static float moveT;
    public static int FTIndex;
    public static int upIndex;
    public static int downIndex;
    public static float inputT = 0;
    public static float blockXFrom;
    public static float blockYFrom;
    public static float blockWFrom;
    public static float blockHFrom;
    public static float eyeXOffsetFrom;
    public static float eyeYOffsetFrom;
    public static float eyeXOffsetTo;
    public static float eyeYOffsetTo;
    public static void Start()
    {
        moveT = 0;
        // A tiny positive value means that a key already held on entry must wait one full repeat
        // delay before it moves the player. A fresh press, by contrast, starts at 0 and moves the
        // player at once.
        inputT = 0.0001f;
        ComputeNextAndPrevious();
        Block player = World.FindPlayerBlock();
        eyeXOffsetFrom = player.eyeXOffset;
        eyeYOffsetFrom = player.eyeYOffset;
        eyeXOffsetTo = Block.moveEyeOffset;
        eyeYOffsetTo = 0;
    }
    public static void Update()
    {
        Block player = World.FindPlayerBlock();
        // moveT reaches 1 after one second, which ends the eye ease.
        moveT += Time.deltaTime * 1;
        if (moveT > 1)
            moveT = 1;

        player.eyeXOffsetTo = Mathf.Lerp(eyeXOffsetFrom, eyeXOffsetTo, moveT);
        player.eyeYOffsetTo = Mathf.Lerp(eyeYOffsetFrom, eyeYOffsetTo, moveT);
        player.eyeXOffset = player.eyeXOffsetTo;
        player.eyeYOffset = player.eyeYOffsetTo;

        if (Controls.confirmPressed || Controls.rightPressed)
        {
            if (Controls.rightPressed)
            {
                Movement.dxLast = 1;
                Movement.dyLast = 0;
                Movement.moveDelayCounter = 0;
            }
            FMODSquare.PlayMenuSelect();
            State = WS.Playing;
            player.eyeXOffsetTo = 0;
            player.eyeYOffsetTo = 0;
            player.eyeXOffset = 0;
            player.eyeYOffset = 0;
            player.OuterLevel.hubAreaNameT = 0;
            player.OuterLevel.hubAreaNameTAtFull = 1000;
            // Compares the player's level with the destination of the last undo turn's first move.
            // If the player has travelled to another level, the jump is recorded as a new turn
            // from that spot, so undo returns the player there. This assumes the top turn holds at
            // least one move.
            if (UndoManager.past.Count > 0)
            {
                UndoManager.Move pastMove = UndoManager.past.Peek().moves[0];
                if (player.OuterLevel != pastMove.toLevel)
                {
                    UndoManager.RegisterMove(new UndoManager.Move
                    {
                        block = player,
                        fromLevel = pastMove.toLevel,
                        fromX = pastMove.toX,
                        fromY = pastMove.toY,
                        fromFlipH = pastMove.toFlipH,
                        toLevel = player.OuterLevel,
                        toX = player.xpos,
                        toY = player.ypos,
                        toFlipH = player.FlipH,
                        dx = 0,
                        dy = 0,
                        Nudge = true,
                        AnimXScale = 1,
                        AnimYScale = 1,
                        AnimXOffset = 0,
                        AnimYOffset = 0,
                        MovedSinceRestart = player.MovedSinceRestart
                    });
                    MoveCount++;
                    // Registers the turn without performing it, because the player has already
                    // been moved.
                    UndoManager.TurnCompletedDontPerform();
                }
            }
            return;
        }

        if (Controls.undo || Controls.escapePressed || Controls.cancelPressed)
        {
            FMODSquare.PlayUndo(false);
            State = WS.Playing;
            UndoManager.Undo();
            UndoInput.SetNextTimeMax();
            return;
        }

        if (Controls.up)
        {
            if (!dirs.Contains(Dir.Up))
                dirs.Add(Dir.Up);
        }
        else
        {
            if (dirs.Contains(Dir.Up))
                dirs.Remove(Dir.Up);
        }
        if (Controls.down)
        {
            if (!dirs.Contains(Dir.Down))
                dirs.Add(Dir.Down);
        }
        else
        {
            if (dirs.Contains(Dir.Down))
                dirs.Remove(Dir.Down);
        }
        int dy = 0;
        if (dirs.Count > 0)
        {
            if (dirs[dirs.Count - 1] == Dir.Down)
                dy = 1;
            else if (dirs[dirs.Count - 1] == Dir.Up)
                dy = -1;
        }
        else
            inputT = 0;
        if (inputT > 0)
        {
            // Repeat interval in seconds. Example: MoveDelay 100 gives 200 × 1.5 / 1000 = 0.3 s.
            // Subtracting the interval keeps the leftover time, so a held key steps at a steady
            // rate.
            float max = (Prefs.MoveDelay + 100) * 1.5f / 1000;
            if (inputT >= max)
                inputT -= max;
            else
                dy = 0;
        }
        if (dirs.Count > 0)
            inputT += Time.deltaTime;
        if ((dy == -1 && upIndex != -1) || (dy == 1 && downIndex != -1))
        {
            if (dy == -1)
                FTIndex = upIndex;
            else if (dy == 1)
                FTIndex = downIndex;
            MovePlayerToFTIndex();
            if (dy < 0)
                FMODSquare.PlayMenuUp();
            if (dy > 0)
                FMODSquare.PlayMenuDown();
            ComputeNextAndPrevious();
            // Updating RecentArea here changes which area music FMODSquare.Update plays.
            SaveFile.Current.RecentArea = player.OuterLevel.hubAreaName;
        }
    }
    /// <summary>
    /// The floor list wraps around only when the nexus is unlocked. Otherwise the ends give -1,
    /// which Update treats as no floor in that direction. Example: with 4 floors and FTIndex 0, up
    /// is 3 when unlocked and -1 when locked, and down is 1.
    /// </summary>
    static void ComputeNextAndPrevious()
    {
        upIndex = FTIndex - 1;
        if (upIndex < 0)
        {
            if (SaveFile.Current.NexusUnlocked)
                upIndex = World.fastTravelFloors.Count - 1;
            else
                upIndex = -1;
        }
        downIndex = FTIndex + 1;
        if (downIndex >= World.fastTravelFloors.Count)
        {
            if (SaveFile.Current.NexusUnlocked)
                downIndex = 0;
            else
                downIndex = -1;
        }
    }
    public static void MovePlayerToFTIndex()
    {
        Block movingBlock = World.FindPlayerBlock();
        Floor ft = World.fastTravelFloors[FTIndex];
        Movement.MoveBlock(movingBlock, ft.OuterLevel, ft.xpos, ft.ypos);
        // Refreshes World's block lists after the player has been moved to another level.
        World.ComputeBlockLists();
    }
}
