/*
 * Turns one directional input into a chain of block moves on grids of nested levels, then
 * registers the result with UndoManager and sets up the animations. Impulse resets the shared
 * static state and calls AttemptToSlide. Each attempt function pushes a Move record onto the
 * static moves stack and passes it to AttemptToMoveToSpot. That method either ends the chain
 * (vacant cell or closed cycle), recurses through slide, enter, exit, eat or possess, or pops the
 * record and fails. Successful chain ends call ResolveMove, which records undo moves and phantoms.
 * DetectInfExitPreviews runs the same machinery in a preview mode that moves nothing, and
 * PlayerMovementLogic turns held keys into a queued turn.
 */
using UnityEngine;
using System.Collections.Generic;

public class Movement {
    /// <summary>
    /// While true, PlayerMovementLogic will not start a move until the chosen dx/dy differs from
    /// the previous frame's. Impulse sets it after a failed single-player attempt, and developer
    /// focus mode sets it after every cursor step.
    /// </summary>
    public static bool WaitForMoveDirChange = true;
    /// <summary>
    /// Seconds accumulated while no block is animating, compared against Prefs.MoveDelay
    /// milliseconds. It starts at 1000 so the very first press passes any delay, and it is pushed
    /// back to 1000 whenever the direction changes.
    /// </summary>
    public static float moveDelayCounter = 1000;
    
    /// <summary>
    /// Copied into PrintStack by Impulse; when true, every push and pop of a Move record is logged.
    /// </summary>
    private static bool PrintStackNormal = false;
    /// <summary>
    /// Copied into PrintStack for each direction tried by DetectInfExitPreviews, so preview logging
    /// can be switched separately from normal turns.
    /// </summary>
    private static bool PrintStackInfExitPreview = false;

    /// <summary>
    /// Kind of each record on the moves stack. Slide stays within one level, Enter goes into a
    /// block's sub level, and Exit leaves a level through its exit block.
    /// </summary>
    public enum MoveType {
        Slide = 0,
        Enter = 1,
        Exit = 2,
        Creation = 3,
    }

    public struct Move {
        public Block block;
        public MoveType moveType;
        public Level fromLevel;
        public Block fromLevelBlock;
        public int fromX;
        public int fromY;
        public Level toLevel;
        public Block toLevelBlock;
        public int toX;
        public int toY;
        public int dx;
        public int dy;
        /// <summary>
        /// Only set on Exit records: -1 for an ordinary exit, otherwise the index of the inf exit
        /// zone used. Slide records keep the default 0, so every reader checks moveType first.
        /// </summary>
        public int infExitNum;
        /// <summary>
        /// True only on the second copy of an Exit record that AttemptToExit pushes when it tries
        /// shedding, meaning the exit block is slid back over the block.
        /// </summary>
        public bool shed;
        /// <summary>
        /// Only set on Enter records: -1 for an ordinary enter, otherwise the inf enter zone index.
        /// A value of 1 or more marks the nested case checked for achievements in Impulse.
        /// </summary>
        public int infEnterNum;
        /// <summary>
        /// True when the inf enter came from the eat path, where the target block is entered by the
        /// block that moved into it. ResolveMove uses it to reverse the shrink phantom's offset.
        /// </summary>
        public bool infEaten;
        /// <summary>
        /// The block whose sub level owns the inf enter zone: the entered block for tryEntering,
        /// the eating block for tryEating, and null for ordinary enters.
        /// </summary>
        public Block infEnterSourceBlock;

        /// <summary>
        /// Used by the PrintStack logs and the duplicate-record warning. It reads DebugID from
        /// block, fromLevelBlock and toLevelBlock, so all three must be set, and it leaves out the
        /// inf enter and shed fields.
        /// </summary>
        public override string ToString() {
            return "block=" + block.DebugID
                + ", moveType=" + moveType
                + ", fromLevel=" + fromLevel
                + ", fromLevelBlock=" + fromLevelBlock.DebugID
                + ", fromX=" + fromX
                + ", fromY=" + fromY
                + ", toLevel=" + toLevel
                + ", toLevelBlock=" + toLevelBlock.DebugID
                + ", toX=" + toX
                + ", toY=" + toY
                + ", dx=" + dx
                + ", dy=" + dy
                + ", infExitNum=" + infExitNum
            ;
        }
    }

    /// <summary>
    /// The attempt stack. Index 0 is the first slide of the turn and the top is the step being
    /// tried. A step pushes its record before recursing and pops it on failure. After a successful
    /// chain every surviving record stays, and Impulse and ResolveMove scan them.
    /// </summary>
    public static List<Movement.Move> moves = new List<Movement.Move>();

    /// <summary>
    /// Once set, ResolveMove stops moving blocks and records in-place nudge moves instead. It is
    /// set by a successful inner push, by possession, and when the interloper is resolved.
    /// </summary>
    private static bool Nudge = false;
    /// <summary>
    /// Set when the player takes over another block during this attempt; cleared by
    /// ResetAttemptState.
    /// </summary>
    public static bool Possess = false;
    /// <summary>
    /// When a block repeats an earlier exit, this is raised and the chain is popped back until
    /// moves.Count - 1 equals InfExitUnwindTo. The exit loop at that depth then retries with the
    /// next inf exit index.
    /// </summary>
    private static bool InfExitUnwinding = false;
    private static int InfExitUnwindTo = -1;
    /// <summary>
    /// Same mechanism for a repeated enter. handleInfEnterUnwind at the target depth clears it and
    /// the inf enter loop tries the next zone. While it is set, pushing, eating and possessing are
    /// all refused.
    /// </summary>
    private static bool InfEnterUnwinding = false;
    private static int InfEnterUnwindTo = -1;

    /// <summary>
    /// While true, ResolveMove does nothing, inner pushes fail, no achievements are granted and
    /// shedding is skipped. Only DetectInfExitPreviews sets it.
    /// </summary>
    private static bool InfExitPreviewMode = false;
    /// <summary>
    /// Raised in preview mode after the first failed exit attempt. If the chain then reaches a real
    /// cell, or needs an inf exit zone that does not exist, the direction is recorded as an inf
    /// exit preview.
    /// </summary>
    private static bool InfExitDetected = false;

    /// <summary>
    /// The block below the cycle's first member in the chain, found when a same-direction cycle
    /// closes. When ResolveMove reaches it, Nudge is raised so it and all later blocks only nudge.
    /// </summary>
    private static Block Interloper;

    /// <summary>
    /// Once set, every attempt function returns false on entry until the next ResetAttemptState. It
    /// is used for runaway chains, iteration caps and finished previews.
    /// </summary>
    private static bool CancelAllMovement = false;

    private static bool PrintStack = false;

    /// <summary>
    /// Suppresses impulse and bump sounds while PlayerMovementLogic flushes queued multiplayer
    /// impulses.
    /// </summary>
    public static bool SkipSounds;
    /// <summary>
    /// The dx/dy from the previous frame, after flip mirroring. A difference marks a direction
    /// change. Impulse negates dxLast when a turn flips the view, so the same held key still counts
    /// as unchanged.
    /// </summary>
    public static int dxLast;
    public static int dyLast;

    /// <summary>
    /// Clears every per-attempt static and copies each block's FlipH into TempFlipH. Enter and exit
    /// toggle TempFlipH speculatively, and ResolveMove reads it as the final facing, so stale
    /// values from a previous attempt would leak into the next one. This is called before each
    /// Impulse and before each preview direction.
    /// </summary>
    private static void ResetAttemptState() {
        Movement.moves.Clear();
        Movement.Interloper = null;
        Movement.Nudge = false;
        Movement.Possess = false;
        Movement.InfExitUnwinding = false;
        Movement.InfExitUnwindTo = -1;
        Movement.InfEnterUnwinding = false;
        Movement.InfEnterUnwindTo = -1;
        Movement.InfExitPreviewMode = false;
        Movement.InfExitDetected = false;
        Movement.CancelAllMovement = false;

        for (int i = 0; i < World.blocks.Count; i++) {
            Block block = World.blocks[i];
            block.TempFlipH = block.FlipH;
            block.TempInnerPush = false;
        }
    }

