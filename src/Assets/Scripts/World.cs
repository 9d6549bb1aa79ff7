/*
 * Runs the game's per-frame loop as one persistent MonoBehaviour, keeping nearly all of its state
 * in static fields. Awake initializes the subsystems and loads the startup level. Each Update then
 * takes one of two paths: the menu-style states only animate and return, while Playing runs input,
 * movement, undo, inspect zoom, block and floor animation, drawing, transitions, win counting and
 * achievements in a fixed order. The scene lists (levels, blocks, floors, playerBlocks) are shared
 * state, and ComputeBlockLists rebuilds the per-level lists and the cached player list that
 * FindPlayerBlock reads. Drawing happens in OnGUI on repaint events and screenshots start in
 * LateUpdate. Developer walk modes step through every puzzle to check data, tally colors or take
 * screenshots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class World : MonoBehaviour
{
	/// <summary>
	/// Inspect zooms use the same duration as the enter transition, since both return
	/// Projection.GetEnterLength.
	/// </summary>
	static float GetInspectZoomLength()
	{
		return Projection.GetEnterLength();
	}
	
	/// <summary>
	/// Lets the player look inside nested blocks without moving. Hovering a block of the current
	/// inspect level highlights it; a click, tap or scroll up zooms into it through PushInspect.
	/// Clicking outside, right-clicking or scrolling down backs out through PopInspect. Called on
	/// each playing frame from UpdateInner, after movement and undo.
	/// </summary>
	void InspectUpdate()
	{
		// Inspect only works in the normal draw style; in other styles the hover flags and the
		// timer are left untouched.
		if (Draw.DrawStyle != Draw.DS.NORMAL)
			return;
		
		// clear hover anim for previous hover block
		if (HoverBlockLast != null)
		{ 
			// Hover is recomputed every frame: every block is cleared here and the hovered one is
			// set again below, so a block the cursor has left loses its highlight.
			for (int i = 0; i < blocks.Count; i++)
			{ 
				blocks[i].InspectHover = false;
			}
		}
		
		// The timer advances even on frames that return early below; it restarts only when the
		// hovered block changes.
		InspectAnimT += Time.deltaTime;
		
		// No hover or zoom while the camera or any block is animating, in the hub, during the win
		// count, in the specific-block camera mode or in the grid style.
		if (Draw.cameraMoving || AnyBlockMoving || InHub() || Winning || Draw.CameraMode == Draw.CM.SpecificBlock || Draw.DrawStyle == Draw.DS.GRID)
			return;
		
		// get inspect block
		Block inspect = InspectBlock;
		// A null InspectBlock means inspect is at its default, so the camera's focus block is
		// used; with no focus block there is nothing to inspect.
		if (InspectBlock == null)
		{
			// if inspect block is null, default to focus block
			inspect = Draw.FocusBlock;
			if (inspect == null)
				return;
		}
		
		// check press and release
		bool pressOrRelease = (OnMobilePlatform() && Controls.lmbReleased) || (!OnMobilePlatform() && Controls.lmbPressed);

		// compute mouse position within inspect block's outer level grid
		int mx, my;
		// Mobile acts when the finger is released and desktop when the button is pressed, which is
		// what pressOrRelease encodes. mx and my come back as cell indices that may lie outside
		// the sublevel and are bounds-checked below.
		ComputeMousePosition(out mx, out my, inspect);

		// InspectMovedSinceTouch is cleared while nothing is held and set while the left button or
		// a direction is held; on the release frame it keeps the value from the frame before.
		if (!Controls.lmbReleased)
		{
			if (!Controls.lmb)
				InspectMovedSinceTouch = false;
			if (Controls.lmb || Controls.right || Controls.up || Controls.down)
				InspectMovedSinceTouch = true;
		}

		// Hovering counts only inside the sublevel grid, and only with that flag clear on mobile
		// or with InspectMouseIdle clear on desktop; otherwise a press or release is treated as a
		// click outside.
		if (inspect.SubLevel.InBounds(mx, my) && ((OnMobilePlatform() && !InspectMovedSinceTouch) || (!OnMobilePlatform() && !InspectMouseIdle)))
		{
			// mouse hovering inspect level
			Block hoverBlock = inspect.SubLevel.blocks[mx, my];
			// Only blocks that are not mid-move and whose sublevel is not entirely walls can be
			// highlighted or entered.
			if (hoverBlock != null && hoverBlock.SubLevel != null && !hoverBlock.SubLevel.FilledWithWalls && !hoverBlock.Moving)
			{
				// mouse hovering valid inspect level
				
				// hover anim
				if (OnMobilePlatform())
				{
					// On mobile the highlight shows only while the finger is down; on desktop it
					// follows the cursor.
					if (Controls.lmb)
						hoverBlock.InspectHover = true;
				}
				else // PC
				{
					hoverBlock.InspectHover = true;
				}
				
				// On desktop, scrolling up enters the hovered block just as a press does.
				if (pressOrRelease || (!OnMobilePlatform() && Controls.scrollY > 0f))
				{
					// inspect hover block
					PushInspect(hoverBlock);
				}
			}
			
			// restart anim if changed blocks
			if (hoverBlock != HoverBlockLast)
				InspectAnimT = 0f;
			
			// always store last hover block
			HoverBlockLast = hoverBlock;
		}
		else
		{
			// mouse outside of inspect level...
			if (pressOrRelease)
				PopInspect();
		}
		
		// if not on mobile, scolling out
		if (!OnMobilePlatform())
		{
			// Desktop also backs out on right-click or scroll down, even while the cursor is over
			// a valid block.
			if (Controls.rmbPressed || Controls.scrollY < 0f)
				PopInspect();
		}
	}
	
	/// <summary>
	/// Block currently zoomed into by inspect, or null for the default view on Draw.FocusBlock.
	/// </summary>
	public static Block InspectBlock = null;
	/// <summary>
	/// Parity of horizontal flips along the inspect path. It is toggled each time PushInspect
	/// enters or PopInspect leaves a block whose FlipH is set, so two flipped blocks cancel.
	/// </summary>
	public static bool InspectFlipH = false;
	/// <summary>
	/// Block under the cursor on the last hovering frame, compared each frame to decide whether
	/// InspectAnimT restarts.
	/// </summary>
	public static Block HoverBlockLast = null;
	public static float InspectAnimT = 0f;
	/// <summary>
	/// Desktop hover is accepted only while this is false; ResetInspect sets it back to true.
	/// </summary>
	public static bool InspectMouseIdle = true;
	public static bool InspectMovedSinceTouch = false;
	
	/// <summary>
	/// Returns inspect to its default state. The camera offset is reset only when a block was
	/// actually being inspected, so the default view is left alone.
	/// </summary>
	public static void ResetInspect()
	{
		if (InspectBlock != null)
			Draw.ResetCameraOffset();
		InspectBlock = null;
		InspectFlipH = false;
		InspectMouseIdle = true;
		InspectMovedSinceTouch = false;
	}
	
	/// <summary>
	/// Zooms one level deeper into hoverBlock. The flip parity is updated before DoInspectZoomIn
	/// reads it. The block's hover flag is cleared so the block does not stay lit inside the new
	/// view.
	/// </summary>
	public static void PushInspect(Block hoverBlock)
	{
		InspectBlock = hoverBlock;
		InspectBlock.InspectHover = false;
		if (InspectBlock.FlipH) InspectFlipH = !InspectFlipH;
		DoInspectZoomIn(InspectBlock);
	}
	
	/// <summary>
	/// Backs out one level, animating from the block being left toward the exit block of its outer
	/// level.
	/// </summary>
	public static void PopInspect()
	{
		// take default inspect into account
		if (InspectBlock == null)
			InspectBlock = Draw.FocusBlock;
		
		// outermost
		if (InspectBlock.OuterLevel == null)
			return;
		
		// When the outermost level is reached the method has already returned, but by then a null
		// InspectBlock has been replaced by the focus block and stays set to it.
		Block from = InspectBlock;
		// The target may be null; DoInspectZoomOut substitutes a fallback in that case.
		Block to = InspectBlock.OuterLevel.GetExitBlock();
		
		// Leaving a flipped block undoes the toggle that PushInspect made when entering it.
		if (from.FlipH) InspectFlipH = !InspectFlipH;
		
		InspectBlock = to;
		
		DoInspectZoomOut(from, to);
	}
	
	// mouse position within inspect block's outer level
	// (block guaranteed to be non-null, perhaps its default)
	void ComputeMousePosition(out int x, out int y, Block block)
	{
		// The block's last drawn centre and size come from Draw. The y centre is flipped against
		// Screen.height into the bottom-up space that the Input System mouse position uses.
		double blockCenterX = Draw.blockXLast;
		double blockCenterY = Screen.height - Draw.blockYLast;
		double blockWidth = Draw.blockWLast;
		double blockHeight = Draw.blockHLast;
		
		// Normalizes the cursor to 0..1 across the block's drawn rectangle, then scales it to
		// cells. Example: centre x 400, width 200 and cursor x 450 give (450 - 300) / 200 = 0.75;
		// with a sublevel 4 cells wide, floor(3.0) gives cell 3. A cursor outside the rectangle
		// gives a negative or too-large cell, which InBounds rejects.
		float mx01 = (float)((Mouse.current.position.x.ReadValue() - (blockCenterX - blockWidth / 2.0)) / blockWidth);
		float my01 = (float)((Mouse.current.position.y.ReadValue() - (blockCenterY - blockHeight / 2.0)) / blockHeight);
		
		x = (int)(Mathf.Floor(mx01 * block.SubLevel.width));
		y = (int)(Mathf.Floor(my01 * block.SubLevel.height));
		
		// take flip h into account
		bool flipH = Draw.FlipH;
		// The global draw flip and the inspect flip parity combine as an exclusive or. When the
		// result is flipped the column is mirrored, for example cell 3 of 4 becomes 4 - 1 - 3 = 0.
		if (InspectFlipH)
			flipH = !flipH;
		if (flipH)
			x = block.SubLevel.width - 1 - x;
	}
	
	/// <summary>
	/// Computes the camera offset of the block inside its outer level, measured in cells from that
	/// level's centre, plus its size as a fraction of the level. Each flip negates x, so two flips
	/// cancel. Example: in a 5 by 5 outer level, a block at (0, 4) gives x = (0 - 2) * sx = -2, y =
	/// -(4 - 2) = -2, and width and height 1/5 = 0.2 before CamZoomFactor.
	/// </summary>
	public static void DoInspectZoomIn(Block block)
	{
		float sx = 1f;
		if (InspectFlipH)
			sx *= -1f;
		if (block.FlipH)
			sx *= -1f;
		float startCamX = (block.xpos - ((block.OuterLevel.width - 1) / 2f)) * sx;
		float startCamY = -(block.ypos - ((block.OuterLevel.height - 1) / 2f));
		
		float startCamWidth = 1f / block.OuterLevel.width;
		float startCamHeight = 1f / block.OuterLevel.height;
		
		// camera zoom factor
		startCamWidth *= block.OuterLevel.CamZoomFactor;
		startCamHeight *= block.OuterLevel.CamZoomFactor;
		
		Draw.SetCameraOffset(startCamX, startCamY, startCamWidth, startCamHeight, GetInspectZoomLength(), false);
	}
	
	/// <summary>
	/// Mirror of DoInspectZoomIn: the offset is a fraction of the target sublevel's size, and the
	/// size grows by that sublevel's cell count times the CamZoomFactor of the level being left.
	/// Example: with a target sublevel 5 wide, leaving a block at xpos 4 gives camDeltaX = -(4 - 2)
	/// / 5 = -0.4 with no flip, and camWidth = 5 before the factor. Only the inspect flip parity
	/// affects sx here.
	/// </summary>
	public static void DoInspectZoomOut(Block from, Block to)
	{
		float sx = 1f;
		if (InspectFlipH)
			sx *= -1f;
		
		// A null target is replaced by the multi-player focus block when there are several
		// players, and otherwise by the exit block of the player's outer level.
		if (FindPlayerBlocks().Count > 1)
		{
			if (to == null)	
				to = Draw.MultiplePlayerFocusBlock;
		}
		else
		{
			if (to == null)	
				to = FindPlayerBlock().OuterLevel.GetExitBlock();
		}
		
		float camWidth = to.SubLevel.width;
		float camHeight = to.SubLevel.height;
		
		float camDeltaX = -(from.xpos - (to.SubLevel.width - 1) / 2f) / camWidth * sx;
		float camDeltaY = (from.ypos - (to.SubLevel.height - 1) / 2f) / camHeight;
		
		// camera zoom factor
		camWidth *= from.SubLevel.CamZoomFactor;
		camHeight *= from.SubLevel.CamZoomFactor;
		
		Draw.SetCameraOffset(camDeltaX, camDeltaY, camWidth, camHeight, GetInspectZoomLength(), false);
	}
	
	/// <summary>
	/// Developer walk mode loads each name in walkLevels in turn and is driven each frame by
	/// WalkLevelsUpdate. CheckPuzzles, CheckColors, Screenshotting or ScreenshottingBlocks chooses
	/// what happens in each level.
	/// </summary>
	public static bool WalkingLevels = false;
	public static string[] walkLevels = null;
	public static int walkLevelsIndex = 0;
	public static bool WalkLevelsInited = false;
	public static float waitTime = 0f;
	public static bool CheckPuzzles = false;
	
	/// <summary>
	/// Color triple used as a dictionary key by the color check; as a struct with default equality,
	/// two triples with the same three values are the same key.
	/// </summary>
	public struct HSV
	{
		public float hue;
		public float sat;
		public float val;
	}
	
	/// <summary>
	/// Screenshot handshake for walk mode: LateUpdate starts one coroutine per level and sets
	/// StartedScreenshotCoroutine, and WalkLevelsUpdate advances once TookScreenshot is set.
	/// </summary>
	public static bool Screenshotting = false;
	public static bool TookScreenshot = false;
	public static bool StartedScreenshotCoroutine = false;
	public static bool ScreenshottingBlocks = false;
	/// <summary>
	/// Index into blocks of the block being screenshotted; it equals blocks.Count once
	/// PickNextScreenshotBlock finds no more, which WalkLevelsUpdate treats as done.
	/// </summary>
	public static int ScreenshottingBlocksIndex = 0;
	public static int ScreenshottingBlocksCount = 0;
	
	public static bool CheckColors = false;
	
	/// <summary>
	/// Starts a walk from the first name and clears the color counts from an earlier walk. Block
	/// screenshots use the list that includes the hub. Per-level setup runs on the next update
	/// because WalkLevelsInited is false. An empty list fails at walkLevels[0].
	/// </summary>
	public static void StartWalkingLevels()
	{
		WalkingLevels = true;
		foundColors.Clear();
		
		walkLevels = Hub.puzzleNamesForWalking;
		if (ScreenshottingBlocks)
			walkLevels = Hub.puzzleNamesForWalkingWithHub;
		
		walkLevelsIndex = 0;
		WalkLevelsInited = false;
		
		RenderedFrame = false;
		RenderedFrame2 = false;
		
		GoToLevel(walkLevels[walkLevelsIndex]);
	}
	
	/// <summary>
	/// In the first frame in a level this logs the name and runs the chosen check, which advances
	/// at once; if no check is set, it resets the screenshot flags instead. Later frames advance
	/// when the screenshot has been taken, when every block has been screenshotted, or immediately
	/// when no mode is set.
	/// </summary>
	void WalkLevelsUpdate()
	{
		if (!WalkingLevels)
			return;
		
		if (!WalkLevelsInited)
		{
			WalkLevelsInited = true;
			
			Debug.Log(currentLevelName);
			
			if (CheckPuzzles)
			{
				CheckPuzzlesAction();
				WalkGoToNext();
				return;
			}
			
			else if (CheckColors)
			{
				CheckColorsAction();
				WalkGoToNext();
				return;
			}
			
			else
			{
				TookScreenshot = false;
				StartedScreenshotCoroutine = false;
				RenderedFrame = false;
				RenderedFrame2 = false;
				
				if (ScreenshottingBlocks)
				{
					// Starting at -1 lets the first increment in PickNextScreenshotBlock examine
					// block 0.
					ScreenshottingBlocksIndex = -1;
					ScreenshottingBlocksCount = 0;
					PickNextScreenshotBlock();
				}
			}
		}
		
		// step to next level if screenshot has been taken
		if (Screenshotting)
		{
			if (TookScreenshot)
			{
				TookScreenshot = false;
				
				WalkGoToNext();
			}
		}
		else if (ScreenshottingBlocks)
		{
			// after screenshotting all blocks
			if (ScreenshottingBlocksIndex == blocks.Count)
			{
				WalkGoToNext();
			}
		}
		else
		{
			WalkGoToNext();
		}
	}
	
	/// <summary>
	/// On the last name, reports the color tally, clears every walk mode flag and RecentPuzzle, and
	/// returns to the hub. Otherwise it loads the next name and marks it uninitialized so that
	/// WalkLevelsUpdate sets it up on the next frame.
	/// </summary>
	static void WalkGoToNext()
	{
		if (walkLevelsIndex == walkLevels.Length - 1)
		{
			Debug.Log("Done walking levels");
			
			if (CheckColors)
			{
				Debug.LogWarning("Number of colors found: " + foundColors.Count);
				
				// sort by number (low)
				List<HSV> lowestToHighest = new List<HSV>();
				foreach (HSV hsv in foundColors.Keys)
				{
					lowestToHighest.Add(hsv);
				}
				// Ascending by occurrence count, so the rarest colors are logged first.
				lowestToHighest.Sort((a, b) => foundColors[a].CompareTo(foundColors[b]));
				
				foreach (HSV hsv in lowestToHighest)
				{
					int c = foundColors[hsv];
					string s = colorScenes[hsv];
					Debug.LogWarning("count=" + c + " h=" + hsv.hue + " s=" + hsv.sat + " v=" + hsv.val + " " + c + " scenes=" + s);
				}
			}
			
			WalkingLevels = false;
			CheckPuzzles = false;
			CheckColors = false;
			
			Screenshotting = false;
			ScreenshottingBlocks = false;
			
		    RecentPuzzle = null;
			GoToHub();
		}
		else
		{
			WalkLevelsInited = false;
			walkLevelsIndex++;
			GoToLevel(walkLevels[walkLevelsIndex]);
			
			waitTime = 0f;
		}
	}
	
	/// <summary>
	/// Advances ScreenshottingBlocksIndex to the next block worth a picture, or to blocks.Count
	/// when none remain. It skips blocks with no sublevel, generated infinite copies, blocks in an
	/// infinite-zone level unless they are their sublevel's exit block or an infinite exit,
	/// infinite-zone sublevels, the dummy block, and top-level blocks in the hub. It also skips
	/// players with PlayerOrder 0 and an all-wall sublevel outside the hub when color blocks are
	/// picked, and top-level blocks whose sublevel holds no blocks.
	/// </summary>
	public static void PickNextScreenshotBlock()
	{
		bool pickColorBlocks = true;
		// Levels missing from Hub.puzzleData default to picking color blocks.
		if (Hub.puzzleData.ContainsKey(currentLevelName))
			pickColorBlocks = !Hub.puzzleData[currentLevelName].eyesJump;
		
		while (true)
		{
			ScreenshottingBlocksIndex++;
			
			if (ScreenshottingBlocksIndex == blocks.Count)
				break;
			if (blocks[ScreenshottingBlocksIndex].SubLevel == null)
				continue;
			if (blocks[ScreenshottingBlocksIndex].GeneratedInf)
				continue;
			if (LevelIsInfZone(blocks[ScreenshottingBlocksIndex].OuterLevel) && blocks[ScreenshottingBlocksIndex].SubLevel.GetExitBlock() != blocks[ScreenshottingBlocksIndex] && !blocks[ScreenshottingBlocksIndex].IsSomeInfExitBlock)
				continue;
			if (blocks[ScreenshottingBlocksIndex].SubLevel.InfZone || blocks[ScreenshottingBlocksIndex] == dummyBlock)
				continue;
			if (InHub() && blocks[ScreenshottingBlocksIndex].OuterLevel == null)
				continue;
			if (blocks[ScreenshottingBlocksIndex].IsPlayer && blocks[ScreenshottingBlocksIndex].SubLevel.FilledWithWalls && pickColorBlocks && !InHub() && blocks[ScreenshottingBlocksIndex].PlayerOrder == 0)
				continue;
			if (blocks[ScreenshottingBlocksIndex].OuterLevel == null && blocks[ScreenshottingBlocksIndex].SubLevel.blockList.Count == 0)
				continue;
			
			break;
		}
	}
	
	/// <summary>
	/// Consistency check that logs warnings. Every player should be possessable. The eyesJump flag
	/// should be set exactly when the first player has no sublevel or a sublevel that is not solid
	/// walls. Each walked level needs an entry in Hub.puzzleData, because the dictionary indexer
	/// throws otherwise.
	/// </summary>
	static void CheckPuzzlesAction()
	{
		foreach (Block b in blocks)
		{
			if (!b.IsPlayer)
				continue;
			
			if (!b.Possessable)
				Debug.LogWarning("IsPlayer but not Possessable");
		}
		
		Block player = FindPlayerBlock();
		bool eyesJumpSet = Hub.puzzleData[currentLevelName].eyesJump;
		bool eyesJumpNeeded = (player.SubLevel == null || !player.SubLevel.FilledWithWalls);
		if (eyesJumpSet && !eyesJumpNeeded)
		{
			Debug.LogWarning("eyesJump should not be set in " + currentLevelName);
		}
		else if (!eyesJumpSet && eyesJumpNeeded)
		{
			Debug.LogWarning("eyesJump should be set in " + currentLevelName);
		}
	}
	
	/// <summary>
	/// Counts across a walk of how many levels had an exit block of each start color, with a
	/// comma-separated list of their scenes; StartWalkingLevels clears foundColors.
	/// </summary>
	public static Dictionary<HSV, int> foundColors = new Dictionary<HSV, int>();
	public static Dictionary<HSV, string> colorScenes = new Dictionary<HSV, string>();
	
	/// <summary>
	/// Adds one entry per level in the loaded scene, keyed by its exit block's start hue,
	/// saturation and value. A scene with several levels of one color adds its name once per such
	/// level.
	/// </summary>
	static void CheckColorsAction()
	{
		foreach (Level l in levels)
		{
			Block b = l.GetExitBlock();
			HSV hsv = new HSV();
			hsv.hue = b.startHue;
			hsv.sat = b.startSat;
			hsv.val = b.startVal;
			
			if (!foundColors.ContainsKey(hsv))
			{
				foundColors[hsv] = 1;
				colorScenes[hsv] = currentLevelName;
			}
			else
			{
				foundColors[hsv]++;
				colorScenes[hsv] += ", " + currentLevelName;
			}
		}
	}
	
	/// <summary>
	/// Set by the focus callback below; playtime in the save only accrues while it is true.
	/// </summary>
	public static bool windowFocus = true;
	
	void OnApplicationQuit()
	{
		// Writes the current save when the application quits.
		SaveFile.Save();
	}
	
	void OnApplicationFocus(bool hasFocus)
	{
		windowFocus = hasFocus;
	}
	
	public const bool DarkInfExit = true;
	
	/// <summary>
	/// The single surviving World; Awake destroys any later copy.
	/// </summary>
	public static World instance;
	
	/// <summary>
	/// Initializing lasts only until Awake sets Playing. Every state other than Playing and
	/// Initializing sends UpdateInner into its menu branch.
	/// </summary>
	public enum WS { Initializing, Playing, Paused, Credits, Break, Show, FastTravel, Gallery };
	
	public static WS State = WS.Initializing;
	
	/// <summary>
	/// Seconds of PostInitializingT that must pass before the title can be skipped.
	/// </summary>
	public static float initFadeLength = 1.5f;
	
	public static bool RenderedFirstFrame = false;
	public static bool RenderedFrame = false;
	public static bool RenderedFrame2 = false;
	public static int UpdateCount = 0;
	public static float PostInitializingT = 0f;
	
	/// <summary>
	/// Sets up the single persistent World. Order matters where later steps read earlier ones:
	/// puzzle data loads before trailerEndInit reads it, prefs load before the language check, and
	/// State becomes Playing before the first level loads.
	/// </summary>
	void Awake()
	{
		Debug.Log("World awake");
		
		// A second World destroys its own GameObject and skips initialization, so the static state
		// is set up only once.
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(gameObject);
		
		// Desktop targets the monitor's refresh rate, while mobile is capped at 60.
		if (OnMobilePlatform())
			Application.targetFrameRate = 60;
		else
			Application.targetFrameRate = Screen.currentResolution.refreshRate;
		
		// The child camera is disabled; drawing goes through Draw.DrawEverything in OnGUI.
		GetComponentInChildren<Camera>().enabled = false;
		
		// The integer Range excludes its maximum, so the seed lies from 0 to int.MaxValue - 1.
		RandomSeed = UnityEngine.Random.Range(0, int.MaxValue);
		
		GetComponent<Draw>().Init();
		GetComponent<FMODSquare>().Init();
		Controls.Init(GetComponent<PlayerInput>());
		Autotile.Init();
		Particle.Init();
		Achievements.Init();
		Hub.LoadPuzzleData();
		Localization.Load();
		
		if (trailerEnd)
			trailerEndInit();
		
		// Blank block, which PickNextScreenshotBlock excludes from screenshots.
		dummyBlock = new Block();
		dummyBlock.Init(0, 0, null, null);
		
		Prefs.Load();
		SaveFile.Load();
		
		if (!System.IO.Directory.Exists(PauseMenu.RootCustomLevelsDir()))
			System.IO.Directory.CreateDirectory(PauseMenu.RootCustomLevelsDir());
		
		SteamSquare.Init();
		
		State = WS.Playing;
		
		// In EGWVideo mode the first listed level loads directly, skipping the language check and
		// the startup level.
		if (EGWVideo)
		{
			GoToLevel(EGWVideoLevelNames[EGWVideoIndex]);
			return;
		}
		
		// A language still at "Default" is guessed from the system language: all three Chinese
		// variants map to ZHCN, Portuguese to PTBR, and anything not listed to EN. The game then
		// starts paused on the language menu with the guess preselected.
		if (Prefs.Language == "Default")
		{
			if (Application.systemLanguage == SystemLanguage.Chinese)
			{
				Prefs.Language = "ZHCN";
			}
			else if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
			{
				Prefs.Language = "ZHCN";
			}
			else if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
			{
				Prefs.Language = "ZHCN";
			}
			else if (Application.systemLanguage == SystemLanguage.English)
			{
				Prefs.Language = "EN";
			}
			else if (Application.systemLanguage == SystemLanguage.French)
			{
				Prefs.Language = "FR";
			}
			else if (Application.systemLanguage == SystemLanguage.German)
			{
				Prefs.Language = "DE";
			}
			else if (Application.systemLanguage == SystemLanguage.Italian)
			{
				Prefs.Language = "IT";
			}
			else if (Application.systemLanguage == SystemLanguage.Japanese)
			{
				Prefs.Language = "JA";
			}
			else if (Application.systemLanguage == SystemLanguage.Korean)
			{
				Prefs.Language = "KO";
			}
			else if (Application.systemLanguage == SystemLanguage.Portuguese)
			{
				Prefs.Language = "PTBR";
			}
			else if (Application.systemLanguage == SystemLanguage.Russian)
			{
				Prefs.Language = "RU";
			}
			else if (Application.systemLanguage == SystemLanguage.Spanish)
			{
				Prefs.Language = "ES";
			}
			else
			{
				Prefs.Language = "EN"; // default language
			}
			
			State = WS.Paused;
			
			PauseMenu.Menu = PauseMenu.M.LanguageStartup;
			PauseMenu.UpdateOptionNames();
			// Select is the guessed code's position in the option names, so UpdateOptionNames must
			// run first; IndexOf gives -1 when the code is absent.
			PauseMenu.Select = PauseMenu.OptionNames.IndexOf(Prefs.Language);
			
			currentLevelName = "language_select";
			
			GoToSaveFilesStartupLevel();
			FirstLevelSinceStartup = true;
		}
		else
		{
			GoToSaveFilesStartupLevel();
			FirstLevelSinceStartup = true;
		}
	}
	
	public static float QuitFadeOutLength = 0.95f;
	public static float QuitFadeOutLength2 = 1.15f;
	public static bool QuitFadeOut = false;
	public static float QuitFadeOutT = 0f;
	public static bool QuitExecuted = false;
	
	public static bool LanguageStartupAnim = false;
	public static float LanguageStartupAnimT = 0f;
	
	public static bool CreditsFromPause = false;
	public static bool PostCreditsFading = false;
	public static float PostCreditsFadeT = 0f;
	public static bool ShouldExitCreditsFromPauseWrap = false;
	
	public static Dictionary<string, bool> wallUnlockAnimPlayed = new Dictionary<string, bool>();
	public static bool FirstLevelSinceStartup = false;
	public static bool hubLoaded = false;
	public static int levelsNewlyWon = 0;
	public static bool MovedSinceLevelLoad = false;
	public static float ControlsFadeT = 0f;
	public static Dictionary<string, bool> celebrationPlayed = new Dictionary<string, bool>();
	
	/// <summary>
	/// FMODSquare.Update runs after UpdateInner on every frame, including frames where UpdateInner
	/// returns early for menus or pausing.
	/// </summary>
	void Update()
	{
		UpdateInner();
		
		FMODSquare.Update();
	}
	
	/// <summary>
	/// Set only while UpdateAreaNameAnim runs over all levels. It holds the player's outer level
	/// unless the player is in an enter/exit animation, and is null at all other times.
	/// </summary>
	public static Level tempLevelPlayerIn = null; // during jump in/out
	public static string levelJustWon = null;
	
	public static bool DebugKeysEnabled = false;
	
	/// <summary>
	/// Trailer ending sequence: every trailerEndFlashSpacing seconds a random level not yet shown
	/// loads with a new palette, until trailerEndTotalFlashes is reached. It is driven from
	/// KeyboardShortcuts while debug keys are on.
	/// </summary>
	public static bool trailerEnd = false;
	public static float trailerEndT = 0f;
	public static int trailerEndIndex = 0;
	public static bool trailerEndPlayer = false;
	public static int trailerEndFlashCount = -1;
	public static int trailerEndTotalFlashes = 23;
	public static float trailerEndFlashSpacing = 0.5f;
	public static List<string> trailerEndLevels = new List<string>();
	public static List<string> trailerEndLevelList = new List<string>();
	
	/// <summary>
	/// Builds trailerEndLevelList from the walk list. It keeps only levels whose hard value is not
	/// 2 and that are not eyesJump, skips three named levels, and drops any name containing one of
	/// the listed substrings.
	/// </summary>
	static void trailerEndInit()
	{
		foreach (string s in Hub.puzzleNamesForWalking)
		{
			Hub.PuzzleData pd = Hub.puzzleData[s];
			if (pd.hard == 2)
				continue;
			
			if (s.Contains("float_in_space"))
				continue;
			if (s == "dismantle_ocean_start_no_exit")
				continue;
			if (s == "sokosoko")
				continue;
			if (s.Contains("flip"))
				continue;
			if (s.Contains("kiss_yourself"))
				continue;
			if (s.Contains("possess"))
				continue;
			if (s.Contains("poswall"))
				continue;
			if (pd.eyesJump)
				continue;
			if (s.Contains("_inf") || s.Contains("inf_") || s.Contains("ienter") || s.Contains("infenter") || s.Contains("iexit") || s.Contains("infexit") || s.Contains("iboth") || s.Contains("oldstyle") || s.Contains("priority") || s.Contains("order_") || s.Contains("shed_") || s.Contains("inpush_"))
				continue;
			
			trailerEndLevelList.Add(s);
			Debug.Log(s);
		}
	}
	
	/// <summary>
	/// Loads a random level not yet shown in this run. It then applies a random palette from 0 to 9
	/// that is neither 5 nor the previous one, clears every level's particles and prewarms new
	/// ones. The level loop repeats until it draws a name not yet used.
	/// </summary>
	static void trailerEndGo()
	{
		int previousPalette = Draw.Palette;
		
		// pick a level not shown yet
		string levelName;
		do
		{
			int index = UnityEngine.Random.Range(0, trailerEndLevelList.Count);
			levelName = trailerEndLevelList[index];
		}
		while (trailerEndLevels.Contains(levelName));
		
		trailerEndLevels.Add(levelName);
		GoToLevel(levelName);
		
		// pick a different palette, skipping palette 5
		int palette = UnityEngine.Random.Range(0, 10);
		while (palette == 5 || palette == previousPalette)
			palette = UnityEngine.Random.Range(0, 10);
		
		LoadLevel.ApplyPalette(palette);
		foreach (Level l in levels)
			l.particles.Clear();
		Particle.PreWarm();
	}
	
	/// <summary>
	/// Show mode resets the game after ShowModeIdleCutoff seconds without input.
	/// </summary>
	public static float ShowModeIdleTime = 0f;
	public const float ShowModeIdleCutoff = 120f;
	public const float ShowModeIdleWarning = 20f;
	
	public static bool Demo = false;
	public static bool ShowMode = false;
	
	public static bool EGWVideo = false;
	/// <summary>
	/// Fixed level sequence; each win advances EGWVideoIndex and wraps back after the sixth level.
	/// </summary>
	public static string[] EGWVideoLevelNames = new string[]{ "enter", "carry", "rescue", "ref", "cannon", "initiate_peel" };
	public static int EGWVideoIndex = 0;
	
	/// <summary>
	/// When true, OnMobilePlatform reports true on any platform.
	/// </summary>
	public static bool devOnMobilePlatform = false;
	public static int RandomSeed = 0;
	public static string lastLoadedCustomLevelPath = null;
	public static string lastLoadedCustomLevelName = null;
	public static int customLevelMusic = -1;
	
	/// <summary>
	/// The hub's buttons only count as satisfied once the LastLevelName portal in that level is
	/// won.
	/// </summary>
	public const string FirstLevelName = "first_puzzle";
	public const string LastLevelName = "iii";
	public static Block dummyBlock = null;
	
	/// <summary>
	/// One frame of game logic. Menu-style states animate and return early. In Playing the order
	/// is: escape or pause, player movement, queued multi-player moves, undo and restart, inspect,
	/// and block and floor animation. Drawing, particles, the moving check, level transition, hub
	/// win, puzzle win, celebration, walking, area save, title skip and fast travel follow.
	/// </summary>
	void UpdateInner()
	{
		if (State == WS.Initializing)
			Debug.LogWarning("State is Initializing in Update. This should not happen");
		
		UpdateCount++;
		
		Controls.Update();
		TestLocalization.Update();
		KeyboardShortcuts();
		ShowModeUpdate();
		AudioUndoMode = false;
		
		// Playtime accrues in every state, menus included, but only while the window has focus.
		if (windowFocus)
			SaveFile.Current.Playtime += Time.deltaTime;
		
		// PostInitializingT starts counting from the third frame.
		if (UpdateCount > 2)
			PostInitializingT += Time.deltaTime;
		
		bool postCreditsFinished = false;
		// After the credits, PostCreditsFadeT rises to 1.2 seconds and then finishes them; outside
		// that fade it decreases every frame without a lower bound.
		if (PostCreditsFading)
		{
			if (State == WS.Credits)
			{
				PostCreditsFadeT += Time.deltaTime;
				if (PostCreditsFadeT >= 1.2f)
				{
					postCreditsFinished = true;
					PostCreditsFadeT = 1.2f;
					PostCreditsFading = false;
				}
			}
		}
		else
		{
			PostCreditsFadeT -= Time.deltaTime;
		}
		
		bool firstFrameInHub = false;
		// The one-frame FirstFrameInHub flag is consumed here, so the block and floor animation
		// pass below is skipped for exactly one frame.
		if (FirstFrameInHub)
		{
			FirstFrameInHub = false;
			firstFrameInHub = true;
		}
		
		// Menu states run their own update, keep particles, drawing and animations going, and
		// return before gameplay. As a result, inGameTime, movement and win counting stop while a
		// menu is open.
		if (State == WS.Paused || State == WS.Credits || State == WS.Break || State == WS.FastTravel || State == WS.Gallery || State == WS.Show)
		{
			if (State == WS.Paused)
			{
				if (PauseMenu.InBreakMenu())
				{
					Break.UpdateBreakBlocks(0, 0);
				}
				
				PauseMenu.Update();
			}
			else if (State == WS.Credits)
			{
				if (Controls.confirmPressed || Controls.escapePressed || Controls.cancelPressed)
				{
					// Credits reached from the pause menu close on any confirm, escape or cancel;
					// other credits close only once FirstEndZoom is false.
					if (CreditsFromPause || !FirstEndZoom)
					{
						FMODSquare.PlayMenuSelect();
						
						if (CreditsFromPause)
						{
							State = WS.Paused;
							
							if (currentLevelName.StartsWith("oldstyle_"))
								Draw.DrawStyle = Draw.DS.QUICK_ANIM;
						}
						else
						{
							postCreditsFinished = true;
						}
					}
				}
				
				// Leaving the credits reloads the hub with the player repositioned at ypos - 1 in
				// the same area. A held up or down key is carried into Movement so that walking
				// continues.
				if (postCreditsFinished)
				{
					State = WS.Playing;
					
					Block creditsPlayerBlock = FindPlayerBlock();
					UnlockAllRepositionAreaName = creditsPlayerBlock.OuterLevel.hubAreaName;
					UnlockAllRepositionX = creditsPlayerBlock.xpos;
					UnlockAllRepositionY = creditsPlayerBlock.ypos - 1;
					
					GoToHub();
					
					if (Controls.up || Controls.down)
					{
						Movement.WaitForMoveDirChange = true; // keep sounds
						Movement.dxLast = 0;
						
						if (Controls.down)
							Movement.dyLast = -1;
						else if (Controls.up)
							Movement.dyLast = 1;
					}
				}
				
				if (ShouldExitCreditsFromPauseWrap)
				{
					ShouldExitCreditsFromPauseWrap = false;
					
					State = WS.Paused;
				}
			}
			else if (State == WS.Break)
			{
				Break.Update();
				
				// level player is entering or exiting
				Block player = FindPlayerBlock();
				// Same rule as in play: the player's outer level is exposed for the area-name
				// animation unless an enter/exit animation is under way.
				if (!player.Moving || player.Anim != Block.AnimType.ENTER_EXIT)
					tempLevelPlayerIn = player.OuterLevel;
				
				foreach (Level l in levels)
					l.UpdateAreaNameAnim();
				
				tempLevelPlayerIn = null;
			}
			else if (State == WS.FastTravel)
			{
				FastTravel.Update();
			}
			else if (State == WS.Gallery)
			{
				Gallery.Update();
				
				// level player is entering or exiting
				Block player = FindPlayerBlock();
				if (!player.Moving || player.Anim != Block.AnimType.ENTER_EXIT)
					tempLevelPlayerIn = player.OuterLevel;
				
				foreach (Level l in levels)
					l.UpdateAreaNameAnim();
				
				tempLevelPlayerIn = null;
			}
			
			Particle.Update();
			Draw.Update(false);
			
			// Blocks that have no sublevel and are neither player nor possessable are never
			// animated here.
			for (int i = 0; i < blocks.Count; i++)
			{
				Block b = blocks[i];
				if (b.SubLevel != null || b.IsPlayer || b.Possessable)
					b.UpdateAnimation(false, true); // don't catch jump in/out hack during menus
			}
			for (int i = 0; i < floors.Count; i++)
			{
				floors[i].UpdateAnimation();
			}
			
			SteamSquare.Update();
			
			return;
		}
		
		inGameTime += Time.deltaTime;
		
		// Escape does not pause while transitioning, during the end zoom with the nexus unlocked,
		// or on a DemoEnd floor. In those cases it sets Controls.undo, which UndoInput.Update
		// reads further down this frame. During the end zoom without the nexus it does nothing.
		if (Controls.escapePressed)
		{
			Block player = FindPlayerBlock();
			Floor floor = player.OuterLevel.floors[player.xpos, player.ypos];
			
			if (Transitioning)
			{
				Controls.undo = true;
			}
			else if (EndZoom)
			{
				if (SaveFile.Current.NexusUnlocked)
					Controls.undo = true;
			}
			else if (floor != null && floor.Type == Floor.FloorType.DemoEnd)
			{
				Controls.undo = true;
			}
			else
			{
				// toggle pause
				State = WS.Paused;
				
				WinCount = 0f;
				WinAnimT = 0f;
				
				PauseMenu.recurseDepth = 0;
				PauseMenu.Menu = PauseMenu.M.Pause;
				
				PauseMenu.Select = 0;
				PauseMenu.UpdateOptionNames();
				
				PauseMenu.zoomT = 0;
				// If the camera was still zooming back from a pause, the new pause zoom starts
				// from the matching point: zoomT = 1 - (1 - lastY)^(1/8). For example, lastY 0.5
				// gives 1 - 0.917, about 0.083.
				if (Draw.cameraUnpause)
				{
					PauseMenu.zoomT = 1f - Mathf.Pow(1f - Draw.cameraUnpauseLastY, 1f / 8f);
					Draw.cameraUnpause = false; // reset, because we're starting a new quick zoom-in
				}
				
				PauseMenu.IncrementZoomT();
				
				PauseMenu.controlsZoomT = 0f;
				
				if (InspectBlock != null)
					Draw.ResetCameraOffset();
				ResetInspect();
				
				FMODSquare.PlayMenuOpen();
				
				// Setting this to initFadeLength satisfies the title-skip check below straight
				// away.
				PostInitializingT = initFadeLength;
				
				return;
			}
		}
		
		Block playerBlock = FindPlayerBlock();
		
		Movement.PlayerMovementLogic(playerBlock);
		
		// Queued multi-player moves advance one player per frame, and only while no block is
		// moving; AnyBlockMoving still holds the previous frame's value at this point.
		if (multiPlayerQueued && !AnyBlockMoving)
			DoNextMultiPlayerImpulse();
		
		// Undo and restart are blocked on the title camera, and during the hub's end zoom until
		// the nexus is unlocked.
		if (!EndZoom || SaveFile.Current.NexusUnlocked)
		{
			if (Draw.CameraMode != Draw.CM.Title)
			{
				UndoInput.Update();
				
				if (Controls.restartPressed)
				{
					// Restart during a transition cancels the jump into the next level instead of
					// restarting.
					if (Transitioning)
					{
						UndoInput.CancelJumpIn();
					}
					else
					{
						UndoManager.RestartLevel();
						Movement.WaitForMoveDirChange = false;
						WentToInfZone = false;
						
						ResetInspect();
						ResetWinState();
						ResetMultiplePlayersState();
						
						FMODSquare.PlayRestart();
					}
				}
			}
		}
		
		InspectUpdate();
		
		// Read again because movement, undo or restart above may have changed the player.
		Block playerBlockNew = FindPlayerBlock();
		
		// for walls and blocks deleted and created on level load
		if (!firstFrameInHub)
		{
			for (int i = 0; i < blocks.Count; i++)
			{
				Block b = blocks[i];
				
				// lock/unlock misc anims
				if (b.Unlocking)
					b.UpdateUnlocking();
				b.UpdateCounting();
				
				// update sprite swap
				if (b.SubLevel != null || b.IsPlayer || b.Possessable)
					b.UpdateAnimation(true, true);
			}
			
			// for walls and blocks whose sprites change while moving
			for (int i = 0; i < blocks.Count; i++)
			{
				Block b = blocks[i];
				if (b.SubLevel != null || b.IsPlayer || b.Possessable)
					b.UpdateAnimation(false, false);
			}
			
			for (int i = 0; i < floors.Count; i++)
			{
				floors[i].UpdateAnimation();
			}
			
			// level player is entering or exiting
			if (!playerBlockNew.Moving || playerBlockNew.Anim != Block.AnimType.ENTER_EXIT)
				tempLevelPlayerIn = playerBlockNew.OuterLevel;
			
			foreach (Level l in levels)
			{
				l.UpdateAreaNameAnim();
				
				// phantom blocks
				for (int i = l.phantoms.Count - 1; i >= 0; i--)
				{
					l.phantoms[i].UpdateAnim();
				}
			}
			
			tempLevelPlayerIn = null;
		}
		
		Draw.Update(true);
		
		Particle.Update();
		
		// Bump-halt and squish-in-place animations do not count as moving, so they never block win
		// counting this frame or inspect and queued moves on the next.
		AnyBlockMoving = false;
		for (int i = 0; i < blocks.Count; i++)
		{
			Block b = blocks[i];
			if (b.SubLevel != null || b.IsPlayer || b.Possessable)
			{
				if (b.Moving && b.Anim != Block.AnimType.BUMP_HALT && b.Anim != Block.AnimType.SQUISH_IN_PLACE)
				{
					AnyBlockMoving = true;
					break;
				}
			}
		}
		
		// reset this for when player reenters a level that glows
		if (!AnyBlockMoving)
			DelayFinishGlow = false;
		
		// transition between levels
		if (Transitioning)
		{
			TransitionCounter += Time.deltaTime;
			if (TransitionCounter >= GetTransitionLength())
			{
				FMODSquare.PlayLanding(1);
				GoToLevel(TransitionSceneName);
				
				// After GetTransitionLength seconds the queued scene loads. The integer Range
				// excludes its maximum, so randomMusic falls between 0 and AreaRefs.Length - 2.
				Transitioning = false;
				
				// random area/hub BGM
				randomMusic = UnityEngine.Random.Range(0, FMODSquare.AreaRefs.Length - 1);
			}
		}
		
		// win hub
		if (State == WS.Playing && !EndZoom && InHub() && ButtonsSatisfied && FinishesSatisfied && !AnyBlockMoving)
		{
			// Hub completion: with every button and finish satisfied and nothing moving, the end
			// zoom starts once. FirstEndZoom is true only while the nexus is still locked, which
			// also stops the credits from being dismissed.
			EndZoom = true;
			Draw.ZoomOutAnimFocusBlock = playerBlock.OuterLevel.GetExitBlock();
			Draw.PerpetualZoomIn = false;
			Draw.NumZoomOuts = 0;
			Draw.PerpetualZoomOutPickNewBlock();
			Draw.ZoomOutAnimT = 0f;
			Draw.ZoomOutAnimDT = 0f;
			Draw.ZoomOutAnimDDT = 0f;
			
			FirstEndZoom = false;
			
			// show end card the first time
			if (!SaveFile.Current.NexusUnlocked)
				FirstEndZoom = true;
			
			// fix hold to redo
			Draw.endZoomRedoHoldT = 0f;
		}
		
		// counting for win puzzle
		if (Winning && !AnyBlockMoving && !multiPlayerQueued)
		{
			// The win sound starts once per win; WinSoundPlayed is not cleared by this method.
			if (!WinSoundPlayed)
			{
				FMODSquare.StartWin();
				WinSoundPlayed = true;
			}
			
			// WinAnimT reaches 1 at 1/1.2 of WinLength and is then eased. Example: WinCount 0.75
			// of 1.5 gives 0.5 × 1.2 = 0.6, and smoothstep turns that into 0.36 × (3 - 1.2) =
			// 0.648. From 1.25 seconds it stays at 1 until completion at 1.5.
			WinCount += Time.deltaTime;
			WinAnimT = WinCount / WinLength;
			WinAnimT *= 1.2f;
			if (WinAnimT > 1f)
				WinAnimT = 1f;
			WinAnimT = Mathf.SmoothStep(0f, 1f, WinAnimT);
			
			if (WinCount >= WinLength)
			{
				// complete level
				if (EGWVideo)
				{
					EGWVideoIndex = (EGWVideoIndex + 1) % EGWVideoLevelNames.Length;
					GoToLevel(EGWVideoLevelNames[EGWVideoIndex]);
				}
				else if (currentLevelName == "custom_level")
				{
					// Custom levels replay by reloading the file that was last loaded.
					LoadLevel.LoadWithFailsafe(ReadTextFile(lastLoadedCustomLevelPath));
				}
				else
				{
					levelJustWon = currentLevelName;
					
					// Whether the win is new is read before WinLevel records it. It drives
					// levelsNewlyWon and decides whether GoToNextLevel may jump straight to a
					// linked level.
					bool wonThisLevelFirstTime = !SaveFile.IsLevelWon(currentLevelName);
					SaveFile.WinLevel(currentLevelName);
					
					if (wonThisLevelFirstTime)
						levelsNewlyWon++;
					
					Hub.PuzzleData pd = Hub.puzzleData[currentLevelName];
					if (pd.hard == 1)
					{
						Achievements.Achieve("ACH_CHALLENGE_PUZZLE");
					}
					else if (pd.hard == 2)
					{
						Achievements.Achieve("ACH_SIDE_PUZZLE");
					}
					
					if (Hub.AchievementGroupWon("Even"))
						Achievements.Achieve("ACH_EVEN");
					if (Hub.AchievementGroupWon("Oblong"))
						Achievements.Achieve("ACH_OBLONG");
					if (Hub.AchievementGroupWon("Friend"))
						Achievements.Achieve("ACH_FRIEND");
					if (Hub.AchievementGroupWon("One"))
						Achievements.Achieve("ACH_ONE");
					if (Hub.AchievementGroupWon("AppendixCore"))
						Achievements.Achieve("ACH_APPENDIX_CORE");
					
					if (SaveFile.Current.LevelWon.Count >= 200)
						Achievements.Achieve("ACH_200_SOLVED");
					if (SaveFile.AllWon(SaveFile.Current))
						Achievements.Achieve("ACH_100_PERCENT");
					
					GoToNextLevel(wonThisLevelFirstTime);
					
					// Checked after GoToNextLevel, so InHub reflects the level it just loaded.
					if (InHub() && numAreasAllWon >= 4)
						Achievements.Achieve("ACH_TIDY");
				}
			}
		}
		
		ControlsFadeT += Time.deltaTime;
		
		if (celebration && !unlocking && !counting)
		{
			celebrationT += Time.deltaTime;
			
			if (celebrationT >= 0f && !celebrationPlayedStartSound)
			{
				celebrationPlayedStartSound = true;
			}
			
			// The edge particles and big pop fire only once, because celebrationLevel is cleared,
			// and the same threshold ends the celebration. The timer only runs while neither
			// unlocking nor counting is set.
			if (celebrationT >= celebrationLength3 && celebrationLevel != null)
			{
				Particle.SpawnCelebrationEdgeParticles(celebrationLevel);
				celebrationLevel = null;
				
				FMODSquare.PlayCelebrationBigPop();
			}
			
			if (celebrationT >= celebrationLength3)
			{
				celebration = false;
				celebrationT = 0f;
			}
		}
		
		WalkLevelsUpdate();
		
		// The left-hand preference is forced off and saved on non-mobile platforms.
		if (!OnMobilePlatform() && Prefs.LeftHand)
		{
			Prefs.LeftHand = false;
			Prefs.Save();
		}
		
		// store and save recent area
		if (InHub())
		{
			string area = FindPlayerBlock().OuterLevel.hubAreaName;
			// Saved only when the area changes, not on every frame.
			if (SaveFile.Current.RecentArea != area)
			{
				SaveFile.Current.RecentArea = area;
				SaveFile.Save();
			}
		}
		
		// skip intro
		if(Controls.confirmPressed && Draw.TitleStuck && PostInitializingT >= initFadeLength)
		{
			// The select sound plays only while the camera is still in title mode.
			Draw.TitleStuck  = false;
			if (Draw.CameraMode == Draw.CM.Title)
				FMODSquare.PlayMenuSelect();
		}
		
		// The floor under the player after this frame's moves decides whether fast travel is
		// possible.
		Floor footFloor = playerBlockNew.OuterLevel.floors[playerBlockNew.xpos, playerBlockNew.ypos];
		
		// Fast travel opens on confirm while nothing is moving, the player stands on a FastTravel
		// floor, and the camera is not on the title.
		if (!AnyBlockMoving && Controls.confirmPressed && footFloor != null && footFloor.Type == Floor.FloorType.FastTravel && Draw.CameraMode != Draw.CM.Title)
		{
			FMODSquare.PlayMenuOpen();
			
			multiPlayerQueued = false; // needed to be here to cancel queued moves
			
			State = WS.FastTravel;
			
			FastTravel.Start();
			
			Achievements.Achieve("ACH_LEVEL_SELECT_SELECT");
		}
		
		SteamSquare.Update();
	}
	
	/// <summary>
	/// Screenshots start here, after the frame's updates, and only once RenderedFrame2 is set and
	/// no coroutine has started for this level. WalkLevelsUpdate clears StartedScreenshotCoroutine
	/// for each level. The developer key skips those checks.
	/// </summary>
	void LateUpdate()
	{
		if (Controls.devScreenshotPressed || (Screenshotting && WalkLevelsInited && !StartedScreenshotCoroutine && RenderedFrame2))
		{
			StartCoroutine(Screenshot.ScreenshotCoroutine());
			StartedScreenshotCoroutine = true;
		}
		else if (ScreenshottingBlocks && WalkLevelsInited && !StartedScreenshotCoroutine && RenderedFrame2)
		{
			StartCoroutine(Screenshot.ScreenshotBlockCoroutine());
			StartedScreenshotCoroutine = true;
		}
	}
	
	/// <summary>
	/// OnGUI is called for layout and input events as well as repaint, so drawing only on Repaint
	/// draws once per frame.
	/// </summary>
	void OnGUI()
	{
		if (!Event.current.type.Equals(EventType.Repaint))
			return;
		Draw.DrawEverything();
	}
	
	
	
	// showmode
	
	void ShowModeUpdate()
	{
		// The idle timer runs only once play has begun, meaning the title is dismissed or a level
		// is won. Any movement, undo, redo, restart, escape or confirm resets it, and reaching the
		// cutoff resets the game.
		if (ShowMode)
		{
			if (!Draw.TitleStuck || SaveFile.Current.LevelWon.Count > 0)
			{
				if (Controls.left || Controls.right || Controls.up || Controls.down || Controls.undo || Controls.redo || Controls.restartPressed || Controls.escapePressed || Controls.confirmPressed)
					ShowModeIdleTime = 0f;
				
				ShowModeIdleTime += Time.deltaTime;
				if (ShowModeIdleTime >= ShowModeIdleCutoff)
					ResetShowMode();
			}
		}
	}
	
	/// <summary>
	/// Returns to a fresh start. Default prefs are saved, the current save slot is erased and
	/// reloaded, and the startup level loads. State becomes Playing, which also leaves any open
	/// menu.
	/// </summary>
	public static void ResetShowMode()
	{
		ShowModeIdleTime = 0f;
		
		Prefs.DefaultPrefs();
		Prefs.Save();
		
		SaveFile.Erase(SaveFile.Slot);
		SaveFile.Load();
		
		GoToSaveFilesStartupLevel();
		State = WS.Playing;
	}
	
	void KeyboardShortcuts()
	{
		// Runs at the start of every UpdateInner, before show mode and gameplay. Shift with = in
		// show mode toggles puzzle unlocking in the save.
		bool shift = Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed;
		if (ShowMode && shift && Keyboard.current.equalsKey.wasPressedThisFrame)
		{
			SaveFile.Current.UnlockPuzzles = !SaveFile.Current.UnlockPuzzles;
			SaveFile.Save();
		}
		
		// reload custom level
		if (Keyboard.current.f5Key.wasPressedThisFrame && currentLevelName == "custom_level")
			LoadLevel.LoadWithFailsafe(ReadTextFile(lastLoadedCustomLevelPath));
		
		if (!Demo)
		{
			// cycle draw styles
			if (Keyboard.current.digit7Key.wasPressedThisFrame)
			{
				// 7 cycles NORMAL, GRID, TUI_COLOR and back to NORMAL, or to QUICK_ANIM in
				// oldstyle_ levels; QUICK_ANIM goes to NORMAL with the camera offset reset. It
				// also releases the title and resets inspect. In static_focus_block it only plays
				// a bump sound.
				if (currentLevelName != "static_focus_block")
				{
					Draw.TitleStuck = false;
					Draw.TitleT = 1f;
					
					if (Draw.DrawStyle == Draw.DS.NORMAL)
					{
						Draw.DrawStyle = Draw.DS.GRID;
					}
					else if (Draw.DrawStyle == Draw.DS.GRID)
					{
						Draw.DrawStyle = Draw.DS.TUI_COLOR;
					}
					else if (Draw.DrawStyle == Draw.DS.TUI_COLOR)
					{
						if (currentLevelName.StartsWith("oldstyle_"))
							Draw.DrawStyle = Draw.DS.QUICK_ANIM;
						else
							Draw.DrawStyle = Draw.DS.NORMAL;
					}
					else if (Draw.DrawStyle == Draw.DS.QUICK_ANIM)
					{
						Draw.DrawStyle = Draw.DS.NORMAL;
						Draw.ResetCameraOffset();
					}
					
					ResetInspect();
					FMODSquare.PlayMenuSelect();
				}
				else
				{
					FMODSquare.PlayBump();
				}
			}
			
			// cycle palettes
			if (Keyboard.current.digit8Key.wasPressedThisFrame)
			{
				if (InHub())
				{
					FMODSquare.PlayBump();
				}
				else
				{
					// 8 steps the palette, skipping 5 and wrapping after 9, so 4 goes to 6 and 9
					// goes to 0; in the hub it only bumps.
					Draw.Palette++;
					if (Draw.Palette == 5)
						Draw.Palette++;
					if (Draw.Palette == 10)
						Draw.Palette = 0;
					LoadLevel.ApplyPalette(Draw.Palette);
					
					foreach (Level l in levels)
						l.particles.Clear();
					
					FMODSquare.PlayMenuSelect();
				}
			}
			
			// slow motion
			float timeScale = Keyboard.current.digit9Key.isPressed ? 0.1f : 1f;
			// Holding 9 runs the game at one tenth speed; Time.timeScale is written only when it
			// differs.
			if (timeScale != Time.timeScale)
				Time.timeScale = timeScale;
		}
		
		if (DebugKeysEnabled)
		{
			bool winKey = Keyboard.current.iKey.wasPressedThisFrame;
			bool unwinKey = Keyboard.current.oKey.wasPressedThisFrame;
			if (winKey || unwinKey)
			{
				if (InHub())
				{
					// find an adjacent portal
					Block player = FindPlayerBlock();
					Level level = player.OuterLevel;
					Floor portal = level.floors[player.xpos, player.ypos + 1];
					if (portal == null || portal.Type != Floor.FloorType.LevelPortal)
						portal = level.floors[player.xpos, player.ypos - 1];
					if (portal == null || portal.Type != Floor.FloorType.LevelPortal)
						portal = level.floors[player.xpos - 1, player.ypos];
					if (portal == null || portal.Type != Floor.FloorType.LevelPortal)
						portal = level.floors[player.xpos + 1, player.ypos];
					
					if (portal != null && portal.Type == Floor.FloorType.LevelPortal)
					{
						if (winKey)
						{
							levelJustWon = portal.SceneName;
							if (!SaveFile.IsLevelWon(portal.SceneName))
								levelsNewlyWon++;
							SaveFile.WinLevel(portal.SceneName);
						}
						else
						{
							SaveFile.Current.LevelWon.Remove(portal.SceneName);
							SaveFile.Current.LevelAttempted.Remove(portal.SceneName);
						}
						
						RecentPuzzle = portal.SceneName;
						SaveFile.Current.RecentArea = level.hubAreaName;
						SaveFile.Save();
						
						UnlockAllRepositionAreaName = level.hubAreaName;
						UnlockAllRepositionX = player.xpos;
						UnlockAllRepositionY = player.ypos;
						GoToHub();
					}
				}
				else if (winKey)
				{
					Winning = true;
					WinCount = WinLength;
				}
				else
				{
					SaveFile.Current.LevelWon.Remove(currentLevelName);
					SaveFile.Current.LevelAttempted.Remove(currentLevelName);
					doJumpOut = true;
					GoToHub();
				}
			}
			
			if (Keyboard.current.wKey.isPressed && Keyboard.current.iKey.isPressed && Keyboard.current.nKey.wasPressedThisFrame)
			{
				SaveFile.MakeSave100Percent();
				hubLoaded = false;
				GoToHub();
			}
			
			if (Keyboard.current.aKey.isPressed && Keyboard.current.cKey.isPressed && Keyboard.current.hKey.wasPressedThisFrame)
			{
				// Holding A and C while pressing H clears achievements both locally and through
				// SteamSquare.
				Achievements.ClearAll();
				SteamSquare.ClearAllAchievements();
			}
			
			if (Keyboard.current.lKey.isPressed && Keyboard.current.cKey.wasPressedThisFrame)
			{
				if (TestLocalization.active)
					TestLocalization.Stop();
				else
					TestLocalization.Start();
			}
			
			if (trailerEnd)
			{
				if (Keyboard.current.f1Key.wasPressedThisFrame)
				{
					trailerEndT = 0f;
					trailerEndIndex = 0;
					trailerEndPlayer = false;
					trailerEndFlashCount = -1;
					trailerEndLevels.Clear();
				}
				
				// F1 restarts the run. One flash happens per spacing; for example, at 1.2 s
				// floor(1.2 / 0.5) = 2. Starting from -1, counts 0 through 23 each load a level,
				// 24 in all. Reaching 23 resets the palette to 0 and sets the player's look
				// animation.
				trailerEndT += Time.deltaTime;
				int flashCount = (int)Mathf.Floor(trailerEndT / trailerEndFlashSpacing);
				if (flashCount != trailerEndFlashCount && trailerEndFlashCount < trailerEndTotalFlashes)
				{
					trailerEndFlashCount = flashCount;
					trailerEndGo();
					trailerEndIndex++;
					
					if (trailerEndFlashCount == trailerEndTotalFlashes)
					{
						trailerEndPlayer = true;
						Draw.Palette = 0;
						LoadLevel.ApplyPalette(Draw.Palette);
						FindPlayerBlock().LookAnimT = 5f;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reads the whole file at the given path as one string; used to reload the last custom level.
	/// </summary>
	public static string ReadTextFile(string filename)
	{
		System.IO.StreamReader reader = new System.IO.StreamReader(filename);
		string text = reader.ReadToEnd();
		reader.Close();
		return text;
	}
	
	public static float GetTransitionLength()
	{
		return Projection.GetEnterLength();
	}
	
	/// <summary>
	/// Starts the camera's unpause zoom unless another camera move is running, and never in
	/// QUICK_ANIM or on the title. zoomT = 1 - lastY^(1/8), so lastY 0.5 gives about 0.083. With
	/// leavingPuzzle set, Draw ignores one delta.
	/// </summary>
	public static void SetCameraUnpause(bool leavingPuzzle = false)
	{
		if (!Draw.cameraMoving || Draw.cameraUnpause)
		{
			if (Draw.DrawStyle != Draw.DS.QUICK_ANIM && Draw.CameraMode != Draw.CM.Title)
			{
				Draw.cameraUnpause = true;
				PauseMenu.zoomT = 1f - Mathf.Pow(Draw.cameraUnpauseLastY, 1f / 8f);
				if (leavingPuzzle)
					Draw.cameraUnpauseIgnoreOneDelta = true;
			}
		}
	}
	
	/// <summary>
	/// Recomputes the win conditions from every floor. Button floors need a non-player block with a
	/// sublevel, and PlayerButton floors need a player with a sublevel. In the hub, a
	/// PlayerButton's level also needs its LastLevelName portal won. With no PlayerButton at all,
	/// the finishes are never satisfied.
	/// </summary>
	public static void UpdateButtonsPressed()
	{
		// save to determine newly satisfied conditions
		bool lastButtonsSatisfied = ButtonsSatisfied;
		bool lastFinishesSatisfied = FinishesSatisfied;
		
		// whether the floors below blocks in all inner levels of this subcategory are valid
		ButtonsSatisfied = true;
		
		// player stands on finish line
		FinishesSatisfied = true;
		bool foundPlayerButton = false;
		for (int i = 0; i < floors.Count; i++)
		{
			Floor f = floors[i];
			
			Block b = f.OuterLevel.blocks[f.xpos, f.ypos];
			
			if (f.Type == Floor.FloorType.Button)
			{
				if (b == null || b.IsPlayer || b.SubLevel == null)
					ButtonsSatisfied = false;
			}
			else if (f.Type == Floor.FloorType.PlayerButton)
			{
				foundPlayerButton = true;
				
				if (b == null || !b.IsPlayer || b.SubLevel == null)
					FinishesSatisfied = false;
				
				if (InHub())
				{
					foreach (Floor hf in f.OuterLevel.floorList)
					{
						if (hf.Type == Floor.FloorType.LevelPortal && hf.SceneName == LastLevelName && !hf.Won)
							ButtonsSatisfied = false;
					}
				}
			}
		}
		if (!foundPlayerButton)
			FinishesSatisfied = false;
		
		// A condition that has just become true restarts the other floor kind's animation: new
		// ButtonsSatisfied restarts PlayerButton floors, and new FinishesSatisfied restarts Button
		// floors.
		if (!lastButtonsSatisfied && ButtonsSatisfied)
		{
			for (int i = 0; i < floors.Count; i++)
			{
				Floor f = floors[i];
				
				if (f.Type == Floor.FloorType.PlayerButton)
					f.AnimT = 0f;
			}
		}
		
		if (!lastFinishesSatisfied && FinishesSatisfied)
		{
			for (int i = 0; i < floors.Count; i++)
			{
				Floor f = floors[i];
				
				if (f.Type == Floor.FloorType.Button)
					f.AnimT = 0f;
			}
		}
		
		// so we can play unsatisfy sound
		PlayerOutside = false;
		
		// PlayerOutside becomes true when a player stands in any of the eight cells around the
		// exit block of the player's level, inside that block's outer level; a top-level exit
		// block leaves it false.
		Block exitBlock = FindPlayerBlock().OuterLevel.GetExitBlock(); // assumes sublevel
		if (exitBlock.OuterLevel != null)
		{
			Level l = exitBlock.OuterLevel;
			int ex = exitBlock.xpos;
			int ey = exitBlock.ypos;
			
			if (PlayerHere(l, ex - 1, ey) || PlayerHere(l, ex + 1, ey) || PlayerHere(l, ex, ey - 1) || PlayerHere(l, ex, ey + 1) || PlayerHere(l, ex - 1, ey - 1) || PlayerHere(l, ex - 1, ey + 1) || PlayerHere(l, ex + 1, ey - 1) || PlayerHere(l, ex + 1, ey + 1))
				PlayerOutside = true;
		}
	}
	
	/// <summary>
	/// Bounds are checked first, so cells beyond the level's edge count as empty.
	/// </summary>
	static bool PlayerHere(Level l, int x, int y)
	{
		return l.InBounds(x, y) && l.blocks[x, y] != null && l.blocks[x, y].IsPlayer;
	}
	
	/// <summary>
	/// Compares each block's covering state with CoveringButtonLast and stores the new state even
	/// when playSound is false, so a later call reacts only to further changes. In the hub,
	/// covering counts only while both conditions are satisfied. At most one on sound and one off
	/// sound play per call, however many blocks changed.
	/// </summary>
	public static void UpdateCoveringButtonSounds(bool playSound)
	{
		// play sound only where there was a net change
		bool foundNewlyCovered = false;
		bool foundNewlyUncovered = false;
		bool inHub = InHub();
		foreach (Block b in blocks)
		{
			bool c = Block.CoveringButton(b) && (!inHub || (ButtonsSatisfied && FinishesSatisfied));
			if (c && !b.CoveringButtonLast)
				foundNewlyCovered = true;
			if (!c && b.CoveringButtonLast)
				foundNewlyUncovered = true;
			
			b.CoveringButtonLast = c;
		}
		if (playSound)
		{
			if (foundNewlyCovered)
				FMODSquare.PlayBoxOnTarget();
			if (foundNewlyUncovered)
				FMODSquare.PlayBoxOffTarget();
		}
	}
	
	// possessors
	
	public static Block FindPlayerBlock()
	{
		// Returns the first player by PlayerOrder from the cached list; the list indexer throws if
		// ComputeBlockLists found no player.
		return FindPlayerBlocks()[0];
	}
	
	public static bool MultiplePlayers()
	{
		return FindPlayerBlocks().Count > 1;
	}
	
	/// <summary>
	/// Cached list that only ComputeBlockLists rebuilds, so it stays stale after blocks change
	/// until that runs again.
	/// </summary>
	public static List<Block> playerBlocks = new List<Block>();
	
	public static List<Block> FindPlayerBlocks()
	{
		return playerBlocks;
	}
	
	/// <summary>
	/// Rebuilds each level's block and floor lists and the global player list by scanning every
	/// grid column by column. Players are then ordered by PlayerOrder; List.Sort is unstable, so
	/// players with equal order may come out in either order.
	/// </summary>
	public static void ComputeBlockLists()
	{
		playerBlocks.Clear();
		
		foreach (Level l in levels)
		{
			l.blockList.Clear();
			l.floorList.Clear();
			
			for (int x = 0; x < l.width; x++)
			{
				for (int y = 0; y < l.height; y++)
				{
					Block b = l.blocks[x, y];
					if (b != null)
					{
						l.blockList.Add(b);
						
						if (b.IsPlayer)
							playerBlocks.Add(b);
					}
					
					Floor f = l.floors[x, y];
					if (f != null)
						l.floorList.Add(f);
				}
			}
		}
		
		playerBlocks.Sort((a, b) => a.PlayerOrder.CompareTo(b.PlayerOrder));
	}
	
	// levels
	
	public static string currentLevelName = null;
	public static int randomMusic = -1;
	public static int challengeMusicArea = -1;
	public static List<Level> levels = new List<Level>();
	public static List<Block> blocks = new List<Block>();
	public static List<Floor> floors = new List<Floor>();
	public static List<Floor> fastTravelFloors = new List<Floor>();
	
	/// <summary>
	/// Records an attempt for puzzles but not for the hub or custom levels, then loads
	/// levels/&lt;name&gt; from Resources. A missing asset falls back to the hub; a missing hub
	/// stops there instead of recursing. currentLevelName is set before the load in every case.
	/// </summary>
	public static void GoToLevel(string levelName)
	{
		currentLevelName = levelName;
		if (currentLevelName != "custom_level" && currentLevelName != "hub")
			SaveFile.AttemptLevel(currentLevelName);
		
		TextAsset levelTextAsset = Resources.Load("levels/" + levelName) as TextAsset;
		if (levelTextAsset == null)
		{
			Debug.LogWarning("Couldn't load level text asset " + levelName);
			
			if (levelName == "hub")
				return;
			GoToHub();
		}
		else
		{
			LoadLevel.Load(levelTextAsset.text);
		}
	}
	
	public static void GoToHub()
	{
		GoToLevel("hub");
	}
	
	/// <summary>
	/// Both branches load the hub; an empty save also marks the first level since startup.
	/// </summary>
	public static void GoToSaveFilesStartupLevel()
	{
		if (SaveFile.IsEmpty(SaveFile.Current))
		{
			GoToHub();
			FirstLevelSinceStartup = true;
		}
		else
		{
			GoToHub();
		}
	}
	
	/// <summary>
	/// True on Android and iPhone players, or whenever devOnMobilePlatform is set; it picks touch
	/// rather than mouse handling in inspect.
	/// </summary>
	public static bool OnMobilePlatform()
	{
		if (devOnMobilePlatform)
			return true;
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}
	
	public static bool InHub()
	{
		return currentLevelName == "hub";
	}
	
	public static bool LevelIsInfZone(Level level)
	{
		return level != null && level.InfZone;
	}
	
	public static bool doJumpOut = false;
	
	public static List<Attempt> attemptOrder = new List<Attempt>();
	public static bool showAttemptOrder = false;
	
	/// <summary>
	/// Resets the priority list to Push, Enter, Eat, Possess and hides it.
	/// </summary>
	public static void DefaultAttemptOrder()
	{
		attemptOrder.Clear();
		attemptOrder.Add(Attempt.Push);
		attemptOrder.Add(Attempt.Enter);
		attemptOrder.Add(Attempt.Eat);
		attemptOrder.Add(Attempt.Possess);
		showAttemptOrder = false;
	}
	
	public static bool shedEnabled = false;
	public static bool innerPushEnabled = false;
	
	public static bool WentToInfZone = false;
	
	/// <summary>
	/// After a first win, the first immediate puzzle line from this level loads its target
	/// directly. If that target is already won, the search ends instead. Otherwise, or on a repeat
	/// win, the player jumps out to the hub.
	/// </summary>
	public static void GoToNextLevel(bool wonThisLevelFirstTime)
	{
		// area jump yourself
		if (wonThisLevelFirstTime)
		{
			foreach (Hub.PuzzleLine line in Hub.puzzleLines)
			{
				if (line.from == currentLevelName)
				{
					if (line.immediate)
					{
						if (wonThisLevelFirstTime && SaveFile.IsLevelWon(line.to))
						{
							break;
						}
						else
						{
							GoToLevel(line.to);
							return;
						}
					}
				}
			}
		}
		
		doJumpOut = true;
		GoToHub();
	}
	
	/// <summary>
	/// Decremented by DoNextMultiPlayerImpulse when a queued multi-player move moved nobody.
	/// </summary>
	public static int MoveCount = 0;
	public static bool Winning = false;
	public static float WinCount = 0f;
	public static float WinAnimT = 0f;
	/// <summary>
	/// Seconds of counting, once nothing moves, before the level completes.
	/// </summary>
	public const float WinLength = 1.5f;
	public static bool WinSoundPlayed = false;
	public static bool EndZoom = false;
	public static bool FirstEndZoom = false;
	
	/// <summary>
	/// Clears the win count and end zoom; restart calls this.
	/// </summary>
	public static void ResetWinState()
	{
		Winning = false;
		WinCount = 0f;
		WinAnimT = 0f;
		EndZoom = false;
	}
	
	// multiplayer
	
	public static bool multiPlayerQueued = false;
	/// <summary>
	/// Queued multi-player move: the direction is applied to one player at a time, and
	/// multiPlayerQueueIndex names the next player in PlayerOrder.
	/// </summary>
	public static int multiPlayerQueueIndex = 0;
	public static int multiPlayerDX = 0;
	public static int multiPlayerDY = 0;
	public static bool multiPlayerAnyMoved = false;
	
	public static void ResetMultiplePlayersState()
	{
		multiPlayerQueued = false;
		multiPlayerQueueIndex = 0;
		multiPlayerDX = 0;
		multiPlayerDY = 0;
		multiPlayerAnyMoved = false;
	}
	
	/// <summary>
	/// Applies the queued direction to the next player and advances the index. Example with three
	/// players: calls run at index 0, 1 and 2, then the queue resets. If none of the three impulses
	/// moved anything, MoveCount drops by one so the attempt is not counted.
	/// </summary>
	public static void DoNextMultiPlayerImpulse()
	{
		List<Block> players = FindPlayerBlocks();
		if (Movement.Impulse(players[multiPlayerQueueIndex], multiPlayerDX, multiPlayerDY))
			multiPlayerAnyMoved = true;
		
		multiPlayerQueueIndex++;
		if (multiPlayerQueueIndex >= players.Count)
		{
			// no player moved, so this doesn't count as a move
			if (!multiPlayerAnyMoved)
				MoveCount--;
			ResetMultiplePlayersState();
		}
	}
	
	// misc state variables

	public static bool ButtonsSatisfied = false; // all exit blocks down
	public static bool FinishesSatisfied = false; // player on end button
	/// <summary>
	/// Cleared on any frame where no block is moving.
	/// </summary>
	public static bool DelayFinishGlow = false;
	public static bool AnyBlockMoving = false;
	public static bool PlayerOutside = false;
	public static float inGameTime = 0f;
	
	// transitions
	
	public static bool Transitioning = false;
	/// <summary>
	/// Counts up to GetTransitionLength while Transitioning, after which TransitionSceneName loads.
	/// </summary>
	public static float TransitionCounter = 0f;
	public static string TransitionSceneName = null;
	public static int TransitionXPosOffset = 0;
	public static int TransitionYPosOffset = -1;
	
	public static string RecentPuzzle = null; // the level you came from
	public static bool FirstFrameInHub = false;
	
	public static string UnlockAllRepositionAreaName = null;
	/// <summary>
	/// Area and cell where the hub reload places the player; set when leaving the credits and by
	/// the debug win keys.
	/// </summary>
	public static int UnlockAllRepositionX = 0;
	public static int UnlockAllRepositionY = 0;
	
	public static string NexusAreaCameFrom = null;
	
	/// <summary>
	/// Position in attemptOrder decides which interaction is tried first.
	/// </summary>
	public enum Attempt { Push, Enter, Eat, Possess }; // for order priority
	
	// celebration anim
	
	public static bool unlocking = false;
	public static bool celebration = false; // reset when done
	public static bool counting = false;
	public static float celebrationT = 0f;
	public const float celebrationStartT = -1.25f;
	public const float celebrationLength = 2.6f;
	public const float celebrationLength2 = 3.25f; // "count" length
	/// <summary>
	/// Alias for celebrationLength2; celebrationT reaching it ends the celebration.
	/// </summary>
	public const float celebrationLength3 = celebrationLength2;
	public static bool celebrationPlayedStartSound = false;
	public static Level celebrationLevel = null;
	public static int celebrationNumLevels = 6;
	
	/// <summary>
	/// Four or more earns ACH_TIDY when back in the hub after a win.
	/// </summary>
	public static int numAreasAllWon = 0;
	
	public static bool AudioUndoMode = false;
	
	public static bool smile = false;
}
