/*
 * Draws the text-mode (TUI) overview of the levels and the layered parts of a block inside a
 * nested level: fill, gridlines, borders, walls, infinity symbols and eyes. DrawTUI gets a
 * filtered list from ComputeTUILevels and stores it in the shared static tuiLevels. It searches
 * row widths for the largest font that fits, then calls TUIDrawLevel for each level, and clears
 * the list when it is done. levelChar and TUILevelColor pick the character and color for a level.
 * Block colors come from ComputeBlockColor and ComputeWallColor, which make a block brighter the
 * less of the screen it covers. DrawBlockBorder sets hubBorderThicknessHack, which
 * ComputeBorderThickness reads, and then clears it again.
 */
using System;
using Rand = UnityEngine.Random;
using UnityEngine;
using System.Collections.Generic;
using static Autotile;

using UnityEngine.Profiling;


public partial class Draw : MonoBehaviour {
  
  /// <summary>
  /// Turns the rectangle that shows a block's sub-level into the rectangle that shows the block's
  /// outer level, at the same scale. blockX and blockY are a center point and are moved by the
  /// block's cell offset from the parent's center. Example: parent width 5, block at xpos 4, no
  /// offset or flip, cell width 10: blockX -= (4 - 2) * 10 = 20, and the width becomes 50. Level y
  /// grows upward while screen y grows downward, so the y term is added where the x term is
  /// subtracted.
  /// </summary>
  private static void GoOutOneLevel(Block block, 
    ref double blockX, ref double blockY, ref double blockWidth, ref double blockHeight, ref Boolean flipH) {
    Level parentLevel = block.OuterLevel;
    //Visualization for parent level
    blockWidth /= block.DrawXScale;
    blockHeight /= block.DrawYScale;
    int blockXpos = block.xpos;
    int blockYpos = block.ypos;
    double blockDrawXOffset = block.DrawXOffset;
    double blockDrawYOffset = block.DrawYOffset;


    // Flips add up in pairs: the result is true only when exactly one of the incoming flip and the
    // block's own FlipH is set, so two flips cancel.
    flipH = ! (flipH == block.FlipH);
    if (flipH) {
      // Mirrors the column inside the parent. With width 5, xpos 1 becomes 3. The sub-cell offset
      // is mirrored with it.
      blockXpos = parentLevel.width - 1 - blockXpos;
      blockDrawXOffset *= -1;
    } 
    
    blockX -= ((blockXpos - (parentLevel.width - 1) / 2.0f + blockDrawXOffset) *
      (blockWidth));
    blockY += ((blockYpos - (parentLevel.height - 1) / 2.0f - blockDrawYOffset) *
      (blockHeight));
    // From here on the width and height cover the whole parent level, ready for another call that
    // goes one more level out.
    blockWidth *= parentLevel.width;
    blockHeight *= parentLevel.height;
  }

  /// <summary>
  /// Returns the next ticket from the first non-empty queue in a fixed priority order, so every
  /// ticket in an earlier queue is handed out before any ticket in a later one. Returns null only
  /// when all queues are empty.
  /// </summary>
  private static DrawTicket Dequeue() {
    if (qHighFloor.Count > 0) {
      return qHighFloor.Dequeue();
    }
    if (qStill.Count > 0) {
      return qStill.Dequeue();
    }
    if (qBump.Count > 0) {
      return qBump.Dequeue();
    }
    if (qPhant.Count > 0) {
      return qPhant.Dequeue();
    }
    if (qPhantMove.Count > 0) {
      return qPhantMove.Dequeue();
    }
    if (qPhantFace.Count > 0) {
      return qPhantFace.Dequeue();
    }
    if (qMove.Count > 0) {
      return qMove.Dequeue();
    }
    if (qMoveSmall.Count > 0) {
      return qMoveSmall.Dequeue();
    }
    if (qPortalMarker.Count > 0) {
      return qPortalMarker.Dequeue();
    }
    if (qPossessable.Count > 0) {
      return qPossessable.Dequeue();
    }
    if (qFace.Count > 0) {
      return qFace.Dequeue();
    }
    if (qInfEffect.Count > 0) {
      return qInfEffect.Dequeue();
    }
    if (qShine.Count > 0) {
      return qShine.Dequeue();
    }
    if (qLev.Count > 0) {
      return qLev.Dequeue();
    }
    if (qInfo.Count > 0) {
      return qInfo.Dequeue();
    }
    if(qQuickAnimButtons.Count > 0) {
      return qQuickAnimButtons.Dequeue();
    }
    return null;
  }

  /// <summary>
  /// Blends between focusFractPause and a fixed fraction according to aspect ratio. t is 0 at 16:9
  /// or wider and 1 at square or taller. Example: aspect 1.3889 gives t = (1.3889 - 1.7778) / (1.0
  /// - 1.7778) = 0.5, which is halfway between p and q.
  /// </summary>
  public static float GetFocusFractPause() {
    float aspect = ((float)screenWidth) / ((float)screenHeight);
    float t = Mathf.InverseLerp(1.7777778f, 1.0f, aspect);
    t = Mathf.Clamp(t, 0.0f, 1.0f);
    float p = Draw.focusFractPause;
    float q = 0.335f;
    // Portrait screens on mobile use a larger target fraction than the default 0.335.
    if (World.OnMobilePlatform() && screenHeight >= screenWidth) {
      q = 0.5f;
    }
    return Mathf.Lerp(p, q, t);
  }

  /// <summary>
  /// Builds the list of levels the TUI shows, in display order. A level's position in this list
  /// decides its index character in levelChar.
  /// </summary>
  private static List<Level> ComputeTUILevels() {
    List<Level> tuiLevels = new List<Level>();
    foreach (Level level in World.levels) {
      if (level.FilledWithWalls) {
        continue;
      }
      // Infinity-zone levels are listed only after the player has gone to the zone, and only if
      // they hold more than one block.
      if (World.LevelIsInfZone(level) && !(World.WentToInfZone && level.blockList.Count > 1)) {
        continue;
      }
      if (level.GetExitBlock() != null && level.GetExitBlock().SpecialEffect == 11) { //Money level
        continue;
      }
      // In the hub, until the save has NexusUnlocked or UnlockPuzzles set, only levels flagged
      // hubShowInTUI are listed.
      if(World.InHub() && 
         !SaveFile.Current.NexusUnlocked && 
          !SaveFile.Current.UnlockPuzzles &&
         !SaveFile.Current.NexusUnlocked &&
         !level.hubShowInTUI)
      {
        continue;
      }

      
      tuiLevels.Add(level);

      // With devShrinkScreenDown on, and in any style but GRID, only the first level that passes
      // the filters is kept.
      if(Controls.devShrinkScreenDown && DrawStyle != Draw.DS.GRID) {
        break;
      }
    }
    if (!World.InHub()) {
      // Outside the hub the widest levels come first, so they get the earliest index characters.
      // List.Sort is not stable, so levels of equal width may end up in any order.
      tuiLevels.Sort((Level a, Level b) => { return b.width.CompareTo(a.width); });
    }
    return tuiLevels;
  }
  
