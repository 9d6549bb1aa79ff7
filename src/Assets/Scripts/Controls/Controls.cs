/*
 * Collects player input once per frame into static flags that other game code reads. Init must run
 * first: it caches the "Rebindable" and "Nonrebindable" action maps and their actions. Update then
 * merges both maps, a joystick snapped to four directions, the mouse, on-screen touch buttons and
 * swipes into the same held and pressed booleans, and every later source can only turn a flag on.
 * Rebinding runs as a single interactive operation held in rebindOp and rebindIA; when it
 * completes, a clash with another action is swapped, an override equal to the default is dropped,
 * and prefs are saved. WriteRebinds and ReadRebind persist overrides as lines of binding id and
 * override path.
 */
using System.Linq;
using System;
using UnityEngine;
using FMODUnity;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
public class Controls
{
    /// <summary>
    /// Read later for the current control scheme (StartRebind, ControlIcon) and for the first
    /// paired device (ControlIcon).
    /// </summary>
    public static PlayerInput pi;
    private static InputActionAsset iaa;
    /// <summary>
    /// Only actions in this map are checked for duplicate keys, reset by the unbind methods and
    /// written or read as saved overrides.
    /// </summary>
    public static InputActionMap rebindable;
    public static InputActionMap nonrebindable;

    //InputActions
    static InputAction upR;
    static InputAction downR;
    static InputAction leftR;
    static InputAction rightR;
    static InputAction undoR;
    static InputAction redoR;
    static InputAction restartR;

    // Nonrebindable InputActions
    static InputAction upN;
    static InputAction downN;
    static InputAction leftN;
    static InputAction rightN;
    static InputAction undoN;
    static InputAction stickN;
    static InputAction pauseN;
    static InputAction submitN;
    static InputAction cancelN;
    static InputAction unbindN;

    /// <summary>
    /// Non-null while an interactive rebind is running; StartRebind refuses to start another until
    /// EndRebind disposes it and sets it back to null.
    /// </summary>
    public static InputActionRebindingExtensions.RebindingOperation rebindOp;
    public static InputAction rebindIA;
    public static bool rebindingIgnoreMenuControls = false;

    /// <summary>
    /// Each plain flag is true on every frame its input is held; each Pressed flag is true only on
    /// the frame the action triggered. Update overwrites all of them each frame.
    /// </summary>
    public static bool up;
    public static bool upPressed;
    public static bool down;
    public static bool downPressed;
    public static bool left;
    public static bool leftPressed;
    public static bool right;
    public static bool rightPressed;
    public static bool undo;
    public static bool undoPressed;
    public static bool redo;
    public static bool redoPressed;
    public static bool restart;
    public static bool restartPressed;
    public static bool escape;
    public static bool escapePressed;
    public static bool confirm;
    public static bool confirmPressed;
    public static bool cancel;
    public static bool cancelPressed;
    public static bool unbind;
    public static bool unbindPressed;
    public static string zoomInControl = "Left click | Scroll wheel";

    // Mouse
    public static float mouseX;
    public static float mouseY;
    public static bool lmbPressed;
    public static bool lmb;
    public static bool lmbReleased;
    public static bool rmbPressed;
    public static bool rmb;
    public static bool rmbReleased;
    public static float scrollY;
    //Saved last frame values
    static float mouseXLast;
    static float mouseYLast;

    // Touch screen
    static UnityEngine.Vector2 touchOrigin;
    /// <summary>
    /// Swipe direction as -1, 0 or 1 on each axis; it persists across frames so a held swipe keeps
    /// its direction until a new press resets it.
    /// </summary>
    static int swipeDX = 0;
    static int swipeDY = 0;
    /// <summary>
    /// Index of the touch button the current press began on, or -1; leftButtonTouching turns true
    /// once the pointer drags off that button and stays true until the next press.
    /// </summary>
    static int buttonTouching = -1;
    static bool leftButtonTouching = false;