    /// <summary>
    /// Runs one turn for playerBlock toward dx,dy and returns whether anything moved. It resets
    /// per-turn state, runs the whole chain through AttemptToSlide, and then branches. On success
    /// it grants achievements by scanning the chain left in moves, plays sounds and completes the
    /// undo turn. On failure it throws away phantoms, plays the bump animation and sound, and turns
    /// the eyes toward the blocked direction.
    /// </summary>
    public static bool Impulse(Block playerBlock, int dx, int dy) {
        // Resetting the counter makes a held key wait a full MoveDelay before repeating. In
        // QUICK_ANIM the counter starts at -0.1, which adds a tenth of a second.
        Movement.moveDelayCounter = 0;
        if (Draw.DrawStyle == Draw.DS.QUICK_ANIM) {
            Movement.moveDelayCounter = -0.1f;
        }
        World.ResetInspect();
        // Only tryEntering raises this, for two specific levels; it is cleared here so it lasts a
        // single turn.
        Draw.infEnterVoidBandaid = false;

        bool success = false;
        bool originalPlayerBlockFlipH = playerBlock.FlipH;
        bool originalCameraFlipH = Draw.FlipH;

        // Both camera flip values start as the current flip; ResolveMove toggles ToCameraFlipH
        // only when the player changes level and its facing changes.
        UndoManager.CurrentTurn.FromCameraFlipH = Draw.FlipH;
        UndoManager.CurrentTurn.ToCameraFlipH = Draw.FlipH;

        ResetAttemptState();
        if (Movement.InfExitPreviewMode) {
            Debug.LogWarning("InfExitPreviewMode set when calling Impulse. this should not happen.");
            Movement.InfExitPreviewMode = false;
        }

        // justEnteredArray and justInfEntered are rebuilt by this turn's enters, and DrawIsPlayer
        // is restored because a portal jump can clear it.
        foreach (Block block in World.blocks) {
            block.justEnteredArray = null;
            block.justInfEntered = false;
            block.DrawIsPlayer = block.IsPlayer;
        }

        Draw.CameraMovedThisTurn = false;

        // Phantoms from the previous turn are dropped before this attempt adds new ones.
        foreach (Level level in World.levels) {
            level.phantoms.Clear();
        }

        Movement.PrintStack = Movement.PrintStackNormal;

        if (Movement.PrintStack) {
            Debug.Log("Impulse");
        }

        success = AttemptToSlide(playerBlock, dx, dy);

        if (success) {
            // When the player stepped onto a portal, HandleMovedOnPortal started a transition
            // instead of registering moves, so achievements, sounds and TurnCompleted are skipped.
            if (!World.Transitioning) {
                // check for achievement
                foreach (Movement.Move move in Movement.moves) {
                    if (move.block.IsPlayer && (move.moveType == Movement.MoveType.Enter || move.moveType == Movement.MoveType.Exit)) {
                        // An enter or exit whose source and destination level are the same means
                        // the level contains itself.
                        if (move.toLevel == move.fromLevel) {
                            Achievements.Achieve("ACH_RECURSE");
                        }
                    }
                    // The player entered a block that is not its sub level's exit block, that is,
                    // another block sharing the same sub level.
                    if (move.block.IsPlayer && move.moveType == Movement.MoveType.Enter && move.toLevelBlock != move.toLevelBlock.SubLevel.GetExitBlock()) {
                        Achievements.Achieve("ACH_DOUBLE");
                    }
                    // Any inf exit, including index 0, counts here. The check at the next
                    // condition needs index 1 or more, a nested inf exit or inf enter.
                    if (move.moveType == Movement.MoveType.Exit && move.infExitNum >= 0) {
                        Achievements.Achieve("ACH_INFINITY");
                    }
                    if (move.moveType == Movement.MoveType.Enter && move.infEnterNum >= 0) {
                        Achievements.Achieve("ACH_EPSILON");
                    }
                    if ((move.moveType == Movement.MoveType.Exit && move.infExitNum >= 1)
                    || (move.moveType == Movement.MoveType.Enter && move.infEnterNum >= 1)) {
                        Achievements.Achieve("ACH_PARADOX_PARADOX");
                    }
                }

                // Read before TurnCompleted so the sounds match this turn's animation length.
                float animLength = UndoManager.CurrentTurn.AnimLength;
                if (!Movement.SkipSounds) {
                    FMODSquare.DoImpulseMovedSounds(playerBlock, animLength);
                }
                UndoManager.TurnCompleted();

                Block finalPlayerBlock = World.FindPlayerBlock();
                // The player ends inside its own sub level, standing as that level's exit block.
                if (finalPlayerBlock.OuterLevel == finalPlayerBlock.SubLevel && finalPlayerBlock.SubLevel.GetExitBlock() == finalPlayerBlock) {
                    Achievements.Achieve("ACH_OH_DEAR");
                }

                // The view was mirrored this turn: the camera flip in NORMAL style, or the
                // player's facing in QUICK_ANIM. PlayerMovementLogic mirrors dx by that flip, so
                // negating dxLast keeps a held key from counting as a direction change. For
                // example, Right held gives dx=1; after the flip it yields -1, and dxLast is now
                // -1 too.
                if ((Draw.DrawStyle == Draw.DS.NORMAL && Draw.FlipH != originalCameraFlipH) || (Draw.DrawStyle == Draw.DS.QUICK_ANIM && World.FindPlayerBlock().FlipH != originalPlayerBlockFlipH)) {
                    Movement.dxLast *= -1;
                }
            }
        } else {
            // undo all phantoms from the failed attempt
            foreach (Level level in World.levels) {
                // A failed chain can leave phantoms that some branches add before failing further
                // up, so they are cleared to avoid drawing moves that never happened.
                level.phantoms.Clear();
            }

            // movement failed, anim bump, reset multi move dir
            Projection.DoBumpAnim(playerBlock, dx, dy, false);
            // With several players, one blocked player does not force the key to be released and
            // pressed again.
            if (!World.MultiplePlayers()) {
                Movement.WaitForMoveDirChange = true;
            }
            // dy is negated for the eye offset, the same sign flip used for the phantoms' yTo.
            // Resetting both timers restarts the look and face animations.
            playerBlock.eyeXOffsetTo = dx * Block.moveEyeOffset;
            playerBlock.eyeYOffsetTo = -dy * Block.moveEyeOffset;
            playerBlock.LookAnimT = 0;
            playerBlock.FaceAnimT = 0;

            if (!SkipSounds) {
                FMODSquare.PlayBump();
            }
        }

        return success;
    }

