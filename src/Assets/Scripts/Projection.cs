/*
 * Turns the recorded moves of one turn into animation start values for blocks. The two Compute
 * methods filter the global `Movement.moves` to one block, drop slides, and walk the remaining
 * moves newest-first. Each `Enter` or `Exit` rescales the accumulated offset by the level's width
 * and height, and `dirmult` flips the x direction across horizontally flipped blocks. The
 * `Do*Anim` helpers write start offset, start scale, type and length onto a `Block` and reset its
 * timer. Durations come from the `Get*Length` methods, which depend on draw style, camera mode,
 * the enter-speed preference and the player count.
 */
using UnityEngine;

using System.Collections.Generic;

public class Projection
{
    public const float SlideLength = 0.1f;

    /// <summary>
    /// These four arrays run in parallel by index, and `Prefs.EnterSpeedIndex` selects an entry.
    /// Index 0 is 0.5 s ("1x"); the UI option list orders them slowest first: 3, 0, 1, 2.
    /// </summary>
    public static float[] EnterLengths = new float[] { 0.5f, 0.33333334f, 0.25f, 0.75f };
    public static string[] EnterSpeedNames = new string[] { "1x", "1.5x", "2x", "0.66x" };
    public static int[] EnterSpeedUIOptions = new int[] { 3 /* 1x */, 0 /* 1.5x */, 1 /* 2x */, 2 /* 0.66x */ };

    public const float EnterSkipLength = 0.25f;
    public const float TransferLength = 0.2f;
    public const float PossessLength = 0.33f;
    public const float BumpLengthNormal = 0.22f;
    public const float BumpLengthMulti = 0.11f;
    public const float UndoSquishLength = 0.125f;

    public const float ZoomOutAnimLength = 11f;
    public const float EndZoomAnimLength = 3.25f;

    public const float QuickAnimSquishLength = 0.6f;

    public static void ComputeProjection(Block blockToCheck, 
        out float xscale, out float yscale, out float dx, out float dy)
    {
        var relevants = new List<Movement.Move>();
        for (int i = 0; i < Movement.moves.Count; i++)
        {
            if (Movement.moves[i].block == blockToCheck)
                relevants.Add(Movement.moves[i]);
        }
        // A lone `Creation` starts one cell back from its direction, at normal size. x is negated
        // and y is not, matching the flipped draw y.
        if (relevants.Count == 1 && relevants[0].moveType == Movement.MoveType.Creation) {
            dx = -relevants[0].dx;
            dy = relevants[0].dy;
            xscale = 1; yscale = 1;
            return;
        }
        // Slides are dropped only after the creation check, so a creation followed by slides is
        // not treated as a lone creation.
        relevants.RemoveAll(item => item.moveType == Movement.MoveType.Slide);

        dx = 0; dy = 0;
        xscale = 1; yscale = 1;
        float dirmult = 1;

        // Each step re-expresses the running offset in the frame before that move. Example:
        // entering a 5x5 level moving right (dx=1, toY=2) gives dx = (5+1)/2*-1 = -3, dy = 0 and
        // scale 5. The block starts the size of the whole level, centred half a level plus half a
        // cell left of its destination.
        for (int i = relevants.Count - 1; i >= 0; i--)
        {
            // An `Enter` followed in time by an `Exit` is not handled. The method logs and returns
            // whatever values it has accumulated so far.
            if (i > 0 && relevants[i].moveType == Movement.MoveType.Exit && relevants[i-1].moveType == Movement.MoveType.Enter)
            {
                Debug.LogWarning("No Exits after Enters assumption failed");
                return;
            }
            var move = relevants[i];
            if (move.moveType == Movement.MoveType.Enter) {
                if (move.dx != 0) {
                    dx = ((xscale * move.toLevel.width) + 1) / 2 * dirmult * -move.dx;
                    if (move.toLevelBlock.FlipH)
                        dirmult *= -1;
                    dy = dy + (move.toY - (move.toLevel.height - 1) / 2f) * yscale;
                }
                else if (move.dy != 0) {
                    dy = move.dy * ((yscale * move.toLevel.height + 1) / 2);
                    dx = dx + -(move.toX - (move.toLevel.width - 1) / 2f) * xscale * dirmult;
                    if (move.toLevelBlock.FlipH)
                        dirmult *= -1;
                }
                xscale = xscale * move.toLevel.width;
                yscale = yscale * move.toLevel.height;
            }
            else if (move.moveType == Movement.MoveType.Exit) {
                // Example: exiting a 5x5 level to the right at scale 1 gives xscale 0.2 and dx =
                // -(0.5+0.1) = -0.6. With `shed` it gives -(-0.5+0.1) = 0.4.
                xscale = xscale / move.fromLevel.width;
                yscale = yscale / move.fromLevel.height;
                if (move.dx != 0) {
                    dx = -move.dx * (0.5f + xscale / 2) * dirmult;
                    if (move.shed) {
                        dx = -move.dx * (-0.5f + xscale / 2) * dirmult;

                    }
                    if (move.fromLevelBlock.FlipH)
                        dirmult *= -1;
                    dy = dy + -(move.fromY - (move.fromLevel.height - 1) / 2f) * yscale;
                }
                else if (move.dy != 0) {
                    dy = move.dy * (0.5f + yscale / 2);
                    if (move.shed) {
                        dy = move.dy * (-0.5f + yscale / 2);
                    }
                    if (move.fromLevelBlock.FlipH)
                        dirmult *= -1;
                    dx = dx + (move.fromX - (move.fromLevel.width - 1) / 2f) * xscale * dirmult;
                }
            }
        }
    }

