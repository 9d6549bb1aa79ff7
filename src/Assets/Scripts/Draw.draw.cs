using UnityEngine;
using System;

// SHOULD live forever and do NO game logic, ONLY drawing

public partial class Draw : MonoBehaviour
{
    public static void DrawButtons()
    {
        for (var i = 0; i < TouchControls.buttons.Count; i++)
        {
            var b = TouchControls.buttons[i];
            TouchControls.GetButtonBounds(b, out float x, out float y, out float w, out float h);
            SetDrawRect(x, y, w, h);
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
                float showBlackBgT = TouchControls.DemoEndAnimT;
                if (TestLocalization.active)
                    showBlackBgT = 1;
                demoButtonColor.a = showBlackBgT * 0.13f;
                if (b.hover)
                    demoButtonColor.a = showBlackBgT * 0.20f;
                if (b.down)
                    demoButtonColor.a = showBlackBgT * 0.09f;
                DrawTexture(instance.FullWhiteTex, demoButtonColor);

                int fontSizeSmall = (int)(screenHeight * 0.03f);
                Color textColor = Color.white;
                textColor.a = Mathf.SmoothStep(0f, 1f, showBlackBgT);
                drawRect.x -= drawRect.width / 2f;
                drawRect.width *= 2f;
                DrawText(_(b.text), textColor, TextAnchor.MiddleCenter, fontSizeSmall, SquareFont.Main);
                continue;
            }

            DrawTexture(tex, neutralColor);
        }
    }

    static string SlotString(SaveFile.SaveData data, int slot)
    {
        string dataSlotText;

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

    static string PlaytimeString(float playtime)
    {
        int frames = (int)playtime;
        int seconds = frames / 60;
        int hours = seconds / 60;
        int minutes = seconds - hours * 60;
        return string.Format("{0:D2}:{1:D2}", hours, minutes);
    }

    static string _(string s, string language = "")
    {
        return Localization.Localize(s, language);
    }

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

    public static string LanguageSettingName()
    {
        string r = _("Menu_Language");

        if (Prefs.Language == "EN")
            r += " [" + _("Menu_Language", "JA") + "]";
        else
            r += " [" + _("Menu_Language", "EN") + "]";

        return r;
    }

    public static int PauseMenuFontSize()
    {
        float screenSmallestDimension = Mathf.Min(screenWidth, screenHeight);
        return (int)(GetFocusFractPause() * screenSmallestDimension * 0.075f * 0.64f);
    }

    public static bool UseScreenSpaceControls()
    {
        return ((float)screenWidth/(float)screenHeight) < 1.51f;
    }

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
        return ((float)Mathf.RoundToInt(UnityEngine.Random.Range(0, 2)) * 2f - 1f) * UnityEngine.Random.Range(0.3f, 0.6f);
    }

    static float RandomDSizeT()
    {
        return UnityEngine.Random.Range(0.1f, 0.2f);
    }

    static float RandomChangeTime()
    {
        return Time.time + UnityEngine.Random.Range(5f, 10f);
    }

    static void UpdateVoid()
    {
        bool resolutionChanged = screenWidth != screenWidthLast || screenHeight != screenHeightLast;
        if (resolutionChanged && !recordedResolution)
            resolutionChanged = false;

        float screenSmallestDimension = Mathf.Min(screenWidth, screenHeight);
        for (int i = 0; i < voidParticles.Count; i++)
        {
            VoidParticle vp = voidParticles[i];
            if (resolutionChanged)
            {
                vp.x = Mathf.Lerp(0f, (float)screenWidth, Mathf.InverseLerp(0f, screenWidthLast, vp.x));
                vp.y = Mathf.Lerp(0f, (float)screenHeight, Mathf.InverseLerp(0f, screenHeightLast, vp.y));
            }

            vp.direction += vp.dDirection * Time.deltaTime;

            vp.sizeT += Time.deltaTime * vp.dSizeT;
            float sizeWahT = Util.QuadOscillate(vp.sizeT) * vp.maxSizeScale;
            vp.size = Mathf.Lerp(0.018f, 0.04f, sizeWahT);

            float lightness = Mathf.Lerp(0.23f, 0.38f, sizeWahT) / 2f;
            vp.color = new Color(lightness, lightness, lightness);

            if (Time.time > vp.nextChange || vp.nextChange == 0f)
            {
                vp.dDirection = RandomDDirection();
                vp.dSizeT = RandomDSizeT();
                vp.nextChange = RandomChangeTime();
            }

            vp.x += vp.speed * screenSmallestDimension * Time.deltaTime * Mathf.Cos(vp.direction);
            vp.y += vp.speed * screenSmallestDimension * Time.deltaTime * Mathf.Sin(vp.direction);
            float particleSize = vp.size * screenSmallestDimension;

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

            float posX = vp.x;
            float posY = vp.y;

            SetDrawRect(posX - (size / 2f), posY - (size / 2f), size, size);
            DrawTexture(instance.FullWhiteTex, vp.color);
        }
    }

    static void DrawVoidOld()
    {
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
            Vector2 speed = new Vector2(UnityEngine.Random.Range(-voidSpeedMax, voidSpeedMax), UnityEngine.Random.Range(-voidSpeedMax, voidSpeedMax)) * screenSmallestDimension / 800;

            pos.x += speed.x * Time.time;
            pos.y += speed.y * Time.time;

            float size = UnityEngine.Random.Range(7, 30) * screenSmallestDimension / 800;

            float size2 = size;

            if (World.State == World.WS.Break && Break.transitionT > 0.5f)
            {
                pos.x += camOffsetX;
                pos.y += camOffsetY;
            }

            float x = pos.x;
            float y = pos.y;
            x = (Util.ModPositive(x, screenWidth + size2)) - size2 / 2f;
            y = (Util.ModPositive(y, screenHeight + size2)) - size2 / 2f;

            SetDrawRect(x - (size / 2f), y - (size / 2f), size, size);
            DrawTexture(instance.FullWhiteTex, voidColor);
        }
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
    }
}