    /// <summary>
    /// Decides the fate of the record the caller just pushed for block heading to (targetX,
    /// targetY) in targetLevel. It rejects repeats and reversals, applies player and inner-push
    /// rules, tries exits when the target is out of bounds, and succeeds on a vacant cell or a
    /// same-direction cycle. Otherwise it tries push, enter, eat and possess in World.attemptOrder.
    /// Most failure paths pop the caller's record; on success it stays on the stack.
    /// </summary>
    private static bool AttemptToMoveToSpot(Block block, Level targetLevel, int targetX, int targetY, int dx, int dy, Movement.MoveType moveType) {
        // More than 200 records is treated as a runaway chain, and the whole attempt is cancelled
        // rather than just this branch.
        if (Movement.moves.Count > 200) {
            Debug.LogWarning("Temp infinite loop detected (stack is large)");
            Movement.CancelAllMovement = true;
            Movement.PrintStack = false;
            return false;
        }

        if (Movement.CancelAllMovement) {
            return false;
        }

        // The record for this very step, pushed by AttemptToSlide, AttemptToEnter or AttemptToExit
        // just before this call.
        Movement.Move moveToTry = Movement.moves[Movement.moves.Count - 1];

        // The same block exiting the same level with the same dx means exits are looping.
        // Unwinding targets the record just below the first such exit. For example, a match at
        // moves[3] sets InfExitUnwindTo = 2, and each depth pops until the top index is 2, where
        // the exit loop retries. Only dx is compared here, not dy.
        if (moveToTry.moveType == Movement.MoveType.Exit) {
            for (int i = 0; i < Movement.moves.Count - 1; i++) {
                Movement.Move move = Movement.moves[i];
                if (move.block == moveToTry.block && move.moveType == Movement.MoveType.Exit && move.fromLevel == moveToTry.fromLevel && move.dx == moveToTry.dx) {
                    Movement.InfExitUnwinding = true;
                    Movement.InfExitUnwindTo = i - 1;
                    PopMove();
                    return false;
                }
            }
        }

        // Entering the same cell of the same level again means enters are looping. The unwind
        // target is the record below the first one; there, handleInfEnterUnwind lets the inf enter
        // loop try its next zone.
        if (moveToTry.moveType == Movement.MoveType.Enter) {
            for (int i = 0; i < Movement.moves.Count - 1; i++) {
                Movement.Move move = Movement.moves[i];
                if (move.block == moveToTry.block && move.moveType == Movement.MoveType.Enter && move.toLevel == moveToTry.toLevel && move.toX == moveToTry.toX && move.toY == moveToTry.toY) {
                    Movement.InfEnterUnwinding = true;
                    Movement.InfEnterUnwindTo = i - 1;
                    PopMove();
                    return false;
                }
            }
        }

        // fail if a block is trying to slide twice in different directions
        for (int i = 0; i < Movement.moves.Count - 1; i++) {
            // Only two Slide records with different dx are rejected; slides that differ only in dy
            // pass this check.
            if (moveToTry.block == Movement.moves[i].block && moveToTry.moveType == Movement.MoveType.Slide && Movement.moves[i].moveType == Movement.MoveType.Slide
              && moveToTry.dx != Movement.moves[i].dx) {
                PopMove();
                return false;
            }
        }

        // if the move we just popped on there is identical to something
        // else in there, we've found a cycle and should stop trying to
        // move - movement failed
        for (int i = 0; i < Movement.moves.Count - 1; i++) {
            // Reaching here with an exact duplicate means the checks above missed a loop, so the
            // whole attempt is cancelled.
            if (moveToTry.Equals(Movement.moves[i])) {
                Debug.LogWarning("Unexpected foundCycle=true. Move type: " + moveType.ToString() +
                    ". This should never happen - the cycle detection should have caught this.");

                Movement.Move move = Movement.moves[i];
                Debug.LogWarning(move.ToString());

                Movement.CancelAllMovement = true;
                Movement.PrintStack = false;
                PopMove();
                return false;
            }
        }

        // This fails whenever any earlier record belongs to a different block. A player block
        // without a sub level therefore moves only when every record below it in the chain is its
        // own.
        if (block.SubLevel == null && block.IsPlayer) {
            // player can't push blocks
            for (int i = 0; i < Movement.moves.Count - 1; i++) {
                if (Movement.moves[i].block != block) {
                    PopMove();
                    return false;
                }
            }
        }

        // inner push: if we've caught something who isn't us, and it's not the player,
        // and this level has an exit block, and we're currently within the exit block's
        // level, then push the exit block
        if (block.SubLevel == null && !block.IsPlayer && block != World.dummyBlock) {

            if (!World.innerPushEnabled || Movement.InfExitPreviewMode) {
                PopMove();
                return false;
            }

            Block exitBlock = block.OuterLevel.GetExitBlock();
            // The exit block of the outermost level has no outer level, so there is nothing to
            // push.
            if (exitBlock.OuterLevel == null) {
                // there is no exit block, we are the outermost level
                PopMove();
                return false;
            }

            // fail if the nearest other block in the chain was entering
            for (int i = Movement.moves.Count - 1; i >= 0; i--) {
                Movement.Move move = Movement.moves[i];
                if (move.block != block) {
                    if (move.moveType == Movement.MoveType.Enter) {
                        PopMove();
                        return false;
                    }
                    break;
                }
            }

            // fail if we're trying to push a block we've already pushed (loop-like behavior)
            // this prevents cyclic pushes
            for (int i = 0; i < Movement.moves.Count - 1; i++) {
                if (Movement.moves[i].block == exitBlock) {
                    PopMove();
                    return false;
                }
            }

            // TempInnerPush marks blocks that started an inner push; the cycle detection below
            // reads it. It is cleared again if the push fails.
            block.TempInnerPush = true;
            // A flipped exit block shows its interior mirrored, so a horizontal push inside
            // becomes the opposite horizontal direction in the parent.
            int dxDir = dx;
            if (exitBlock.FlipH) {
                dxDir *= -1;
            }
            // On success the wall's own record stays unresolved; Nudge makes the blocks resolved
            // after this register in-place nudges instead.
            if (AttemptToSlide(exitBlock, dxDir, dy)) {
                Movement.Nudge = true;
                return true;
            }
            block.TempInnerPush = false;
            PopMove();
            return false;
        }

        // First tries the ordinary exit with i = -1, then inf exits 0, 1, 2 and so on. The loop
        // only goes round again when an exit unwind has come back to exactly this depth. Any other
        // failure pops and returns.
        if (!targetLevel.InBounds(targetX, targetY)) {

            int i = -1;
            int ii = 0;

            do {
                if (AttemptToExit(block, targetLevel, i, dx, dy, targetX, targetY)) {
                    return true;
                }

                // In preview mode, a failed exit means the dummy was pushed out of a level that
                // does not let it out directly.
                if (Movement.InfExitPreviewMode) {
                    Movement.InfExitDetected = true;
                }

                // If the unwind targets this depth, the flag is cleared and the next index is
                // tried. Otherwise this record is popped so the unwind keeps travelling down.
                if (Movement.InfExitUnwinding) {
                    if (Movement.moves.Count - 1 == Movement.InfExitUnwindTo) {
                        Movement.InfExitUnwinding = false;
                        Movement.InfExitUnwindTo = -1;
                    } else {
                        PopMove();
                        return false;
                    }
                } else {
                    PopMove();
                    return false;
                }

                i++;
                ii++;

                // ii counts retries, so at most 20 indices, from -1 to 18, are tried before
                // cancelling.
                if (ii == 20) {
                    Debug.LogWarning("Many inf exit attempt loops detected, returning to hopefully prevent freezing. This should not happen!");
                    Movement.CancelAllMovement = true;
                    PopMove();
                    return false;
                }

            } while (true);
            
        }

        // In preview, reaching an in-bounds cell after a detected exit failure means the inf exit
        // resolved; the direction is recorded and the preview stops without moving anything.
        if (Movement.InfExitPreviewMode && InfExitDetected && !CancelAllMovement) {
            MarkInfExitPreview();
            CancelAllMovement = true;
            PopMove();
            return false;
        }

        Block blockAtTarget = targetLevel.blocks[targetX, targetY];

        if (blockAtTarget == null) {
            Floor floorAtTarget = targetLevel.floors[targetX, targetY];
            // A locked portal blocks the player too, and a non-player block can never stop on a
            // portal cell.
            if (floorAtTarget != null && floorAtTarget.Type == Floor.FloorType.LevelPortal && (!block.IsPlayer || !floorAtTarget.Unlocked)) { // only the player can enter portals
                PopMove();
                return false;
            }

            if (Movement.PrintStack) {
                Debug.Log("End-of-chain success: Vacant");
            }
            // The animation length is registered before ResolveMove records the move.
            UndoManager.RegisterAnimLength(Projection.ComputeAnimLength());
            ResolveMove(block, targetLevel, targetX, targetY, dx, dy);
            return true;
        }

        // check for cycles - is the block at the target already somewhere in the chain?

        bool foundSelf = false;

        // The default Move has dx and dy of 0, so both direction tests below also require
        // foundSelf.
        Movement.Move otherMoveWhichIsSelf = new Movement.Move(); //default

        // Finds the lowest record of blockAtTarget, that is, its earliest move in the chain.
        for (int i = 0; i < Movement.moves.Count; i++) {
            if (Movement.moves[i].block == blockAtTarget) {
                foundSelf = true;
                otherMoveWhichIsSelf = Movement.moves[i];
                break;
            }
        }

        bool blockAtTargetWithinInnerPushChain = false;

        // Walks down from the top to the nearest record of blockAtTarget. If a block marked
        // TempInnerPush is met first, the target is part of an inner-push chain, and closing a
        // cycle or pushing it is refused.
        if (foundSelf) {
            for (int i = Movement.moves.Count - 1; i >= 0; i--) {
                if (Movement.moves[i].block.TempInnerPush) {
                    blockAtTargetWithinInnerPushChain = true;
                    break;
                }
                if (Movement.moves[i].block == blockAtTarget) {
                    break;
                }
            }
        }

        // The target block already moves in the same direction somewhere in the chain, so the
        // blocks form a loop that can all move together. This ends the chain successfully without
        // pushing the target.
        if (foundSelf && ((otherMoveWhichIsSelf.dx == dx && dx != 0)
            || (otherMoveWhichIsSelf.dy == dy && dy != 0))) {

            if (!blockAtTargetWithinInnerPushChain) {

                // in reverse, determine the "interloper" - the block which caused
                // the cycle to get formed
                bool seenBlockAtTarget = false;

                if (blockAtTarget.TempInnerPush) {
                    PopMove();
                    return false;
                }

                // Scans from the top: after the topmost record of blockAtTarget, the next record
                // of any other block below it is the interloper.
                for (int i = Movement.moves.Count - 1; i >= 0; i--) {
                    Block moveBlock = Movement.moves[i].block;

                    if (moveBlock == blockAtTarget) {
                        seenBlockAtTarget = true;
                    }

                    if (seenBlockAtTarget && moveBlock != blockAtTarget) {
                        Movement.Interloper = moveBlock;
                        break;
                    }
                }

                // When the cycle starts at the chain's first block, every record below its topmost
                // one can be its own, so no interloper exists.
                if (Movement.Interloper == null && blockAtTarget != Movement.moves[0].block) {
                    Debug.LogWarning("interloper not found, this should never happen!");
                }

                if (!Movement.InfExitPreviewMode) {
                    Achievements.Achieve("ACH_CYCLIC");
                }

                if (Movement.PrintStack) {
                    Debug.Log("End-of-chain success: Cycle");
                }
                UndoManager.RegisterAnimLength(Projection.ComputeAnimLength());
                ResolveMove(block, targetLevel, targetX, targetY, dx, dy);
                return true;

            }

        }

        // check for oppositional conflict
        if (foundSelf && ((otherMoveWhichIsSelf.dx == -dx && dx != 0)
            || (otherMoveWhichIsSelf.dy == -dy && dy != 0))) {

            if (!Movement.InfExitPreviewMode) {
                Achievements.Achieve("ACH_HELLO_THERE"); 
            }

            PopMove();
            return false;
        }

        // The following lambdas capture block, blockAtTarget, targetLevel, dx and dy from this
        // call. The push recursively slides the target out of the way, then resolves this block
        // into the freed cell, so the blocks deeper in the chain resolve before this one.
        System.Func<bool> tryPushing = () => {
            if (blockAtTargetWithinInnerPushChain) {
                return false;
            }

            if (Movement.InfEnterUnwinding) {
                return false;
            }
            
            // try pushing the block in front
            if (AttemptToSlide(blockAtTarget, dx, dy)) {
                ResolveMove(block, targetLevel, targetX, targetY, dx, dy);
                return true;
            }
            return false;
        };

        // Returns true only at the depth an enter unwind is waiting for, and clears the unwind
        // there. With no unwind pending it returns false, so the inf enter and inf eat loops run
        // only after a deeper step found a repeated enter.
        System.Func<Block, bool> handleInfEnterUnwind = (Block movingBlock) => { // Inf enter unwind calc
            // only go on once the chain has unwound to this point
            if (!Movement.InfEnterUnwinding) {
                return false;
            }

            if (Movement.moves.Count - 1 != Movement.InfEnterUnwindTo) {
                return false;
            }

            Movement.InfEnterUnwinding = false;
            Movement.InfEnterUnwindTo = -1;
            return true;
        };

        // First tries an ordinary enter into blockAtTarget's sub level. If that fails, it tries
        // inf enter zones 0, 1 and so on, but only while an unwind confirms this depth.
        System.Func<bool> tryEntering = () => {
            // try entering the block in front

            // don't attempt to enter the default dummy block which is never really in world
            if (blockAtTarget.SubLevel == null) {
                return false;
            }

            // The block has already been resolved inside the chain that AttemptToEnter started, so
            // no ResolveMove is needed here.
            if (AttemptToEnter(block, blockAtTarget, -1, false, null, dx, dy)) {
                // Only the first enter recorded this turn sets the array, and previews never touch
                // it.
                if (block.justEnteredArray == null && !Movement.InfExitPreviewMode) {
                    SetJustEnteredArray(block);
                }
                return true;
            }

            int i = 0;
            int ii = 0;

            while (true) { // Inf enter sub level loop

                if (!handleInfEnterUnwind(block))
                    return false;

                // Inf enter zones are created on demand the first time an index is needed.
                Block infEnterBlock = blockAtTarget.SubLevel.GetInfEnterBlock(i);

                if (infEnterBlock == null) {
                    LoadLevel.CreateInfEnterZone(blockAtTarget.SubLevel, i);
                    infEnterBlock = blockAtTarget.SubLevel.GetInfEnterBlock(i);
                    if (infEnterBlock == null) { // this should be unreachable
                        Debug.LogWarning("Created new inf enter zone, but then GetInfExitBlock still returned null. This should not happen.");
                        return false;
                    }
                }

                if (AttemptToEnter(block, infEnterBlock, i, false, blockAtTarget, dx, dy)) {
                    if (!Movement.InfExitPreviewMode) {
                        if (block.justEnteredArray == null) {
                            SetJustEnteredArray(block);
                            // The enter record's toLevelBlock is the inf enter block, so slot 0 is
                            // replaced with the block that was actually walked into.
                            block.justEnteredArray[0] = blockAtTarget;
                        }
                        block.justInfEntered = true;

                        // For these two named levels only, a draw flag is raised when the entered
                        // sub level is wider than one cell.
                        if (World.currentLevelName == "ienter_ref_enter_see_void"
                            || World.currentLevelName == "iexit_and_ienter_hard"
                        ) {
                            if (block.SubLevel.width > 1) {
                                Draw.infEnterVoidBandaid = true;
                            }
                        }
                    }
                    return true;
                }

                i++;
                ii++;

                // At most 10 inf enter zones are tried before the whole attempt is cancelled.
                if (ii == 10) {
                    Debug.LogWarning("Many inf enter attempt loops detected, returning to hopefully prevent freezing. This should not happen!");
                    Movement.CancelAllMovement = true;
                    PopMove();
                    return false;
                }

            }
        };

        // Eating: the target block enters this block's sub level moving the opposite way, and this
        // block then takes the target's cell.
        System.Func<bool> tryEating = () => {
            if (Movement.InfEnterUnwinding) { //don't eat
                return false;
            }

            // don't attempt to enter the default dummy block which is never really in world
            if (blockAtTarget.SubLevel == null) {
                return false;
            }

            // a block without a sub level can't be eaten into
            if (block.SubLevel == null) {
                return false;
            }

            // attempt eat (i.e. enter them)
            if (AttemptToEnter(blockAtTarget, block, -1, false, null, -dx, -dy)) { // eat success
                if (blockAtTarget.justEnteredArray == null && !Movement.InfExitPreviewMode) {
                    SetJustEnteredArray(blockAtTarget);
                }
                ResolveMove(block, targetLevel, targetX, targetY, dx, dy);
                return true;
            }

            //try inf eats
            int i = 0;
            int ii = 0;

            while (true) { // Inf eat sub level loop

                if (!handleInfEnterUnwind(block)) {
                    return false;
                }

                Block infEnterBlock = block.SubLevel.GetInfEnterBlock(i);

                if (infEnterBlock == null) {
                    LoadLevel.CreateInfEnterZone(block.SubLevel, i);
                    infEnterBlock = block.SubLevel.GetInfEnterBlock(i);
                    if (infEnterBlock == null) { // this should be unreachable
                        Debug.LogWarning("Created new inf eat zone, but then GetInfExitBlock still returned null. This should not happen.");
                        return false;
                    }
                }

                if (AttemptToEnter(blockAtTarget, infEnterBlock, i, true, block, -dx, -dy)) {
                    if (!Movement.InfExitPreviewMode) {
                        if (blockAtTarget.justEnteredArray == null) {
                            SetJustEnteredArray(blockAtTarget);
                            blockAtTarget.justEnteredArray[0] = block;
                        }
                        blockAtTarget.justInfEntered = true;
                    }
                    ResolveMove(block, targetLevel, targetX, targetY, dx, dy);
                    return true;
                }

                i++;
                ii++;

                if (ii == 10) {
                    Debug.LogWarning("Many inf enter attempt loops detected, returning to hopefully prevent freezing. This should not happen!");
                    Movement.CancelAllMovement = true;
                    PopMove();
                    return false;
                }

            }

        };

        // Possessing switches control from the player to blockAtTarget without moving either
        // block; the camera and exit phantoms animate the change.
        System.Func<bool> tryPossessing = () => {
            if (Movement.InfEnterUnwinding) { //don't possess
                return false;
            }

            // Blocks that live inside an inf zone cannot be possessed.
            if (World.LevelIsInfZone(blockAtTarget.OuterLevel)) { //don't possess inf exit blocks
                return false;
            }

            // only the player can possess
            if (block.IsPlayer) {
                // is this an object we can possess, and is it not already a player?
                if (blockAtTarget.Possessable && !blockAtTarget.IsPlayer) {
                    // don't allow possessing if the player already tried to do
                    // anything else
                    for (int i = 0; i < Movement.moves.Count - 1; i++) {
                        if (Movement.moves[i].block != block) {
                            return false;
                        }
                    }

                    // Nudge makes any ResolveMove reached afterwards record in-place moves, so
                    // neither block changes cell.
                    Movement.Nudge = true;
                    Movement.Possess = true;

                    UndoManager.RegisterPlayerSwitch(block, blockAtTarget, dx, dy);

                    if (blockAtTarget.SubLevel == null) {
                        Achievements.Achieve("ACH_SOLID");
                    }

                    if (block.justEnteredArray == null && !Movement.InfExitPreviewMode) {
                        SetJustEnteredArray(block);
                    }

                    // phantom of the player so the camera pans
                    Phantom camPhantom = new Phantom();
                    camPhantom.block = blockAtTarget;
                    camPhantom.faceBlockForJustEnteredArray = block;
                    camPhantom.xpos = blockAtTarget.xpos;
                    camPhantom.ypos = blockAtTarget.ypos;
                    camPhantom.outerLevel = blockAtTarget.OuterLevel;
                    camPhantom.face = true;

                    float xscale, yscale, xScaleTo, yScaleTo;
                    // The third and fourth outputs are the block's projected offsets, the same
                    // values ResolveMove stores as AnimXOffset and AnimYOffset. Here they are used
                    // as the phantom's starting position.
                    Projection.ComputeProjection(block, out xscale, out yscale, out xScaleTo, out yScaleTo);
                    // draw this in its final position
                    camPhantom.xTo = 0;
                    camPhantom.yTo = 0;
                    camPhantom.xScaleTo = 1;
                    camPhantom.yScaleTo = 1;
                    camPhantom.xFrom = xScaleTo;
                    camPhantom.yFrom = yScaleTo;
                    camPhantom.xScaleFrom = xscale;
                    camPhantom.yScaleFrom = yscale;

                    camPhantom.animLength = Projection.GetPossessLength();

                    blockAtTarget.OuterLevel.phantoms.Add(camPhantom);

                    // check for double level transition
                    bool foundExitBefore = false;
                    int wasExitOfInfNumber = -1;
                    foreach (Movement.Move qMove in Movement.moves) {
                        if (qMove.block == block) {
                            if (qMove.moveType == Movement.MoveType.Exit) {
                                foundExitBefore = true;
                                if (qMove.infExitNum != -1) {
                                    wasExitOfInfNumber = qMove.infExitNum;
                                }
                            }
                        }
                    }

                    if (foundExitBefore) {
                        Phantom exitPhantom = new Phantom();
                        exitPhantom.block = blockAtTarget;
                        exitPhantom.xpos = block.xpos;
                        exitPhantom.ypos = block.ypos;
                        exitPhantom.outerLevel = block.OuterLevel;
                        exitPhantom.exitedFrom = block.OuterLevel.GetExitBlock();
                        if (wasExitOfInfNumber != -1) {
                            exitPhantom.exitedFrom = block.OuterLevel.GetInfExitBlock(wasExitOfInfNumber);
                        }
                        exitPhantom.face = true;
                        exitPhantom.exiting = true;
                        exitPhantom.exitingDX = dx;
                        exitPhantom.exitingDY = dy;
                        Projection.ComputeProjection(block, out xscale, out yscale, out xScaleTo, out yScaleTo);

                        if (dx != 0) {
                            // The phantom moves one unit against the sign of the projected offset,
                            // mirrored when the exit block is flipped.
                            exitPhantom.xTo = -Mathf.Sign(xScaleTo);
                            if (block.OuterLevel.GetExitBlock().FlipH) {
                                exitPhantom.xTo *= -1;
                            }
                        }
                        if (dy != 0) {
                            exitPhantom.yTo = -Mathf.Sign(yScaleTo);
                        }

                        exitPhantom.animLength = Projection.GetPossessLength();

                        block.OuterLevel.phantoms.Add(exitPhantom);
                    }

                    // camPhantom.block is blockAtTarget, so this is true only when the possessed
                    // block is in another level.
                    if (camPhantom.block.OuterLevel != block.OuterLevel) {
                        Draw.CameraMovedThisTurn = true;
                    }
                    UndoManager.RegisterAnimLength(Projection.GetPossessLength());

                    // no camera phantom here as the camera just pops when possessing
                    if (block.OuterLevel != blockAtTarget.OuterLevel) {
                        Projection.ComputeProjectionParent(block,
                            out UndoManager.CurrentTurn.CamXS, out UndoManager.CurrentTurn.CamYS,
                            out UndoManager.CurrentTurn.CamX, out UndoManager.CurrentTurn.CamY);
                    }
                    return true;
                }
            }
            return false;
        };

        // The order of these four tries is configurable; the first success ends the step. When all
        // fail, this step's record is popped.
        foreach (World.Attempt attempt in World.attemptOrder) {

            switch (attempt) {
                case World.Attempt.Push:
                    if (tryPushing()) { return true; } break;
                case World.Attempt.Enter:
                    if (tryEntering()) { return true; } break;
                case World.Attempt.Eat:
                    if (tryEating()) { return true; } break;
                case World.Attempt.Possess:
                    if (tryPossessing()) { return true; } break;
            }

        }

        PopMove();
        return false;
    }

