/*
 * Computes where each touch button sits on screen and holds the shared list of buttons in use.
 * ClearAndReloadButtons fills that list with the in-game controls, and ReloadButtonsDemoEndScreen
 * replaces it with four text buttons. GetButtonBounds is then called for each button. It returns a
 * rectangle based on the smaller screen side, the screen orientation, the left-hand preference and
 * World.State. Buttons that should not show stay in the list and are shifted ten screen widths to
 * the right.
 */
using System.Collections.Generic;
using UnityEngine;

public class TouchControls
{
	/// <summary>
	/// Only type, and for Text buttons text and textButtonType, are set in this class. hover and
	/// down keep their defaults here.
	/// </summary>
	public class Button
	{
		public ButtonType type;
		public bool hover;
		public bool down;

		public string text;
		public TextButtonType textButtonType;
	}

	public enum ButtonType { Undo, Redo, Reset, Leave, MoveUp, MoveRight, MoveDown, MoveLeft, Ok, Text }
	public enum TextButtonType { Wishlist, MailingList, Developer, Composer }

	public const float buttonSize = 0.22f;
	public const float buttonSpacing = 0.03f;

	public const float moveButtonSize = 0.15f;
	public const float moveButtonSpacing = 0.15f;

	/// <summary>
	/// Shared by both reload methods, which clear it and add fresh Button objects, so earlier hover
	/// and down flags are dropped.
	/// </summary>
	public static List<Button> buttons = new List<Button>();

	/// <summary>
	/// Text buttons are hidden while this is exactly 0.
	/// </summary>
	public static float DemoEndAnimT = 0;

	public static bool IsMoveType(ButtonType type)
	{
		return type == ButtonType.MoveUp || type == ButtonType.MoveRight || type == ButtonType.MoveDown || type == ButtonType.MoveLeft;
	}

