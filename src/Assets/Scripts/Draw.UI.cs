/*
 * Draws the game's interface with immediate-mode calls that each set a shared draw rectangle and
 * then draw a texture or text into it: the touch buttons, the pause menu, the levels-won counter
 * and a drifting background of square particles. DrawPauseMenu builds each menu line from
 * PauseMenu, Prefs, SaveFile and Controls state, with SlotString and PlaytimeString formatting
 * save slots. The background particles keep state between frames: InitVoid fills the list and
 * calls UpdateVoid once so sizes and colours exist before the first DrawVoid. DrawVoidOld instead
 * rebuilds the same particles every frame from a fixed seed.
 */
using UnityEngine;
using System;

// SHOULD live forever and do NO game logic, ONLY drawing

public partial class Draw : MonoBehaviour
{
    /// <summary>
    /// Draws every touch button in list order, using the pressed texture while the button is held;
    /// Text buttons are drawn as a translucent panel with a label instead of a texture.
    /// </summary>
    public static void DrawButtons()
    {
        for (var i = 0; i < TouchControls.buttons.Count; i++)
        {
            var b = TouchControls.buttons[i];
            TouchControls.GetButtonBounds(b, out float x, out float y, out float w, out float h);
            SetDrawRect(x, y, w, h);
            // Undo is the default texture, so an Undo button still gets the right texture after
            // none of the branches below match.
            var tex = instance.UndoTex;
            if (b.type == TouchControls.ButtonType.Undo)
            {
                if (b.down)
                    tex = instance.UndoPressTex;
                else
                    tex = instance.UndoTex;
            }

            if (b.type == TouchControls.ButtonType.Redo)
            {
                if (b.down)
                    tex = instance.RedoPressTex;
                else
                    tex = instance.RedoTex;
            }
            else if (b.type == TouchControls.ButtonType.Reset)
            {
                if (b.down)
                    tex = instance.ResetPressTex;
                else
                    tex = instance.ResetTex;
            }
            else if (b.type == TouchControls.ButtonType.Leave)
            {
                if (b.down)
                    tex = instance.LeavePressTex;
                else
                    tex = instance.LeaveTex;
            }
            else if (b.type == TouchControls.ButtonType.Ok)
            {
                if (b.down)
                    tex = instance.OkPressTex;
                else
                    tex = instance.OkTex;
            }
            else if (b.type == TouchControls.ButtonType.MoveUp)
            {
                if (b.down)
                    tex = instance.MoveUpPressTex;
                else
                    tex = instance.MoveUpTex;
            }
            else if (b.type == TouchControls.ButtonType.MoveRight)
            {
                if (b.down)
                    tex = instance.MoveRightPressTex;
                else
                    tex = instance.MoveRightTex;
            }
            else if (b.type == TouchControls.ButtonType.MoveDown)
            {
                if (b.down)
                    tex = instance.MoveDownPressTex;
                else
                    tex = instance.MoveDownTex;
            }
            else if (b.type == TouchControls.ButtonType.MoveLeft)
            {
                if (b.down)
                    tex = instance.MoveLeftPressTex;
                else
                    tex = instance.MoveLeftTex;
            }
            else if (b.type == TouchControls.ButtonType.Text)
            {
                // Panel and label fade in with the demo-end animation; the localization test
                // forces them fully visible.
                float showBlackBgT = TouchControls.DemoEndAnimT;
                if (TestLocalization.active)
                    showBlackBgT = 1;
                demoButtonColor.a = showBlackBgT * 0.13f;
                if (b.hover)
                    demoButtonColor.a = showBlackBgT * 0.20f;
                // Pressed is checked after hover so it overrides it; at full visibility the alpha
                // is 0.13 idle, 0.20 hovered and 0.09 pressed.
                if (b.down)
                    demoButtonColor.a = showBlackBgT * 0.09f;
                DrawTexture(instance.FullWhiteTex, demoButtonColor);

                int fontSizeSmall = (int)(screenHeight * 0.03f);
                Color textColor = Color.white;
                textColor.a = Mathf.SmoothStep(0f, 1f, showBlackBgT);
                // Doubles the rect width while keeping its centre so long labels fit, e.g. x 100
                // and width 50 become x 75 and width 100, centre still 125.
                drawRect.x -= drawRect.width / 2f;
                drawRect.width *= 2f;
                DrawText(_(b.text), textColor, TextAnchor.MiddleCenter, fontSizeSmall, SquareFont.Main);
                // Skips the shared DrawTexture below, since the panel has already been drawn.
                continue;
            }

            DrawTexture(tex, neutralColor);
        }
    }

