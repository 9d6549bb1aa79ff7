/*
 * Holds a grid level as two arrays of blocks and floors, sized width by height, plus lists of
 * blocks, floors, phantoms and particles. Each new instance adds itself to World.levels. Init or
 * ResizeAndClear must run before the arrays exist. The first entry of
 * BlocksWithThisAsTheirSubLevel serves as the exit block. In the hub, UpdateAreaNameAnim fades the
 * area name in and out using frame delta time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Level
{
    public int width;
    public int height;

    public Block[,] blocks;
    public Floor[,] floors;

    public bool InfEffect;
    public bool InfZone;
    public bool infExitBlockSet;
    public bool infEnterBlockSet;

    public List<Block> BlocksWithThisAsTheirSubLevel = new List<Block>();
    public List<Block> infExitBlocks = new List<Block>();
    public List<Block> infEnterBlocks = new List<Block>();

    public List<Block> blockList = new List<Block>();
    public List<Floor> floorList = new List<Floor>();
    public List<Phantom> phantoms = new List<Phantom>();
    public List<Particle> particles = new List<Particle>();
    public int lastPartSpawnSide = -1;

    public float CamZoomFactor = 1f;
    public bool leftWall;
    public bool rightWall;
    public bool upWall;
    public bool downWall;
    public bool FilledWithWalls;

    public string hubAreaName;
    public float hubAreaNameT;
    public float hubAreaNameTAtFull = 1000f;
    public bool hubShortcutWon;
    public bool hubShowInTUI;
    public string indexDisplayName = "";

    public int tempFTXpos;
    public int tempFTYpos;

    

    /// <summary>
    /// The level is in World.levels before Init runs, so its arrays are still null at that point.
    /// </summary>
    public Level()
    {
         World.levels.Add(this);
    }

    public void Init(int width, int height)
    {
        this.width = width;
        this.height = height;
        blocks = new Block[width, height];
        floors = new Floor[width, height];
    }

    /// <summary>
    /// Replaces both arrays with new empty ones and drops their contents, but leaves blockList and
    /// floorList as they are.
    /// </summary>
    public void ResizeAndClear(int width, int height)
    {
        this.width = width;
        this.height = height;
        blocks = new Block[width, height];
        floors = new Floor[width, height];
    }

    public Block GetExitBlock()
    {
        // Throws when no block has this level as its sublevel.
        return BlocksWithThisAsTheirSubLevel[0];
    }

    public void SetExitBlock(Block block)
    {
        // Removing first keeps the block in the list only once. A block not yet listed is still
        // inserted at the front.
        BlocksWithThisAsTheirSubLevel.Remove(block);
        BlocksWithThisAsTheirSubLevel.Insert(0, block);
    }

    public Block GetInfExitBlock(int i)
    {
        // Indexes at or past the count return null, but i must not be negative.
        if (i >= infExitBlocks.Count)
        {
            return null;
        }
        return infExitBlocks[i];
    }

    public Block GetInfEnterBlock(int i)
    {
        if (i >= infEnterBlocks.Count)
        {
            return null;
        }
        return infEnterBlocks[i];
    }

    public bool InBounds(int x, int y)
    {
        return x >= 0 && x < width && y >= 0 && y < height;
    }

    public void UpdateAreaNameAnim()
    {
        if (World.InHub())
        {
            bool showName = World.tempLevelPlayerIn == this;
            // On leaving the index area, this resets its display name and both fade timers once.
            if (hubAreaName == "Area_Index" && !showName && indexDisplayName != "Area_Index")
            {
                indexDisplayName = "Area_Index";
                hubAreaNameT = 0f;
                hubAreaNameTAtFull = 0f;
            }
            if (showName)
            {
                World.NexusAreaCameFrom = hubAreaName;
            }
            // During the end zoom outside the credits, the name is forced visible. Its hold time
            // is zeroed each call, so it never fades out.
            if (World.EndZoom && World.State != World.WS.Credits || (hubAreaName == "Area_Index" && indexDisplayName != "Area_Index"))
            {
                hubAreaNameTAtFull = 0f;
                showName = true;
            }
            // hubAreaNameT rises by 1 per second until it caps at 1. hubAreaNameTAtFull then
            // counts the time held at full, so the name takes about 1s to fade in, stays 1.8s,
            // then fades out over about 1s.
            if (showName && hubAreaNameTAtFull < 1.8f)
            {
                hubAreaNameT += UnityEngine.Time.deltaTime * 1f;
                if (hubAreaNameT > 1f)
                {
                    hubAreaNameT = 1f;
                    hubAreaNameTAtFull += UnityEngine.Time.deltaTime;
                }
                else
                {
                    hubAreaNameTAtFull = 0f;
                }
            }
            else
            {
                hubAreaNameT -= UnityEngine.Time.deltaTime * 1f;
                if (hubAreaNameT < 0f)
                {
                    hubAreaNameT = 0f;
                }
            }
            // Zeroing the hold time when hidden lets the next showing stay for a full 1.8s.
            if (!showName)
            {
                hubAreaNameTAtFull = 0f;
            }
        }
    }
}