  /// <summary>
  /// Lays out every TUI level as a block of characters in rows, centered on the screen. It first
  /// measures candidate layouts to choose the font size, then replays the chosen layout to draw.
  /// </summary>
  private static void DrawTUI() {

    // Mathf.Lerp clamps its t, so the gray stays between 0.3 and 0.95. TUIDrawLevel uses it for
    // portals that are unlocked but not yet won.
    float flashy = Util.QuadOscillate(tuiAnimT * 0.5f);
    flashy = Mathf.Lerp(0.3f, 0.95f, flashy);
    flashingPortalTUIColor = new Color(flashy,flashy,flashy, 1.0f);


    if (World.Winning) {
      // Fades a white overlay in, up to alpha 0.07, during the win animation.
      Color c = new Color(1, 1, 1, Mathf.Lerp(0, 0.07f, World.WinAnimT));
      SetDrawRect(0, 0, screenWidth, screenHeight);
      DrawTexture(instance.FullWhiteTex, c);
    }

    // tuiLevels is shared with TUIDrawLevel and levelChar, so it must be set before any level is
    // drawn.
    tuiLevels = Draw.ComputeTUILevels();

    //Compute rough focus of zoom-in
    float maxWidth = Draw.screenWidth * 0.75f;
    // By default the levels may use 75% of each screen dimension. The hub uses the full screen.
    float maxHeight = Draw.screenHeight * 0.75f;
    if (World.InHub()) {
      maxWidth = Draw.screenWidth;
      maxHeight = Draw.screenHeight;
    }
    if (Controls.devShrinkScreenDown) {
      maxWidth = Draw.screenHeight * Draw.focusFractNormal;
      maxHeight = Draw.screenHeight * Draw.focusFractNormal;
    }

    //Compute rough area of levels
    int startTotalWidth = 0;
    // Each level takes its width plus 3 columns: its border, a gap and the label column.
    // startTotalWidth is the width of a single row holding every level. Widths 5 and 7 give 8 + 10
    // = 18.
    foreach (Level level in tuiLevels) {
      startTotalWidth += level.width + 3;
    }

    int finalTotalWidth = 0;
    int finalfittingFontSize = 0;
    int finalMaxAreaWidthSoFar = 0;
    int finalMaxAreaHeightSoFar = 0;

    //We're going to loop over potential ways to split the levels into rows,
    //starting with all levels in a single row and narrowing the allowed row width each step.
    //For each row width we compute the largest font size that still fits the available area,
    //and we keep the config with the largest font size.
    
    for (int totalWidth = startTotalWidth; totalWidth > 0; totalWidth--) {
      // Each pass measures the layout for one row limit, counted in character columns. Example
      // with levels 5x5 and 7x7: at limit 18 both share one row, giving an area of 17x7. At limit
      // 8 the first level fills a row on its own, giving 9x13. With no levels the loop never runs
      // and the font size stays 0.
      int totalWidthSoFar = 0;
      int totalHeightSoFar = 0;
      int maxAreaWidthSoFar = 0;
      int maxAreaHeightSoFar = 0;
      int maxAreaHeightInRowSoFar = 0;
      //Note that levels will never straddle a row. Level are whole and can only fit if they
      //have enough remaining space.
      foreach (Level level in tuiLevels) {
        totalWidthSoFar += level.width + 3; //Each Level needs to be separated by a space and have a border.
        maxAreaHeightInRowSoFar = Mathf.Max(maxAreaHeightInRowSoFar, level.height + 1); //Ensure the row has enough height for this level.
        // The minus 1 drops the gap after the last level in the row. The area width is the widest
        // row seen.
        maxAreaWidthSoFar = Mathf.Max(maxAreaWidthSoFar, totalWidthSoFar - 1); 
        // Row height is the tallest level plus one row of gap. The minus 1 again drops the
        // trailing gap below the last row.
        maxAreaHeightSoFar = Mathf.Max(maxAreaHeightSoFar, totalHeightSoFar + maxAreaHeightInRowSoFar - 1);

        //If we have filled up a row, start a new one and accumulate the height we've done.
        if (totalWidthSoFar >= totalWidth) { //Fits
          // The level that reaches or crosses the limit stays in this row, and the next level
          // starts a new row.
          totalWidthSoFar = 0;
          totalHeightSoFar += maxAreaHeightInRowSoFar;
          maxAreaHeightInRowSoFar = 0;
        }
      }
      
      //Compute if we can't fit vertically, but can fit horizontally
      int fittingFontSize = (int)Mathf.Floor(maxWidth / maxAreaWidthSoFar);
      fittingFontSize = (int)(fittingFontSize / cellYToX);
      // The candidate is kept only if its rows fit the height budget. Because of >=, a tie goes to
      // the later, narrower row limit.
      if(!(fittingFontSize * maxAreaHeightSoFar > maxHeight) && fittingFontSize >= finalfittingFontSize) {
        finalfittingFontSize = fittingFontSize;
        finalTotalWidth = totalWidth;
        finalMaxAreaWidthSoFar = maxAreaWidthSoFar;
        finalMaxAreaHeightSoFar = maxAreaHeightSoFar;
      }


      //Compute if we can't fit horizontally, but can fit vertically.
      fittingFontSize = (int)Mathf.Floor(maxHeight / maxAreaHeightSoFar);
      if(!(fittingFontSize * maxAreaWidthSoFar * cellYToX > maxWidth) && fittingFontSize >= finalfittingFontSize) {
        finalfittingFontSize = fittingFontSize;
        finalTotalWidth = totalWidth;
        finalMaxAreaWidthSoFar = maxAreaWidthSoFar;
        finalMaxAreaHeightSoFar = maxAreaHeightSoFar;
      }
    }

    //Lol my setup here is awful. Sorry.
    int fontSize = finalfittingFontSize;
    float cSize = fontSize * Draw.cellYToX;
    float rSize = fontSize * Draw.cellYToH;
    // Centers the chosen area. The area is measured in cells, so it is scaled by the pixel size of
    // one column and one row.
    float startX = (screenWidth - cSize * finalMaxAreaWidthSoFar) / 2.0f;
    float startY = (screenHeight - rSize * finalMaxAreaHeightSoFar) / 2.0f;

    float x = startX;
    float y = startY;
    int tempWidth = 0;
    int tempHeight = 0;
    int tempTotalHeightInRow = 0;
    //Now that we've got fontsize, x, and y, rerun the outer layout loop,
    //But this time, actually draw stuff. 
    foreach (Level level in tuiLevels) {
      TUIDrawLevel(level, x, y, fontSize);
      tempWidth += level.width + 3;
      x += cSize * (level.width + 3);
      tempTotalHeightInRow = Mathf.Max(tempTotalHeightInRow, level.height + 1);
      if (tempWidth >= finalTotalWidth) {
        tempWidth = 0;
        x = startX;
        tempHeight += tempTotalHeightInRow;
        y += tempTotalHeightInRow * rSize;
        tempTotalHeightInRow = 0;
      }
    }

    // Dims the whole TUI while the game is paused.
    if (World.State == World.WS.Paused) {
      SetDrawRect(0, 0, screenWidth, screenHeight);
      DrawTexture(instance.FullWhiteTex, new Color(0, 0, 0, 0.32f));
    }
    // levelChar reads this list, so it only works while DrawTUI has the list set.
    tuiLevels = null;
  }
  
