/*
 * Expands one draw ticket of a recursive block renderer. ProcessTicket draws the ticket if it is
 * on screen and, for a block backing, lays out the block's sub-level inside the ticket's
 * rectangle. Floors, portal lines, particles, shadows and walls are drawn right away, while child
 * blocks, phantoms, faces and overlays become new tickets pushed onto the class's shared queues
 * (qStill, qMove, qFace, qInfo and others). Each child ticket carries depth + 1, a parent chain, a
 * horizontal flip and the parent's clamp fields, so it holds everything needed to process it
 * later, and depth 15 stops the descent. DrawThisTicket turns any ticket into its single draw call
 * by type, and DrawOrEnqueueFloor does the same for floor tiles. Clipping is shared state:
 * EnableClampAndStack narrows it to the block's rectangle and EnableTicketClamp restores the
 * ticket's own clamp, so the order of those calls around each drawing step matters.
 */
using System;
using UnityEngine;
using System.Linq;

public partial class Draw : MonoBehaviour
{
    /// <summary>
    /// Positions are rectangle centres with y growing upward: the sub-level's top edge is y +
    /// height / 2, row 0 is drawn at the top, and column 0 is drawn at the left, or at the right
    /// when flipH is set.
    /// </summary>
    static void ProcessTicket(DrawTicket ticket) {
        // When set, child blocks that have their own sub-level are skipped in the shadow and wall
        // passes, and inner particles and phantoms are left out.
        bool wallsOnly = false;
        // Caps nesting: child tickets are created with depth + 1, so only depths 0 to 14 are
        // processed and anything deeper is dropped without drawing.
        if (ticket.depth >= 15) {
            return;
        }
        // inside break, don't add drawn when animating breaking
        if (ticket.type == DrawTicketType.BlockBacking && ticket.block.IsPlayer && ticket.depth == 1) {
            // Neither branch draws the depth-1 player block. On the first frame of the Break
            // animation (breakT still 0) the block's current rectangle is saved as that
            // animation's start rect, and the method returns so neither the block nor its contents
            // are drawn here.
            if (World.State == World.WS.Break) {
                if (Break.breakT == 0) {
                    Break.blockXFrom = (float)ticket.x;
                    Break.blockYFrom = (float)ticket.y;
                    Break.blockWFrom = (float)ticket.width;
                    Break.blockHFrom = (float)ticket.height;
                }
                return;
            } else if (World.State == World.WS.FastTravel) {
                // Same capture as for Break, stored in FastTravel's start rect while moveT is
                // still 0.
                if (FastTravel.moveT == 0) {
                    FastTravel.blockXFrom = (float)ticket.x;
                    FastTravel.blockYFrom = (float)ticket.y;
                    FastTravel.blockWFrom = (float)ticket.width;
                    FastTravel.blockHFrom = (float)ticket.height;
                }
                return;
            }
        }

        // Applies the clamp carried by the ticket before drawing it, so it is clipped to its
        // parent's rectangle rather than to whatever clamp the previous ticket left active.
        EnableTicketClamp(ticket);
        
        // always canvas screen space
        if (RectOnScreen(ticket.x, ticket.y, ticket.width, ticket.height) || ticket.type == DrawTicketType.LevelPortal) {
            DrawThisTicket(ticket);
        }

        // Only block backings have a sub-level to lay out; faces, portals, shines and the other
        // overlay tickets end after their single draw.
        if (ticket.type != DrawTicketType.BlockBacking) {
            return;
        }

        // With a limit set (anything but -1), tickets deeper than maxDepthMovingBlocks skip moving
        // children, inner particles, block shadows and phantoms.
        bool panicking = (maxDepthMovingBlocks != -1 && ticket.depth > maxDepthMovingBlocks);

        // True only when iii is set, the ticket is at depth 1 or deeper and the block's
        // SpecialEffect is 13. It drops the same particles and shadows as panicking; the border
        // and inf-effect steps below use a related test that needs depth 2 or more.
        bool shrinkingPerformanceHack = (iii && ticket.depth >= 1 && ticket.block.SpecialEffect == 13);

        // The sub-level is read without a null check: a BlockBacking ticket is expected to hold a
        // block with a sub-level, since its width and height are used right away.
        Level subLevel = ticket.block.SubLevel;

        // blocks per tile in child level
        double blocksPerTileInChildLevelScaleX = ticket.width / subLevel.width;
        // Size of one sub-level cell on screen, e.g. a 90-wide ticket over a 9-wide level gives
        // cells 10 wide. Height is computed separately, so non-square levels or tickets give
        // non-square cells.
        double blocksPerTileInChildLevelScaleY = ticket.height / subLevel.height;

        // Origin for cell positions: a cell in column c and row r is centred at leftEdge + (c +
        // 0.5) * cellWidth and topEdge - (r + 0.5) * cellHeight. With 10-wide cells, column 0 sits
        // 40 left of a 90-wide ticket's centre.
        double leftEdge = ticket.x - ticket.width / 2;
        double topEdge = ticket.y + ticket.height / 2;

        // Clips what is drawn directly below (portal lines, floors, particles, shadows) to the
        // block's own rectangle, given by its corner (centre minus half size) and its size.
        EnableClampAndStack(ticket.x - ticket.width / 2, ticket.y - ticket.height / 2, ticket.width, ticket.height);

        // goals lock lines
        Color colorTo = blackColor;
        Color colorFrom = blackColor;
        // Unlock lines stay black outside the hub. In the hub their two colours come from
        // LineColor, driven by minScale, the mean of the ticket's width and height as a share of
        // the screen height; 200 and 100 on a 1000-high screen give 0.15.
        if (World.InHub()) {
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            colorTo = LineColor(ticket.block, true, minScale);
            colorFrom = LineColor(ticket.block, false, minScale);
        }
        // Portal lines, and below that all floors, are skipped when cells are under minDrawSize on
        // both axes.
        if (blocksPerTileInChildLevelScaleX >= minDrawSize || blocksPerTileInChildLevelScaleY >= minDrawSize) {
            // Two sweeps over the portals: every portal's lines are drawn with the last argument
            // false before any are drawn with it true, so the second sweep lies over all of the
            // first.
            for (int pass = 0; pass <= 1; pass++) {
                foreach (Floor floor in subLevel.floorList) {
                    if (floor.Type == Floor.FloorType.LevelPortal && floor.UnlockLines.Length > 0) {
                        int lx = floor.xpos;
                        int ly = floor.ypos;
                        if (ticket.flipH) {
                            // Mirrors the column for a flipped ticket: in a 9-wide level column 0
                            // becomes 8 and column 8 becomes 0. The same width - 1 - x mapping is
                            // used for floors, shadows, walls and phantoms below.
                            lx = subLevel.width - 1 - lx;
                        }

                        double childXD = leftEdge + (lx + 0.5f) * blocksPerTileInChildLevelScaleX;
                        double childYD = topEdge - (ly + 0.5f) * blocksPerTileInChildLevelScaleY;
                        DrawPortalLines(floor, childXD, childYD, blocksPerTileInChildLevelScaleX, blocksPerTileInChildLevelScaleY, lx, ly, colorTo, colorFrom, pass == 1);
                    }
                }
            }
        }

        if (blocksPerTileInChildLevelScaleX >= minDrawSize || blocksPerTileInChildLevelScaleY >= minDrawSize)
        {
            for (int k = 0; k <= 1; k++)
            {
                foreach (var floor in subLevel.floorList)
                {
                    // Sets floor order. Pass 0 takes every non-portal floor and every portal that
                    // is locked or already won; pass 1 takes only unlocked, unwon portals, so
                    // those are drawn over the rest. E.g. an unlocked unwon portal makes the left
                    // side false, which differs from (k == 0) when k is 0, so it is skipped in
                    // pass 0 and drawn in pass 1.
                    if ((floor.Type != Floor.FloorType.LevelPortal || (!floor.Unlocked || floor.Won)) != (k == 0))
                    {
                        continue;
                    }

                    int floorX = floor.xpos;
                    int floorY = floor.ypos;

                    if (ticket.flipH)
                        floorX = subLevel.width - 1 - floorX;

                    double floorChildX = leftEdge + (floorX + 0.5f) * blocksPerTileInChildLevelScaleX;
                    double childYD = topEdge - (floorY + 0.5f) * blocksPerTileInChildLevelScaleY;

                    double drawWidth = blocksPerTileInChildLevelScaleX;
                    double drawHeight = blocksPerTileInChildLevelScaleY;

                    // Portals are tested for visibility at twice the cell size, so one whose
                    // centre lies just off screen is still handled; DrawOrEnqueueFloor still
                    // receives the plain cell size.
                    if (floor.Type == Floor.FloorType.LevelPortal)
                    {
                        drawWidth *= 2;
                        drawHeight *= 2;
                    }

                    if (!RectOnScreen(floorChildX, childYD, drawWidth, drawHeight))
                    {
                        continue;
                    }

                    DrawOrEnqueueFloor(floor, floorChildX, childYD, blocksPerTileInChildLevelScaleX, blocksPerTileInChildLevelScaleY, ticket);
                }
            }
        }

        // only draw particles when there is enough time whatever
        // it might be an in level above, but still draw its particles
        // because most of the time they are zoomed in
        if (!(Controls.devShrinkScreenDown || DrawStyle == DS.QUICK_ANIM || wallsOnly || panicking || shrinkingPerformanceHack) && !Prefs.DisableParticles)
        {
            // With receptionPerformanceHack set, inner particles are skipped whenever this
            // sub-level, or the level holding the block, has the hub area name Area_Index. Without
            // the hack this test always passes.
            if (!receptionPerformanceHack || (
                ((subLevel.hubAreaName != "Area_Index")) &&
                (ticket.block.OuterLevel == null || ticket.block.OuterLevel.hubAreaName != "Area_Index")))
            {
                foreach (var particle in subLevel.particles)
                {
                    // particles that show up afterwards, not part of the drawing, just rendering nicety
                    // e.g. crescendo
                    if (particle.celebration)
                        continue;

                    // Particle size and position are fractions of the ticket: on a 100-wide ticket
                    // a particle with size 0.1 and x 0.25 is 10 wide and centred 25 right of the
                    // ticket centre, or 25 left when flipped.
                    double particleWidth = ticket.width * particle.size;
                    double particleHeight = ticket.height * particle.size;



                    if (particleWidth < minDrawSizeParticles && particleHeight < minDrawSizeParticles)
                        continue;


                    double particleX = ticket.width * particle.x;
                    double particleY = ticket.height * particle.y;

                    if (ticket.flipH)
                        particleX *= -1;

                    // SetDrawRect is given the corner (centre minus half size plus the particle
                    // offset), and a white texture tinted with the particle colour fills it.
                    SetDrawRect(ticket.x - particleWidth / 2 + particleX, ticket.y - particleHeight / 2 + particleY, particleWidth, particleHeight);
                    DrawTexture(instance.FullWhiteTex, particle.color);
                }
            }
        }

        // block shadows
        if (!(panicking || shrinkingPerformanceHack))
        {
            // Shadows are drawn before any walls, so the walls drawn later in this method cover
            // them.
            for (int l = 0; l < subLevel.blockList.Count; l++)
            {
                var child = subLevel.blockList[l];

                // we must filter out the block we just possessed
                // this currently happens every time we possess something
                // as its possession might pull in somethign new that wasnt visible in the drawlist before
                // and then when the possession has not happend yet, we still have this new thing glued to
                // the cursor and it ends up drawn over the player block because things here are always drawn
                // under
                if (wallsOnly && child.SubLevel != null)
                    continue;

                // #block shadows are better, but only really work for walls
                // due to their static nature
                // what is the fastest thing to determine if a block is static?
                // its position never changes (but its height / width does change)
                // in the interest of shipping faster, we approximate the above by 
                // just determining if a wall is going to get drawn
                if (child.DrawIsPlayer && World.State == World.WS.FastTravel)
                    continue;

                // Children with their own sub-level always cast a shadow. Plain walls cast one
                // only when WallShadowCull finds that their right, upper and upper-right
                // neighbours are not all walls.
                if (child.SubLevel != null || !WallShadowCull(child))
                {
                    // Shadow size follows the child's current draw scale, and the shadow is
                    // centred on the child's cell plus its draw offset (both in cells). The X
                    // offset is negated on flipped tickets.
                    double scaleX = blocksPerTileInChildLevelScaleX * child.DrawXScale;
                    double scaleY = blocksPerTileInChildLevelScaleY * child.DrawYScale;
                    if (scaleX >= minDrawSize || scaleY >= minDrawSize)
                    {
                        int bx = child.xpos;
                        int by = child.ypos;
                        double drawOffsetX = child.DrawXOffset * blocksPerTileInChildLevelScaleX;
                        double drawOffsetY = child.DrawYOffset * blocksPerTileInChildLevelScaleY;
                        if (ticket.flipH)
                        {
                            bx = subLevel.width - 1 - bx;
                            drawOffsetX *= -1;
                        }

                        double childShadowX = leftEdge + (bx + 0.5f) * blocksPerTileInChildLevelScaleX + drawOffsetX;
                        double childShadowY = topEdge - (by + 0.5f) * blocksPerTileInChildLevelScaleY + drawOffsetY;

                        // A block that has just entered from another block does not scale out of
                        // its entry point; it is reset to one cell and slid in from the sub-level
                        // edge it sits on. The wall pass below repeats this logic, and the two
                        // must stay in step so a block and its shadow line up.
                        if (ShouldSimpleSlide(ticket, child))
                        {
                            scaleX = blocksPerTileInChildLevelScaleX;
                            scaleY = blocksPerTileInChildLevelScaleY;

                            float xs = 1.0f;
                            float ys = 1.0f;

                            // slideX covers blocks in the leftmost or rightmost column, slideY the
                            // top or bottom row. A corner block slides only along the axis with
                            // the larger draw offset, and a tie goes to Y.
                            bool slideX = child.xpos == 0 || child.xpos == subLevel.width - 1;
                            bool slideY = child.ypos == 0 || child.ypos == subLevel.height - 1;

                            if (slideX && slideY)
                            {
                                if (Mathf.Abs(child.DrawXOffset) > Mathf.Abs(child.DrawYOffset))
                                    slideY = false;
                                else
                                    slideX = false;
                            }

                            if (slideX && child.DrawXOffset != 0)
                            {
                                // the scale is sitting on the wall behind so 
                                // get rid of all offset
                                childShadowX -= drawOffsetX;
                                childShadowY -= drawOffsetY;

                                // move block by width times how offset it was
                                // and times 1-animt/animlength
                                double offsetX = Mathf.Lerp(Mathf.Sign(child.DrawXOffsetStart), 0f, child.AnimT / child.AnimLength) * blocksPerTileInChildLevelScaleX;
                                if (ticket.flipH)
                                    offsetX *= -1;

                                // The slide runs from one cell on the side of the starting offset
                                // back to zero. A start offset of -1 at AnimT / AnimLength = 0.25
                                // gives -0.75 cells, i.e. -7.5 with 10-wide cells; Mathf.Lerp
                                // clamps the fraction to 0..1.
                                childShadowX += offsetX;

                                // The squash-and-stretch factors are timed by the class-level
                                // AnimT / AnimLength, while the slide distance uses the child's
                                // own AnimT / AnimLength.
                                SquishySlideX(out xs, out ys, AnimT / AnimLength);
                            }

                            if (slideY && child.DrawYOffset != 0)
                            {
                                // the scale is sitting on the wall behind
                                childShadowX -= drawOffsetX;
                                childShadowY -= drawOffsetY;

                                // Vertical counterpart of the X slide; there is no flip adjustment
                                // because flipping is horizontal only.
                                double offsetY = Mathf.Lerp(Mathf.Sign(child.DrawYOffsetStart), 0f, child.AnimT / child.AnimLength) * blocksPerTileInChildLevelScaleY;

                                childShadowY += offsetY;

                                SquishySlideY(out xs, out ys, AnimT / AnimLength);

                            }

                            // Applies the squash to the one-cell size; if neither slide branch
                            // ran, both factors stay 1.
                            scaleX *= xs;
                            scaleY *= ys;
                        }
                        DrawBlockShadow(childShadowX, childShadowY, scaleX, scaleY, child, ticket.flipH, blocksPerTileInChildLevelScaleX, blocksPerTileInChildLevelScaleY);
                    }
                }
            }
        }

        // Drops the block-rect clamp stacked for floors, particles and shadows and returns to the
        // ticket's own clamp before walls are drawn.
        EnableTicketClamp(ticket);

        // Mean cell size as a share of screen height, e.g. 10 by 10 cells on a 1000-high screen
        // give 0.01; while screenshotting blocks it is scaled by 0.7. ComputeWallColor takes it
        // together with the depth and the clone fade.
        double cellFractionOfScreen = (blocksPerTileInChildLevelScaleX + blocksPerTileInChildLevelScaleY) / 2 / screenHeight;
        if (World.ScreenshottingBlocks)
            cellFractionOfScreen *= 0.7f;

        Color wallColor = ComputeWallColor(ticket.block, cellFractionOfScreen, ticket.depth, ticket.cloneFade);

        //this is a hack if eyes jump exists here it will not be rendered.  Only if it is possessed, only in a certain version of shrinking, etc.
        //basically just blocking it from drawing from inside another shrink?  As if that was possible?
        bool eyesJumpHack = true;
        // eyesJumpHack stays true unless the current level has puzzle data with eyesJump set, in
        // which case it is false and the check that hides the player below never fires.
        if (Hub.puzzleData.ContainsKey(World.currentLevelName)) {
            eyesJumpHack = !Hub.puzzleData[World.currentLevelName].eyesJump;
        }

        // WALLS
        for (int l = 0; l < subLevel.blockList.Count; l++)
        {
            var child = subLevel.blockList[l];

            if (wallsOnly && child.SubLevel != null)
                continue;


            //to hide eyes jump
            if ((Controls.devShrinkScreenDown && !World.ScreenshottingBlocks && child.DrawIsPlayer && child.PlayerOrder == 0 && child.SubLevel != null && child.SubLevel.FilledWithWalls && eyesJumpHack) && (FocusBlock == null || !FocusBlock.IsPlayer || World.ScreenshottingBlocks))
                continue;



            // While panicking, moving children are neither drawn nor queued at this depth.
            if (panicking & child.Moving)
                continue;

            // Wall size is the cell size times the child's current draw scale; children under
            // minDrawSize on both axes are skipped.
            double scaleX = blocksPerTileInChildLevelScaleX * child.DrawXScale;
            double scaleY = blocksPerTileInChildLevelScaleY * child.DrawYScale;

            if (scaleX < minDrawSize && scaleY < minDrawSize)
                continue;

            int moveX = child.xpos;
            int moveY = child.ypos;
            double moveOffsetX = child.DrawXOffset * blocksPerTileInChildLevelScaleX;
            double moveOffsetY = child.DrawYOffset * blocksPerTileInChildLevelScaleY;
            if (ticket.flipH)
            {
                moveX = subLevel.width - 1 - moveX;
                moveOffsetX *= -1;
            }

            // Child centre is its cell centre plus its draw offset, the same formula as in the
            // shadow pass.
            double childX = leftEdge + (moveX + 0.5f) * blocksPerTileInChildLevelScaleX + moveOffsetX;
            double childY = topEdge - (moveY + 0.5f) * blocksPerTileInChildLevelScaleY + moveOffsetY;

            // Visibility is tested on a rect three times the child's size, so children near the
            // screen edge are still kept.
            if (!RectOnScreen(childX, childY, scaleX * 3, scaleY * 3))
                continue;

            // In levels with an even width, the column just left of centre is drawn half a unit
            // wider (column 3 of 8). Even heights do the same for the row just above centre.
            if (subLevel.width % 2 == 0 && moveX == subLevel.width / 2 - 1)
                scaleX += 0.5f;

            if (subLevel.height % 2 == 0 && moveY == subLevel.height / 2 - 1)
                scaleY += 0.5f;

            // With clamping on, children lying wholly outside clampRect are skipped, allowing 2
            // units of slack on each side.
            if (clamp && !(childX + scaleX / 2 > clampRect.xMin - 2 && childX - scaleX / 2 < clampRect.xMax + 2 && childY + scaleY / 2 > clampRect.yMin - 2 && childY - scaleY / 2 < clampRect.yMax + 2))
                continue;

            // Same entry-slide reset, axis choice, offset and squash as the shadow pass, applied
            // to the wall position.
            bool simpleSlide = ShouldSimpleSlide(ticket, child);
            if (simpleSlide)
            {
                scaleX = blocksPerTileInChildLevelScaleX;
                scaleY = blocksPerTileInChildLevelScaleY;

                float xs = 1.0f;
                float ys = 1.0f;

                bool slideX = child.xpos == 0 || child.xpos == subLevel.width - 1;
                bool slideY = child.ypos == 0 || child.ypos == subLevel.height - 1;

                if (slideX && slideY)
                {
                    if (Mathf.Abs(child.DrawXOffset) > Mathf.Abs(child.DrawYOffset))
                        slideY = false;
                    else
                        slideX = false;
                }

                if (slideX && child.DrawXOffset != 0)
                {
                    // the scale is sitting on the wall behind so 
                    // get rid of all offset
                    childX -= moveOffsetX;
                    childY -= moveOffsetY;

                    // move block by width times how offset it was
                    // and times 1-animt/animlength
                    double offsetX = Mathf.Lerp(Mathf.Sign(child.DrawXOffsetStart), 0f, child.AnimT / child.AnimLength) * blocksPerTileInChildLevelScaleX;
                    if (ticket.flipH)
                        offsetX *= -1;

                    childX += offsetX;

                    SquishySlideX(out xs, out ys, AnimT / AnimLength);
                }

                if (slideY && child.DrawYOffset != 0)
                {
                    // the scale is sitting on the wall behind
                    childX -= moveOffsetX;
                    childY -= moveOffsetY;

                    double offsetY = Mathf.Lerp(Mathf.Sign(child.DrawYOffsetStart), 0f, child.AnimT / child.AnimLength) * blocksPerTileInChildLevelScaleY;

                    childY += offsetY;

                    SquishySlideY(out xs, out ys, AnimT / AnimLength);

                }

                scaleX *= xs;
                scaleY *= ys;
            }

            // goal blocks and player blocks without levels do get drawn here
            // also covers walls
            if (child.SubLevel == null)
            {
                // simple slide is true when sliding and entirely static, not spikes etc
                if (simpleSlide)
                {
                    // the scale isn't great inside this wall
                    // so just redraw a backing
                    EnableClampAndStack(ticket.x - ticket.width / 2, ticket.y - ticket.height / 2, ticket.width, ticket.height);
                }

                // Walls, and goal or player blocks without a sub-level, are drawn now in
                // wallColor. A sliding one first gets the block-rect clamp so it is clipped to
                // this block while it slides in, and EnableTicketClamp restores the ticket clamp
                // afterwards.
                DrawWall(childX, childY, scaleX, scaleY, child, ticket.flipH, wallColor);

                // draw goal faces that are the non moving kind,
                // note there is a separate bit for the faces on the sliding walls because
                // they need to show up on top of the walls
                if (child.Possessable || child.IsPlayer)
                {
                    // Faces of possessable or player blocks without a sub-level are drawn straight
                    // on top of their wall, not through the face queues.
                    DrawFace((float)childX, (float)childY, (float)scaleX, (float)scaleY, child, ticket.flipH, false, false);
                }

                if (simpleSlide)
                    EnableTicketClamp(ticket);
            }
            else
            {
                // Children with a sub-level are not drawn here but become a new BlockBacking
                // ticket. Its flipH is this ticket's flip XOR the child's FlipH, so two flips
                // cancel; phantom, the clamp fields and depth + 1 are carried down.
                DrawTicket newTicket = new DrawTicket
                {
                    type = DrawTicketType.BlockBacking,
                    block = child,
                    x = childX,
                    y = childY,
                    width = scaleX,
                    height = scaleY,
                    staticWidth = blocksPerTileInChildLevelScaleX,
                    staticHeight = blocksPerTileInChildLevelScaleY,
                    flipH = !(ticket.flipH == child.FlipH),
                    phantom = ticket.phantom,
                    depth = ticket.depth + 1,
                    clamp = ticket.clamp,
                    clampX = ticket.clampX,
                    clampY = ticket.clampY,
                    clampWidth = ticket.clampWidth,
                    clampHeight = ticket.clampHeight,
                };
                // The parent chain is copied one slot later with this block put first, so
                // parents[0] is the nearest container: a chain [B, A] under block C becomes [C, B,
                // A].
                newTicket.parents = new Block[ticket.parents.Length + 1];
                for (int i = 0; i < ticket.parents.Length; i++) {
                    newTicket.parents[i + 1] = ticket.parents[i];
                }
                newTicket.parents[0] = ticket.block;
                // A sliding child is clipped to this block's rect, so it does not show outside
                // while it enters from the edge.
                if (simpleSlide) {
                    StackClampTicket(ref newTicket, ticket.x, ticket.y, ticket.width, ticket.height);
                }

                // Queue by motion: bumping blocks go to qBump, moving phantoms to qPhantMove,
                // moving blocks whose starting X scale was below 1 to qMoveSmall, other moving
                // blocks to qMove, and still blocks to qStill.
                if (child.Moving && child.Anim == Block.AnimType.BUMP)
                {
                    qBump.Enqueue(newTicket);
                }
                else if (child.Moving)
                {
                    if (newTicket.phantom)
                    {
                        qPhantMove.Enqueue(newTicket);
                    }
                    else if (child.DrawXScaleStart < 1)
                    {
                        qMoveSmall.Enqueue(newTicket);
                    }
                    else
                    {
                        qMove.Enqueue(newTicket);
                    }
                }
                else
                {
                    qStill.Enqueue(newTicket);
                }
            }
        }

        // Phantoms are skipped in quick-anim style, in walls-only mode and while panicking.
        if (!(DrawStyle == DS.QUICK_ANIM || wallsOnly || panicking)) {
            // WALLS AND THINGS walls there are the phantoms and so forth, not part of the source
            // although for issue of cloning not being the source, maybe should include this too
            foreach (var phant in subLevel.phantoms)
            {
                // don't draw the just exited from
                if (phant.exitedFrom == ticket.block && DrawStyle != DS.GRID)
                    continue;

                // A phantom's scale and its fractional offset x, y are in cells. It is laid out
                // like a wall: cell centre plus offset, with the column and X offset mirrored on
                // flipped tickets, then the same screen and clamp tests.
                double scaleX = blocksPerTileInChildLevelScaleX * phant.xScale;
                double scaleY = blocksPerTileInChildLevelScaleY * phant.yScale;

                if (scaleX < minDrawSize && scaleY < minDrawSize)
                    continue;

                int phantX = phant.xpos;
                int phantY = phant.ypos;
                double offX = phant.x * blocksPerTileInChildLevelScaleX;
                double offY = phant.y * blocksPerTileInChildLevelScaleY;
                if (ticket.flipH)
                {
                    phantX = subLevel.width - 1 - phantX;
                    offX *= -1;
                }

                double phantChildX = leftEdge + (phantX + 0.5f) * blocksPerTileInChildLevelScaleX + offX;
                double phantChildY = topEdge - (phantY + 0.5f) * blocksPerTileInChildLevelScaleY + offY;

                if (!RectOnScreen(phantChildX, phantChildY, scaleX * 3, scaleY * 3))
                    continue;

                if (clamp && !(phantChildX + scaleX / 2 > clampRect.xMin - 2 && phantChildX - scaleX / 2 < clampRect.xMax + 2 && phantChildY + scaleY / 2 > clampRect.yMin - 2 && phantChildY - scaleY / 2 < clampRect.yMax + 2))
                    continue;

                // A phantom slides instead of scaling when it is exiting, or when it is a face
                // whose block last entered through some block other than this one
                // (justEnteredArray[0]).
                bool simpleSlide = phant.exiting || (phant.face && phant.faceBlockForJustEnteredArray != null && phant.faceBlockForJustEnteredArray.justEnteredArray != null && phant.faceBlockForJustEnteredArray.justEnteredArray[0] != ticket.block);

                if (simpleSlide)
                {
                    scaleX = blocksPerTileInChildLevelScaleX;
                    scaleY = blocksPerTileInChildLevelScaleY;

                    float xs = 1.0f;
                    float ys = 1.0f;

                    // Exiting phantoms slide outward: the offset grows from zero to one cell
                    // toward the sign of xTo, so xTo = 2 at half of animLength gives 0.5 cells.
                    if (phant.exitingDX != 0)
                    {
                        // the scale is sitting on the wall behind so 
                        // get rid of all offset
                        phantChildX -= offX;
                        phantChildY -= offY;

                        double offsetX = Mathf.Lerp(0, Mathf.Sign(phant.xTo), phant.animT / phant.animLength) * blocksPerTileInChildLevelScaleX;
                        if (ticket.flipH)
                            offsetX *= -1;
                        phantChildX += offsetX;

                        SquishySlideX(out xs, out ys, AnimT / AnimLength);
                    }
                    if (phant.exitingDY != 0)
                    {
                        phantChildX -= offX;
                        phantChildY -= offY;

                        // Vertical counterpart, with no mirroring.
                        double offsetY = Mathf.Lerp(0, Mathf.Sign(phant.yTo), phant.animT / phant.animLength) * blocksPerTileInChildLevelScaleY;

                        phantChildY += offsetY;

                        SquishySlideY(out xs, out ys, AnimT / AnimLength);
                    }

                    scaleX *= xs;
                    scaleY *= ys;
                }

                if (phant.face)
                {

                    // Face phantoms become face tickets in qFace. The flip expression reduces to
                    // ticket.flipH, because phant.block.FlipH is XORed in and then out again.
                    DrawTicket newTicket = new DrawTicket
                    {
                        type = DrawTicketType.Face,
                        block = phant.block,
                        x = phantChildX,
                        y = phantChildY,
                        width = scaleX,
                        height = scaleY,
                        flipH = !(!(ticket.flipH == phant.block.FlipH) == phant.block.FlipH),
                        facePhantom = true,
                        depth = ticket.depth + 1,
                        clamp = ticket.clamp,
                        clampX = ticket.clampX,
                        clampY = ticket.clampY,
                        clampWidth = ticket.clampWidth,
                        clampHeight = ticket.clampHeight,
                    };
                    if (simpleSlide) {
                        StackClampTicket(ref newTicket, ticket.x, ticket.y, ticket.width, ticket.height);
                    }
                    qFace.Enqueue(newTicket);
                }
                else
                {
                    // sub level==null, block,
                    if (phant.block.SubLevel == null)
                    {
                        // simple slide is true when sliding and entirely static, not spikes etc
                        if (simpleSlide)
                        {
                            // the scale isn't great inside this wall
                            // so just redraw a backing
                            EnableClampAndStack(ticket.x - ticket.width / 2, ticket.y - ticket.height / 2, ticket.width, ticket.height);
                        }
                        // Phantoms of plain blocks are drawn now exactly like walls, with the same
                        // slide clamp and the same face drawing.
                        DrawWall(phantChildX, phantChildY, scaleX, scaleY, phant.block, ticket.flipH, wallColor);
                        if (phant.block.Possessable || phant.block.IsPlayer)
                        {
                            DrawFace((float)phantChildX, (float)phantChildY, (float)scaleX, (float)scaleY, phant.block, ticket.flipH, false, false);
                        }

                        if (simpleSlide)
                            EnableTicketClamp(ticket);
                    }
                    else
                    {
                        // Phantoms with a sub-level become phantom BlockBacking tickets in qPhant.
                        // The flip works out to ticket.flipH XOR FlipH XOR FadeFlipH.
                        DrawTicket newTicket = new DrawTicket
                        {
                            type = DrawTicketType.BlockBacking,
                            block = phant.block,
                            x = phantChildX,
                            y = phantChildY,
                            width = scaleX,
                            height = scaleY,
                            staticWidth = blocksPerTileInChildLevelScaleX,
                            staticHeight = blocksPerTileInChildLevelScaleY,
                            flipH = !(ticket.flipH == !(phant.block.FlipH == phant.block.FadeFlipH)), // has to alter FlipH but not FadeFlipH -- for some reason
                            phantom = true,
                            depth = ticket.depth + 1,
                            clamp = ticket.clamp,
                            clampX = ticket.clampX,
                            clampY = ticket.clampY,
                            clampWidth = ticket.clampWidth,
                            clampHeight = ticket.clampHeight,
                        };
                        // Same parent chain as for child tickets, with this block first.
                        newTicket.parents = new Block[ticket.parents.Length + 1];
                        for (int i = 0; i < ticket.parents.Length; i++)
                        {
                            newTicket.parents[i + 1] = ticket.parents[i];
                        }
                        newTicket.parents[0] = ticket.block;
                        if (simpleSlide)
                        {
                            StackClampTicket(ref newTicket, ticket.x, ticket.y, ticket.width, ticket.height);
                        }
                        qPhant.Enqueue(newTicket);
                    }
                }
            }
        }

        // draw particles if world has some as part of a celebrate etc,
        // just after all the walls are drawn
        if (World.InHub() && !Prefs.DisableParticles) {
            // Celebration particles, skipped in the inner pass, are drawn here after the walls,
            // only in the hub. They are clipped to the block rect, and the ticket clamp is
            // restored afterwards; the panic and performance guards of the inner pass do not
            // apply.
            EnableClampAndStack(ticket.x - ticket.width / 2, ticket.y - ticket.height / 2, ticket.width, ticket.height);
            foreach (var particle in subLevel.particles) {
                if (!particle.celebration)
                    continue;

                double particleWidth = ticket.width * particle.size;
                double particleHeight = ticket.height * particle.size;



                if (particleWidth < minDrawSizeParticles && particleHeight < minDrawSizeParticles)
                    continue;


                double particleX = ticket.width * particle.x;
                double particleY = ticket.height * particle.y;

                if (ticket.flipH)
                    particleX *= -1;

                SetDrawRect(ticket.x - particleWidth / 2 + particleX, ticket.y - particleHeight / 2 + particleY, particleWidth, particleHeight);
                DrawTexture(instance.FullWhiteTex, particle.color);
            }
            EnableTicketClamp(ticket);
        }

        // Glyphs are drawn over the walls and celebration particles for blocks whose SpecialEffect
        // is 8.
        if (ticket.block.SpecialEffect == 8) {
            DrawGlyphs(ticket);
        }

        // always do mixed border, improves artifacting
        // although for shinkying do backdrop absolutely
        if (!iii || ticket.depth < 2 || ticket.block.SpecialEffect != 13) {
            // The border is drawn for every block backing except when iii is on, depth is 2 or
            // more and SpecialEffect is 13. It receives both the current size and the static cell
            // size of the parent level.
            DrawBlockBorder(ticket.x, ticket.y, ticket.width, ticket.height, ticket.staticWidth, ticket.staticHeight, ticket.block, ticket.flipH, ticket.depth);
        }

        // normal faces
        // player blocks shouldn't look like they disappear so they go in the level above
        if (DrawStyle != DS.GRID || ticket.depth != 0 || World.State == World.WS.FastTravel)
        {
            // Overlay tickets are skipped only for the depth-0 ticket in grid style outside fast
            // travel. The block's face goes to qPhantFace for phantoms, to qFace when it is shown
            // as the player (and the shrink dev view is off), and to qPossessable otherwise.
            if (ticket.block.IsPlayer || ticket.block.Possessable)
            {
                DrawTicket newTicket = new DrawTicket
                {
                    type = DrawTicketType.Face,
                    block = ticket.block,
                    x = ticket.x,
                    y = ticket.y,
                    width = ticket.width,
                    height = ticket.height,
                    flipH = !(ticket.flipH == ticket.block.FlipH),
                    depth = ticket.depth,
                    clamp = ticket.clamp,
                    clampX = ticket.clampX,
                    clampY = ticket.clampY,
                    clampWidth = ticket.clampWidth,
                    clampHeight = ticket.clampHeight,
                    cloneFade = ticket.cloneFade,
                };

                bool drawnAsPlayer = ticket.block.DrawIsPlayer && !Controls.devShrinkScreenDown;
                if (ticket.phantom)
                {
                    qPhantFace.Enqueue(newTicket);
                }
                else if (drawnAsPlayer)
                {
                    qFace.Enqueue(newTicket);
                }
                else
                {
                    qPossessable.Enqueue(newTicket);
                }
            }

            // Inf enter and exit blocks get an InfEffect ticket in qInfEffect, under the same iii,
            // depth and SpecialEffect exception as the border.
            if (ticket.block.IsSomeInfExitBlock || ticket.block.IsSomeInfEnterBlock)
            {
                if (!iii || ticket.depth < 2 || ticket.block.SpecialEffect != 13) {
                    DrawTicket newTicket = new DrawTicket
                    {
                        type = DrawTicketType.InfEffect,
                        block = ticket.block,
                        x = ticket.x,
                        y = ticket.y,
                        width = ticket.width,
                        height = ticket.height,
                        flipH = !(ticket.flipH == ticket.block.FlipH),
                        depth = ticket.depth,
                        clamp = ticket.clamp,
                        clampX = ticket.clampX,
                        clampY = ticket.clampY,
                        clampWidth = ticket.clampWidth,
                        clampHeight = ticket.clampHeight,
                        cloneFade = ticket.cloneFade,
                    };
                    qInfEffect.Enqueue(newTicket);
                }
            }


            // Flipped, fade-flipped, clone-faded, or SpecialEffect 2 or 3 blocks get a FlipShine
            // ticket. It keeps the ticket's flip unchanged and is clipped to the block rect by
            // StackClampTicket.
            if (ticket.block.FlipH || ticket.block.FadeFlipH || ticket.block.SpecialEffect == 2 || ticket.block.SpecialEffect == 3 || ticket.cloneFade) {
                DrawTicket newTicket = new DrawTicket {
                    type = DrawTicketType.FlipShine,
                    x = ticket.x,
                    y = ticket.y,
                    width = ticket.width,
                    height = ticket.height,
                    block = ticket.block,
                    flipH = ticket.flipH,
                    depth = ticket.depth,
                    clamp = ticket.clamp,
                    clampX = ticket.clampX,
                    clampY = ticket.clampY,
                    clampWidth = ticket.clampWidth,
                    clampHeight = ticket.clampHeight,
                    cloneFade = ticket.cloneFade,
                };
                StackClampTicket(ref newTicket, ticket.x, ticket.y, ticket.width, ticket.height);
                qShine.Enqueue(newTicket);
            }
        }

        // inspect hover glows - static
        if (ticket.block.InspectHover && ticket.depth == 1 && World.State != World.WS.Paused) {
            DrawTicket newTicket = new DrawTicket {
                type = DrawTicketType.InspectHover,
                x = ticket.x,
                y = ticket.y,
                width = ticket.width,
                height = ticket.height,
                depth = ticket.depth,
                clamp = ticket.clamp,
                clampX = ticket.clampX,
                clampY = ticket.clampY,
                clampWidth = ticket.clampWidth,
                clampHeight = ticket.clampHeight,
            };
            qLev.Enqueue(newTicket);
        }

        // printing area names
        if (World.InHub()) {
            // In the hub each block backing also queues an AreaName ticket in qInfo, clipped to
            // its own rect.
            DrawTicket newTicket = new DrawTicket {
                type = DrawTicketType.AreaName,
                x = ticket.x,
                y = ticket.y,
                width = ticket.width,
                height = ticket.height,
                block = ticket.block,
                flipH = ticket.flipH,
                depth = ticket.depth,
                clamp = ticket.clamp,
                clampX = ticket.clampX,
                clampY = ticket.clampY,
                clampWidth = ticket.clampWidth,
                clampHeight = ticket.clampHeight,
            };
            StackClampTicket(ref newTicket, ticket.x, ticket.y, ticket.width, ticket.height);
            qInfo.Enqueue(newTicket);
        }
    }

