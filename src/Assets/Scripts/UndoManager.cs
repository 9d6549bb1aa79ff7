/*
 * Records each turn's block moves and player switches and replays them backward for undo and
 * forward for redo. Gameplay fills CurrentTurn through the Register methods. TurnCompleted then
 * pushes the turn onto past, clears future and applies it with animation; TurnCompletedDontPerform
 * pushes without applying. Undo and Redo move turns between the two stacks, grouping turns that
 * share a MoveCount. RestartLevel builds a turn that returns blocks to their start positions, so a
 * restart can itself be undone. After each change, the win state, hub name display, camera and
 * player eyes are brought up to date.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UndoManager : MonoBehaviour
{
    public class Turn
    {
        public List<Move> moves;
        public List<PlayerSwitch> playerSwitches;
        public bool FromCameraFlipH;
        public bool ToCameraFlipH;
        public float AnimLength;
        public float CamX;
        public float CamY;
        public float CamXS;
        public float CamYS;
        /// <summary>
        /// Applying the turn in either direction toggles World.WentToInfZone.
        /// </summary>
        public bool WentToInfZoneChanged;
        public bool IsRestart;
        /// <summary>
        /// World.MoveCount when the turn was completed; 0 for a restart. Undo and Redo group turns
        /// on this value and copy it back to World.MoveCount.
        /// </summary>
        public int MoveCount;
        /// <summary>
        /// Passed to the undo and redo sound.
        /// </summary>
        public bool PushSound;

        /// <summary>
        /// Starts empty, with camera offsets 0 and scales 1.
        /// </summary>
        public Turn(bool asdf)
        {
            moves = new List<Move>();
            playerSwitches = new List<PlayerSwitch>();
            FromCameraFlipH = false;
            ToCameraFlipH = false;
            AnimLength = 0.0f;
            CamX = 0.0f;
            CamY = 0.0f;
            CamXS = 1.0f;
            CamYS = 1.0f;
            WentToInfZoneChanged = false;
            IsRestart = false;
            MoveCount = 0;
            PushSound = false;
        }
    }

    /// <summary>
    /// One block's change of place. Undo applies the from values and redo applies the to values. dx
    /// and dy give the squish axis and eye direction. Nudge selects the bump or nudge animation
    /// instead of a full move. MovedSinceRestart is the block's flag before the move, which undo
    /// restores.
    /// </summary>
    public class Move
    {
        public Block block;
        public Level fromLevel;
        public int fromX;
        public int fromY;
        public bool fromFlipH;
        public Level toLevel;
        public int toX;
        public int toY;
        public bool toFlipH;
        public int dx;
        public int dy;
        public bool Nudge;
        public float AnimXOffset;
        public float AnimYOffset;
        public float AnimXScale;
        public float AnimYScale;
        public bool MovedSinceRestart;
    }

    /// <summary>
    /// order is the player order the switch hands over; orderBackup is the target's earlier order,
    /// put back when the switch is reversed.
    /// </summary>
    public class PlayerSwitch
    {
        public Block from;
        public Block to;
        public int order;
        public int orderBackup;
        public int dx;
        public int dy;
    }

    /// <summary>
    /// Turn being collected; it is replaced by a new one once pushed.
    /// </summary>
    public static UndoManager.Turn CurrentTurn = new UndoManager.Turn(true);
    public static Stack<UndoManager.Turn> past = new Stack<UndoManager.Turn>();
    public static Stack<UndoManager.Turn> future = new Stack<UndoManager.Turn>();

    /// <summary>
    /// With nothing to undo it returns false and, if no block is moving, only recenters player
    /// eyes. Otherwise it first drains queued multi-player impulses silently. It then pops the top
    /// turn and every turn below it with the same MoveCount. Example: past holding MoveCounts
    /// 3,4,5,5 (top last) undoes both 5s and stops at 4.
    /// </summary>
    public static bool Undo()
    {
        if(past.Count == 0)
        {
            if(!World.AnyBlockMoving)
            {
                List<Block> players = World.FindPlayerBlocks();
                foreach(Block b in players)
                {
                    b.eyeXOffsetTo = 0.0f;
                    b.eyeYOffsetTo = 0.0f;
                    b.eyeXOffset = 0.0f;
                    b.eyeYOffset = 0.0f;
                    b.LookAnimT = 0.0f;
                }
            }

            return false;
        }

        Movement.SkipSounds = true;
        while(World.multiPlayerQueued)
        {
            World.DoNextMultiPlayerImpulse();
        }

        Movement.SkipSounds = false;

        UndoManager.Turn t = past.Pop();
        future.Push(t);
        DoUndo(t);

        int moveCount = t.MoveCount;
        // Later turns in a group pass additionalTurn, so animations are stopped and phantoms
        // cleared only once.
        while(past.Count > 0 && past.Peek().MoveCount == moveCount)
        {
            t = past.Pop();
            future.Push(t);
            DoUndo(t, true);
        }

        return true;
    }

    /// <summary>
    /// Same grouping as Undo, popping from future. doAnim is false, so blocks snap into place with
    /// only a squish.
    /// </summary>
    public static bool Redo()
    {
        if(future.Count == 0)
        {
            return false;
        }

        UndoManager.Turn t = future.Pop();
        past.Push(t);
        DoRedo(t, false);

        int moveCount = t.MoveCount;
        while(future.Count > 0 && future.Peek().MoveCount == moveCount)
        {
            t = future.Pop();
            past.Push(t);
            DoRedo(t, false, true);
        }

        return true;
    }

    /// <summary>
    /// Puts blocks back, reverses switches and restores camera flip, restart flags, inf-zone flag
    /// and MoveCount. It then rechecks winning and updates the hub name display.
    /// </summary>
    private static void DoUndo(UndoManager.Turn t, bool additionalTurn = false)
    {
        if(!additionalTurn)
        {
            StopAnimations();

            foreach(Level l in World.levels)
            {
                l.phantoms.Clear();
            }
        }

        foreach(Move m in t.moves)
        {
            Movement.MoveBlock(m.block, m.fromLevel, m.fromX, m.fromY);
            m.block.FlipH = m.fromFlipH;
        }

        // Undoing a restart snaps blocks back without a squish.
        if(!t.IsRestart)
        {
            foreach(Move m in t.moves)
            {
                bool horiz = m.dx != 0;
                Projection.DoSquishInPlace(m.block, horiz, Projection.UndoSquishLength);
            }
        }

        foreach(PlayerSwitch ps in t.playerSwitches)
        {
            // The target is demoted only if it still holds the order this switch gave it; the
            // source always becomes a player again.
            if(ps.to.IsPlayer && ps.to.PlayerOrder == ps.order)
            {
                ps.to.IsPlayer = false;
                ps.to.DrawIsPlayer = false;
                ps.to.PlayerOrder = ps.orderBackup;
            }

            ps.from.IsPlayer = true;
            ps.from.DrawIsPlayer = true;
            ps.from.PlayerOrder = ps.order;

            ps.to.eyeXOffsetTo = 0.0f;
            ps.to.eyeYOffsetTo = 0.0f;
            ps.to.eyeXOffset = 0.0f;
            ps.to.eyeYOffset = 0.0f;
            ps.to.LookAnimT = 0.0f;
        }

        World.ComputeBlockLists();

        // Each player's eyes snap to match the turn now on top of past. They look along that
        // turn's move (dx 1 gives +moveEyeOffset in X; Y takes the negated dy). They are centered
        // if past is empty, on an Info, DemoEnd or Smile floor, or if the block was that turn's
        // switch target.
        List<Block> players = World.FindPlayerBlocks();
        foreach(Block b in players)
        {
            Floor f = b.OuterLevel.floors[b.xpos, b.ypos];
            if(past.Count == 0 ||
               (f != null && (f.Type == Floor.FloorType.Info || 
                              f.Type == Floor.FloorType.DemoEnd ||
                              f.Type == Floor.FloorType.Smile)))
            {
                b.eyeXOffsetTo = 0.0f;
                b.eyeYOffsetTo = 0.0f;
                b.LookAnimT = 0.0f;
            }
            else
            {
                UndoManager.Turn curTurn = past.Peek();
                foreach(PlayerSwitch ps in curTurn.playerSwitches)
                {
                    if(ps.to == b)
                    {
                        b.eyeXOffsetTo = 0.0f;
                        b.eyeYOffsetTo = 0.0f;
                        b.LookAnimT = 0.0f;
                        break;
                    }
                }

                if(curTurn.playerSwitches.Count == 0)
                {
                    foreach(Move m in curTurn.moves)
                    {
                        if(m.block == b)
                        {
                            b.eyeXOffsetTo = m.dx * Block.moveEyeOffset;
                            b.eyeYOffsetTo = -m.dy * Block.moveEyeOffset;
                            b.LookAnimT = 0.0f;
                        }
                    }
                }
            }

            b.eyeXOffset = b.eyeXOffsetTo;
            b.eyeYOffset = b.eyeYOffsetTo;
        }

        Draw.ResetCameraOffset();
        Draw.FlipH = t.FromCameraFlipH;

        // Undoing a restart marks every block it moved as moved, since it is leaving its start
        // spot. Other undos restore the recorded flag.
        foreach(Move m in t.moves)
        {
            if(t.IsRestart)
            {
                
                m.block.MovedSinceRestart = true;
            }
            else
            {
                m.block.MovedSinceRestart = m.MovedSinceRestart;
            }
        }

        if(t.WentToInfZoneChanged)
        {
            World.WentToInfZone = !World.WentToInfZone;
        }

        // Keeps World.MoveCount equal to the MoveCount of the turn now on top of past, or 0 when
        // past is empty.
        if(past.Count == 0)
        {
            World.MoveCount = 0;
        }
        else
        {
            World.MoveCount = past.Peek().MoveCount;
        }

        CheckWinCondition();
        UpdateIndexAreaName();
        World.UpdateCoveringButtonSounds(true);

        Block focus = World.FindPlayerBlock();
        Movement.DetectInfExitPreviews(focus);
        // Flag is true only while the focus player's outer level is the reception area.
        Draw.receptionPerformanceHack = 
            (focus.OuterLevel.hubAreaName == "Area_Reception");
    }

    /// <summary>
    /// Applies a turn forward. doAnim is true only from TurnCompleted and false from Redo and
    /// RestartLevel, which snap into place. additionalTurn skips stopping animations and clearing
    /// phantoms.
    /// </summary>
    private static void DoRedo(UndoManager.Turn t, bool doAnim, bool additionalTurn = false)
    {
        if(!additionalTurn)
        {
            StopAnimations();

            if(!doAnim)
            {
                foreach(Level l in World.levels)
                {
                    l.phantoms.Clear();
                }
            }
        }

        float firstPlayerQuickAnimXOffset = 0.0f;
        float firstPlayerQuickAnimYOffset = 0.0f;
        float firstPlayerQuickAnimXScale = 1.0f;
        float firstPlayerQuickAnimYScale = 1.0f;
        foreach(Move m in t.moves)
        {
            Movement.MoveBlock(m.block, m.toLevel, m.toX, m.toY);
            // An animated move that flips a block with a sublevel not filled with walls grants the
            // ACH_INVERSE achievement.
            if(doAnim && m.block.FlipH != m.toFlipH && m.block.SubLevel != null && 
                    !m.block.SubLevel.FilledWithWalls)
            {
                Achievements.Achieve("ACH_INVERSE");
            }
            m.block.FlipH = m.toFlipH;

            if(doAnim)
            {
                // Quick-anim style squishes every moved block. Each player move overwrites the
                // offsets below, so the last player move in the list drives the camera offset.
                if(Draw.DrawStyle == Draw.DS.QUICK_ANIM)
                {
                    bool horiz = Mathf.Abs(m.dx) > Mathf.Abs(m.dy);
                    Projection.DoSquishInPlace(m.block, horiz, Projection.QuickAnimSquishLength);
                    if(m.block.IsPlayer)
                    {
                        firstPlayerQuickAnimXOffset = m.AnimXOffset;
                        firstPlayerQuickAnimYOffset = m.AnimYOffset;
                        firstPlayerQuickAnimXScale = m.AnimXScale;
                        firstPlayerQuickAnimYScale = m.AnimYScale;
                    }
                }
                else if(m.Nudge)
                {
                    if(m.block.IsPlayer)
                    {
                        Projection.DoBumpAnim(m.block, m.dx, m.dy, false);
                        m.block.AnimLength = t.AnimLength;
                    }
                    else
                    {
                        bool horiz = m.dx != 0;
                        Projection.DoNudgeAnim(m.block, horiz, t.AnimLength);
                    }
                }
                else
                {
                    Projection.DoAnim(m.block, m.AnimXOffset, m.AnimYOffset, m.AnimXScale, m.AnimYScale, t.AnimLength);

                }

                if(m.toFlipH != m.fromFlipH)
                {
                    m.block.FadeFlipH = true;
                }
            }

            if(m.block.IsPlayer)
            {
                m.block.eyeXOffsetTo = (m.dx * Block.moveEyeOffset);
                m.block.eyeYOffsetTo = -(m.dy * Block.moveEyeOffset);
                m.block.LookAnimT = 0.0f;
                // When a player's flip changes, its current eye X is mirrored so the eye animates
                // from the mirrored spot.
                if(m.fromFlipH != m.toFlipH)
                {
                    m.block.eyeXOffset *= -1.0f;
                }

                if(!doAnim)
                {
                    m.block.eyeXOffset = m.block.eyeXOffsetTo;
                    m.block.eyeYOffset = m.block.eyeYOffsetTo;
                }

                Floor f = m.block.OuterLevel.floors[m.block.xpos, m.block.ypos];
                if(f != null)
                {
                    if(f.Type == Floor.FloorType.Info ||
                       f.Type == Floor.FloorType.DemoEnd ||
                       f.Type == Floor.FloorType.Smile)
                    {
                        m.block.eyeXOffsetTo = 0.0f;
                        m.block.eyeYOffsetTo = 0.0f;
                        m.block.LookAnimT = 0.0f;
                    }
                }
            }
        }

        // A redo without animation gets the same squish as an undo; restarts get none.
        if(!t.IsRestart && !doAnim)
        {
            foreach(Move m in t.moves)
            {
                bool horiz = m.dx != 0;
                Projection.DoSquishInPlace(m.block, horiz, Projection.UndoSquishLength);
            }
        }

        foreach(PlayerSwitch ps in t.playerSwitches)
        {
            // Same rule as in DoUndo, in the other direction: the source is demoted only if it
            // still holds the order.
            if(ps.from.IsPlayer && ps.from.PlayerOrder == ps.order)
            {
                ps.from.IsPlayer = false;
                ps.from.DrawIsPlayer = false;
                ps.from.PlayerOrder = ps.orderBackup;
            }

            ps.to.IsPlayer = true;
            ps.to.DrawIsPlayer = true;
            ps.to.PlayerOrder = ps.order;

            // Animated switches play the possess animation on both blocks. The new player's
            // DrawIsPlayer stays false and it takes over the old player's eye position.
            if(doAnim)
            {
                Projection.DoStillPossessAnim(ps.from);
                Projection.DoStillPossessAnim(ps.to);
                ps.to.DrawIsPlayer = false;
                ps.to.eyeXOffset = ps.from.eyeXOffset;
                ps.to.eyeYOffset = ps.from.eyeYOffset;
            }
            else
            {
                ps.to.eyeXOffsetTo = 0.0f;
                ps.to.eyeYOffsetTo = 0.0f;
                ps.to.eyeXOffset = 0.0f;
                ps.to.eyeYOffset = 0.0f;
                ps.to.LookAnimT = 0.0f;

                ps.from.eyeXOffsetTo = 0.0f;
                ps.from.eyeYOffsetTo = 0.0f;
                ps.from.eyeXOffset = 0.0f;
                ps.from.eyeYOffset = 0.0f;
                ps.from.LookAnimT = 0.0f;
            }
        }

        World.ComputeBlockLists();

        if(doAnim)
        {
            if(Draw.DrawStyle == Draw.DS.QUICK_ANIM)
            {
                Draw.QuickAnimCamOff(-firstPlayerQuickAnimXOffset, -firstPlayerQuickAnimYOffset, firstPlayerQuickAnimXScale, firstPlayerQuickAnimYScale);
            }
            else if(Draw.CameraMode != Draw.CM.PerpetualZoomOut)
            {
                // FlipBefore is true when the turn's camera flip differs from the current one.
                bool FlipBefore = !(t.ToCameraFlipH == Draw.FlipH);

                Draw.SetCameraOffset(
                    t.CamX, t.CamY, t.CamXS, t.CamYS, t.AnimLength, FlipBefore);
            }
        }

        if(!doAnim)
        {
            Draw.ResetCameraOffset();
        }

        Draw.FlipH = t.ToCameraFlipH;

        // A restart clears MovedSinceRestart on the blocks it returns; any other turn sets it.
        foreach(Move m in t.moves)
        {
            if(t.IsRestart)
            {
                m.block.MovedSinceRestart = false;
            }
            else
            {
                m.block.MovedSinceRestart = true;
            }
        }

        if(t.WentToInfZoneChanged)
        {
            World.WentToInfZone = !World.WentToInfZone;
        }

        World.MoveCount = t.MoveCount;

        CheckWinCondition();
        UpdateIndexAreaName();
        World.UpdateCoveringButtonSounds(true);

        Block focus = World.FindPlayerBlock();
        Movement.DetectInfExitPreviews(focus);
        Draw.receptionPerformanceHack = 
            (focus.OuterLevel.hubAreaName == "Area_Reception");
    }

    /// <summary>
    /// Winning can only start outside the hub, and only with both buttons and finishes satisfied.
    /// </summary>
    public static void CheckWinCondition()
    {
        World.ResetWinState();
        World.UpdateButtonsPressed();
        if(World.ButtonsSatisfied && World.FinishesSatisfied && !World.InHub())
        {
            World.Winning = true;
            World.WinCount = 0.0f;
            World.WinSoundPlayed = false;
        }
    }

    /// <summary>
    /// In the Area_Index hub, shows the area name of the sublevel block directly above the player.
    /// The ypos &gt; 0 check keeps row -1 from being read. When there is no such block, the name is
    /// cleared unless it is "Area_Index" itself.
    /// </summary>
    public static void UpdateIndexAreaName()
    {
        Block focus = World.FindPlayerBlock();
        Level lev = focus.OuterLevel;
        if(focus.OuterLevel.hubAreaName == "Area_Index" && focus.ypos > 0)
        {
            Block above = lev.blocks[focus.xpos, focus.ypos - 1];
            if(above != null && above.SubLevel != null)
            {
                lev.indexDisplayName = above.SubLevel.hubAreaName;
                lev.hubAreaNameTAtFull = 0.0f;
                lev.hubAreaNameT = 1.0f;
            }
            else
            {
                if(lev.indexDisplayName != "Area_Index")
                {
                    lev.indexDisplayName = "";
                    // 999 keeps the cleared name from being shown at full strength.
                    lev.hubAreaNameTAtFull = 999;
                    lev.hubAreaNameT = 0.0f;
                }
            }
        }
    }

    /// <summary>
    /// Drains queued impulses and recenters player eyes. It returns without recording when past is
    /// empty or its top turn is already a restart, so restarts never stack.
    /// </summary>
    public static void RestartLevel()
    {
        while(World.multiPlayerQueued)
        {
            Movement.SkipSounds = true;
            World.DoNextMultiPlayerImpulse();
            Movement.SkipSounds = false;
        }

        List<Block> players = World.FindPlayerBlocks();
        foreach(Block b in players)
        {
            b.eyeXOffsetTo = 0.0f;
            b.eyeYOffsetTo = 0.0f;
            b.eyeXOffset = 0.0f;
            b.eyeYOffset = 0.0f;
            b.LookAnimT = 0.0f;
        }

        if(past.Count == 0 || (past.Count > 0 && past.Peek().IsRestart))
        {
            return;
        }
        
        CurrentTurn.IsRestart = true;
        // MoveCount 0 makes World.MoveCount 0 once the restart is applied.
        CurrentTurn.MoveCount = 0;

        // Only set when the flag is currently on, so applying the turn toggles it off.
        if(World.WentToInfZone)
        {
            CurrentTurn.WentToInfZoneChanged = true;
        }
        CurrentTurn.FromCameraFlipH = Draw.FlipH;
        CurrentTurn.ToCameraFlipH = false;

        foreach(Block b in World.blocks)
        {
            // A start player that lost its player role or order gets a switch back from the block
            // now holding its starting order.
            if(b.IsPlayerStart)
            {
                if(!b.IsPlayer || b.PlayerOrderStart != b.PlayerOrder)
                {
                    Block twin = null;
                    foreach(Block b2 in World.blocks)
                    {
                        if(b2 != b && b2.IsPlayer && b2.PlayerOrder == b.PlayerOrderStart)
                        {
                            twin = b2;
                            break;
                        }
                    }

                    if(twin == null)
                    {
                        Debug.LogWarning("twin was null. This sould not happen");
                    }

                    PlayerSwitch ps = new PlayerSwitch();
                    ps.from = twin;
                    ps.to = b;
                    ps.order = b.PlayerOrderStart;
                    ps.orderBackup = twin.PlayerOrder;
                    ps.dx = 0;
                    ps.dy = 0;
                    CurrentTurn.playerSwitches.Add(ps);
                }
            }

            if(b.OuterLevel != null)
            {
                // Blocks with a sublevel, possessable blocks and player blocks are the only ones
                // returned, and only if they moved since the last restart.
                if(b.SubLevel != null || b.Possessable || b.IsPlayer || b.IsPlayerStart)
                {
                    if(b.MovedSinceRestart)
                    {
                        Move m = new Move();
                        m.block = b;
                        m.fromLevel = b.OuterLevel;
                        m.fromX = b.xpos;
                        m.fromY = b.ypos;
                        m.fromFlipH = b.FlipH;
                        m.toLevel = b.OuterLevelStart;
                        m.toX = b.xposStart;
                        m.toY = b.yposStart;
                        m.toFlipH = b.FlipHStart;
                        CurrentTurn.moves.Add(m);
                    }
                }
            }
        }

        future.Clear();
        past.Push(CurrentTurn);
        // The restart is applied at once without animation; the camera offset is reset afterward.
        DoRedo(CurrentTurn, false);
        CurrentTurn = new Turn(true);
        Draw.ResetCameraOffset();
    }

    /// <summary>
    /// Does nothing in quick-anim style; otherwise stops every block in every level grid.
    /// </summary>
    public static void StopAnimations()
    {
        if(Draw.DrawStyle == Draw.DS.QUICK_ANIM)
        {
            return;
        }

        foreach(Level l in World.levels)
        {
            for(int i = 0; i < l.width; i++)
            {
                for(int j = 0; j < l.height; j++)
                {
                    Block b = l.blocks[i, j];
                    if(b != null)
                    {
                        b.StopMoving();
                    }
                }
            }
        }
    }

    public static void RegisterMove(Move m)
    {
        CurrentTurn.moves.Add(m);
    }

    public static void RegisterPlayerSwitch(Block fromBlock, Block toBlock, int dx, int dy)
    {
        PlayerSwitch ps = new PlayerSwitch();
        ps.from = fromBlock;
        ps.to = toBlock;
        ps.order = fromBlock.PlayerOrder;
        ps.orderBackup = toBlock.PlayerOrder;
        ps.dx = dx;
        ps.dy = dy;

        CurrentTurn.playerSwitches.Add(ps);
    }

    /// <summary>
    /// A later call overwrites an earlier one within the same turn.
    /// </summary>
    public static void RegisterAnimLength(float AnimLength)
    {
        CurrentTurn.AnimLength = AnimLength;
    }

    public static void RegisterWentToInfZone()
    {
        CurrentTurn.WentToInfZoneChanged = true;
    }

    /// <summary>
    /// Pushes and applies the turn with animation. additionalTurn is true here, so running
    /// animations and phantoms are kept.
    /// </summary>
    public static void TurnCompleted()
    {
        CurrentTurn.MoveCount = World.MoveCount;

        future.Clear();
        past.Push(CurrentTurn);

        DoRedo(CurrentTurn, true, true);

        CurrentTurn = new Turn(true);
    }

    /// <summary>
    /// Pushes the turn without calling DoRedo, so the registered moves are not applied here.
    /// </summary>
    public static void TurnCompletedDontPerform()
    {
        CurrentTurn.MoveCount = World.MoveCount;

        future.Clear();
        past.Push(CurrentTurn);

        CurrentTurn = new Turn(true);
    }

    /// <summary>
    /// Empties both stacks; CurrentTurn keeps whatever it holds.
    /// </summary>
    public static void Clear()
    {
        past.Clear();
        future.Clear();
    }

    public static int GetUndoStackSize()
    {
        return past.Count;
    }
}