    /// <summary>
    /// Builds a Slide record from the block's current cell, pushes it and lets AttemptToMoveToSpot
    /// decide. A zero direction returns true without pushing anything.
    /// </summary>
    private static bool AttemptToSlide(Block block, int dx, int dy) {

        if (Movement.CancelAllMovement) {
            return false;
        }

        if (dx == 0 && dy == 0) {
            Debug.LogWarning("Block.AttemptToSlide() called with dx=0 and dy=0");
            return true;
        }

        int newxpos = block.xpos + dx;
        int newypos = block.ypos + dy;

        Movement.Move move = new Movement.Move();

        move.block = block;
        move.moveType = Movement.MoveType.Slide;
        move.fromLevel = block.OuterLevel;
        // A slide stays in one level, so both level blocks are that level's exit block. infExitNum
        // and infEnterNum keep the default 0.
        move.fromLevelBlock = block.OuterLevel.GetExitBlock();
        move.fromX = block.xpos;
        move.fromY = block.ypos;
        move.toLevel = block.OuterLevel;
        move.toLevelBlock = block.OuterLevel.GetExitBlock();
        move.toX = newxpos;
        move.toY = newypos;
        move.dx = dx;
        move.dy = dy;
        PushMove(move);

        if (Movement.PrintStack)
        {
            Debug.Log("Push " + block.DebugID + " Slide");
            move = Movement.moves[Movement.moves.Count - 1];
            Debug.Log(move.ToString());
        }

        return AttemptToMoveToSpot(block, block.OuterLevel, newxpos, newypos, dx, dy, Movement.MoveType.Slide);
    }