  /// <summary>
  /// Draws one character per cell of the level. Column i is placed at i + 2, which leaves room for
  /// the level's own label on the left. Rows are flipped so that j = 0 is the bottom row.
  /// </summary>
  private static void TUIDrawLevel(Level level, float leftX, float topY, int fontSize) {
    //Set drawing parameters
    Color levelColor = whiteColor;
    if (DrawStyle == DS.TUI_COLOR) {
      levelColor = TUILevelColor(level);
    }

    float cellSizeX = fontSize * Draw.cellYToX;
    float cellSizeY = fontSize * Draw.cellYToH;

    // floor(tuiAnimT * 2) mod 4 cycles through four phases of half a time unit each. Phase 0 shows
    // no mark, 1 shows possessable marks, 2 shows infinity marks and 3 shows flip marks. For
    // example, tuiAnimT 0.6 gives floor(1.2) = 1, so possessable marks show.
    bool showPossessableMark = Mathf.Floor(tuiAnimT*2) % 4 == 1;
    bool showFlipMark = Mathf.Floor(tuiAnimT*2) % 4 == 3;
    bool showInfMark = Mathf.Floor(tuiAnimT*2) % 4 == 2;

    for (int i = 0; i < level.width; i++) {
      for (int j = 0; j < level.height; j++) {
        string c = ".";
        Color c1 = levelColor;
        Color c2 = Color.clear;
        bool drawShadow = false;

        Block bl = level.blocks[i, j];
        Floor fl = level.floors[i, j];

        // With devShrinkScreenDown on, the player is left out of the TUI.
        if(Controls.devShrinkScreenDown) {
          if(bl != null && bl.IsPlayer) {
            bl = null;
          }
        }

        // Plain walls show "#". A block with a sub-level shows "b" (or "p" for the player), which
        // is replaced by that sub-level's index character when the sub-level is listed.
        if (bl != null) {
          if(bl.SubLevel == null) {
            c = "#";
          }
          else {
            c = "b";
            if(bl.IsPlayer) {
              c = "p";
            }
            int subLevelIndex = tuiLevels.IndexOf(bl.SubLevel);
            if(subLevelIndex != -1) {
              c = levelChar(bl.SubLevel);
            }
            // A block that is not its sub-level's exit block is drawn inverted (shadowed) further
            // down.
            if(bl.SubLevel.GetExitBlock() != bl) {
              drawShadow = true;
            }
            if(DrawStyle == DS.TUI_COLOR) {
              c1 = TUILevelColor(bl.SubLevel);
              // A block covering a button is drawn white in the color style, even if it has its
              // own level color.
              if(Block.CoveringButton(bl)) {
                c1 = whiteColor;
              }
            }

            // Because the phases exclude each other, at most one mark replaces the character at a
            // time. Flip and infinity marks show only for blocks whose sub-level is listed.
            if(bl.FlipH && subLevelIndex != -1) {
              if(showFlipMark) {
                c = "/";
              }
            }

            if((bl.IsSomeInfEnterBlock || bl.SubLevel.infExitBlocks.Contains(bl)) && subLevelIndex != -1) {
              if(showInfMark) {
                c = "i";
              }
            }
          }

          //If it's possessable and can be possessed
          if(bl.Possessable && !bl.IsPlayer) {
            // The possessable mark is checked last, so in its phase it replaces any earlier
            // character, including wall and block characters.
            if(showPossessableMark) {
              c = ":";
            }
          }
        }
        else if (fl != null) {
          // Floors are shown only when no block sits on the cell. Each known floor type gets its
          // own character, drawn white.
          if(fl.Type == Floor.FloorType.Button) {
            c = "_";
            c1 = whiteColor;
          }
          else if (fl.Type == Floor.FloorType.PlayerButton) {
            c = "=";
            c1 = whiteColor;
          }
          else if (fl.Type == Floor.FloorType.LevelPortal) {
            c = "O";
            c1 = whiteColor;
            // Portals show in three states: locked ones use the locked color, unlocked but unwon
            // ones flash, and won ones stay white.
            if(!fl.Unlocked) {
              c1 = lockedPortalTUIColor;
            }
            if(fl.Unlocked && fl.Won == false) {
              c1 = flashingPortalTUIColor;
            }
          }
          else if (fl.Type == Floor.FloorType.BreakFloor) {
            c = "[";
            c1 = whiteColor;
          }
          else if (fl.Type == Floor.FloorType.Info) {
            c = "i";
            c1 = whiteColor;
          }
          else if (fl.Type == Floor.FloorType.FastTravel) {
            c = "v";
            c1 = whiteColor;
          }
        }
        // c2 is still clear here, so after the swap the character is always black. The background
        // gets the cell's color at half brightness and half alpha.
        if (drawShadow) {
          Color t = c1;
          c1 = c2;
          c2 = t;

          if (c1 == Color.clear) {
            c1 = Color.black;
          }
          c2.r /= 2;
          c2.g /= 2;
          c2.b /= 2;
          c2.a /= 2;
        }
        // Example: in a level of height 5, j = 0 lands on row 4 counted from the top.
        SetDrawRect(leftX + (i + 2) * cellSizeX, 
              topY + ((level.height - j - 1) * cellSizeY), 
              cellSizeX, cellSizeY);
        // Only shadowed cells get a filled background. Other cells draw the character over
        // whatever lies behind.
        if (c2 != Color.clear) {
          DrawTexture(instance.FullWhiteTex, c2);
        }
        // The text rect is doubled in height and moved up one cell. With LowerCenter anchoring,
        // the glyph's base stays on the cell's bottom edge.
        drawRect.height = cellSizeY * 2;
        drawRect.y -= cellSizeY;
        DrawText(c, c1, TextAnchor.LowerCenter, fontSize, SquareFont.FixedWidth);
      }
    }
    //Level character is on left, not drawn as part of TUI.
    string levelString = Draw.levelChar(level);
    // The label sits in column 0 at row height / 2, using integer division, so a height-7 level
    // puts it on row 3.
    SetDrawRect(leftX, topY + (level.height/2 * cellSizeY), cellSizeX, cellSizeY);
    drawRect.height = cellSizeY * 2;
    drawRect.y -= cellSizeY;
    DrawText(levelString, levelColor, TextAnchor.LowerCenter, fontSize, SquareFont.FixedWidth);
  }