    /// <summary>
    /// Builds one save-slot line; the format receives the 1-based slot number, the count of levels
    /// won and the playtime as hours and minutes.
    /// </summary>
    static string SlotString(SaveFile.SaveData data, int slot)
    {
        string dataSlotText;

        // In localization test mode slot 0 shows the empty format and later slots cycle through
        // the other formats with fixed values, so every text can be checked without real saves;
        // 33333 seconds shows as 09:15.
        if (TestLocalization.active)
        {
            if (slot == 0)
                return string.Format(_("SaveFile_FileEmpty"), (slot + 1).ToString());
            else
            {
                string format;
                if (slot == 1)
                    format = _("SaveFile_FileNormal");
                else if (slot == 2)
                    format = _("SaveFile_FileClear");
                else
                    format = _("SaveFile_FileAllClear");
                return string.Format(format, (slot + 1).ToString(), 333, PlaytimeString(33333));
            }
        }

        if (SaveFile.IsEmpty(data))
            return string.Format(_("SaveFile_FileEmpty"), (slot + 1).ToString());
        else
        {
            // All-clear takes priority over clear, and the demo build always shows the normal
            // format.
            if (data.AllWonComputedForMenu && !World.Demo)
                dataSlotText = _("SaveFile_FileAllClear");
            else
                if (data.NexusUnlocked && !World.Demo)
                dataSlotText = _("SaveFile_FileClear");
            else
                dataSlotText = _("SaveFile_FileNormal");

            return string.Format(dataSlotText, (slot + 1).ToString(), data.LevelWon.Count.ToString(), PlaytimeString(data.Playtime));
        }
    }

    /// <summary>
    /// Truncates to whole minutes and formats as hours:minutes; 3725.9 seconds gives 62 minutes, so
    /// "01:02". D2 is a minimum width, so 100 hours or more shows three digits.
    /// </summary>
    static string PlaytimeString(float playtime)
    {
        int totalSeconds = (int)playtime;
        int totalMinutes = totalSeconds / 60;
        int hours = totalMinutes / 60;
        int minutes = totalMinutes - hours * 60;
        return string.Format("{0:D2}:{1:D2}", hours, minutes);
    }

    static string _(string s, string language = "")
    {
        return Localization.Localize(s, language);
    }