    /// <summary>
    /// Works out the fraction, from 0 to 1, along the face being entered, and turns it into a
    /// border cell of toEnter's sub level. It replays this block's Exit and Enter records in chain
    /// order so the position carries through nesting. Example: exiting rightward from fromY=1 of a
    /// 5-high level gives (1+0.5)/5 = 0.3; entering a 7-high level moving right gives targetY =
    /// floor(0.3*7) = 2.
    /// </summary>
    private static void ComputeEnterTargetPos(Block block, Block toEnter, int dx, int dy, out int targetX, out int targetY) {
        float blockEntrySpot = 0.5f;

        bool firstExit = true;

        foreach (Movement.Move m in Movement.moves) { // need to go forward

            if (m.block == block) {
                if (m.moveType == Movement.MoveType.Exit) {
                    if (firstExit) { // use default position on the first exit
                        if (m.dx != 0) {
                            blockEntrySpot = (m.fromY + 0.5f) / m.fromLevel.height;
                        } else if (m.dy != 0) {
                            blockEntrySpot = (m.fromX + 0.5f) / m.fromLevel.width;
                        }
                        firstExit = false;
                    } else { //lerp by position in exit block
                        // Later exits narrow the fraction into the exited cell. For example,
                        // fromY=2 in a 4-high level with a fraction of 0.3 gives Lerp(0.5, 0.75,
                        // 0.3) = 0.575.
                        if (m.dx != 0) {
                            blockEntrySpot = Mathf.Lerp((float)m.fromY / (float)m.fromLevel.height, (float)(m.fromY + 1) / (float)m.fromLevel.height, blockEntrySpot);
                        } else if (m.dy != 0) {
                            blockEntrySpot = Mathf.Lerp((float)m.fromX / (float)m.fromLevel.width, (float)(m.fromX + 1) / (float)m.fromLevel.width, blockEntrySpot);
                        }
                    }


                    // For vertical movement the fraction runs along x, so a flipped exit block
                    // mirrors it.
                    if (m.dy != 0 && m.fromLevelBlock.FlipH) { // some direction stuff
                        blockEntrySpot = 1f - blockEntrySpot;
                    }
                } else if (m.moveType == Movement.MoveType.Enter) {
                    if (m.dy != 0 && m.toLevelBlock.TempFlipH) { // some direction stuff
                        blockEntrySpot = 1f - blockEntrySpot;
                    }

                    // Entering cell toY of the entered level maps that cell's span back to the
                    // full range. For example, toY=1 of a 4-high level maps [0.25, 0.5] to [0, 1].
                    if (m.dx != 0) {
                        blockEntrySpot = Mathf.InverseLerp((float)m.toY / (float)m.toLevel.height, (float)(m.toY + 1) / (float)m.toLevel.height, blockEntrySpot);
                    } else if (m.dy != 0) {
                        blockEntrySpot = Mathf.InverseLerp((float)m.toX / (float)m.toLevel.width, (float)(m.toX + 1) / (float)m.toLevel.width, blockEntrySpot);
                    }
                }
            }
        }

        if (dy != 0) { // flipped target block mirrors the entry spot
            if (toEnter.TempFlipH) {
                blockEntrySpot = 1f - blockEntrySpot;
            }
        }

        targetX = 0;
        targetY = 0;

        Level targetLevel = toEnter.SubLevel;

        // Moving left enters at the last column and moving right at column 0. Moving down (dy<0)
        // enters the top row, height-1, and moving up enters row 0.
        if (dx != 0) {
            if (dx < 0) {
                targetX = targetLevel.width - 1;
            } else {
                targetX = 0;
            }

            targetY = (int)Mathf.Floor(blockEntrySpot * targetLevel.height);
        } else {
            if (dy < 0) {
                targetY = targetLevel.height - 1;
            } else {
                targetY = 0;
            }

            targetX = (int)Mathf.Floor(blockEntrySpot * targetLevel.width);
        }
    }

    /// <summary>
    /// Tries moving block into toEnter's sub level. A flipped toEnter mirrors dx and toggles the
    /// mover's TempFlipH speculatively; the toggle is undone on failure. It pushes an Enter record
    /// whose source is the cell in front of toEnter, or, for inf enters, the level the block's
    /// latest record reached. Then it recurses into AttemptToMoveToSpot.
    /// </summary>
    private static bool AttemptToEnter(Block block, Block toEnter, int infEnterNum, bool infEaten, Block infEnterSourceBlock, int dx, int dy) {

        if (Movement.CancelAllMovement) {
            return false;
        }

        // Blocks inside an inf zone can only be entered through an inf enter index.
        if (World.LevelIsInfZone(toEnter.OuterLevel) && infEnterNum == -1) { // can't enter a block inside an inf zone through a non inf enter
            return false;
        }

        if (toEnter.IsSomeInfExitBlock) { // can't enter an inf exit block
            return false;
        }

        bool toggledTempFlipH = false;

        // dx is mirrored before the target cell is computed, so the side entered matches the
        // mirrored interior.
        if (toEnter.TempFlipH) {
            dx *= -1;
            block.TempFlipH = !block.TempFlipH;
            toggledTempFlipH = true;
        }

        int targetX;
        int targetY;
        ComputeEnterTargetPos(block, toEnter, dx, dy, out targetX, out targetY);

        Level infEnterFromLevel = null;
        Block infEnterFromLevelBlock = null;

        if (infEnterNum != -1) {
            // Searches down for the block's most recent record; its destination level becomes the
            // source of this inf enter.
            for (int i = Movement.moves.Count - 1; i >= 0; i--) {
                Movement.Move m = Movement.moves[i];
                if (m.block == block) { //use the last level that inf enter took the block to
                    infEnterFromLevel = m.toLevel;
                    infEnterFromLevelBlock = infEnterFromLevel.GetExitBlock();
                    break;
                }
            }
        } else {
            infEnterFromLevel = toEnter.OuterLevel;
            infEnterFromLevelBlock = infEnterFromLevel.GetExitBlock();
        }

        Movement.Move newMove = new Movement.Move();

        newMove.block = block;
        newMove.moveType = Movement.MoveType.Enter;
        newMove.fromLevel = infEnterFromLevel;
        newMove.fromLevelBlock = infEnterFromLevelBlock;
        newMove.fromX = toEnter.xpos - dx;
        newMove.fromY = toEnter.ypos - dy;
        newMove.toLevel = toEnter.SubLevel;
        newMove.toLevelBlock = toEnter;
        newMove.toX = targetX;
        newMove.toY = targetY;
        newMove.dx = dx;
        newMove.dy = dy;
        newMove.infEnterNum = infEnterNum;
        newMove.infEaten = infEaten;
        newMove.infEnterSourceBlock = infEnterSourceBlock;

        Movement.PushMove(newMove);

        if (Movement.PrintStack)
        {
            Debug.Log("Push " + block.DebugID + " Enter");
            newMove = Movement.moves[Movement.moves.Count - 1];
            Debug.Log(newMove.ToString());
        }

        bool success = AttemptToMoveToSpot(block, toEnter.SubLevel, targetX, targetY, dx, dy, Movement.MoveType.Enter);

        if (!success && toggledTempFlipH) {
            block.TempFlipH = !block.TempFlipH;
        }

        return success;
    }