    // Debug Controls
    public static bool devShrinkScreenDown;
    public static bool devScreenshotPressed;
    public static bool devTitleSuppressEnter;
    public static bool devAchShrink;
    public static bool devAchFocus;
    public static int devAchFocusX;
    public static int devAchFocusY;

    // TMPro sprites
    public static string UpNRDisplayString;
    public static string DownNRDisplayString;
    public static string LeftNRDisplayString;
    public static string RightNRDisplayString;
    public static string UndoNRDisplayString;

    /// <summary>
    /// Every other method reads the asset and actions cached here, so this has to run before the
    /// first Update, rebind or display call.
    /// </summary>
    public static void Init(PlayerInput p)
    {
        pi = p;
        iaa = pi.actions;
        iaa.Enable();
        rebindable = iaa.FindActionMap("Rebindable");
        nonrebindable = iaa.FindActionMap("Nonrebindable");
        upR = rebindable.FindAction("Up");
        downR = rebindable.FindAction("Down");
        leftR = rebindable.FindAction("Left");
        rightR = rebindable.FindAction("Right");
        undoR = rebindable.FindAction("Undo");
        redoR = rebindable.FindAction("Redo");
        restartR = rebindable.FindAction("Restart");
        upN = nonrebindable.FindAction("UpNR");
        downN = nonrebindable.FindAction("DownNR");
        leftN = nonrebindable.FindAction("LeftNR");
        rightN = nonrebindable.FindAction("RightNR");
        undoN = nonrebindable.FindAction("UndoNR");
        stickN = nonrebindable.FindAction("Stick");
        pauseN = nonrebindable.FindAction("Pause");
        submitN = nonrebindable.FindAction("Submit");
        cancelN = nonrebindable.FindAction("Cancel");
        unbindN = nonrebindable.FindAction("Unbind");

        // Computed once here from the Keyboard&Mouse binding of each nonrebindable direction and
        // undo action, so later override changes do not refresh them.
        UpNRDisplayString = BindingDisplay("UpNR", "Keyboard&Mouse");
        DownNRDisplayString = BindingDisplay("DownNR", "Keyboard&Mouse");
        LeftNRDisplayString = BindingDisplay("LeftNR", "Keyboard&Mouse");
        RightNRDisplayString = BindingDisplay("RightNR", "Keyboard&Mouse");
        UndoNRDisplayString = BindingDisplay("UndoNR", "Keyboard&Mouse");
    }

