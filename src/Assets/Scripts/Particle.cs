/*
 * Runs the decorative particles that are stored per level in `level.particles`. `Init` builds the
 * two portal colours once. `PreWarm` fills every level with particles already advanced in time, as
 * if they had been emitting for a while. `Update` advances one global clock each frame and spawns
 * block or level particles whenever the clock crosses a multiple of their period, then moves and
 * culls every level's particles. All spawners work in level-local units, where the level fills the
 * square -0.5..0.5 on both axes, and they give each particle a velocity and a shrink rate that the
 * move step applies. `Phantom` runs a short position and scale tween that removes itself from its
 * outer level's phantom list once it finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Particle {
    /// <summary>
    /// Only `slowDown` has an initializer in this declaration; every other float starts at zero.
    /// `hueStart`/`satStart`/`valStart` keep the spawn colour, so hue shifting is reapplied from
    /// the original each frame instead of accumulating.
    /// </summary>
    public float x, y, size, deltaX, deltaY, deltaSize, hue, sat, val, hueStart, satStart, valStart, slowDown = 1f;
    public Color color;

    public bool celebration = false;

    /// <summary>
    /// Global clock in seconds, advanced only by `Update`. Spawning depends on whether
    /// `floor(particleT / period)` changed during the frame.
    /// </summary>
    public static float particleT;

    /// <summary>
    /// Emission intervals in seconds. `PreWarm` also uses `blockPeriod` and `levelPeriod` as its
    /// fake time steps.
    /// </summary>
    const float blockPeriod = 0.6f, wallPeriod = 0.15f, portalPeriod = 0.85f, levelPeriod = 5.1f;

    /// <summary>
    /// HSV(A) of the two portal kinds. These are copied onto portal particles so hue shifting can
    /// rotate them like any other particle.
    /// </summary>
    private static float hardH = 0f, hardS = 0.9f, hardV = 0.8f, hardA = 1f;
    private static float visH = 0.53f, visS = 1f, visV = 1f, visA = 1f;
    public static Color hardPortalColor, visualPortalColor;

    /// <summary>
    /// `lastFrameFocusLevel` is the focus level seen by the previous hub `Update`. `lastFocusLevel`
    /// is the focus level that held before the most recent change.
    /// </summary>
    public static Level lastFrameFocusLevel, lastFocusLevel;

    /// <summary>
    /// Must run before any portal particle is spawned, otherwise both portal colours are still the
    /// default all-zero `Color`.
    /// </summary>
    public static void Init() {
        hardPortalColor = Draw.HSVToRGBGUI(hardH, hardS, hardV, hardA);
        visualPortalColor = Draw.HSVToRGBGUI(visH, visS, visV, visA);
    }

    public Particle() {

    }

    /// <summary>
    /// For each level it makes 7 passes, and in pass j each eligible block emits one particle
    /// advanced by j*0.6 s (0, 0.6, … 3.6 s), so the level starts with a staggered stream. In the
    /// hub, 10 level particles are advanced 0, 5.1, … 45.9 s. These particles are not culled here;
    /// the next `MoveParticles` removes any that have already left the square.
    /// </summary>
    public static void PreWarm() {
        bool isInHub = World.InHub();

        for (int i = 0; i < World.levels.Count; i++) {
            Level level = World.levels[i];

            for (int j = 0; j < 7f; j++) {
                for (int k = 0; k < level.blockList.Count; k++) {
                    Block block = level.blockList[k];

                    // Only blocks that contain a sub level emit. A player block is skipped during
                    // `FastTravel` and `Break`. `Update` uses the same test, so both paths emit
                    // from the same blocks.
                    if (block.SubLevel != null && !(block.IsPlayer && (World.State == World.WS.FastTravel || World.State == World.WS.Break))) {
                        Particle part = SpawnParticleBlock(level, block);

                        // Null means `SpawnParticleBlock` declined, because the block is mid
                        // enter/exit scaling or the level is 1x1.
                        if (part != null) {
                            MoveParticle(part, j * blockPeriod);
                        }
                    }
                }
            }

            if (isInHub) {
                for (int j = 0; j < 10; j++)
                    MoveParticle(SpawnParticleLevel(level), j * levelPeriod);
            }
        }
    }

    /// <summary>
    /// The order is: advance the clock, decide which kinds to spawn, refresh the hub focus levels,
    /// then spawn into and move each level. Moving runs for every level whether or not the game is
    /// in the hub.
    /// </summary>
    public static void Update() {
        var oldParticleT = particleT;
        particleT += Time.deltaTime;

        // Example with period 0.6: the clock goes from 1.15 to 1.22, and floor(1.92)=1 differs
        // from floor(2.03)=2, so the frame spawns. A frame that spans several periods still spawns
        // only once.
        bool shouldSpawnBlockParticles = !(Mathf.Floor(particleT / blockPeriod) == Mathf.Floor(oldParticleT / blockPeriod));
        bool shouldSpawnWallParticles = Mathf.Floor(particleT / wallPeriod) != Mathf.Floor(oldParticleT / wallPeriod) && World.InHub();
        bool shouldSpawnLevelParticles = Mathf.Floor(particleT / levelPeriod) != Mathf.Floor(oldParticleT / levelPeriod) && World.InHub();

        bool inHub = World.InHub();

        Level focusLevel = null;
        if (inHub) {
            if (World.EndZoom)
                focusLevel = Draw.FocusBlock.SubLevel; //innermost level
            else
                focusLevel = World.FindPlayerBlock().OuterLevel; //outermost level

            // Remembers the previous focus only when it actually changes, so `lastFocusLevel`
            // survives many frames on the same level.
            if (focusLevel != lastFrameFocusLevel)
                lastFocusLevel = lastFrameFocusLevel;

            lastFrameFocusLevel = focusLevel;

            _ = focusLevel.GetExitBlock().OuterLevel; //exit block of outermost level

        }

        for (int i = 0; i < World.levels.Count; i++) {
            Level level = World.levels[i];

            // The block list is walked only when block or wall spawning is due. Inside the loop
            // only block particles are spawned.
            bool blockOrWall = shouldSpawnBlockParticles || shouldSpawnWallParticles;

            if (blockOrWall) {
                for (int j = 0; j < level.blockList.Count; j++) {
                    Block block = level.blockList[j];

                    if (shouldSpawnBlockParticles && block.SubLevel != null && !(block.IsPlayer && (World.State == World.WS.FastTravel || World.State == World.WS.Break)))
                        SpawnParticleBlock(level, block);
                }
            }

            if (shouldSpawnLevelParticles)
                SpawnParticleLevel(level);
            MoveParticles(level, Time.deltaTime);
        }
    }

    static void MoveParticles(Level level, float deltaTime) {
        // Iterates backwards so `RemoveAt(i)` never shifts an entry that has not yet been visited.
        for (int i = level.particles.Count - 1; i >= 0; i--) {
            Particle part = level.particles[i];
            MoveParticle(part, deltaTime);

            // Removes a particle once its size goes negative or its bounding square lies fully
            // outside -0.5..0.5. Example: x=0.6 with size 0.05 gives 0.55 > 0.5, so the particle
            // is removed.
            if (part.size < 0 || part.x - part.size > 0.5f || part.x + part.size < -0.5f || part.y - part.size > 0.5f || part.y + part.size < -0.5f)
                level.particles.RemoveAt(i);
        }
    }

    public static void MoveParticle(Particle part, float deltaTime) {
        // The damping per call is tuned to 60 fps. `Mathf.Lerp` clamps t to 0..1, so at 60 fps or
        // slower the factor is the full `slowDown`. At 120 fps, `slowDown` 0.985 gives 0.9925 per
        // call. This uses `Time.deltaTime` even when `PreWarm` passes a larger step, and the
        // default 1 means no damping.
        float slowDown = Mathf.Lerp(1f, part.slowDown, Time.deltaTime * 60);
        part.deltaX *= slowDown; part.deltaY *= slowDown;

        part.x += part.deltaX * deltaTime;
        part.y += part.deltaY * deltaTime;
        part.size += part.deltaSize * deltaTime;

        // The hue is rebuilt from `hueStart` plus the global offset, wrapped into one turn. Alpha
        // is saved and restored because the HSV conversion replaces the whole colour.
        if (Draw.HueShift) {
            part.hue = (part.hueStart + Draw.hueOffset) % 1.0f;
            float alpha = part.color.a;
            part.color = Draw.HSVToRGBGUI(part.hue, part.sat, part.val);
            part.color.a = alpha;
        }
    }

    /// <summary>
    /// Returns null while the block is scaling for an enter/exit animation, or for a 1x1 level.
    /// Otherwise it places a fading particle on one edge of the block's cell, moving outward.
    /// </summary>
    public static Particle SpawnParticleBlock(Level level, Block block) {
        if (block.Anim == Block.AnimType.ENTER_EXIT)
            if (block.DrawXScale != 1 || block.DrawYScale != 1)
                return null;
        if (level.width == 1 && level.height == 1)
            return null;

        Particle part = new Particle();

        float deltaSpeed = 0.75f;
        // `PreWarm` and `Update` only pass blocks with a sub level, so they get speed 0.75 and
        // decel 1. The random ranges apply only to blocks without one.
        if (block.SubLevel == null)
            deltaSpeed = UnityEngine.Random.Range(2f, 6f);

        float decelLevel = 1f;
        if (block.SubLevel == null)
            decelLevel = UnityEngine.Random.Range(2f, 3f);

        // Converts grid cell to level-local centre, with y flipped so row 0 is at the top.
        // Example: width 5 and xpos 0 give (0-2)/5 = -0.4.
        part.x = (block.xpos - (level.width - 1) / 2f) / level.width;
        part.y = -(block.ypos - (level.height - 1) / 2f) / level.height;

        // Half a cell of the larger dimension. Example: a 5x3 level gives 1/5*0.5 = 0.1.
        part.size = 1f / Mathf.Max(level.width, level.height) * 0.5f;

        part.x += block.DrawXOffset / level.width;
        part.y += block.DrawYOffset / level.height;

        if (block.DrawXScale < 1)
            part.size *= block.DrawXScale;

        part.hue = block.hue;
        part.sat = block.sat;
        part.val = block.val;

        if (block.SubLevel == null) {
            Block exitBlock = level.GetExitBlock();

            part.hue = exitBlock.hue;
            part.sat = exitBlock.sat;
            part.val = exitBlock.val;
        }

        // On a non-square level, the buffer on the shorter axis is stretched by the aspect ratio.
        // Example: 5x3 with size 0.1 gives bufferX 0.05 and bufferY 0.05*5/3 ≈ 0.083.
        float bufferX = part.size / 2f, bufferY = part.size / 2f;

        if (level.width > level.height) {
            bufferY *= (float)level.width / level.height;
        } else if (level.width < level.height) {
            bufferX *= (float)level.height / level.width;
        }


        // The distance from cell centre to edge (scaled by the block's draw scale), minus the
        // buffer. Example for 5x3: x gives 0.1-0.05 = 0.05, and y gives 0.167-0.083 ≈ 0.083.
        float spawnRangeX = 1f / level.width / 2f * block.DrawXScale - bufferX;
        float spawnRangeY = 1f / level.height / 2f * block.DrawYScale - bufferY;

        // The size reaches zero after 2.5/decelLevel seconds, at which point `MoveParticles` culls
        // it.
        part.deltaSize = -part.size / 2.5f * decelLevel;

        // Rerolls until the side differs from this block's previous one, so consecutive particles
        // never leave from the same edge. Sides are 0 top, 1 bottom, 2 right, 3 left.
        int side = UnityEngine.Random.Range(0, 4);
        while (side == block.lastPartSpawnSide)
            side = UnityEngine.Random.Range(0, 4);
        block.lastPartSpawnSide = side;

        // SmoothStep of a uniform value is flat near 0 and 1, so spawn points bunch toward the
        // ends of the edge. The drift direction stays uniform.
        float spawnPositionSwitch = UnityEngine.Random.Range(0f, 1f);
        spawnPositionSwitch = Mathf.SmoothStep(0f, 1f, spawnPositionSwitch);
        float deltaPositionSwitch = UnityEngine.Random.Range(0f, 1f);

        if (side == 0) {
            float spawnPosX = Mathf.Lerp(-spawnRangeX, spawnRangeX, spawnPositionSwitch);
            float deltaPosX = Mathf.Lerp(-spawnRangeX, spawnRangeX, deltaPositionSwitch);
            part.x += spawnPosX;
            part.y += spawnRangeY;
            part.deltaX += deltaPosX * deltaSpeed;
            part.deltaY += spawnRangeY * deltaSpeed;
        } else if (side == 1) {
            float spawnPosX = Mathf.Lerp(-spawnRangeX, spawnRangeX, spawnPositionSwitch);
            float deltaPosX = Mathf.Lerp(-spawnRangeX, spawnRangeX, deltaPositionSwitch);
            part.x += spawnPosX;
            part.y -= spawnRangeY;
            part.deltaX += deltaPosX * deltaSpeed;
            part.deltaY -= spawnRangeY * deltaSpeed;
        } else if (side == 2) {
            float spawnPosY = Mathf.Lerp(-spawnRangeY, spawnRangeY, spawnPositionSwitch);
            float deltaPosY = Mathf.Lerp(-spawnRangeY, spawnRangeY, deltaPositionSwitch);
            part.x += spawnRangeX;
            part.y += spawnPosY;
            part.deltaX += spawnRangeX * deltaSpeed;
            part.deltaY += deltaPosY * deltaSpeed;
        } else {
            float spawnPosY = Mathf.Lerp(-spawnRangeY, spawnRangeY, spawnPositionSwitch);
            float deltaPosY = Mathf.Lerp(-spawnRangeY, spawnRangeY, deltaPositionSwitch);
            part.x -= spawnRangeX;
            part.y += spawnPosY;
            part.deltaX -= spawnRangeX * deltaSpeed;
            part.deltaY += deltaPosY * deltaSpeed;
        }


        part.color = Draw.HSVToRGBGUI(part.hue, part.sat, part.val);

        // A fixed low alpha, set after conversion. Hue shifting later keeps this alpha.
        part.color.a = 0.25f;

        part.hueStart = part.hue;
        part.satStart = part.sat;
        part.valStart = part.val;

        level.particles.Add(part);
        return part;
    }

    /// <summary>
    /// Returns null unless the floor's `Hard` is 1 or 2 or this is a celebration burst. A
    /// celebration always uses the neutral colour at alpha 0.4.
    /// </summary>
    public static Particle SpawnParticlePortal(Level level, Floor floor, bool celebration = false) {
        if (floor.Hard != 1 && floor.Hard != 2 && !celebration)
            return null;

        Particle part = new Particle();

        float deltaSpeed = 2.6f;
        float decelLevel = 0.68f;

        if (celebration) {
            deltaSpeed = 6f;
            decelLevel = 10f;
        }

        part.x = (floor.xpos - (level.width - 1) / 2f) / level.width;
        part.y = -(floor.ypos - (level.height - 1) / 2f) / level.height;

        part.size = 1f / Mathf.Max(level.width, level.height) * 0.65f;

        part.hue = 0f;
        part.sat = 0f;
        part.val = 1f;

        if (celebration) {
            part.hue = 0f;
            part.sat = 0f;
            part.val = 1f;
            part.color = Draw.neutralColor;
            part.color.a = 0.4f;
        } else if (floor.Hard == 1) {
            part.hue = hardH;
            part.sat = hardS;
            part.val = hardV;
            part.color = hardPortalColor;
        } else if (floor.Hard == 2) {
            part.hue = visH;
            part.sat = visS;
            part.val = visV;
            part.color = visualPortalColor;
        } else {
            part.hue = 0f;
            part.sat = 0f;
            part.val = 1f;
            part.color = Draw.neutralColor;
            part.color.a = 0.4f;
        }

        part.hueStart = part.hue;
        part.satStart = part.sat;
        part.valStart = part.val;

        // Three quarters of the half cell, minus half the particle, floored at 0. Example for 5x5:
        // size 0.13 and bufferX = 0.075 - 0.065 = 0.01.
        float bufferX = 1f / level.width * 0.75f / 2f - part.size / 2f;
        float bufferY = 1f / level.height * 0.75f / 2f - part.size / 2f;

        if (bufferX < 0)
            bufferX = 0;
        if (bufferY < 0)
            bufferY = 0;

        // Celebration spreads nine times wider. Velocity is also proportional to the buffer, so
        // the particles fly faster.
        if (celebration) {
            bufferX *= 9;
            bufferY *= 9;
        }

        // A normal particle lives 4/0.68 ≈ 5.9 s. A celebration particle would live 0.4 s, but the
        // later size*0.8 cuts that to 0.32 s because `deltaSize` is not rescaled.
        part.deltaSize = -part.size / 4f * decelLevel;

        // Alternates sides per floor through the floor's own `lastPartSpawnSide`.
        int side = UnityEngine.Random.Range(0, 4);
        while (side == floor.lastPartSpawnSide)
            side = UnityEngine.Random.Range(0, 4);
        floor.lastPartSpawnSide = side;

        float spawnPositionSwitch = UnityEngine.Random.Range(0f, 1f);
        spawnPositionSwitch = Mathf.SmoothStep(0f, 1f, spawnPositionSwitch);
        float deltaPositionSwitch = UnityEngine.Random.Range(0f, 1f);

        if (side == 0) {
            float spawnPosX = Mathf.Lerp(-bufferX, bufferX, spawnPositionSwitch);
            float deltaPosX = Mathf.Lerp(-bufferX, bufferX, deltaPositionSwitch);
            part.x += spawnPosX;
            part.y += bufferY;
            part.deltaX += deltaPosX * deltaSpeed;
            part.deltaY += bufferY * deltaSpeed;
        } else if (side == 1) {
            float spawnPosX = Mathf.Lerp(-bufferX, bufferX, spawnPositionSwitch);
            float deltaPosX = Mathf.Lerp(-bufferX, bufferX, deltaPositionSwitch);
            part.x += spawnPosX;
            part.y -= bufferY;
            part.deltaX += deltaPosX * deltaSpeed;
            part.deltaY -= bufferY * deltaSpeed;
        } else if (side == 2) {
            float spawnPosY = Mathf.Lerp(-bufferY, bufferY, spawnPositionSwitch);
            float deltaPosY = Mathf.Lerp(-bufferY, bufferY, deltaPositionSwitch);
            part.x += bufferX;
            part.y += spawnPosY;
            part.deltaX += bufferX * deltaSpeed;
            part.deltaY += deltaPosY * deltaSpeed;
        } else {
            float spawnPosY = Mathf.Lerp(-bufferY, bufferY, spawnPositionSwitch);
            float deltaPosY = Mathf.Lerp(-bufferY, bufferY, deltaPositionSwitch);
            part.x -= bufferX;
            part.y += spawnPosY;
            part.deltaX -= bufferX * deltaSpeed;
            part.deltaY += deltaPosY * deltaSpeed;
        }

        level.particles.Add(part);

        // The particle is already in the list, and the shrink still applies to that same object.
        if (celebration)
            part.size *= 0.8f;

        return part;
    }

    /// <summary>
    /// Emits 16 particles, 4 along each edge of the level square, at along = -0.375, -0.125, 0.125,
    /// 0.375 with ±0.05 jitter. Each starts 0.015 beyond the edge and moves toward the centre. They
    /// live about 0.56–1.1 s and are damped by 0.985 per 60 fps frame.
    /// </summary>
    public static void SpawnCelebrationEdgeParticles(Level level) {
        int perSide = 4;

        float startSize = 0.05f;
        float deltaSize = -0.09f, deltaSizeRand = -0.045f;

        for (int i = 0; i < perSide; i++) {
            float off = 0.05f, along = (i + 0.5f)/perSide - 0.5f;
            float edge = 0.5f + startSize * 0.3f;
            
            float axisDriftMax = 0.22f;
            float outwardMax = 0.35f;
            float outwardMin = outwardMax * 0.2f;

            float slowDown = 0.985f;

            Particle p1 = CreateCelebrationEdgeParticle(level);
            p1.x = along + UnityEngine.Random.Range(-off, off);
            p1.y = edge;
            p1.size = startSize;
            p1.deltaSize = UnityEngine.Random.Range(deltaSize, deltaSizeRand);
            p1.deltaX = UnityEngine.Random.Range(-axisDriftMax, axisDriftMax);
            // A negative y velocity moves this top-edge particle inward. Top and bottom use
            // 0.07–0.35 units/s, while left and right use 0.105–0.35.
            p1.deltaY = -UnityEngine.Random.Range(outwardMin, outwardMax);
            p1.slowDown = slowDown;

            Particle p2 = CreateCelebrationEdgeParticle(level);
            p2.x = along + UnityEngine.Random.Range(-off, off);
            p2.y = -edge;
            p2.size = startSize;
            p2.deltaSize = UnityEngine.Random.Range(deltaSize, deltaSizeRand);
            p2.deltaX = UnityEngine.Random.Range(-axisDriftMax, axisDriftMax);
            p2.deltaY = UnityEngine.Random.Range(outwardMin, outwardMax);
            p2.slowDown = slowDown;

            Particle p3 = CreateCelebrationEdgeParticle(level);
            p3.x = edge;
            p3.y = along + UnityEngine.Random.Range(-off, off);
            p3.size = startSize;
            p3.deltaSize = UnityEngine.Random.Range(deltaSize, deltaSizeRand);
            p3.deltaX = -UnityEngine.Random.Range(outwardMax * 0.3f, outwardMax);
            p3.deltaY = UnityEngine.Random.Range(-axisDriftMax, axisDriftMax);
            p3.slowDown = slowDown;

            Particle p4 = CreateCelebrationEdgeParticle(level);
            p4.x = -edge;
            p4.y = along + UnityEngine.Random.Range(-off, off);
            p4.size = startSize;
            p4.deltaSize = UnityEngine.Random.Range(deltaSize, deltaSizeRand);
            p4.deltaX = UnityEngine.Random.Range(outwardMax * 0.3f, outwardMax);
            p4.deltaY = UnityEngine.Random.Range(-axisDriftMax, axisDriftMax);
            p4.slowDown = slowDown;
        }
    }

    /// <summary>
    /// Adds a neutral, alpha 0.4, celebration-flagged particle with zero motion. The caller must
    /// set position, size and velocity afterwards.
    /// </summary>
    public static Particle CreateCelebrationEdgeParticle(Level level) {
        Particle p = new Particle();
        level.particles.Add(p);

        p.hue = 0f;
        p.sat = 0f;
        p.val = 1f;
        p.color = Draw.neutralColor;
        p.color.a = 0.4f;
        p.hueStart = p.hue;
        p.satStart = p.sat;
        p.valStart = p.val;
        p.celebration = true;

        return p;
    }

    /// <summary>
    /// Spawns a large (0.3–0.5), faint (alpha 0.035), non-shrinking particle just outside one side
    /// of the level. It drifts inward at 0.05 units/s with up to ±0.05 sideways drift. Because
    /// `deltaSize` is 0 it is culled only after leaving the far side; a size of 0.4 needs 1.6/0.05
    /// = 32 s straight across.
    /// </summary>
    public static Particle SpawnParticleLevel(Level level) {
        Particle part = new Particle();
        level.particles.Add(part);

        float deltaSpeed = 0.05f;

        part.size = UnityEngine.Random.Range(0.3f, 0.5f);

        Block block = level.GetExitBlock();

        part.hue = block.hue;
        part.sat = block.sat;
        part.val = block.val;

        part.color = Draw.HSVToRGBGUI(part.hue, part.sat, part.val);
        part.color.a = 0.035f;

        part.hueStart = part.hue;
        part.satStart = part.sat;
        part.valStart = part.val;

        int side = UnityEngine.Random.Range(0, 4);
        while (side == level.lastPartSpawnSide)
            side = UnityEngine.Random.Range(0, 4);
        level.lastPartSpawnSide = side;

        // The same SmoothStep bias as the block particles. This value is also used as y for the
        // left and right sides.
        float spawnX = Mathf.Lerp(-0.5f, 0.5f, Mathf.SmoothStep(0f, 1f, UnityEngine.Random.Range(0f, 1f)));
        float deltaXPlus = UnityEngine.Random.Range(-deltaSpeed, deltaSpeed);
        if (side == 0) {
            part.x = spawnX; part.y = -0.5f - part.size / 2;
            part.deltaX = deltaXPlus; part.deltaY = deltaSpeed;
        } else if (side == 1) {
            part.x = spawnX; part.y = 0.5f + part.size / 2;
            part.deltaX = deltaXPlus; part.deltaY = -deltaSpeed;
        } else if (side == 2) {
            part.x = -0.5f - part.size / 2; part.y = spawnX;
            part.deltaX = deltaSpeed; part.deltaY = deltaXPlus;
        } else if (side == 3) {
            part.x = 0.5f + part.size / 2; part.y = spawnX;
            part.deltaX = -deltaSpeed; part.deltaY = deltaXPlus;
        }

        return part;
    }
}

public class Phantom {
    public Block block;

    public int xpos, ypos;
    public Level outerLevel;
    public Block exitedFrom;

    public bool face;
    public Block faceBlockForJustEnteredArray;

    public bool jumpIn, jumpOut;

    public float animT, animLength;

    public float x, xFrom, xTo;
    public float y, yFrom, yTo;
    public float xScale = 1f, xScaleFrom = 1f, xScaleTo = 1f;
    public float yScale = 1f, yScaleFrom = 1f, yScaleTo = 1f;

    public bool exiting;
    public int exitingDX, exitingDY;

    /// <summary>
    /// Callers must tolerate the list shrinking during their loop, because on completion the
    /// phantom removes itself from `outerLevel.phantoms`. Progress is clamped to 1, so the tween
    /// ends exactly at the target values.
    /// </summary>
    public void UpdateAnim() {
        animT += Time.deltaTime;
        float p = animT / animLength;
        if (p > 1)
            p = 1;

        x = Mathf.Lerp(xFrom, xTo, p);
        y = Mathf.Lerp(yFrom, yTo, p);
        xScale = Mathf.Lerp(xScaleFrom, xScaleTo, p);
        yScale = Mathf.Lerp(yScaleFrom, yScaleTo, p);

        if (animT >= animLength) {
            outerLevel.phantoms.Remove(this);
            if (jumpOut)
                FMODSquare.PlayLanding(-1);
        }
    }
}