    /// <summary>
    /// Tries moving block out of toExit through its exit block, or through inf exit block
    /// infExitNum, creating that zone on demand. The target cell is beside the exit block in the
    /// exit block's outer level. If that fails and shedding applies, the exit block is slid back
    /// the opposite way instead, and the block takes the exit block's old cell.
    /// </summary>
    private static bool AttemptToExit(Block block, Level toExit, int infExitNum, int dx, int dy, int oobX, int oobY) {

        if (Movement.CancelAllMovement) {
            return false;
        }

        Block exit;

        if (infExitNum != -1) {
            exit = toExit.GetInfExitBlock(infExitNum);
            if (exit == null) {
                // In preview, needing a zone that does not exist yet means the exit never ends.
                // The direction is recorded and the attempt cancelled instead of creating the
                // zone.
                if (Movement.InfExitPreviewMode && Movement.InfExitDetected && !Movement.CancelAllMovement) {
                    MarkInfExitPreview();
                    Movement.CancelAllMovement = true;
                    return false;
                }
                LoadLevel.CreateInfExitZone(toExit, infExitNum);
                exit = toExit.GetInfExitBlock(infExitNum);
                if (exit == null) { // this should be unreachable
                    Debug.LogWarning("created new inf exit zone, but then GetInfExitBlock still returned null. This should not happen.");
                    return false;
                }
            }
        } else {
            exit = toExit.GetExitBlock();
        }

        if (infExitNum != -1 && exit == null) {
            Debug.LogWarning("No inf exit block found. This should not happen!");
            return false;
        }

        // can't exit the outermost level, sorry!
        Level outerLevel = exit.OuterLevel;
        // An exit block with no outer level belongs to the outermost level, which cannot be left.
        if (outerLevel == null) {
            return false;
        }

        bool toggledTempFlipH = false;

        if (exit.FlipH) {
            dx *= -1;
            block.TempFlipH = !block.TempFlipH;
            toggledTempFlipH = true;
        }

        int newxpos = exit.xpos + dx;
        int newypos = exit.ypos + dy;

        Movement.Move move = new Movement.Move();

        move.block = block;
        move.moveType = Movement.MoveType.Exit;
        move.fromLevel = toExit;
        move.fromLevelBlock = exit;
        // The source cell is one step back from the out-of-bounds target, using dx/dy after any
        // flip mirroring.
        move.fromX = oobX - dx;
        move.fromY = oobY - dy;
        move.toLevel = outerLevel;
        move.toLevelBlock = outerLevel.GetExitBlock();
        move.toX = newxpos;
        move.toY = newypos;
        move.dx = dx;
        move.dy = dy;
        move.infExitNum = infExitNum;
        PushMove(move);
        if (Movement.PrintStack) {
            Debug.Log("Push " + block.DebugID + " Exit");
            move = Movement.moves[Movement.moves.Count - 1];
            Debug.Log(move.ToString());
        }

        bool success = AttemptToMoveToSpot(block, outerLevel, newxpos, newypos, dx, dy, Movement.MoveType.Exit);

        // shed - exit failed, so try pushing the exit block back over us instead
        if (World.shedEnabled && !success && !Movement.InfExitUnwinding && !Movement.InfExitPreviewMode) {
            move.shed = true;
            PushMove(move);
            if (Movement.PrintStack) {
                Debug.Log("Push " + block.DebugID + " Exit (shed)");
                move = Movement.moves[Movement.moves.Count - 1];
                Debug.Log(move.ToString());
            }

            // The exit block's level and cell are captured before the slide attempt, since that is
            // where the block will be resolved.
            Level shedOutLevel = exit.OuterLevel;
            int shedOutX = exit.xpos;
            int shedOutY = exit.ypos;
            success = AttemptToSlide(exit, -dx, -dy);
            if (success) {
                ResolveMove(block, shedOutLevel, shedOutX, shedOutY, dx, dy);
            } else {
                // The slide popped its own record on failure; this pops the shed record.
                PopMove();
            }
        }

        if (!success && toggledTempFlipH) {
            block.TempFlipH = !block.TempFlipH;
        }

        return success;
    }

    static void PushMove(Movement.Move move) {
        Movement.moves.Add(move);
    }
    /// <summary>
    /// Assumes the stack is not empty.
    /// </summary>
    static void PopMove() {

        if (Movement.PrintStack)
        {
            Debug.Log("Pop");
        }
        Movement.moves.RemoveAt(Movement.moves.Count - 1);
    }

    /// <summary>
    /// Collects the block entered by each of this block's Enter records, newest first, or null when
    /// it has none. Callers keep the first array set each turn.
    /// </summary>
    static void SetJustEnteredArray(Block block) {
        var enteredBlocks = new List<Block>();
        for (int i = Movement.moves.Count - 1; i >= 0; i--) {
            if (Movement.moves[i].block == block && Movement.moves[i].moveType == Movement.MoveType.Enter) {
                enteredBlocks.Add(Movement.moves[i].toLevelBlock);
            }
        }
        if (enteredBlocks.Count > 0) {
            block.justEnteredArray = enteredBlocks.ToArray();
        } else {
            block.justEnteredArray = null;
        }
    }

    /// <summary>
    /// Applies a position change to the level grid at once. The old cell is cleared only if it
    /// still holds this block, because another block may already have moved in. Blocks without a
    /// sub level get their tiles recomputed around both the old and new cells.
    /// </summary>
    public static void MoveBlock(Block block, Level toLevel, int toX, int toY) {
        Level prevLevel = block.OuterLevel;
        int prevX = block.xpos;
        int prevY = block.ypos;

        if (block.OuterLevel.blocks[block.xpos, block.ypos] == block) { // Sometimes blocks will have moved by the time this would be called
            block.OuterLevel.blocks[block.xpos, block.ypos] = null;
        }

        block.OuterLevel = toLevel;
        block.xpos = toX;
        block.ypos = toY;

        block.OuterLevel.blocks[block.xpos, block.ypos] = block;

        block.StopMoving();

        if (block.SubLevel == null) {
            Autotile.DoAutotileAroundPosition(prevLevel, prevX, prevY);
            Autotile.DoAutotileAroundPosition(block.OuterLevel, block.xpos, block.ypos);
        }
    }