  /// <summary>
  /// "i" for infinity-zone levels, "b" for levels missing from tuiLevels, then the index character
  /// at the level's position. Past the end of indexCharacters, every level shares the overflow
  /// string.
  /// </summary>
  private static string levelChar(Level level) {
    if(level.InfZone) {
      return "i";
    }
    int tuiLevelsIndex = tuiLevels.IndexOf(level);
    if (tuiLevelsIndex == -1) {
      return "b";
    }
    if (tuiLevelsIndex < indexCharacters.Length) {
      return indexCharacters[tuiLevelsIndex] + "";
    }
    return indexCharacterOverflow;
  }
  
  /// <summary>
  /// Uses the level's exit block's HSV values, with value raised up to 1.5x as the win animation
  /// runs. Needs the level to have an exit block.
  /// </summary>
  private static Color TUILevelColor(Level level) {
    Block b = level.GetExitBlock();
    float val = b.val;
    if (World.Winning) {
      val = Mathf.Lerp(val, val * 1.5f, World.WinAnimT);
    }
    return Color.HSVToRGB(b.hue, b.sat, val);
  }
  
  /// <summary>
  /// Wall brightness falls as the wall fills more of the screen. Example: fractionOfScreen 0.05
  /// gives -0.25 * log20(0.055) + 0.5 = 0.742, while 1.0 gives about 0.5. This result is then
  /// multiplied by the parent's val and by 2.
  /// </summary>
  public static Color ComputeWallColor(Block parentBlock, double fractionOfScreen, int depth, bool cloneFade) {
    // The two developer flags stack, so with both on the fraction is scaled to 0.09 and walls
    // appear brighter.
    if(Controls.devAchShrink) {
      fractionOfScreen *= 0.3f;
    }
    if(Controls.devAchFocus) {
      fractionOfScreen *= 0.3f;
    }
    // Adds hueOffset and wraps hue back into [0, 1).
    float hue = (parentBlock.hue + hueOffset) % 1;
    float sat = parentBlock.sat;
    float val = 1;
    val *= -0.25f * Mathf.Log((float)(fractionOfScreen + 0.005), 20) + 0.5f; //was 240 now 20
    val *= parentBlock.val;
    val *= 2.0f;
    if(FlatWalls) {
      sat *= 1.15f;
    }

    // Walls of infinity-exit blocks are scaled by startFadeIn. Other walls get brighter and less
    // saturated by up to 0.4 and 0.82x as the clone intensity rises.
    if(parentBlock.IsSomeInfExitBlock) {
      val *= startFadeIn;
    }
    else {
      float t = cloneIntensity(parentBlock, cloneFade);
      val += Mathf.Lerp(0.0f, 0.4f, t); //Because walls get not as fullonwhite as center. tried 0.6f .5f
      sat *= Mathf.Lerp(1.0f, 0.82f, t);
    }

    // This flag replaces the computed color entirely with a fixed one.
    if(parentBlock.SokobanReferenceColors) {
      hue = 0.85f;
      sat = 0.7f;
      val = 1.0f;
    }

    Color ret = HSVToRGBGUI(hue, sat, val, 1);
    if (World.Winning) {
      ret.r = Mathf.Lerp(ret.r, ret.r * 1.5f, World.WinAnimT);
      ret.g = Mathf.Lerp(ret.g, ret.g * 1.5f, World.WinAnimT);
      ret.b = Mathf.Lerp(ret.b, ret.b * 1.5f, World.WinAnimT);
    }
    return ret;
  }

  /// <summary>
  /// Without cloneFade it returns 0 for the block its sub-level names as exit block and 1 for any
  /// other block that shows the same level. With cloneFade it falls from 1 to 0 over the animation
  /// as AnimT grows.
  /// </summary>
  private static float cloneIntensity(Block block, bool cloneFade) {
    if(!cloneFade) {
      return ((block == block.SubLevel.GetExitBlock()) ? 0.0f : 1.0f);
    }
    float t = Draw.AnimT / Draw.AnimLength;
    return (1-t);
  }

  /// <summary>
  /// Gives how far a block is drawn flipped, from 0 to 1. Effects 2 and 3 count as fully flipped. A
  /// FadeFlipH block moves toward its current FlipH state over the animation. With cloneFade, the
  /// result blends from the block's own value to its sub-level exit block's value.
  /// </summary>
  private static float flipIntensity(Block block, bool cloneFade) {
    float t = Draw.AnimT / Draw.AnimLength;
    if(!cloneFade) {
      if(block.SpecialEffect == 2 || block.SpecialEffect == 3) {
        return 1;
      }
      else if (block.FadeFlipH) {
        return block.FlipH ? t : (1-t);
      }
      else {
        return block.FlipH ? 1 : 0;
      }
    }
    float exitBlockValue = flipIntensity(block.SubLevel.GetExitBlock(), false);
    return Mathf.Lerp(flipIntensity(block, false), exitBlockValue, t);
  }