    /// <summary>
    /// Maps a ticket to one draw call by its type. BlockBacking goes through DrawBlock, the calls
    /// that take floats get narrowed coordinates, and any other type draws nothing.
    /// </summary>
    static void DrawThisTicket(DrawTicket ticket) {
        if (ticket.type == DrawTicketType.BlockBacking) {
            DrawBlock(ticket);
        } else if (ticket.type == DrawTicketType.Face) {
            DrawFace((float)ticket.x, (float)ticket.y, (float)ticket.width, (float)ticket.height, ticket.block, ticket.flipH, ticket.facePhantom, ticket.cloneFade);
        } else if (ticket.type == DrawTicketType.FlipShine) {
            DrawFlipShine(ticket.x, ticket.y, ticket.width, ticket.height, ticket.block, ticket.flipH, ticket.cloneFade, ticket.depth);
        } else if (ticket.type == DrawTicketType.InfEffect) {
            DrawInfEffect(ticket.x, ticket.y, ticket.width, ticket.height, ticket.block, ticket.cloneFade);
        } else if (ticket.type == DrawTicketType.LevelPortal) {
            DrawPortal((float)ticket.x, (float)ticket.y, (float)ticket.width, (float)ticket.height, ticket.floor);
        } else if (ticket.type == DrawTicketType.LevelPortalMarker) {
            DrawPortalMarker((float)ticket.x, (float)ticket.y, (float)ticket.width, (float)ticket.height, ticket.floor);
        } else if (ticket.type == DrawTicketType.InspectHover) {
            DrawInspectHover(ticket.x, ticket.y, ticket.width, ticket.height);
        } else if (ticket.type == DrawTicketType.Info) {
            DrawInfo(ticket.x, ticket.y, ticket.width, ticket.height, ticket.floor);
        } else if (ticket.type == DrawTicketType.DemoEnd) {
            DrawDemoEnd(ticket.floor.AnimT);
        } else if (ticket.type == DrawTicketType.AreaName) {
            DrawAreaName(ticket);
        } else if (ticket.type == DrawTicketType.QuickAnimButton) {
            // For quick-anim buttons, a plain Button passes false for the flag that a PlayerButton
            // passes true, matching the direct draws in DrawOrEnqueueFloor.
            if (ticket.floor.Type == Floor.FloorType.Button) {
                DrawButton((float)ticket.x, (float)ticket.y, (float)ticket.width, (float)ticket.height, ticket.floor, false, false, neutralColor);
            } else {
                DrawButton((float)ticket.x, (float)ticket.y, (float)ticket.width, (float)ticket.height, ticket.floor, true, false, neutralColor);
            }
        } else {
            return;
        }
    }