    public static void Update()
    {
        // Save past frame values so that we can detect a keypress and whether it was pressed or held
        bool upPrevious = up;
        bool downPrevious = down;
        bool leftPrevious = left;
        bool rightPrevious = right;
        // Rebindable
        up = ReadValue(upR) || ReadValue(upN);
        upPressed = upR.triggered || upN.triggered;
        down = ReadValue(downR) || ReadValue(downN);
        downPressed = downR.triggered || downN.triggered;
        left = ReadValue(leftR) || ReadValue(leftN);
        leftPressed = leftR.triggered || leftN.triggered;
        right = ReadValue(rightR) || ReadValue(rightN);
        rightPressed = rightR.triggered || rightN.triggered;
        undo = ReadValue(undoR) || ReadValue(undoN);
        undoPressed = undoR.triggered || undoN.triggered;
        redo = ReadValue(redoR);
        redoPressed = redoR.triggered;
        restart = ReadValue(restartR);
        restartPressed = restartR.triggered;
        // Nonrebindable
        escape = ReadValue(pauseN);
        escapePressed = pauseN.triggered;
        confirm = ReadValue(submitN);
        confirmPressed = submitN.triggered;
        cancel = ReadValue(cancelN);
        cancelPressed = cancelN.triggered;
        unbind = ReadValue(unbindN);
        unbindPressed = unbindN.triggered;
        // Arrow key emulation with joystick
        Vector2 joystick = stickN.ReadValue<Vector2>();
        float joystickX = joystick.x;
        float joystickY = joystick.y;
        if (joystickX != 0 || joystickY != 0)
        {
            // SignedAngle from the stick to the right vector gives 0 for right, -90 for up and 90
            // for down. The next line snaps to the nearest multiple of 90; for example stick (0.3,
            // 0.9) gives about -71.6, and floor((-71.6+45)/90) = -1 gives -90, which becomes 270,
            // i.e. up. Exactly 45 degrees off an axis goes to the next multiple: -45 yields 0,
            // i.e. right.
            float ang = Vector2.SignedAngle(new Vector2(joystickX, joystickY), Vector2.right);
            ang = (float)Math.Floor((ang + 45.0f) / 90.0f) * 90.0f;
            if (ang < 0) ang += 360;
            if (ang == 0)
            {
                // Pressed is raised only when the direction was not held last frame, so holding
                // the stick acts as one key press instead of repeating each frame.
                if (!rightPrevious) rightPressed = true;
                right = true;
            }
            else if (ang == 90)
            {
                if (!downPrevious) downPressed = true;
                down = true;
            }
            else if (ang == 180)
            {
                if (!leftPrevious) leftPressed = true;
                left = true;
            }
            else if (ang == 270)
            {
                if (!upPrevious) upPressed = true;
                up = true;
            }
        }
        // Mouse
        mouseX = Mouse.current.position.x.ReadValue();
        mouseY = Mouse.current.position.y.ReadValue();
        // A click while the application is unfocused does not count as a press, so the click that
        // focuses the window is ignored.
        lmbPressed = Mouse.current.leftButton.wasPressedThisFrame && UnityEngine.Application.isFocused;
        lmb = Mouse.current.leftButton.isPressed;
        lmbReleased = Mouse.current.leftButton.wasReleasedThisFrame;
        rmbPressed = Mouse.current.rightButton.wasPressedThisFrame;
        rmb = Mouse.current.rightButton.isPressed;
        rmbReleased = Mouse.current.rightButton.wasReleasedThisFrame;
        scrollY = Mouse.current.scroll.y.ReadValue();
        
        // Hide Cursor
        bool anyInput = up || down || left || right || undo || redo || restart || escape || confirm || cancel || unbind;
        if (anyInput && mouseX >= 0 && mouseX <= Draw.screenWidth && mouseY >= 0 && mouseY <= Draw.screenHeight)
        {
            UnityEngine.Cursor.visible = false;
            World.InspectMouseIdle = true; // Keyboard movement makes the cursor go idle while inspecting
        }
        if (mouseX != mouseXLast || mouseY != mouseYLast || lmb || rmb) // This counts as jiggling the mouse
        {
            UnityEngine.Cursor.visible = true;
            World.InspectMouseIdle = false;
        }
        mouseXLast = mouseX;
        mouseYLast = mouseY;

        // Runs after the keyboard, stick and mouse reads because it uses mouseX, mouseY, lmb and
        // lmbPressed and ORs touch results into the flags set above.
        UpdateButtons();

        //Debug controls
        if (World.DebugKeysEnabled)
        {
            devShrinkScreenDown = Keyboard.current.digit1Key.isPressed || World.Screenshotting || World.ScreenshottingBlocks;
            devScreenshotPressed = Keyboard.current.digit2Key.wasPressedThisFrame;
            devAchFocus = Keyboard.current.digit4Key.isPressed;
            devAchShrink = Keyboard.current.digit3Key.isPressed || devAchFocus;
            // On the first frame key 4 is down, the focus cell is clamped into the player's outer
            // level; in a level 5 wide, an X of 7 becomes 4.
            if (Keyboard.current.digit4Key.wasPressedThisFrame)
            {
                
                Level l = World.FindPlayerBlock().OuterLevel;
                devAchFocusX = Util.ClampInt(devAchFocusX, 0, l.width - 1);
                devAchFocusY = Util.ClampInt(devAchFocusY, 0, l.height - 1);
            }
        }
    }

    private static bool ReadValue(InputAction ia) => ia.ReadValue<float>() != 0; // Returns true if the button is held for AT LEAST 1 frame

