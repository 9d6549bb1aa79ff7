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
        inputT = 0.0001f;
        ComputeNextAndPrevious();
        Block FastTravelBlock = World.FindPlayerBlock();
        eyeXOffsetFrom = FastTravelBlock.eyeXOffset;
        eyeYOffsetFrom = FastTravelBlock.eyeYOffset;
        eyeXOffsetTo = Block.moveEyeOffset;
        eyeYOffsetTo = 0;
    }
    public static void Update()
    {
        Block FastTravelBlock = World.FindPlayerBlock();
        moveT += Time.deltaTime * 1;
        if (moveT > 1)
            moveT = 1;

        FastTravelBlock.eyeXOffsetTo = Mathf.Lerp(eyeXOffsetFrom, eyeXOffsetTo, moveT);
        FastTravelBlock.eyeYOffsetTo = Mathf.Lerp(eyeYOffsetFrom, eyeYOffsetTo, moveT);
        FastTravelBlock.eyeXOffset = FastTravelBlock.eyeXOffsetTo;
        FastTravelBlock.eyeYOffset = FastTravelBlock.eyeYOffsetTo;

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
            FastTravelBlock.eyeXOffsetTo = 0;
            FastTravelBlock.eyeYOffsetTo = 0;
            FastTravelBlock.eyeXOffset = 0;
            FastTravelBlock.eyeYOffset = 0;
            FastTravelBlock.OuterLevel.hubAreaNameT = 0;
            FastTravelBlock.OuterLevel.hubAreaNameTAtFull = 1000;
            if (UndoManager.past.Count > 0)
            {
                UndoManager.Move pastMove = UndoManager.past.Peek().moves[0];
                if (FastTravelBlock.OuterLevel != pastMove.toLevel)
                {
                    UndoManager.RegisterMove(new UndoManager.Move
                    {
                        block = FastTravelBlock,
                        fromLevel = pastMove.toLevel,
                        fromX = pastMove.toX,
                        fromY = pastMove.toY,
                        fromFlipH = pastMove.toFlipH,
                        toLevel = FastTravelBlock.OuterLevel,
                        toX = FastTravelBlock.xpos,
                        toY = FastTravelBlock.ypos,
                        toFlipH = FastTravelBlock.FlipH,
                        dx = 0,
                        dy = 0,
                        Nudge = true,
                        AnimXScale = 1,
                        AnimYScale = 1,
                        AnimXOffset = 0,
                        AnimYOffset = 0,
                        MovedSinceRestart = FastTravelBlock.MovedSinceRestart
                    });
                    MoveCount++;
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
        int dd = 0;
        if (dirs.Count > 0)
        {
            if (dirs[dirs.Count - 1] == Dir.Down)
                dd = 1;
            else if (dirs[dirs.Count - 1] == Dir.Up)
                dd = -1;
        }
        else
            inputT = 0;
        if (inputT > 0)
        {
            float max = (Prefs.MoveDelay + 100) * 1.5f / 1000;
            if (inputT >= max)
                inputT -= max;
            else
                dd = 0;
        }
        if (dirs.Count > 0)
            inputT += Time.deltaTime;
        if ((dd == -1 && upIndex != -1) || (dd == 1 && downIndex != -1))
        {
            if (dd == -1)
                FTIndex = upIndex;
            else if (dd == 1)
                FTIndex = downIndex;
            MovePlayerToFTIndex();
            if (dd < 0)
                FMODSquare.PlayMenuUp();
            if (dd > 0)
                FMODSquare.PlayMenuDown();
            ComputeNextAndPrevious();
            SaveFile.Current.RecentArea = FastTravelBlock.OuterLevel.hubAreaName;
        }
    }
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
        World.ComputeBlockLists();
    }
}