    /// <summary>
    /// Works like `ComputeProjection`, but divides on `Enter` and multiplies on `Exit`, so the
    /// results describe the containing level relative to the block. At least one non-slide move
    /// must remain, because the final scale is multiplied by a level taken from those moves.
    /// </summary>
    public static void ComputeProjectionParent(Block blockToCheck,
        out float xscale, out float yscale, out float dx, out float dy)
    {
        var relevants = new List<Movement.Move>();
        for (int i = 0; i < Movement.moves.Count; i++) {
            if (Movement.moves[i].block == blockToCheck)
                relevants.Add(Movement.moves[i]);
        }
        if (relevants.Count == 1 && relevants[0].moveType == Movement.MoveType.Creation) {
            dx = 0; dy = 0;
            xscale = 1; yscale = 1;
            return;
        }
        relevants.RemoveAll(item => item.moveType == Movement.MoveType.Slide);

        dx = 0; dy = 0;
        xscale = 1; yscale = 1;
        float dirmult = 1;

        for (int i = relevants.Count - 1; i >= 0; i--) {
            if (i > 0 && relevants[i].moveType == Movement.MoveType.Exit && relevants[i - 1].moveType == Movement.MoveType.Enter) {
                Debug.LogWarning("No Exits after Enters assumption failed");
                return;
            }
            var move = relevants[i];
            if (move.moveType == Movement.MoveType.Enter) {
                var block = move.toLevelBlock;
                // When the entry is infinite and the destination's exit block lies in an `InfZone`
                // level, position and flip come from `infEnterSourceBlock`.
                if (move.infEnterNum != -1 && move.toLevel.GetExitBlock().OuterLevel != null && move.toLevel.GetExitBlock().OuterLevel.InfZone)
                    block = move.infEnterSourceBlock;

                if (block.FlipH)
                    dirmult *= -1;
                dx = dx + (block.xpos - (move.fromLevel.width - 1) / 2f) / xscale * dirmult;
                dy = dy - (block.ypos - (move.fromLevel.height - 1) / 2f) / yscale;
                xscale = xscale / move.fromLevel.width;
                yscale = yscale / move.fromLevel.height;
            }
            else if (move.moveType == Movement.MoveType.Exit) {
                xscale = xscale * move.toLevel.width;
                yscale = yscale * move.toLevel.height;
                dx = dx - (move.fromLevelBlock.xpos - (move.toLevel.width - 1) / 2f) / xscale * dirmult;
                dy = dy + (move.fromLevelBlock.ypos - (move.toLevel.height - 1) / 2f) / yscale;
                if (move.fromLevel.GetExitBlock().FlipH)
                    dirmult *= -1;
            }
        }

        Level levelToMultiplyByCamZoomFactor = null;
        // Picks the `fromLevel` of the earliest kept move, and only that level's `CamZoomFactor`
        // is applied.
        for (int i = 0; i < relevants.Count; i++) {
            Movement.Move move = relevants[i];
            if (levelToMultiplyByCamZoomFactor == null) {
                levelToMultiplyByCamZoomFactor = move.fromLevel;
            }
        }
        xscale *= levelToMultiplyByCamZoomFactor.CamZoomFactor;
        yscale *= levelToMultiplyByCamZoomFactor.CamZoomFactor;
    }

