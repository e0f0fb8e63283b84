// Stand-in for UnityEngine.InputSystem (Input System package): Keyboard and Gamepad read the host's input
// (StandIn.InputFeed) with per-frame edges.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputDevice _device;
        public string name { get; internal set; }
        /// <summary>
        /// Here displayName is always the same as name, such as "space". In Unity, displayName is a
        /// separate human-readable label.
        /// </summary>
        public string displayName => name;
        public InputDevice device => _device;
        public override string ToString() => name;
    }

    public abstract class InputDevice : InputControl
    {
        internal InputDevice(string n) { name = n; _device = this; }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// This always holds a keyboard, and InputDevices.Reset replaces it with a new one. In
        /// Unity, Keyboard.current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();
        readonly Dictionary<string, KeyControl> _keys = new Dictionary<string, KeyControl>();
        internal Keyboard() : base("Keyboard") { }

        KeyControl K(string key)
        {
            if (!_keys.TryGetValue(key, out var k)) _keys[key] = k = new KeyControl(InputState.Key(key)) { name = key, _device = this };
            return k;
        }

        public KeyControl aKey => K("a"); public KeyControl dKey => K("d"); public KeyControl pKey => K("p");
        public KeyControl sKey => K("s"); public KeyControl wKey => K("w"); public KeyControl yKey => K("y");
        public KeyControl spaceKey => K("space"); public KeyControl escapeKey => K("escape");
        /// <summary>
        /// The arrow-key controls here are named "uparrow", "downarrow" and so on. In Unity they
        /// are named upArrow, downArrow, leftArrow and rightArrow.
        /// </summary>
        public KeyControl upArrowKey => K("uparrow"); public KeyControl downArrowKey => K("downarrow");
        public KeyControl leftArrowKey => K("leftarrow"); public KeyControl rightArrowKey => K("rightarrow");
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
        float _low, _high;
        internal Gamepad(string n) : base(n)
        {
            ButtonControl B(string key, string ctl) => new ButtonControl(InputState.PadDir(key)) { name = ctl, _device = this };
            buttonSouth = B("a", "buttonSouth"); buttonEast = B("b", "buttonEast");
            buttonWest = B("x", "buttonWest"); buttonNorth = B("y", "buttonNorth");
            startButton = B("start", "start"); selectButton = B("select", "select");
            leftShoulder = B("lb", "leftShoulder"); rightShoulder = B("rb", "rightShoulder");
            // Triggers are plain ButtonControls here, so ReadValue gives only 0 or 1. In Unity,
            // gamepad triggers are analog and report values anywhere from 0 to 1.
            leftTrigger = B("lt", "leftTrigger"); rightTrigger = B("rt", "rightTrigger");
            leftStickButton = B("ls", "leftStickPress"); rightStickButton = B("rs", "rightStickPress");
            dpad = new DpadControl(B("up", "up"), B("down", "down"), B("left", "left"), B("right", "right")) { name = "dpad", _device = this };
            leftStick = new StickControl(true, B("lsup", "up"), B("lsdown", "down"), B("lsleft", "left"), B("lsright", "right")) { name = "leftStick", _device = this };
            rightStick = new StickControl(false, B("rsup", "up"), B("rsdown", "down"), B("rsleft", "left"), B("rsright", "right")) { name = "rightStick", _device = this };
        }

        public ButtonControl buttonSouth { get; } public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; } public ButtonControl buttonNorth { get; }
        public ButtonControl startButton { get; } public ButtonControl selectButton { get; }
        public ButtonControl leftShoulder { get; } public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; } public ButtonControl rightTrigger { get; }
        public ButtonControl leftStickButton { get; } public ButtonControl rightStickButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; } public StickControl rightStick { get; }

        /// <summary>Rumble: kept as state only.</summary>
        public virtual void SetMotorSpeeds(float lowFrequency, float highFrequency) { _low = lowFrequency; _high = highFrequency; }
    }

    /// <summary>The host's virtual devices.</summary>
    internal static class InputDevices
    {
        internal static void Reset() { Keyboard.current = new Keyboard(); Gamepad.current = null; }
        internal static void Connect(string kind)
        {
            switch (kind?.Trim().ToLowerInvariant())
            {
                case null: case "": case "none": Gamepad.current = null; break;
                case "xbox": case "gamepad": Gamepad.current = new Gamepad("XInputControllerWindows"); break;
                case "dualshock": case "ps4": Gamepad.current = new DualShock.DualShockGamepad("DualShock4GamepadHID"); break;
                case "switch": Gamepad.current = new Switch.SwitchProControllerHID("SwitchProControllerHID"); break;
                default: throw new System.ArgumentException("Unknown pad kind '" + kind + "' (use xbox, dualshock, switch or null)");
            }
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { internal DualShockGamepad(string n) : base(n) { } }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad { internal SwitchProControllerHID(string n) : base(n) { } }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal readonly Btn _b;
        internal ButtonControl(Btn b) { _b = b; }
        public virtual bool isPressed => _b.cur;
        public virtual bool wasPressedThisFrame => _b.down;
        public virtual bool wasReleasedThisFrame => _b.up;
        public float ReadValue() => isPressed ? 1f : 0f;
    }

    public class KeyControl : ButtonControl { internal KeyControl(Btn b) : base(b) { } }

    public class AxisControl : InputControl
    {
        readonly System.Func<float> _read;
        internal AxisControl(System.Func<float> read) { _read = read; }
        public float ReadValue() => _read();
    }

    public class Vector2Control : InputControl
    {
        readonly System.Func<Vector2> _read;
        internal Vector2Control(System.Func<Vector2> read)
        {
            _read = read;
            // The x and y child controls are never given a device here, so their device property
            // is null. In Unity, every control of a device reports that device.
            x = new AxisControl(() => _read().x) { name = "x" };
            y = new AxisControl(() => _read().y) { name = "y" };
        }
        public AxisControl x { get; }
        public AxisControl y { get; }
        public Vector2 ReadValue() => _read();
    }

    public class DpadControl : Vector2Control
    {
        internal DpadControl(ButtonControl u, ButtonControl d, ButtonControl l, ButtonControl r)
            : base(() => new Vector2(r.ReadValue() - l.ReadValue(), u.ReadValue() - d.ReadValue()))
        { up = u; down = d; left = l; right = r; }
        public ButtonControl up { get; } public ButtonControl down { get; }
        public ButtonControl left { get; } public ButtonControl right { get; }
    }

    public class StickControl : Vector2Control
    {
        internal StickControl(bool leftStick, ButtonControl u, ButtonControl d, ButtonControl l, ButtonControl r)
            : base(leftStick ? () => InputState.LeftStick : () => InputState.RightStick)
        { up = u; down = d; left = l; right = r; }
        public ButtonControl up { get; } public ButtonControl down { get; }
        public ButtonControl left { get; } public ButtonControl right { get; }
    }
}