    /// <summary>
    /// An empty group returns the display string for all of the action's bindings; otherwise only
    /// the first binding in that group is shown.
    /// </summary>
    public static string BindingDisplay(string actionName, string groupName = "")
    {
        if (groupName == "")
        {
            InputAction ia = iaa.FindAction(actionName);
            return ia.GetBindingDisplayString();
        }
        else
        {
            InputAction action = iaa.FindAction(actionName);
            int bindingIndex = action.GetBindingIndex(InputBinding.MaskByGroup(groupName));
            return action.bindings[bindingIndex].ToDisplayString();
        }
    }

    /// <summary>
    /// A rebind request for a group other than the current control scheme is silently ignored.
    /// </summary>
    public static void StartRebind(string actionName, string groupName)
    {
        if (rebindOp != null)
        {
            Debug.LogWarning("Attempted to start rebind while one was already ongoing");
            return;
        }
        if (groupName != pi.currentControlScheme) return;
        rebindIA = iaa.FindAction(actionName);
        // The action stays disabled for the whole rebind, so the key being captured does not also
        // fire it; EndRebind enables it again.
        rebindIA.Disable();
        int bindingIndex = rebindIA.GetBindingIndex(InputBinding.MaskByGroup(groupName));
        // Saved before the rebind so that the key this action had can be handed to whichever other
        // action already owns the newly chosen key.
        string prevEffectivePath = rebindIA.bindings[bindingIndex].effectivePath;
        rebindingIgnoreMenuControls = true;
        // Only controls of the group's device type can be captured, and each excluded path can
        // never become a binding.
        rebindOp = rebindIA.PerformInteractiveRebinding(bindingIndex)
            .WithControlsHavingToMatchPath(groupName == "Gamepad"? "<Gamepad>": "<Keyboard>")
            .WithControlsExcluding("<Keyboard>/upArrow")
            .WithControlsExcluding("<Keyboard>/downArrow")
            .WithControlsExcluding("<Keyboard>/leftArrow")
            .WithControlsExcluding("<Keyboard>/rightArrow")
            .WithControlsExcluding("<Keyboard>/anyKey")
            .WithControlsExcluding("<Keyboard>/backspace")
            .WithControlsExcluding("<Keyboard>/#(7)")
            .WithControlsExcluding("<Keyboard>/#(8)")
            .WithControlsExcluding("<Keyboard>/#(9)")
            .WithControlsExcluding("<Gamepad>/leftStick")
            .WithControlsExcluding("<Gamepad>/rightStick")
            .WithControlsExcluding("<Gamepad>/start")
            .OnCancel(operation =>
            {
                // Cancelling restores the action and clears the pause menu counter but saves
                // nothing, so the binding stays as it was.
                EndRebind();
                PauseMenu.rebindIgnoreCancel = 0;
                FMODSquare.PlayMenuSelect();
            })
            .OnComplete(operation =>
            {
                // Swapping has to compare the new path before a default-equal override is removed,
                // and saving comes last so the file contains both changes.
                SwapIfDuplicate(rebindIA, groupName, prevEffectivePath);
                RemoveOverrideIfSame(rebindIA, groupName);
                EndRebind();
                Prefs.Save();
                PauseMenu.rebindIgnoreCancel = 0;
                FMODSquare.PlayMenuSelect();
            });
        // The four direction actions additionally refuse enter, space and R. These calls configure
        // the same operation object before it is started.
        if (actionName == "Up" || actionName == "Down" || actionName == "Left" || actionName == "Right")
        {
            rebindOp.WithControlsExcluding("<Keyboard>/enter")
            .WithControlsExcluding("<Keyboard>/space")
            .WithControlsExcluding("<Keyboard>/R");
            
        }
        // The cancel control differs by group: start on a gamepad, escape on a keyboard, both of
        // which are excluded as bindings above.
        if (groupName == "Gamepad")
        {
            rebindOp.WithCancelingThrough("<Gamepad>/start");
        }
        else
        {
            rebindOp.WithCancelingThrough("<Keyboard>/escape");
        }
        rebindOp.Start();
    }
    /// <summary>
    /// Finds the first other rebindable action whose binding in this group has the same effective
    /// path and overrides it with the old path, then stops. For example, if Undo moves from key A
    /// to key B while Redo is on B, Redo becomes A. When no other action matches, nothing changes.
    /// </summary>
    public static void SwapIfDuplicate(InputAction modifiedIA, string groupName, string prevEffectivePath)
    {
        int bindingIndex = modifiedIA.GetBindingIndex(InputBinding.MaskByGroup(groupName));
        InputBinding modifiedBinding = modifiedIA.bindings[bindingIndex];
        foreach (InputAction ia in rebindable.actions)
        {
            // Skipped by name so that the modified action is never compared with itself.
            if (ia.name == modifiedIA.name) continue;
            int i = ia.GetBindingIndex(InputBinding.MaskByGroup(groupName));
            if (ia.bindings[i].effectivePath == modifiedBinding.effectivePath)
            {
                ia.ApplyBindingOverride(i, prevEffectivePath);
                return;
            }
        }
    }
    /// <summary>
    /// When an override equals the default path it is removed, so the binding counts as default and
    /// WriteRebinds does not save it.
    /// </summary>
    public static void RemoveOverrideIfSame(InputAction modifiedIA, string groupName)
    {
        int bindingIndex = modifiedIA.GetBindingIndex(InputBinding.MaskByGroup(groupName));
        InputBinding modifiedBinding = modifiedIA.bindings[bindingIndex];
        if (modifiedBinding.overridePath == modifiedBinding.path)
            modifiedIA.RemoveBindingOverride(bindingIndex);
    }
    /// <summary>
    /// Expects rebindIA and rebindOp to be set; it re-enables the action disabled by StartRebind
    /// and clears both fields so a new rebind can start.
    /// </summary>
    internal static void EndRebind()
    {
        rebindIA.Enable();
        rebindIA = null;
        rebindOp.Dispose();
        rebindOp = null;
    }
    /// <summary>
    /// Unbinding here restores the group's default key instead of leaving the action without a key.
    /// An action that already sits on that default then receives the key this one held before.
    /// </summary>
    public static void Unbind(string actionName, string groupName)
    {
        InputAction ia = iaa.FindAction(actionName);
        int bindingIndex = ia.GetBindingIndex(InputBinding.MaskByGroup(groupName));
        string prevEffectivePath = ia.bindings[bindingIndex].effectivePath;
        ia.RemoveBindingOverride(bindingIndex);
        SwapIfDuplicate(ia, groupName, prevEffectivePath);
    }
    /// <summary>
    /// Resets every rebindable action in the group to its default without any duplicate swapping,
    /// so defaults cannot clash with each other.
    /// </summary>
    public static void UnbindGroup(string groupName)
    {
        foreach (InputAction ia in rebindable.actions)
        {
            int bindingIndex = ia.GetBindingIndex(InputBinding.MaskByGroup(groupName));
            ia.RemoveBindingOverride(bindingIndex);
        }
    }
    public static void UnbindAll()
    {
        rebindable.RemoveAllBindingOverrides();
    }

