// Stands in for Unity's Input System package: devices, controls, PlayerInput and ReadOnlyArray.
// The host sets the keyboard's and mouse's state once a frame (ButtonControl.SetPressed, AxisControl.SetValue).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        readonly int start, count;
        public ReadOnlyArray(TValue[] array) : this(array, 0, array.Length) { }
        public ReadOnlyArray(TValue[] array, int start, int count) { this.array = array; this.start = start; this.count = count; }
        public int Count => count;
        public TValue this[int index] => (uint)index < (uint)count ? array[start + index] : throw new ArgumentOutOfRangeException(nameof(index));
        public IEnumerator<TValue> GetEnumerator() { for (int i = 0; i < count; i++) yield return array[start + i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; internal set; }
        public string path { get; internal set; } // as bindings write it, e.g. "<Keyboard>/rightArrow"
    }

    public class InputDevice : InputControl
    {
        public override string ToString() => name + ":/" + name;
    }

    public class Keyboard : InputDevice
    {
        static Keyboard instance;
        /// <summary>
        /// Always a keyboard here, made on first use; in Unity current is null while no keyboard is
        /// connected.
        /// </summary>
        public static Keyboard current => instance ??= new Keyboard();

        readonly List<KeyControl> keys = new List<KeyControl>();
        readonly Dictionary<string, KeyControl> byName = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);
        public IReadOnlyList<KeyControl> allKeys => keys;
        public KeyControl FindKey(string name) => byName.TryGetValue(name, out KeyControl k) ? k : null;

        public KeyControl aKey, cKey, hKey, iKey, lKey, nKey, oKey, pKey, tKey, wKey;
        public KeyControl digit1Key, digit2Key, digit3Key, digit4Key, digit7Key, digit8Key, digit9Key;
        public KeyControl equalsKey, f1Key, f5Key, leftShiftKey, rightShiftKey;
        public ButtonControl shiftKey;

        Keyboard()
        {
            name = "Keyboard";
            var names = new List<string> { "space", "enter", "tab", "backquote", "quote", "semicolon", "comma", "period", "slash", "backslash",
                "leftBracket", "rightBracket", "minus", "equals", "leftShift", "rightShift", "leftAlt", "rightAlt", "leftCtrl", "rightCtrl",
                "escape", "leftArrow", "rightArrow", "upArrow", "downArrow", "backspace", "pageDown", "pageUp", "home", "end", "insert", "delete" };
            for (char c = 'a'; c <= 'z'; c++) names.Add(c.ToString());
            for (int i = 0; i <= 9; i++) names.Add("digit" + i);
            for (int i = 1; i <= 12; i++) names.Add("f" + i);
            foreach (string n in names)
            {
                var k = new KeyControl { name = n, path = "<Keyboard>/" + n };
                keys.Add(k);
                byName[n] = k;
            }
            aKey = FindKey("a"); cKey = FindKey("c"); hKey = FindKey("h"); iKey = FindKey("i"); lKey = FindKey("l");
            nKey = FindKey("n"); oKey = FindKey("o"); pKey = FindKey("p"); tKey = FindKey("t"); wKey = FindKey("w");
            digit1Key = FindKey("digit1"); digit2Key = FindKey("digit2"); digit3Key = FindKey("digit3"); digit4Key = FindKey("digit4");
            digit7Key = FindKey("digit7"); digit8Key = FindKey("digit8"); digit9Key = FindKey("digit9");
            equalsKey = FindKey("equals"); f1Key = FindKey("f1"); f5Key = FindKey("f5");
            leftShiftKey = FindKey("leftShift"); rightShiftKey = FindKey("rightShift");
            shiftKey = new EitherButton(leftShiftKey, rightShiftKey) { name = "shift", path = "<Keyboard>/shift" };
        }

        // A button that is down while either of two others is (the keyboard's "shift").
        class EitherButton : ButtonControl
        {
            readonly ButtonControl a, b;
            public EitherButton(ButtonControl a, ButtonControl b) { this.a = a; this.b = b; }
            static bool WasDown(ButtonControl c) => c.wasReleasedThisFrame || (c.isPressed && !c.wasPressedThisFrame);
            public override bool isPressed => a.isPressed || b.isPressed;
            public override bool wasPressedThisFrame => isPressed && !WasDown(a) && !WasDown(b);
            public override bool wasReleasedThisFrame => !isPressed && (WasDown(a) || WasDown(b));
        }
    }

    public class Mouse : InputDevice
    {
        static Mouse instance;
        public static Mouse current => instance ??= new Mouse();
        public Vector2Control position = new Vector2Control("position");
        public Vector2Control scroll = new Vector2Control("scroll");
        public ButtonControl leftButton = new ButtonControl { name = "leftButton", path = "<Mouse>/leftButton" };
        public ButtonControl rightButton = new ButtonControl { name = "rightButton", path = "<Mouse>/rightButton" };
        Mouse() { name = "Mouse"; }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
        public string currentControlScheme => "Keyboard&Mouse"; // no gamepad here
        /// <summary>
        /// Lists only the keyboard, although a mouse exists here; Unity lists every device paired
        /// with the player.
        /// </summary>
        public ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(new InputDevice[] { Keyboard.current });
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        bool down, pressed, released;
        public virtual bool isPressed => down;
        /// <summary>
        /// Stays as the last SetPressed left it, even across frames; Unity clears it with the next
        /// input update by itself.
        /// </summary>
        public virtual bool wasPressedThisFrame => pressed;
        public virtual bool wasReleasedThisFrame => released;
        public void SetPressed(bool d)
        {
            pressed = d && !down;
            released = !d && down;
            down = d;
            if (pressed) InputActionRebindingExtensions.RebindingOperation.Offer(this);
        }
    }

    public class KeyControl : ButtonControl { }

    public class AxisControl : InputControl
    {
        float value;
        public float ReadValue() => value;
        public void SetValue(float v) { value = v; }
    }

    public class Vector2Control : InputControl
    {
        /// <summary>
        /// Only x and y can be read here; Unity's Vector2Control also reads both at once through
        /// ReadValue.
        /// </summary>
        public AxisControl x, y;
        internal Vector2Control(string n)
        {
            name = n;
            path = "<Mouse>/" + n;
            x = new AxisControl { name = "x", path = path + "/x" };
            y = new AxisControl { name = "y", path = path + "/y" };
        }
    }
}