    // a child that entered this level through another block (e.g. a clone of this one) has a projection
    // that only fits that block, so here it just slides in from the edge, like the exiting phantoms
    static bool ShouldSimpleSlide(DrawTicket ticket, Block child) {
        // True only for a child moving with the ENTER_EXIT animation whose first justEnteredArray
        // entry has the child's current level as its sub-level and is not the block this ticket
        // draws. A non-null array is expected to have at least one entry.
        return child.Moving && child.Anim == Block.AnimType.ENTER_EXIT && child.justEnteredArray != null
            && child.justEnteredArray[0].SubLevel == child.OuterLevel && child.justEnteredArray[0] != ticket.block;
    }

    // want to ignore the walls up to and including the edge of the level
    static bool WallShadowCull(Block block) {
        // Returns true (no shadow) when the cells to the right, above (y - 1, since row 0 is the
        // top) and above-right are all walls, with the level border counting as wall. A wall in
        // the top-right corner is always culled; one with an empty right neighbour never is. The
        // blocks grid is indexed [x, y].
        Level level = block.OuterLevel;
        int x = block.xpos;
        int y = block.ypos;

        return
            (x == level.width - 1 || BlockIsWallAndNotNull(level.blocks[x + 1, y])) &&
            (y == 0 || BlockIsWallAndNotNull(level.blocks[x, y - 1])) &&
            (x == level.width - 1 || y == 0 || BlockIsWallAndNotNull(level.blocks[x + 1, y - 1]));

    }