    /// <summary>
    /// Writes one line per overridden binding: its id, a space, then the override path. Bindings
    /// without an override are skipped.
    /// </summary>
    public static void WriteRebinds(System.IO.StreamWriter writer)
    {
        foreach (InputBinding ib in rebindable.bindings)
        {
            if (!String.IsNullOrEmpty(ib.overridePath))
            {
                writer.WriteLine(ib.id.ToString() + " " + ib.overridePath);
            }
        }
    }

    /// <summary>
    /// Guid.Parse throws on malformed text. An id that matches no binding applies nothing, and the
    /// override is applied by its index within the map.
    /// </summary>
    public static void ReadRebind(string guidStr, string overridePath)
    {
        Guid guid = Guid.Parse(guidStr);
        ReadOnlyArray<InputBinding> bindings = rebindable.bindings;
        for (int i = 0; i < bindings.Count; i++)
        {
            InputBinding ib = bindings[i];
            if (ib.id == guid)
            {
                rebindable.ApplyBindingOverride(i, new InputBinding { overridePath = overridePath});
            }
        }
    }

    /// <summary>
    /// Uses the current control scheme when no group is given, converts the binding's effective
    /// path to a readable name and looks it up in the icon list for the first paired device; it
    /// returns null when no icon name matches.
    /// </summary>
    public static Texture ControlIcon(string actionName, string groupName = "")
    {
        if (groupName == "") groupName = pi.currentControlScheme;
        InputAction ia = iaa.FindAction(actionName);
        int bindingIndex = ia.GetBindingIndex(InputBinding.MaskByGroup(groupName));
        string effectiveName = InputControlPath.ToHumanReadableString(ia.bindings[bindingIndex].effectivePath);
        string device = pi.devices[0].ToString();
        // A keyboard device paired with the Gamepad group gets a value that matches none of the
        // named devices below, so the last icon list is searched.
        if (device == "Keyboard:/Keyboard" && groupName == "Gamepad")
            device = "asdf";
        if (device == "Keyboard:/Keyboard")
            foreach (Draw.ControlIcon controlIcon in Draw.instance.KeyboardControls)
            {
                if (controlIcon.controlName == effectiveName) return controlIcon.texture;
            }
        else if (device == "DualShock4GamepadHID:/DualShock4GamepadHID")
            foreach (Draw.ControlIcon controlIcon in Draw.instance.PSControls)
            {
                if (controlIcon.controlName == effectiveName) return controlIcon.texture;
            }
        else if (device == "SwitchProControllerHID:/SwitchProControllerHID")
            foreach (Draw.ControlIcon controlIcon in Draw.instance.SwitchControls)
            {
                if (controlIcon.controlName == effectiveName) return controlIcon.texture;
            }
        else
            foreach (Draw.ControlIcon controlIcon in Draw.instance.XboxControls)
            {
                if (controlIcon.controlName == effectiveName) return controlIcon.texture;
            }
        return null;
    }