  /// <summary>
  /// Draws one wall tile centered on (x, y). The autotile index picks the texture, and the flipped
  /// set is used when the wall is mirrored. Walls drawn small, or in the flat or quick-anim styles,
  /// use a single texture. Otherwise, when either side is 256 or more, the wall is built from four
  /// big quarter textures picked by the tile's Quad. Counter walls then get their numbers drawn on
  /// top.
  /// </summary>
  private static void DrawWall(double x, double y, double w, double h, Block block, bool wallFlipH, Color color) {

    Texture t;
    // While counting, the wall swells by up to 1.5x, eased by QuadIn.
    if(block.CountingScaleT != 0) {
      float t1 = block.CountingScaleT;
      t1 = Util.QuadIn(t1);
      float scale = Mathf.Lerp(1, 1.5f, t1);
      w *= scale;
      h *= scale;
    }

    

    if(wallFlipH) {
      t = instance.WallTilesFlip[block.WallTileIndexFlipH];
    }
    else {
      t = instance.WallTiles[block.WallTileIndex];
    }
    if(FlatWalls) {
      t = instance.FullWhiteTex;
    }

    if(DrawStyle == DS.QUICK_ANIM) {
      if(block.OuterLevel.FilledWithWalls) {
        t = instance.QuickAnimBlockTex;
      }
      else {
        t = instance.FullWhiteTex;
      }

      // In the quick-anim style, wall colors are darkened to 80%.
      float f = 0.8f;
      color.r *= f;
      color.g *= f; //Important Magic number that cannot be arbitrary
      color.b *= f;
    }
    if(block.Unlocking) {
      // While unlocking, the wall brightens from 1x to 1.65x over UnlockingLength.
      float t2 = block.UnlockingT / block.UnlockingLength;
      float besidesLockedScale = Mathf.Lerp(1.0f, 1.65f, t2);
      color.r *= besidesLockedScale;
      color.g *= besidesLockedScale;
      color.b *= besidesLockedScale;
    }


    // && binds tighter than ||, so the single-texture path runs when both sides are under 256, or
    // when either style flag is set.
    if (w < 256 && h < 256 || FlatWalls || DrawStyle == DS.QUICK_ANIM) {
      SetDrawRect(x - (w / 2), y - (h / 2), w, h);
      DrawTexture(t, color);
    }
    else if(wallFlipH) {
      Quad wallQuad = quads[block.WallTileIndexFlipH];

      SetDrawRect(x - (w / 2), y - (h / 2), w / 2, h / 2);
      DrawTexture(instance.WallBigFlip[wallQuad.TL], color);

      SetDrawRect(x, y - (h / 2), w / 2, h / 2);
      DrawTexture(instance.WallBigFlip[wallQuad.TR], color);

      SetDrawRect(x - (w / 2), y, w / 2, h / 2);
      DrawTexture(instance.WallBigFlip[wallQuad.BL], color);

      SetDrawRect(x, y, w / 2, h / 2); 
      DrawTexture(instance.WallBigFlip[wallQuad.BR], color);
    }
    else {
      Quad wallQuad = quads[block.WallTileIndex];
      SetDrawRect(x - (w / 2), y - (h / 2), w / 2, h / 2);
      DrawTexture(instance.WallBig[wallQuad.TL], color);

      SetDrawRect(x, y - (h / 2), w / 2, h / 2);
      DrawTexture(instance.WallBig[wallQuad.TR], color);

      SetDrawRect(x - (w / 2), y, w / 2, h / 2);
      DrawTexture(instance.WallBig[wallQuad.BL], color);

      SetDrawRect(x, y, w / 2, h / 2);
      DrawTexture(instance.WallBig[wallQuad.BR], color);
    }

    // Walls with a requirement show numSolved above a bar and numRequired below it. The color
    // comes from the outer level's exit block. scale is the outer level's average drawn extent
    // relative to the screen height.
    if (block.numRequired != 0) {
      double scale = ((w * block.OuterLevel.width + h * block.OuterLevel.height) / 2.0f) / screenHeight;
      color = LineColor(block.OuterLevel.GetExitBlock(), false, scale);
      color.a = 1;
      color.r *= 1.25f;
      color.g *= 1.25f;
      color.b *= 1.25f;

      if (block.Unlocking) {
        float t1 = block.UnlockingT / block.UnlockingLength;
        float besidesLockedScale = Mathf.Lerp(1.5f, 6, t1);
        color.r *= besidesLockedScale;
        color.g *= besidesLockedScale;
        color.b *= besidesLockedScale;
      }

      // The font is 42% of the wall height. The two numbers are offset 26% of the height above and
      // below center, in rects twice the wall size.
      int fontSize = (int)(h * 0.42f);
      int numSolved = block.numSolved;
      // While counting, the shown number lags behind numSolved by CountingDelta.
      if(block.Counting) {
        numSolved -= block.CountingDelta;
      }
      SetDrawRect(x - w, y - h - h * 0.26f, w * 2, h * 2);
      DrawText(numSolved + "", color, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);

      SetDrawRect(x - w, y - h + h * 0.26f, w * 2, h * 2);
      DrawText(block.numRequired + "", color, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);

      // The divider bar is 60% of the width and 5% of the height, drawn at half brightness.
      double barWidth = w * 0.60f;
      double barHeight = h * 0.05f;

      SetDrawRect(x - barWidth * 0.5, y - barHeight * 0.5, barWidth, barHeight);
      color.r *= 0.5f;
      color.g *= 0.5f;
      color.b *= 0.5f;
      DrawTexture(instance.FullWhiteTex, color);
    }
  }

  /// <summary>
  /// Same brightness curve as ComputeWallColor, but starting from the block's own val and scaled by
  /// 0.9, with clones brightened by up to focusFractSmall. Example: val 1 at fraction 0.05 gives
  /// 0.742 * 0.9 = 0.668. Walls only log a warning and still get a color.
  /// </summary>
  public static void ComputeBlockColor(Block block, 
        double fractionOfScreen, int depth, bool cloneFade, 
        out float hue, out float sat, out float val) {
    
    if(Controls.devAchShrink) {
      fractionOfScreen *= 0.3f;
    }
    if(Controls.devAchFocus) {
      fractionOfScreen *= 0.3f;
    }
    if (block.SubLevel == null) {
      Debug.LogWarning("this function should not be called with walls");
    }
    //which hue
    hue = (block.hue + hueOffset) % 1;
    //how saturated
    sat = block.sat;
    //how bright
    val = block.val; //level parameters
    val *= -0.25f * Mathf.Log((float)(fractionOfScreen + 0.005), 20) + 0.5f; //was 240 now 20
    val *= 0.9f;
    
    if(block.IsSomeInfExitBlock) {
      val *= startFadeIn;
    }
    else {  
      float t = cloneIntensity(block, cloneFade);
      val += Mathf.Lerp(0.0f, Draw.focusFractSmall, t);
      sat *= Mathf.Lerp(1.0f, 0.76f, t);
    }

    if (World.Winning) {
      val = Mathf.Lerp(val, val * 1.5f, World.WinAnimT);
    }
  }
  