    /// <summary>
    /// Hides empty names, names starting with an underscore, the index area, and the reception area
    /// except during fast travel.
    /// </summary>
    static bool ShouldDisplayAreaName(string area)
    {
        if (string.IsNullOrEmpty(area) || area[0] == '_'
            || (area == "Area_Reception" && World.State != World.WS.FastTravel)
            || area == "Area_Index")
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Appends the label in the other language so a player who cannot read the current one can
    /// still find the setting; any language other than EN is paired with EN.
    /// </summary>
    public static string LanguageSettingName()
    {
        string r = _("Menu_Language");

        if (Prefs.Language == "EN")
            r += " [" + _("Menu_Language", "JA") + "]";
        else
            r += " [" + _("Menu_Language", "EN") + "]";

        return r;
    }

    /// <summary>
    /// 0.075 × 0.64 gives 4.8% of the smaller screen side, scaled by the pause focus fraction; at
    /// 1080 pixels and a fraction of 1 this is 51.
    /// </summary>
    public static int PauseMenuFontSize()
    {
        float screenSmallestDimension = Mathf.Min(screenWidth, screenHeight);
        return (int)(GetFocusFractPause() * screenSmallestDimension * 0.075f * 0.64f);
    }

    public static void DrawPauseMenu()
    {
        PauseMenu.M menu = PauseMenu.Menu;
        // The language and save-slot menus each have two modes that share the same row rendering.
        bool languageMenu = menu == PauseMenu.M.Language || menu == PauseMenu.M.LanguageStartup;
        bool slotMenu = menu == PauseMenu.M.SaveSlot || menu == PauseMenu.M.EraseChoose;
        bool keysMenu = menu == PauseMenu.M.KeyboardControls || menu == PauseMenu.M.GamepadControls;
        int fontSize = PauseMenuFontSize();
        float lineHeight = fontSize * 1.6f;
        // The startup language menu is shown at full opacity without the zoom fade.
        float alpha = menu == PauseMenu.M.LanguageStartup ? 1f : Util.QuadOut(PauseMenu.zoomT);
        Color white = new Color(1f, 1f, 1f, alpha);

        string OnOff(bool on)
        {
            return on ? _("Menu_On") : _("Menu_Off");
        }

        // Returns the current setting for ids that have one, or null so the row shows only its
        // label.
        string Value(string id)
        {
            switch (id)
            {
                case "Menu_MusicVolume": return Prefs.MusicVolume.ToString();
                case "Menu_SoundVolume": return Prefs.SoundVolume.ToString();
                case "Menu_RepeatInputDelay":
                    // Delays above 500 ms are shown as Off.
                    if (Prefs.MoveDelay > 500 || TestLocalization.repeatInputDelayOff)
                        return _("Menu_Off");
                    return string.Format(_("Menu_Milliseconds"), Prefs.MoveDelay);
                case "Menu_EnterSpeed": return Projection.EnterSpeedNames[Prefs.EnterSpeedIndex];
                case "Menu_AllowSkippingAnimation": return OnOff(Prefs.AllowSkippingAnimation);
                case "Menu_InstantZoom": return OnOff(Prefs.InstantZoom);
                case "Menu_DisableParticles": return OnOff(Prefs.DisableParticles);
                case "Menu_Grid": return OnOff(Prefs.Grid);
                case "Menu_LeftHand": return OnOff(Prefs.LeftHand);
                case "Menu_Randomize": return OnOff(SaveFile.Current.Randomize);
                case "Menu_RandomizeMusic": return OnOff(SaveFile.Current.RandomizeMusic);
                case "Menu_UnlockPuzzles": return OnOff(SaveFile.Current.UnlockPuzzles);
            }
            return null;
        }

        // darken what is behind the menu
        if (menu != PauseMenu.M.LanguageStartup)
        {
            SetDrawRect(0, 0, screenWidth, screenHeight);
            DrawTexture(instance.FullWhiteTex, new Color(0f, 0f, 0f, 0.5f * alpha));
        }

        string title;
        if (menu == PauseMenu.M.Pause || menu == PauseMenu.M.Show)
            title = _("Menu_Paused");
        else if (languageMenu)
            title = LanguageSettingName();
        else
            title = _("Menu_" + menu);

        // text between the title and the options
        string note = null;
        if (menu == PauseMenu.M.Tips)
            note = _("Tip_" + PauseMenu.tipIndex);
        else if (menu == PauseMenu.M.CustomLevels && Time.time < PauseMenu.CLErrorT)
            note = _("Menu_CustomLevelError");
        else if (menu == PauseMenu.M.CustomLevels && PauseMenu.OptionNames.Count == 0)
            note = string.Format(_("Menu_NoCustomLevels"), PauseMenu.RootCustomLevelsDir());
        else if (keysMenu)
            note = _("Menu_RebindHint");
        // A note always reserves three lines, whatever its length.
        int noteLines = note == null ? 0 : 3;

        // long lists scroll to keep the selected option in view
        var options = PauseMenu.OptionNames;
        // Rows that fit in 70% of the screen height, minus two lines for the title and the gap
        // below it and the note lines, never fewer than one. At 1080 pixels high with a 51 font
        // size, the line height is 81.6, so 9 lines fit and 7 rows are shown.
        int shown = Mathf.Max(1, Mathf.Min(options.Count, (int)(screenHeight * 0.7f / lineHeight) - 2 - noteLines));
        // Centres the selection in the visible window, clamped to the list ends; with 20 options
        // and 7 shown, selecting 15 gives first 12 (rows 12 to 18), and selecting 1 gives first 0.
        int first = Util.ClampInt(PauseMenu.Select - shown / 2, 0, Mathf.Max(0, options.Count - shown));

        float x = -PauseMenu.GetControlsOffset();
        // Vertically centres the whole block of title, gap, note and rows, then applies the
        // startup language offset.
        float y = screenHeight / 2f - (shown + 2 + noteLines) * lineHeight / 2f + PauseMenu.GetLanguageStartupOffset(true);
        SetDrawRect(x, y, screenWidth, lineHeight);
        DrawText(title, white, TextAnchor.MiddleCenter, (int)(fontSize * 1.25f), SquareFont.Main);
        y += lineHeight * 2;
        if (note != null)
        {
            SetDrawRect(x + screenWidth * 0.2f, y, screenWidth * 0.6f, lineHeight * noteLines);
            DrawText(note, white, TextAnchor.MiddleCenter, fontSize, SquareFont.Main);
            y += lineHeight * noteLines;
        }

        // The second bound matters when the list is shorter than the window.
        for (int i = first; i < first + shown && i < options.Count; i++)
        {
            string id = options[i];
            bool selected = i == PauseMenu.Select;
            string text;
            if (languageMenu)
                text = _("Language_Name", id);
            else if (slotMenu && i < PauseMenu.slotData.Length)
                text = SlotString(PauseMenu.slotData[i], i);
            else if (menu == PauseMenu.M.CustomLevels)
                text = id;
            else if (id == "Menu_Language")
                text = LanguageSettingName();
            else if (id.StartsWith("Control_"))
            {
                bool rebinding = selected && (Controls.rebindOp != null || TestLocalization.rebinding);
                string group = menu == PauseMenu.M.GamepadControls ? "Gamepad" : "Keyboard&Mouse";
                // Substring(8) removes the eight-character "Control_" prefix to get the action
                // name for the binding lookup; the selected row shows a key prompt while a rebind
                // is in progress.
                text = _(id) + ": " + (rebinding ? _("Menu_PressKey") : Controls.BindingDisplay(id.Substring(8), group));
            }
            else
            {
                text = _(id);
                string value = Value(id);
                if (value != null)
                    text += ": " + value;
            }

            if (selected)
            {
                // The highlight bar covers the middle half of the screen width.
                SetDrawRect(x + screenWidth * 0.25f, y, screenWidth * 0.5f, lineHeight);
                DrawTexture(instance.FullWhiteTex, new Color(1f, 1f, 1f, 0.15f * alpha));
            }
            SetDrawRect(x, y, screenWidth, lineHeight);
            // Unselected rows are dimmed to 60% of the menu alpha.
            DrawText(text, selected ? white : new Color(1f, 1f, 1f, 0.6f * alpha), TextAnchor.MiddleCenter, fontSize, SquareFont.Main);
            y += lineHeight;
        }
    }

    public static void DrawNumWon()
    {
        int fontSize = PauseMenuFontSize();
        Color color = new Color(1f, 1f, 1f, 0.6f * Util.QuadOut(PauseMenu.zoomT));
        // A band two font sizes tall in the bottom-right corner, inset one font size from the
        // right edge.
        SetDrawRect(0, screenHeight - fontSize * 3f, screenWidth - fontSize, fontSize * 2f);
        DrawText(string.Format(_("Menu_NumWon"), SaveFile.Current.LevelWon.Count), color, TextAnchor.MiddleRight, fontSize, SquareFont.Main);
    }

    public static bool UseScreenSpaceControls()
    {
        // True for aspect ratios below 1.51, e.g. 4:3 (1.33) and 3:2 (1.5) but not 16:9 (1.78).
        return ((float)screenWidth/(float)screenHeight) < 1.51f;
    }

    /// <summary>
    /// Seeds 55 particles with random positions, headings, speeds and a random oscillation phase,
    /// then runs one update so size and colour are set before the first draw.
    /// </summary>
    static void InitVoid()
    {
        voidParticles.Clear();
        int count = 55;
        for (int i = 0; i < count; i++)
        {
            VoidParticle np = new VoidParticle();
            np.x = UnityEngine.Random.Range(0.0f, (float)UnityEngine.Screen.width);
            np.y = UnityEngine.Random.Range(0.0f, (float)UnityEngine.Screen.height);
            np.direction = UnityEngine.Random.Range(0.0f, 2f * Mathf.PI);
            np.speed = UnityEngine.Random.Range(0.01f, 0.04f);
            np.dDirection = RandomDDirection();
            np.sizeT = UnityEngine.Random.Range(0f, 1000f);
            np.dSizeT = RandomDSizeT();
            np.maxSizeScale = UnityEngine.Random.Range(0.5f, 1f);
            np.nextChange = UnityEngine.Random.Range(0f, 10f);

            voidParticles.Add(np);
        }

        UpdateVoid();
    }

    static float RandomDDirection()
    {
        // The integer Range(0, 2) gives 0 or 1, mapped to -1 or +1, so particles turn either way
        // at 0.3 to 0.6 radians per second.
        return ((float)Mathf.RoundToInt(UnityEngine.Random.Range(0, 2)) * 2f - 1f) * UnityEngine.Random.Range(0.3f, 0.6f);
    }

    static float RandomDSizeT()
    {
        return UnityEngine.Random.Range(0.1f, 0.2f);
    }

    static float RandomChangeTime()
    {
        // The next random change of turn and pulse rate happens 5 to 10 seconds from now.
        return Time.time + UnityEngine.Random.Range(5f, 10f);
    }

    /// <summary>
    /// Moves, pulses and recolours each particle once per frame, then stores the screen size for
    /// comparing on the next frame.
    /// </summary>
    static void UpdateVoid()
    {
        bool resolutionChanged = screenWidth != screenWidthLast || screenHeight != screenHeightLast;
        // The first call has no stored size to compare against, so rescaling is skipped.
        if (resolutionChanged && !recordedResolution)
            resolutionChanged = false;

        float screenSmallestDimension = Mathf.Min(screenWidth, screenHeight);
        for (int i = 0; i < voidParticles.Count; i++)
        {
            VoidParticle vp = voidParticles[i];
            if (resolutionChanged)
            {
                // On a resize, positions are remapped proportionally so the particles keep their
                // place relative to the screen.
                vp.x = Mathf.Lerp(0f, screenWidth, Mathf.InverseLerp(0f, screenWidthLast, vp.x));
                vp.y = Mathf.Lerp(0f, screenHeight, Mathf.InverseLerp(0f, screenHeightLast, vp.y));
            }

            vp.direction += vp.dDirection * Time.deltaTime;

            vp.sizeT += Time.deltaTime * vp.dSizeT;
            float sizeWahT = Util.QuadOscillate(vp.sizeT) * vp.maxSizeScale;
            // Particle size pulses between 1.8% and 4% of the smaller screen side, and larger
            // particles are also lighter (grey 0.115 to 0.19).
            vp.size = Mathf.Lerp(0.018f, 0.04f, sizeWahT);

            float lightness = Mathf.Lerp(0.23f, 0.38f, sizeWahT) / 2f;
            vp.color = new Color(lightness, lightness, lightness);

            // A zero time is also treated as due.
            if (Time.time > vp.nextChange || vp.nextChange == 0f)
            {
                vp.dDirection = RandomDDirection();
                vp.dSizeT = RandomDSizeT();
                vp.nextChange = RandomChangeTime();
            }

            // Speed is a fraction of the smaller screen side per second, so motion looks the same
            // at any resolution.
            vp.x += vp.speed * screenSmallestDimension * Time.deltaTime * Mathf.Cos(vp.direction);
            vp.y += vp.speed * screenSmallestDimension * Time.deltaTime * Mathf.Sin(vp.direction);
            float particleSize = vp.size * screenSmallestDimension;

            // Shifting by half the particle size before and after the modulo makes the wrap span
            // the screen plus one particle, so a particle fully leaves one edge before reappearing
            // at the other.
            vp.x = Util.ModPositive(vp.x + particleSize / 2f, screenWidth + particleSize) - particleSize / 2f;
            vp.y = Util.ModPositive(vp.y + particleSize / 2f, screenHeight + particleSize) - particleSize / 2f;
        }

        screenWidthLast = screenWidth;
        screenHeightLast = screenHeight;
        if (!recordedResolution)
        {
            recordedResolution = true;
        }
    }


    static void DrawVoid()
    {
        if (Prefs.DisableParticles)
            return;

        // The quick animation style uses the stateless particle version.
        if (DrawStyle == DS.QUICK_ANIM)
        {
            DrawVoidOld();
            return;
        }

        float screenSmallestDimension = Mathf.Min(screenWidth, screenHeight);
        for (int i = 0; i < voidParticles.Count; i++)
        {
            VoidParticle vp = voidParticles[i];
            float size = vp.size * screenSmallestDimension;

            SetDrawRect(vp.x - (size / 2f), vp.y - (size / 2f), size, size);
            DrawTexture(instance.FullWhiteTex, vp.color);
        }
    }

    static void DrawVoidOld()
    {
        // Reseeding with the world seed every frame regenerates the same 50 particles, so their
        // positions depend only on Time.time and no state needs to be kept.
        UnityEngine.Random.InitState(World.RandomSeed);
        int voidCount = 50;
        float voidSpeedMax = 50f;
        Color voidColor = Color.gray * 0.5f;

        float screenSmallestDimension = Mathf.Min(screenWidth, screenHeight);

        float camOffsetX = -Break.camX * screenSmallestDimension * Break.blockSize;
        float camOffsetY = -Break.camY * screenSmallestDimension * Break.blockSize;

        for (int i = 0; i < voidCount; i++)
        {
            Vector2 pos = new Vector2(UnityEngine.Random.Range(0, screenWidth), UnityEngine.Random.Range(0, screenHeight));
            // Scaled to an 800-pixel reference; at 1080 pixels the speed per axis is at most 67.5
            // pixels per second.
            Vector2 speed = new Vector2(UnityEngine.Random.Range(-voidSpeedMax, voidSpeedMax), UnityEngine.Random.Range(-voidSpeedMax, voidSpeedMax)) * screenSmallestDimension / 800;

            pos.x += speed.x * Time.time;
            pos.y += speed.y * Time.time;

            // The integer Range gives 7 to 29 reference pixels.
            float size = UnityEngine.Random.Range(7, 30) * screenSmallestDimension / 800;

            // In the second half of the break transition the particles move with the camera.
            if (World.State == World.WS.Break && Break.transitionT > 0.5f)
            {
                pos.x += camOffsetX;
                pos.y += camOffsetY;
            }

            float x = pos.x;
            float y = pos.y;
            x = (Util.ModPositive(x, screenWidth + size)) - size / 2f;
            y = (Util.ModPositive(y, screenHeight + size)) - size / 2f;

            SetDrawRect(x - (size / 2f), y - (size / 2f), size, size);
            DrawTexture(instance.FullWhiteTex, voidColor);
        }
        // Reseeds from the clock so later random calls elsewhere do not repeat the fixed sequence.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
    }
}
