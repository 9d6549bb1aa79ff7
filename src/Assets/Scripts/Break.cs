/*
 * Runs the break screen. Start lays out entries in a near-square grid and puts the player's cursor
 * in the slot after the last entry: the hub's level portals in the hub, and elsewhere every block
 * that holds a level except the one shown as the player. Update first raises a transition value
 * from 0 to 1 and reads no input until it gets there. After that it moves the cursor one cell per
 * directional press, eases a camera after it and marks which entries are on screen. Leaving lowers
 * the transition back to 0 and then resumes play, while confirm or escape opens the break pause
 * menu instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class Break
{
	public class BreakBlock
	{
		public float x;
		public float y;
		public float w;
		public float h;
		public bool visible;
		public Floor floor;
		public Block block;
	}
	public static List<BreakBlock> breakBlocks = new List<BreakBlock>();
	public static float breakT;
	public static float transitionT;
	public static bool leaving;
	public static int breakMusic;
	public static Floor floorToMove;
	public static float blockXFrom;
	public static float blockYFrom;
	public static float blockWFrom;
	public static float blockHFrom;
	public static float blockSize = 0.2f;
	public static float camX;
	public static float camY;
	public static float playerX;
	public static float playerY;
	public static float playerW;
	public static float playerH;
	public static bool bigMode;
	const float transitionSpeed = 0.5f;

	public static void Start()
	{
		breakT = 0;
		transitionT = 0;
		leaving = false;
		Block player = World.FindPlayerBlock();
		floorToMove = player.OuterLevel.floors[player.xpos, player.ypos];
		// A player that holds a level is shown as itself; otherwise the exit block of the level
		// the player stands in is shown. The shown block is left out of the entries below.
		Block shownAsPlayer = player.SubLevel != null ? player : player.OuterLevel.GetExitBlock();
		breakBlocks.Clear();
		if (World.InHub())
		{
			foreach (Floor f in World.floors)
				if (f.Type == Floor.FloorType.LevelPortal)
					breakBlocks.Add(new BreakBlock { floor = f });
		}
		else
		{
			foreach (Block b in World.blocks)
				if (b.SubLevel != null && b != shownAsPlayer)
					breakBlocks.Add(new BreakBlock { block = b });
		}
		// rows of cols entries, one cell a unit apart; the player takes the slot after the last entry
		int cols = Columns();
		// For example, 5 entries give 3 columns, so the entries sit at (0,0), (1,0), (2,0), (0,1)
		// and (1,1) and the player at (2,1).
		for (int i = 0; i < breakBlocks.Count; i++)
		{
			breakBlocks[i].x = i % cols;
			breakBlocks[i].y = i / cols;
			breakBlocks[i].w = 0.8f;
			breakBlocks[i].h = 0.8f;
		}
		playerX = breakBlocks.Count % cols;
		playerY = breakBlocks.Count / cols;
		playerW = 0.4f;
		playerH = 0.4f;
		camX = playerX;
		camY = playerY;
		UpdateBreakBlocks(0, 0);
	}

	public static void Update()
	{
		breakT += Time.deltaTime;
		if (leaving)
		{
			// Going from fully shown to gone takes 1 / transitionSpeed = 2 seconds, and no input
			// is read during that time.
			transitionT -= Time.deltaTime * transitionSpeed;
			if (transitionT <= 0)
			{
				transitionT = 0;
				leaving = false;
				floorToMove = null;
				World.State = World.WS.Playing;
			}
			return;
		}
		transitionT = Mathf.Min(1, transitionT + Time.deltaTime * transitionSpeed);

		int dx = 0;
		int dy = 0;
		// Until the transition has fully come in, the cursor is still updated with no move so that
		// the camera keeps easing.
		if (transitionT >= 1)
		{
			if (Controls.undoPressed)
			{
				FMODSquare.PlayMenuClose();
				leaving = true;
				return;
			}
			if (Controls.confirmPressed || Controls.escapePressed)
			{
				World.State = World.WS.Paused;
				PauseMenu.recurseDepth = 0;
				PauseMenu.Menu = PauseMenu.M.Break;
				PauseMenu.Select = 0;
				PauseMenu.UpdateOptionNames();
				PauseMenu.controlsZoomT = 0f;
				FMODSquare.PlayMenuOpen();
				return;
			}
			// Only one direction is taken per frame, and horizontal presses win over vertical
			// ones.
			if (Controls.rightPressed)
				dx = 1;
			else if (Controls.leftPressed)
				dx = -1;
			else if (Controls.downPressed)
				dy = 1;
			else if (Controls.upPressed)
				dy = -1;
		}
		UpdateBreakBlocks(dx, dy);
	}

	// y grows downwards, as on screen
	public static void UpdateBreakBlocks(int dx, int dy)
	{
		int cols = Columns();
		// This counts the player's slot and rounds up: 5 entries in 3 columns give (5+3)/3 = 2
		// rows.
		int rows = (breakBlocks.Count + cols) / cols;
		// The cursor is clamped to the grid's full rectangle, not to filled cells, so it can also
		// reach empty cells after the player's slot in the last row.
		float x = Mathf.Clamp(playerX + dx, 0, cols - 1);
		float y = Mathf.Clamp(playerY + dy, 0, rows - 1);
		if (x != playerX || y != playerY)
		{
			if (dx < 0 || dy < 0)
				FMODSquare.PlayMenuUp();
			else
				FMODSquare.PlayMenuDown();
			playerX = x;
			playerY = y;
		}

		// The camera moves 8 × deltaTime of the way each frame. The cap at 1 makes a long frame
		// snap onto the target rather than overshoot it.
		float follow = Mathf.Min(1, Time.deltaTime * 8);
		camX = Mathf.Lerp(camX, playerX, follow);
		camY = Mathf.Lerp(camY, playerY, follow);

		// on an empty cell the player is drawn at full cell size, on an entry at half so the entry shows around it
		float cell = Mathf.Min(Screen.width, Screen.height) * blockSize;
		bigMode = true;
		foreach (BreakBlock b in breakBlocks)
		{
			// An entry is visible while it is within half a screen plus one cell of the camera on
			// both axes.
			b.visible = Mathf.Abs(b.x - camX) * cell < Screen.width / 2f + cell
				&& Mathf.Abs(b.y - camY) * cell < Screen.height / 2f + cell;
			if (b.x == playerX && b.y == playerY)
				bigMode = false;
		}
	}

	// the grid's width: the entries and the player's slot in a square-ish block
	static int Columns()
	{
		// This finds the smallest cols with cols² ≥ entries + 1: 0 entries give 1 column, and 4
		// entries give 3.
		int cols = 1;
		while (cols * cols < breakBlocks.Count + 1)
			cols++;
		return cols;
	}
}
