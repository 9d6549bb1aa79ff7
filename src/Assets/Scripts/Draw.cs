/*
 * Holds the shared camera state and the per-frame entry points for drawing. Game code calls
 * SetCameraOffset, QuickAnimCamOff or ResetCameraOffset when the view should move. Each of these
 * first refreshes CameraMode and then rewrites the offset and scale that the camera eases back
 * from. Update advances every timer once per frame: camera easing, title progress, perpetual zoom
 * steps, credits scrolling and unpause zoom. DrawEverything then clears the screen, draws the
 * void, blocks and overlays, and DrawBlocks reads the state Update left behind. The helpers at the
 * end build integer draw rectangles and clip rectangles that tickets carry and later enable.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class Draw : MonoBehaviour {
    /// <summary>
    /// CameraMode is recomputed by UpdateCameraMode at the start of every camera call and every
    /// Update, so assigning it directly lasts only until the next call.
    /// </summary>
    public static CM CameraMode;
    public static bool cameraMoving = false;
    /// <summary>
    /// AnimT counts seconds into the current move up to AnimLength. DrawBlocks uses
    /// AnimT/AnimLength for the clone-fade timing and the first-half/second-half choice.
    /// </summary>
    public static float AnimT;
    public static float AnimLength = 0.6f;

    /// <summary>
    /// These starting offsets, with the scale starts, drive the perpetual-zoom curve; only
    /// SetCameraOffset in a non-synced mode sets them.
    /// </summary>
    private static float drawOffsetXStart;
    private static float drawOffsetYStart;
    public static bool FlipH = false;
    /// <summary>
    /// While set, Update raises PauseMenu.zoomT and DrawBlocks runs the pause zoom backwards, so
    /// the view grows back to normal.
    /// </summary>
    public static bool cameraUnpause;
    public static bool cameraUnpauseIgnoreOneDelta;
    public static float cameraUnpauseLastY;

    /// <summary>
    /// newCamT goes from 0 at a new move to 1 when settled. DrawBlocks eases the camera from newX,
    /// newY, newXS and newYS toward centre and base scale by it.
    /// </summary>
    public static float newCamT;
    /// <summary>
    /// newX, newY and the new scales are a move's starting offset. The used values are what
    /// DrawBlocks last drew, relative to the base zoom.
    /// </summary>
    private static float newX, newY, usedXS, usedYS, usedX, usedY;

    /// <summary>
    /// ZoomOutAnimT advances with ZoomOutAnimDT, which is itself accelerated by ZoomOutAnimDDT
    /// during the end zoom.
    /// </summary>
    public static float ZoomOutAnimT = 0.0f;
    public static float ZoomOutAnimDT = 0.0f;
    public static float ZoomOutAnimDDT = 0.0f;
    public static Block ZoomOutAnimFocusBlock;
    public static bool PerpetualZoomIn;
    public static int NumZoomOuts;

    public static bool TitleStuck;
    /// <summary>
    /// TitleT goes from 0 to 1 over the title zoom. While TitleStuck is set, Update stops advancing
    /// it.
    /// </summary>
    public static float TitleT;

    public static Draw instance;

    /// <summary>
    /// clamp is the global clip flag for the ticket being drawn. Every ticket loop calls
    /// DisableClamp after each ticket so the flag does not carry over.
    /// </summary>
    static bool clamp = false;

    static GUIStyle textguiStyle;

    [SerializeField]
    Material Mat;

    [Header("Common")]
    [SerializeField] Texture FullWhiteTex;
    [SerializeField] Texture CenterGradientTex;
    [SerializeField] Texture InfParticleTex;
    [SerializeField] Texture InfParticleOutlineTex;
    [SerializeField] Texture[] WallTiles;
    [SerializeField] Texture[] WallTilesFlip;
    [SerializeField] Texture[] WallBig;
    [SerializeField] Texture[] WallBigFlip;
    [SerializeField] Texture ButtonTex;
    [SerializeField] Texture PlayerButtonTex;
    [SerializeField] Texture PlayerButtonOnlyEyesTex;
    [SerializeField] Texture PlayerButtonOnlyEyesSmallTex;
    [SerializeField] Texture PlayerButtonEyeTex;
    [SerializeField] Texture PlayerButtonEyeSmallTex;
    [SerializeField] Texture InfoFloorTex;
    [SerializeField] Texture SmileFloorTex;
    [SerializeField] Texture BreakFloor;
    [SerializeField] Texture EyeOpen;
    [SerializeField] Texture EyeOpenSmall;
    [SerializeField] Texture EyeClosed;
    [SerializeField] Texture EyeClosedSmall;
    [SerializeField] Texture PossessEye;
    [SerializeField] Texture PossessEyeSmall;
    [SerializeField] Texture FrownyMouth;
    [SerializeField] Texture FrownyMouthFlip;
    [SerializeField] Texture FlatMouth;
    [SerializeField] Texture FlatMouthFlip;
    [SerializeField] Texture OpenMouth;
    [SerializeField] Texture OpenMouthFlip;
    [SerializeField] Texture VMouth;
    [SerializeField] Texture VMouthFlip;
    [SerializeField] Texture MehMouth;
    [SerializeField] Texture MehMouthFlip;
    [SerializeField] Texture SmileMouth;
    [SerializeField] Texture SmileMouthFlip;
    [SerializeField] Texture SquareMouth;
    [SerializeField] Texture SquareMouthFlip;
    [SerializeField] Texture Order;
    [SerializeField] Texture Shed;
    [SerializeField] Texture InnerPush;
    [SerializeField] Texture QuickAnimButtonTex;
    [SerializeField] Texture QuickAnimPlayerButtonTex;
    [SerializeField] Texture QuickAnimBlockTex;
    [SerializeField] Texture[] GalleryTex;

    [Header("UI")]
    [SerializeField] Texture TitleTex;
    [SerializeField] Texture TitleShow;

    [SerializeField] Texture BackArrow;
    [SerializeField] Texture UncheckedTex;
    [SerializeField] Texture CheckedTex;
    [SerializeField] Texture UpArrow;
    [SerializeField] Texture DownArrow;
    [SerializeField] Texture LeftArrow;
    [SerializeField] Texture RightArrow;

    [Header("Controls")]
    public ControlIcon[] KeyboardControls;
    public ControlIcon[] XboxControls;
    public ControlIcon[] PSControls;
    public ControlIcon[] SwitchControls;

    [SerializeField] Texture ArrowKeys;
    [SerializeField] Texture WASD;
    [SerializeField] Texture EnterSpace;
    [SerializeField] Texture MouseZoom;
    [SerializeField] Texture Dpad;
    [SerializeField] Texture LeftStick;

    [Header("Fonts")]
    [SerializeField] Font MainFont;
    [SerializeField] Font FixedWidthFont;

    [Header("Shaders")]
    [SerializeField] Material AllBlocksShaderMat;
    [SerializeField] Texture AllBlocksShaderTex;
    [SerializeField] Texture ShowPlayerTex;

    [Header("Mobile")]
    [SerializeField] Texture UndoTex;
    [SerializeField] Texture UndoPressTex;
    [SerializeField] Texture RedoTex;
    [SerializeField] Texture RedoPressTex;
    [SerializeField] Texture ResetTex;
    [SerializeField] Texture ResetPressTex;
    [SerializeField] Texture LeaveTex;
    [SerializeField] Texture LeavePressTex;
    [SerializeField] Texture OkTex;
    [SerializeField] Texture OkPressTex;
    [SerializeField] Texture MoveUpTex;
    [SerializeField] Texture MoveUpPressTex;
    [SerializeField] Texture MoveRightTex;
    [SerializeField] Texture MoveRightPressTex;
    [SerializeField] Texture MoveDownTex;
    [SerializeField] Texture MoveDownPressTex;
    [SerializeField] Texture MoveLeftTex;
    [SerializeField] Texture MoveLeftPressTex;
    static bool recordedResolution = false;

    /// <summary>
    /// Sets the static instance that all static drawing code uses for textures and fonts; nothing
    /// that touches instance may run before this.
    /// </summary>
    public void Init() {
        instance = this;

        InitVoid();
        ShowInit();
    }

    static float showTransitionT = 0.0f;
    public static bool showLeaving;

    static ShowBlock[] showBlocks;
    const int numBlocks = 2077;
    const int cols = 46;
    const int rows = 46;
    static S show;
    static float showT;
    static S lastShow;
    static int showIndex;
    static int shuffleIndex;
    static float fileInLength;
    static float fileInMaxOffset;
    static float fileInMoveLength;
    static bool fileIn;
    static int fileX;
    static int fileY;
    static bool lastFileInWasFast;
    static float oceanIntensity;
    static int titleTexWidth;
    static bool pulseReverse;

    /// <summary>
    /// Priority order: end zoom, then dev shrink, then the zoom levels, then the title on the first
    /// hub visit, then the language animation, then the marked-block level, then quick animation,
    /// and finally the synced default.
    /// </summary>
    public static void UpdateCameraMode() {
        if (World.EndZoom) {
            CameraMode = CM.PerpetualZoomOut;
        }
        else if (Controls.devShrinkScreenDown) {
            CameraMode = CM.Synced;
        }
        else if (World.currentLevelName == "zoom_out_anim" || World.currentLevelName == "zoom_in_anim") {
            CameraMode = CM.PerpetualZoomOut;
        }
        else if (World.InHub() && World.FirstLevelSinceStartup && TitleT < 1.0f) {
            CameraMode = CM.Title;
        }
        else if (World.LanguageStartupAnim) {
            CameraMode = CM.Title;
        }
        else if (World.currentLevelName == "static_focus_block") {
            CameraMode = CM.SpecificBlock;
        }
        else if (Draw.DrawStyle == Draw.DS.QUICK_ANIM) {
            CameraMode = CM.Gradual;
        }
        else {
            CameraMode = CM.Synced;
        }
    }

    /// <summary>
    /// Starts a camera move: the view jumps by the given offset and scale, then eases back to
    /// centre over animLength seconds.
    /// </summary>
    public static void SetCameraOffset(float dX, float dY, float dXScale, float dYScale, float animLength, bool changedFlipH = false) {
        UpdateCameraMode();
        // The title camera ignores all offsets, and the animation timing is left as it is.
        if (CameraMode == CM.Title) return;

        float prevNewCamT = newCamT;

        cameraMoving = true;
        AnimT = 0;
        AnimLength = animLength;

        // With several players and an idle inspect mouse, the timing restarts but the offset is
        // not changed.
        if (World.MultiplePlayers() && World.InspectMouseIdle) {
            return;
        }

        if (CameraMode == CM.Synced || CameraMode == CM.Gradual) {
            if (dXScale != 1.0f || dYScale != 1.0f || dX != 0.0f || dY != 0.0f) {
                newCamT = 0.0f;
                if (changedFlipH) usedX *= -1;
                // The new offset is composed onto the current one: x is divided by the scale
                // before adding the shift, and the scale multiplies. For usedX=0.5, dXScale=2 and
                // dX=0.1, usedX becomes 0.35 and usedXS doubles.
                usedX /= dXScale; usedY /= dYScale; usedX += dX; usedY += dY; usedXS *= dXScale; usedYS *= dYScale;
                newX = usedX; newY = usedY; newXS = usedXS; newYS = usedYS;
                cameraUnpause = false;
                // When skipping is allowed, a move that starts while the previous one is still
                // mid-way is shortened to 0.25 seconds.
                if (Prefs.AllowSkippingAnimation) {
                    if (prevNewCamT != 0.0f && prevNewCamT != 1.0f) AnimLength = 0.25f;
                }
            }
            else {
                if (Prefs.AllowSkippingAnimation) {
                    if (prevNewCamT != 0.0f && prevNewCamT != 1.0f) AnimLength = 0.25f;
                }
            }
        }
        else {
            // Perpetual zoom only stores the starting offset and scale for its curve in
            // DrawBlocks.
            drawOffsetXStart = dX;
            drawOffsetYStart = dY;
            drawOffsetXScaleStart = dXScale;
            drawOffsetYScaleStart = dYScale;
        }
    }

    /// <summary>
    /// The inverse composition of SetCameraOffset is used: x is multiplied by the scale before the
    /// shift and the scale is divided. The camera modes with their own motion are left alone.
    /// </summary>
    public static void QuickAnimCamOff(float dX, float dY, float dXScale, float dYScale) {
        UpdateCameraMode();
        if (CameraMode == CM.Title) return;
        if (CameraMode == CM.PerpetualZoomOut) return;
        if (CameraMode == CM.SpecificBlock) return;

        if (DrawStyle == DS.QUICK_ANIM) {
            // A flipped player mirrors the horizontal shift so it matches the flipped view.
            if (World.FindPlayerBlock().FlipH) {
                dX *= -1;
            }
        }

        usedX *= dXScale; usedY *= dYScale; usedX += dX; usedY += dY; usedXS /= dXScale; usedYS /= dYScale;
        newX = usedX; newY = usedY; newXS = usedXS; newYS = usedYS;
        cameraMoving = true;
        newCamT = 0.0f;
        cameraUnpause = false;
    }

    /// <summary>
    /// Puts the camera back at identity (offset 0, scale 1, settled with newCamT=1). The title,
    /// perpetual-zoom and marked-block modes keep their state.
    /// </summary>
    public static void ResetCameraOffset() {
        UpdateCameraMode();
        if (CameraMode == CM.Title) return;
        if (CameraMode == CM.PerpetualZoomOut) return;
        if (CameraMode == CM.SpecificBlock) return;
        cameraMoving = false;
        cameraUnpause = false;
        drawOffsetXStart = 0.0f;
        drawOffsetYStart = 0.0f;
        drawOffsetXScaleStart = 1.0f;
        drawOffsetYScaleStart = 1.0f;
        newX = 0.0f;
        newY = 0.0f;
        newXS = 1.0f;
        newYS = 1.0f;
        usedX = newX;
        usedY = newY;
        usedXS = newXS;
        usedYS = newYS;
        newCamT = 1.0f;
    }

    /// <summary>
    /// Gives the player's position in its focused level as an offset in level widths from centre,
    /// with a zoom of 8% per cell.
    /// </summary>
    public static void HubCamOffset(out float x, out float y, out float xs, out float ys) {
        Block playerBlock = World.FindPlayerBlock();
        float dX = playerBlock.DrawXOffset;
        float dY = playerBlock.DrawYOffset;

        if (playerBlock.Moving) {
            // During jump and bump animations the draw offset is ignored, so the camera follows
            // the player's grid cell rather than the animation.
            if (playerBlock.Anim == Block.AnimType.JUMP_IN || playerBlock.Anim == Block.AnimType.JUMP_OUT || playerBlock.Anim == Block.AnimType.BUMP || playerBlock.Anim == Block.AnimType.BUMP_HALT) {
                dX = 0;
                dY = 0;
            }
        }

        float w = FocusBlock.SubLevel.width;
        float h = FocusBlock.SubLevel.height;

        // For a 9-wide level with the player at x=2 and no offset, x = -(2-4)/9 ≈ 0.22. The centre
        // column 4 gives 0.
        x = -((playerBlock.xpos + dX - (w - 1) / 2f)) / w;
        y = (playerBlock.ypos - dY - (h - 1) / 2f) / h;
        xs = FocusBlock.SubLevel.width * 0.08f;
        ys = FocusBlock.SubLevel.height * 0.08f;
    }

    public static bool ShouldDrawBlockLines = false;

    public static int Palette = 0;

    public static bool HueShift = false;

    public static bool ZoomBounce;

    public static float hueOffsetT = 0.0f;
    public const float hueOffsetTStart = 8.8f;
    public static float hueOffset = 0.0f;

    public static void UpdateHueShift() {
        if (Controls.devShrinkScreenDown) {
            hueOffsetT = hueOffsetTStart;
        }

        // The hue cycles once every 1/0.06 ≈ 16.7 seconds; dev shrink pins the timer, and
        // screenshots force no shift.
        if (HueShift) hueOffset = ((hueOffsetT * 0.06f)) % 1.0f;
        else hueOffset = 0.0f;
        if (World.ScreenshottingBlocks) {
            hueOffset = 0.0f;
        }
    }

    static Color flashingPortalTUIColor;

    public static float creditsT = 0.0f;

    public static float endZoomRedoHoldT = 0.0f;

    public static bool creditsDownReleased, creditsUpReleased;

    public static string creditsString;
    public static int creditsLines;
    /// <summary>
    /// The credits shrink takes 6 seconds after the game ends and 2 seconds when opened from pause.
    /// </summary>
    public const float shrinkDurationCredits = 6f;
    public const float shrinkDurationCreditsPause = 2f;
    public const float galleryOffset = 2.25f;

    /// <summary>
    /// Must run once per frame before DrawEverything, since it refreshes the screen size and every
    /// animation timer the drawing code reads.
    /// </summary>
    public static void Update(bool updateCamera) {
        screenWidth = Screen.width;
        screenHeight = Screen.height;

        tuiAnimT += Time.deltaTime;
        if (Controls.devShrinkScreenDown) tuiAnimT = 0.0f;

        hueOffsetT += Time.deltaTime;
        UpdateHueShift();

        UpdateVoid();

        ShowUpdate();

        portalFlashT += Time.deltaTime;
        float quadOsc = Util.QuadOscillate(portalFlashT * 0.5f);
        float f = 0.5f;
        portalFlashColor = new Color(f, f, f);
        quadOsc = Util.QuadOscillate(portalFlashT * 0.5f);
        // The portal border alpha swings between 0 and 0.5 on a two-second oscillation clock.
        float portalBorderAlpha = Mathf.Lerp(0.0f, 0.5f, quadOsc);
        portalBorderColor = new Color(1, 1, 1, portalBorderAlpha);

        // Up and down must be released once before they speed up the credits, so a key still held
        // from earlier has no effect.
        if (!Controls.up) creditsUpReleased = true;
        if (!Controls.down) creditsDownReleased = true;

        // Holding back runs the credits backwards at seven times speed; rewinding past the start
        // from pause returns to the pause menu.
        if (World.State == World.WS.Credits) {
            if (Controls.undo || (Controls.up && creditsUpReleased)) {
                creditsT -= Time.deltaTime * 7;
                if (creditsT < 0) {
                    creditsT = 0;
                    if (World.CreditsFromPause) World.State = World.WS.Paused;
                }
            }
            else if (Controls.redo || (Controls.down && creditsDownReleased) || TestLocalization.active) {
                creditsT += Time.deltaTime * 7;
            }
            else creditsT += Time.deltaTime;
        }

        UpdateCameraMode();

        // With updateCamera false, only the timers above advance; the camera, title and zoom state
        // stay frozen.
        if (!updateCamera) return;
        if (CameraMode == CM.PerpetualZoomOut) {
            bool reassignZoomOutFocusBlock = false;
            // Holding redo in the end zoom skips ahead at five times speed. On the first end zoom
            // it must be held for five seconds first.
            if (World.EndZoom && Controls.redo && (!World.FirstEndZoom || endZoomRedoHoldT >= 5f)) {
                ZoomOutAnimT += Time.deltaTime * 5.0f;
                ZoomOutAnimDDT = 0.15f;
                ZoomOutAnimDT = 1;
            }
            else if (World.EndZoom) {
                // The zoom speed accelerates: DDT grows by 0.04 per second to a cap of 0.15,
                // reached after 3.75 seconds, and DT grows by DDT up to 1.
                ZoomOutAnimDDT += Time.deltaTime * 0.04f;
                if (ZoomOutAnimDDT > 0.15f) ZoomOutAnimDDT = 0.15f;
                ZoomOutAnimDT += Time.deltaTime * ZoomOutAnimDDT;
                if (ZoomOutAnimDT > 1.0f) ZoomOutAnimDT = 1.0f;
                ZoomOutAnimT += Time.deltaTime * ZoomOutAnimDT;

                if (Controls.redo) endZoomRedoHoldT += Time.deltaTime;
                else endZoomRedoHoldT = 0;
            }
            else {
                ZoomOutAnimT += Time.deltaTime;
            }

            float ZoomOutTransitionTime = 11f;
            if (World.EndZoom) ZoomOutTransitionTime = 3.25f;
            // A finished step wraps ZoomOutAnimT back by one step length and moves the focus out a
            // level; it waits while any block is moving.
            if (ZoomOutAnimT > ZoomOutTransitionTime && !World.AnyBlockMoving) {
                ZoomOutAnimT -= ZoomOutTransitionTime;
                reassignZoomOutFocusBlock = true;
            }
            if (reassignZoomOutFocusBlock) PerpetualZoomOutPickNewBlock();
        }
        else if (CameraMode == CM.Title) {
            // The title zoom takes 5 seconds on an empty save and 2.5 seconds otherwise.
            if (!TitleStuck) {
                if (SaveFile.IsEmpty(SaveFile.Current)) {
                    TitleT += Time.deltaTime * 0.2f;
                }
                else {
                    TitleT += Time.deltaTime * 0.4f;
                }
                if (TitleT > 1) TitleT = 1;
            }
        }
        else {
            if (cameraMoving) {
                AnimT += Time.deltaTime;
                if (AnimT >= AnimLength) {
                    cameraMoving = false;
                    AnimT = AnimLength;
                }
            }
        }


        // Synced mode settles over the current AnimLength; gradual mode always takes three
        // seconds.
        if (CameraMode == CM.Synced) {
            newCamT += Time.deltaTime / AnimLength;
        }
        else if (CameraMode == CM.Gradual) {
            newCamT += Time.deltaTime / 3f;
        }
        if (newCamT > 1.0f) newCamT = 1;

        // Quick animation makes the offset decay toward centre and scale 1 by 1.65*deltaTime each
        // frame, except while paused.
        if (DrawStyle == DS.QUICK_ANIM) {
            if (World.State != World.WS.Paused) {
                newXS = 1f / Mathf.Lerp(1f / newXS, 1, 1.65f * Time.deltaTime);
                newYS = 1f / Mathf.Lerp(1f / newYS, 1, 1.65f * Time.deltaTime);
                newX = Mathf.Lerp(newX, 0.00f, 1.65f * Time.deltaTime);
                newY = Mathf.Lerp(newY, 0.00f, 1.65f * Time.deltaTime);
            }
        }

        if (cameraUnpause) {
            // The first frame after unpausing is skipped. After that zoomT rises at 2 per second,
            // so the zoom back takes half a second.
            if (cameraUnpauseIgnoreOneDelta) {
                cameraUnpauseIgnoreOneDelta = false;
                return;
            }

            PauseMenu.zoomT += Time.deltaTime * 2f;
            if (PauseMenu.zoomT >= 1f) {
                PauseMenu.zoomT = 1f;
            }
        }
    }

    /// <summary>
    /// Moves the perpetual-zoom focus to the exit block of the level containing it and flips the
    /// view if that block is flipped. When it cannot go further during the end zoom, it starts the
    /// credits instead.
    /// </summary>
    public static void PerpetualZoomOutPickNewBlock() {
        Block block = ZoomOutAnimFocusBlock;
        // A block with no outer level, or with SpecialEffect 6, ends the climb.
        if (block.OuterLevel != null && block.SpecialEffect != 6) {
            Block outerBlock = block.OuterLevel.GetExitBlock();
            ZoomOutAnimFocusBlock = outerBlock;
            if (PerpetualZoomIn) {
                World.DoInspectZoomIn(outerBlock);
            }
            else {
                World.DoInspectZoomOut(block, outerBlock);
            }

            if (block.FlipH) FlipH = !FlipH;

            NumZoomOuts++;
        }
        else {
            if (World.EndZoom) {
                World.EndZoom = false;
                World.State = World.WS.Credits;
                creditsT = 0;
                World.CreditsFromPause = false;
                ConstructCreditsString();
                if (DrawStyle == DS.QUICK_ANIM) DrawStyle = DS.NORMAL;
                // The save is written only when the unlock flag actually changes.
                if (!SaveFile.Current.NexusUnlocked) {
                    SaveFile.Current.NexusUnlocked = true;
                    SaveFile.Save();
                }
                Achievements.Achieve("ACH_GAME_CLEAR");
            }
        }
    }

    public static int screenMin;

    public static bool CameraMovedThisTurn;
    static float portalFlashT;
    public static Block FocusBlock;
    public static Block MultiplePlayerFocusBlock;
    public static Block MultiplePlayerFocusBlockForScreenshot;
    static float minDrawSize;
    static float minDrawSizeParticles;
    static int maxDepthMovingBlocks;
    static int numLevelsUp;
    static int numDrawBlockCalls;
    static int numDrawTextureCalls;
    static int numPortalTexLoaded;
    public static bool infEnterVoidBandaid;
    public static bool hubBorderThicknessHack;
    public static bool infPossessableHack;
    public static bool receptionPerformanceHack;
    /// <summary>
    /// These fractions are the share of the shorter screen side a focus block fills.
    /// </summary>
    public const float focusFractSmall = 0.42f;
    public const float focusFractHub = 0.92f;
    /// <summary>
    /// The clone fade and the break fade both rise to full, hold through a short middle gap and
    /// fall back; DrawBlocks uses the end and start points as breakpoints.
    /// </summary>
    const float startFadeOut = 0f;
    const float endFadeOut = 0.45f;
    const float startFadeIn = 0.55f;
    const float endFadeIn = 1f;
    const float startFadeOutBreak = 0f;
    const float endFadeOutBreak = 0.48f;
    const float startFadeInBreak = 0.52f;
    const float endFadeInBreak = 1f;
    /// <summary>
    /// The focus block's rectangle from the last DrawBlocks call; some camera branches only set it
    /// on certain frames and keep the old value otherwise.
    /// </summary>
    public static double blockXLast;
    public static double blockYLast;
    public static double blockWLast;
    public static double blockHLast;
    static List<Level> tuiLevels;
    public static float tuiAnimT;

    /// <summary>
    /// Draws one frame in layers: black clear, void, blocks, pause menu, fade overlays, buttons,
    /// then debug and status text. Later layers cover earlier ones.
    /// </summary>
    public static void DrawEverything() {
        screenWidth = UnityEngine.Screen.width;
        screenHeight = UnityEngine.Screen.height;

        if (World.State == World.WS.Initializing) return;

        if (textguiStyle == null) {
            textguiStyle = new GUIStyle(GUI.skin.GetStyle("Label")) {
                font = instance.MainFont,
                fontSize = 20,
                fontStyle = FontStyle.Bold
            };
        }

        SetDrawRect(0, 0, screenWidth, screenHeight);
        DrawTexture(instance.FullWhiteTex, blackColor);

        bool inLanguageStartup = World.State == World.WS.Paused && PauseMenu.Menu == PauseMenu.M.LanguageStartup;
        // The void background is skipped during the late break transition, in grid and text
        // styles, in break and show menus, in dev shrink and under the reception performance flag
        // unless on the title.
        if (!(World.State == World.WS.Break && Break.transitionT > 0.5f)) {
            if ((DrawStyle == DS.NORMAL || DrawStyle == DS.QUICK_ANIM || !UseGridOrTUIDrawStyle())) {
                if (!PauseMenu.InBreakMenu() && !PauseMenu.InShowMenu() && !Controls.devShrinkScreenDown) {
                    if (!receptionPerformanceHack || CameraMode == CM.Title) {
                        DrawVoid();
                    }
                }
            }
        }

        DrawBlocks();

        if (World.State == World.WS.Paused) {
            DrawPauseMenu();

            if (!inLanguageStartup) {
                if (CameraMode != CM.Title || SaveFile.Current.LevelWon.Count > 0) {
                    if (World.currentLevelName != "custom_level") {
                        DrawNumWon();
                    }
                }
            }
        }

        // The start-up fade starts at 0.55 alpha and falls to 0 over initFadeLength. A quit fade
        // or post-credits fade, when active, overwrites it.
        float postInitAlpha = 0.0f;
        if (World.PostInitializingT < World.initFadeLength) {
            postInitAlpha = (1.0f - (World.PostInitializingT / World.initFadeLength)) / 2.0f * 1.1f;
        }
        if (World.QuitFadeOut) {
            postInitAlpha = (World.QuitFadeOutT / World.QuitFadeOutLength) / 2.0f;
        }
        if (World.PostCreditsFadeT > 0) {
            postInitAlpha = World.PostCreditsFadeT / 2f;
        }
        if (postInitAlpha > 0.0f) {
            Color col = blackColor;
            col.a = postInitAlpha;
            SetDrawRect(0, 0, screenWidth, screenHeight);
            DrawTexture(instance.FullWhiteTex, col);
        }

        DrawButtons();

        if (DebugDraw) {
            // The frame rate shown is the reciprocal of Unity's smoothed frame time.
            int fps = (int)(1.0f / Time.smoothDeltaTime);
            SetDrawRect(10, 10, screenWidth, screenHeight);
            DrawText("fps: " + fps.ToString(), Color.white, TextAnchor.UpperLeft, 20, SquareFont.Main);
            SetDrawRect(10, 50, screenWidth, screenHeight);
            DrawText("draw texture calls: " + numDrawTextureCalls.ToString(), Color.white, TextAnchor.UpperLeft, 20, SquareFont.Main);
        }

        if (World.WalkingLevels) {
            int index = System.Array.IndexOf(Hub.puzzleNamesForWalking, World.currentLevelName);
            string text = index.ToString() + "/" + Hub.puzzleNamesForWalking.Length.ToString();
            GUI.Label(new Rect(screenWidth - 100, 0, 100, 200), text);
        }

        if (TestLocalization.active) {
            string unused = "";
            string testModeText = string.Format("Language: {0} ({1}/{2})\nTest Index: {3}/{4}\n\nStrings used: {5}/{6}\n\nLocalization Test Mode\nN: next\nP: previous\nHold Shift+N Shift+P: Rapid movement\nC: Change language\nT: Return to start\nL+C: exit localization test mode\n\nUnused strings:\n{7}",
            Prefs.Language, TestLocalization.curLangIndex + 1,
            Localization.Languages.Count,
            TestLocalization.index, TestLocalization.maxIndex,
            Localization.TestUsed.Count,
            Localization.Languages["EN"].Count,
            unused);
            GUI.Label(new Rect(20, 10, 300, screenHeight), testModeText);
        }

        if (World.ShowMode) {
            float remain = World.ShowModeIdleCutoff - World.ShowModeIdleTime;
            if (remain <= World.ShowModeIdleWarning) {
                int size = (int)(Mathf.Min(screenWidth, screenHeight) * 0.05f);
                SetDrawRect(0, 0, screenWidth, screenHeight);
                Draw.DrawText("Idle demo reset in " + Mathf.Ceil(remain).ToString(), Color.white, TextAnchor.LowerCenter, size, SquareFont.Main);
            }
        }

        // The language name is drawn only on the very first rendered frame, below the bottom edge
        // of the screen.
        if (!World.RenderedFirstFrame) {
            SetDrawRect(0, screenHeight, screenWidth, screenHeight);
            int cornerTextSize = (int)(screenHeight * 0.05f);
            DrawText(LanguageSettingName(), Color.white, TextAnchor.MiddleCenter, cornerTextSize, SquareFont.Main);
        }
        World.RenderedFirstFrame = true;
        // RenderedFrame2 becomes true only on the second and later calls, because RenderedFrame is
        // set after it is checked.
        if (World.RenderedFrame) World.RenderedFrame2 = true;
        World.RenderedFrame = true;
    }

    static bool iii;

    /// <summary>
    /// Grid and text styles apply only while playing or paused, never during the end zoom or block
    /// screenshots.
    /// </summary>
    static bool UseGridOrTUIDrawStyle() {
        return (World.State == World.WS.Playing || World.State == World.WS.Paused) && !World.EndZoom && !World.ScreenshottingBlocks;
    }

    /// <summary>
    /// The width is the difference of the truncated edges rather than the truncated width, so
    /// touching rectangles share edges without gaps. For x=10.6 and width 5.6, the width is 16-10 =
    /// 6 instead of 5.
    /// </summary>
    static void SetDrawRect(double x, double y, double width, double height) {
        Draw.drawRect.Set((int)x, (int)y, (int)(x + width) - (int)x, (int)(y + height) - (int)y);
    }

    static void SetDrawRectBounds(double x, double y, double x2, double y2) {
        SetDrawRect(Util.MinDouble(x, x2), Util.MinDouble(y, y2), Util.AbsDouble(x2 - x), Util.AbsDouble(y2 - y));
    }

    /// <summary>
    /// Uses centre coordinates: true when the rectangle overlaps the screen by any amount.
    /// </summary>
    static bool RectOnScreen(double xCenter, double yCenter, double width, double height) {
        return xCenter - width * 0.5f < screenWidth && xCenter + width * 0.5f > 0 && yCenter - height * 0.5f < screenHeight && yCenter + height * 0.5f > 0;
    }

    static bool DrawRectOnScreen() {
        return drawRect.xMin < screenWidth && drawRect.xMax > 0 && drawRect.yMin < screenHeight && drawRect.yMax > 0;
    }

    /// <summary>
    /// The clip edges are floored separately, so the clip rectangle lines up with the integer edges
    /// SetDrawRect produces.
    /// </summary>
    static void EnableClamp(double x, double y, double width, double height) {
        clamp = true;
        {
            clampRect.x = Mathf.Floor((float)x);
            clampRect.y = Mathf.Floor((float)y);
            clampRect.xMax = Mathf.Floor((float)(x + width));
            clampRect.yMax = Mathf.Floor((float)(y + height));
        }
    }

    static void EnableTicketClamp(DrawTicket ticket) {
        if (ticket.clamp) EnableClamp(ticket.clampX, ticket.clampY, ticket.clampWidth, ticket.clampHeight);
        else DisableClamp();
    }

    /// <summary>
    /// When a clip is already active, it shrinks to the intersection with the new rectangle, so
    /// nested content never draws outside any parent clip.
    /// </summary>
    static void EnableClampAndStack(double x, double y, double width, double height) {
        if (clamp) {
            clampRect.xMin = Mathf.Max(clampRect.xMin, (float)x);
            clampRect.yMin = Mathf.Max(clampRect.yMin, (float)y);
            clampRect.xMax = Mathf.Min(clampRect.xMax, (float)x + (float)width);
            clampRect.yMax = Mathf.Min(clampRect.yMax, (float)y + (float)height);
        }
        else {
            EnableClamp(x, y, width, height);
        }
    }

    static void EnableClampAndStackTicket(DrawTicket ticket) {
        if (ticket.clamp) EnableClampAndStack(ticket.clampX, ticket.clampY, ticket.clampWidth, ticket.clampHeight);
    }

    static void DisableClamp() {
        clamp = false;
    }

    /// <summary>
    /// Tickets store the clip as a top-left corner and size, converted here from the centre
    /// coordinates tickets use for position.
    /// </summary>
    static void ClampTicket(ref DrawTicket ticket, double centerX, double centerY, double width, double height) {
        ticket.clamp = true;
        ticket.clampX = centerX - width / 2;
        ticket.clampY = centerY - height / 2;
        ticket.clampWidth = width;
        ticket.clampHeight = height;
    }

    static void ClampTicketSelfBounds(ref DrawTicket ticket) {
        ClampTicket(ref ticket, ticket.x, ticket.y, ticket.width, ticket.height);
    }

    /// <summary>
    /// Narrows an existing ticket clip to its intersection with the new centred rectangle, or sets
    /// it fresh when the ticket has none.
    /// </summary>
    static void StackClampTicket(ref DrawTicket ticket, double centerX, double centerY, double width, double height) {
        if (ticket.clamp) {
            double curXMax = ticket.clampX + ticket.clampWidth;
            double curYMax = ticket.clampY + ticket.clampHeight;
            double newXMax = centerX + width / 2;
            double newYMax = centerY + height / 2;
            ticket.clampX = Util.MaxDouble(ticket.clampX, centerX - width / 2);
            ticket.clampY = Util.MaxDouble(ticket.clampY, centerY - height / 2);
            ticket.clampWidth = Util.MinDouble(curXMax, newXMax) - ticket.clampX;
            ticket.clampHeight = Util.MinDouble(curYMax, newYMax) - ticket.clampY;
        }
        else {
            ClampTicket(ref ticket, centerX, centerY, width, height);
        }
    }
}