    /// <summary>
    /// A wall here means any present block with no sub-level.
    /// </summary>
    static bool BlockIsWallAndNotNull(Block block) {
        return block != null && block.SubLevel == null;
    }

    /// <summary>
    /// The time is reshaped by Util.QuadParabola, then lerped: squash goes from 1 toward 0.8 and
    /// stretch from 1 toward 1.1, with Mathf.Lerp clamping t to 0..1. A reshaped time of 0.5 gives
    /// 0.9 and 1.05. This X version stretches the width and squashes the height.
    /// </summary>
    static void SquishySlideX(out float xs, out float ys, float time) {
        time = Util.QuadParabola(time);

        var margin_width = 0.2f;
        var squash = Mathf.Lerp(1, 1 - margin_width, time);
        var stretch = Mathf.Lerp(1, 1 + (margin_width / 2), time);

        xs = stretch;
        ys = squash;
    }

    /// <summary>
    /// Same curve with the axes swapped: height stretched, width squashed.
    /// </summary>
    static void SquishySlideY(out float xs, out float ys, float time) {
        time = Util.QuadParabola(time);

        var margin_width = 0.2f;
        var squash = Mathf.Lerp(1, 1 - margin_width, time);
        var stretch = Mathf.Lerp(1, 1 + (margin_width / 2), time);

        xs = squash;
        ys = stretch;
    }


