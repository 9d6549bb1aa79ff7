/*
 * Builds the playable world from level text made of tab-indented, space-separated lines. Load
 * first resets all global world, drawing, undo and touch state. It splits the text into argument
 * arrays, picks a random flip and rotation when randomization applies, and passes each line to
 * ParseLine. ParseLine reads header keys until a "#" line. After that it uses each line's leading
 * tab count and a stack of open Block lines to nest Blocks, Walls and Floors inside their parent's
 * sub-level, and it queues Ref lines so they are built only after every level ID exists. Load then
 * fills donut levels with walls, creates infinity exit zones, applies hub progress, and computes
 * borders, palette colours and the camera set-up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadLevel : World
{
	/// <summary>
	/// True while lines are still header keys. ParseLine clears it at the first "#" line, and from
	/// then on every line is parsed as a body object.
	/// </summary>
	private static bool header;

	/// <summary>
	/// Block lines that enclose the current line. Its count is compared with each line's tab depth,
	/// so the top entry is the block whose sub-level receives children at that depth.
	/// </summary>
	private static Stack<Block> blockStack;

	/// <summary>
	/// Maps each Block line's uid to the Level it created, so Ref lines can look levels up by ID. A
	/// repeated uid overwrites the earlier entry.
	/// </summary>
	private static Dictionary<int, Level> levelIDs;

	/// <summary>
	/// Ref lines held back until every line is parsed. Each keeps the parent block and depth it had
	/// when read, because the stack has changed by then.
	/// </summary>
	private static Queue<RefLine> refLines;

	/// <summary>
	/// Whether positions are flipped or rotated for this load. SetRandomization sets it from the
	/// save option, and it is always false in the hub.
	/// </summary>
	private static bool randomize;

	private static bool transformFlipH;

	/// <summary>
	/// Quarter turns applied by Transform, from 0 to 3. It is limited to 0 or 2 when any Block or
	/// Ref line is mirrored.
	/// </summary>
	private static int transformRotation;

	private static Draw.DS customLevelDrawStyle;

	/// <summary>
	/// Palette index from the custom_level_palette header key. Load resets it to -1, and a negative
	/// value makes a custom level fall back to palette 0.
	/// </summary>
	private static int customLevelPalette;

	/// <summary>
	/// SaveFile.AllWon for the current save, read once per load and shared by floor filtering and
	/// the hub pass.
	/// </summary>
	private static bool allWon;

	/// <summary>
	/// Wraps Load so that any exception during parsing or set-up is logged and the game returns to
	/// the hub instead of propagating the error. CLErrorT is set to the current time on success and
	/// two seconds later on failure.
	/// </summary>
	public static void LoadWithFailsafe(string data)
	{
		try
		{
			LoadLevel.Load(data);
			PauseMenu.CLErrorT = Time.time;
		}
		catch (Exception ex)
		{
			Debug.LogError("Exception when loading level: " + ex.ToString());
			PauseMenu.CLErrorT = Time.time + 2f;
			World.GoToHub();
		}
	}

	public static void Load(string data)
	{
		// Everything left from the previous level is cleared first, so no block, floor, focus
		// block or undo step from it survives into the new one.
		World.levels.Clear();
		World.blocks.Clear();
		World.floors.Clear();
		World.dummyBlock.OuterLevel = null;
		World.fastTravelFloors.Clear();
		World.playerBlocks.Clear();
		Draw.FocusBlock = null;
		Draw.MultiplePlayerFocusBlock = null;
		Draw.MultiplePlayerFocusBlockForScreenshot = null;
		Draw.infPossessableHack = false;
		Draw.receptionPerformanceHack = false;
		Draw.infExitPreviews.Clear();
		Draw.infEnterVoidBandaid = false;
		Break.floorToMove = null;
		Particle.lastFrameFocusLevel = null;
		Particle.lastFocusLevel = null;
		UndoManager.Clear();
		World.MoveCount = 0;
		World.MovedSinceLevelLoad = false;
		World.DefaultAttemptOrder();
		World.shedEnabled = false;
		World.innerPushEnabled = false;
		World.WentToInfZone = false;
		World.ResetInspect();
		World.ResetWinState();
		World.ResetMultiplePlayersState();
		World.FirstLevelSinceStartup = false;
		Block.DebugIDCounter = 0;

		if (OnMobilePlatform())
		{
			TouchControls.ClearAndReloadButtons();
		}
		else
		{
			TouchControls.buttons.Clear();
		}
		TouchControls.DemoEndAnimT = 0f;

		World.unlocking = false;
		World.celebration = false;
		World.celebrationT = celebrationStartT;
		World.celebrationPlayedStartSound = false;
		World.celebrationLevel = null;
		World.celebrationNumLevels = 0;
		// Per-load parse state is recreated here, so ParseLine and ProcessRefLine must only run
		// after this point.
		header = true;
		blockStack = new Stack<Block>();
		levelIDs = new Dictionary<int, Level>();
		refLines = new Queue<RefLine>();
		customLevelPalette = -1;
		World.customLevelMusic = -1;
		// AllWon is read once up front so that every Floor line and the hub pass see the same
		// value.
		allWon = SaveFile.AllWon(SaveFile.Current);
		Draw.DrawStyle = Draw.DS.NORMAL;

		// Tabs stay on args[0] so ParseLine can count them. Trimming '\r' handles CRLF text; for
		// example "\tWall 3 4 0 0 0\r" becomes ["\tWall","3","4","0","0","0"].
		string[] lines = data.Split('\n');
		List<string[]> lineArgs = new List<string[]>();
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i];
			line = line.TrimEnd('\n');
			line = line.TrimEnd('\r');
			lineArgs.Add(line.Split(' '));
		}
		// The transform is chosen before any line is parsed because Transform uses it on every
		// position.
		SetRandomization(lineArgs);
		for (int j = 0; j < lineArgs.Count; j++)
		{
			// ParseLine returns true only for an unsupported version header. Loading then stops
			// and goes to the hub, with the world already cleared.
			if (ParseLine(lineArgs[j]))
			{
				World.GoToHub();
				return;
			}
		}
		// Refs are built only after all Block lines, so every levelID they name is in levelIDs.
		// The queue keeps them in file order.
		while (refLines.Count > 0)
		{
			ProcessRefLine(refLines.Dequeue());
		}
		// Block lists are computed before the player lookup and the design checks. They are
		// computed again after the hub pass, which may remove wall blocks.
		World.ComputeBlockLists();
		List<Block> players = World.FindPlayerBlocks();
		CheckDesignMistakes(players);
		// Donut filling runs before CreateInfExitZones, so a level that becomes FilledWithWalls
		// gets no generated exit zone.
		foreach (Level level in World.levels)
		{
			MaybeFillDonut(level);
		}
		CreateInfExitZones();
		// players[0] requires at least one player block. With none, the index throws and
		// LoadWithFailsafe sends the game back to the hub.
		if (World.InHub())
		{
			DoHubModifications();
			Hub.PositionPlayerOnHubStart(players[0]);
			Draw.receptionPerformanceHack = World.FindPlayerBlock().OuterLevel.hubAreaName == "Area_Reception";
		}
		World.ComputeBlockLists();
		World.UpdateButtonsPressed();
		World.UpdateCoveringButtonSounds(false);
		Movement.DetectInfExitPreviews(players[0]);
		Autotile.DoAutotile();
		foreach (Level level in World.levels)
		{
			ComputeLevelBorders(level);
		}
		// Palette choice: the "palettes" level keeps the file colours with palette 0, and a
		// randomized level draws an index from 0 to 9. A custom level uses its header palette when
		// one is given, and every other level uses the scene palette from Hub.
		if (World.currentLevelName == "palettes")
		{
			Draw.Palette = 0;
			ComputeBorderColors();
		}
		else if (randomize)
		{
			// The int overload of Random.Range excludes its upper bound, so the result is 0 to 9.
			// A draw of 5 is rejected and drawn again.
			int paletteIndex = UnityEngine.Random.Range(0, 10);
			while (paletteIndex == 5)
			{
				paletteIndex = UnityEngine.Random.Range(0, 10);
			}
			ApplyPalette(paletteIndex);
		}
		else if (World.currentLevelName == "custom_level")
		{
			if (customLevelPalette >= 0)
			{
				ApplyPalette(customLevelPalette);
			}
			else
			{
				Draw.Palette = 0;
				ComputeBorderColors();
			}
		}
		else
		{
			ApplyPalette(Hub.GetScenePalette(World.currentLevelName));
		}
		Draw.HueShift = (World.currentLevelName == "hue_shift");
		Draw.hueOffsetT = 8.8f;
		Draw.UpdateHueShift();
		Particle.PreWarm();
		// In the hub the particle focus starts at the level that holds the player area's exit
		// block, when that exit block is placed anywhere.
		if (World.InHub())
		{
			Block exitBlock = players[0].OuterLevel.GetExitBlock();
			if (exitBlock.OuterLevel != null)
			{
				Particle.lastFrameFocusLevel = exitBlock.OuterLevel;
			}
		}
		if (!World.InHub())
		{
			World.RecentPuzzle = World.currentLevelName;
		}
		if (World.InHub())
		{
			World.FirstFrameInHub = true;
		}
		Draw.FlipH = false;
		Draw.ZoomOutAnimFocusBlock = World.FindPlayerBlock().OuterLevel.GetExitBlock();
		Draw.PerpetualZoomIn = (World.currentLevelName == "zoom_in_anim");
		Draw.NumZoomOuts = 0;
		Draw.UpdateCameraMode();
		// PerpetualZoomOut mode needs a starting block, picked only after ZoomOutAnimFocusBlock
		// and the camera mode have been set.
		if (Draw.CameraMode == Draw.CM.PerpetualZoomOut)
		{
			Draw.PerpetualZoomOutPickNewBlock();
		}
		Draw.ZoomOutAnimT = 9f;
		if (Draw.PerpetualZoomIn)
		{
			Draw.ZoomOutAnimT = 7f;
		}
		Draw.ResetCameraOffset();
		Draw.TitleStuck = true;
		Draw.TitleT = 0f;
		World.TookScreenshot = false;
		World.ControlsFadeT = 0f;
		if (World.currentLevelName == "possess_ii_block_v2")
		{
			Draw.infPossessableHack = true;
		}
		World.levelJustWon = null;
		// When screenshotting, blocks are ordered by ScreenshottingBlocksCompare so the capture
		// order follows level structure rather than parse order.
		if (World.ScreenshottingBlocks)
		{
			World.blocks.Sort((Block a, Block b) => ScreenshottingBlocksCompare(a, b));
		}
	}

	/// <summary>
	/// Chained comparison: blocks with sub-levels come first, then by infinity-enter number, level
	/// index and exit block first. After that come infinity exit slot, players by PlayerOrder ahead
	/// of non-players, possessable blocks, mirrored blocks, and finally DebugID.
	/// </summary>
	private static int ScreenshottingBlocksCompare(Block a, Block b)
	{
		if (a.SubLevel == null || b.SubLevel == null)
		{
			// When either block lacks a sub-level, only that presence is compared. Sub-level
			// blocks rank 0 and others 1, so walls go last and two walls compare equal.
			return (a.SubLevel != null ? 0 : 1).CompareTo(b.SubLevel != null ? 0 : 1);
		}
		int comparison = BlockSortSubLevelInfEnter(a).CompareTo(BlockSortSubLevelInfEnter(b));
		if (comparison != 0)
		{
			return comparison;
		}
		comparison = BlockSortSubLevel(a).CompareTo(BlockSortSubLevel(b));
		if (comparison != 0)
		{
			return comparison;
		}
		comparison = ((a == a.SubLevel.GetExitBlock()) ? 0 : 1).CompareTo((b == b.SubLevel.GetExitBlock()) ? 0 : 1);
		if (comparison != 0)
		{
			return comparison;
		}
		comparison = BlockSortInfExitNum(a).CompareTo(BlockSortInfExitNum(b));
		if (comparison != 0)
		{
			return comparison;
		}
		// Adding 100 to non-players puts them after players whose PlayerOrder is below 100. For
		// example, a player with order 2 ranks 2 and a non-player with order 0 ranks 100.
		comparison = (a.PlayerOrder + ((!a.IsPlayer) ? 100 : 0)).CompareTo(b.PlayerOrder + ((!b.IsPlayer) ? 100 : 0));
		if (comparison != 0)
		{
			return comparison;
		}
		comparison = (a.Possessable ? 0 : 1).CompareTo(b.Possessable ? 0 : 1);
		if (comparison != 0)
		{
			return comparison;
		}
		comparison = (a.FlipH ? 0 : 1).CompareTo(b.FlipH ? 0 : 1);
		if (comparison != 0)
		{
			return comparison;
		}
		return a.DebugID.CompareTo(b.DebugID);
	}

	/// <summary>
	/// Blocks whose sub-level is the first entry of World.levels get -1 and sort first. Other
	/// blocks get the SomeInfEnterNum of the last inf-enter block referencing the same sub-level,
	/// or 1000 when there is none.
	/// </summary>
	private static int BlockSortSubLevelInfEnter(Block a)
	{
		if (World.levels.IndexOf(a.SubLevel) == 0)
		{
			return -1;
		}
		int result = 1000;
		foreach (Block current in a.SubLevel.BlocksWithThisAsTheirSubLevel)
		{
			if (current.IsSomeInfEnterBlock)
			{
				result = current.SomeInfEnterNum;
			}
		}
		return result;
	}

	/// <summary>
	/// Wall-filled sub-levels get World.levels.Count and sort after every real index. In the hub
	/// the index is negated, so later levels come first.
	/// </summary>
	private static int BlockSortSubLevel(Block a)
	{
		if (a.SubLevel.FilledWithWalls)
		{
			return World.levels.Count;
		}
		if (World.InHub())
		{
			return -World.levels.IndexOf(a.SubLevel);
		}
		return World.levels.IndexOf(a.SubLevel);
	}

	/// <summary>
	/// Slot of the block in its sub-level's infExitBlocks. A block not in that list gets the list's
	/// Count and ranks after all listed blocks.
	/// </summary>
	private static int BlockSortInfExitNum(Block a)
	{
		int index = a.SubLevel.infExitBlocks.IndexOf(a);
		if (index == -1)
		{
			return a.SubLevel.infExitBlocks.Count;
		}
		return index;
	}

	/// <summary>
	/// Decides whether this load is randomized and picks a transform other than the identity. It
	/// scans every line for a mirrored Block (column 14) or Ref (column 13); tabs are trimmed here
	/// because ParseLine has not stripped them yet.
	/// </summary>
	private static void SetRandomization(List<string[]> lines)
	{
		randomize = (SaveFile.Current.Randomize && !World.InHub());
		bool anyFlipH = false;
		for (int i = 0; i < lines.Count; i++)
		{
			string[] args = lines[i];
			string lineType = args[0].TrimStart('\t');
			if (!(lineType == "Block"))
			{
				if (lineType == "Ref" && Util.ParseBool(args[13]))
				{
					anyFlipH = true;
					break;
				}
			}
			else if (Util.ParseBool(args[14]))
			{
				anyFlipH = true;
				break;
			}
		}
		if (randomize)
		{
			do
			{
				// The do-while rejects the pair of no flip and rotation 0, so a randomized level
				// never keeps its file layout. With mirroring present only 0 or 2 quarter turns
				// are drawn.
				transformFlipH = (UnityEngine.Random.Range(0, 2) == 1);
				if (anyFlipH)
				{
					transformRotation = ((UnityEngine.Random.Range(0, 2) == 1) ? 2 : 0);
				}
				else
				{
					transformRotation = UnityEngine.Random.Range(0, 4);
				}
			}
			while (!transformFlipH && transformRotation == 0);
		}
	}

	/// <summary>
	/// Parses one line into world objects and returns true only to abort on an unsupported version.
	/// The tab count is the depth, and the stack is popped to that depth so its top is the parent.
	/// For example, after "Block" (stack 1) and "\tBlock" (stack 2), a "\t\tWall" goes into the
	/// inner block and a following "\tFloor" pops once and goes into the outer one.
	/// </summary>
	private static bool ParseLine(string[] args)
	{
		if (header)
		{
			if (args[0] == "#")
			{
				header = false;
			}
			else if (args[0] == "version")
			{
				if (args[1] != "4")
				{
					Debug.LogError("Unsupported level version " + args[1]);
					return true;
				}
			}
			else if (args[0] == "attempt_order")
			{
				// attempt_order replaces the order that Load set to the default and turns on its
				// display.
				LoadLevel.ParseAttemptOrderStr(args[1]);
				World.showAttemptOrder = true;
			}
			else if (args[0] == "shed")
			{
				World.shedEnabled = Util.ParseBool(args[1]);
			}
			else if (args[0] == "inner_push")
			{
				World.innerPushEnabled = Util.ParseBool(args[1]);
			}
			else if (args[0] == "draw_style")
			{
				if (args[1] == "tui")
				{
					Draw.DrawStyle = Draw.DS.TUI_COLOR;
				}
				else if (args[1] == "grid")
				{
					Draw.DrawStyle = Draw.DS.GRID;
				}
				else if (args[1] == "oldstyle" && !World.ScreenshottingBlocks)
				{
					Draw.DrawStyle = Draw.DS.QUICK_ANIM;
				}
			}
			else if (args[0] == "custom_level_music")
			{
				// int.Parse throws on a non-number, and the exception reaches LoadWithFailsafe.
				World.customLevelMusic = int.Parse(args[1]);
			}
			else if (args[0] == "custom_level_palette")
			{
				customLevelPalette = int.Parse(args[1]);
			}
			return false;
		}
		int depth = 0;
		for (int i = 0; i < args[0].Length; i++)
		{
			if (args[0][i] != '\t')
			{
				break;
			}
			depth++;
		}
		while (depth < blockStack.Count)
		{
			blockStack.Pop();
		}
		args[0] = args[0].TrimStart('\t');
		string lineType = args[0];
		// A Block line has 16 fields in a fixed order. It creates a block together with a new
		// width × height Level that becomes its sub-level.
		if (lineType == "Block")
		{
			int argIndex = 1;
			int x = int.Parse(args[argIndex++]);
			int y = int.Parse(args[argIndex++]);
			int uid = int.Parse(args[argIndex++]);
			int width = int.Parse(args[argIndex++]);
			int height = int.Parse(args[argIndex++]);
			float hue = Util.ParseFloat(args[argIndex++]);
			float sat = Util.ParseFloat(args[argIndex++]);
			float val = Util.ParseFloat(args[argIndex++]);
			float camZoomFactor = Util.ParseFloat(args[argIndex++]);
			bool fillWithWalls = Util.ParseBool(args[argIndex++]);
			bool isPlayer = Util.ParseBool(args[argIndex++]);
			bool possessable = Util.ParseBool(args[argIndex++]);
			int playerOrder = int.Parse(args[argIndex++]);
			bool flipH = Util.ParseBool(args[argIndex++]);
			bool infZone = Util.ParseBool(args[argIndex++]);
			int specialEffect = int.Parse(args[argIndex++]);
			Block block = new Block();
			Level level = new Level();
			level.Init(width, height);
			level.CamZoomFactor = camZoomFactor;
			// An empty stack means a root block with no outer level, unless special effect 9 puts
			// it at the centre of a new infinity zone; a 7×7 zone gives (7/2, 7/2) = (3, 3). The
			// first root becomes the multiple-player focus, while the screenshot focus follows the
			// last root.
			if (blockStack.Count == 0)
			{
				if (specialEffect == 9)
				{
					Block zoneBlock = LoadLevel.CreateInfZone();
					block.Init(zoneBlock.SubLevel.width / 2, zoneBlock.SubLevel.height / 2, zoneBlock.SubLevel, level);
				}
				else
				{
					block.Init(x, y, null, level);
				}
				if (Draw.MultiplePlayerFocusBlock == null)
				{
					Draw.MultiplePlayerFocusBlock = block;
				}
				Draw.MultiplePlayerFocusBlockForScreenshot = block;
				block.SokobanReferenceColors = (World.currentLevelName == "sokoban");
			}
			else if (specialEffect == 6)
			{
				block.Init(0, 0, null, level);
				level.hubAreaName = "Area_Intro";
			}
			else if (infZone)
			{
				if (specialEffect == 11)
				{
					block.Init(0, 0, null, level);
				}
				else
				{
					Block zoneBlock = LoadLevel.CreateInfZone();
					block.Init(zoneBlock.SubLevel.width / 2, zoneBlock.SubLevel.height / 2, zoneBlock.SubLevel, level);
				}
			}
			else
			{
				// Ordinary blocks go into the parent's sub-level at the transformed position.
				Level subLevel = blockStack.Peek().SubLevel;
				Transform(ref x, ref y, subLevel.width, subLevel.height, depth);
				block.Init(x, y, subLevel, level);
			}
			if (specialEffect == 12)
			{
				Draw.MultiplePlayerFocusBlock = block;
			}
			levelIDs[uid] = level;
			block.hue = hue;
			block.sat = sat;
			block.val = val;
			// The start copies keep the file colour and player settings. ApplyPalette matches on
			// startHue and startSat.
			block.startHue = hue;
			block.startSat = sat;
			block.startVal = val;
			block.IsPlayer = isPlayer;
			block.IsPlayerStart = isPlayer;
			block.DrawIsPlayer = isPlayer;
			block.PlayerOrder = playerOrder;
			block.PlayerOrderStart = playerOrder;
			block.FlipH = flipH;
			block.FlipHStart = flipH;
			block.Possessable = possessable;
			block.SpecialEffect = specialEffect;
			// FillLevelWithWalls shrinks the new level to 1×1, so the width and height read from
			// this line no longer apply.
			if (fillWithWalls)
			{
				LoadLevel.FillLevelWithWalls(level);
			}
			// In the hub, each depth-1 block records its position in the root level.
			// DoHubModifications sorts fast-travel floors and levels by it, and randomization is
			// off there, so these are file coordinates.
			if (World.InHub() && depth == 1)
			{
				level.tempFTXpos = x;
				level.tempFTYpos = y;
			}
			blockStack.Push(block);
		}
		else if (lineType == "Wall")
		{
			int argIndex = 1;
			int x = int.Parse(args[argIndex++]);
			int y = int.Parse(args[argIndex++]);
			bool isPlayer = Util.ParseBool(args[argIndex++]);
			bool possessable = Util.ParseBool(args[argIndex++]);
			int playerOrder = int.Parse(args[argIndex++]);
			string unlockerScene = null;
			if (World.InHub())
			{
				unlockerScene = args[argIndex++];
				if (unlockerScene == "_")
				{
					unlockerScene = null;
				}
			}
			// Peek throws when no Block line came first, so every Wall, Floor and Ref needs an
			// enclosing Block.
			Level subLevel = blockStack.Peek().SubLevel;
			Transform(ref x, ref y, subLevel.width, subLevel.height, depth);
			Block block = new Block();
			block.Init(x, y, subLevel, null);
			block.unlockerScene = unlockerScene;
			block.Possessable = possessable;
			block.IsPlayer = isPlayer;
			block.IsPlayerStart = isPlayer;
			block.DrawIsPlayer = isPlayer;
			block.PlayerOrder = playerOrder;
			block.PlayerOrderStart = playerOrder;
		}
		else if (lineType == "Floor")
		{
			int argIndex = 1;
			int x = int.Parse(args[argIndex++]);
			int y = int.Parse(args[argIndex++]);
			string floorType = args[argIndex++];
			Level subLevel = blockStack.Peek().SubLevel;
			Transform(ref x, ref y, subLevel.width, subLevel.height, depth);
			if (floorType == "Button")
			{
				Floor floor = new Floor();
				floor.Init(x, y, subLevel, Floor.FloorType.Button);
			}
			else if (floorType == "PlayerButton")
			{
				Floor floor = new Floor();
				floor.Init(x, y, subLevel, Floor.FloorType.PlayerButton);
			}
			else if (floorType == "Portal")
			{
				// Puzzle data and the won state are read by scene name, and the puzzleData indexer
				// throws for a scene it does not know.
				Floor floor = new Floor();
				floor.Init(x, y, subLevel, Floor.FloorType.LevelPortal);
				floor.SceneName = args[argIndex++];
				floor.portalSize = 1;
				floor.jumpX = 3f;
				floor.jumpY = 3f;
				floor.jumpW = 7f;
				floor.jumpH = 7f;
				floor.Hard = Hub.puzzleData[floor.SceneName].hard;
				floor.Won = SaveFile.IsLevelWon(floor.SceneName);
			}
			else if (floorType == "Info")
			{
				if (World.currentLevelName == "custom_level")
				{
					Floor floor = new Floor();
					floor.Init(x, y, subLevel, Floor.FloorType.Info);
					// Custom-level text uses "_" for a space, a literal \n for a newline and \\
					// for a backslash, replaced in that order. For example, "Hi_there\nbye"
					// becomes two lines, "Hi there" and "bye".
					floor.info = args[argIndex++].Replace("_", " ").Replace("\\n", "\n").Replace("\\\\", "\\");
				}
				else
				{
					string infoId = args[argIndex++];
					// Outside custom levels the argument is a localization key. "Sign_100Percent"
					// appears only when allWon is true, "Sign_Congratulations" only with
					// NexusUnlocked, and other keys always; both gated signs are starred.
					if ((infoId != "Sign_100Percent" || allWon) && (infoId != "Sign_Congratulations" || SaveFile.Current.NexusUnlocked))
					{
						Floor floor = new Floor();
						floor.Init(x, y, subLevel, Floor.FloorType.Info);
						floor.localizeInfo = true;
						floor.info = infoId;
						if (infoId == "Sign_100Percent")
						{
							floor.hundredPercent = true;
						}
						if (infoId == "Sign_100Percent" || infoId == "Sign_Congratulations")
						{
							floor.star = true;
						}
					}
				}
			}
			else if (floorType == "Break")
			{
				Floor floor = new Floor();
				floor.Init(x, y, subLevel, Floor.FloorType.BreakFloor);
			}
			else if (floorType == "FastTravel")
			{
				Floor floor = new Floor();
				floor.Init(x, y, subLevel, Floor.FloorType.FastTravel);
				World.fastTravelFloors.Add(floor);
			}
			else if (floorType == "Gallery")
			{
				Floor floor = new Floor();
				floor.Init(x, y, subLevel, Floor.FloorType.GalleryFloor);
			}
			else if (floorType == "DemoEnd")
			{
				Floor floor = new Floor();
				floor.Init(x, y, subLevel, Floor.FloorType.DemoEnd);
			}
			else if (floorType == "Smile")
			{
				// Smile and Show floors are created only when every level is won.
				if (allWon)
				{
					Floor floor = new Floor();
					floor.Init(x, y, subLevel, Floor.FloorType.Smile);
				}
			}
			else if (floorType == "Show")
			{
				if (allWon)
				{
					Floor floor = new Floor();
					floor.Init(x, y, subLevel, Floor.FloorType.Show);
				}
			}
			else
			{
				// An unknown floor type is logged and skipped rather than failing the load.
				Debug.LogWarning("Unrecognized floor type: " + floorType);
			}
		}
		else if (lineType == "Ref")
		{
			// The parent and depth are captured now because ProcessRefLine runs after the stack
			// has moved on.
			refLines.Enqueue(new RefLine
			{
				args = args,
				parentBlock = blockStack.Peek(),
				depth = depth
			});
		}
		return false;
	}

	/// <summary>
	/// Builds a block whose sub-level is an existing level found by levelID, placed in the parent's
	/// sub-level or in a fresh infinity zone. It takes its colour from that level's current exit
	/// block. It can also replace the exit block or take an infinity exit or enter slot; hub files
	/// add a seventeenth field for the area name.
	/// </summary>
	private static void ProcessRefLine(RefLine line)
	{
		string[] args = line.args;
		Block parentBlock = line.parentBlock;
		int argIndex = 1;
		int x = int.Parse(args[argIndex++]);
		int y = int.Parse(args[argIndex++]);
		int levelID = int.Parse(args[argIndex++]);
		bool shouldReplaceExitBlock = Util.ParseBool(args[argIndex++]);
		bool isSomeInfExitBlock = Util.ParseBool(args[argIndex++]);
		int infExitNum = int.Parse(args[argIndex++]);
		bool isSomeInfEnterBlock = Util.ParseBool(args[argIndex++]);
		int someInfEnterNum = int.Parse(args[argIndex++]);
		int infEnterLevelID = int.Parse(args[argIndex++]);
		bool isPlayer = Util.ParseBool(args[argIndex++]);
		bool possessable = Util.ParseBool(args[argIndex++]);
		int playerOrder = int.Parse(args[argIndex++]);
		bool flipH = Util.ParseBool(args[argIndex++]);
		bool infZone = Util.ParseBool(args[argIndex++]);
		int specialEffect = int.Parse(args[argIndex++]);
		string hubAreaName = null;
		if (World.InHub())
		{
			hubAreaName = args[argIndex++];
			if (hubAreaName == "_")
			{
				hubAreaName = null;
			}
		}
		// The levelIDs indexer throws for an unknown ID, and LoadWithFailsafe catches it.
		Level level = LoadLevel.levelIDs[levelID];
		// Special effect 10 is forced into an infinity zone unless the save has NexusUnlocked or
		// UnlockPuzzles.
		if (specialEffect == 10 && !SaveFile.Current.NexusUnlocked && !SaveFile.Current.UnlockPuzzles)
		{
			infZone = true;
		}
		Block block = new Block();
		if (infZone)
		{
			Block zoneBlock = LoadLevel.CreateInfZone();
			block.Init(zoneBlock.SubLevel.width / 2, zoneBlock.SubLevel.height / 2, zoneBlock.SubLevel, level);
		}
		else
		{
			Level subLevel = parentBlock.SubLevel;
			Transform(ref x, ref y, subLevel.width, subLevel.height, line.depth);
			block.Init(x, y, subLevel, level);
		}
		if (specialEffect == 12)
		{
			Draw.MultiplePlayerFocusBlock = block;
		}
		// block.SubLevel is the referenced level here. Its exit block is either the original Block
		// line or an earlier Ref that replaced it.
		block.hue = block.SubLevel.GetExitBlock().hue;
		block.sat = block.SubLevel.GetExitBlock().sat;
		block.val = block.SubLevel.GetExitBlock().val;
		block.startHue = block.hue;
		block.startSat = block.sat;
		block.startVal = block.val;
		// For special effect 6 the file's replace flag is overridden by NexusUnlocked.
		if (specialEffect == 6)
		{
			shouldReplaceExitBlock = SaveFile.Current.NexusUnlocked;
		}
		if (shouldReplaceExitBlock)
		{
			// The old exit block is dropped from World.blocks only when it sits in no level. A
			// placed exit block stays in its grid.
			Block exitBlock = level.GetExitBlock();
			if (exitBlock.OuterLevel == null)
			{
				World.blocks.Remove(exitBlock);
			}
			level.SetExitBlock(block);
			if (Draw.MultiplePlayerFocusBlock == exitBlock)
			{
				Draw.MultiplePlayerFocusBlock = block;
				Draw.MultiplePlayerFocusBlockForScreenshot = block;
			}
		}
		if (isSomeInfExitBlock)
		{
			// The list is padded with nulls so the slot exists. For example, infExitNum 2 on an
			// empty list adds three nulls and then fills index 2.
			while (level.infExitBlocks.Count < infExitNum + 1)
			{
				level.infExitBlocks.Add(null);
			}
			level.infExitBlocks[infExitNum] = block;
			level.infExitBlockSet = true;
			block.IsSomeInfExitBlock = true;
		}
		if (isSomeInfEnterBlock)
		{
			Level infEnterLevel = LoadLevel.levelIDs[infEnterLevelID];
			// InfEffect is set on the referenced level, while the enter slot is stored on the
			// level named by infEnterLevelID.
			level.InfEffect = true;
			while (infEnterLevel.infEnterBlocks.Count < someInfEnterNum + 1)
			{
				infEnterLevel.infEnterBlocks.Add(null);
			}
			infEnterLevel.infEnterBlocks[someInfEnterNum] = block;
			if (block.IsSomeInfEnterBlock)
			{
				Debug.LogWarning("Block is marked as the inf enter target for 2 levels. This is not allowed and causes visual bugs.");
			}
			block.IsSomeInfEnterBlock = true;
			block.SomeInfEnterNum = someInfEnterNum;
			infEnterLevel.infEnterBlockSet = true;
		}
		block.FlipH = flipH;
		block.FlipHStart = flipH;
		block.Possessable = possessable;
		block.IsPlayer = isPlayer;
		block.IsPlayerStart = isPlayer;
		block.DrawIsPlayer = isPlayer;
		block.PlayerOrder = playerOrder;
		block.PlayerOrderStart = playerOrder;
		block.SpecialEffect = specialEffect;
		// In the hub the area name and display name go on the referenced level, not on the parent.
		if (hubAreaName != null)
		{
			block.SubLevel.hubAreaName = hubAreaName;
			block.SubLevel.indexDisplayName = hubAreaName;
		}
	}

	/// <summary>
	/// Mirrors x within width w when transformFlipH is set, then applies transformRotation quarter
	/// turns. Example with w = h = 5, (1, 0), flip and rotation 1: the mirror gives x = 3, and the
	/// turn gives x = 0, y = 4 - 3 = 1, so the result is (0, 1).
	/// </summary>
	private static void Transform(ref int x, ref int y, int w, int h, int depth)
	{
		if (!randomize)
		{
			return;
		}
		if (transformFlipH)
		{
			x = w - 1 - x;
		}
		int oldX = x;
		int oldY = y;
		if (transformRotation == 1)
		{
			x = oldY;
			y = w - 1 - oldX;
			return;
		}
		if (transformRotation == 2)
		{
			x = w - 1 - oldX;
			y = h - 1 - oldY;
			return;
		}
		if (transformRotation == 3)
		{
			x = w - 1 - oldY;
			y = oldX;
		}
	}

	/// <summary>
	/// Splits on commas and matches each token by substring, in the order push, enter, eat,
	/// possess; "enter,push" gives [Enter, Push] and duplicates are kept. Any unmatched token,
	/// including the empty token from an empty string, resets the default order and stops.
	/// </summary>
	public static void ParseAttemptOrderStr(string order)
	{
		World.attemptOrder.Clear();
		string[] attempts = order.Split(',');
		for (int i = 0; i < attempts.Length; i++)
		{
			string attempt = attempts[i];
			if (attempt.Contains("push"))
			{
				World.attemptOrder.Add(World.Attempt.Push);
			}
			else if (attempt.Contains("enter"))
			{
				World.attemptOrder.Add(World.Attempt.Enter);
			}
			else if (attempt.Contains("eat"))
			{
				World.attemptOrder.Add(World.Attempt.Eat);
			}
			else if (attempt.Contains("possess"))
			{
				World.attemptOrder.Add(World.Attempt.Possess);
			}
			else
			{
				Debug.LogWarning(string.Concat(new string[]
				{
					"Unrecognized attempt ",
					attempt,
					" in here: ",
					order,
					". Setting to default attempt order."
				}));
				World.DefaultAttemptOrder();
				return;
			}
		}
	}

	/// <summary>
	/// Makes a new 7×7 level flagged InfEffect and InfZone, held by a block with no outer level and
	/// coloured with HSV (0, 0, 0.3). Callers use the returned block's SubLevel and place their
	/// block at its centre (3, 3).
	/// </summary>
	public static Block CreateInfZone()
	{
		Level level = new Level();
		Block block = new Block();
		level.Init(7, 7);
		level.InfEffect = true;
		level.InfZone = true;
		block.Init(0, 0, null, level);
		block.hue = 0f;
		block.sat = 0f;
		block.val = 0.3f;
		return block;
	}

	/// <summary>
	/// Puts a new block that refers to the level at the centre of a fresh infinity zone. It copies
	/// the exit block's colour into both current and start values, stores the block in slot
	/// infExitNum and flags it GeneratedInf. infExitBlockSet is left unchanged.
	/// </summary>
	public static void CreateInfExitZone(Level level, int infExitNum)
	{
		Block zoneBlock = LoadLevel.CreateInfZone();
		Block infExitBlock = new Block();
		infExitBlock.Init(zoneBlock.SubLevel.width / 2, zoneBlock.SubLevel.height / 2, zoneBlock.SubLevel, level);
		Block exitBlock = level.GetExitBlock();
		infExitBlock.hue = exitBlock.hue;
		infExitBlock.sat = exitBlock.sat;
		infExitBlock.val = exitBlock.val;
		infExitBlock.startHue = exitBlock.hue;
		infExitBlock.startSat = exitBlock.sat;
		infExitBlock.startVal = exitBlock.val;
		while (level.infExitBlocks.Count < infExitNum + 1)
		{
			level.infExitBlocks.Add(null);
		}
		level.infExitBlocks[infExitNum] = infExitBlock;
		infExitBlock.IsSomeInfExitBlock = true;
		infExitBlock.GeneratedInf = true;
	}

	public static void CreateInfExitZones()
	{
		// Iterates a snapshot of World.levels, so any level added during the loop is not visited.
		// Only levels with no explicit exit slot that are neither wall-filled nor zones get a
		// generated slot 0.
		List<Level> list = new List<Level>(World.levels);
		foreach (Level lev in list)
		{
			if (!lev.infExitBlockSet && !lev.FilledWithWalls && !lev.InfZone)
			{
				LoadLevel.CreateInfExitZone(lev, 0);
			}
		}
	}

	/// <summary>
	/// Like CreateInfExitZone, but the block placed in the zone holds a fresh empty 5×5 level and
	/// is stored in the level's infEnterBlocks at infEnterNum.
	/// </summary>
	public static void CreateInfEnterZone(Level level, int infEnterNum)
	{
		Block zoneBlock = LoadLevel.CreateInfZone();
		Block infEnterBlock = new Block();
		Level subLevel = new Level();
		subLevel.Init(5, 5);
		infEnterBlock.Init(zoneBlock.SubLevel.width / 2, zoneBlock.SubLevel.height / 2, zoneBlock.SubLevel, subLevel);
		Block exitBlock = level.GetExitBlock();
		infEnterBlock.hue = exitBlock.hue;
		infEnterBlock.sat = exitBlock.sat;
		infEnterBlock.val = exitBlock.val;
		infEnterBlock.startHue = exitBlock.hue;
		infEnterBlock.startSat = exitBlock.sat;
		infEnterBlock.startVal = exitBlock.val;
		while (level.infEnterBlocks.Count < infEnterNum + 1)
		{
			level.infEnterBlocks.Add(null);
		}
		level.infEnterBlocks[infEnterNum] = infEnterBlock;
		if (zoneBlock.IsSomeInfEnterBlock)
		{
			Debug.LogWarning("Block is marked as the inf enter target for 2 levels. This is not allowed and causes visual bugs.");
		}
		infEnterBlock.IsSomeInfEnterBlock = true;
		infEnterBlock.SomeInfEnterNum = infEnterNum;
		infEnterBlock.GeneratedInf = true;
	}

	/// <summary>
	/// Shrinks the level to one cell holding a single wall. FilledWithWalls is then checked by
	/// sorting, donut filling, inf-exit generation and ApplyPalette.
	/// </summary>
	public static void FillLevelWithWalls(Level level)
	{
		level.ResizeAndClear(1, 1);
		Block block = new Block();
		block.Init(0, 0, level, null);
		level.FilledWithWalls = true;
	}

	/// <summary>
	/// Turns a level into one solid wall when it has no floors and is not an infinity zone. Every
	/// block must be a plain non-player, non-possessable wall on the edge, and every edge cell must
	/// be filled. For example, a 3×3 level with eight edge walls and an empty centre becomes a 1×1
	/// wall level, while an empty level fails the edge check and is kept.
	/// </summary>
	public static void MaybeFillDonut(Level level)
	{
		if (level.FilledWithWalls || World.LevelIsInfZone(level) || level.floorList.Count > 0)
		{
			return;
		}
		for (int i = level.blockList.Count - 1; i >= 0; i--)
		{
			Block block = level.blockList[i];
			bool onEdge = block.xpos == 0 || block.ypos == 0 || block.xpos == level.width - 1 || block.ypos == level.height - 1;
			if (block.SubLevel != null || !onEdge || block.Possessable || block.IsPlayer)
			{
				return;
			}
		}
		for (int j = 0; j < level.width; j++)
		{
			for (int k = 0; k < level.height; k++)
			{
				bool onEdge = j == 0 || k == 0 || j == level.width - 1 || k == level.height - 1;
				if (onEdge && level.blocks[j, k] == null)
				{
					return;
				}
			}
		}
		LoadLevel.FillLevelWithWalls(level);
	}

	/// <summary>
	/// A side is marked as a wall only when every cell on that edge holds a block without a
	/// sub-level. Row 0 is the down side and row height-1 is the up side.
	/// </summary>
	public static void ComputeLevelBorders(Level level)
	{
		level.leftWall = true;
		level.rightWall = true;
		level.upWall = true;
		level.downWall = true;
		for (int i = 0; i < level.height; i++)
		{
			Block block = level.blocks[0, i];
			if (block == null || block.SubLevel != null)
			{
				level.leftWall = false;
			}
			block = level.blocks[level.width - 1, i];
			if (block == null || block.SubLevel != null)
			{
				level.rightWall = false;
			}
		}
		for (int j = 0; j < level.width; j++)
		{
			Block block = level.blocks[j, 0];
			if (block == null || block.SubLevel != null)
			{
				level.downWall = false;
			}
			block = level.blocks[j, level.height - 1];
			if (block == null || block.SubLevel != null)
			{
				level.upWall = false;
			}
		}
	}

	/// <summary>
	/// Border colour keeps the hue and multiplies saturation by 1.2 and value by 0.18. For example,
	/// sat 0.5 and val 1 become 0.6 and 0.18.
	/// </summary>
	public static void ComputeBorderColors()
	{
		for (int i = 0; i < World.blocks.Count; i++)
		{
			Block block = World.blocks[i];
			float sat = block.sat * 1.2f;
			float val = block.val * 0.18f;
			block.borderColor = Draw.HSVToRGBGUI(block.hue, sat, val, 1f);
		}
	}

	/// <summary>
	/// Outside the hub, blocks with a non-zone sub-level are recoloured by exact float comparison
	/// of their start colour. Saturation 0 maps to root first, then hue 0.6, 0.4, 0.1, 0.9 and 0.55
	/// map to palette entries, and any other hue keeps its colour. In the hub only the palette
	/// index and border colours change.
	/// </summary>
	public static void ApplyPalette(int paletteIndex)
	{
		Draw.Palette = paletteIndex;
		Hub.Palette palette = Hub.palettes[paletteIndex];
		if (!World.InHub())
		{
			foreach (Block block in World.blocks)
			{
				if (block.SubLevel != null && !block.SubLevel.InfZone)
				{
					Hub.HSV color;
					if (block.startSat == 0f)
					{
						color = palette.root;
					}
					else if (block.startHue == 0.6f)
					{
						color = palette.blue;
					}
					else if (block.startHue == 0.4f)
					{
						color = palette.green;
					}
					else if (block.startHue == 0.1f)
					{
						color = palette.orange;
					}
					else if (block.startHue == 0.9f)
					{
						color = palette.player;
					}
					else
					{
						if (block.startHue != 0.55f)
						{
							continue;
						}
						color = palette.teal;
					}
					block.hue = color.hue;
					block.sat = color.sat;
					block.val = color.val;
				}
			}
		}
		ComputeBorderColors();
	}

	/// <summary>
	/// Only logs warnings and never stops the load.
	/// </summary>
	private static void CheckDesignMistakes(List<Block> players)
	{
		for (int i = 0; i < World.blocks.Count; i++)
		{
			Block block = World.blocks[i];
			if (block.IsSomeInfEnterBlock && block != block.SubLevel.GetExitBlock())
			{
				Debug.LogWarning("Non-exit block marked as inf enter block");
			}
		}
		if (players.Count == 0)
		{
			Debug.LogWarning("No player found");
		}
		if (players.Count > 1 && Draw.MultiplePlayerFocusBlock == null)
		{
			Debug.LogWarning("Multiple players, but multiple players focus block special effect not set");
		}
		// Only neighbouring entries of players are compared for equal PlayerOrder.
		for (int i = 1; i < players.Count; i++)
		{
			if (players[i].PlayerOrder == players[i - 1].PlayerOrder)
			{
				Debug.LogWarning("Multiple players with the same PlayerOrder");
			}
		}
		if (World.InHub())
		{
			foreach (Level level in World.levels)
			{
				if (level.GetExitBlock().OuterLevel != null && !level.GetExitBlock().IsPlayer && (level.hubAreaName == "_" || level.hubAreaName == null || level.hubAreaName == ""))
				{
					Debug.LogWarning("Level has improperly set hub area name: " + level.hubAreaName);
					Debug.Log(level.width);
					Debug.Log(level.GetExitBlock().xpos);
					Debug.Log(level.GetExitBlock().ypos);
				}
			}
		}
	}

	/// <summary>
	/// Applies save progress to the hub. It marks areas whose portals are all won and picks a
	/// celebration, opens, animates or keeps unlockable walls, and starts wall counters. It then
	/// decides portal unlocks, builds unlock lines, prunes fast-travel floors and reorders levels
	/// by hub position.
	/// </summary>
	private static void DoHubModifications()
	{
		// Removes a fast-travel floor from its level's grid, its floor list and
		// World.fastTravelFloors.
		void removeFastTravelFloor(Floor floor)
		{
			Level outerLevel = floor.OuterLevel;
			outerLevel.floors[floor.xpos, floor.ypos] = null;
			outerLevel.floorList.Remove(floor);
			World.fastTravelFloors.Remove(floor);
		}

		bool firstHubLoad = false;
		// On the first hub load of a session the celebration and wall-animation memory is cleared,
		// and firstHubLoad suppresses both effects for this load.
		if (!World.hubLoaded)
		{
			World.wallUnlockAnimPlayed.Clear();
			World.celebrationPlayed.Clear();
			World.hubLoaded = true;
			firstHubLoad = true;
		}
		Dictionary<string, Floor> portalsByScene = new Dictionary<string, Floor>();
		List<Floor> portals = new List<Floor>();
		for (int i = 0; i < World.floors.Count; i++)
		{
			Floor floor = World.floors[i];
			if (floor.Type == Floor.FloorType.LevelPortal)
			{
				portalsByScene[floor.SceneName] = floor;
				portals.Add(floor);
			}
		}
		World.numAreasAllWon = 0;
		Level appendixArea = null;
		Level indexArea = null;
		Level receptionArea = null;
		bool appendixAreasWon = true;
		foreach (Level area in World.levels)
		{
			if (area.hubAreaName != null)
			{
				// An area counts as won only when it has at least one portal and every portal's
				// scene is won.
				bool areaWon = true;
				bool hasPortal = false;
				foreach (Floor floor in area.floorList)
				{
					if (floor.Type == Floor.FloorType.LevelPortal)
					{
						hasPortal = true;
						if (!SaveFile.IsLevelWon(floor.SceneName))
						{
							areaWon = false;
							break;
						}
					}
				}
				if (!hasPortal)
				{
					areaWon = false;
				}
				if (areaWon)
				{
					area.hubShortcutWon = true;
					World.numAreasAllWon++;
					// A celebration starts only for an area not already recorded and not on the
					// first hub load. celebrationLevel ends as the last such area in World.levels.
					if (!World.celebrationPlayed.ContainsKey(area.hubAreaName) && !firstHubLoad)
					{
						World.celebration = true;
						World.celebrationLevel = area;
						foreach (Floor floor in area.floorList)
						{
							if (floor.Type == Floor.FloorType.LevelPortal)
							{
								World.celebrationNumLevels++;
								// The reference name must be an integer string; for example "3"
								// gives celebration index 2.
								floor.celebrationIndex = int.Parse(Hub.puzzleData[floor.SceneName].referenceName) - 1;
							}
						}
					}
					World.celebrationPlayed[area.hubAreaName] = true;
				}
				else
				{
					// Losing the won state clears the record, so the area can celebrate again
					// later.
					if (World.celebrationPlayed.ContainsKey(area.hubAreaName))
					{
						World.celebrationPlayed.Remove(area.hubAreaName);
					}
					if (area.hubAreaName == "Area_Priority" || area.hubAreaName == "Area_Extrude" || area.hubAreaName == "Area_Push")
					{
						appendixAreasWon = false;
					}
				}
				if (area.hubAreaName == "Area_Appendix")
				{
					appendixArea = area;
				}
				if (area.hubAreaName == "Area_Index")
				{
					indexArea = area;
				}
				if (area.hubAreaName == "Area_Reception")
				{
					receptionArea = area;
				}
			}
		}
		// Outside the demo the Appendix, Index and Reception areas are written to directly, so a
		// non-demo hub must contain all three.
		if (!World.Demo)
		{
			if (appendixAreasWon)
			{
				appendixArea.hubShortcutWon = true;
			}
			if (allWon)
			{
				indexArea.hubShortcutWon = true;
				receptionArea.hubShortcutWon = true;
			}
		}
		bool centerWallUnlocking = false;
		// Runs backward because opened walls are removed with RemoveAt(k).
		for (int k = World.blocks.Count - 1; k >= 0; k--)
		{
			Block block = World.blocks[k];
			if (block.SubLevel == null && block.unlockerScene != null)
			{
				bool open;
				bool specialUnlocker = false;
				// The "*clear", "*clear_or_unlock_all" and "*all" keys are special unlockers that
				// open on save flags and never animate.
				if (block.unlockerScene == "*clear")
				{
					open = SaveFile.Current.NexusUnlocked;
					specialUnlocker = true;
				}
				else if (block.unlockerScene == "*clear_or_unlock_all")
				{
					open = (SaveFile.Current.NexusUnlocked || SaveFile.Current.UnlockPuzzles);
					specialUnlocker = true;
				}
				else if (block.unlockerScene == "*all")
				{
					open = allWon;
					specialUnlocker = true;
					block.numRequired = Hub.puzzleData.Count;
					block.numSolved = SaveFile.Current.LevelWon.Count;
				}
				else if (SaveFile.Current.UnlockPuzzles)
				{
					open = true;
				}
				else
				{
					// Required is the number of core portals (hard 0) in the wall's area, and
					// solved counts every won portal there. Area_Swap and Area_Wall need one
					// fewer. For example, 5 core portals and 6 won portals give an uncapped count
					// of 6, a capped count of 5, and the wall opens.
					int numRequired = 0;
					int numSolved = 0;
					Level outerLevel = block.OuterLevel;
					for (int j = 0; j < outerLevel.floorList.Count; j++)
					{
						Floor floor = outerLevel.floorList[j];
						if (floor.Type == Floor.FloorType.LevelPortal)
						{
							if (Hub.puzzleData[floor.SceneName].hard == 0)
							{
								numRequired++;
							}
							if (floor.Won)
							{
								numSolved++;
							}
						}
					}
					if (block.OuterLevel.hubAreaName == "Area_Swap")
					{
						numRequired--;
					}
					if (block.OuterLevel.hubAreaName == "Area_Wall")
					{
						numRequired--;
					}
					block.numSolvedUncapped = numSolved;
					if (numSolved > numRequired)
					{
						numSolved = numRequired;
					}
					open = (numSolved >= numRequired);
					block.numRequired = numRequired;
					block.numSolved = numSolved;
				}
				bool inCenterArea = block.OuterLevel.hubAreaName == "Area_Center";
				// An open wall stays and animates only when its area has not yet played an unlock,
				// puzzles are not all unlocked, this is not the first hub load and the wall is not
				// special. Otherwise it is removed now. In Area_Center, further walls may animate
				// in the same load with their sound suppressed.
				if (open)
				{
					if ((!World.wallUnlockAnimPlayed.ContainsKey(block.OuterLevel.hubAreaName) || (inCenterArea && centerWallUnlocking)) && !SaveFile.Current.UnlockPuzzles && !firstHubLoad && !specialUnlocker)
					{
						block.Unlocking = true;
						World.unlocking = true;
						if (inCenterArea)
						{
							if (centerWallUnlocking)
							{
								block.UnlockingSuppressSound = true;
							}
							centerWallUnlocking = true;
						}
					}
					else
					{
						block.OuterLevel.blocks[block.xpos, block.ypos] = null;
						block.OuterLevel.blockList.Remove(block);
						World.blocks.RemoveAt(k);
					}
					World.wallUnlockAnimPlayed[block.OuterLevel.hubAreaName] = true;
				}
				else if (World.wallUnlockAnimPlayed.ContainsKey(block.OuterLevel.hubAreaName) && block.unlockerScene[0] != '*')
				{
					World.wallUnlockAnimPlayed.Remove(block.OuterLevel.hubAreaName);
				}
				// Each unlocker wall is recorded under its scene key, with its position and open
				// state, for the unlock-line pass below.
				if (!LoadLevel.unlockableWalls.ContainsKey(block.unlockerScene))
				{
					LoadLevel.unlockableWalls[block.unlockerScene] = new List<UnlockableWall>();
				}
				LoadLevel.unlockableWalls[block.unlockerScene].Add(new UnlockableWall
				{
					wallX = block.xpos,
					wallY = block.ypos,
					open = open
				});
			}
		}
		// Walls in the most recent area count up by the newly won levels minus the surplus beyond
		// the requirement. For example, 2 newly won with uncapped 6 and capped 5 gives a delta of
		// 1.
		if (World.levelsNewlyWon > 0)
		{
			for (int k = World.blocks.Count - 1; k >= 0; k--)
			{
				Block block = World.blocks[k];
				if (block.SubLevel == null && block.unlockerScene != null && block.OuterLevel.hubAreaName == SaveFile.Current.RecentArea && block.unlockerScene[0] != '*')
				{
					block.Counting = true;
					block.CountingTotalDelta = World.levelsNewlyWon - (block.numSolvedUncapped - block.numSolved);
					block.CountingDelta = block.CountingTotalDelta;
					World.counting = true;
				}
			}
			World.levelsNewlyWon = 0;
		}
		for (int i = 0; i < portals.Count; i++)
		{
			Floor portal = portals[i];
			Hub.PuzzleLineRef puzzleLineRef = Hub.puzzleLineRefs[portal.SceneName];
			List<Hub.PuzzleLine> toMe = puzzleLineRef.toMe;
			// A portal unlocks when it is won, when all puzzles are unlocked or when its first
			// predecessor is won. Otherwise it is judged only if the cell above its area's exit
			// block is empty or unlocking, or if the area is Area_Intro.
			if (portal.Won || SaveFile.Current.UnlockPuzzles)
			{
				portal.Unlocked = true;
			}
			else if (toMe.Count > 0 && SaveFile.IsLevelWon(toMe[0].from))
			{
				portal.Unlocked = true;
			}
			else
			{
				bool areaEntranceOpen = false;
				Block exitBlock = portal.OuterLevel.GetExitBlock();
				if (exitBlock.OuterLevel != null)
				{
					areaEntranceOpen = (exitBlock.OuterLevel.blocks[exitBlock.xpos, exitBlock.ypos + 1] == null || exitBlock.OuterLevel.blocks[exitBlock.xpos, exitBlock.ypos + 1].Unlocking);
				}
				if (areaEntranceOpen || !(portal.OuterLevel.hubAreaName != "Area_Intro"))
				{
					if (portal.Hard == 1)
					{
						if (toMe.Count == 0)
						{
							portal.Unlocked = true;
						}
						else
						{
							portal.Unlocked = SaveFile.IsLevelWon(toMe[0].from);
						}
					}
					else if (portal.Hard == 2)
					{
						if (toMe.Count == 0)
						{
							bool anyWallLocked = false;
							foreach (Block block in portal.OuterLevel.blockList)
							{
								if (block.SubLevel == null && block.unlockerScene != null && !block.Unlocking)
								{
									anyWallLocked = true;
									break;
								}
							}
							portal.Unlocked = !anyWallLocked;
						}
						else
						{
							portal.Unlocked = SaveFile.IsLevelWon(toMe[0].from);
						}
					}
					else
					{
						// Core portals walk the chain of first predecessors and count the unwon
						// ones. For example, with C←B←A where B is unwon and A won, C counts 1,
						// which is within the default of 2, so C is unlocked and not LastUnlocked.
						int numUnwonBefore = 0;
						string sceneName = portal.SceneName;
						while (true)
						{
							List<Hub.PuzzleLine> linesIn = Hub.puzzleLineRefs[sceneName].toMe;
							if (linesIn.Count == 0)
							{
								break;
							}
							sceneName = linesIn[0].from;
							if (!SaveFile.IsLevelWon(sceneName))
							{
								numUnwonBefore++;
							}
							if (Hub.puzzleData[sceneName].hard != 0)
							{
								Debug.LogWarning("Invariant broken: non-core puzzle found as a requirement of core puzzle. " + sceneName);
							}
						}
						int allowedUnwon = 2;
						if (portal.OuterLevel.hubAreaName == "Area_Intro")
						{
							allowedUnwon = 0;
						}
						if (portal.OuterLevel.hubAreaName == "Area_Priority")
						{
							allowedUnwon = 1;
						}
						if (portal.OuterLevel.hubAreaName == "Area_Extrude")
						{
							allowedUnwon = 1;
						}
						if (portal.OuterLevel.hubAreaName == "Area_Push")
						{
							allowedUnwon = 1;
						}
						portal.Unlocked = (numUnwonBefore <= allowedUnwon);
						portal.LastUnlocked = (numUnwonBefore == allowedUnwon);
					}
				}
			}
		}
		// Unlock lines go to successor portals: pass 0 adds thick lines to core targets and pass 1
		// thin lines to hard targets, and immediate lines are skipped. portalsByScene throws if a
		// successor has no portal in the hub.
		for (int i = 0; i < portals.Count; i++)
		{
			Floor portal = portals[i];
			Hub.PuzzleLineRef puzzleLineRef = Hub.puzzleLineRefs[portal.SceneName];
			List<UnlockableWall> portalWalls = LoadLevel.unlockableWalls.ContainsKey(portal.SceneName) ? LoadLevel.unlockableWalls[portal.SceneName] : null;
			List<Floor.UnlockLine> unlockLines = new List<Floor.UnlockLine>();
			for (int pass = 0; pass <= 1; pass++)
			{
				foreach (Hub.PuzzleLine puzzleLine in puzzleLineRef.fromMe)
				{
					if (!puzzleLine.immediate)
					{
						bool toHardPuzzle = Hub.puzzleData[puzzleLine.to].hard != 0;
						if ((pass == 0) == toHardPuzzle)
						{
							Floor toPortal = portalsByScene[puzzleLine.to];
							Floor.UnlockLine unlockLine = new Floor.UnlockLine();
							unlockLine.dx = toPortal.xpos - portal.xpos;
							unlockLine.dy = toPortal.ypos - portal.ypos;
							Floor.ComputeUnlockLineShape(portal, toPortal, unlockLine, false, portalWalls);
							unlockLine.lit = toPortal.Unlocked;
							unlockLine.thick = !toHardPuzzle;
							unlockLines.Add(unlockLine);
						}
					}
				}
			}
			if (LoadLevel.unlockableWalls.ContainsKey(portal.SceneName))
			{
				foreach (UnlockableWall unlockableWall in LoadLevel.unlockableWalls[portal.SceneName])
				{
					bool foundBlock = false;
					// Only the four orthogonal neighbours pass the |dx| != |dy| test, checked in
					// the order (-1,0), (0,-1), (0,1), (1,0). The line ends at the first neighbour
					// that has a sub-level.
					for (int dx = -1; dx <= 1; dx++)
					{
						for (int dy = -1; dy <= 1; dy++)
						{
							if (Mathf.Abs(dx) != Mathf.Abs(dy))
							{
								int x = unlockableWall.wallX + dx;
								int y = unlockableWall.wallY + dy;
								if (portal.OuterLevel.InBounds(x, y))
								{
									Block neighbour = portal.OuterLevel.blocks[x, y];
									if (neighbour != null && neighbour.SubLevel != null)
									{
										Floor.UnlockLine unlockLine = new Floor.UnlockLine();
										unlockLine.dx = x - portal.xpos;
										unlockLine.dy = y - portal.ypos;
										Floor.ComputeUnlockLineShape(portal, null, unlockLine, true, portalWalls);
										unlockLine.lit = unlockableWall.open;
										unlockLine.thick = true;
										unlockLines.Add(unlockLine);
										foundBlock = true;
										break;
									}
								}
							}
						}
						if (foundBlock)
						{
							break;
						}
					}
					if (!foundBlock)
					{
						Debug.LogWarning("unlockable wall could not find nearby block. this should not happen");
					}
				}
			}
			string hubAreaName = portal.OuterLevel.hubAreaName;
			// A core portal with no predecessor, outside the first level and the listed areas,
			// gets a line straight up past the top row. For example, height 9 and ypos 3 give dy
			// 6.
			if (puzzleLineRef.toMe.Count == 0 && Hub.puzzleData[portal.SceneName].hard == 0 && portal.SceneName != World.FirstLevelName && hubAreaName != "Area_Challenge" && hubAreaName != "Area_Gallery" && hubAreaName != "Area_Priority" && hubAreaName != "Area_Extrude" && hubAreaName != "Area_Push")
			{
				Floor.UnlockLine unlockLine = new Floor.UnlockLine();
				unlockLine.dx = 0;
				unlockLine.dy = portal.OuterLevel.height - portal.ypos;
				Floor.ComputeUnlockLineShape(portal, null, unlockLine, false, portalWalls);
				unlockLine.lit = portal.Unlocked;
				unlockLine.thick = true;
				unlockLines.Add(unlockLine);
			}
			if (portal.SceneName == World.LastLevelName)
			{
				Floor.UnlockLine unlockLine = new Floor.UnlockLine
				{
					dx = 3,
					dy = -2
				};
				unlockLine.shape = Floor.LS.VertFirstL;
				unlockLine.lastPortal = true;
				unlockLine.lit = portal.Won;
				unlockLine.thick = true;
				unlockLines.Add(unlockLine);
				// The second fixed line from the last level is added only with NexusUnlocked, and
				// it is always lit.
				if (SaveFile.Current.NexusUnlocked)
				{
					unlockLine = new Floor.UnlockLine
					{
						dx = 4,
						dy = -1
					};
					unlockLine.shape = Floor.LS.HorizFirstL;
					unlockLine.finishToReception = true;
					unlockLine.lit = true;
					unlockLine.thick = true;
					unlockLines.Add(unlockLine);
				}
			}
			portal.UnlockLines = unlockLines.ToArray();
		}
		// Sorting ascending by tempFTYpos and then reversing orders fast-travel floors from the
		// highest area to the lowest. The loop below runs backward so removals keep later indices
		// valid.
		World.fastTravelFloors.Sort((Floor a, Floor b) => a.OuterLevel.tempFTYpos.CompareTo(b.OuterLevel.tempFTYpos));
		World.fastTravelFloors.Reverse();
		int numUnlockedAreas = 0;
		for (int i = World.fastTravelFloors.Count - 1; i >= 0; i--)
		{
			Floor fastTravelFloor = World.fastTravelFloors[i];
			Level area = fastTravelFloor.OuterLevel;
			bool anyUnlocked = false;
			foreach (Floor floor in area.floorList)
			{
				if (floor.Type == Floor.FloorType.LevelPortal && floor.Unlocked)
				{
					anyUnlocked = true;
				}
			}
			if (anyUnlocked)
			{
				numUnlockedAreas++;
			}
			// A floor is removed when its area has no unlocked portal. Reception keeps its floor
			// even then once NexusUnlocked or UnlockPuzzles is set, and kept areas are shown in
			// the TUI.
			if (!anyUnlocked && (area.hubAreaName != "Area_Reception" || (!SaveFile.Current.NexusUnlocked && !SaveFile.Current.UnlockPuzzles)))
			{
				removeFastTravelFloor(fastTravelFloor);
			}
			else
			{
				fastTravelFloor.OuterLevel.hubShowInTUI = true;
			}
		}
		// With fewer than three areas that have an unlocked portal, and no NexusUnlocked, fast
		// travel is removed entirely.
		if (numUnlockedAreas < 3 && !SaveFile.Current.NexusUnlocked)
		{
			for (int i = World.fastTravelFloors.Count - 1; i >= 0; i--)
			{
				removeFastTravelFloor(World.fastTravelFloors[i]);
			}
			World.fastTravelFloors.Clear();
		}
		// The static wall map is cleared so the next hub load starts empty.
		LoadLevel.unlockableWalls.Clear();
		// The key is y*100 - x, and it is reversed into descending order: higher rows first, then
		// smaller x within a row. For example, (2,3)→298, (5,3)→295 and (0,1)→100 keep that order.
		World.levels.Sort((Level a, Level b) => (a.tempFTYpos * 100 - a.tempFTXpos).CompareTo(b.tempFTYpos * 100 - b.tempFTXpos));
		World.levels.Reverse();
	}

	/// <summary>
	/// Unlocker walls grouped by unlocker scene. It is filled and read within one
	/// DoHubModifications call and cleared at its end.
	/// </summary>
	private static Dictionary<string, List<UnlockableWall>> unlockableWalls = new Dictionary<string, List<UnlockableWall>>();

	/// <summary>
	/// A Ref line kept for later processing, with its argument array and the parent block and depth
	/// it had when read.
	/// </summary>
	private struct RefLine
	{
		public string[] args;

		public Block parentBlock;

		public int depth;
	}

	/// <summary>
	/// Position of an unlocker wall in its area and whether it opened during this load; unlock
	/// lines to the wall are lit from it.
	/// </summary>
	public struct UnlockableWall
	{
		public int wallX;

		public int wallY;

		public bool open;
	}
}
