/*
 * Draws the floor-level pieces of a level view: drop shadows for blocks and portals, buttons,
 * portal thumbnails with their markers and unlock lines, icons for special floors, info panels,
 * rule glyphs, area names, the demo end screen and on-screen control hints. Each routine is a
 * static helper that sets the shared drawRect through SetDrawRect (or SetDrawRectBounds, or by
 * nudging drawRect directly) and then issues DrawTexture or DrawText, so every rectangle must be
 * set before the draw call that uses it. Colours come from the block's hue and saturation shifted
 * by hueOffset, or from shared constants, and are switched by global World, Controls and DrawStyle
 * state.
 */
using System;
using UnityEngine;

public partial class Draw : MonoBehaviour
{
	///////////////////////////////////////////////////////////////////
	// Misc
	///////////////////////////////////////////////////////////////////
	static void DrawBlockShadow(double centerX, double centerY, double width, double height, Block block,
		bool flipH, double staticWidth, double staticHeight)
	{
		// In this dev mode, the first player's shadow is hidden when its sub-level is filled with
		// walls, unless this level's puzzle data sets eyesJump; a level missing from puzzleData
		// counts as false.
		if (Controls.devShrinkScreenDown && block.IsPlayer && block.PlayerOrder == 0 && block.SubLevel != null)
		{
			if (block.SubLevel.FilledWithWalls)
			{
				bool doJump = false;
				if (Hub.puzzleData.ContainsKey(World.currentLevelName))
				{
					doJump = Hub.puzzleData[World.currentLevelName].eyesJump;
				}
				if (!doJump)
				{
					return;
				}
			}
		}
		// Blocks in a 1x1 outer level, quick-anim drawing and unlocking blocks get no shadow.
		if (block.OuterLevel.width == 1 && block.OuterLevel.height == 1)
		{
			return;
		}
		if (DrawStyle == DS.QUICK_ANIM)
		{
			return;
		}
		if (block.Unlocking)
		{
			return;
		}
		// The offset is twice the computed border; for blocks under 13 pixels on both sides it is
		// fixed at 1 so the shadow stays visible without swamping the block.
		float borderThickness = ComputeBorderThicknessBlock((float)width, (float)height, block, (float)staticWidth, (float)staticHeight) * 2;
		if (width < 13 && height < 13)
		{
			borderThickness = 1;
		}
		float borderThicknessX = borderThickness;
		float borderThicknessY = borderThickness;
		double truewidth = width;
		double trueheight = height;
		if (flipH)
		{
			borderThicknessX *= -1;
		}
		// During a horizontal flip fade, the X offset slides from its opposite sign to its current
		// sign as AnimT runs from 0 to AnimLength, so the shadow swings across the block.
		if (block.FadeFlipH)
		{
			float t = block.AnimT / block.AnimLength;
			borderThicknessX = Mathf.Lerp(-borderThicknessX, borderThicknessX, t);
		}
		SetDrawRect(centerX - width / 2 + borderThicknessX, centerY - height / 2 + borderThicknessY, truewidth, trueheight);
		Texture tex = instance.FullWhiteTex;
		// Blocks without a sub-level cast a shadow shaped like their wall tile, picked from the
		// flipped tile set when mirrored; blocks with a sub-level use a plain white square tinted
		// with shadowColor.
		if (block.SubLevel == null)
		{
			if (flipH)
			{
				tex = instance.WallTilesFlip[block.WallTileIndexFlipH];
			}
			else
			{
				tex = instance.WallTiles[block.WallTileIndex];
			}
		}
		DrawTexture(tex, shadowColor);
	}
	/// <summary>
	/// Draws the shadow behind a portal floor, using the same diagonal offset scheme as block
	/// shadows, but sized from the static cell size.
	/// </summary>
	static void DrawPortalShadow(double centerX, double centerY, double width, double height, Floor floor,
		bool flipH, double staticWidth, double staticHeight)
	{
		// With this flag on, portals in these three hub areas skip their shadow entirely.
		if (receptionPerformanceHack)
		{
			if (floor.OuterLevel.hubAreaName == "Area_Priority" ||
				floor.OuterLevel.hubAreaName == "Area_Extrude" ||
				floor.OuterLevel.hubAreaName == "Area_Push")
			{
				return;
			}
		}
		// PortalSize returns 1, so width and height keep their values here.
		float s = PortalSize(floor);
		width *= s;
		height *= s;
		float borderThicknessX, borderThicknessY;
		borderThicknessY = borderThicknessX = ComputeBorderThickness((float)staticWidth, (float)staticHeight) * 2;
		double truewidth = width;
		double trueheight = height;
		if (flipH)
		{
			borderThicknessX *= -1;
		}
		// Unlocked portals that are not yet won snap their centre to whole pixels plus 0.25; for
		// example, 103.8 becomes 103.25.
		if (floor.Unlocked && !floor.Won)
		{
			centerX = Mathf.Floor((float)centerX) + 0.25f;
			centerY = Mathf.Floor((float)centerY) + 0.25f;
		}
		SetDrawRect(centerX - width / 2 + borderThicknessX, centerY - height / 2 + borderThicknessY, truewidth, trueheight);
		DrawTexture(instance.FullWhiteTex, shadowColor);
	}
	/// <summary>
	/// Draws a button floor as a hollow rectangular outline, plus an eyes icon for player buttons
	/// or an info icon for info buttons; quick-anim mode draws a single texture instead.
	/// </summary>
	static void DrawButton(float centerX, float centerY, float width, float height, Floor floor, bool playerButton, bool infoButton, Color infoColor)
	{
		if (DrawStyle == DS.QUICK_ANIM)
		{
			SetDrawRect(centerX - width / 2, centerY - height / 2, width, height);
			Color col = neutralColor;
			if (playerButton)
			{
				DrawTexture(instance.QuickAnimPlayerButtonTex, col);
			}
			else
			{
				DrawTexture(instance.QuickAnimButtonTex, col);
			}
			return;
		}
		Block exitBlock = floor.OuterLevel.GetExitBlock();
		Color buttonCol;
		if (infoButton)
		{
			// Info buttons use the caller's colour, brightened 1.75 times per channel once the
			// floor is marked hundredPercent.
			buttonCol = infoColor;
			if (floor.hundredPercent)
			{
				buttonCol.r *= 1.75f;
				buttonCol.g *= 1.75f;
				buttonCol.b *= 1.75f;
			}
		}
		else if (playerButton && World.InHub() && !World.ButtonsSatisfied)
		{
			// Player buttons in the hub are drawn in the dim inactive line colour until all
			// buttons are satisfied; the size fed to LineColor is the average of the outer level's
			// width and height in pixels as a fraction of screen height.
			double fractionOfScreenAvg = (width * floor.OuterLevel.width + height * floor.OuterLevel.height) / 2 / screenHeight;
			buttonCol = LineColor(floor.OuterLevel.GetExitBlock(), false, fractionOfScreenAvg);
		}
		else
		{
			// Other buttons use the exit block's hue at 75% saturation; once the relevant goal
			// (finishes, or buttons for player buttons) is met and the glow is not delayed, alpha
			// pulses between 0.2 and 0.6 with the floor's animation time.
			float hue = (exitBlock.hue + hueOffset) % 1;
			float sat = exitBlock.sat * 0.75f;
			float val = 1;
			float alpha = 0.6f;
			bool finishesSatisfied = World.FinishesSatisfied;
			if (playerButton)
			{
				finishesSatisfied = World.ButtonsSatisfied;
			}
			if (finishesSatisfied && !World.DelayFinishGlow)
			{
				float oscillate = Util.QuadOscillate((floor.AnimT * 1) + 0.5f);
				if (Controls.devShrinkScreenDown)
				{
					oscillate = 1;
				}
				alpha = Mathf.Lerp(0.2f, 0.6f, oscillate);
			}
			buttonCol = HSVToRGBGUI(hue, sat, val, alpha);
		}
		// The border inset is 6.64% of the size and each stripe is 7.25%. Stripes between 0.2 and
		// 1 pixel are raised to 1, then everything is rounded: width 10 gives 0.725, so 1; width
		// 40 gives 2.9, so 3; width 2 gives 0.145, so 0 and the outline disappears.
		float borderThicknessX = 0.0664f * width;
		float borderThicknessY = 0.0664f * height;
		float stripeThicknessX = 0.0725f * width;
		float stripeThicknessY = 0.0725f * height;
		if (stripeThicknessX <= 1 && stripeThicknessX > 0.2f)
		{
			stripeThicknessX = 1;
		}
		stripeThicknessX = Mathf.Round(stripeThicknessX);
		if (stripeThicknessY <= 1 && stripeThicknessY > 0.2f)
		{
			stripeThicknessY = 1;
		}
		stripeThicknessY = Mathf.Round(stripeThicknessY);
		float x = centerX - width / 2 + borderThicknessX;
		float y = centerY - height / 2 + borderThicknessY;
		float x2 = centerX + width / 2 - borderThicknessX - stripeThicknessX;
		float y2 = centerY + height / 2 - borderThicknessY - stripeThicknessY;
		float rectInnerWidth = width - borderThicknessX * 2;
		float rectInnerHeight = height - borderThicknessY * 2;
		// Top and bottom stripes span the full inner width; the two side stripes fill only the
		// height between them, so the corners are not painted twice, which would show as darker
		// overlaps when alpha is below 1.
		SetDrawRect(x, y, rectInnerWidth, stripeThicknessY);
		DrawTexture(instance.FullWhiteTex, buttonCol);
		SetDrawRect(x, y2, rectInnerWidth, stripeThicknessY);
		DrawTexture(instance.FullWhiteTex, buttonCol);
		SetDrawRect(x, y + stripeThicknessY, stripeThicknessX, rectInnerHeight - stripeThicknessY * 2);
		DrawTexture(instance.FullWhiteTex, buttonCol);
		SetDrawRect(x2, y + stripeThicknessY, stripeThicknessX, rectInnerHeight - stripeThicknessY * 2);
		DrawTexture(instance.FullWhiteTex, buttonCol);
		if (playerButton)
		{
			SetDrawRect(centerX - width / 2, centerY - height / 2, width, height);
			// Above 200 pixels wide the full-size eyes texture is used, otherwise a small variant.
			if (width > 200)
			{
				DrawTexture(instance.PlayerButtonOnlyEyesTex, buttonCol);
			}
			else
			{
				DrawTexture(instance.PlayerButtonOnlyEyesSmallTex, buttonCol);
			}
		}
		if (infoButton)
		{
			SetDrawRect(centerX - width / 2, centerY - height / 2, width, height);
			DrawTexture(instance.InfoFloorTex, buttonCol);
		}
	}
	/// <summary>
	/// Draws a portal as its level thumbnail, optionally framed by a colour for hard portals, and
	/// shows the level's reference name over it while the game is paused.
	/// </summary>
	static void DrawPortal(float centerX, float centerY, float width, float height, Floor floor)
	{
		// While celebrating, the portal grows by up to 50%: v = celebrationSizeT * 2 clamped to 1,
		// then scale = 1 + 0.5 * (v - 1)^2. At 0.25, v = 0.5 and the scale is 1.125; from 0.5
		// upward it is 1; just above 0 it is close to 1.5.
		if (floor.celebrationSizeT > 0)
		{
			float v = floor.celebrationSizeT * 2 + 0f;
			if (v < 0)
			{
				v = 1;
			}
			if (v > 1)
			{
				v = 1;
			}
			v = (v - 1) * (v - 1);
			width *= 1 + (0.5f * v);
			height *= 1 + (0.5f * v);
		}
		// Thumbnails are loaded from Resources on first use and cached in puzzleData. Loads are
		// capped by numPortalTexLoaded, which this method increments and never resets, so once the
		// cap is reached portals without a cached thumbnail fall back to plain white.
		Texture tex = Hub.puzzleData[floor.SceneName].thumbnail;
		if (tex == null && numPortalTexLoaded < 30)
		{
			tex = Resources.Load("level_thumbnails/" + floor.SceneName, typeof(Texture2D)) as Texture2D;
			Hub.puzzleData[floor.SceneName].thumbnail = tex;
			numPortalTexLoaded += 1;
		}
		if (tex == null)
		{
			tex = instance.FullWhiteTex;
		}
		float sizeFract = 1;
		// Hard portals (Hard 1, or Hard 2 with the visual colour) first paint a full-size coloured
		// square, then shrink the thumbnail to 80% so the square shows as a frame around it.
		if (floor.Hard != 0)
		{
			Color col = Particle.hardPortalColor;
			if (floor.Hard == 2)
			{
				col = Particle.visualPortalColor;
			}
			SetDrawRect(centerX - width / 2, centerY - height / 2, width, height);
			DrawTexture(instance.FullWhiteTex, col);
			sizeFract = 0.8f;
		}
		float finalWidth = width * sizeFract;
		float finalHeight = height * sizeFract;
		Color color;
		// The thumbnail uses the won colour if the portal is won, unlocked (except Hard 2 portals
		// while unlocking is running), being screenshotted, or past the halfway point of the break
		// transition; otherwise it uses the locked colour.
		if (floor.Won || floor.Unlocked &&
			(floor.Hard != 2 || !World.unlocking) ||
			World.ScreenshottingBlocks || Break.transitionT > 0.5f)
		{
			color = wonPortalColor;
		}
		else
		{
			color = lockedPortalColor;
		}

		SetDrawRect(centerX - finalWidth / 2, centerY - finalHeight / 2, finalWidth, finalHeight);
		DrawTexture(tex, color);


		//  ---  TEXT FADE IN SCENE NAMES  ---  //

		if (World.State == World.WS.Paused
			&& !PauseMenu.InBreakMenu()
			&& floor.Unlocked
			&& width > 10 && height > 10)
		{
			// The text rect is twice the portal's size so the name can overflow it. The name is
			// drawn first in black shifted by 6% as a drop shadow, then the shift is undone and it
			// is drawn again in white on top.
			SetDrawRect(centerX - width, centerY - height, width * 2, height * 2);
			int fontsize = (int)(height * startFadeIn);
			drawRect.x += width * 0.06f;
			drawRect.y += height * 0.06f;
			DrawText(Hub.puzzleData[floor.SceneName].referenceName, blackColor,
				TextAnchor.MiddleCenter, fontsize, SquareFont.Main);
			drawRect.x -= width * 0.06f;
			drawRect.y -= height * 0.06f;
			DrawText(Hub.puzzleData[floor.SceneName].referenceName, Color.white,
				TextAnchor.MiddleCenter, fontsize, SquareFont.Main);
		}

		//  ---  END OF TEXT FADE IN SCENE NAMES  ---  //


	}
	/// <summary>
	/// Draws the pulsing white square on an unlocked, unwon portal. Its side oscillates between 25%
	/// of the portal width and focusFractSmall of it, centred at an offset of focusFractSmall times
	/// the portal size up and left of the portal centre.
	/// </summary>
	static void DrawPortalMarker(float centerX, float centerY, float width, float height, Floor floor)
	{
		if (floor.Unlocked && !floor.Won && !World.ScreenshottingBlocks)
		{
			if (floor.Hard != 2 || !World.unlocking)
			{
				float oscillate = Util.QuadOscillate(portalFlashT * 0.5f);
				float s = Mathf.Lerp(width * 0.25f, width * focusFractSmall, oscillate);
				SetDrawRect(centerX - width * focusFractSmall - s / 2, centerY - height * focusFractSmall - s / 2, s, s);
				DrawTexture(instance.FullWhiteTex, Color.white);
			}
		}
	}
	static float PortalSize(Floor floor)
	{
		return 1;
	}
	/// <summary>
	/// Draws the smile texture at 90% of the cell, brightened 1.75 times per channel.
	/// </summary>
	static void DrawSmileFloor(double xCenter, double yCenter, double width, double height, Floor floor, Color color)
	{
		width *= 0.9f;
		height *= 0.9f;
		Texture tex = instance.SmileFloorTex;
		SetDrawRect(xCenter - width / 2, yCenter - height / 2, width, height);
		color.r *= 1.75f;
		color.g *= 1.75f;
		color.b *= 1.75f;
		DrawTexture(tex, color);
	}
	/// <summary>
	/// Draws the end-of-demo overlay: a black fade, then the void with a lighter veil, then the
	/// localized thank-you text. at is the progress, taken as 1 under the localization test.
	/// </summary>
	static void DrawDemoEnd(float at)
	{
		if (World.State == World.WS.Paused)
		{
			return;
		}
		if (TestLocalization.active)
		{
			at = 1;
		}
		float fadeInTime = 0.65f;
		// The black layer fades in with SmoothStep to 50% alpha over the first 0.65 of progress.
		// After that DrawVoid is drawn over it with a veil that fades from 0.5 alpha at 0.65 to
		// 0.25 at 1.
		float showTextFade = Mathf.SmoothStep(0, 1, at / fadeInTime);
		Color col = blackColor;
		col.a = showTextFade * 0.5f;
		SetDrawRect(0, 0, screenWidth, screenHeight);
		DrawTexture(instance.FullWhiteTex, col);
		if (at >= fadeInTime)
		{
			DrawVoid();
			float fadeOut = 1 - ((at - fadeInTime) / (1 - fadeInTime));
			col.a = (fadeOut * 0.25f) + 0.25f;
			SetDrawRect(0, 0, screenWidth, screenHeight);
			DrawTexture(instance.FullWhiteTex, col);
		}
		float w = screenWidth * 0.7f;
		float h = screenHeight;
		int fontsize = (int)(h * 0.035f);
		Rect rect = new Rect((screenWidth - w) / 2, 0, w, h);
		Color textCol = Color.white;
		textCol.a = showTextFade;
		SetDrawRect(rect.x, rect.y, rect.width, rect.height);
		// The blank lines between the localized strings space the three messages vertically inside
		// the centred box, which is 70% of the screen width.
		DrawText(Localization.Localize("DemoEnd_ThankYou") +
			"\n\n\n\n\n" +
			Localization.Localize("DemoEnd_FullGame") + "\n\n" +
			Localization.Localize("DemoEnd_Follow") + "\n\n" +
			"\n\n\n", textCol, TextAnchor.MiddleCenter, fontsize, SquareFont.Main);
	}
	/// <summary>
	/// Draws two arrows, up and down, each at 45% of the cell, stacked so they touch at the cell
	/// centre.
	/// </summary>
	static void DrawFastTravel(double xCenter, double yCenter, double width, double height, Floor floor, Color color)
	{
		width *= 0.45f;
		height *= 0.45f;
		yCenter -= height / 2;
		SetDrawRect(xCenter - width / 2.0, yCenter - height / 2.0, width, height);
		DrawTexture(instance.UpArrow, color);
		yCenter += height;
		SetDrawRect(xCenter - width / 2.0, yCenter - height / 2.0, width, height);
		DrawTexture(instance.DownArrow, color);
	}
	/// <summary>
	/// Draws a 3x3 grid of squares in 65% of the cell with gaps of 13% between them. For example, a
	/// 100-pixel cell gives a 65-pixel grid, gaps of 8.45 and squares of (65 - 16.9) / 3 = about
	/// 16.03.
	/// </summary>
	static void DrawBreakFloor(double xCenter, double yCenter, double width, double height, Floor floor, Color color)
	{
		width *= 0.65f;
		height *= 0.65f;
		double bw = width * 0.13f;
		double bh = height * 0.13f;
		double squareWidth = (width - bw * 2) / 3;
		double squareHeight = (height - bh * 2) / 3;
		double y = yCenter - height / 2;
		// Show-type floors brighten the given colour 1.75 times per channel.
		if (floor.Type == Floor.FloorType.Show)
		{
			color.r *= 1.75f;
			color.g *= 1.75f;
			color.b *= 1.75f;
		}
		SetDrawRect(xCenter - width / 2.0, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);
		SetDrawRect(xCenter - width / 2.0 + squareWidth + bw, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);
		SetDrawRect(xCenter - width / 2.0 + squareWidth + bw + squareWidth + bw, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);

		y += squareHeight + bh;
		SetDrawRect(xCenter - width / 2.0, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);
		SetDrawRect(xCenter - width / 2.0 + squareWidth + bw, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);
		SetDrawRect(xCenter - width / 2.0 + squareWidth + bw + squareWidth + bw, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);

		y += squareHeight + bh;
		SetDrawRect(xCenter - width / 2.0, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);
		SetDrawRect(xCenter - width / 2.0 + squareWidth + bw, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);
		SetDrawRect(xCenter - width / 2.0 + squareWidth + bw + squareWidth + bw, y, squareWidth, squareHeight);
		DrawTexture(instance.FullWhiteTex, color);
	}
	/// <summary>
	/// Draws a two-part icon in 70% of the cell: a full-width rectangle 70% tall raised by 15%, and
	/// below it a bar 120% as wide and 15% tall.
	/// </summary>
	static void DrawGalleryFloor(double xCenter, double yCenter, double width, double height, Floor floor, Color color)
	{
		width *= 0.7f;
		height *= 0.7f;
		double rectWidth = width * 1;
		double rectHeight = height * 0.7f;
		SetDrawRect(xCenter - rectWidth / 2.0, yCenter - rectHeight / 2.0 - height * 0.15f, rectWidth, rectHeight);
		DrawTexture(instance.FullWhiteTex, color);
		rectWidth = width * 1.2f;
		rectHeight = height * 0.15f;
		SetDrawRect(xCenter - rectWidth / 2.0, yCenter + height * 0.35f, rectWidth, rectHeight);
		DrawTexture(instance.FullWhiteTex, color);
	}
	/// <summary>
	/// Draws a text panel for an info floor while playing; an info string of "_" means nothing is
	/// shown.
	/// </summary>
	static void DrawInfo(double xCenter, double yCenter, double width, double height, Floor floor)
	{
		if (World.State != World.WS.Playing)
		{
			return;
		}
		if (floor.info == "_")
		{
			return;
		}
		// The panel is 8 cells wide and 3 cells tall, scaled by the outer level width over 9, so a
		// 9-wide level uses exactly that size.
		float scale = floor.OuterLevel.width / 9f;
		float w = (float)width * 8 * scale;
		float h = (float)height * 3 * scale;
		// The panel eases in with QuadOut of AnimT, sliding from 3.75 to 3 cells away from the
		// floor. Under the localization test it is fully shown only while a block stands on the
		// floor.
		float t = Util.QuadOut(floor.AnimT);
		if (TestLocalization.active)
		{
			t = floor.OuterLevel.blocks[floor.xpos, floor.ypos] == null ? 0 : 1;
		}
		float mainAT = Mathf.Lerp(0, 1, t);
		float hOffset = 0;
		float vOffset = Mathf.Lerp((float)height * 3.75f, (float)height * 3, t);
		// Floors past the middle row flip the offset's sign, so the panel appears on the opposite
		// vertical side of the floor.
		if (floor.ypos > floor.OuterLevel.height / 2)
		{
			vOffset *= -1;
		}
		SetDrawRect(xCenter - w / 2 - hOffset, yCenter - h / 2 - vOffset, w, h);
		Color col = blackColor;
		col.a = mainAT * 0.5f;
		DrawTexture(instance.FullWhiteTex, col);
		// The text box is 93% of the panel with a font size of 12% of its height, and the text is
		// localized only when localizeInfo is set.
		int fontsize = (int)(h * 0.12f);
		float textWidth = w * 0.93f;
		float textHeight = h * 0.93f;
		SetDrawRect(xCenter - textWidth / 2 - hOffset, yCenter - textHeight / 2 - vOffset, textWidth, textHeight);
		col = Color.white;
		col.a = mainAT;
		string str = floor.info;
		if (floor.localizeInfo)
		{
			str = Localization.Localize(str);
		}
		DrawText(str, col, TextAnchor.MiddleCenter, fontsize, SquareFont.Main);
	}
	/// <summary>
	/// Draws a faint pulsing highlight, with alpha between 0.1 and 0.2, over hovered cells that are
	/// at most half of blockWLast wide.
	/// </summary>
	static void DrawInspectHover(double centerX, double centerY, double width, double height)
	{
		if (width > blockWLast / 2)
		{
			return;
		}
		SetDrawRect(centerX - width / 2, centerY - height / 2, width, height);
		Color col = Color.white;
		col.a = Mathf.Lerp(0.1f, 0.2f, (Mathf.Sin(World.InspectAnimT * 5) / 2) + 0.5f);
		DrawTexture(instance.FullWhiteTex, col);
	}
	/// <summary>
	/// Draws a white vertical shine that sweeps across a block's sub-level. It is skipped in dev
	/// shrink mode unless screenshotting, for wall-filled sub-levels, and for the outermost block
	/// in grid style.
	/// </summary>
	static void DrawFlipShine(double xc, double yc, double width, double height, Block block, bool flipH,
		bool cloneFade, int depth)
	{
		if (Controls.devShrinkScreenDown && !World.ScreenshottingBlocks)
		{
			return;
		}
		if (block.SubLevel.FilledWithWalls)
		{
			return;
		}
		if (DrawStyle == DS.GRID && depth == 0)
		{
			return;
		}
		// Alpha falls as the block grows: 0.18 - log10(fraction + 0.5), capped at 0.22, then
		// scaled by flipIntensity. Half the screen gives 0.18; a tenth of the screen gives about
		// 0.40, which is capped to 0.22. Screenshots scale the fraction by 0.2, so they get a
		// stronger shine.
		float fractionOfScreen = ((float)width + (float)height) / 2 / screenHeight;
		if (World.ScreenshottingBlocks)
		{
			fractionOfScreen *= 0.2f;
		}
		float alpha = -Mathf.Log10(fractionOfScreen + 0.5f);
		alpha += 0.18f;
		alpha = Mathf.Min(alpha, 0.22f);
		alpha *= flipIntensity(block, cloneFade);
		Color col = new Color(1, 1, 1, alpha);
		EnableClampAndStack(xc - width / 2, yc - height / 2, width, height);
		// MiscAnimT * 0.5 cycles through 0 to 1.3, and the shine shows only while t is below 1,
		// leaving a pause between sweeps. Flipped blocks run the sweep backwards, and screenshots
		// freeze it at 0.43.
		float t = ((block.MiscAnimT * 0.5f) + 0) % 1.3f;
		if (World.ScreenshottingBlocks)
		{
			t = 0.43f;
		}
		if (t < 1)
		{
			if (flipH || block.SpecialEffect == Block.SE.FlipH)
			{
				if (!World.ScreenshottingBlocks)
				{
					t = 1 - t;
				}
			}
			// The shine width grows to 40% of the block at the midpoint and shrinks back, while
			// its position runs through QuadInOut twice, so it lingers at the edges and crosses
			// the middle quickly. Clamping from EnableClampAndStack keeps it inside the block.
			double shineWidth = 0;
			if (t < 0.5f)
			{
				shineWidth = 0.4f * width * Util.QuadIn(t * 2);
			}
			else
			{
				shineWidth = 0.4f * width * Util.QuadIn(1 - ((t - 0.5f) * 2));
			}
			t = Util.QuadInOut(t);
			t = Util.QuadInOut(t);
			SetDrawRect(Mathf.Lerp((float)(xc - width / 2), (float)(xc + width / 2), t) - shineWidth / 2,
				yc - height / 2, shineWidth, height);
			DrawTexture(instance.FullWhiteTex, col);
		}
	}
	/// <summary>
	/// Derives a line colour from the block's hue, saturation and value, where value is floored at
	/// 0.4 and scaled by 0.8 - 0.4 * log base 20 of the screen fraction. A fraction of 1 gives 0.8,
	/// and 0.05 gives 1.2, so smaller lines come out brighter.
	/// </summary>
	static Color LineColor(Block block, bool active, double fractionOfScreen)
	{
		float val = Mathf.Max(block.val, 0.4f);
		val *= -0.4f * Mathf.Log((float)(fractionOfScreen + 0), 20) + 0.8f;
		// Active lines use 85% saturation and 90% value; inactive lines keep full saturation at
		// 25% value.
		if (active)
		{
			float hue = (block.hue + hueOffset) % 1;
			float sat = block.sat * 0.85f;
			val *= 0.9f;
			return HSVToRGBGUI(hue, sat, val, 1);
		}
		float inactiveHue = (block.hue + hueOffset) % 1;
		float inactiveSat = block.sat;
		val *= 0.25f;
		return HSVToRGBGUI(inactiveHue, inactiveSat, val, 1);
	}
	/// <summary>
	/// Draws every unlock line from a portal's cell, offset by the line's dx and dy in cells (dy
	/// grows upward, so it is subtracted), in one of five shapes.
	/// </summary>
	static void DrawPortalLines(Floor floor, double childX, double childY,
		double staticChildWidth, double staticChildHeight, int xpos, int ypos,
		Color lineColorActive, Color lineColorInactive, bool lit)
	{
		foreach (Floor.UnlockLine line in floor.UnlockLines)
		{
			// While screenshotting, unlit lines are skipped; otherwise lit and unlit lines are
			// both drawn, in the active and inactive colours respectively.
			bool lineLit = line.lit || World.ScreenshottingBlocks;
			if (lineLit != line.lit)
			{
				continue;
			}
			// The shift is applied to childX and childY themselves, so it carries into every later
			// line in this loop.
			if (line.finishToReception)
			{
				childX += (float)staticChildWidth * 3;
				childY += (float)staticChildWidth * 2;
			}
			float fromX = (float)childX;
			float fromY = (float)childY;
			float toX = (float)(childX + line.dx * staticChildWidth);
			float toY = (float)(childY - line.dy * staticChildHeight);
			// The last-portal end and the finish-to-reception start are pulled in by 0.57 cell
			// widths.
			if (line.lastPortal)
			{
				toX -= (float)staticChildWidth * 0.57f;
			}
			if (line.finishToReception)
			{
				fromX += (float)staticChildWidth * 0.57f;
			}
			Color lineColor = lineColorActive;
			if (!lineLit)
			{
				lineColor = lineColorInactive;
			}
			// Width is 12% of a cell (32% for thick lines) with a minimum of 1 pixel, split around
			// the centre line: width 5 gives sm 2 before it and sp 3 after it.
			int lineWidth = (int)(staticChildWidth * 0.12f);
			if (line.thick)
			{
				lineWidth = (int)(staticChildWidth * 0.32f);
			}
			bool thick = line.thick;
			if (lineWidth < 1)
			{
				lineWidth = 1;
			}
			int sm = lineWidth / 2;
			int sp = lineWidth - sm;
			if (line.shape == Floor.LS.Straight)
			{
				DrawPortalLine(fromX, fromY, toX, toY, sm, sp, lineColor, thick);
			}
			else if (line.shape == Floor.LS.HorizFirstL)
			{
				DrawPortalLine(fromX, fromY, toX, fromY, sm, sp, lineColor, thick);
				DrawPortalLine(toX, fromY, toX, toY, sm, sp, lineColor, thick);
			}
			else if (line.shape == Floor.LS.VertFirstL)
			{
				DrawPortalLine(fromX, fromY, fromX, toY, sm, sp, lineColor, thick);
				DrawPortalLine(fromX, toY, toX, toY, sm, sp, lineColor, thick);
			}
			else if (line.shape == Floor.LS.HorizFirstS)
			{
				float sXc = (float)(childX + Mathf.Sign(line.dx) * staticChildWidth);
				DrawPortalLine(fromX, fromY, sXc, fromY, sm, sp, lineColor, thick);
				DrawPortalLine(sXc, toY, toX, toY, sm, sp, lineColor, thick);
				if (line.dy != 0)
				{
					DrawPortalLine(sXc, fromY, sXc, toY, sm, sp, lineColor, thick);
				}
			}
			else if (line.shape == Floor.LS.VertFirstS)
			{
				float sYc = (float)(childY - Mathf.Sign(line.dy) * staticChildHeight);
				DrawPortalLine(fromX, fromY, fromX, sYc, sm, sp, lineColor, thick);
				DrawPortalLine(toX, sYc, toX, toY, sm, sp, lineColor, thick);
				if (line.dx != 0)
				{
					DrawPortalLine(fromX, sYc, toX, sYc, sm, sp, lineColor, thick);
				}
			}
		}
	}
	/// <summary>
	/// Draws one axis-aligned segment as a rectangle. The ends are sorted first so the bounds have
	/// min before max for lines drawn in any direction, then widened by sm before and sp after.
	/// </summary>
	static void DrawPortalLine(float fromX, float fromY, float toX, float toY, int sm, int sp, Color lineColor, bool thick)
	{
		if (toX < fromX)
		{
			float tmp = fromX;
			fromX = toX;
			toX = tmp;
		}
		if (toY < fromY)
		{
			float tmp = fromY;
			fromY = toY;
			toY = tmp;
		}
		SetDrawRectBounds(fromX - sm, fromY - sm, toX + sp, toY + sp);
		if (thick)
		{
			DrawTexture(instance.FullWhiteTex, lineColor);
		}
		else
		{
			DrawTexture(instance.FullWhiteTex, lineColor);
		}
	}
	/// <summary>
	/// Stacks rule glyphs down the first column of the sub-level's grid, one cell per enabled
	/// setting, at 75% of the cell size and 35% black; disabled settings leave no gap.
	/// </summary>
	static void DrawGlyphs(DrawTicket ticket)
	{
		Level level = ticket.block.SubLevel;
		double cellWidth = ticket.width / level.width;
		double cellHeight = ticket.height / level.height;
		double glyphWidth = cellWidth * 0.75;
		double glyphHeight = cellHeight * 0.75;
		double xc = ticket.x - ticket.width / 2 + cellWidth / 2;
		double yc = ticket.y - ticket.height / 2 + cellHeight / 2;
		Color glyphColor = blackColor;
		glyphColor.a = 0.35f;

		if (World.showAttemptOrder)
		{
			SetDrawRect(xc - glyphWidth / 2, yc - glyphHeight / 2, glyphWidth, glyphHeight);
			DrawTexture(instance.Order, glyphColor);
			yc += cellHeight;
		}
		if (World.shedEnabled)
		{
			SetDrawRect(xc - glyphWidth / 2, yc - glyphHeight / 2, glyphWidth, glyphHeight);
			DrawTexture(instance.Shed, glyphColor);
			yc += cellHeight;
		}
		if (World.innerPushEnabled)
		{
			SetDrawRect(xc - glyphWidth / 2, yc - glyphHeight / 2, glyphWidth, glyphHeight);
			DrawTexture(instance.InnerPush, glyphColor);
			yc += cellHeight;
		}
	}
	/// <summary>
	/// Gives a short prefix for two demo areas and an empty string for all others.
	/// </summary>
	static string demoAreaName(string areaName)
	{
		if (areaName == "Area_Intro")
		{
			return "a";
		}
		else if (areaName == "Area_Enter")
		{
			return "b";
		}
		return "";
	}
	static void DrawAreaName(DrawTicket ticket)
	{
		// the index shows the name of the area whose block the player stands under
		Level level = ticket.block.SubLevel;
		// A name is shown only while hubAreaNameT is positive, and that value also serves as the
		// text alpha. The text sits in the top 20% of the block at 8% of its height, and in the
		// demo it gets a prefix when the area has one.
		string area = level.hubAreaName == "Area_Index" ? level.indexDisplayName : level.hubAreaName;
		if (!ShouldDisplayAreaName(area) || level.hubAreaNameT <= 0)
		{
			return;
		}
		string text = _(area);
		if (World.Demo && demoAreaName(area) != "")
		{
			text = demoAreaName(area) + ". " + text;
		}
		float h = (float)ticket.height;
		SetDrawRect(ticket.x - ticket.width / 2, ticket.y - h / 2, ticket.width, h * 0.2f);
		Color col = Color.white;
		col.a = level.hubAreaNameT;
		DrawText(text, col, TextAnchor.MiddleCenter, (int)(h * 0.08f), SquareFont.Main);
	}
	/// <summary>
	/// Shows control hints beside the focused level, or centred in the left margin of the screen in
	/// screen-space mode; mobile platforms show none.
	/// </summary>
	static void DrawControlsText(float focusX, float focusY, float focusW, float focusH, float centeredSize)
	{
		if (World.OnMobilePlatform())
		{
			return;
		}
		float posX;
		float posY;
		float textSize;
		float vertDist;
		if (UseScreenSpaceControls())
		{
			textSize = screenHeight * 0.1f;
			posY = screenHeight / 2;
			posX = ((screenWidth - centeredSize) / 2) / 2;
			vertDist = textSize * 1.5f;
		}
		else
		{
			textSize = focusH * 0.14f;
			posY = focusY;
			posX = focusX - focusW / 2 - (textSize * 2);
			vertDist = textSize * 1.5f;
		}
		int fontsize = PauseMenuFontSize();
		Color col = Color.white;
		// The first puzzle, the hub on an empty save, and localization test mode 1 show the move
		// hints. On the title camera their alpha is Lerp(-8, 1, TitleT), which stays at zero or
		// below until TitleT reaches 8/9.
		if (World.currentLevelName == "first_puzzle" ||
			((World.InHub() && SaveFile.IsEmpty(SaveFile.Current)) ||
			TestLocalization.active && TestLocalization.showControls == 1))
		{
			// Beginning of tutorial, move
			float mod = 1;
			if (CameraMode == CM.Title)
			{
				mod = Mathf.Lerp(-8, 1, TitleT);
			}
			col.a = mod;

			posY -= vertDist * 0.4f;
			DrawControl("MoveNR", "", "", posX, posY, fontsize, col);

			posY += vertDist * 0.8f;
			DrawControl("Move", Localization.Localize("Control_Move"), "", posX, posY, fontsize, col);
		}
		else if (!World.InHub() &&
			 ((World.NexusAreaCameFrom == "Area_Intro" && World.currentLevelName != "custom_level" && World.currentLevelName != "first_puzzle") ||
			  TestLocalization.active && TestLocalization.showControls == 2))
		{
			// On an unwon second puzzle each hint fades in 2.5 time units after the previous one:
			// with ControlsFadeT at 4, Undo has alpha 1, Redo 0.5 and Restart 0.
			bool fadeIn = World.currentLevelName == "second_puzzle" && !SaveFile.IsLevelWon("second_puzzle");
			float fadeInBaseTime = 1;
			float fadeInShift = 2.5f;
			posY -= vertDist * 2;
			if (fadeIn)
			{
				col.a = Mathf.Clamp((World.ControlsFadeT - fadeInBaseTime) - (fadeInShift * 0), 0, 1);
			}
			DrawControl("Undo", Localization.Localize("Control_Undo"), "", posX, posY, fontsize, col);

			posY += vertDist;
			if (fadeIn)
			{
				col.a = Mathf.Clamp((World.ControlsFadeT - fadeInBaseTime) - (fadeInShift * 1), 0, 1);
			}
			DrawControl("Redo", Localization.Localize("Control_Redo"), "", posX, posY, fontsize, col);

			posY += vertDist;
			if (fadeIn)
			{
				col.a = Mathf.Clamp((World.ControlsFadeT - fadeInBaseTime) - (fadeInShift * 2), 0, 1);
			}
			DrawControl("Restart", Localization.Localize("Control_ResetPuzzle"), "", posX, posY, fontsize, col);

			posY += vertDist;
			if (fadeIn)
			{
				col.a = Mathf.Clamp((World.ControlsFadeT - fadeInBaseTime) - (fadeInShift * 3), 0, 1);
			}
			DrawControl("Pause", Localization.Localize("Control_Menu"), "", posX, posY, fontsize, col);

			posY += vertDist;
			if (fadeIn)
			{
				col.a = Mathf.Clamp((World.ControlsFadeT - fadeInBaseTime) - (fadeInShift * 4), 0, 1);
			}
			DrawControl("", Localization.Localize("Control_UndoAReset"), "", posX, posY, fontsize, col);
		}
		else if (World.currentLevelName == "squash_inside_3" ||
			 World.currentLevelName == "eat_4_sides" ||
			 World.currentLevelName == "eat_long_line")
		{
			DrawControl("ZoomIn", Localization.Localize("Control_ZoomIn"), "", posX, posY, fontsize, col);
		}
	}
	/// <summary>
	/// Draws one control hint centred at the given point as an icon with the label below it, or as
	/// the binding text plus the label when no icon is chosen. An empty group name uses the current
	/// control scheme.
	/// </summary>
	static void DrawControl(string actionName, string displayName, string groupName,
		float xCenter, float yCenter, int fontSize, Color color)
	{
		if (World.trailerEnd)
		{
			return;
		}
		string bindingDisplay = "";
		Texture bindingIcon = null;

		if (groupName == "")
		{
			groupName = Controls.pi.currentControlScheme;
		}
		if (actionName == "Move")
		{
			bindingDisplay =
				Controls.BindingDisplay("Up", groupName) + "\n" +
				Controls.BindingDisplay("Down", groupName) + "\n" +
				Controls.BindingDisplay("Left", groupName) + "\n" +
				Controls.BindingDisplay("Right", groupName);
			// Move uses a single icon only when the four directions read exactly as WASD or the
			// D-pad; any other binding is shown as four lines of text.
			if (bindingDisplay == "W\nS\nA\nD")
			{
				bindingIcon = instance.WASD;
			}
			else if (bindingDisplay == "D-Pad/Up\nD-Pad/Down\nD-Pad/Left\nD-Pad/Right")
			{
				bindingIcon = instance.Dpad;
			}
		}
		else if (actionName == "MoveNR")
		{
			// MoveNR picks an icon for the gamepad and keyboard schemes and falls back to text for
			// any other scheme.
			if (groupName == "Gamepad")
			{
				bindingIcon = instance.LeftStick;
			}
			else if (groupName == "Keyboard&Mouse")
			{
				bindingIcon = instance.ArrowKeys;
			}
			else
			{
				bindingDisplay =
					Controls.BindingDisplay("UpNR", groupName) + "\n" +
					Controls.BindingDisplay("DownNR", groupName) + "\n" +
					Controls.BindingDisplay("LeftNR", groupName) + "\n" +
					Controls.BindingDisplay("RightNR", groupName);
			}
		}
		else if (actionName == "ZoomIn")
		{
			bindingIcon = instance.MouseZoom;
		}
		else if (actionName == "Submit" && groupName == "Keyboard&Mouse")
		{
			bindingIcon = instance.EnterSpace;
		}
		else if (actionName != "")
		{
			bindingIcon = Controls.ControlIcon(actionName, groupName);
			if (bindingIcon == null)
			{
				bindingDisplay = Controls.BindingDisplay(actionName, groupName);
			}
		}

		float side = Mathf.Min(screenWidth, screenHeight);
		float height = side;
		SetDrawRect(xCenter - height / 2, yCenter - height / 2, height, height);

		string text;
		if (bindingIcon == null)
		{
			text = bindingDisplay + "\n" + displayName;

			// An empty action name draws only the label, in a rectangle twice as tall as it is
			// wide: 22% of the shorter screen side, or 15% in screen-space mode.
			if (actionName == "")
			{
				text = displayName;
				height = side * 0.22f;
				if (UseScreenSpaceControls())
				{
					height = side * 0.15f;
				}
				SetDrawRect(xCenter - height / 2, yCenter - height, height, height * 2);
			}

			DrawText(text, color, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);
		}
		else
		{
			// The icon side is 7% of the shorter screen side, 9% for keyboard, and 13% for the
			// wide icons. The label is pushed down by a quarter of that, and the icon is drawn
			// centred half a side above it, a further half side for the D-pad, at half the hint's
			// alpha.
			height = side * 0.07f;
			if (groupName == "Keyboard&Mouse")
			{
				height = side * 0.09f;
			}
			if (bindingIcon == instance.ArrowKeys ||
				bindingIcon == instance.WASD ||
				bindingIcon == instance.MouseZoom)
			{
				height = side * 0.13f;
			}
			drawRect.y += height * 0.25f;
			yCenter += height * 0.25f;
			DrawText("\n" + displayName, color, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);
			if (bindingIcon == instance.Dpad)
			{
				yCenter -= height / 2;
			}
			yCenter -= height / 2;
			SetDrawRect(xCenter - height / 2, yCenter - height / 2, height, height);
			Color iconColor = neutralColor;
			iconColor.a = color.a * 0.5f;
			DrawTexture(bindingIcon, iconColor);
		}
	}
}