	public static void GetButtonBounds(Button button, out float buttonX, out float buttonY, out float buttonW, out float buttonH)
	{
		// Sizes scale with the smaller screen side. On a 1080x1920 portrait screen, size =
		// 0.22*1080 = 237.6 and spacing = 0.03*1080 = 32.4.
		float size = buttonSize * Mathf.Min(Draw.screenWidth, Draw.screenHeight);
		float spacing = buttonSpacing * Mathf.Min(Draw.screenWidth, Draw.screenHeight);

		float moveSize = moveButtonSize * Mathf.Min(Draw.screenWidth, Draw.screenHeight); // make sure this is a square, because we use only seperate x and y offsets
		float moveSpacing = moveButtonSpacing * Mathf.Min(Draw.screenWidth, Draw.screenHeight);

		if (!IsMoveType(button.type))
		{
			buttonX = 0;
			buttonY = 0;
			buttonW = size;
			buttonH = size;

			if (Draw.screenWidth < Draw.screenHeight)
			{
				// Portrait places Undo, Redo and Reset in a centered bottom row, with Leave and Ok
				// sharing the top-center spot. For 1080x1920: baseX = 540-118.8 = 421.2, baseY =
				// 1920-270 = 1650, so Undo's x = 421.2-270 = 151.2.
				float baseX = Draw.screenWidth / 2 - size / 2;
				float baseY = Draw.screenHeight - (size + spacing);

				if (button.type == ButtonType.Undo)
				{
					buttonX = baseX - (size + spacing);
					buttonY = baseY;
				}
				else if (button.type == ButtonType.Redo)
				{
					buttonX = baseX;
					buttonY = baseY;
				}
				else if (button.type == ButtonType.Reset)
				{
					buttonX = baseX + size + spacing;
					buttonY = baseY;
				}
				else if (button.type == ButtonType.Leave)
				{
					buttonX = baseX;
					buttonY = spacing;
				}
				else if (button.type == ButtonType.Ok)
				{
					buttonX = baseX;
					buttonY = spacing;
					if (World.State != World.WS.Paused)
						buttonX += Draw.screenWidth * 10; // hide it off-screen
				}
			}
			else
			{
				// Landscape stacks Undo, Redo and Reset in a column on the left edge, centered
				// vertically, and puts Leave and Ok in the top-right corner.
				float baseY = Draw.screenHeight / 2 - size / 2;

				if (button.type == ButtonType.Undo)
				{
					buttonX = spacing;
					buttonY = baseY - (size + spacing);
				}
				else if (button.type == ButtonType.Redo)
				{
					buttonX = spacing;
					buttonY = baseY;
				}
				else if (button.type == ButtonType.Reset)
				{
					buttonX = spacing;
					buttonY = baseY + size + spacing;
				}
				else if (button.type == ButtonType.Leave)
				{
					buttonX = Draw.screenWidth - (size + spacing);
					buttonY = spacing;
				}
				else if (button.type == ButtonType.Ok)
				{
					buttonX = Draw.screenWidth - (size + spacing);
					buttonY = spacing;
					if (World.State != World.WS.Paused)
						buttonX += Draw.screenWidth * 10; // hide it off-screen
				}
			}

			if (button.type == ButtonType.Text)
			{
				// Text buttons are sized from screen height alone. They form a 2x2 grid around the
				// point at 85% height, and overrideW is 13% wider than a button, so the two
				// columns leave a gap.
				buttonW = Draw.screenHeight * 0.38f;
				buttonH = Draw.screenHeight * 0.05f;
				buttonX = Draw.screenWidth / 2 - buttonW / 2;
				buttonY = Draw.screenHeight * 0.85f - buttonH / 2;

				float overrideW = buttonW * 1.13f;
				float overrideY = buttonH + Draw.screenHeight * 0.02f;

				if (button.textButtonType == TextButtonType.Wishlist)
					buttonX -= overrideW/2;
				if (button.textButtonType == TextButtonType.MailingList)
					buttonX += overrideW/2;
				if (button.textButtonType == TextButtonType.Developer)
				{
					buttonX -= overrideW/2;
					buttonY += overrideY;
				}
				if (button.textButtonType == TextButtonType.Composer)
				{
					buttonX += overrideW/2;
					buttonY += overrideY;
				}
			}
		}
		else
		{
			// Move buttons form a cross around one anchor square. Because moveButtonSize equals
			// moveButtonSpacing, each arm is offset by exactly one square and touches the anchor's
			// edge. Landscape moves the anchor to the right edge at mid-height.
			buttonX = Draw.screenWidth * 0.68f - moveSize / 2;
			buttonY = Draw.screenHeight - spacing - size * 0.75f - moveSize * 2;
			buttonW = moveSize;
			buttonH = moveSize;

			if (Draw.screenWidth > Draw.screenHeight)
			{
				buttonX = Draw.screenWidth - spacing - moveSize * 2;
				buttonY = Draw.screenHeight * 0.5f - moveSize / 2;
			}

			if (button.type == ButtonType.MoveUp)
				buttonY -= moveSpacing;
			else if (button.type == ButtonType.MoveRight)
				buttonX += moveSpacing;
			else if (button.type == ButtonType.MoveDown)
				buttonY += moveSpacing;
			else if (button.type == ButtonType.MoveLeft)
				buttonX -= moveSpacing;
		}

		if (Prefs.LeftHand)
		{
			// Mirroring with x' = W - x - w also swaps MoveLeft and MoveRight. MoveRight lands at
			// mirrored anchor minus moveSpacing, so adding 2*moveSpacing puts it back on the
			// right, and the reverse applies to MoveLeft.
			buttonX = Draw.screenWidth - buttonX - buttonW; // mirror across vertical middle line
			if (button.type == ButtonType.MoveRight)
				buttonX += moveSpacing * 2; // fix overlap
			else if (button.type == ButtonType.MoveLeft)
				buttonX -= moveSpacing * 2; // fix overlap
		}

		bool hide = false;
		if (button.type == ButtonType.Text)
		{
			if (DemoEndAnimT == 0 || World.State != World.WS.Playing)
				hide = true;
		}
		// MoveUp, MoveDown and Ok are not in this list. The move pair is never hidden here, and Ok
		// is hidden earlier unless paused.
		if (button.type == ButtonType.MoveLeft || button.type == ButtonType.MoveRight || button.type == ButtonType.Leave || button.type == ButtonType.Undo || button.type == ButtonType.Redo || button.type == ButtonType.Reset)
		{
			if (World.State != World.WS.Playing)
				hide = true;
		}

		if (hide)
			buttonX += Draw.screenWidth * 10; // hide it off-screen
	}

	public static void ClearAndReloadButtons()
	{
		buttons.Clear();

		buttons.Add(new Button { type = ButtonType.Undo });
		buttons.Add(new Button { type = ButtonType.Redo });
		buttons.Add(new Button { type = ButtonType.Reset });
		buttons.Add(new Button { type = ButtonType.Leave });

		// Ok is added in every case, and GetButtonBounds keeps it off-screen unless the world is
		// paused.
		buttons.Add(new Button { type = ButtonType.Ok });
	}

	public static void ReloadButtonsDemoEndScreen()
	{
		buttons.Clear();

		// List order does not affect layout, because each grid cell comes from textButtonType.
		buttons.Add(new Button { type = ButtonType.Text, text = "DemoEnd_Store", textButtonType = TextButtonType.Wishlist });
		buttons.Add(new Button { type = ButtonType.Text, text = "Menu_MailingList", textButtonType = TextButtonType.MailingList });
		buttons.Add(new Button { type = ButtonType.Text, text = "Menu_DevWebsite", textButtonType = TextButtonType.Developer });
		buttons.Add(new Button { type = ButtonType.Text, text = "Menu_ComposerWebsite", textButtonType = TextButtonType.Composer });
	}
}
