/*
 * Runs a looping showcase animation of the block grid. ShowInit allocates one ShowBlock per grid
 * cell and reads title target positions from the opaque pixels of a texture. ShowStart resets
 * every block to its cell and begins with a file-in. Each frame ShowUpdate advances showT and
 * recomputes block positions, and ShowDraw renders them. When a segment's length elapses,
 * PickNextShow steps a seven-step cycle and calls the Init method that seeds that segment's static
 * arrays, so ShowInit must run before ShowStart, and ShowStart before update and draw. The rest of
 * the file declares general drawing enums, tickets, queues, colors and settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using static Util;

public partial class Draw : MonoBehaviour {

	/// <summary>
	/// Per-block animation state in units of the show square, where 1 is its full side. x/y/w/h are
	/// rewritten each frame by ShowUpdate and read by ShowDraw. xStart/yStart is the resting
	/// position, xFrom/yFrom and xTo/yTo are the ends of a shuffle move, and wStart/hStart is the
	/// resting size.
	/// </summary>
	private class ShowBlock {
		public float x;
		public float y;
		public float w;
		public float h;
		public float xStart;
		public float yStart;
		public float xFrom;
		public float yFrom;
		public float xTo;
		public float yTo;
		public float wStart;
		public float hStart;
		public int xInt;
		public int yInt;
	}
	//Cartesian Origin, UV Origin is bottom-left.
	private enum S {
		FileIn,
		Ocean,
		Shuffle,
		Title,
		Pulse,
	}


	/// <summary>
	/// Per-cell start delay for file-in, roughly 0 to 1, scaled by fileInMaxOffset at use; filled
	/// by InitFileIn.
	/// </summary>
	private static float[] fileInOffsets = new float[numBlocks];


	/// <summary>
	/// oceanIntensity is ramped down early enough to reach zero about oceanPause seconds before the
	/// segment ends; oceanDir is -1 or 1 and sets whether y sways with or against x.
	/// </summary>
	private static float oceanLength = 11.0f;
	private static float oceanPause = 0.75f;
	private static float oceanDir = 1f;


	/// <summary>
	/// Every block's 6 s shuffle move starts within the first 6 s, so all blocks settle before 13
	/// s.
	/// </summary>
	private static float shuffleLength = 13f;
	private static float[] shuffleOffsets = new float[numBlocks];
	private static int[] shuffleFrom = new int[numBlocks];
	private static int[] shuffleTo = new int[numBlocks];
	/// <summary>
	/// InitShuffle copies this as-is into shuffleTo, so each entry must be a valid cell index
	/// before a Color shuffle runs.
	/// </summary>
	public static int[] shuffleColorTargets = new int[numBlocks];
	private enum Shuffle {
		Standard,
		Random,
		Color,
	}
	private static Shuffle shuffle = Shuffle.Standard;


	/// <summary>
	/// Fly-in: a random delay of up to 3 s, then 8 s of travel (11 - 3). Fly-out: a delay of up to
	/// 3 s, then 5 s of travel (8 - 3). Every block is back by 11 + 0 + 8 = 19 s, inside the 20 s
	/// segment.
	/// </summary>
	private static float titleLength = 20f;
	private static float titleInMaxOffset = 3f;
	private static float titleInLength = 11f;
	private static float titleHoldLength = 0f;
	private static float titleOutLength = 8f;
	private static float[] titleOffsets = new float[numBlocks];
	/// <summary>
	/// titlePos holds the pixel column and row of opaque title pixels; titleFloatPos holds the
	/// matching targets in show units.
	/// </summary>
	private static Vector2Int[] titlePos = new Vector2Int[numBlocks];
	private static Vector2[] titleFloatPos = new Vector2[numBlocks];


	/// <summary>
	/// Pulse grows until pulseLengthA and shrinks back until pulseLengthB. Each block is delayed by
	/// up to pulseMaxOffset and takes pulseInLength per swing.
	/// </summary>
	private static float pulseLengthA = 2f;
	private static float pulseLengthB = 4f;
	private static float pulseLength = 4.5f;
	private static float pulseMaxOffset = 1.4f;
	private static float pulseInLength = 0.6f;


	/// <summary>
	/// Creates every ShowBlock at its resting size, then scans the title texture to build the
	/// per-block title targets used by the Title segment.
	/// </summary>
	private static void ShowInit() {
		showBlocks = new ShowBlock[numBlocks];
		for(int i=0; i<showBlocks.Length; i++) {
			int xInt = i % cols;
			int yInt = Mathf.FloorToInt(i / cols);
			ShowBlock sb = new ShowBlock {
				w = 1/(float)cols,
				h = 1/(float)rows,
				xInt = xInt,
				yInt = yInt,
			};
			sb.wStart = sb.w;
			sb.hStart = sb.h;
			showBlocks[i] = sb;
		}

		// GetPixels needs a readable texture and returns pixels row by row from the bottom-left,
		// so x and y track each pixel's column and row. Only the first numBlocks opaque pixels are
		// stored, though numTitleBlocks keeps counting past that.
		Color[] pixels = ((Texture2D)instance.TitleShow).GetPixels();
		int numTitleBlocks = 0;
		int x = 0;
		int y = 0;
		titleTexWidth = instance.TitleShow.width;
		foreach(Color c in pixels) {
			if(c.a != 0) {
				if(numTitleBlocks < numBlocks) {
					titlePos[numTitleBlocks] = new Vector2Int(x, y);
				}
				numTitleBlocks++;
			}
			x++;
			if(x == titleTexWidth) {
				x = 0;
				y++;
			}
		}
		// Each block takes a stored title pixel counted backwards from entry 2076. y is measured
		// downward from 0.68. Both axes divide by the texture width, so the pixels stay square.
		for(int i=0; i<showBlocks.Length; i++) {
			titleFloatPos[i] = new Vector2 {
				x = (titlePos[2076 - i].x / (float)titleTexWidth),
				y = 0.68f - (titlePos[2076 - i].y / (float)titleTexWidth)
			};
		}
	}
	/// <summary>
	/// Sets every block's start, from and to positions to its own cell and sets the identity
	/// mapping in shuffleTo. showIndex 1 makes the next PickNextShow go to Ocean. The first file-in
	/// is forced slow and enters along +y.
	/// </summary>
	public static void ShowStart() {
		showLeaving = false;
		showTransitionT = 0f;
		showT = 0;
		showIndex = 1;
		shuffle = Shuffle.Standard;
		for(int i=0; i<showBlocks.Length; i++) {
			shuffleFrom[i] = i;
			shuffleTo[i] = i;
			ShowBlock sb = showBlocks[i];
			int xInt = i % cols;
			int yInt = Mathf.FloorToInt(i / cols);
			sb.xTo = intCoordToFloatPos(xInt);
			sb.yTo = intCoordToFloatPos(yInt);
			sb.xFrom = sb.xTo;
			sb.yFrom = sb.yTo;
			sb.xStart = sb.xTo;
			sb.yStart = sb.yTo;
		}
		fileIn = true;
		InitFileIn(true, false, true);
		show = S.FileIn;
	}
	/// <summary>
	/// Divides a cell index by 46 to get a position in show units; for example, cell 23 gives 0.5.
	/// </summary>
	private static float intCoordToFloatPos(float xOrYCoord) {
		return xOrYCoord / (float)46;
	}
	/// <summary>
	/// Cycles showIndex through 0..6: file-out, file-in, Ocean, Title, Pulse, reversed Pulse,
	/// Shuffle. It then initialises that segment; showT restarts at zero for every segment.
	/// </summary>
	private static void PickNextShow() {
		showT = 0;
		showIndex++;
		if(showIndex == 7) {
			showIndex = 0;
		}

		if(showIndex == 0) {
			show = S.FileIn;
			fileIn = false;
			InitFileIn(false);
		}
		else if(showIndex == 1) {
			show = S.FileIn;
			fileIn = true;
			// The file-in uses the opposite speed to the file-out just played.
			InitFileIn(true, !lastFileInWasFast);
		}
		else if(showIndex == 2) {
			show = S.Ocean;
			oceanIntensity = 0f;
			// The integer Range excludes its maximum, so this is a fair choice between -1 and 1.
			oceanDir = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
		}
		else if(showIndex == 3) {
			InitTitle();
			show = S.Title;
		}
		else if(showIndex == 4) {
			pulseReverse = false;
			show = S.Pulse;
		}
		else if(showIndex == 5) {
			pulseReverse = true;
			show = S.Pulse;
		}
		else if(showIndex == 6) {
			InitShuffle();
			show = S.Shuffle;
		}
	}
	/// <summary>
	/// Updates the fade transition and escape/cancel handling, advances the segment clock, then
	/// recomputes every block's x, y, w and h for the current segment.
	/// </summary>
	private static void ShowUpdate() {
		if(World.State != World.WS.Show && !PauseMenu.InShowMenu()) { return; }
		// The segment clock only runs once the fade-in has reached 1, or while leaving.
		bool firstBoot = (showTransitionT == 1f || showLeaving);
		// Escape opens the show pause menu only once the fade is at least halfway in. Undo or
		// cancel before that point starts leaving instead.
		if(Controls.escapePressed && !showLeaving && showTransitionT >= 0.5f) {
			World.State = World.WS.Paused;
			PauseMenu.Menu = PauseMenu.M.Show;
			PauseMenu.Select = 0;
			PauseMenu.UpdateOptionNames();
			FMODSquare.PlayMenuOpen();
		}
		else if(!showLeaving && showTransitionT < 0.5f) {
			if(Controls.undo || Controls.cancelPressed) {
				FMODSquare.PlayMenuSelect();
				showLeaving = true;
			}
		}

		if(showLeaving) {
			// At 0.35 per second a full fade takes about 2.9 s. The world returns to Playing once
			// the fade drops below zero.
			showTransitionT -= Time.deltaTime * 0.35f;
			if(showTransitionT < 0f) {
				World.State = World.WS.Playing;
			}
		}
		else {
			showTransitionT += Time.deltaTime * 0.35f;
			if(showTransitionT > 1f) {
				showTransitionT = 1f;
			}
		}
		if(firstBoot) {
			// Holding redo plays the show four times faster.
			if(Controls.redo) {
				showT += Time.deltaTime * 4f;
			}
			else {
				showT += Time.deltaTime;
			}
			if(show == S.FileIn) {
				if(showT >= fileInLength) {
					PickNextShow();
				}
			}
			else if(show == S.Ocean) {
				float speed = 0.35f;
				float tOffset = Time.deltaTime;
				if(Controls.redo) {
					tOffset = Time.deltaTime * 4f;
				}
				// With speed 0.35, the ramp takes 1/0.35 ≈ 2.86 s. The ramp down starts when under
				// 2.86 s remain before the pause, at about 11 - 0.75 - 2.86 ≈ 7.4 s, and reaches
				// zero near 10.25 s.
				if(oceanLength - oceanPause - showT < 1f/speed) {
					oceanIntensity -= tOffset * speed;
				}
				else {
					oceanIntensity += tOffset * speed;
				}
				oceanIntensity = Mathf.Clamp(oceanIntensity, 0.0f, 1.0f);
				if(showT >= oceanLength) {
					PickNextShow();
				}
			}
			else if(show == S.Shuffle) {
				if(showT >= shuffleLength) {
					PickNextShow();
				}
			}
			else if(show == S.Title) {
				if(showT >= titleLength) {
					PickNextShow();
				}
			}
			else if(show == S.Pulse) {
				if(showT >= pulseLength) {
					PickNextShow();
				}
			}
		}
		// The title shrinks ordinary blocks to 30% of their resting width.
		float wMin = showBlocks[0].wStart*0.3f;
		for(int i=0; i<showBlocks.Length; i++) {
			ShowBlock sb = showBlocks[i];
			// Block i takes its timing and offsets from the cell it currently occupies after
			// shuffling, not from its own index.
			int index = shuffleTo[i];
			if(show == S.FileIn) {
				// For example, in the fast variant a block with offset 0.5 starts at 0.5 × 2.75 =
				// 1.375 s and arrives 2 s later.
				float t = (showT - fileInOffsets[index]*fileInMaxOffset) * 1f/fileInMoveLength;
				t = Mathf.Clamp(t, 0.0f, 1.0f);
				sb.x = sb.xStart;
				sb.y = sb.yStart;
				sb.w = sb.wStart;
				sb.h = sb.hStart;
				if(fileIn) {
					t = QuadOut(t);
					t = QuadOut(t);
					if(fileX != 0) {
						// Entering blocks start 1.5 show widths away along the chosen axis; they
						// have zero size until their move begins.
						sb.x = sb.xStart + Mathf.Lerp(1.5f*fileX, 0f, t);
					}
					if(fileY != 0) {
						sb.y = sb.yStart + Mathf.Lerp(1.5f*fileY, 0f, t);
					}
					if(t == 0) {
						sb.w = 0;
						sb.h = 0;
					}
				}
				else {
					t = QuadIn(t);
					t = QuadIn(t);
					if(fileX != 0) {
						// Leaving blocks slide 1.5 widths the opposite way and take zero size once
						// they finish.
						sb.x = sb.xStart + Mathf.Lerp(0f, -1.5f*fileX, t);
					}
					if(fileY != 0) {
						sb.y = sb.yStart + Mathf.Lerp(0f, -1.5f*fileY, t);
					}
					if(t == 1) {
						sb.w = 0;
						sb.h = 0;
					}
				}
			}
			else if(show == S.Ocean) {
				// The phase grows with the cell index, so neighbouring cells sway slightly out of
				// step. The sway is scaled by oceanIntensity so it fades in and out.
				float amt = 0.015f*QuadOscillate(showT*0.5f + index*0.05f);
				amt = Mathf.Lerp(0.0f, amt, oceanIntensity);
				sb.x = sb.xStart + amt;
				sb.y = sb.yStart + amt*oceanDir;
			}
			else if(show == S.Pulse) {
				int xInt = index % cols;
				int yInt = Mathf.FloorToInt(index / cols);
				// For example, column 0 gives (1/45 - 0.5) × 2 ≈ -0.96 and column 22 gives about
				// 0.02. The sum of absolute values over 2 is a Manhattan distance from the centre,
				// from 0 to about 1.
				float distX = (xInt + 1f)/45f - 0.5f;
				float distY = (yInt + 0f)/45f - 0.5f;
				distX *= 2;
				distY *= 2;
				float offsetT = Mathf.InverseLerp(0f, 2f, Mathf.Abs(distX) + Mathf.Abs(distY));
				if(pulseReverse) {
					// Reversed pulse starts at the corners and moves inward.
					offsetT = 1f - offsetT;
				}
				float t = 0;
				// Centre blocks rise from 0 to 0.6 s and fall from 2 to 2.6 s. A corner block
				// (offsetT ≈ 1) rises from 1.4 to 2 s and falls from 3.4 to 4 s. After
				// pulseLengthB, t stays 0.
				if(showT < pulseLengthA) {
					t = (showT - offsetT * pulseMaxOffset) / pulseInLength;
				}
				else if(showT < pulseLengthB) {
					t = 1f - (showT - pulseLengthA - offsetT * pulseMaxOffset) / pulseInLength;
				}
				t = Mathf.Clamp(t, 0.0f, 1.0f);
				t = QuadInOut(t);
				// A block shrinks to 70% and moves outward by up to 0.035 of the square, then is
				// shifted by the amount it shrank.
				sb.w = sb.wStart*Mathf.Lerp(1.0f, 0.7f, t);
				sb.h = sb.w;
				sb.x = sb.xStart + Mathf.Lerp(0f, distX*0.035f, t);
				sb.y = sb.yStart + Mathf.Lerp(0f, distY*0.035f, t);
				sb.x -= (sb.w - sb.wStart);
				sb.y -= (sb.w - sb.wStart);
			}
			else if(show == S.Shuffle) {
				// The start delay is proportional to the target cell index: up to 6 s, followed by
				// a 6 s ease.
				float maxOffset = index/(float)showBlocks.Length;
				float t = (showT - maxOffset*6f)/6f;
				t = Mathf.Clamp(t, 0.0f, 1.0f);
				t = QuadInOut(t);
				sb.x = Mathf.Lerp(sb.xFrom, sb.xTo, t);
				sb.y = Mathf.Lerp(sb.yFrom, sb.yTo, t);
			}
			else if(show == S.Title) {
				Vector2 from = titleFloatPos[index];
				float toX = from.x;
				float toY = from.y;
				float scale = wMin;
				// The last block becomes a large square near the title instead of a title pixel;
				// ShowDraw draws it with the player texture.
				if(i == showBlocks.Length - 1) {
					scale = 0.202f;
					toX = 0.74f - scale/2f;
					toY = 0.674f - 0.129f - scale/2f;
				}
				float t = 0;
				if(showT < titleInLength) {
					if(i == showBlocks.Length - 1) {
						// The last block always gets the full 3 s delay, so it lands last, exactly
						// at titleInLength.
						titleOffsets[i] = 1f;
					}
					t = (showT - titleOffsets[i] * titleInMaxOffset) / (titleInLength - titleInMaxOffset);
				}
				else if(showT < (titleInLength + titleHoldLength)) {
					t = 1f;
				}
				else {
					if(i == showBlocks.Length - 1) {
						// On the way out the last block has no delay, so it leaves first.
						titleOffsets[i] = 0f;
					}
					t = (showT - (titleInLength + titleHoldLength) - titleOffsets[i] * titleInMaxOffset) / (titleOutLength - titleInMaxOffset);
					t = 1f - t;
				}
				t = Mathf.Clamp(t, 0.0f, 1.0f);
				// SmoothStep followed by QuadOut makes a soft start and a strongly eased landing.
				t = Mathf.SmoothStep(0.0f, 1.0f, t);
				t = QuadOut(t);
				sb.x = Mathf.Lerp(sb.xStart, toX, t);
				sb.y = Mathf.Lerp(sb.yStart, toY, t);
				sb.w = Mathf.Lerp(sb.wStart, scale, t);
				sb.h = sb.w;
			}
		}
	}
	/// <summary>
	/// Dims the screen during the first half of the fade, then draws blocks in a centred square
	/// during the second half, under a black overlay that clears as the fade completes.
	/// </summary>
	private static void ShowDraw() {
		if(World.State != World.WS.Show && !PauseMenu.InShowMenu()) { return; }
		// transT0 covers fade values 0 to 0.5 and transT1 covers 0.5 to 1, each eased.
		float transT0 = showTransitionT/0.5f;
		transT0 = Mathf.Clamp(transT0, 0f, 1f);
		transT0 = QuadInOut(transT0);
		float transT1 = (showTransitionT - 0.5f)/0.5f;
		transT1 = Mathf.Clamp(transT1, 0f, 1f);
		transT1 = QuadInOut(transT1);

		SetDrawRect(0, 0, screenWidth, screenHeight);
		Color blackWithTrans = Color.black;
		blackWithTrans.a = transT0*0.5f;
		DrawTexture(instance.FullWhiteTex, blackWithTrans);

		Color gray = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		sourceRect.width = 1/(float)cols;
		sourceRect.height = 1/(float)rows;
		// The square's side is the smaller screen dimension times focusFractHub.
		float sizeMin = Mathf.Min(Draw.screenWidth, Draw.screenHeight)*Draw.focusFractHub;
		float sizeW = sizeMin;
		float sizeH = sizeW;
		float hubXOffset = 0f;
		float hubYOffset = 0f;
		float myStartX = screenWidth/2;
		float myStartY = screenHeight/2;
		float cornerX = myStartX - sizeW/2 + hubXOffset;
		float cornerY = myStartY - sizeH/2 + hubYOffset;
		if(transT1 > 0f) {
			for(int i=0; i<showBlocks.Length; i++) {
				ShowBlock sb = showBlocks[i];
				SetDrawRect(cornerX + sb.x*sizeW, cornerY + sb.y*sizeH, sb.w*sizeW, sb.h*sizeH);
				// The atlas cell comes from i, not shuffleTo, so each block keeps its own picture
				// while its position moves. The row is flipped because UV y starts at the bottom.
				sourceRect.x = (i % cols)/(float)cols;
				float yInt = Mathf.FloorToInt(i / cols);
				sourceRect.y = (rows - 1 - yInt)/(float)rows;
				if(show == S.Title && i == showBlocks.Length - 1) {
					// Rect is a struct, so this copies the full rect; the width and height are
					// reset at the top of the next draw.
					sourceRect = Draw.sourceRectFull;
					DrawTexture(instance.ShowPlayerTex, gray);
				}
				else {
					DrawTexture(instance.AllBlocksShaderTex, gray);
				}
			}
			SetDrawRect(0, 0, screenWidth, screenHeight);
			// Overlay alpha goes from 0.5 to 0 as transT1 goes from 0 to 1.
			blackWithTrans = new Color(0.0f, 0.0f, 0.0f, (1.0f - transT1)*0.5f);
			DrawTexture(instance.FullWhiteTex, blackWithTrans);
		}

		// The pause menu adds a further 20% black over the show.
		if(World.State == World.WS.Paused) {
			SetDrawRect(0, 0, screenWidth, screenHeight);
			DrawTexture(instance.FullWhiteTex, new Color(0.0f, 0.0f, 0.0f, 0.2f));
		}
	}

	/// <summary>
	/// Picks speed and direction for a file-in or file-out and fills fileInOffsets. forceSpeed
	/// replaces the coin flip with forceFast. first forces the +y direction.
	/// </summary>
	private static void InitFileIn(bool forceSpeed, bool forceFast = false, bool first = false) {
		bool fast = (UnityEngine.Random.Range(0, 2) == 0);
		if(forceSpeed) {
			fast = forceFast;
		}
		if(fast) {
			// Fast: 6 s segment with starts spread over 2.75 s. Slow: 16 s with starts spread over
			// 12.75 s. Each block's move takes 2 s.
			fileInLength = 6f;
			fileInMaxOffset = 2.75f;
			fileInMoveLength = 2.0f;
			lastFileInWasFast = true;
		}
		else {
			fileInLength = 16f;
			fileInMaxOffset = 12.75f;
			fileInMoveLength = 2.0f;
			lastFileInWasFast = false;
		}

		fileX = 0;
		fileY = 0;
		float r = UnityEngine.Random.Range(0f, 1f);
		// Each of the four directions has a 0.25 chance.
		if(r < 0.25f) {
			fileX = 1;
		}
		else if(r < 0.5f) {
			fileX = -1;
		}
		else if(r < 0.75f) {
			fileY = 1;
		}
		else {
			fileY = -1;
		}
		if(first) {
			fileX = 0;
			fileY = 1;
		}

		// fileXInt and fileYInt track block i's column and row, wrapping at 46.
		int fileXInt = 0;
		int fileYInt = 0;
		for(int i=0; i<showBlocks.Length; i++) {
			int myInt = 0;
			if(fileX == 1) {
				myInt = fileXInt*46;
			}
			if(fileX == -1) {
				myInt = (45 - fileXInt)*46;
			}
			if(fileY == 1) {
				myInt = fileYInt*46;
			}
			if(fileY == -1) {
				myInt = (45 - fileYInt)*46;
			}
			// The delay grows with the column (x motion) or row (y motion), counted from the side
			// given by the sign, plus up to 0.05 of random jitter.
			float offset = myInt/(float)showBlocks.Length;
			offset += UnityEngine.Random.Range(0f, 0.05f);
			fileInOffsets[i] = offset;
			fileXInt++;
			if(fileXInt == 46) {
				fileXInt = 0;
				fileYInt++;
			}
		}
	}
	/// <summary>
	/// Advances the shuffle mode Standard → Color → Random → Standard; the first shuffle after
	/// ShowStart is Color. Each new move begins where the previous shuffle left the blocks.
	/// </summary>
	private static void InitShuffle() {
		if(shuffle == Shuffle.Standard) {
			shuffle = Shuffle.Color;
		}
		else if(shuffle == Shuffle.Color) {
			shuffle = Shuffle.Random;
		}
		else if(shuffle == Shuffle.Random) {
			shuffle = Shuffle.Standard;
		}

		for(int i=0; i<numBlocks; i++) {
			shuffleFrom[i] = shuffleTo[i];
			ShowBlock sb = showBlocks[i];
			sb.xFrom = sb.xTo;
			sb.yFrom = sb.yTo;
		}
		if(shuffle == Shuffle.Standard) {
			for(int i=0; i<numBlocks; i++) {
				shuffleTo[i] = i;
			}
		}
		else if(shuffle == Shuffle.Random) {
			for(int i=0; i<numBlocks; i++) {
				shuffleTo[i] = i;
			}
			// The identity order is passed to Util.Shuffle with a freshly seeded System.Random.
			Util.Shuffle(new System.Random(), shuffleTo);
		}
		else if(shuffle == Shuffle.Color) {
			for(int i=0; i<numBlocks; i++) {
				shuffleTo[i] = shuffleColorTargets[i];
			}
		}
		for(int i=0; i<numBlocks; i++) {
			ShowBlock sb = showBlocks[i];
			int index = shuffleTo[i];
			int x = index % cols;
			int y = Mathf.FloorToInt(index / cols);
			sb.xTo = intCoordToFloatPos(x);
			sb.yTo = intCoordToFloatPos(y);
			// Start positions follow the new arrangement, so later segments animate around the
			// shuffled layout.
			sb.xStart = sb.xTo;
			sb.yStart = sb.yTo;
		}
		for(int i=0; i<showBlocks.Length; i++) {
			shuffleOffsets[i] = UnityEngine.Random.Range(0f, 1f);
		}
	}
	/// <summary>
	/// Gives each block a random title delay factor in [0, 1], scaled by titleInMaxOffset at use.
	/// </summary>
	private static void InitTitle() {
		for(int i=0; i<showBlocks.Length; i++) {
			titleOffsets[i] = UnityEngine.Random.Range(0f, 1f);
		}
	}
	private static void InitPulse() {

	}

	public enum CM {
		Synced,
		Gradual,
		PerpetualZoomOut,
		Title,
		SpecificBlock,
		Pop,
	}

	private static float drawOffsetXScaleStart = 1f;
	private static float drawOffsetYScaleStart = 1f;
	private static float newXS = 1f;
	private static float newYS = 1f;
	private static Rect drawRect = new Rect(0, 0, 0, 0);
	/// <summary>
	/// sourceRect is changed in place as the UV rect for the next draw; sourceRectFull is the whole
	/// texture.
	/// </summary>
	private static Rect sourceRect = new Rect(0, 0, 1, 1);
	private static Rect sourceRectFull = new Rect(0, 0, 1, 1);
	private static Rect clampRect = new Rect(0, 0, 0, 0);

	public static bool DebugDraw = false;
	public static bool BordersEnabled = true;
	public static bool FlatWalls = false;

	/// <summary>
	/// These are read from Screen once, when the class is initialised.
	/// </summary>
	public static int screenWidth = Screen.width;
	public static int screenHeight = Screen.height;

	public static DS DrawStyle = DS.NORMAL;
	public enum DS {
		NORMAL,
		TUI,
		TUI_COLOR,
		QUICK_ANIM,
		GRID,
	}

	public static List<InfExitPreview> infExitPreviews = new List<InfExitPreview>();
	public struct InfExitPreview {
		public int dx;
		public int dy;
		public List<Block> exitBlocks;
	}

	private enum DrawTicketType {
		BlockBacking,
		BlockBorder,
		Face,
		Press,
		EditorSelected,
		InspectHover,
		LevelPortal,
		LevelPortalMarker,
		LevelInfo,
		FlipShine,
		CloneShine,
		Info,
		BlockLines,
		FinishGlow,
		QuickAnimButton,
		Item,
		InfEffect,
		AreaName,
		BreakFloor,
		DemoEnd,
	}

	private class DrawTicket {
		public DrawTicketType type;
		public Block block;
		public Floor floor;
		public double x;
		public double y;
		public double width;
		public double height;
		public bool flipH;
		public bool phantom;
		public bool clamp;
		public double clampX;
		public double clampY;
		public double clampWidth;
		public double clampHeight;
		public bool facePhantom;
		public double staticWidth;
		public double staticHeight;
		public int depth;
		public Block[] parents;
		public bool cloneFade;
	}

	public static Color neutralColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	private static Color shadowColor = new Color(0f, 0f, 0f, 0.15f);
	private static Color shadowColorQuickAnim = new Color(0f, 0f, 0f, 0.25f);
	private static Color whiteColor = new Color(0.95f, 0.95f, 0.95f, 1.0f);
	private static Color blockGradientColor = new Color(0f, 0f, 0f, 0.08f);
	private static Color wonPortalColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	private static Color lockedPortalColor = new Color(0.08f, 0.08f, 0.08f, 0.5f);
	private static Color lockedPortalColorHard = HSVToRGBGUI(0f, 1f, 0.2f, 1f);
	private static Color lockedPortalColorVisual = HSVToRGBGUI(0.55f, 1f, 0.2f, 1f);
	private static Color lockedPortalTUIColor = new Color(0.3f, 0.3f, 0.3f, 1f);
	private static Color demoButtonColor = new Color(0.5f, 0.5f, 0.5f, 0.15f);
	private static Color portalFlashColor = Color.white;
	private static Color portalBorderColor = Color.white;
	private static Color blackColor = Color.black;

	public static float focusFractNormal = 0.82f;
	public static float focusFractWin = 0.80f;
	public static float focusFractQuickAnim = 0.105f;
	public static float focusFractPause = 0.6f;

	private static Queue<DrawTicket> qHighFloor = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qStill = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qBump = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qPhant = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qPhantMove = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qPhantFace = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qMove = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qMoveSmall = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qPortalMarker = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qInfEffect = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qShine = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qPossessable = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qFace = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qLev = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qInfo = new Queue<DrawTicket>();
	private static Queue<DrawTicket> qQuickAnimButtons = new Queue<DrawTicket>();

	/// <summary>
	/// Holds 35 symbols: the digits 1 to 9 followed by A to Z.
	/// </summary>
	private static string indexCharacters = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
	private static string indexCharacterOverflow = "z";

	private static float cellYToX = 0.55f;
	private static float cellYToH = 1f;

	/// <summary>
	/// Static initialisers in one file run in textual order, so these copy the screen size already
	/// read above.
	/// </summary>
	private static float screenWidthLast = Draw.screenWidth;
	private static float screenHeightLast = Draw.screenHeight;

	private static List<VoidParticle> voidParticles = new List<VoidParticle>();
	private class VoidParticle {
		public float x;
		public float y;
		public float size;
		public float direction;
		public float speed;
		public Color color;
		public float dDirection;
		public float sizeT;
		public float dSizeT;
		public float maxSizeScale;
		public float nextChange;
	}

	public enum SquareFont {
		Main,
		FixedWidth,
	}

	/// <summary>
	/// Serializable lets Unity store and edit this struct in the inspector.
	/// </summary>
	[System.Serializable]
	public struct ControlIcon {
		public string controlName;
		public Texture texture;
	}
}