    /// <summary>
    /// Records the final outcome for one block in the chain. Preview mode and portals return early.
    /// When Nudge is set, or the block is the interloper, a zero-distance nudge is registered.
    /// Otherwise it registers the real move with projection scales, saves the camera when the
    /// player changes level, and adds exit or inf entry phantoms.
    /// </summary>
    public static void ResolveMove(Block block, Level toLevel, int toX, int toY, int dx, int dy) {
        // in inf exit preview mode nothing is moved for real, we only
        // detect whether a direction would result in an infinite exit.
        if (Movement.InfExitPreviewMode) {
            return;
        }
        if (HandleMovedOnPortal(block, toLevel, toX, toY, dx, dy)) {
            return;
        }

        // using a move to pop us out of a level means that we are the interloper.
        // in other words, we have caused a cycle to try and resolve itself. but
        // since we pushed something else over, we nudge
        if (block == Movement.Interloper) {
            Movement.Nudge = true;
        }

        // A block that already has an undo move this turn is left alone, so it is not nudged
        // twice.
        if (Movement.Nudge) {
            foreach (UndoManager.Move moveOld in UndoManager.CurrentTurn.moves) {
                if (moveOld.block == block) {
                    return;
                }
            }

            block.justEnteredArray = null;

            // we're nudging into place rather than actually moving, use the
            // original dx/dy to do that.
            int nudgeDX = 0;
            int nudgeDY = 0;
            // The block's first record in the chain gives its original direction, which the nudge
            // animation uses.
            foreach (Movement.Move moveEventually in Movement.moves) {
                if (moveEventually.block == block) {
                    nudgeDX = moveEventually.dx;
                    nudgeDY = moveEventually.dy;
                    break;
                }
            }

            UndoManager.RegisterMove(new UndoManager.Move {
                block = block,
                fromLevel = block.OuterLevel,
                fromX = block.xpos,
                fromY = block.ypos,
                fromFlipH = block.FlipH,
                toLevel = block.OuterLevel,
                toX = block.xpos,
                toY = block.ypos,
                toFlipH = block.FlipH,
                dx = nudgeDX,
                dy = nudgeDY,
                Nudge = true,
                AnimXScale = 1,
                AnimYScale = 1,
                AnimXOffset = 0,
                AnimYOffset = 0,
                MovedSinceRestart = block.MovedSinceRestart,
            });
            return;
        }

        // TempFlipH holds the facing after every flip toggled along this chain.
        bool newTempFlipH = block.TempFlipH;

        // still trying to move
        UndoManager.Move move = new UndoManager.Move {
            block = block,
            fromLevel = block.OuterLevel,
            fromX = block.xpos,
            fromY = block.ypos,
            fromFlipH = block.FlipH,
            toLevel = toLevel,
            toX = toX,
            toY = toY,
            toFlipH = newTempFlipH,
            dx = dx,
            dy = dy,
            Nudge = false,
            MovedSinceRestart = block.MovedSinceRestart,
        };

        Projection.ComputeProjection(block, out move.AnimXScale, out move.AnimYScale, out move.AnimXOffset, out move.AnimYOffset);

        UndoManager.RegisterMove(move);

        // changed levels, save camera projection
        if (block.IsPlayer && block.OuterLevel != toLevel) {
            Projection.ComputeProjectionParent(block,
                out UndoManager.CurrentTurn.CamXS, out UndoManager.CurrentTurn.CamYS,
                out UndoManager.CurrentTurn.CamX, out UndoManager.CurrentTurn.CamY);

            if (newTempFlipH != block.FlipH) {
                UndoManager.CurrentTurn.ToCameraFlipH = !Draw.FlipH;
            }

            Draw.CameraMovedThisTurn = true;
        }

        // create a phantom
        bool exitedLevel = false;
        int wasExitOfInfNumber = -1;
        bool enteredOrEatenInfLevel = false;
        bool enterWasInfEaten = false;
        bool didStartDir = false;
        int startedDeltaX = 0;
        int startedDeltaY = 0;

        // search the chain to find how we moved last
        foreach (Movement.Move qMove in Movement.moves) {
            // we found ourselves in the chain
            if (qMove.block == block) {
                if (!didStartDir) {
                    didStartDir = true;
                    startedDeltaX = qMove.dx;
                    startedDeltaY = qMove.dy;
                }
                if (qMove.moveType == Movement.MoveType.Exit) {
                    exitedLevel = true;
                    if (qMove.infExitNum != -1) {
                        wasExitOfInfNumber = qMove.infExitNum;
                    }
                }
                if (qMove.moveType == Movement.MoveType.Enter) {
                    if (qMove.infEnterNum != -1) {
                        enteredOrEatenInfLevel = true;
                    }
                    if (qMove.infEaten) {
                        enterWasInfEaten = true;
                    }
                }
            }
        }

        // An exit phantom is added only when the level being left is shown by at least one block,
        // since otherwise there is nothing to animate it from.
        if (exitedLevel && block.OuterLevel.BlocksWithThisAsTheirSubLevel.Count > 0) {
            Phantom phantom = new Phantom();

            phantom.block = block;
            phantom.xpos = block.xpos;
            phantom.ypos = block.ypos;
            phantom.outerLevel = block.OuterLevel;
            phantom.exitedFrom = block.OuterLevel.GetExitBlock();
            if (wasExitOfInfNumber != -1) {
                phantom.exitedFrom = block.OuterLevel.GetInfExitBlock(wasExitOfInfNumber);
            }
            phantom.exiting = true;
            phantom.exitingDX = dx;
            phantom.exitingDY = dy;

            // The phantom keeps the starting direction; y is negated as elsewhere.
            if (dx != 0) {
                phantom.xTo = startedDeltaX;
            }
            if (dy != 0) {
                phantom.yTo = -startedDeltaY;
            }

            phantom.animLength = UndoManager.CurrentTurn.AnimLength;

            block.OuterLevel.phantoms.Add(phantom);
        }

        // An inf enter or inf eat shrinks the phantom to zero scale, shifted half a unit against
        // the projected offset, or toward it when the enter was an eat.
        if (enteredOrEatenInfLevel) {
            Phantom phantom = new Phantom();
            phantom.block = block;
            phantom.xpos = block.xpos;
            phantom.ypos = block.ypos;
            phantom.outerLevel = block.OuterLevel;
            phantom.animLength = UndoManager.CurrentTurn.AnimLength;
            if (dx != 0) {
                phantom.xTo = -Mathf.Sign(move.AnimXOffset) / 2f;
            }
            if (dy != 0) {
                phantom.yTo = -Mathf.Sign(move.AnimYOffset) / 2f;
            }
            phantom.xScaleTo = 0;
            phantom.yScaleTo = 0;
            if (enterWasInfEaten) {
                if (dx != 0) {
                    phantom.xTo = Mathf.Sign(move.AnimXOffset) / 2f;
                }
                if (dy != 0) {
                    phantom.yTo = Mathf.Sign(move.AnimYOffset) / 2f;
                }
            }
            block.OuterLevel.phantoms.Add(phantom);
        }

        if (!World.WentToInfZone && World.LevelIsInfZone(toLevel)) {
            UndoManager.RegisterWentToInfZone();
        }
    }

    /// <summary>
    /// Returns true, and so stops ResolveMove from registering a move, only when the player lands
    /// on an unlocked portal. It starts the scene transition, plays the hop-in sound and starts the
    /// jump animation: a shrinking phantom for puzzles marked eyesJump, otherwise a JUMP_IN
    /// animation from 1/9 scale.
    /// </summary>
    static bool HandleMovedOnPortal(Block block, Level toLevel, int toX, int toY, int dx, int dy) {
        if (!block.IsPlayer) { // only the player can enter portals, but we also just dont process other blocks at all for simplicity
            return false;
        }

        Floor floorAndlevelPortal = toLevel.floors[toX, toY];
        if (floorAndlevelPortal == null || floorAndlevelPortal.Type != Floor.FloorType.LevelPortal || !floorAndlevelPortal.Unlocked) {
            return false;
        }

        World.Transitioning = true;
        World.TransitionCounter = 0;
        World.TransitionSceneName = floorAndlevelPortal.SceneName;
        // The offset from the portal cell back to the player's current cell.
        World.TransitionXPosOffset = block.xpos - toX;
        World.TransitionYPosOffset = block.ypos - toY;

        Hub.PuzzleData destinationPuzzle = Hub.puzzleData[floorAndlevelPortal.SceneName];

        FMODSquare.PlayHopIn(destinationPuzzle.hard);

        // The player stops drawing as the player and is shown by a face phantom that moves to the
        // portal cell and shrinks to 0.15 scale.
        if (destinationPuzzle.eyesJump) {
            block.Moving = true;
            block.Anim = Block.AnimType.STILL;
            block.AnimT = 0;
            block.AnimLength = World.GetTransitionLength();

            block.DrawIsPlayer = false;
            block.HubTransitionEyesJumpingIn = true;

            Phantom phantom = new Phantom();

            phantom.block = block;
            phantom.xpos = block.xpos;
            phantom.ypos = block.ypos;
            phantom.outerLevel = block.OuterLevel;
            phantom.xTo = toX - block.xpos;
            phantom.yTo = -(toY - block.ypos);
            phantom.xScaleTo = 0.15f;
            phantom.yScaleTo = 0.15f;
            phantom.animLength = World.GetTransitionLength();
            phantom.face = true;
            phantom.jumpIn = true;

            block.OuterLevel.phantoms.Add(phantom);
        } else {
            block.Moving = true;
            block.Anim = Block.AnimType.JUMP_IN;
            block.AnimT = 0;
            block.AnimLength = World.GetTransitionLength();
            block.DrawXScaleStart = 1f / 9f;
            block.DrawYScaleStart = 1f / 9f;

            float offsetX = toX - block.xpos;
            float offsetY = -(toY - block.ypos);
            block.DrawXOffsetStart = offsetX;
            block.DrawYOffsetStart = offsetY;

            block.eyeXOffsetTo = dx * Block.moveEyeOffset;
            block.eyeYOffsetTo = -dy * Block.moveEyeOffset;
            block.LookAnimT = 0;
        }

        return true;
    }

