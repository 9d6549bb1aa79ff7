/*
 * Turns held undo and redo controls into repeated UndoManager.Undo and Redo calls that speed up
 * the longer the control is held. While neither control is held, nextUndoTime tracks the current
 * time, so a new press acts on the next frame. Each step shortens the interval by 0.005 s down to
 * 0.04 s, and switching between undo and redo resets it to 0.15 s. During a level transition, undo
 * cancels the transition through CancelJumpIn instead of popping a turn.
 */
using UnityEngine;

public class UndoInput
{
    /// <summary>
    /// Current repeat interval. The first step leaves 0.145 s; after 22 steps it reaches the 0.04
    /// floor.
    /// </summary>
    private static float spacing = 0.15f;
    private const float spacingMax = 0.15f;
    private const float spacingMin = 0.04f;
    private const float speedup = 0.005f;

    private static float nextUndoTime;

    /// <summary>
    /// Direction of the last step: true for undo, false for redo; used to detect a change of
    /// direction.
    /// </summary>
    private static bool undo = false;


    public static void Update()
    {
        // Set whenever a control is held and its stack has a turn, even when the repeat timer has
        // not yet run out.
        if((Controls.undo && UndoManager.past.Count > 0) ||
            (Controls.redo && UndoManager.future.Count > 0))
        {
            World.AudioUndoMode = true;
        }
        // Undo is checked first, so holding both controls only undoes.
        if(Controls.undo && Time.time > nextUndoTime)
        {
            if(World.Transitioning)
            {
                FMODSquare.PlayUndo(false);
                CancelJumpIn();
            }
            else
            {
                bool PushSound = false;
                bool IsRestart = false;
                // Read before Undo is called, because Undo moves this turn onto the future stack.
                if(UndoManager.past.Count > 0)
                {
                    PushSound = UndoManager.past.Peek().PushSound;
                    IsRestart = UndoManager.past.Peek().IsRestart;
                }
                bool undone = UndoManager.Undo();
                if(undone)
                {
                    FMODSquare.PlayUndo(PushSound);
                    if(IsRestart)
                    {
                        FMODSquare.PlayRestart();
                    }
                    World.ResetInspect();
                    World.ResetMultiplePlayersState();
                }
            }

            // A switch from redo to undo restarts the slow interval.
            if(!undo) spacing = spacingMax;
            undo = true;
            spacing -= speedup;
            if(spacing < spacingMin) spacing = spacingMin;
            nextUndoTime = Time.time + spacing;
            Movement.WaitForMoveDirChange = false;
        }

        else if(Controls.redo && Time.time > nextUndoTime)
        {
            bool PushSound = false;
            bool IsRestart = false;
            if(UndoManager.future.Count > 0)
            {
                PushSound = UndoManager.future.Peek().PushSound;
                IsRestart = UndoManager.future.Peek().IsRestart;
            }
            bool redone = UndoManager.Redo();
            if(redone)
            {
                FMODSquare.PlayRedo(PushSound);
                if(IsRestart)
                {
                    FMODSquare.PlayRestart();
                }
                World.ResetInspect();
                World.ResetMultiplePlayersState();
            }

            if(undo) spacing = spacingMax;
            undo = false;
            spacing -= speedup;
            if(spacing < spacingMin) spacing = spacingMin;
            nextUndoTime = Time.time + spacing;
            Movement.WaitForMoveDirChange = false;
        }

        // Releasing both controls re-arms for an immediate step and a full interval.
        if(!Controls.undo && !Controls.redo)
        {
            nextUndoTime = Time.time;
            spacing = spacingMax;
        }
    }

    /// <summary>
    /// Aborts a level transition: stops animations, clears phantoms, squishes the player along the
    /// transition axis and ends the transition. The axis is horizontal when TransitionXPosOffset is
    /// nonzero.
    /// </summary>
    public static void CancelJumpIn()
    {
        UndoManager.StopAnimations();
        foreach(Level l in World.levels)
        {
            l.phantoms.Clear();
        }

        Block player = World.FindPlayerBlock();
        
        bool horiz = World.TransitionXPosOffset != 0;
        Projection.DoSquishInPlace(player, horiz, Projection.UndoSquishLength);
        World.Transitioning = false;
        World.TransitionCounter = 0.0f;
        World.ResetInspect();
        World.ResetMultiplePlayersState();
    }

    /// <summary>
    /// Makes the next repeat wait a full 0.15 s.
    /// </summary>
    public static void SetNextTimeMax()
    {
        nextUndoTime = Time.time + spacingMax;
    }
}
