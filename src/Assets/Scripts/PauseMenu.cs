/*
 * Drives every menu shown while the game is paused. Menu names the current screen,
 * UpdateOptionNames rebuilds OptionNames for it (localization ids, language keys, slot
 * placeholders or file names), and Select indexes that list. Update handles at most one navigation
 * input a frame: up and down wrap the selection, left and right go to Change, confirm goes to
 * Confirm, and cancel or escape go to Back, which walks the Parent table. Go switches the menu,
 * rebuilds the list and clamps the selection; code that sets Menu directly, as Break.Update does,
 * must call UpdateOptionNames itself. Closing returns World to Playing, Break or Show, depending
 * on which menu tree was open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Steamworks;

public class PauseMenu
{
	/// <summary>
	/// LanguageStartup is the first-run language picker, which Back never leaves. Break, BreakMusic
	/// and Show are opened from their own game states and close back into them.
	/// </summary>
	public enum M { Pause, Settings, Movement, Display, Controls, KeyboardControls, GamepadControls, Bonus, Language, LanguageStartup, SaveSlot, EraseChoose, EraseConfirm, EraseConfirm2, Extras, CustomLevels, Links, DemoLinks, Break, BreakMusic, Tips, Show };

	public static M Menu = M.Pause;
	public static int Select;
	public static List<string> OptionNames = new List<string>();
	/// <summary>
	/// Refilled from SaveFile.ReadSlots whenever the slot list or the erase list is built. Confirm
	/// treats any Select below its length as a slot row.
	/// </summary>
	public static SaveFile.SaveData[] slotData = new SaveFile.SaveData[0];
	public static int tipIndex;
	public static int recurseDepth; // folder depth below RootCustomLevelsDir() in the custom levels menu
	public static float zoomT;
	public static float controlsZoomT;
	public static float CLErrorT; // a custom level that failed to load shows an error until this time
	public static int rebindIgnoreCancel; // 1 while a key rebind runs: its keys (escape cancels it) are not menu input

	const int NumTips = 5;
	const float LanguageStartupAnimLength = 1.5f;
	static readonly string[] RebindActions = { "Up", "Down", "Left", "Right", "Undo", "Redo", "Restart" };
	// a submenu's option id is "Menu_" + its M name; Back() returns to its parent
	static readonly Dictionary<M, M> Parent = new Dictionary<M, M>
	{
		{ M.Settings, M.Pause }, { M.SaveSlot, M.Pause }, { M.Extras, M.Pause },
		{ M.Movement, M.Settings }, { M.Display, M.Settings }, { M.Controls, M.Settings }, { M.Bonus, M.Settings }, { M.Language, M.Settings },
		{ M.KeyboardControls, M.Controls }, { M.GamepadControls, M.Controls },
		{ M.EraseChoose, M.SaveSlot }, { M.EraseConfirm, M.EraseChoose }, { M.EraseConfirm2, M.EraseChoose },
		{ M.CustomLevels, M.Extras }, { M.Tips, M.Extras }, { M.Links, M.Extras }, { M.DemoLinks, M.Extras },
		{ M.BreakMusic, M.Break },
	};
	/// <summary>
	/// The slot picked in EraseChoose. It is kept through both confirm screens and reselected when
	/// returning to a slot list.
	/// </summary>
	static int eraseSlot;
	/// <summary>
	/// The folder being listed in CustomLevels. It is reset to the root whenever the list is
	/// rebuilt at depth 0.
	/// </summary>
	static string customDir;

	public static void UpdateOptionNames()
	{
		OptionNames.Clear();
		switch (Menu)
		{
			case M.Pause:
				OptionNames.Add("Menu_Resume");
				// Leave Puzzle is offered only outside the hub, so option positions in this menu
				// shift; the code finds options by id, not by index.
				if (!World.InHub())
					OptionNames.Add("Menu_LeavePuzzle");
				OptionNames.AddRange(new[] { "Menu_Settings", "Menu_Extras", "Menu_SaveSlot", "Menu_Quit" });
				break;
			case M.Settings:
				OptionNames.AddRange(new[] { "Menu_MusicVolume", "Menu_SoundVolume", "Menu_Movement", "Menu_Display", "Menu_Controls", "Menu_Bonus", "Menu_Language" });
				break;
			case M.Movement:
				OptionNames.AddRange(new[] { "Menu_RepeatInputDelay", "Menu_EnterSpeed", "Menu_AllowSkippingAnimation" });
				break;
			case M.Display:
				OptionNames.AddRange(new[] { "Menu_InstantZoom", "Menu_DisableParticles", "Menu_Grid" });
				break;
			case M.Controls:
				OptionNames.AddRange(new[] { "Menu_KeyboardControls", "Menu_GamepadControls", "Menu_ResetAllControls" });
				// The left-hand option appears only on mobile platforms.
				if (World.OnMobilePlatform())
					OptionNames.Add("Menu_LeftHand");
				break;
			case M.KeyboardControls:
			case M.GamepadControls:
				foreach (string action in RebindActions)
					OptionNames.Add("Control_" + action);
				OptionNames.Add("Menu_ResetControls");
				break;
			case M.Bonus:
				OptionNames.AddRange(new[] { "Menu_Randomize", "Menu_RandomizeMusic", "Menu_UnlockPuzzles" });
				break;
			case M.Language:
			case M.LanguageStartup:
				// The option ids here are the language keys themselves, and Confirm stores them
				// straight into Prefs.Language.
				OptionNames.AddRange(Localization.Languages.Keys);
				break;
			case M.SaveSlot:
			case M.EraseChoose:
				// one entry per slot, drawn with Draw.SlotString
				slotData = SaveFile.ReadSlots();
				for (int i = 0; i < slotData.Length; i++)
					OptionNames.Add("SaveFile_Slot");
				if (Menu == M.SaveSlot)
					OptionNames.Add("Menu_EraseChoose");
				break;
			case M.EraseConfirm:
			case M.EraseConfirm2:
				OptionNames.AddRange(new[] { "Menu_No", "Menu_Yes" });
				break;
			case M.Extras:
				OptionNames.AddRange(new[] { "Menu_CustomLevels", "Menu_Tips", "Menu_Credits", "Menu_Links" });
				break;
			case M.CustomLevels:
				// Entering from Extras sets the depth to 0, so that path always starts listing at
				// the root folder.
				if (recurseDepth == 0)
					customDir = RootCustomLevelsDir();
				string[] dirs = Directory.GetDirectories(customDir);
				string[] files = Directory.GetFiles(customDir, "*.txt");
				// Folders come first, each with a trailing slash, which Confirm and Back use to
				// tell a folder entry from a level file.
				Array.Sort(dirs);
				Array.Sort(files);
				foreach (string d in dirs)
					OptionNames.Add(Path.GetFileName(d) + "/");
				foreach (string f in files)
					OptionNames.Add(Path.GetFileName(f));
				break;
			case M.Links:
			case M.DemoLinks:
				if (Menu == M.DemoLinks)
					OptionNames.Add("DemoEnd_Store");
				OptionNames.AddRange(new[] { "Menu_MailingList", "Menu_DevWebsite", "Menu_ComposerWebsite" });
				break;
			case M.Break:
				OptionNames.AddRange(new[] { "Menu_Resume", "Menu_BreakMusic", "Menu_LeaveBreak" });
				break;
			case M.BreakMusic:
				// one entry per FMODSquare.AreaRefs index: the first name that maps to it
				for (int i = 0; i < FMODSquare.AreaRefs.Length; i++)
				{
					foreach (KeyValuePair<string, int> area in FMODSquare.AreaNameToFMODIndex)
					{
						// Names that start with an underscore are never offered.
						if (area.Value == i && area.Key[0] != '_')
						{
							OptionNames.Add(area.Key);
							break;
						}
					}
				}
				break;
			case M.Tips:
				OptionNames.Add("Menu_NextTip");
				break;
			case M.Show:
				OptionNames.AddRange(new[] { "Menu_Resume", "Menu_LeaveShow" });
				break;
		}
	}

	public static void Update()
	{
		IncrementZoomT();
		bool keysMenu = Menu == M.KeyboardControls || Menu == M.GamepadControls;
		// The key lists slide at 2 per second, in while a key menu is open and out otherwise, so a
		// full slide takes half a second.
		controlsZoomT = Mathf.Clamp(controlsZoomT + (keysMenu ? 2f : -2f) * Time.deltaTime, 0f, 1f);

		// While the quit fade or the startup language animation runs, no menu input is read.
		if (World.QuitFadeOut)
		{
			World.QuitFadeOutT += Time.deltaTime;
			// QuitExecuted makes Application.Quit run once, although the fade keeps counting on
			// later frames.
			if (World.QuitFadeOutT >= World.QuitFadeOutLength2 && !World.QuitExecuted)
			{
				World.QuitExecuted = true;
				Application.Quit();
			}
			return;
		}
		if (World.LanguageStartupAnim)
		{
			World.LanguageStartupAnimT += Time.deltaTime;
			if (World.LanguageStartupAnimT >= LanguageStartupAnimLength)
			{
				World.LanguageStartupAnim = false;
				World.State = World.WS.Playing;
			}
			return;
		}
		if (rebindIgnoreCancel > 0)
			return;
		if (Controls.rebindingIgnoreMenuControls)
		{
			// the frame a rebind ended: the key that ended it is not menu input
			Controls.rebindingIgnoreMenuControls = false;
			return;
		}

		int count = OptionNames.Count;
		if (Select < 0 || Select >= count)
			Select = 0; // World.Awake selects the system language, which may not be in the list
		// The id is read before any move, so a change or confirm acts on the selection as it was
		// before this frame's input.
		string id = count > 0 ? OptionNames[Select] : null;
		if (count > 0 && Controls.upPressed)
		{
			// Adding count before the modulo keeps the result non-negative: with 4 options, up
			// from 0 gives (0+3)%4 = 3.
			Select = (Select + count - 1) % count;
			FMODSquare.PlayMenuUp();
		}
		else if (count > 0 && Controls.downPressed)
		{
			Select = (Select + 1) % count;
			FMODSquare.PlayMenuDown();
		}
		else if (count > 0 && (Controls.leftPressed || Controls.rightPressed))
			Change(id, Controls.rightPressed ? 1 : -1);
		else if (count > 0 && Controls.confirmPressed)
			Confirm(id);
		else if (keysMenu && Controls.unbindPressed && id.StartsWith("Control_"))
		{
			// Substring(8) strips the "Control_" prefix and leaves the action name, so
			// "Control_Undo" becomes "Undo".
			Controls.Unbind(id.Substring(8), Group());
			Prefs.Save();
			FMODSquare.PlayMenuSelect();
		}
		else if (Controls.cancelPressed || Controls.escapePressed)
			Back();
	}

	public static void IncrementZoomT()
	{
		zoomT = Mathf.Min(1f, zoomT + Time.deltaTime * 2f);
	}

	public static bool InBreakMenu()
	{
		return World.State == World.WS.Paused && (Menu == M.Break || Menu == M.BreakMusic);
	}

	public static bool InShowMenu()
	{
		return World.State == World.WS.Paused && Menu == M.Show;
	}

	// the focus block slides left while the key lists are shown
	public static float GetControlsOffset()
	{
		// The eased fraction is scaled by 0.35 of the shorter screen side, which is 378 px on a
		// 1080 × 1920 screen. It is negative so that the block moves left.
		return -Util.QuadInOut(controlsZoomT) * Mathf.Min(Draw.screenWidth, Draw.screenHeight) * 0.35f;
	}

	// after the startup language is chosen the language list slides up off the screen (menu) and the title up into place
	public static float GetLanguageStartupOffset(bool menu)
	{
		if (!World.LanguageStartupAnim)
			return 0f;
		float t = Util.QuadInOut(Mathf.Clamp(World.LanguageStartupAnimT / LanguageStartupAnimLength, 0f, 1f));
		// Both use the same eased t: the menu's offset goes from 0 to −screenHeight, and the
		// title's from screenHeight to 0.
		return menu ? -t * Draw.screenHeight : (1f - t) * Draw.screenHeight;
	}

	public static string RootCustomLevelsDir()
	{
		return Path.Combine(Application.persistentDataPath, "custom_levels");
	}

	public static void OpenSteamStorePage()
	{
		// The store link is built from the running app's Steam app id.
		Application.OpenURL("https://store.steampowered.com/app/" + SteamUtils.GetAppID().m_AppId);
	}

	static void Go(M menu, int select = 0)
	{
		Menu = menu;
		UpdateOptionNames();
		// The requested selection is clamped into the new list, and an empty list leaves Select at
		// 0.
		Select = Util.ClampInt(select, 0, Mathf.Max(0, OptionNames.Count - 1));
	}

	static string Group()
	{
		// These are the binding groups that Controls rebinds and unbinds; every screen except the
		// gamepad one uses the keyboard-and-mouse group.
		return Menu == M.GamepadControls ? "Gamepad" : "Keyboard&Mouse";
	}

	static void Close()
	{
		// Close returns to whichever state opened this menu tree, and only ordinary play gets the
		// camera unpause.
		if (Menu == M.Break || Menu == M.BreakMusic)
			World.State = World.WS.Break;
		else if (Menu == M.Show)
			World.State = World.WS.Show;
		else
		{
			World.State = World.WS.Playing;
			World.SetCameraUnpause();
		}
		FMODSquare.PlayMenuClose();
	}

	static void Back()
	{
		// The first-run language choice has no way back, so a language must be picked.
		if (Menu == M.LanguageStartup)
			return;
		// Cancel closes the show menu, but escape there falls through to the parent check below.
		if (Menu == M.Pause || Menu == M.Break || (Menu == M.Show && !Controls.escapePressed))
		{
			Close();
			return;
		}
		if (!Parent.ContainsKey(Menu))
			return; // escape in the show menu: Draw.ShowUpdate reopens it
		FMODSquare.PlayMenuSelect();
		// Inside a custom-level subfolder, Back climbs one folder and reselects the folder just
		// left by its "name/" entry: leaving custom_levels/a/b selects "b/" in a.
		if (Menu == M.CustomLevels && recurseDepth > 0)
		{
			string from = Path.GetFileName(customDir) + "/";
			customDir = Path.GetDirectoryName(customDir);
			recurseDepth--;
			UpdateOptionNames();
			Select = Mathf.Max(0, OptionNames.IndexOf(from));
			return;
		}
		// DemoLinks is opened from Extras through the Menu_Links option, so that id is the one to
		// reselect.
		M child = Menu == M.DemoLinks ? M.Links : Menu;
		Go(Parent[Menu]);
		// Back from either erase confirmation lands on EraseChoose with the slot being erased
		// selected. Otherwise the option that opened the child is selected, or the first option if
		// none matches.
		Select = Menu == M.EraseChoose ? eraseSlot : Mathf.Max(0, OptionNames.IndexOf("Menu_" + child));
	}

	static void Change(string id, int dir)
	{
		switch (id)
		{
			case "Menu_MusicVolume":
				// The volume moves in steps of 10 between 0 and 100, which gives 11 settings.
				Prefs.MusicVolume = Util.ClampInt(Prefs.MusicVolume + dir * 10, 0, 100);
				FMODSquare.PlayMenuMusicVolumeSlider();
				break;
			case "Menu_SoundVolume":
				Prefs.SoundVolume = Util.ClampInt(Prefs.SoundVolume + dir * 10, 0, 100);
				FMODSquare.PlayMenuVolumeSlider();
				break;
			case "Menu_RepeatInputDelay":
				// above 500 ms, Movement repeats no moves while a key is held: shown as Off
				Prefs.MoveDelay = Util.ClampInt(Prefs.MoveDelay + dir * 50, 50, 550);
				FMODSquare.PlayMenuSelect();
				break;
			case "Menu_EnterSpeed":
				// The stored index is looked up in the menu's order, moved, clamped and mapped
				// back. A stored index missing from the list gives position −1, so either
				// direction lands on the first option.
				int[] order = Projection.EnterSpeedUIOptions;
				int p = Util.ClampInt(Array.IndexOf(order, Prefs.EnterSpeedIndex) + dir, 0, order.Length - 1);
				Prefs.EnterSpeedIndex = order[p];
				FMODSquare.PlayMenuSelect();
				break;
			case "Menu_NextTip":
				// Adding NumTips keeps the result non-negative: going back from tip 0 gives
				// (0−1+5)%5 = 4. The tip index is not a setting, so this returns without
				// Prefs.Save.
				tipIndex = (tipIndex + dir + NumTips) % NumTips;
				FMODSquare.PlayMenuSelect();
				return;
			default:
				// Any other id flips a toggle, which saves itself; that is why this returns rather
				// than breaking out to Prefs.Save.
				Toggle(id);
				return;
		}
		Prefs.Save();
	}

	static void Toggle(string id)
	{
		switch (id)
		{
			case "Menu_AllowSkippingAnimation": Prefs.AllowSkippingAnimation = !Prefs.AllowSkippingAnimation; break;
			case "Menu_InstantZoom": Prefs.InstantZoom = !Prefs.InstantZoom; break;
			case "Menu_DisableParticles": Prefs.DisableParticles = !Prefs.DisableParticles; break;
			case "Menu_Grid": Prefs.Grid = !Prefs.Grid; break;
			case "Menu_LeftHand": Prefs.LeftHand = !Prefs.LeftHand; break;
			case "Menu_Randomize": SaveFile.Current.Randomize = !SaveFile.Current.Randomize; break;
			case "Menu_RandomizeMusic": SaveFile.Current.RandomizeMusic = !SaveFile.Current.RandomizeMusic; break;
			case "Menu_UnlockPuzzles": SaveFile.Current.UnlockPuzzles = !SaveFile.Current.UnlockPuzzles; break;
			default: return;
		}
		// The bonus options are stored in the current save file, so they are saved there; the
		// other toggles are settings.
		if (Menu == M.Bonus)
			SaveFile.Save();
		else
			Prefs.Save();
		FMODSquare.PlayMenuSelect();
	}

	static void Confirm(string id)
	{
		// In the settings menu, picking a language saves it and goes back. At first run it starts
		// the slide-away animation instead, and Update returns to play when that animation ends.
		if (Menu == M.Language || Menu == M.LanguageStartup)
		{
			Prefs.Language = id;
			Prefs.Save();
			if (Menu == M.Language)
			{
				Back();
				return;
			}
			FMODSquare.PlayMenuSelect();
			World.LanguageStartupAnim = true;
			World.LanguageStartupAnimT = 0f;
			return;
		}
		// The EraseChoose entry that follows the slot rows in SaveSlot is not a slot, so it falls
		// through to the submenu branch below.
		if ((Menu == M.SaveSlot || Menu == M.EraseChoose) && Select < slotData.Length)
		{
			FMODSquare.PlayMenuSelect();
			if (Menu == M.EraseChoose)
			{
				eraseSlot = Select;
				Go(M.EraseConfirm);
			}
			else if (Select == SaveFile.Slot)
				Close();
			else
			{
				// The current slot is saved before switching, and then the game restarts on the
				// chosen slot.
				SaveFile.Save();
				SaveFile.Slot = Select;
				StartSaveFile();
			}
			return;
		}
		if (Menu == M.CustomLevels)
		{
			FMODSquare.PlayMenuSelect();
			// TrimEnd drops the folder marker, so the same join works for both folders and level
			// files.
			string path = Path.Combine(customDir, id.TrimEnd('/'));
			if (id.EndsWith("/"))
			{
				customDir = path;
				recurseDepth++;
				Go(M.CustomLevels);
				return;
			}
			World.lastLoadedCustomLevelPath = path;
			World.currentLevelName = "custom_level";
			LoadLevel.LoadWithFailsafe(World.ReadTextFile(path));
			// A CLErrorT later than the current time means a load error is showing, so the menu
			// stays open instead of starting play.
			if (CLErrorT <= Time.time)
				World.State = World.WS.Playing;
			return;
		}
		if (Menu == M.BreakMusic)
		{
			// The shown name is looked up to get the music index. Go(M.Break, 1) then returns with
			// the music option, the second entry, selected.
			Break.breakMusic = FMODSquare.AreaNameToFMODIndex[id];
			FMODSquare.PlayMenuSelect();
			Go(M.Break, 1);
			return;
		}
		if (id.StartsWith("Control_"))
		{
			Controls.StartRebind(id.Substring(8), Group());
			// rebindOp stays null when no rebind started, and in that case menu input is not
			// blocked.
			rebindIgnoreCancel = Controls.rebindOp != null ? 1 : 0;
			return;
		}
		M sub;
		// Any "Menu_" id that names an M value opens that submenu, as "Menu_Settings" opens
		// Settings. Ids that name no menu fail TryParse and reach the switch below.
		if (id.StartsWith("Menu_") && Enum.TryParse(id.Substring(5), out sub))
		{
			FMODSquare.PlayMenuSelect();
			// Entering custom levels this way always starts at the root folder.
			if (sub == M.CustomLevels)
				recurseDepth = 0;
			if (sub == M.Links && World.Demo)
				sub = M.DemoLinks;
			Go(sub);
			// The submenu opens with the current language or the current break music selected.
			if (sub == M.Language)
				Select = Mathf.Max(0, OptionNames.IndexOf(Prefs.Language));
			else if (sub == M.BreakMusic)
				Select = Break.breakMusic;
			return;
		}
		switch (id)
		{
			case "Menu_Resume":
				Close();
				break;
			case "Menu_LeavePuzzle":
				// as winning leaves: back to the hub, beside the puzzle's portal
				FMODSquare.PlayMenuSelect();
				World.State = World.WS.Playing;
				World.doJumpOut = true;
				World.GoToHub();
				World.SetCameraUnpause(true);
				break;
			case "Menu_Quit":
				FMODSquare.PlayMenuSelect();
				// This only starts the fade; Update calls Application.Quit once the fade has run
				// for QuitFadeOutLength2.
				World.QuitFadeOut = true;
				World.QuitFadeOutT = 0f;
				break;
			case "Menu_Credits":
				FMODSquare.PlayMenuSelect();
				StartCredits();
				break;
			case "Menu_ResetAllControls":
			case "Menu_ResetControls":
				if (id == "Menu_ResetAllControls")
					Controls.UnbindAll();
				else
					Controls.UnbindGroup(Group());
				Prefs.Save();
				FMODSquare.PlayMenuSelect();
				break;
			case "DemoEnd_Store":
				OpenSteamStorePage();
				break;
			case "Menu_MailingList":
				Application.OpenURL("https://www.puzzlegame.example#mc_embed_signup_scroll");
				break;
			case "Menu_DevWebsite":
				Application.OpenURL("https://developer.example/about");
				break;
			case "Menu_ComposerWebsite":
				Application.OpenURL("https://www.composer.example/");
				break;
			case "Menu_No":
				Back();
				break;
			case "Menu_Yes":
				FMODSquare.PlayMenuSelect();
				// Erasing needs two yeses: the first moves on to EraseConfirm2, and the second
				// erases.
				if (Menu == M.EraseConfirm)
				{
					Go(M.EraseConfirm2);
					break;
				}
				SaveFile.Erase(eraseSlot);
				// Erasing the slot in use restarts the game on that now-empty slot. Erasing any
				// other slot just returns to the slot list with it selected.
				if (eraseSlot == SaveFile.Slot)
					StartSaveFile();
				else
					Go(M.SaveSlot, eraseSlot);
				break;
			case "Menu_LeaveBreak":
				// With leaving set, Break.Update plays the transition out before play resumes.
				Break.leaving = true;
				World.State = World.WS.Break;
				FMODSquare.PlayMenuClose();
				break;
			case "Menu_LeaveShow":
				Draw.showLeaving = true;
				World.State = World.WS.Show;
				FMODSquare.PlayMenuSelect();
				break;
			case "Menu_NextTip":
				Change(id, 1);
				break;
			default:
				Toggle(id);
				break;
		}
	}

	// the credits, from the pause menu
	public static void StartCredits()
	{
		World.State = World.WS.Credits;
		Draw.creditsT = 0f;
		Draw.creditsDownReleased = false;
		Draw.creditsUpReleased = false;
		World.CreditsFromPause = true;
		Draw.ConstructCreditsString();
		if (Draw.DrawStyle == Draw.DS.QUICK_ANIM)
			Draw.DrawStyle = Draw.DS.NORMAL;
	}

	// start the game afresh on the current save slot, as at startup
	static void StartSaveFile()
	{
		// The current slot's file is loaded, and the recent puzzle and hub state are cleared
		// before the startup level is chosen.
		SaveFile.Load();
		World.RecentPuzzle = null;
		World.hubLoaded = false;
		World.GoToSaveFilesStartupLevel();
		World.FirstLevelSinceStartup = true;
		World.State = World.WS.Playing;
	}
}