    /// <summary>
    /// Draws a floor tile now or queues a ticket for later, by floor type, at the cell centre and
    /// one-cell size; types not listed here do nothing. Line-coloured floors use LineColor with
    /// minScale taken from the parent ticket's size, as for the portal lines.
    /// </summary>
    static void DrawOrEnqueueFloor(Floor floor, double childX, double childY, double staticChildWidth, double staticChildHeight, DrawTicket ticket) {
        if (floor.Type == Floor.FloorType.Button) {
            // In quick-anim style, buttons are queued in qQuickAnimButtons without clamp fields,
            // as QuickAnimButton tickets that DrawThisTicket can draw; otherwise they are drawn
            // right away.
            if (DrawStyle == DS.QUICK_ANIM) {
                qQuickAnimButtons.Enqueue(new DrawTicket {
                    type = DrawTicketType.QuickAnimButton,
                    x = childX,
                    y = childY,
                    width = staticChildWidth,
                    height = staticChildHeight,
                    floor = floor,
                    depth = ticket.depth + 1,
                });
            } else {
                DrawButton((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, false, false, neutralColor);
            }
        } else if (floor.Type == Floor.FloorType.PlayerButton) {
            if (DrawStyle == DS.QUICK_ANIM) {
                qQuickAnimButtons.Enqueue(new DrawTicket {
                    type = DrawTicketType.QuickAnimButton,
                    x = childX,
                    y = childY,
                    width = staticChildWidth,
                    height = staticChildHeight,
                    floor = floor,
                    depth = ticket.depth + 1,
                });
            } else {
                DrawButton((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, true, false, neutralColor);
            }
        } else if (floor.Type == Floor.FloorType.BreakFloor) {
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            Color lineColor = LineColor(ticket.block, true, minScale);
            DrawBreakFloor((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, lineColor);
        } else if (floor.Type == Floor.FloorType.GalleryFloor) {
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            Color lineColor = LineColor(ticket.block, true, minScale);
            DrawGalleryFloor((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, lineColor);
        } else if (floor.Type == Floor.FloorType.FastTravel) {
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            // Each dev flag cuts minScale to 0.3 of its value (0.09 with both) before LineColor.
            if (Controls.devAchShrink)
                minScale *= 0.3f;
            if (Controls.devAchFocus)
                minScale *= 0.3f;
            Color lineColor = LineColor(ticket.block, true, minScale);
            DrawFastTravel((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, lineColor);
        } else if (floor.Type == Floor.FloorType.LevelPortal) {
            // A portal becomes two tickets, the portal itself in qStill and its marker in
            // qPortalMarker, both clamped like the parent, while its shadow is drawn at once. The
            // portal ticket passes ProcessTicket's on-screen test even when off screen.
            qStill.Enqueue(new DrawTicket {
                type = DrawTicketType.LevelPortal,
                x = childX,
                y = childY,
                width = staticChildWidth,
                height = staticChildHeight,
                floor = floor,
                depth = ticket.depth + 1,
                clamp = ticket.clamp,
                clampX = ticket.clampX,
                clampY = ticket.clampY,
                clampWidth = ticket.clampWidth,
                clampHeight = ticket.clampHeight,
            });
            qPortalMarker.Enqueue(new DrawTicket {
                type = DrawTicketType.LevelPortalMarker,
                x = childX,
                y = childY,
                width = staticChildWidth,
                height = staticChildHeight,
                floor = floor,
                depth = ticket.depth + 1,
                clamp = ticket.clamp,
                clampX = ticket.clampX,
                clampY = ticket.clampY,
                clampWidth = ticket.clampWidth,
                clampHeight = ticket.clampHeight,
            });

            DrawPortalShadow(childX, childY, staticChildWidth, staticChildHeight, floor, ticket.flipH, staticChildWidth, staticChildHeight);
        } else if (floor.Type == Floor.FloorType.Info) {
            // Info floors draw their button now, with the last flag true and the line colour, and
            // queue an Info ticket in qInfo.
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            Color lineColor = LineColor(ticket.block, true, minScale);
            DrawButton((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, false, true, lineColor);
            qInfo.Enqueue(new DrawTicket {
                type = DrawTicketType.Info,
                x = childX,
                y = childY,
                width = staticChildWidth,
                height = staticChildHeight,
                floor = floor,
                depth = ticket.depth + 1,
                clamp = ticket.clamp,
                clampX = ticket.clampX,
                clampY = ticket.clampY,
                clampWidth = ticket.clampWidth,
                clampHeight = ticket.clampHeight,
            });
        } else if (floor.Type == Floor.FloorType.Smile) {
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            Color lineColor = LineColor(ticket.block, true, minScale);
            DrawSmileFloor(childX, childY, staticChildWidth, staticChildHeight, floor, lineColor);
        } else if (floor.Type == Floor.FloorType.Show) {
            //Copy of break
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            Color lineColor = LineColor(ticket.block, true, minScale);
            DrawBreakFloor((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, lineColor);
        } else if (floor.Type == Floor.FloorType.DemoEnd) {
            // DemoEnd also draws a button now and queues a DemoEnd ticket in qHighFloor;
            // DrawThisTicket uses only the floor's AnimT for it.
            double minScale = (ticket.width + ticket.height) / 2 / screenHeight;
            Color lineColor = LineColor(ticket.block, true, minScale);
            DrawButton((float)childX, (float)childY, (float)staticChildWidth, (float)staticChildHeight, floor, false, true, lineColor);
            qHighFloor.Enqueue(new DrawTicket {
                type = DrawTicketType.DemoEnd,
                x = childX,
                y = childY,
                width = staticChildWidth,
                height = staticChildHeight,
                floor = floor,
                depth = ticket.depth + 1,
                clamp = ticket.clamp,
                clampX = ticket.clampX,
                clampY = ticket.clampY,
                clampWidth = ticket.clampWidth,
                clampHeight = ticket.clampHeight,
            });
        }
    }
}