    /// <summary>
    /// For each of the four directions, places World.dummyBlock at the edge cell on that side of
    /// the player's level, so its first slide goes out of bounds. It then runs AttemptToSlide in
    /// preview mode. Directions that lead to an inf exit are added to Draw.infExitPreviews by
    /// MarkInfExitPreview. Exceptions are logged, and the dummy is detached afterwards.
    /// </summary>
    public static void DetectInfExitPreviews(Block player) {
        // try each direction with a dummy block pushed from the level edge
        // in preview mode, where nothing is actually moved. every direction
        // that would result in an infinite exit gets an indicator.

        Level outerLevel = player.OuterLevel;

        Block innerPusher = World.dummyBlock; // use World.dummyBlock to avoid generating new blocks for performance
        innerPusher.OuterLevel = outerLevel; // but for the correct level so the inf exits still work
        Draw.infExitPreviews.Clear();

        for (int dx = -1; dx <= 1; dx++) {
            for (int dy = -1; dy <= 1; dy++) {
                if (dx != 0 && dy != 0) {
                    continue;
                }

                if (dx == 0 && dy == 0) {
                    continue;
                }

                // For dx=1 the dummy starts in the last column and for dy=1 in the top row;
                // otherwise it starts at column 0 and row 0.
                innerPusher.OuterLevel = outerLevel;
                innerPusher.xpos = 0;
                innerPusher.ypos = 0;

                if (dx == 1) {
                    innerPusher.xpos = outerLevel.width - 1;
                }
                if (dy == 1) {
                    innerPusher.ypos = outerLevel.height - 1;
                }

                // Preview mode is set after the reset, which clears it. It stays on until the next
                // Impulse resets state.
                Movement.ResetAttemptState();
                Movement.InfExitPreviewMode = true;
                Movement.PrintStack = Movement.PrintStackInfExitPreview;

                if (Movement.PrintStack) {
                    Debug.Log(string.Format("InfExitPreview dx={0} dy={1}", dx, dy));
                }

                try {
                    Movement.AttemptToSlide(innerPusher, dx, dy);
                } catch (System.Exception e) {
                    innerPusher.OuterLevel = null;
                    innerPusher.xpos = 0;
                    innerPusher.ypos = 0;
                    Debug.LogWarning("Caught exception when AttemptToSlide(dummyBlock)\n: " + e);
                }
            }
        }

        innerPusher.OuterLevel = null;
        innerPusher.xpos = 0;
        innerPusher.ypos = 0;
    }

    /// <summary>
    /// The direction comes from moves[0], the dummy's first slide. Every exit block the dummy left
    /// along the chain is collected, and the preview is added only when there is at least one.
    /// </summary>
    public static void MarkInfExitPreview() {
        int dx = Movement.moves[0].dx;
        int dy = Movement.moves[0].dy;

        Draw.InfExitPreview preview = new Draw.InfExitPreview();
        preview.dx = dx;
        preview.dy = dy;
        preview.exitBlocks = new List<Block>();

        for (int i = 0; i < Movement.moves.Count; i++) {
            Movement.Move m = Movement.moves[i];
            if (m.block == World.dummyBlock && m.moveType == Movement.MoveType.Exit) {
                preview.exitBlocks.Add(m.fromLevelBlock);
            }
        }

        if (preview.exitBlocks.Count > 0) {
            Draw.infExitPreviews.Add(preview);
        }

    }

    enum Dir
    {
        Up,
        Down,
        Left,
        Right
    }
    /// <summary>
    /// Held directions in the order they were pressed; the last one wins. For example, holding Up
    /// and then pressing Right gives dx=1, and releasing Right goes back to Up.
    /// </summary>
    static List<Dir> dirs = new List<Dir>();

    public static void PlayerMovementLogic(Block playerBlock) {
        // On undo or redo frames nothing is read, so the held-direction list is not updated
        // either.
        if (Controls.undo || Controls.redo) {
            return;
        }

        int dx = 0;
        int dy = 0;

        // Determine where player wants to move
        if (Controls.up) {
            if (!dirs.Contains(Dir.Up)) dirs.Add(Dir.Up);
        } else {
            if (dirs.Contains(Dir.Up)) dirs.Remove(Dir.Up);
        }
        if (Controls.down) {
            if (!dirs.Contains(Dir.Down)) dirs.Add(Dir.Down);
        } else {
            if (dirs.Contains(Dir.Down)) dirs.Remove(Dir.Down);
        }
        if (Controls.left) {
            if (!dirs.Contains(Dir.Left)) dirs.Add(Dir.Left);
        } else {
            if (dirs.Contains(Dir.Left)) dirs.Remove(Dir.Left);
        }
        if (Controls.right) {
            if (!dirs.Contains(Dir.Right)) dirs.Add(Dir.Right);
        } else {
            if (dirs.Contains(Dir.Right)) dirs.Remove(Dir.Right);
        }

        if (dirs.Count > 0) {
            if (dirs[dirs.Count - 1] == Dir.Up) {
                dy = 1;
            } else if (dirs[dirs.Count - 1] == Dir.Down) {
                dy = -1;
            } else if (dirs[dirs.Count - 1] == Dir.Left) {
                dx = -1;
            } else if (dirs[dirs.Count - 1] == Dir.Right) {
                dx = 1;
            }
        }

        // The direction is mirrored to match the flipped view: by the camera flip in NORMAL style,
        // by the player's facing in QUICK_ANIM.
        if (Draw.DrawStyle == Draw.DS.NORMAL && Draw.FlipH) {
            dx *= -1;
        }

        if (Draw.DrawStyle == Draw.DS.QUICK_ANIM && playerBlock.FlipH) {
            dx *= -1;
        }

        // Allow moving every X milliseconds while holding a direction key (trying to emulate OS key repeat on other programs)
        if (Prefs.MoveDelay > 500) {
            Movement.moveDelayCounter = 0;
        }

        // Any change, including releasing all keys to dx=dy=0, clears the wait and forces the
        // counter past the delay.
        if (dx != dxLast || dy != dyLast) {
            Movement.WaitForMoveDirChange = false;
            Movement.moveDelayCounter = 1000;
        }
        dxLast = dx;
        dyLast = dy;

        // The counter only advances while nothing animates, so the repeat delay counts from the
        // end of the animation.
        if (!World.AnyBlockMoving) {
            Movement.moveDelayCounter += Time.deltaTime;
        }

        // MoveDelay is in milliseconds; for example, 200 ms needs more than 0.2 seconds on the
        // counter.
        bool moveDelay = Movement.moveDelayCounter > Prefs.MoveDelay * 0.001f;

        Floor playerBlockStandingOnFloor = playerBlock.OuterLevel.floors[playerBlock.xpos, playerBlock.ypos];
        // Standing on a break, gallery or fast travel floor prevents queuing a new turn while a
        // multiplayer turn is still queued.
        bool playerBlockStandingOnBreakFloor = playerBlockStandingOnFloor != null && (
            playerBlockStandingOnFloor.Type == Floor.FloorType.BreakFloor
         || playerBlockStandingOnFloor.Type == Floor.FloorType.GalleryFloor
         || playerBlockStandingOnFloor.Type == Floor.FloorType.FastTravel
        );

        // A turn starts only with a direction, no pending wait, an elapsed delay and normal play.
        // While a multiplayer turn is queued, it also needs animation skipping allowed and no
        // action floor underfoot.
        if (((dx != 0 || dy != 0) && !Movement.WaitForMoveDirChange && moveDelay) && World.State == World.WS.Playing && !World.Winning && !World.EndZoom && !World.unlocking && World.celebrationLevel == null && (!World.multiPlayerQueued || Prefs.AllowSkippingAnimation && !playerBlockStandingOnBreakFloor) && !World.Transitioning) { //do nothing on the turn that we complete a level, also wait to move until done animating
            if (World.InHub() && World.FirstLevelSinceStartup && Draw.TitleT < 1) {
                return;
            }

            // Handle developer achievement focus
            if (Controls.devAchFocus) {
                Controls.devAchFocusX += dx;
                Controls.devAchFocusY -= dy;
                
                Level whereIsPlayer = World.FindPlayerBlock().OuterLevel;
                Controls.devAchFocusX = Util.ClampInt(Controls.devAchFocusX, 0, whereIsPlayer.width - 1);
                Controls.devAchFocusY = Util.ClampInt(Controls.devAchFocusY, 0, whereIsPlayer.height - 1);
                Movement.WaitForMoveDirChange = true;
            } else {
                bool hardReset = false;

                // Skip move animations
                if (Prefs.AllowSkippingAnimation) {
                    Movement.SkipSounds = true;
                    while (World.multiPlayerQueued) {
                        World.DoNextMultiPlayerImpulse();
                    }
                    Movement.SkipSounds = false;

                    if (World.AnyBlockMoving) {
                        // finish all running animations at once
                        UndoManager.StopAnimations();
                        foreach (Level level in World.levels) {
                            level.phantoms.Clear();
                        }
                        foreach (Block block in World.FindPlayerBlocks()) {
                            block.eyeXOffset = block.eyeXOffsetTo;
                            block.eyeYOffset = block.eyeYOffsetTo;
                            block.LookAnimT = 0;
                        }
                        World.AnyBlockMoving = false;
                        hardReset = World.FindPlayerBlock().HandleActionFloor();
                    }
                }

                // The win check runs before queuing, so the move that completes a level does not
                // start a new turn.
                UndoManager.CheckWinCondition();

                // Queues the turn instead of moving now; World.DoNextMultiPlayerImpulse later runs
                // the impulses starting at index 0 with these dx/dy.
                if (!World.Winning && !hardReset) {
                    World.MoveCount += 1;
                    World.multiPlayerQueued = true;
                    World.multiPlayerQueueIndex = 0;
                    World.multiPlayerDX = dx;
                    World.multiPlayerDY = dy;
                    World.multiPlayerAnyMoved = false;
                    World.MovedSinceLevelLoad = true;
                }
            }
        }
    }
}
