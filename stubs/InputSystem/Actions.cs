// Stands in for Unity's Input System package: input actions read from .inputactions JSON, their bindings,
// binding overrides and interactive rebinding, evaluated against the Keyboard and Mouse stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            using JsonDocument doc = JsonDocument.Parse(json);
            if (doc.RootElement.TryGetProperty("maps", out JsonElement maps))
                foreach (JsonElement m in maps.EnumerateArray()) asset.maps.Add(new InputActionMap(m));
            return asset;
        }
        public InputActionMap FindActionMap(string name) => maps.FirstOrDefault(m => string.Equals(m.name, name, StringComparison.OrdinalIgnoreCase));
        public InputAction FindAction(string name)
        {
            int slash = name.IndexOf('/');
            if (slash >= 0) return FindActionMap(name.Substring(0, slash))?.FindAction(name.Substring(slash + 1));
            return maps.Select(m => m.FindAction(name)).FirstOrDefault(a => a != null);
        }
        public void Enable() { foreach (InputActionMap m in maps) m.Enable(); }
    }

    public class InputActionMap
    {
        public string name { get; }
        internal readonly InputBinding[] all; // every binding of the map, grouped by action; actions share it
        readonly InputAction[] acts;
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(acts);
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(all);

        internal InputActionMap(JsonElement m)
        {
            name = Str(m, "name");
            acts = Arr(m, "actions").Select(a => new InputAction(Str(a, "name"), this)).ToArray();
            all = Arr(m, "bindings").Select(b => new InputBinding
            {
                name = Str(b, "name"), id = Guid.TryParse(Str(b, "id"), out Guid g) ? g : Guid.Empty, path = Str(b, "path"),
                groups = Str(b, "groups"), action = Str(b, "action"), isComposite = Bool(b, "isComposite"), isPartOfComposite = Bool(b, "isPartOfComposite"),
            }).OrderBy(b => ActionIndex(b.action)).ToArray();
            for (int i = 0; i < acts.Length; i++)
            {
                acts[i].start = Array.FindIndex(all, b => ActionIndex(b.action) == i);
                acts[i].count = all.Count(b => ActionIndex(b.action) == i);
                if (acts[i].start < 0) acts[i].start = 0;
            }
        }
        int ActionIndex(string action)
        {
            int i = Array.FindIndex(acts, a => string.Equals(a.name, action, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? int.MaxValue : i;
        }
        static string Str(JsonElement e, string p) => e.TryGetProperty(p, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        static bool Bool(JsonElement e, string p) => e.TryGetProperty(p, out JsonElement v) && v.ValueKind == JsonValueKind.True;
        static IEnumerable<JsonElement> Arr(JsonElement e, string p) => e.TryGetProperty(p, out JsonElement v) ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();

        public InputAction FindAction(string name) => acts.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
        public void Enable() { foreach (InputAction a in acts) a.Enable(); }
    }

    public class InputAction
    {
        public string name { get; }
        internal readonly InputActionMap map;
        internal int start, count;
        bool enabled;
        internal InputAction(string name, InputActionMap map) { this.name = name; this.map = map; }

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(map.all, start, count);
        internal ref InputBinding Binding(int index)
        {
            if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException(nameof(index));
            return ref map.all[start + index];
        }
        public void Enable() { enabled = true; }
        public void Disable() { enabled = false; }

        // The controls its (non-composite) bindings resolve to; none while disabled.
        IEnumerable<(InputBinding b, ButtonControl c)> Controls() => !enabled ? Enumerable.Empty<(InputBinding, ButtonControl)>() :
            bindings.Where(b => !b.isComposite).Select(b => (b, InputControlPath.Resolve(b.effectivePath))).Where(x => x.Item2 != null);

        public bool triggered => Controls().Any(x => x.c.wasPressedThisFrame);

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Anything but Vector2 reads here as a float, 1 while any bound key is down and 0
            // otherwise; Unity reads the bound control's own value.
            if (typeof(TValue) != typeof(Vector2)) return (TValue)(object)(Controls().Any(x => x.c.isPressed) ? 1f : 0f);
            float dx = 0, dy = 0;
            foreach (var (b, c) in Controls())
            {
                if (!b.isPartOfComposite || !c.isPressed) continue;
                switch (b.name?.ToLowerInvariant())
                {
                    case "up": dy += 1; break;
                    case "down": dy -= 1; break;
                    case "left": dx -= 1; break;
                    case "right": dx += 1; break;
                }
            }
            // Parts are summed without normalizing, so up and right together give (1, 1); Unity's
            // 2D vector composite by default normalizes that to about (0.71, 0.71).
            return (TValue)(object)new Vector2(dx, dy);
        }
    }

    public struct InputBinding
    {
        public string name, path, overridePath, groups, action;
        public Guid id;
        public bool isComposite, isPartOfComposite;
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };
        internal bool Matches(InputBinding mask) =>
            mask.groups == null || (groups ?? "").Split(';').Contains(mask.groups, StringComparer.OrdinalIgnoreCase);
        public string ToDisplayString() => InputControlPath.ToHumanReadableString(effectivePath);
    }

    public static class InputControlPath
    {
        // "<Keyboard>/upArrow" -> "Up Arrow", "<Gamepad>/dpad/up" -> "Dpad Up"
        public static string ToHumanReadableString(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            var sb = new StringBuilder();
            // Unity adds the device, as "Up Arrow [Keyboard]", and takes names from the control
            // layouts; here the device part is dropped and each capital in the path starts a new
            // word.
            foreach (string part in path.Split('/').Skip(path.StartsWith("<") ? 1 : 0))
                for (int i = 0; i < part.Length; i++)
                {
                    if (i == 0 || char.IsUpper(part[i])) { if (sb.Length > 0) sb.Append(' '); sb.Append(char.ToUpperInvariant(part[i])); }
                    else sb.Append(part[i]);
                }
            return sb.ToString();
        }

        // The keyboard or mouse button a path names; null for anything else (there is no gamepad here).
        internal static ButtonControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            string device = path.Substring(0, slash), control = path.Substring(slash + 1);
            if (string.Equals(device, "<Keyboard>", StringComparison.OrdinalIgnoreCase))
                return string.Equals(control, "shift", StringComparison.OrdinalIgnoreCase) ? Keyboard.current.shiftKey : Keyboard.current.FindKey(control);
            if (string.Equals(device, "<Mouse>", StringComparison.OrdinalIgnoreCase))
                return new[] { Mouse.current.leftButton, Mouse.current.rightButton }.FirstOrDefault(b => string.Equals(b.name, control, StringComparison.OrdinalIgnoreCase));
            return null;
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static int GetBindingIndex(this InputAction action, InputBinding mask)
        {
            var bs = action.bindings;
            for (int i = 0; i < bs.Count; i++) if (bs[i].Matches(mask)) return i;
            return -1;
        }
        public static string GetBindingDisplayString(this InputAction action) =>
            string.Join(" | ", action.bindings.Where(b => !b.isComposite).Select(b => b.ToDisplayString()).Where(s => s != ""));
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) { action.Binding(bindingIndex).overridePath = path; }
        /// <summary>
        /// Only the override path is copied here; Unity's overload also carries over the binding's
        /// override interactions and processors.
        /// </summary>
        public static void ApplyBindingOverride(this InputActionMap map, int bindingIndex, InputBinding binding) { map.all[bindingIndex].overridePath = binding.overridePath; }
        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) { action.Binding(bindingIndex).overridePath = null; }
        public static void RemoveAllBindingOverrides(this InputActionMap map) { for (int i = 0; i < map.all.Length; i++) map.all[i].overridePath = null; }
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex) => new RebindingOperation(action, bindingIndex);

        // Once started, waits for the first key that goes down (ButtonControl.SetPressed offers it).
        public sealed class RebindingOperation : IDisposable
        {
            static RebindingOperation running;
            readonly InputAction action;
            readonly int bindingIndex;
            string matchPath, cancelPath;
            readonly List<string> excluded = new List<string>();
            Action<RebindingOperation> onCancel, onComplete;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; this.bindingIndex = bindingIndex; }
            public RebindingOperation WithControlsHavingToMatchPath(string path) { matchPath = path; return this; }
            public RebindingOperation WithControlsExcluding(string path) { excluded.Add(path); return this; }
            public RebindingOperation WithCancelingThrough(string path) { cancelPath = path; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            /// <summary>
            /// Here only key and mouse-button presses passed through SetPressed can complete it,
            /// while Unity's operation listens to controls on every device.
            /// </summary>
            public RebindingOperation Start() { running = this; return this; }
            public void Dispose() { if (running == this) running = null; }

            internal static void Offer(ButtonControl control)
            {
                RebindingOperation op = running;
                if (op == null) return;
                bool Is(string p) => string.Equals(control.path, p, StringComparison.OrdinalIgnoreCase);
                if (Is(op.cancelPath))
                {
                    running = null;
                    op.onCancel?.Invoke(op);
                    return;
                }
                if (op.matchPath != null && !control.path.StartsWith(op.matchPath, StringComparison.OrdinalIgnoreCase)) return;
                if (op.excluded.Any(Is)) return;
                running = null;
                op.action.Binding(op.bindingIndex).overridePath = control.path;
                op.onComplete?.Invoke(op);
            }
        }
    }
}