  /// <summary>
  /// Draws a block that holds a level: the filled body, a gradient, gridlines for the sub-level's
  /// cells, and thin borders on the sub-level's sides that have no wall. Walls are rejected with a
  /// warning.
  /// </summary>
  private static void DrawBlock(DrawTicket ticket) {
    double x = ticket.x;
    double y = ticket.y;
    double width = ticket.width;
    double height = ticket.height;
    Block block = ticket.block;
    if (block.SubLevel == null) {
      Debug.LogWarning("DrawBlock called with a block with SubLevel == null.");
      return;
    }
    
    // Average of width and height over screen height: a 540x540 block on a 1080-high screen gives
    // 0.5.
    double fractionOfScreen = (width + height) / 2.0f / screenHeight;
    if (World.ScreenshottingBlocks) {
      fractionOfScreen *= 0.7f;
    }
    float hue;
    float sat;
    float val;
    Draw.ComputeBlockColor(block, fractionOfScreen, ticket.depth, ticket.cloneFade, out hue, out sat, out val);


    // the color that fills the block
    Color blockColor = (Draw.HSVToRGBGUI(hue, sat, val, 1));
    Texture blockTexture = instance.FullWhiteTex;
    SetDrawRect(x - width / 2.0f, y - height / 2.0f, width, height);
    
    if(DrawStyle == DS.QUICK_ANIM) {
      blockTexture = instance.QuickAnimBlockTex;
    }

    // Infinity-zone blocks get a fully transparent body, so only their grid and borders show.
    if (block.SubLevel.InfZone) { //Draw infzone white
      blockColor.a = 0;
    }

    DrawTexture(blockTexture, blockColor);
    //Draw with gradiant over top
    if(!FlatWalls && DrawStyle != DS.QUICK_ANIM) {
      DrawTexture(instance.CenterGradientTex, blockGradientColor);
    }

    // With this flag on, blocks inside the area named "Area_Index" skip their gridlines and
    // borders.
    if (receptionPerformanceHack && block.OuterLevel != null && block.OuterLevel.hubAreaName == "Area_Index") {
      return; //No grid cell borders
    }
    
    Level lo = block.SubLevel;
    // Average cell size: the block's average side divided by the level's average side. A 400x300
    // block holding an 8x6 level gives 350 / 7 = 50.
    float cellWidth = ((float)width + (float)height) / 2.0f / (((float)lo.width + (float)lo.height) / 2.0f);
    float gridCellBorderThickness = ComputeBorderThickness(cellWidth * 0.6f, cellWidth * 0.6f);
    if (Prefs.Grid && lo != null && !Controls.devShrinkScreenDown) {
      // Gridlines are darker than the body: val * 0.65 - 0.075, with clones getting back up to
      // 0.075.
      val *= 0.65f;
      val -= 0.075f;
      float t = cloneIntensity(block, ticket.cloneFade);
      val += Mathf.Lerp(0.0f, 0.075f, t);
      Color gridCellBorderColor = HSVToRGBGUI(hue, sat, val, 1);
      if (block.SubLevel.InfZone) { //Draw infzone only grid
        gridCellBorderColor = Color.white;
        gridCellBorderColor.a = 0.1f;
      }
      //Gridlines
      for (int i = 1; i < lo.height; i++) {
        // Draws height - 1 interior lines, at each i / height of the block, so there are none on
        // the outer edges.
        SetDrawRect(x - width / 2.0, y - height / 2.0 + height * ((float)i / (float)lo.height), width, gridCellBorderThickness);
        DrawTexture(instance.FullWhiteTex, gridCellBorderColor);
      }
      for (int i = 1; i < lo.width; i++) {
        SetDrawRect(x - width / 2.0 + width * ((float)i / (float)lo.width), y - height / 2.0, gridCellBorderThickness, height);
        DrawTexture(instance.FullWhiteTex, gridCellBorderColor);
      }
    }
    // Border strips sit on the sides where the sub-level has no wall. Blocks covering a button get
    // white strips, except at depth 0 in the GRID style.
    if (BordersEnabled || Block.CoveringButton(block)) {
      if(DrawStyle != DS.QUICK_ANIM || block.SubLevel.InfZone) {
        //Draw borders depending on walls
        float borderThickness = ComputeBorderThicknessBlock((float)width, (float)height, ticket.block, 
          (float)ticket.staticWidth, (float)ticket.staticHeight);

        Color borderColor = block.borderColor;
        borderColor.a = 0.12f;
        if (Block.CoveringButton(block) && !World.ScreenshottingBlocks) {
          if (DrawStyle != DS.GRID || ticket.depth != 0) {
            borderColor = Color.white;
            borderColor.a = 0.2f;
          }
        }
        if (block.SubLevel.InfZone) { //Draw white
          borderColor = Color.white;
          borderColor.a = 0.2f;
        }
        if (!block.SubLevel.leftWall) {
          SetDrawRect(x - width / 2.0, y - height / 2.0, borderThickness, height);
          DrawTexture(instance.FullWhiteTex, borderColor);
        }
        if (!block.SubLevel.rightWall) {
          SetDrawRect(x + width / 2.0 - borderThickness, y - height / 2.0, borderThickness, height);
          DrawTexture(instance.FullWhiteTex, borderColor);
        }
        if (!block.SubLevel.upWall) {
          // Horizontal strips are shortened by the border thickness at both ends so they do not
          // overlap the vertical strips at the corners.
          SetDrawRect(x - width / 2.0 + borderThickness, y - height / 2.0, width - borderThickness * 2, borderThickness);
          DrawTexture(instance.FullWhiteTex, borderColor);
        }
        if (!block.SubLevel.downWall) {
          SetDrawRect(x - width / 2.0 + borderThickness, y + height / 2.0 - borderThickness, width - borderThickness * 2, borderThickness);
          DrawTexture(instance.FullWhiteTex, borderColor);
        }
      }
    }
    Draw.numDrawBlockCalls++;
  }
  
