/*
 * Each Block is a cell occupant that registers itself in World.blocks when constructed and is
 * placed on its outer level's grid by Init, optionally owning a sub-level that it lists itself
 * under. Each frame UpdateAnimation advances AnimT toward AnimLength, derives draw offsets and
 * scales from the Start values according to Anim, and once the time runs out calls StopMoving and,
 * for the player, may fire a floor action or start a bump. The same method drives the idle eye
 * glances. UpdateUnlocking and UpdateCounting run timed sequences that end by clearing
 * World.unlocking and World.counting.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Grid position lives in xpos/ypos; everything prefixed Draw is a visual offset or scale applied
/// on top of that position while animating.
/// </summary>
public class Block
{
    /// <summary>
    /// Selects which branch of UpdateAnimation computes the pose. JUMP_IN is the only type the
    /// end-of-animation check skips, so its time is clamped at 1 and the block stays Moving until
    /// StopMoving is called.
    /// </summary>
    public enum AnimType
    {
        NORMAL,
        ENTER_EXIT,
        BUMP,
        BUMP_HALT,
        NUDGE,
        STILL,
        JUMP_IN,
        JUMP_OUT,
        SQUISH_IN_PLACE
    }

    public Level OuterLevel;
    public Level SubLevel;
    public int xpos;
    public int ypos;
    public bool IsPlayer;
    public bool DrawIsPlayer;
    public bool HubTransitionEyesJumpingIn;
    public int PlayerOrder;
    public bool FlipH;
    public bool TempFlipH;
    public bool FadeFlipH;
    public bool Possessable;
    public bool TempInnerPush;
    public int WallTileIndex;
    public int WallTileIndexFlipH;
    public int WallBigTL;
    public int WallBigTR;
    public int WallBigBL;
    public int WallBigBR;
    public int WallBigFlipTL;
    public int WallBigFlipTR;
    public int WallBigFlipBL;
    public int WallBigFlipBR;
    public int SpecialEffect;
    public static class SE { public const int FlipH = 2; }
    public bool SokobanReferenceColors;
    public float hue;
    public float sat;
    public float val;
    public float startHue;
    public float startSat;
    public float startVal;
    public Color borderColor;
    public Color borderColorLight;
    public bool Rooted;
    public bool RootedLeft;
    public bool RootedRight;
    public bool RootedUp;
    public bool RootedDown;
    public bool Locked;
    public bool Weight;
    public bool Shield;
    public bool EditorSelected;
    public bool InspectHover;
    public int DebugID;
    public static int DebugIDCounter;
    public Block[] justEnteredArray;
    public bool justInfEntered;
    public bool MovedSinceRestart;
    public bool IsSomeInfEnterBlock;
    public int SomeInfEnterNum;
    public bool IsSomeInfExitBlock;
    public bool GeneratedInf;
    public bool CoveringButtonLast;
    public bool Unlocking;
    public float UnlockingT;
    /// <summary>
    /// Seconds UpdateUnlocking waits before removing the block; its timer does not advance while
    /// World.counting is set.
    /// </summary>
    public float UnlockingLength = 1.75f;
    public bool UnlockingSuppressSound;
    public int numRequired;
    public int numSolved;
    public int numSolvedUncapped;
    public bool Counting;
    /// <summary>
    /// Advances by 1 every 0.3 s in UpdateCounting, so starting from -2.5 the first pop happens
    /// after (1 + 2.5) * 0.3 = 1.05 s.
    /// </summary>
    public float CountingT = -2.5f;
    public int CountingTotalDelta;
    public int CountingDelta;
    public float CountingScaleT;

    /// <summary>
    /// Snapshot of the starting state; Init fills only the position and outer level, the other
    /// Start fields are set outside this class.
    /// </summary>
    public int xposStart;
    public int yposStart;
    public Level OuterLevelStart;
    public bool IsPlayerStart;
    public int PlayerOrderStart;
    public bool FlipHStart;

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the seed lies in [0, 2147483646].
    /// </summary>
    public int randomSeed = UnityEngine.Random.Range(0, 2147483647);

    public int lastPartSpawnSide = -1;

    /// <summary>
    /// Every constructed block joins World.blocks at once, even before Init places it, and gets the
    /// next sequential DebugID.
    /// </summary>
    public Block()
    {
        World.blocks.Add(this);
        DebugID = DebugIDCounter;
        DebugIDCounter++;
    }

    /// <summary>
    /// A null outerLevel is accepted and leaves the block off every grid; otherwise the grid cell
    /// is written whether or not it was already occupied.
    /// </summary>
    public void Init(int x, int y, Level outerLevel, Level subLevel)
    {
        xpos = x;
        ypos = y;
        OuterLevel = outerLevel;
        SubLevel = subLevel;

        xposStart = xpos;
        yposStart = ypos;
        OuterLevelStart = OuterLevel;

        if (OuterLevel != null && outerLevel.FilledWithWalls)
        {
            Debug.LogWarning("Trying to init block in a level that's FilledWithWalls");
        }

        if (OuterLevel != null)
        {
            // Only a warning: the earlier occupant is overwritten in the grid but stays in any
            // other list that holds it.
            if (OuterLevel.blocks[xpos, ypos] != null)
            {
                Debug.LogWarning("Trying to init block where there already is one");
            }

            OuterLevel.blocks[xpos, ypos] = this;
        }

        if (SubLevel != null)
        {
            // The Contains check keeps repeated Init calls from adding this block to the
            // sub-level's list twice.
            if (!SubLevel.BlocksWithThisAsTheirSubLevel.Contains(this))
            {
                SubLevel.BlocksWithThisAsTheirSubLevel.Add(this);
            }
        }
    }

    public string unlockerScene;
    public bool hasGrass;

    public bool Moving;
    public float AnimT;
    public float AnimLength;
    public AnimType Anim;

    public float DrawXOffset;
    public float DrawYOffset;
    public float DrawXScale = 1f;
    public float DrawYScale = 1f;

    public float DrawXOffsetStart;
    public float DrawYOffsetStart;
    public float DrawXScaleStart = 1f;
    public float DrawYScaleStart = 1f;

    public float DrawXOffsetTo;
    public float DrawYOffsetTo;

    public bool SmallBumpHalt;
    public bool DrawNudgeHoriz;

    /// <summary>
    /// Starting these at 8 rather than 0 means face and misc animations begin as if already long
    /// finished.
    /// </summary>
    public float FaceAnimT = 8f;
    public float MiscAnimT = 8f;

    /// <summary>
    /// Counts idle player time; once above 10 a new glance is chosen and the timer restarts at 5 to
    /// 7, so glances come every 3 to 5 idle seconds.
    /// </summary>
    public float LookAnimT;
    public float eyeXOffset;
    public float eyeYOffset;
    public float eyeXOffsetTo;
    public float eyeYOffsetTo;
    public const float moveEyeOffset = .08f;
    public const float randomEyeOffset = .08f;

    private const float NudgeTimeFraction = .25f;
    private const float NudgeDistFraction = .12f;
    private const float BumpDistFraction = .07f;

    /// <summary>
    /// increment gates AnimT, incrementNonMovement gates the face, misc and look timers. The end
    /// check runs before the pose section, so on the final frame StopMoving leaves the rest pose
    /// and the pose section is skipped unless Moving was set again.
    /// </summary>
    public void UpdateAnimation(bool increment, bool incrementNonMovement)
    {
        if (Moving && increment)
        {
            AnimT += Time.deltaTime;
        }

        if (Moving && AnimT > AnimLength && Anim != AnimType.JUMP_IN)
        {
            // Landing from a jump-out releases Movement.WaitForMoveDirChange and plays the landing
            // sound.
            if (Anim == AnimType.JUMP_OUT)
            {
                Movement.WaitForMoveDirChange = false;
                FMODSquare.PlayLanding(-1);
            }

            StopMoving();

            if (Anim == AnimType.NORMAL || Anim == AnimType.ENTER_EXIT || Anim == AnimType.JUMP_OUT)
            {
                // The && order means HandleActionFloor runs only for the player and runs even in
                // QUICK_ANIM; if it opened a menu or fast travel the bump is skipped.
                if (IsPlayer && !HandleActionFloor() && Draw.DrawStyle != Draw.DS.QUICK_ANIM)
                {
                    int dx = 0;
                    int dy = 0;

                    // Chooses the axis with the larger start offset, ties going to y. The X sign
                    // is negated but the Y sign is not, e.g. DrawXOffsetStart -1 gives dx 1 while
                    // DrawYOffsetStart -1 gives dy -1.
                    if (Mathf.Abs(DrawXOffsetStart) > Mathf.Abs(DrawYOffsetStart))
                    {
                        dx = (int) -Mathf.Sign(DrawXOffsetStart);
                    }
                    else
                    {
                        dy = (int) Mathf.Sign(DrawYOffsetStart);
                    }
                    // A halt after entering or exiting uses the smaller 0.05 bump amount instead
                    // of 0.1 in the BUMP_HALT branch.
                    SmallBumpHalt = Anim == AnimType.ENTER_EXIT;
                    Projection.DoBumpAnim(this, dx, dy, true);
                }
            }
        }

        // Keeps the idle glance timer at zero while moving or fast travelling, so a glance only
        // follows ten seconds of standing still.
        if (Moving || World.State == World.WS.FastTravel)
        {
            LookAnimT = 0f;
        }
        if (LookAnimT > 10f)
        {
            LookAnimT = Random.Range(5f, 7f);

            if (World.trailerEnd)
            {
                LookAnimT = 5f;
            }

            bool skipSettingRandomEyes = false;
            // If the eyes already look off-centre there is a 50% chance to recentre them instead,
            // never during the trailer end.
            if (eyeXOffsetTo != 0f || eyeYOffsetTo != 0f)
            {
                if (Random.Range(0f, 1f) < .5f && !World.trailerEnd)
                {
                    eyeXOffsetTo = 0f;
                    eyeYOffsetTo = 0f;
                    skipSettingRandomEyes = true;
                }
            }

            if (!skipSettingRandomEyes)
            {
                // Random.Range(0, 2) returns 0 or 1, so the sign is -1 or 1; the magnitude is
                // between 0.04 and 0.08 on each axis.
                eyeXOffsetTo = Random.Range(randomEyeOffset / 2f, randomEyeOffset) * (Random.Range(0, 2) * 2 - 1);
                eyeYOffsetTo = Random.Range(randomEyeOffset / 2f, randomEyeOffset) * (Random.Range(0, 2) * 2 - 1);
            }
        }
        if (!DrawIsPlayer)
        {
            eyeXOffsetTo = 0f;
            eyeYOffsetTo = 0f;
        }
        if (IsPlayer || Possessable)
        {
            // Exponential easing toward the target; at 60 fps the factor is about 0.22 per frame,
            // and Mathf.Lerp clamps it to 1 on very long frames.
            float eyeLerpT = Time.deltaTime * 13f;
            eyeXOffset = Mathf.Lerp(eyeXOffset, eyeXOffsetTo, eyeLerpT);
            eyeYOffset = Mathf.Lerp(eyeYOffset, eyeYOffsetTo, eyeLerpT);
        }

        if (Moving)
        {
            float time;
            if (Anim == AnimType.NORMAL)
            {
                // moving from rest to rest
                time = AnimT / AnimLength;

                // The Start values hold the offset and scale at the beginning of the move and are
                // eased toward zero offset and unit scale.
                DoSquishLerp(time, false);
            }
            else if (Anim == AnimType.ENTER_EXIT)
            {
                time = AnimT / AnimLength;

                // When the block at justEnteredArray[0] is itself mid enter/exit, the start pose
                // is rewritten so both blocks' positions line up.
                if (justEnteredArray != null && 
                    justEnteredArray[0].Moving && 
                    justEnteredArray[0].Anim == AnimType.ENTER_EXIT)
                {
                    // edge case, another player is also entering/exiting this level
                    // if we don't use its offset our positions don't match up

                    float useDrawXOffsetStart = DrawXOffsetStart;
                    float useDrawYOffsetStart = DrawYOffsetStart;
                    float useDrawXScaleStart = DrawXScaleStart;
                    float useDrawYScaleStart = DrawYScaleStart;

                    // don't want to account for the root block's scale since that's factored in already,
                    // or at least should be
                    useDrawXScaleStart /= justEnteredArray[0].DrawXScale;
                    // Divides out the other block's current draw scale, since that scale already
                    // applies to everything drawn inside it.
                    useDrawYScaleStart /= justEnteredArray[0].DrawYScale;

                    // pan to that instead!
                    // more or less take the child block's offset, and divide it by the width/height of the parent level

                    if (DrawXOffsetStart != 0f)
                    {
                        // Adds sign * (-width / 2 + scale / 2); for a sub-level 5 wide, scale
                        // start 0.2 and a positive X start, the offset changes by -2.5 + 0.1 =
                        // -2.4.
                        useDrawXOffsetStart += Mathf.Sign(DrawXOffsetStart) * (((-justEnteredArray[0].SubLevel.width) / 2f) + (useDrawXScaleStart / 2f));
                    }
                    else // at this point its either x or y
                    {
                        useDrawYOffsetStart += Mathf.Sign(DrawYOffsetStart) * (((-justEnteredArray[0].SubLevel.height) / 2f) + (useDrawYScaleStart / 2f));
                    }

                    DoLerp(useDrawXOffsetStart, useDrawYOffsetStart, useDrawXScaleStart, useDrawYScaleStart, time);
                }
                else 
                {
                    DoBasicOffsetsLerp(time);
                }
            }
            else if (Anim == AnimType.NUDGE)
            {
                time = AnimT / AnimLength;
                DoSquishLerp(time, false);
            }
            else if (Anim == AnimType.STILL)
            {
                // Snaps straight to the rest pose, but the block stays Moving until AnimT passes
                // AnimLength.
                time = 1f;

                DoBasicOffsetsLerp(time);
            }
            else if (Anim == AnimType.BUMP || Anim == AnimType.BUMP_HALT)
            {
                // Smoothstep-eased time drives a bump of size 0.2, or 0.1 and 0.05 for halts. At
                // full time a 0.2 bump shifts 0.1 of the start offset, scales 0.8 along the axis
                // and 1.1 across it; StopMoving then restores the rest pose.
                time = AnimT / AnimLength;
                time = Util.SmoothStepInOut(time);

                float amount = .2f;
                if (Anim == AnimType.BUMP_HALT)
                {
                    if (SmallBumpHalt)
                    {
                        amount = .05f;
                    }
                    else
                    {
                        amount = .1f;
                    }
                }

                float squishAmount = Mathf.Lerp(0f, amount / 2f, time);
                float squishVal = Mathf.Lerp(1f, 1f - amount, time);
                float puffVal = Mathf.Lerp(1f, 1f + amount / 2f, time);

                if (DrawXOffsetStart != 0f)
                {
                    DrawXOffset = squishAmount * DrawXOffsetStart;
                    DrawYOffset = 0f;

                    DrawXScale = squishVal;
                    DrawYScale = puffVal;
                }
                else
                {
                    DrawXOffset = 0f;
                    DrawYOffset = squishAmount * DrawYOffsetStart;

                    DrawXScale = puffVal;
                    DrawYScale = squishVal;
                }
            }
            else if (Anim == AnimType.JUMP_IN)
            {
                // Runs from rest toward the Start pose, the reverse of the other types.
                time = AnimT / AnimLength;
                time = Mathf.Min(time, 1f);

                DrawXOffset = Mathf.Lerp(0f, DrawXOffsetStart, time);
                DrawYOffset = Mathf.Lerp(0f, DrawYOffsetStart, time);

                // -(2t - 1)^2 + 1 is 0 at t = 0 and t = 1 and peaks at 1 when t = 0.5, so it adds
                // a hop; at t = 0.25 the lift is 0.75.
                DrawYOffset -= 1f * (-Mathf.Pow((2f * time) - 1f, 2) + 1);

                DrawXScale = Mathf.Lerp(1f, DrawXScaleStart, time);
                DrawYScale = Mathf.Lerp(1f, DrawYScaleStart, time);
            }
            else if (Anim == AnimType.JUMP_OUT)
            {
                // The mirror of JUMP_IN, from the start offset to rest with scale growing from
                // 0.15 to 1; time cannot exceed 1 here because the end check above would already
                // have stopped the block.
                time = AnimT / AnimLength;

                DrawXOffset = Mathf.Lerp(0f, DrawXOffsetStart, 1 - time);
                DrawYOffset = Mathf.Lerp(0f, DrawYOffsetStart, 1 - time);

                DrawYOffset -= 1f * (-Mathf.Pow((2f * time) - 1f, 2) + 1);

                DrawXScale = Mathf.Lerp(1f, .15f, 1 - time);
                DrawYScale = DrawXScale;
            }
            else if (Anim == AnimType.SQUISH_IN_PLACE)
            {
                time = AnimT / AnimLength;
                DoSquishLerp(time, true);
            }
        }

        if (incrementNonMovement)
        {
            FaceAnimT += Time.deltaTime;
            MiscAnimT += Time.deltaTime;
            // Glance time only accumulates for a player while no block moves and the title camera
            // is not active.
            if (IsPlayer && !World.AnyBlockMoving && Draw.CameraMode != Draw.CM.Title)
            {
                LookAnimT += Time.deltaTime;
            }
        }

        if (Controls.devShrinkScreenDown)
        {
            LookAnimT = 0f;
            eyeXOffset = 0f;
            eyeYOffset = 0f;
            eyeXOffsetTo = 0f;
            eyeYOffsetTo = 0f;
        }

        // DrawIsPlayer follows IsPlayer only when stopped, so a block keeps its drawn role for the
        // rest of a move.
        if (!Moving)
        {
            DrawIsPlayer = IsPlayer;
        }
    }

    /// <summary>
    /// Needs a non-null OuterLevel. Returns true only when the floor switched World.State, each
    /// such branch also clearing multiPlayerQueued; Smile just toggles World.smile and returns
    /// false, so the caller still plays its bump.
    /// </summary>
    public bool HandleActionFloor()
    {
        Floor floor = OuterLevel.floors[xpos, ypos];
        if (floor == null)
        {
            return false;
        }

        if (!IsPlayer)
        {
            return false;
        }

        if (floor.Type == Floor.FloorType.BreakFloor)
        {
            World.State = World.WS.Break;
            Break.Start();
            FMODSquare.PlayMenuOpen();
            World.multiPlayerQueued = false;
            return true;
        }
        else if (floor.Type == Floor.FloorType.Show)
        {
            World.State = World.WS.Show;
            Draw.ShowStart();
            FMODSquare.PlayMenuOpen();
            World.multiPlayerQueued = false;
            return true;
        }
        else if (floor.Type == Floor.FloorType.GalleryFloor)
        {
            World.State = World.WS.Gallery;
            Gallery.Start();
            FMODSquare.PlayMenuOpen();
            World.multiPlayerQueued = false;
            return true;
        }
        else if (floor.Type == Floor.FloorType.FastTravel)
        {
            FMODSquare.PlayMenuOpen();
            World.multiPlayerQueued = false;
            World.State = World.WS.FastTravel;
            // IndexOf returns -1 if this floor is not in World.fastTravelFloors.
            FastTravel.FTIndex = World.fastTravelFloors.IndexOf(floor);
            FastTravel.Start();
            Achievements.Achieve("ACH_LEVEL_SELECT_SELECT");
            return true;
        } else if (floor.Type == Floor.FloorType.Smile)
        {
            World.smile = !World.smile;
        }

        return false;
    }

    /// <summary>
    /// After UnlockingLength seconds the block leaves its grid cell, World.blocks and the level's
    /// blockList, and 12 particles are spawned from its last position.
    /// </summary>
    public void UpdateUnlocking()
    {
        if (World.counting)
            return;

        UnlockingT += Time.deltaTime;
        if (UnlockingT >= UnlockingLength)
        {
            OuterLevel.blocks[xpos, ypos] = null;
            World.blocks.Remove(this);
            OuterLevel.blockList.Remove(this);

            World.unlocking = false;

            for (int i = 0; i < 12; i++)
                Particle.SpawnParticleBlock(OuterLevel, this);
            
            if (!UnlockingSuppressSound)
                FMODSquare.PlayHubWallPop();
        }
    }

    /// <summary>
    /// CountingT climbs 1 per 0.3 s; a pop fires each time its integer part changes at or above 1,
    /// so crossing from -0.1 to 0.1 does not pop.
    /// </summary>
    public void UpdateCounting()
    {
        if (Counting)
        {
            float old = CountingT;
            CountingT += Time.deltaTime / .3f;
            if (CountingT >= 1)
            {
                if (Mathf.Floor(old) != Mathf.Floor(CountingT))
                {
                    // With numSolved 3, CountingDelta 2 and numRequired 5, popT is 1 / 4 = 0.25,
                    // raising the pitch argument as the count grows.
                    float popT = (float) (numSolved - CountingDelta) / (numRequired - 1);
                    // numRequired of 1 would divide by zero, so a fixed value replaces it.
                    if (numRequired == 1)
                        popT = 1f;
                    
                    if (!UnlockingSuppressSound)
                        FMODSquare.PlayCelebrationPop(popT);

                    CountingScaleT = 1f;
                    CountingDelta--;

                    for (int i = 0; i < 3; i++)
                        Particle.SpawnParticleBlock(OuterLevel, this);
                }
            }

            // With CountingTotalDelta 3, pops occur as CountingT crosses 1, 2 and 3, and counting
            // ends once it passes 3.
            if (CountingT > CountingTotalDelta)
            {
                Counting = false;
                World.counting = false;
            }
        }

        // Each pop sets this to 1; it falls back to 0 over 0.2 s and is clamped there.
        if (CountingScaleT > 0f)
        {
            CountingScaleT -= Time.deltaTime / .2f;
            if (CountingScaleT < 0f)
                CountingScaleT = 0f;
        }
    }

    private void DoBasicOffsetsLerp(float time)
    {
        DoLerp(DrawXOffsetStart, DrawYOffsetStart, DrawXScaleStart, DrawYScaleStart, time);
    }

    /// <summary>
    /// Eases from the given pose toward zero offset and unit scale; at time 0.5 an offset of -1
    /// becomes -0.5.
    /// </summary>
    private void DoLerp(float x, float y, float xs, float ys, float time)
    {
        DrawXOffset = Mathf.Lerp(x, 0f, time);
        DrawYOffset = Mathf.Lerp(y, 0f, time);

        DrawXScale = Mathf.Lerp(xs, 1f, time);
        DrawYScale = Mathf.Lerp(ys, 1f, time);
    }

    // not actually a lerp
    private void DoSquishLerp(float time, bool inPlace)
    {
        // Offset and base scale ease like DoLerp; then a squash factor multiplies the scale. In
        // place, the factor uses a Util easing of 1 - time, so it is strongest at the start; 0.3,
        // or 0.5 in QUICK_ANIM.
        float amount;
        float squishVal = time;

        if (inPlace)
        {
            DrawXOffset = 0f;
            DrawYOffset = 0f;

            amount = 0.30f;

            if (Draw.DrawStyle == Draw.DS.QUICK_ANIM)
            {
                amount = 0.50f;
                squishVal = Util.QuartIn(1 - time);
            }
            else
            {
                squishVal = Util.QuadIn(1 - time);
            }
        }
        else
        {
            DrawXOffset = Mathf.Lerp(DrawXOffsetStart, 0f, time);
            DrawYOffset = Mathf.Lerp(DrawYOffsetStart, 0f, time);

            squishVal = Util.QuadParabola(time);

            amount = 0.20f;
        }

        // With amount 0.2 and squishVal 1, the squish factor is 0.8 and the puff factor 1.1.
        float squishAmount = Mathf.Lerp(1f, 1f - amount, squishVal);
        float puffAmount = Mathf.Lerp(1f, 1f + amount / 2, squishVal);

        DrawXScale = Mathf.Lerp(DrawXScaleStart, 1f, time);
        DrawYScale = Mathf.Lerp(DrawYScaleStart, 1f, time);

        // A purely horizontal move or horizontal nudge stretches X and shrinks Y; a diagonal or
        // zero start on a non-nudge matches neither case and keeps the unsquashed scale.
        if ((DrawXOffsetStart != 0f && DrawYOffsetStart == 0f) || (Anim == AnimType.NUDGE && DrawNudgeHoriz))
        {
            DrawXScale *= puffAmount;
            DrawYScale *= squishAmount;
        }
        else if ((DrawXOffsetStart == 0f && DrawYOffsetStart != 0f) || (Anim == AnimType.NUDGE && !DrawNudgeHoriz))
        {
            DrawXScale *= squishAmount;
            DrawYScale *= puffAmount;
        }
    }

    /// <summary>
    /// Resets only the pose and flags; AnimT keeps its value.
    /// </summary>
    public void StopMoving()
    {
        DrawXOffset = 0f;
        DrawYOffset = 0f;
        DrawXScale = 1f;
        DrawYScale = 1f;
        Moving = false;
        FadeFlipH = false;
    }

    /// <summary>
    /// Only blocks that have a sub-level and sit in a level count; a player block needs a
    /// PlayerButton and any other block a Button.
    /// </summary>
    public static bool CoveringButton(Block block)
    {
        if (block.SubLevel != null && block.OuterLevel != null)
        {
            Floor floor = block.OuterLevel.floors[block.xpos, block.ypos];
            if (floor != null)
            {
                if ((block.IsPlayer && floor.Type == Floor.FloorType.PlayerButton) ||
                    (!block.IsPlayer && floor.Type == Floor.FloorType.Button))
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Looks one level deep, at every cell of the sub-level, not inside blocks nested further.
    /// </summary>
    public bool ContainsWeight(Block baseBlock)
    {
        if (SubLevel == null)
            return false;

        for (int ix = 0; ix < SubLevel.width; ix++)
        {
            for (int iy = 0; iy < SubLevel.height; iy++)
            {
                Block containedBlock = SubLevel.blocks[ix, iy];

                if (containedBlock != null && containedBlock.Weight)
                    return true;
            }
        }

        return false;
    }
    
    public bool ContainsShield(Block baseBlock)
    {
        if (SubLevel == null)
            return false;

        for (int ix = 0; ix < SubLevel.width; ix++)
        {
            for (int iy = 0; iy < SubLevel.height; iy++)
            {
                Block containedBlock = SubLevel.blocks[ix, iy];

                if (containedBlock != null && containedBlock.Shield)
                    return true;
            }
        }

        return false;
    }
}