    /// <summary>
    /// The type becomes `ENTER_EXIT` only when a start scale differs from 1. `SpawnParticleBlock`
    /// skips such blocks while they are scaled. The method calls `UpdateAnimation` once immediately
    /// after resetting the timer.
    /// </summary>
    public static void DoAnim(Block block, float x, float y, float xs, float ys, float animLength)
    {
        block.Anim = Block.AnimType.NORMAL;
        block.DrawXOffsetStart = x;
        block.DrawYOffsetStart = y;
        block.DrawXScaleStart = xs;
        block.DrawYScaleStart = ys;
        if (block.DrawXScaleStart != 1f || block.DrawYScaleStart != 1f) {
            block.Anim = Block.AnimType.ENTER_EXIT;
        }
        block.AnimLength = animLength;
        block.AnimT = 0f;
        block.Moving = true;

        block.UpdateAnimation(false, false);
    }
    /// <summary>
    /// Unlike `DoAnim` and `DoSquishInPlace`, this does not call `UpdateAnimation` right away.
    /// </summary>
    public static void DoNudgeAnim(Block block, bool horiz, float length) {
        block.Moving = true;
        block.Anim = Block.AnimType.NUDGE;
        block.AnimT = 0f;
        block.AnimLength = length;
        block.DrawXScaleStart = 1f;
        block.DrawYScaleStart = 1f;
        block.DrawXOffsetStart = 0f;
        block.DrawYOffsetStart = 0f;
        block.DrawNudgeHoriz = horiz;
    }
    /// <summary>
    /// The start offset is one cell back along the move, with grid dy negated for draw space. In
    /// `QUICK_ANIM`, `DoSquishInPlace` overwrites the type, offsets and length, so only the squish
    /// remains.
    /// </summary>
    public static void DoBumpAnim(Block block, int dx, int dy, bool halt)
    {
        block.Moving = true;
        block.Anim = Block.AnimType.BUMP;
        if (halt) {
            block.Anim = Block.AnimType.BUMP_HALT;
        }
        block.AnimT = 0f;
        block.AnimLength = GetBumpLength();
        block.DrawXScaleStart = 1f;
        block.DrawYScaleStart = 1f;
        block.DrawXOffsetStart = dx;
        block.DrawYOffsetStart = -dy;

        if (Draw.DrawStyle == Draw.DS.QUICK_ANIM) {
            bool horiz = dx != 0;
            DoSquishInPlace(block, horiz, QuickAnimSquishLength);
        }
    }
    /// <summary>
    /// The length is overridden after `DoBumpAnim`, including after a `QUICK_ANIM` squish, so the
    /// possess length always wins.
    /// </summary>
    public static void DoPossessAnim(Block block, int dx, int dy)
    {
        DoBumpAnim(block, dx, dy, false);
        block.AnimLength = GetPossessLength();
    }
    public static void DoStillPossessAnim(Block block) {
        block.Moving = true;
        block.Anim = Block.AnimType.STILL;
        block.AnimT = 0f;
        block.AnimLength = GetPossessLength();
    }
    public static void DoSquishInPlace(Block block, bool horiz, float length) {
        block.Anim = Block.AnimType.SQUISH_IN_PLACE;
        block.DrawXOffsetStart = horiz ? 1f : 0f;
        block.DrawYOffsetStart = horiz ? 0f : 1f;
        block.DrawXScaleStart = 1f;
        block.DrawYScaleStart = 1f;
        block.AnimLength = length;
        block.AnimT = 0f;
        block.Moving = true;
        block.UpdateAnimation(false, false);
    }
    /// <summary>
    /// Counts enters minus exits per block. Any block with an `Enter` or `Exit` returns the enter
    /// length even when its net count is 0, because the non-empty check also catches that. Only
    /// slide-only or creation-only turns get `SlideLength`.
    /// </summary>
    public static float ComputeAnimLength() {
        var netEnters = new Dictionary<Block, int>();
        foreach (var move in Movement.moves) {
            if (move.moveType == Movement.MoveType.Enter) {
                if (netEnters.ContainsKey(move.block))
                    netEnters[move.block]++;
                else
                    netEnters[move.block] = 1;
            }
            if (move.moveType == Movement.MoveType.Exit) {
                if (netEnters.ContainsKey(move.block))
                    netEnters[move.block]--;
                else
                    netEnters[move.block] = -1;
            }
        }
        foreach (var kv in netEnters) {
            if (kv.Value != 0)
                return GetEnterLength();
        }
        if (netEnters.Count > 0) {
            return GetEnterLength();
        }
        return SlideLength;
    }

    /// <summary>
    /// TUI styles always use the slide length. The camera mode is refreshed before it is read. Only
    /// synced mode uses the preference index, which must be 0–3; otherwise the length is 0.5 s.
    /// </summary>
    public static float GetEnterLength() {
        if (Draw.DrawStyle == Draw.DS.TUI || Draw.DrawStyle == Draw.DS.TUI_COLOR)
            return SlideLength;

        Draw.UpdateCameraMode();

        if (Draw.CameraMode == Draw.CM.Synced)
            return EnterLengths[Prefs.EnterSpeedIndex];

        return EnterLengths[0];
    }

    public static float GetPossessLength() {
        return GetEnterLength();
    }

    /// <summary>
    /// TUI styles bump instantly. With 4 or more player blocks the bump is halved to 0.11 s.
    /// </summary>
    public static float GetBumpLength() {
        if (Draw.DrawStyle == Draw.DS.TUI || Draw.DrawStyle == Draw.DS.TUI_COLOR)
            return 0;

        if (World.FindPlayerBlocks().Count >= 4)
            return BumpLengthMulti;

        return BumpLengthNormal;
    }
}