  /// <summary>
  /// Draws the infinity symbols over a block, fading them out as the block grows on screen.
  /// Example: fraction 0.5 gives alpha 0.22, while 0.05 gives -log10(0.55) + 0.22 = 0.48.
  /// Infinity-enter blocks use the outline texture and show SomeInfEnterNum + 1 symbols. Other
  /// blocks show one symbol more than their index in infExitBlocks.
  /// </summary>
  private static void DrawInfEffect(double xCenter, double yCenter, double width, double height, Block block, bool cloneFade) {
    float fractionOfScreen = (float)(width + height) / 2.0f / screenHeight;
    if (World.ScreenshottingBlocks) {
      fractionOfScreen *= 0.2f;
    }
    float zoomlogval = -Mathf.Log10(fractionOfScreen + 0.5f) + 0.22f;
    
    if(cloneFade) {
      float t = Draw.AnimT / Draw.AnimLength;
      zoomlogval *= (1-t);
    }

    Color col;
    Texture inftexturetouse;
    int numSymbols; 
    if (block.IsSomeInfEnterBlock) {
      inftexturetouse = instance.InfParticleOutlineTex;
      col = Color.white;
      col.a = zoomlogval;
      numSymbols = block.SomeInfEnterNum + 1;
    } 
    else {
      inftexturetouse = instance.InfParticleTex;
      col = Color.white;
      col.a = zoomlogval;
      numSymbols = block.SubLevel.infExitBlocks.IndexOf(block) + 1;
    }
    

    // A block missing from infExitBlocks gets an index of -1, which makes 0 symbols; that case
    // only logs and returns.
    if (numSymbols <= 0) {
      Debug.LogWarning("numSymbols was <0: " + numSymbols + " this should not happen.");
      return;
    }
    if (numSymbols == 1) {
      double symbolWidth = width * 0.9f;
      double symbolHeight = height * 0.9f;
      SetDrawRect(xCenter - symbolWidth / 2, yCenter - symbolHeight / 2, symbolWidth, symbolHeight);
      DrawTexture(inftexturetouse, col);
      return;
    }
    // Several symbols are stacked vertically around the center. With 2 symbols and height 90: the
    // spacing is 30, the gap term is (90 - 60) / 3 = 10, each symbol is 54 tall, and the step is
    // 40. That puts the symbol centers 20 above and 20 below y.
    float symbolSpacingX = ((float)width / (numSymbols + 1));
    float symbolSpacingY = ((float)height / (numSymbols + 1));
    float symbolHeightY = ((float)height - (symbolSpacingY * numSymbols)) / (numSymbols + 1);
    float symbolWidthX = symbolSpacingX * 1.8f;
    float symbolHeightToUseY = symbolSpacingY * 1.8f;
    SetDrawRect(xCenter - symbolWidthX / 2, yCenter - symbolHeightToUseY / 2 - (symbolSpacingY / 2 + symbolHeightY / 2) * (numSymbols - 1), 
          symbolWidthX, symbolHeightToUseY);
    for (int i = 0; i < numSymbols; i++) {
      DrawTexture(inftexturetouse, col);
      drawRect.y += symbolSpacingY + symbolHeightY;
    }
  }

  // facePhantom: the player's eyes travelling on their own (possessing, jumping into a portal)
  private static void DrawFace(float x, float y, float w, float h, Block block, bool flipH, bool facePhantom, bool cloneFade) {
    // Eyes are drawn for the player, for travelling player eyes, or for possessable blocks. Any
    // other block draws nothing.
    bool playerFace = facePhantom || block.DrawIsPlayer;
    if (!playerFace && !block.Possessable) {
      return; //Eyes have left this block
    }
    // At 200 pixels wide or less, the small eye textures are used.
    bool small = w <= 200;
    Texture eye;
    if (!playerFace) {
      eye = small ? instance.PossessEyeSmall : instance.PossessEye;
    }
    else if (block.FaceAnimT < Projection.BumpLengthNormal) { //Shut for a moment after a bump
      eye = small ? instance.EyeClosedSmall : instance.EyeClosed;
    }
    else {
      eye = small ? instance.EyeOpenSmall : instance.EyeOpen;
    }
    Color col = neutralColor;
    if (cloneFade) {
      col.a *= 1 - Draw.AnimT / Draw.AnimLength;
    }
    // The eye offset is mirrored with flipH so the eyes face the same way as the block.
    float eyeX = flipH ? -block.eyeXOffset : block.eyeXOffset;
    SetDrawRect(x - w / 2 + eyeX * w, y - h / 2 + block.eyeYOffset * h, w, h);
    DrawTexture(eye, col);
    if (playerFace && World.smile) {
      SetDrawRect(x - w / 2, y - h / 2, w, h);
      DrawTexture(flipH ? instance.SmileMouthFlip : instance.SmileMouth, col);
    }
  }
  
  /// <summary>
  /// Blocks sliding between cells use their size at the start position, so the border does not
  /// thicken or thin during the move. Enter, exit and jump animations really change size, so they
  /// use the live size.
  /// </summary>
  private static float ComputeBorderThicknessBlock(float width, float height, Block block, float staticWidth, float staticHeight) {
    if (block.Moving && block.Anim != Block.AnimType.ENTER_EXIT
                     && block.Anim != Block.AnimType.JUMP_IN
                     && block.Anim != Block.AnimType.JUMP_OUT) {
      //If we are moving and not a portal, the border thinkness needs to be computed as if
      //we were still at our starting point.
      width = staticWidth;
      height = staticHeight;
    }
    return ComputeBorderThickness(width, height);
  }

    /// <summary>
    /// The thickness is a thirtieth of the shorter side, kept between 1 and a cap of 0.508% of the
    /// screen's shorter side, then rounded. On a 1080-high screen the cap is 5.49, so a 300-pixel
    /// block gets 5. Three flags raise the cap, and only the first one set applies.
    /// </summary>
    public static float ComputeBorderThickness(float width, float height) {
    float borderThickness = Mathf.Min(width, height) / 30.0f;
    float physicalMaxSize = Mathf.Min(Draw.screenWidth, Draw.screenHeight) * 0.00508f;
    if (Controls.devAchShrink) {
      physicalMaxSize *= 5;
    }
    else if (World.ScreenshottingBlocks) {
      physicalMaxSize *= 5;
    }
    else if (Draw.hubBorderThicknessHack) {
      physicalMaxSize *= 2;
    }
    return Mathf.Max(Mathf.Round(Mathf.Clamp(borderThickness, 1, physicalMaxSize)), 1);
  }

