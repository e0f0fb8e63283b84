// Stand-in for UnityEngine (Unity engine core): legacy Input and KeyCode, fed by the host through StandIn.InputFeed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Legacy Input reads host-fed buttons from InputState. The host sets a button's state between
    /// frames, and NextFrame turns that state into per-frame down and up edges; a press released
    /// before the next frame is latched so that it still shows as down for one frame. KeyCodes map
    /// to lowercase key names, and joystick buttons map to the virtual pad.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5,
        Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9,
    }

    /// <summary>Legacy input. Keys read the host's key state with per-frame edges. Axes: "Horizontal"/"Vertical"
    /// from WASD and arrows (unsmoothed); other names read 0.</summary>
    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputState.Legacy(key)?.cur ?? false;
        public static bool GetKeyDown(KeyCode key) => InputState.Legacy(key)?.down ?? false;
        public static bool GetKeyUp(KeyCode key) => InputState.Legacy(key)?.up ?? false;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        /// <summary>
        /// Unity smooths GetAxis with each axis's gravity and sensitivity and throws for an axis
        /// name that is not set up; here GetAxis returns only -1, 0 or 1 at once, the same as
        /// GetAxisRaw, and unknown names give 0.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            static float K(string a, string b) => InputState.Key(a).cur || InputState.Key(b).cur ? 1f : 0f;
            switch (axisName)
            {
                case "Horizontal": return K("d", "rightarrow") - K("a", "leftarrow");
                case "Vertical": return K("w", "uparrow") - K("s", "downarrow");
            }
            return 0f;
        }
    }

    /// <summary>A host-fed button: down/up edges per frame; a press set and released between two frames still
    /// counts as down for one frame.</summary>
    internal sealed class Btn
    {
        internal bool host, latch, cur, down, up;
        internal void Set(bool d) { host = d; if (d) latch = true; }
        internal void Next()
        {
            bool now = host || latch;
            latch = false;
            down = now && !cur; up = !now && cur; cur = now;
        }
    }

    internal static class InputState
    {
        static readonly Dictionary<string, Btn> Keys = new Dictionary<string, Btn>();
        static readonly Dictionary<string, Btn> Pad = new Dictionary<string, Btn>();
        internal static readonly string[] PadButtons = { "a", "b", "x", "y", "start", "select", "up", "down", "left", "right", "lb", "rb", "lt", "rt", "ls", "rs" };
        static readonly string[] StickDirs = { "lsup", "lsdown", "lsleft", "lsright", "rsup", "rsdown", "rsleft", "rsright" };
        internal static Vector2 LeftStick, RightStick;

        internal static void Reset()
        {
            Keys.Clear(); Pad.Clear(); LeftStick = RightStick = default;
            InputSystem.InputDevices.Reset();
        }

        internal static void NextFrame()
        {
            SetDir("ls", LeftStick); SetDir("rs", RightStick);
            foreach (var b in Keys.Values) b.Next();
            foreach (var b in Pad.Values) b.Next();
        }
        static void SetDir(string s, Vector2 v)
        {
            PadDir(s + "up").host = v.y > 0.5f; PadDir(s + "down").host = v.y < -0.5f;
            PadDir(s + "left").host = v.x < -0.5f; PadDir(s + "right").host = v.x > 0.5f;
        }

        static string Canon(string k)
        {
            k = (k ?? "").Trim().ToLowerInvariant();
            switch (k)
            {
                case "return": return "enter";
                case "esc": return "escape";
                case "up": return "uparrow";
                case "down": return "downarrow";
                case "left": return "leftarrow";
                case "right": return "rightarrow";
                case "spacebar": return "space";
                case "ctrl": case "leftcontrol": return "leftctrl";
                case "rightcontrol": return "rightctrl";
                case "shift": return "leftshift";
                case "alt": return "leftalt";
            }
            if (k.Length == 6 && k.StartsWith("digit")) return k.Substring(5);
            if (k.Length == 6 && k.StartsWith("alpha")) return k.Substring(5);
            return k;
        }

        internal static Btn Key(string name)
        {
            name = Canon(name);
            if (!Keys.TryGetValue(name, out var b)) Keys[name] = b = new Btn();
            return b;
        }

        internal static Btn PadBtn(string name)
        {
            name = (name ?? "").Trim().ToLowerInvariant();
            if (Array.IndexOf(PadButtons, name) < 0) throw new ArgumentException("Unknown pad button '" + name + "' (use " + string.Join(", ", PadButtons) + ")");
            return PadDir(name);
        }
        internal static Btn PadDir(string name)
        {
            if (!Pad.TryGetValue(name, out var b)) Pad[name] = b = new Btn();
            return b;
        }

        static readonly Dictionary<KeyCode, string> LegacyNames = new Dictionary<KeyCode, string>();
        static readonly string[] JoyButtons = { "a", "b", "x", "y", "lb", "rb", "select", "start", "ls", "rs" };

        /// <summary>The button a legacy KeyCode reads (joystick buttons read the virtual pad in Xbox order).</summary>
        internal static Btn Legacy(KeyCode k)
        {
            int v = (int)k;
            if (k == KeyCode.None) return null;
            if (v >= 330 && v < 370) return PadDir(JoyButtons[(v - 330) % 20 < 10 ? (v - 330) % 20 : 0]);
            if (!LegacyNames.TryGetValue(k, out var n))
            {
                if (v >= 97 && v <= 122) n = ((char)v).ToString();
                else if (v >= 48 && v <= 57) n = ((char)v).ToString();
                else if (v >= 256 && v <= 265) n = "numpad" + (v - 256);
                else if (v >= 282 && v <= 296) n = "f" + (v - 281);
                else n = k switch
                {
                    KeyCode.Return => "enter", KeyCode.KeypadEnter => "numpadenter",
                    KeyCode.LeftControl => "leftctrl", KeyCode.RightControl => "rightctrl",
                    _ => k.ToString().ToLowerInvariant()
                };
                LegacyNames[k] = n;
            }
            return Key(n);
        }
    }
}

namespace StandIn
{
    /// <summary>Input from the host, applied with per-frame edges at the start of the next frame.</summary>
    public static class InputFeed
    {
        /// <summary>Key names as the Input System names them ("space", "escape", "downArrow", "a", "enter", "f11", ...), any case.</summary>
        public static void SetKey(string key, bool down) => UnityEngine.InputState.Key(key).Set(down);
        /// <summary>"xbox" (plain Gamepad), "dualshock" or "switch"; null disconnects.</summary>
        public static void ConnectPad(string kind) => UnityEngine.InputSystem.InputDevices.Connect(kind);
        /// <summary>"a","b","x","y","start","select","up","down","left","right","lb","rb","lt","rt","ls","rs".</summary>
        public static void SetPadButton(string button, bool down) => UnityEngine.InputState.PadBtn(button).Set(down);
        /// <summary>"left" or "right"; x right, y up, each in [-1, 1].</summary>
        public static void SetPadStick(string stick, float x, float y)
        {
            var v = new UnityEngine.Vector2(Math.Clamp(x, -1f, 1f), Math.Clamp(y, -1f, 1f));
            switch ((stick ?? "").ToLowerInvariant())
            {
                case "left": UnityEngine.InputState.LeftStick = v; break;
                case "right": UnityEngine.InputState.RightStick = v; break;
                default: throw new ArgumentException("Unknown stick '" + stick + "' (use left or right)");
            }
        }
    }
}
