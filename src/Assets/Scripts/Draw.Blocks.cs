/*
 * Draws the puzzle world for one frame and stops early when a text-grid, grid or language-startup
 * view takes over. It picks a focus block and works out its screen rectangle from the active
 * camera case: trailer ending, credits, title, pause, perpetual zoom or the normal eased offset.
 * It then climbs a set number of enclosing levels with GoOutOneLevel so the outermost block drawn
 * holds the focus block. Each draw is a ticket put on qStill and drained through ProcessTicket,
 * with DisableClamp after each one. Overlays for infinite-exit previews, gallery, fast travel,
 * break screen, title, controls and clone fades are layered on top afterwards.
 */
using System.Collections.Generic;
using UnityEngine;


public partial class Draw : MonoBehaviour {
    /// <summary>
    /// Leaves blockXLast, blockYLast, blockWLast and blockHLast set in the shared statics, and
    /// SetCameraOffset in Draw.cs later reads usedX, usedY, usedXS and usedYS, which the normal
    /// camera path records here.
    /// </summary>
    static void DrawBlocks() {
        // These per-frame counters start at zero on every call; DrawEverything shows
        // numDrawTextureCalls in its debug overlay.
        numDrawBlockCalls = 0;
        numDrawTextureCalls = 0;
        numPortalTexLoaded = 0;

        // The language-picker pause screen draws no blocks unless its startup animation is
        // running.
        if (World.State == World.WS.Paused
        && PauseMenu.Menu == PauseMenu.M.LanguageStartup
        && !World.LanguageStartupAnim) {
            return;
        }

        // Text-grid styles only apply while playing or paused outside end zoom and screenshotting;
        // otherwise the normal drawing path below runs.
        if ((DrawStyle == DS.TUI || DrawStyle == DS.TUI_COLOR) && UseGridOrTUIDrawStyle()) {
            DrawTUI();
            return;
        }

        minDrawSize = Mathf.Min(screenWidth, screenHeight)*0.0005f;
        minDrawSizeParticles = Mathf.Min(screenWidth, screenHeight)*0.0005f;

        // -1 is the default for the moving-block depth limit; only one named level sets a real
        // cap.
        maxDepthMovingBlocks = -1;
        iii = false;


        if (World.currentLevelName == "3by3_fun_clone_heist") {
            minDrawSize = Mathf.Min(screenWidth, screenHeight)*0.013f;
            minDrawSizeParticles = Mathf.Min(screenWidth, screenHeight)*0.01f;
            maxDepthMovingBlocks = 2;
        }
        if (World.currentLevelName == "infenter_zone_v2") {
            minDrawSize = Mathf.Min(screenWidth, screenHeight)*0.009f;
        }
        if (World.currentLevelName == "iii") {
            minDrawSize = Mathf.Min(screenWidth, screenHeight)*0.003f;
            minDrawSizeParticles = Mathf.Min(screenWidth, screenHeight)*0.003f;
            iii = true;
        }
        // Only minDrawSize gets a floor of one pixel; minDrawSizeParticles keeps its raw value.
        minDrawSize = Mathf.Max(minDrawSize, 1f);


        // numLevelsUp is how many enclosing levels the camera climbs above the focus block before
        // drawing. Three is the default, and two hub areas use four.
        numLevelsUp = 3;
        if (World.InHub()) {
            var area = World.FindPlayerBlock().OuterLevel.hubAreaName;
            if (area == "Area_Reception"
            || area == "Area_MultiInfinite") {
                numLevelsUp = 4;
            }
        }

        // Pause, credits and the first half of the title zoom draw only the focus block's own
        // level, unless the quick-animation style is on.
        if (World.State == World.WS.Paused
        || World.State == World.WS.Credits
        || ((CameraMode == CM.Title) && (TitleT < 0.5f))
        ) {
            if (DrawStyle != DS.QUICK_ANIM) {
                numLevelsUp = 0;
            }
        }
        if (World.State == World.WS.FastTravel
        || World.State == World.WS.Gallery) {
            numLevelsUp = 0;
        }

        if (Controls.devShrinkScreenDown) {
            numLevelsUp = 0;
        }
        // Each later check overwrites numLevelsUp, so the order decides the result. These zoom
        // levels force four levels unless paused, even after earlier checks set zero.
        if (World.currentLevelName == "rescue"
        || World.currentLevelName == "zoom_out_anim"
        || World.currentLevelName == "zoom_in_anim") {
            if (World.State != World.WS.Paused) {
                numLevelsUp = 4;
            }
        }
        if (World.currentLevelName == "1by1_stack" && World.State == World.WS.Playing) {
            numLevelsUp = 10;
        }
        // From the sixteenth trailer-end flash onwards, only the focus level is drawn.
        if (World.trailerEnd && World.trailerEndFlashCount >= 16) {
            numLevelsUp = 0;
        }


        // The grid style tiles every level returned by ComputeTUILevels across 95% of the screen
        // and skips the camera logic entirely.
        if ((DrawStyle == DS.GRID) && UseGridOrTUIDrawStyle()) {
            var tuiLevels = ComputeTUILevels();

            var tuiW = screenWidth*0.95f;
            var tuiH = screenHeight*0.95f;
            var tuiX = screenWidth*0.5f;
            var tuiY = screenHeight*0.5f;
            if (Controls.devShrinkScreenDown) {
                tuiW = screenHeight*focusFractNormal;
                tuiH = screenHeight*focusFractNormal;
            }

            var gridMaxBlockSize = -1f;
            var gridMaxCols = 0;
            var gridMaxRows = 0;
            // Tries every column count and keeps the one giving the largest square cell. For 5
            // levels in a 950x570 area: c=2 gives min(475,190)=190, c=3 gives min(316.7,285)=285
            // and c=4 gives 237.5. So 3 columns by 2 rows wins. Ties keep the smaller column count
            // because the test is strictly greater.
            for (var c = 1; c <= tuiLevels.Count; c += 1) {
                var r = (int)Mathf.Ceil((float)tuiLevels.Count/(float)c);
                var bs = Mathf.Min(tuiW/c, tuiH/r);
                if (bs > gridMaxBlockSize) {
                    gridMaxBlockSize = bs;
                    gridMaxCols = c;
                    gridMaxRows = r;
                }
            }
            var gridBlockSize = gridMaxBlockSize;
            var gridBlockSizeY = gridMaxBlockSize;
            // Shifts the grid so it sits centred in the area. With three 285-pixel cells in 950
            // pixels, the 95 spare pixels are split to 47.5 on each side.
            tuiX += (tuiW - gridBlockSize*gridMaxCols)/2;
            tuiY += (tuiH - gridBlockSizeY*gridMaxRows)/2;

            var columnNum = 0;
            var rowNum = 0;
            foreach (var level in tuiLevels) {
                // Each level's exit block fills 80% of its cell, which leaves a margin. The ticket
                // is clamped to its own bounds so nothing spills into neighbouring cells.
                var ticket = new DrawTicket {
                    type = DrawTicketType.BlockBacking,
                    block = level.GetExitBlock(),
                    x = tuiX - tuiW/2 + columnNum*gridBlockSize + gridBlockSize/2,
                    y = tuiY - tuiH/2 + rowNum*gridBlockSizeY + gridBlockSizeY/2,
                    width = gridBlockSize*0.8f,
                    height = gridBlockSizeY*0.8f,
                    staticWidth = gridBlockSize*0.8f,
                    staticHeight = gridBlockSizeY*0.8f,
                    flipH = false,
                    depth = 0,
                    parents = new Block[0],
                };
                ClampTicketSelfBounds(ref ticket);

                qStill.Enqueue(ticket);
                // Drains the ticket queue and clears the global clamp after each ticket, so one
                // ticket's clip rectangle never carries over to the next.
                while ((ticket = Dequeue()) != null) {
                    ProcessTicket(ticket);
                    DisableClamp();
                }

                columnNum += 1;
                if (columnNum == gridMaxCols) {
                    columnNum = 0;
                    rowNum += 1;
                }
            }

            // While paused, the grid is dimmed with a 32% black layer under the pause menu drawn
            // later.
            if (World.State == World.WS.Paused) {
                SetDrawRect(0, 0, screenWidth, screenHeight);
                DrawTexture(instance.FullWhiteTex, new Color(0, 0, 0, 0.32f));
            }

            return;
        }


        // Clone-entry cases use this to show the entered clone in the first half of a move and the
        // level's exit block in the second half.
        bool firstHalfOfAnim = AnimT/AnimLength < 0.5f;
        var playerBlock = World.FindPlayerBlock();
        var focusedOnNewBlock = false;
        // FocusBlock is chosen by strict priority: trailer player, screenshot index, inspected
        // block, perpetual zoom, title, marked block, multiplayer, quick animation, credits, a
        // just-entered clone, and finally the player's level.
        if (World.trailerEndPlayer) {
            FocusBlock = playerBlock;
        } else if (World.ScreenshottingBlocks && World.WalkLevelsInited
        && World.ScreenshottingBlocksIndex < World.blocks.Count && World.ScreenshottingBlocksIndex >= 0) {
            FocusBlock = World.blocks[World.ScreenshottingBlocksIndex];
        } else if (World.InspectBlock != null) {
            FocusBlock = World.InspectBlock;
        } else if (CameraMode == CM.PerpetualZoomOut) {
            FocusBlock = ZoomOutAnimFocusBlock;
        } else if (CameraMode == CM.Title) {
            FocusBlock = playerBlock.OuterLevel.GetExitBlock();
        } else if (CameraMode == CM.SpecificBlock) {
            // Focuses the first block whose SpecialEffect is 1. If there is none, FocusBlock stays
            // null and the frame is abandoned below.
            FocusBlock = null;
            for (var b = 0; b < World.blocks.Count; b += 1) {
                var block = World.blocks[b];
                if (block.SpecialEffect == 1) {
                    FocusBlock = block;
                    break;
                }
            }
        } else if (World.MultiplePlayers()) {
            FocusBlock = MultiplePlayerFocusBlock;
        } else if ((DrawStyle == DS.QUICK_ANIM) && !Controls.devShrinkScreenDown) {
            FocusBlock = playerBlock;
        } else if (World.State == World.WS.Credits && !World.CreditsFromPause) {
            FocusBlock = ZoomOutAnimFocusBlock;

        } else if (World.AnyBlockMoving
        && CameraMovedThisTurn
        && !Prefs.InstantZoom
        && playerBlock.justEnteredArray != null
        && playerBlock.justEnteredArray.Length > 0
        && playerBlock.justEnteredArray[0].SubLevel == playerBlock.OuterLevel
        && playerBlock.justEnteredArray[0] != playerBlock.justEnteredArray[0].SubLevel.GetExitBlock()
        ) {
            // The player has just entered a block that is not its level's exit block. That marks a
            // clone entry, which later draws a fading ticket of the clone over the normal view.
            focusedOnNewBlock = true;
            if (firstHalfOfAnim && World.State == World.WS.Playing) {
                FocusBlock = playerBlock.justEnteredArray[0];
            } else {
                FocusBlock = playerBlock.OuterLevel.GetExitBlock();
            }

        } else {
            FocusBlock = playerBlock.OuterLevel.GetExitBlock();
        }
        // Every path below dereferences FocusBlock, so a null focus skips the rest of the frame
        // after a warning.
        if (FocusBlock == null) {
            Debug.LogWarning("FocusBlock is null");
            return;
        }


        // myFocusFractNormal is the fraction of the shorter screen side that the focus block fills
        // at rest.
        float myFocusFractNormal = focusFractNormal;
        if (World.currentLevelName == "static_focus_block" && !World.ScreenshottingBlocks) {
            myFocusFractNormal = 0.6f;
        }
        if (DrawStyle == DS.QUICK_ANIM && !Controls.devShrinkScreenDown) {
            myFocusFractNormal = focusFractQuickAnim;
        }

        // blockSize is the resting focus-block size in pixels, for example 1080*fraction on a
        // 1920x1080 screen. The dev flags replace it with fixed sizes.
        double blockSize = Mathf.Min(screenWidth, screenHeight)*myFocusFractNormal;
        if (Controls.devAchShrink) {
            blockSize = 256;
        }
        if (Controls.devAchFocus) {
            blockSize = 256*FocusBlock.SubLevel.width;
        }

        // t is the camera animation progress from 0 to 1. It is 0 when no camera move is running
        // and 1 with instant zoom, and it drives the clone fade at the end.
        float t = AnimT/AnimLength;
        if (!cameraMoving) {
            t = 0;
        }
        if (Prefs.InstantZoom) {
            t = 1;
        }
        // titleAlpha stays 0 unless the trailer, credits or title branch sets it; any positive
        // value draws the title texture later.
        float titleAlpha = 0;
        if (World.trailerEnd) {
            var delayTime = World.trailerEndFlashSpacing*16;
            var moveTime = World.trailerEndFlashSpacing*7;
            // The move starts after sixteen flash spacings and lasts seven. trailerT is clamped to
            // 0..1 and eased, so the block shrinks and slides smoothly.
            var trailerT = (World.trailerEndT - delayTime)/moveTime;
            if (trailerT > 1) {
                trailerT = 1;
            }
            if (trailerT < 0) {
                trailerT = 0;
            }
            trailerT = Util.QuadInOut(trailerT);

            var trailerFocusFractEnd = 0.22f;
            // Size lerps from the normal fraction to 0.22 of the shorter side. The offset is
            // measured in units of the final block size: 1.19 sizes right and 0.52 up from the
            // centre at the end.
            float trailerFocusFract = Mathf.Lerp(focusFractNormal, trailerFocusFractEnd, trailerT);
            var trailerBlockSize = Mathf.Min(screenWidth, screenHeight)*trailerFocusFract;
            blockWLast = blockHLast = trailerBlockSize;
            float trailerOffsetX = 1.19f;
            float trailerOffsetY = -0.52f;
            trailerOffsetX = Mathf.Lerp(0, trailerOffsetX, trailerT);
            trailerOffsetY = Mathf.Lerp(0, trailerOffsetY, trailerT);
            blockXLast = screenWidth/2 + trailerOffsetX*Mathf.Min(screenWidth, screenHeight)*trailerFocusFractEnd;
            blockYLast = screenHeight/2 + trailerOffsetY*Mathf.Min(screenWidth, screenHeight)*trailerFocusFractEnd;

            // The unclamped progress drives the fade. At progress 0.4 the alpha is (0.9-0.9)*0.5 =
            // 0, and at progress 1 it is (2.25-0.9)*0.5 = 0.675, capped to 0.5.
            titleAlpha = (((World.trailerEndT - delayTime)/moveTime)*galleryOffset - 0.9f)*0.5f;
            if (titleAlpha > 0.5f) {
                titleAlpha = 0.5f;
            }

        } else if (World.State == World.WS.Credits) {
            // Credits run in two phases. First the block shrinks and slides aside over scrollTime,
            // which is shorter when opened from pause. Then block and text scroll together.
            float scrollTime = shrinkDurationCredits;
            float zoomTime = 0;
            if (World.CreditsFromPause) {
                scrollTime = shrinkDurationCreditsPause;
                zoomTime = 0;
            }
            float creditsFocusFractNormal = 0.15f;
            var fontSize = PauseMenuFontSize();
            if (creditsT < scrollTime + zoomTime) {
                float creditsAnim = creditsT/scrollTime;
                if (creditsAnim > 1) {
                    creditsAnim = 1;
                }
                // Easing twice with QuadOut makes the shrink start fast and settle slowly.
                creditsAnim = Util.QuadOut(creditsAnim);
                creditsAnim = Util.QuadOut(creditsAnim);
                // From pause the size starts at the pause fraction; otherwise it starts from the
                // normal fraction, so there is no jump either way.
                float creditsFocusFract = Mathf.Lerp(GetFocusFractPause(), creditsFocusFractNormal, creditsAnim);
                if (!World.CreditsFromPause) {
                    creditsFocusFract = Mathf.Lerp(myFocusFractNormal, creditsFocusFractNormal, creditsAnim);
                }
                var creditsBlockSize = Mathf.Min(screenWidth, screenHeight)*creditsFocusFract;
                blockWLast = blockHLast = creditsBlockSize;
                float creditsOffsetX = 1.19f;
                float creditsOffsetY = 0.00f + 0.30f;
                creditsOffsetX = Mathf.Lerp(0, creditsOffsetX, creditsAnim);
                creditsOffsetY = Mathf.Lerp(0, creditsOffsetY, creditsAnim);
                blockXLast = screenWidth/2 + creditsOffsetX*Mathf.Min(screenWidth, screenHeight)*creditsFocusFractNormal;
                blockYLast = screenHeight/2 + creditsOffsetY*Mathf.Min(screenWidth, screenHeight)*creditsFocusFractNormal;

                titleAlpha = ((creditsT/scrollTime)*galleryOffset - 0.9f)*0.5f;
                if (titleAlpha > 0.5f) {
                    titleAlpha = 0.5f;
                }

            } else {
                // The scroll eases in over the first second: below delayTime it is s*s/2,
                // afterwards s-0.5. At s=1 both give 0.5 with slope 1, so position and speed are
                // continuous.
                float scrollAnimT = creditsT - scrollTime - zoomTime;
                float delayTime = 1f;
                if (scrollAnimT < delayTime) {
                    scrollAnimT = (scrollAnimT*scrollAnimT)/(delayTime*2);
                } else {
                    scrollAnimT -= delayTime*0.5f;
                }

                var creditsBlockSize = Mathf.Min(screenWidth, screenHeight)*creditsFocusFractNormal;
                blockWLast = blockHLast = creditsBlockSize;
                blockXLast = screenWidth/2 + 1.19f*creditsBlockSize;
                // Scrolling moves the block up by scrollAnimT*fontSize*2.25 pixels. The credits
                // text is placed relative to blockYLast, so both move together.
                blockYLast = screenHeight/2 + 0.30f*creditsBlockSize - scrollAnimT*fontSize*galleryOffset;
                titleAlpha = 0.5f;
            }
            // creditsTop estimates the text height from its line count; once the block passes
            // above -creditsTop, the credits have scrolled off.
            float creditsTop = screenHeight*0.36f + creditsLines*fontSize*1.5f;
            // The loop body always runs at most once and breaks. From pause it asks World to leave
            // credits; otherwise it starts the post-credits fade only the first time.
            while (blockYLast < -creditsTop) {
                if (World.CreditsFromPause) {
                    World.ShouldExitCreditsFromPauseWrap = true;
                    break;
                }
                if (World.PostCreditsFading) {
                    break;
                }
                World.PostCreditsFading = true;
                World.PostCreditsFadeT = 0;
                break;
            }

            var textColor = Color.white;
            // The text top is 53% of the screen height below the block's centre, and the rectangle
            // is ten screens tall so long credits are not cut.
            var textOffset = blockYLast + screenHeight*0.53f;
            SetDrawRect(0, textOffset, screenWidth, screenHeight*10);
            DrawText(creditsString, textColor, TextAnchor.UpperCenter, fontSize, SquareFont.Main);

        } else if (CameraMode == CM.Title && TitleT < 1) {
            float titleAnim = Util.QuadInOut(TitleT);
            // The scale is 1/Lerp(5,1,a): one fifth of full size at a=0, 1/3 at a=0.5 and full
            // size at a=1. The horizontal offset slides from 1.19 to 0 in step.
            float titleSizeScaleX = 1/Mathf.Lerp(5f, 1f, titleAnim);
            float titleSizeScaleY = 1/Mathf.Lerp(5f, 1f, titleAnim);
            float titleOffsetX = Mathf.Lerp(1.19f, 0f, titleAnim);
            float titleOffsetY = Mathf.Lerp(-0.1f, 0f, titleAnim);
            if (Controls.devTitleSuppressEnter) {
                titleSizeScaleX *= 1.5f;
                titleSizeScaleY *= 1.5f;
            }

            blockXLast = screenWidth/2 + titleOffsetX * blockSize * titleSizeScaleX;
            blockYLast = screenHeight/2 + titleOffsetY * blockSize * titleSizeScaleY;
            blockWLast = blockSize * titleSizeScaleX;
            blockHLast = blockSize * titleSizeScaleY;
            if (!Controls.devShrinkScreenDown && TitleT < 1) {
                // With no save, alpha is min(0.5, 0.8-TitleT), which holds 0.5 until TitleT=0.3
                // and reaches zero at 0.8. With a save it shows at 0.5 for the first half and then
                // cuts to 0.
                titleAlpha = Mathf.Min(0.5f, Mathf.Lerp(0.8f, -0.2f, TitleT));
                if (!SaveFile.IsEmpty(SaveFile.Current)) {
                    if (TitleT < 0.5f) {
                        titleAlpha = 0.5f;
                    } else {
                        titleAlpha = 0;
                    }
                }
            }

            // A pause over the title pushes the block left by up to 15% of the shorter side, using
            // a triple-eased zoomT, plus the controls-panel offset.
            if (World.State == World.WS.Paused && !World.LanguageStartupAnim) {
                var offsetAmount = Mathf.Min(screenWidth, screenHeight)*0.15f;
                var zoomT = PauseMenu.zoomT;
                zoomT = Util.QuadOut(zoomT);
                zoomT = Util.QuadOut(zoomT);
                zoomT = Util.QuadOut(zoomT);
                blockXLast -= Mathf.Lerp(0, offsetAmount, zoomT);
                blockXLast += PauseMenu.GetControlsOffset();

            }
            blockYLast += PauseMenu.GetLanguageStartupOffset(false);

        } else {
            // The pause zoom also runs in reverse while unpausing during play. It is skipped for
            // perpetual zoom, which handles pause itself, and for quick animation.
            if ((World.State == World.WS.Paused || (cameraUnpause && World.State == World.WS.Playing))
            && CameraMode != CM.PerpetualZoomOut && DrawStyle != DS.QUICK_ANIM) {
                var zoomT = PauseMenu.zoomT;
                zoomT = Util.QuadOut(zoomT);
                zoomT = Util.QuadOut(zoomT);
                zoomT = Util.QuadOut(zoomT);
                if (cameraUnpause) {
                    // When unpausing, the eased value is flipped so the block grows back toward
                    // its normal size as zoomT rises.
                    zoomT = 1 - zoomT;
                }
                cameraUnpauseLastY = zoomT;
                float focus = Mathf.Lerp(myFocusFractNormal, GetFocusFractPause(), zoomT);

                var pauseBlockSize = Mathf.Min(screenWidth, screenHeight)*focus;
                blockWLast = blockHLast = pauseBlockSize;
                // CamZoomFactor from the focused level scales the paused size, as it scales the
                // base size in the normal path.
                blockWLast = blockWLast*FocusBlock.SubLevel.CamZoomFactor;
                blockHLast = blockHLast*FocusBlock.SubLevel.CamZoomFactor;
                blockXLast = screenWidth/2;
                blockYLast = screenHeight/2;
                blockXLast += PauseMenu.GetControlsOffset();
                // On portrait mobile screens the paused block slides toward 30% of the width
                // instead of staying centred.
                if (World.OnMobilePlatform() && !Controls.devShrinkScreenDown && screenWidth <= screenHeight) {
                    blockXLast = Mathf.Lerp(screenWidth/2, screenWidth*0.3f, zoomT);
                }
            } else if (CameraMode == CM.PerpetualZoomOut) {
                // T is one zoom step: 11 seconds normally and 3.25 during the end zoom. Update
                // uses the same values to wrap ZoomOutAnimT.
                float T = 11;
                if (World.EndZoom) {
                    T = 3.25f;
                }

                float animT = ZoomOutAnimT/T;
                // scaleOff = start^(1-animT) eases the size from the start scale to 1 at a
                // constant ratio per second. For start 4 and animT 0.5, scaleOff is 2 and off is
                // (4/2-1)/3 = 1/3, so the offset has moved a third of the way to centre.
                float scaleOff = Mathf.Pow(drawOffsetXScaleStart, -animT+1);
                float scaleOffY = Mathf.Pow(drawOffsetYScaleStart, -animT+1);
                float off = (((drawOffsetXScaleStart/scaleOff) - 1)/(drawOffsetXScaleStart - 1));
                float animX = Mathf.Lerp(drawOffsetXStart, 0, off);
                float animY = Mathf.Lerp(drawOffsetYStart, 0, off);

                if (!World.EndZoom) {
                    if (PerpetualZoomIn) {
                        blockSize *= 0.1f;
                    } else {
                        blockSize *= 0.1f;
                    }
                }
                blockWLast = blockSize * scaleOff;
                blockHLast = blockSize * scaleOffY;
                blockXLast = screenWidth/2 + animX * blockWLast;
                blockYLast = screenHeight/2 + animY * blockHLast;

                // When paused mid-zoom, the rectangle is eased toward the centre. Each side moves
                // in reciprocal space toward the pause size, and only if it is currently larger.
                if (World.State == World.WS.Paused) {
                    if (PerpetualZoomIn) {
                        GoOutOneLevel(FocusBlock, ref blockXLast, ref blockYLast, ref blockWLast, ref blockHLast, ref FlipH);
                    }



                    var zoomT = PauseMenu.zoomT;
                    zoomT = Util.QuadOut(zoomT);
                    zoomT = Util.QuadOut(zoomT);
                    zoomT = Util.QuadOut(zoomT);
                    float focus = Mathf.Lerp(myFocusFractNormal, GetFocusFractPause(), zoomT);
                    var bottomSize = Mathf.Min(screenWidth, screenHeight)*focus;
                    if (blockWLast > bottomSize) {
                        blockWLast = 1f/Mathf.Lerp(1f/(float)blockWLast, 1/bottomSize, zoomT);
                    }
                    if (blockHLast > bottomSize) {
                        blockHLast = 1f/Mathf.Lerp(1f/(float)blockHLast, 1/bottomSize, zoomT);
                    }
                    blockXLast = Mathf.Lerp((float)blockXLast, screenWidth/2, zoomT);
                    blockYLast = Mathf.Lerp((float)blockYLast, screenHeight/2, zoomT);
                }
            } else {
                // myT is the progress from the stored offset newX/newY back to centre. Gradual
                // mode pins it at 0 so the offset stays, and quick animation decays it in Update
                // instead.
                var myT = newCamT;
                if (CameraMode == CM.Pop) {
                    myT = newCamT;
                } else if (CameraMode == CM.Gradual && !Controls.devShrinkScreenDown) {
                    myT = 0;
                }
                if (Prefs.InstantZoom) {
                    myT = 1;
                }

                float startX = 0, startY = 0;
                float baseXScale = 1, baseYScale = 1;
                if (!World.ScreenshottingBlocks) {
                    baseXScale *= FocusBlock.SubLevel.CamZoomFactor;
                    baseYScale *= FocusBlock.SubLevel.CamZoomFactor;
                }
                // The scale is interpolated in reciprocal space. For newXS=2, base 1 and myT=0.5
                // the result is 1/Lerp(0.5,1,0.5) = 1/0.75 ≈ 1.33, not 1.5.
                var xScale = 1/Mathf.Lerp(1/newXS, 1/baseXScale, myT);
                var yScale = 1/Mathf.Lerp(1/newYS, 1/baseYScale, myT);
                var x = Mathf.Lerp(newX, startX, myT);
                var y = Mathf.Lerp(newY, startY, myT);
                // A horizontally flipped view mirrors the offset so the camera moves the matching
                // way on screen.
                if (FlipH) {
                    x *= -1;
                }
                // The gallery slides the block left by galleryOffset block widths to make room for
                // images on the right.
                if (World.State == World.WS.Gallery) {
                    float galT = Gallery.galleryT;
                    galT = Util.SmoothStep(galT);
                    x = Mathf.Lerp(x, -galleryOffset, galT);
                }

                // Offsets are in units of the block's own size, so x=0.5 puts the block's centre
                // half a block width right of the screen centre.
                blockWLast = blockSize * xScale;
                blockHLast = blockSize * yScale;
                blockXLast = screenWidth/2 + x * blockWLast;
                blockYLast = screenHeight/2 + y * blockHLast;
                // This dev mode centres one chosen cell of the focused level instead of the whole
                // block.
                if (Controls.devAchFocus) {
                    blockXLast = screenWidth/2 + ((FocusBlock.SubLevel.width/2 - Controls.devAchFocusX) * blockWLast)/(float)FocusBlock.SubLevel.width;
                    blockYLast = screenHeight/2 + ((FocusBlock.SubLevel.height/2 - Controls.devAchFocusY) * blockHLast)/(float)FocusBlock.SubLevel.height;
                }

                // These record the current camera relative to the base zoom. SetCameraOffset and
                // QuickAnimCamOff compose the next move onto them, so a new move starts from where
                // the camera is now.
                usedXS = xScale/baseXScale;
                usedYS = yScale/baseYScale;
                usedX = x*baseXScale;
                usedY = y*baseYScale;

            }
        }

        // Quick animation multiplies in the focus block's own draw scale after every camera case.
        if (DrawStyle == DS.QUICK_ANIM) {
            blockWLast = blockWLast*FocusBlock.DrawXScale;
            blockHLast = blockHLast*FocusBlock.DrawYScale;
        }


        // The climb below changes these locals, while blockXLast and the related values keep the
        // focus block's own rectangle for the next frame.
        var blockX = blockXLast;
        var blockY = blockYLast;
        var blockW = blockWLast;
        var blockH = blockHLast;
        var myFlipH = FlipH;
        // An inspected block can be shown mirrored independently of the camera's flip.
        if (World.InspectBlock != null && World.InspectFlipH) {
            myFlipH = !myFlipH;
        }

        // These hold the focus block's rectangle before any climb. Exit previews start their own
        // climb here and clip against its edges.
        var firstTicketExitBlockX = blockX;
        var firstTicketExitBlockY = blockY;
        var firstTicketExitBlockW = blockW;
        var firstTicketExitBlockH = blockH;
        var firstTicketExitBlockFlipH = myFlipH;

        DrawTicket cloneFadeTicket = null;
        // The clone's ticket uses the focus rectangle, so it is drawn at the size and place the
        // camera centres on.
        if (focusedOnNewBlock) {
            cloneFadeTicket = new DrawTicket {
                type = DrawTicketType.BlockBacking,
                block = playerBlock.justEnteredArray[0],
                x = blockX,
                y = blockY,
                width = blockW,
                height = blockH,
                flipH = myFlipH,
                depth = 0,
                parents = new Block[0],
                cloneFade = true,
            };
        }

        // The title replaces any clone ticket with the focus block itself; this ticket has no
        // cloneFade flag.
        if (CameraMode == CM.Title) {
            cloneFadeTicket = new DrawTicket {
                type = DrawTicketType.BlockBacking,
                block = FocusBlock,
                x = blockX,
                y = blockY,
                width = blockW,
                height = blockH,
                flipH = myFlipH,
                depth = 0,
                parents = new Block[0],
            };
        }

        // Each step records the current block, moves the rectangle outward with GoOutOneLevel and
        // lowers depth by one. Then it picks which block in the outer level stands for the one
        // just left. The loop ends early at a level with no outer level, or at the intro area
        // during end zoom.
        var currentBlock = FocusBlock;
        int depth = 0;
        var traversalBlocks = new List<Block>();
        for (var levelsUp = 0; levelsUp < numLevelsUp; levelsUp += 1) {
            var oldLevelObject = currentBlock.OuterLevel;
            if (oldLevelObject == null) {
                break;
            }
            if (World.EndZoom && currentBlock.SubLevel.hubAreaName == "Area_Intro") {
                break;
            }
            traversalBlocks.Add(currentBlock);
            GoOutOneLevel(currentBlock, ref blockX, ref blockY, ref blockW, ref blockH, ref myFlipH);
            depth -= 1;
            bool foundCloneFade = false;
            // A block recorded at step i entered its clones in order, so the entry for the current
            // step is levelsUp-i places into its justEnteredArray.
            for (var i = 0; i < traversalBlocks.Count; i += 1) {
                var prevBlock = traversalBlocks[i];
                if (prevBlock.justEnteredArray != null
                && prevBlock.justEnteredArray.Length > levelsUp - i
                && prevBlock.justEnteredArray[levelsUp - i].SubLevel == oldLevelObject
                && prevBlock.justEnteredArray[levelsUp - i] != prevBlock.justEnteredArray[levelsUp - i].SubLevel.GetExitBlock()
                ) {
                    // In the first half of a move the climb passes through the entered clone; in
                    // the second half it uses the outer level's exit block, matching the focus
                    // choice.
                    if (firstHalfOfAnim) {
                        currentBlock = prevBlock.justEnteredArray[levelsUp - i];
                    } else {
                        currentBlock = oldLevelObject.GetExitBlock();
                    }
                    foundCloneFade = true;
                    // Only the first clone found creates the fade ticket; deeper matches still
                    // steer the climb but add no ticket.
                    if (cloneFadeTicket == null) {
                        cloneFadeTicket = new DrawTicket {
                            type = DrawTicketType.BlockBacking,
                            block = prevBlock.justEnteredArray[levelsUp - i],
                            x = blockX,
                            y = blockY,
                            width = blockW,
                            height = blockH,
                            flipH = myFlipH,
                            depth = depth,
                            parents = new Block[0],
                            cloneFade = true,
                        };
                    }
                }
            }
            // When no recorded block matched, the player's own entry chain is checked one step
            // further in. The player's index 0 was already used for focus selection.
            if (!foundCloneFade) {
                if (World.AnyBlockMoving
                && CameraMovedThisTurn
                && !Prefs.InstantZoom
                && playerBlock.justEnteredArray != null
                && playerBlock.justEnteredArray.Length > (levelsUp+1)
                && playerBlock.justEnteredArray[levelsUp+1].SubLevel == oldLevelObject
                && playerBlock.justEnteredArray[levelsUp+1] != playerBlock.justEnteredArray[levelsUp+1].SubLevel.GetExitBlock()
                ) {
                    if (firstHalfOfAnim) {
                        currentBlock = playerBlock.justEnteredArray[levelsUp+1];
                    } else {
                        currentBlock = oldLevelObject.GetExitBlock();
                    }
                    if (cloneFadeTicket == null) {
                        cloneFadeTicket = new DrawTicket {
                            type = DrawTicketType.BlockBacking,
                            block = playerBlock.justEnteredArray[levelsUp+1],
                            x = blockX,
                            y = blockY,
                            width = blockW,
                            height = blockH,
                            flipH = myFlipH,
                            depth = depth,
                            parents = new Block[0],
                            cloneFade = true,
                        };
                    }
                } else {
                    currentBlock = oldLevelObject.GetExitBlock();
                }
            }
        }
        // The clone fade only plays during a running move in the Playing state without instant
        // zoom, or on the title screen when a save exists.
        bool cloneFading = cloneFadeTicket != null
            && (World.AnyBlockMoving || (CameraMode == CM.Title && !SaveFile.IsEmpty(SaveFile.Current)))
            && World.State == World.WS.Playing
            && !Prefs.InstantZoom;

        if (World.State != World.WS.Paused && World.State != World.WS.Credits) {
            // Previews draw when no clone fade runs or when it is past its midpoint, and never in
            // paused, credits or quick-animation views.
            if (!cloneFading || t >= 0.5f) {
            if (DrawStyle != DS.QUICK_ANIM) {
            foreach (var p in infExitPreviews) {
            DrawTicket ticket;
            // Each preview climbs from the focus rectangle along its own exitBlocks chain. After
            // the chain ends it climbs through plain exit blocks, for up to numLevelsUp levels.
            var block = p.exitBlocks[0];
            var lastBlockXLast = firstTicketExitBlockX;
            var lastBlockYLast = firstTicketExitBlockY;
            var lastBlockWLast = firstTicketExitBlockW;
            var lastBlockHLast = firstTicketExitBlockH;
            var lastFlipH = firstTicketExitBlockFlipH;
            int lastDepth = 0;
            for (var levelsUp = 0; levelsUp < numLevelsUp; levelsUp += 1) {
                var oldLevelObject = block.OuterLevel;
                if (oldLevelObject == null) {
                    break;
                }
                GoOutOneLevel(block, ref lastBlockXLast, ref lastBlockYLast, ref lastBlockWLast, ref lastBlockHLast, ref lastFlipH);
                // Element levelsUp+1 of exitBlocks should belong to the level just climbed into;
                // if it does not, a warning is logged and the climb still uses it.
                if (levelsUp < p.exitBlocks.Count - 1) {
                    Block innerBlock = p.exitBlocks[levelsUp+1];
                    if (oldLevelObject != innerBlock.SubLevel) {
                        Debug.LogWarning("Inf exit preview outward traversal SubLevels didn't match. This should not happen.");
                    }
                    block = innerBlock;
                } else {
                    block = oldLevelObject.GetExitBlock();
                }
                lastDepth -= 1;
            }
            ticket = new DrawTicket {
                type = DrawTicketType.BlockBacking,
                block = block,
                x = lastBlockXLast,
                y = lastBlockYLast,
                width = lastBlockWLast,
                height = lastBlockHLast,
                flipH = lastFlipH,
                depth = lastDepth,
                parents = new Block[0],
            };
            // The preview is clipped to the screen band beyond the focus block on its side. For
            // dy=1 that is the band from the screen's y=0 edge to the focus block's lower y edge.
            // Horizontal sides use flipSign so a flipped view picks the mirrored side.
            float flipSign = firstTicketExitBlockFlipH ? -1 : 1;
            if (p.dy == 1) {
                ClampTicketMinMax(ref ticket, 0, 0, screenWidth, blockY - blockH/2);
            } else if (p.dy == -1) {
                ClampTicketMinMax(ref ticket, 0, blockY + blockH/2, screenWidth, screenHeight);
            } else if (p.dx*flipSign == -1) {
                ClampTicketMinMax(ref ticket, 0, 0, blockX - blockW/2, screenHeight);
            } else if (p.dx*flipSign == 1) {
                ClampTicketMinMax(ref ticket, blockX + blockW/2, 0, screenWidth, screenHeight);
            }
            qStill.Enqueue(ticket);

            DrawTicket queued;
            while ((queued = Dequeue()) != null) {
                ProcessTicket(queued);
                DisableClamp();
            }

            // Darkens the clipped band with 20% black so the preview looks dimmer than the live
            // level.
            SetDrawRect(ticket.clampX, ticket.clampY, ticket.clampWidth, ticket.clampHeight);
            DrawTexture(instance.FullWhiteTex, new Color(0, 0, 0, 0.2f));
            }}
            }
        }
        

        // The main level is hidden once a break or show transition is past its midpoint, or in the
        // show menu, because those screens draw their own content.
        if ((World.State != World.WS.Break && !PauseMenu.InBreakMenu()) || !(Break.transitionT > 0.5f)) {
        if ((World.State != World.WS.Show || !(showTransitionT > 0.5f))) {
        if (!PauseMenu.InShowMenu()) {
            var ticket = new DrawTicket {
                type = DrawTicketType.BlockBacking,
                block = currentBlock,
                x = blockX,
                y = blockY,
                width = blockW,
                height = blockH,
                staticWidth = blockW,
                staticHeight = blockH,
                flipH = myFlipH,
                depth = depth,
                parents = new Block[0],
            };
            // In pause, credits and break the focus level is clipped to its own rectangle, so
            // content outside it is not drawn.
            if (World.State == World.WS.Paused || World.State == World.WS.Credits || World.State == World.WS.Break) {
                ClampTicketSelfBounds(ref ticket);
            }
            qStill.Enqueue(ticket);

            while ((ticket = Dequeue()) != null) {
                ProcessTicket(ticket);
                DisableClamp();
            }
        }
        }}


        if (World.State == World.WS.Gallery) {
            var pauseMenuX = blockX + blockW*galleryOffset;
            // At most five gallery entries around the current index are drawn, and indexes outside
            // the image array are skipped.
            for (var i = -2; i <= 2; i += 1) {
                if (Gallery.index + i >= 0 && Gallery.index + i < Gallery.images.Length) {
                    var galleryImage = Gallery.images[Gallery.index + i];
                    var showTop = blockY - blockH*0.05f;
                    // Entries are one screen height apart, and indexOffset scrolls them smoothly
                    // between indexes.
                    var galleryY = showTop - (Gallery.indexOffset - i)*screenHeight;
                    var imageWidth = Mathf.Min(screenWidth, screenHeight)*0.7f;
                    var imageHeight = imageWidth;
                    // An index of -1 means a text-only entry; otherwise the image keeps its aspect
                    // ratio at a fixed height.
                    if (galleryImage.index != -1) {
                        var imageTex = instance.GalleryTex[galleryImage.index];
                        var actualImageWidth = imageHeight*imageTex.width/imageTex.height;
                        SetDrawRect(pauseMenuX - actualImageWidth/2, galleryY - imageHeight/2, actualImageWidth, imageHeight);
                        DrawTexture(imageTex, neutralColor);
                    }

                    var descriptionTop = galleryY + imageHeight/2;
                    var descriptionWidth = Mathf.Min(screenWidth, screenHeight);
                    var descriptionHeight = screenHeight - (showTop + imageHeight/2);
                    SetDrawRect(pauseMenuX - descriptionWidth/2, descriptionTop, descriptionWidth, descriptionHeight);
                    var fontSize = PauseMenuFontSize();
                    DrawText(Localization.Localize(galleryImage.description, ""), Color.white, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);
                }
            }

            var arrowX = pauseMenuX + screenWidth*0.4f;
            var arrowY = (double)(screenHeight/2);
            var arrowWidth = Mathf.Min(screenWidth, screenHeight)*0.07f;
            var arrowHeight = arrowWidth;
            // The arrows bob between 7.5% and 9% of the shorter side away from centre, and each
            // shows only if there is an entry in its direction.
            var arrowAnim = Util.QuadOscillate(Time.time*0.5f);
            double arrowYOffset = Mathf.Lerp(0.075f, 0.090f, arrowAnim)*Mathf.Min(screenWidth, screenHeight);

            if (Gallery.index > 0) {
                SetDrawRect(arrowX - arrowWidth/2, arrowY - arrowYOffset - arrowHeight/2, arrowWidth, arrowHeight);
                DrawTexture(instance.UpArrow, neutralColor);
            }
            if (Gallery.index < Gallery.images.Length - 1) {
                SetDrawRect(arrowX - arrowWidth/2, arrowY + arrowYOffset - arrowHeight/2, arrowWidth, arrowHeight);
                DrawTexture(instance.DownArrow, neutralColor);
            }
        }
        ShowDraw();

        if (World.State == World.WS.FastTravel) {
            var block = World.FindPlayerBlock();
            // The automap block eases from the rectangle FastTravel recorded to a small square at
            // a quarter of the free width left of the focus block.
            var automapX = (screenWidth - blockW)/4;
            double automapY = screenHeight/2;
            var automapW = Mathf.Min(screenWidth, screenHeight)*0.07;
            var automapH = Mathf.Min(screenWidth, screenHeight)*0.07;
            var animT = FastTravel.moveT;
            animT = Util.SmoothStep(animT);
            automapX = Mathf.Lerp(FastTravel.blockXFrom, (float)automapX, animT);
            automapY = Mathf.Lerp(FastTravel.blockYFrom, (float)automapY, animT);
            automapW = Mathf.Lerp(FastTravel.blockWFrom, (float)automapW, animT);
            automapH = Mathf.Lerp(FastTravel.blockHFrom, (float)automapH, animT);

            DrawTicket ticket = new DrawTicket {
                type = DrawTicketType.BlockBacking,
                block = block,
                x = automapX,
                y = automapY,
                width = automapW,
                height = automapH,
                flipH = false,
                depth = depth,
                parents = new Block[0],
            };
            ClampTicketSelfBounds(ref ticket);
            qStill.Enqueue(ticket);

            while ((ticket = Dequeue()) != null) {
                ProcessTicket(ticket);
                DisableClamp();
            }

            // The up and down arrows shown beside the automap appear only when FastTravel has an
            // index in that direction.
            var arrowWidth = automapW*0.7f;
            var arrowHeight = automapH*0.7f;
            var arrowAnimT = Util.QuadOscillate(Time.time*0.5f);
            var arrowYOffset = Mathf.Lerp((float)automapH, (float)automapH*1.15f, arrowAnimT);
            if (FastTravel.upIndex != -1) {
                SetDrawRect(automapX - arrowWidth/2, automapY - arrowYOffset - arrowHeight/2, arrowWidth, arrowHeight);
                DrawTexture(instance.UpArrow, neutralColor);
            }
            if (FastTravel.downIndex != -1) {
                SetDrawRect(automapX - arrowWidth/2, automapY + arrowYOffset - arrowHeight/2, arrowWidth, arrowHeight);
                DrawTexture(instance.DownArrow, neutralColor);
            }
        }

        if (World.State == World.WS.Break || PauseMenu.InBreakMenu()) {
            var breakBlockSize = Mathf.Min(screenWidth, screenHeight)*Break.blockSize;
            var breakBlockYSize = breakBlockSize;

            for (int i = 0; i < Break.breakBlocks.Count; i += 1) {
                // Break blocks appear only after the transition's midpoint; before that the loop
                // exits at once.
                if (Break.transitionT < 0.5f) {
                    break;
                }
                var breakBlock = Break.breakBlocks[i];
                var visible = breakBlock.visible;
                if (visible) {
                    var width = breakBlockSize*breakBlock.w;
                    var height = breakBlockYSize*breakBlock.h;
                    var x = screenWidth/2 + (breakBlock.x - Break.camX)*breakBlockSize;
                    var y = screenHeight/2 + (breakBlock.y - Break.camY)*breakBlockYSize;
                    var ticket = new DrawTicket {
                        x = x,
                        y = y,
                        width = width,
                        height = height,
                        flipH = false,
                        depth = depth,
                        parents = new Block[0],
                    };
                    // In the hub each break block is drawn as a level portal from its floor;
                    // elsewhere it draws its block, clipped to itself.
                    if (World.InHub()) {
                        ticket.type = DrawTicketType.LevelPortal;
                        ticket.floor = breakBlock.floor;
                    } else {
                        ticket.type = DrawTicketType.BlockBacking;
                        ticket.block = breakBlock.block;
                        ClampTicketSelfBounds(ref ticket);
                    }

                    qStill.Enqueue(ticket);
                }
            }
            DrawTicket queued;
            while ((queued = Dequeue()) != null) {
                ProcessTicket(queued);
                DisableClamp();
            }

            // The black overlay rises to full strength by 0.48, holds until 0.52 and fades out by
            // 1. The alpha is half the curve, so the darkest is 50%.
            var breakFade = Break.transitionT;
            float breakFadeT;
            if (breakFade < 0) {
                breakFadeT = 0;
            } else if (breakFade < endFadeOutBreak) {
                breakFadeT = Util.SmoothStep(Mathf.InverseLerp(0, endFadeOutBreak, breakFade));
            } else if (breakFade < startFadeInBreak) {
                breakFadeT = 1;
            } else if (breakFade < 1) {
                breakFadeT = 1 - Util.SmoothStep(Mathf.InverseLerp(startFadeInBreak, 1, breakFade));
            } else {
                breakFadeT = 0;
            }

            SetDrawRect(0, 0, screenWidth, screenHeight);
            var fadeCol = new Color(0, 0, 0, breakFadeT/2);
            DrawTexture(instance.FullWhiteTex, fadeCol);


            // A player block with no inner level is drawn as the exit block of its outer level
            // instead.
            var block = World.FindPlayerBlock();
            if (block.SubLevel == null) {
                block = block.OuterLevel.GetExitBlock();
            }
            var playerX = screenWidth/2 + (Break.playerX - Break.camX)*breakBlockSize;
            var playerY = screenHeight/2 + (Break.playerY - Break.camY)*breakBlockYSize;
            var playerW = breakBlockSize*Break.playerW;
            var playerH = breakBlockYSize*Break.playerH;
            if (Break.bigMode) {
                playerW *= 2;
                playerH *= 2;
            }
            // The player's rectangle eases from its recorded start to its place on the break grid,
            // and big mode doubles its size.
            var breakAnim = Break.transitionT;
            breakAnim = Util.SmoothStep(breakAnim);
            playerX = Mathf.Lerp(Break.blockXFrom, playerX, breakAnim);
            playerY = Mathf.Lerp(Break.blockYFrom, playerY, breakAnim);
            playerW = Mathf.Lerp(Break.blockWFrom, playerW, breakAnim);
            playerH = Mathf.Lerp(Break.blockHFrom, playerH, breakAnim);
            DrawTicket playerTicket = new DrawTicket {
                type = DrawTicketType.BlockBacking,
                block = block,
                x = playerX,
                y = playerY,
                width = playerW,
                height = playerH,
                flipH = false,
                depth = depth,
                parents = new Block[0],
            };
            ClampTicketSelfBounds(ref playerTicket);
            qStill.Enqueue(playerTicket);

            while ((playerTicket = Dequeue()) != null) {
                ProcessTicket(playerTicket);
                DisableClamp();
            }

            if (World.State == World.WS.Paused) {
                SetDrawRect(0, 0, screenWidth, screenHeight);
                DrawTexture(instance.FullWhiteTex, new Color(0, 0, 0, 0.2f));
            }
        }



        if (titleAlpha > 0) {
            // The title texture is sized and placed from the final focus rectangle. For
            // blockW=blockH=409 it is 2000 by 800 pixels, shifted 1485 pixels left of blockX.
            double titleWidth = blockW*800/409.0*20/8;
            double titleHeight = blockH*800/409.0;
            double titleX = blockX - titleWidth/2 - titleWidth*485/2000;
            double titleY = blockY - titleHeight/2 - titleHeight*129/800 - 1;
            SetDrawRect(titleX, titleY, titleWidth, titleHeight);
            DrawTexture(instance.TitleTex, new Color(1, 1, 1, titleAlpha));

            float textAlpha;
            // During the start-up fade the credit lines are fully opaque; afterwards alpha is
            // 1-11*TitleT, reaching zero at TitleT ≈ 0.09.
            if (World.PostInitializingT < World.initFadeLength) {
                textAlpha = 1;
            } else {
                textAlpha = Mathf.Lerp(1, -10, TitleT);
            }

            var fontSize = PauseMenuFontSize();
            var textColor = Color.white;
            textColor.a = textAlpha;
            // Two localized credit lines, each filled with a name, appear below the title, except
            // in credits and the trailer ending.
            if (World.State != World.WS.Credits && !World.trailerEnd) {
                float textX = (float)(titleX + titleWidth/2) - screenWidth/2;
                float textY = screenHeight*0.62f;

                float defaultTextSizeY = Mathf.Min(screenWidth, screenHeight)*0.12f;



                textY += PauseMenu.GetLanguageStartupOffset(false);
                SetDrawRect(textX, textY, screenWidth, defaultTextSizeY);
                DrawText(string.Format(@_("Startup_AGameBy"), "Jordan Vale"), textColor, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);
                textY += screenHeight*0.06f;
                SetDrawRect(textX, textY, screenWidth, defaultTextSizeY);
                DrawText(string.Format(@_("Startup_WithSoundBy"), "Morgan Reed"), textColor, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);
            }

            // The start and menu prompts appear only on the title camera, while playing or during
            // the language-startup animation.
            if (World.State == World.WS.Playing || World.LanguageStartupAnim) {
                if (CameraMode == CM.Title && !Controls.devTitleSuppressEnter) {
                    float buttonsHeight = Mathf.Min(screenWidth, screenHeight)*0.24f;
                    float buttonsX = screenWidth/2 - buttonsHeight/2f;
                    float buttonsY = screenHeight*0.89f;
                    buttonsY += PauseMenu.GetLanguageStartupOffset(false);
                    DrawControl("Submit", @_("Control_StartGame"), "", buttonsX, buttonsY, fontSize, textColor);
                    buttonsX += buttonsHeight;
                    DrawControl("Pause", @_("Control_Menu"), "", buttonsX, buttonsY, fontSize, textColor);
                }
            }
        }

        // Controls help is drawn around the focus rectangle during normal play.
        if (World.State == World.WS.Playing && !Controls.devShrinkScreenDown
        && (World.State != World.WS.Paused || FocusBlock.OuterLevel == null)) {
            DrawControlsText((float)blockX, (float)blockY, (float)blockW, (float)blockH, (float)blockSize);
        }

        // The whole screen is darkened and then the clone ticket is drawn on top, so the entered
        // clone stands out during the move.
        if (cloneFading) {
            SetDrawRect(0, 0, screenWidth, screenHeight);
            float cloneFade = t;
            // The title fade follows TitleT instead of the camera's t.
            if (CameraMode == CM.Title) {
                cloneFade = TitleT;
            }
            float fade;
            // The fade rises linearly to 1 by 0.45, holds until 0.55 and falls back to 0 at 1. For
            // example t=0.2 gives 0.44, an overlay alpha of 0.22.
            if (cloneFade < 0) {
                fade = 0;
            } else if (cloneFade < endFadeOut) {
                fade = Mathf.InverseLerp(0, endFadeOut, cloneFade);
            } else if (cloneFade < startFadeIn) {
                fade = 1;
            } else if (cloneFade < 1) {
                fade = 1 - Mathf.InverseLerp(startFadeIn, 1, cloneFade);
            } else {
                fade = 0;
            }

            DrawTexture(instance.FullWhiteTex, new Color(0, 0, 0, fade/2));

            qStill.Enqueue(cloneFadeTicket);

            DrawTicket ticket;
            while ((ticket = Dequeue()) != null) {
                ProcessTicket(ticket);
                DisableClamp();
            }
        }

        // Quick animation under pause gets the same 32% dim as the paused grid.
        if (DrawStyle == DS.QUICK_ANIM && World.State == World.WS.Paused) {
            SetDrawRect(0, 0, screenWidth, screenHeight);
            DrawTexture(instance.FullWhiteTex, new Color(0, 0, 0, 0.32f));
        }
    }
}