    /// <summary>
    /// Does nothing without touch buttons. Mouse Y is flipped so it is measured from the top edge
    /// before being compared with the button bounds.
    /// </summary>
    private static void UpdateButtons()
    {
        if (TouchControls.buttons.Count == 0) return;
        float touchY = Draw.screenHeight - mouseY;
        // Releasing the button forgets which touch button the press started on.
        if (!lmb)
        {
            buttonTouching = -1;
        }
        // Mouse snapping
        TouchControls.Button closestMoveButton = null;
        float closestDistance = -1;
        for (int i = 0; i < TouchControls.buttons.Count; i++)
        {
            TouchControls.Button b = TouchControls.buttons[i];
            if (TouchControls.IsMoveType(b.type))
            {
                TouchControls.GetButtonBounds(b, out float x, out float y, out float width, out float height);
                float midX = x + width / 2f;
                float midY = y + height / 2f;
                float distance = new Vector2(midX - mouseX, midY - touchY).magnitude;
                if (distance < closestDistance || closestDistance == -1)
                {
                    closestMoveButton = b;
                    closestDistance = distance;
                }
            }
        }
        // Button checking
        for (int i = 0; i < TouchControls.buttons.Count; i++)
        {
            TouchControls.Button b = TouchControls.buttons[i];
            TouchControls.GetButtonBounds(b, out float x, out float y, out float width, out float height);
            if (TouchControls.IsMoveType(b.type))
            {
                // A growth of 1 doubles each side around the same centre: x 100 and width 40
                // become x 80 and width 80, so the centre stays at 120.
                float buttonGrowthAmount = 1f;
                x -= width * (buttonGrowthAmount / 2f);
                y -= height * (buttonGrowthAmount / 2f);
                width *= 1 + buttonGrowthAmount;
                height *= 1 + buttonGrowthAmount;
            }
            bool hover = mouseX > x && mouseX < x + width && touchY > y && touchY < y + height;
            if (TouchControls.IsMoveType(b.type) && closestMoveButton != b)
            {
                hover =  false;
            }
            // A press that starts on this button claims it and clears the left flag for the new
            // press.
            if (hover && lmbPressed)
            {
                buttonTouching = i;
                leftButtonTouching = false;
            }
            // Once the pointer drags off the claimed button, b.down stays false for the rest of
            // the press, even if the pointer returns.
            if (buttonTouching == i && !hover)
            {
                leftButtonTouching = true;
            }
            b.hover = hover;
            b.down = hover && lmb && buttonTouching == i && !leftButtonTouching;

            // Undo, redo and the move buttons set held flags for as long as they are down, while
            // reset, leave, ok and text buttons fire only on the press frame.
            if (b.type == TouchControls.ButtonType.Undo)
                if (b.down) undo = true;
            if (b.type == TouchControls.ButtonType.Redo)
                if (b.down) redo = true;
            if (b.type == TouchControls.ButtonType.Reset)
                if (hover && lmbPressed && buttonTouching == i) restartPressed = true;
            if (b.type == TouchControls.ButtonType.Leave)
                if (hover && lmbPressed && buttonTouching == i && !leftButtonTouching) escapePressed = true;
            if (b.type == TouchControls.ButtonType.Ok)
                if (hover && lmbPressed && buttonTouching == i) confirmPressed = true;
            if (b.type == TouchControls.ButtonType.MoveUp)
                if (b.down) up = true;
            if (b.type == TouchControls.ButtonType.MoveRight)
                if (b.down) right = true;
            if (b.type == TouchControls.ButtonType.MoveDown)
                if (b.down) down = true;
            if (b.type == TouchControls.ButtonType.MoveLeft)
                if (b.down) left = true;
            // Text buttons open their page once, on the frame the press begins on them.
            if (b.type == TouchControls.ButtonType.Text)
                if (hover && lmbPressed && buttonTouching == i && !leftButtonTouching)
                {

                    if (b.textButtonType == TouchControls.TextButtonType.Wishlist)
                        PauseMenu.OpenSteamStorePage();
                    if (b.textButtonType == TouchControls.TextButtonType.MailingList)
                        UnityEngine.Application.OpenURL("https://www.puzzlegame.example#mc_embed_signup_scroll");
                    if (b.textButtonType == TouchControls.TextButtonType.Developer)
                        UnityEngine.Application.OpenURL("https://developer.example/about");
                    if (b.textButtonType == TouchControls.TextButtonType.Composer)
                        UnityEngine.Application.OpenURL("https://www.composer.example/");
                }
        }

        // Checking for swipes
        if (World.OnMobilePlatform() && lmb && buttonTouching == -1)
        {
            // A new press records the origin and clears any earlier swipe direction.
            if (lmbPressed)
            {
                touchOrigin = new Vector2(mouseX, touchY);
                swipeDX = 0;
                swipeDY = 0;
            }
            else
            {
                Vector2 v = new Vector2(mouseX, touchY) - touchOrigin;
                // The threshold is one fifteenth of the smaller screen side; on 1080 by 1920 that
                // is 72 pixels. The dominant axis picks the direction, and moving the origin
                // allows a continued drag to register further steps or turn.
                if (v.magnitude > Mathf.Min(Draw.screenWidth, Draw.screenHeight) / 15)
                {
                    swipeDX = 0;
                    swipeDY = 0;
                    if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
                    {
                        if (v.x > 0) swipeDX = 1;
                        else swipeDX = -1;
                    }
                    else
                    {
                        if (v.y > 0) swipeDY = 1;
                        else swipeDY = -1;
                    }
                    touchOrigin = new Vector2(mouseX, touchY);
                }
            }
            // Because touchY grows downward, a positive Y step means down. The direction flags
            // stay set every frame until release, since this block is skipped once lmb is false.
            if (swipeDX > 0) right = true;
            if (swipeDX < 0) left = true;
            if (swipeDY > 0) down = true;
            if (swipeDY < 0) up = true;
        }
    }
}