  /// <summary>
  /// Draws the strong outline around a block. Sides where the sub-level has a wall get one full
  /// strip. Open sides get short segments only next to edge cells that hold plain walls. Later
  /// color rules override earlier ones: infinity yellow, then white for covered buttons, then white
  /// for won shortcuts, then red for locked blocks.
  /// </summary>
  private static void DrawBlockBorder(double centerX, double centerY, double width, double height, 
          double staticWidth, double staticHeight, 
          Block block, bool flipH, int depth) {
    if (!BordersEnabled && !Block.CoveringButton(block)) {
      return;
    }
    Level lo = block.SubLevel;
    Color borderColor = block.borderColor;
    bool infBorders = World.LevelIsInfZone(block.OuterLevel) && !block.SubLevel.FilledWithWalls
      && !(block.SpecialEffect == 12); //Special level sort of thing
    if (block.IsSomeInfExitBlock) {
      infBorders = true;
    }
    if (infBorders) {
      // Infinity borders pulse in yellow. With devShrinkScreenDown on, the pulse is frozen at its
      // midpoint.
      float t = Util.QuadOscillate(Time.time * 0.3f);
      if(Controls.devShrinkScreenDown) {
        t = 0.5f;
      }
      float val2 = Mathf.Lerp(0.65f, 1, t);
      borderColor = HSVToRGBGUI(0.15f, 1.0f, val2, 1);
    }
    if (!World.ScreenshottingBlocks && Block.CoveringButton(block)) {
      if (!World.InHub() || World.ButtonsSatisfied) {
        if (DrawStyle != DS.GRID || depth != 0) {
          borderColor = Color.white;
        }
      }
    }
    if (!World.ScreenshottingBlocks && block.SubLevel.hubShortcutWon) {
      if (!World.celebration || block.SubLevel != World.celebrationLevel) {
        // hubBorderThicknessHack is a shared static that ComputeBorderThickness reads. It is
        // cleared right after the thickness is computed, and on the quick-anim return, so it never
        // affects later calls.
        Draw.hubBorderThicknessHack = true;
        borderColor = Color.white;
      }
    }
    if (block.Locked) {
      borderColor = Color.red;
    }

    // In the quick-anim style, only infinity borders are drawn.
    if(DrawStyle == DS.QUICK_ANIM && !infBorders) {
      Draw.hubBorderThicknessHack = false;
      return;
    }
    float borderThickness = ComputeBorderThicknessBlock((float)width, (float)height, block, (float)staticWidth, (float)staticHeight);
    Draw.hubBorderThicknessHack = false;


    double subDrawBlockWidth = width / lo.width; //subblock size
    double subDrawBlockHeight = height / lo.height;
    // For "Area_Index" blocks with the hack on, the top and bottom are treated as walls. They then
    // get one full strip each instead of per-cell segments.
    bool receptionPerfHackForUpAndDown = receptionPerformanceHack && block.OuterLevel != null &&
                                           block.OuterLevel.hubAreaName == "Area_Index";
    bool upWall = lo.upWall | receptionPerfHackForUpAndDown;
    bool downWall = lo.downWall | receptionPerfHackForUpAndDown;
    // Per-cell segments skip walls that are in the middle of an enter or exit animation. With
    // flipH, left and right swap, and column i is drawn at width - i - 1. Row j is drawn from the
    // bottom, so j = 0 is the lowest segment.
    if (!infBorders) {
      for (int j = 0; j < lo.height; j++) {
        Block subBlock = lo.blocks[0, j];
        if (!lo.leftWall && subBlock != null && subBlock.SubLevel == null) {
          if (!subBlock.Moving || subBlock.Anim != Block.AnimType.ENTER_EXIT) {
            double newXLoc = centerX - width / 2.0;
            if (flipH) {
              newXLoc = centerX + width / 2.0 - borderThickness;
            }
            double newYLoc = centerY - height / 2.0 + subDrawBlockHeight * (lo.height - j - 1);
            SetDrawRect(newXLoc, newYLoc, borderThickness, subDrawBlockHeight);
            DrawTexture(instance.FullWhiteTex, borderColor);
          }
        }
        subBlock = lo.blocks[lo.width - 1, j];
        if (!lo.rightWall && subBlock != null && subBlock.SubLevel == null) {
          if (!subBlock.Moving || subBlock.Anim != Block.AnimType.ENTER_EXIT) {
            double newXLoc = centerX + width / 2.0 - borderThickness;
            if (flipH) {
              newXLoc = centerX - width / 2.0;
            }
            double newYLoc = centerY - height / 2.0 + subDrawBlockHeight * (lo.height - j - 1);
            SetDrawRect(newXLoc, newYLoc, borderThickness, subDrawBlockHeight);
            DrawTexture(instance.FullWhiteTex, borderColor);
          }
        }
      }
      for (int i = 0; i < lo.width; i++) {
        Block subBlock = lo.blocks[i, lo.height - 1];
        if (!upWall && subBlock != null && subBlock.SubLevel == null) {
          if (!subBlock.Moving || subBlock.Anim != Block.AnimType.ENTER_EXIT) {
            double newXLoc = centerX - width / 2.0 + subDrawBlockWidth * i;
            if (flipH) {
              newXLoc = centerX - width / 2.0 + subDrawBlockWidth * (lo.width - i - 1);
            }
            double newYLoc = centerY - height / 2.0;
            SetDrawRect(newXLoc, newYLoc, subDrawBlockWidth, borderThickness);
            DrawTexture(instance.FullWhiteTex, borderColor);
          }
        }
        subBlock = lo.blocks[i, 0];
        if (!downWall && subBlock != null && subBlock.SubLevel == null) {
          if (!subBlock.Moving || subBlock.Anim != Block.AnimType.ENTER_EXIT) {
            double newXLoc = centerX - width / 2.0 + subDrawBlockWidth * i;
            if (flipH) {
              newXLoc = centerX - width / 2.0 + subDrawBlockWidth * (lo.width - i - 1);
            }
            double newYLoc = centerY + height / 2.0 - borderThickness;
            SetDrawRect(newXLoc, newYLoc, subDrawBlockWidth, borderThickness);
            DrawTexture(instance.FullWhiteTex, borderColor);
          }
        }
      }
    }
    // Full strips are drawn on walled sides, or on all four sides for infinity borders and won
    // shortcuts. flipH swaps only the left and right strips, since the flip is horizontal.
    if ((lo.leftWall || infBorders || block.SubLevel.hubShortcutWon)) {
      double newXLoc = centerX - width / 2.0;
      if (flipH) {
        newXLoc = centerX + width / 2.0 - borderThickness;
      }
      SetDrawRect(newXLoc, centerY - height / 2.0, borderThickness, height);
      DrawTexture(instance.FullWhiteTex, borderColor);
    }
    if (lo.rightWall || infBorders || block.SubLevel.hubShortcutWon) {
      double newXLoc = centerX + width / 2.0 - borderThickness;
      if (flipH) {
        newXLoc = centerX - width / 2.0;
      }
      SetDrawRect(newXLoc, centerY - height / 2.0, borderThickness, height);
      DrawTexture(instance.FullWhiteTex, borderColor);
    }
    if (upWall || infBorders || block.SubLevel.hubShortcutWon) {
      SetDrawRect(centerX - width / 2.0, centerY - height / 2.0, width, borderThickness);
      DrawTexture(instance.FullWhiteTex, borderColor);
    }
    if (downWall || infBorders || block.SubLevel.hubShortcutWon) {
      SetDrawRect(centerX - width / 2.0, centerY + height / 2.0 - borderThickness, width, borderThickness);
      DrawTexture(instance.FullWhiteTex, borderColor);
    }
  }
}
