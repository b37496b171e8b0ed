// Stand-in for Unity's Input System keyboard (UnityEngine.InputSystem): one control per key that
// holds its state for the frame, the modifier keys, and Keyboard.current. The game's own input
// actions are stood in for by onKeyDown, raised for each key that goes down, before Update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The Input System's key names.</summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End,
        Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard
    {
        /// <summary>One control per key, at the key's own value.</summary>
        private readonly KeyControl[] _keys = Enum.GetValues<Key>().Select(k => new KeyControl(k)).ToArray();

        public static Keyboard current { get; internal set; }

        public KeyControl this[Key key] => _keys[(int)key];
        public IEnumerable<KeyControl> allKeys => _keys.Skip(1);
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftMetaKey => this[Key.LeftMeta];
        public KeyControl rightMetaKey => this[Key.RightMeta];

        /// <summary>Raised for each key that went down this frame, before Update.</summary>
        public event Action<Key> onKeyDown;

        /// <summary>Exactly the held keys are down from now on.</summary>
        internal void Update(Key[] held)
        {
            foreach (KeyControl key in _keys) key.Set(Array.IndexOf(held, key.keyCode) >= 0);
            foreach (Key key in held) if (this[key].wasPressedThisFrame) onKeyDown?.Invoke(key);
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>One key's state: down, and whether it went down this frame.</summary>
    public class KeyControl
    {
        private int _downFrame = -1;

        internal KeyControl(Key key) => keyCode = key;

        public Key keyCode { get; }
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && _downFrame == Time.frameCount;

        internal void Set(bool down)
        {
            if (down && !isPressed) _downFrame = Time.frameCount;
            isPressed = down;
        }
    }
}
