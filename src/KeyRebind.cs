using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using Trash;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UIElements;

namespace ModSettings;

/// <summary>
/// Rebind capture for the mod settings page.
/// </summary>
/// <remarks>
/// Captured through the new Input System; the binding is still stored in the legacy
/// <c>KeyboardShortcut</c> format BepInEx reads.
/// </remarks>
internal static class KeyRebind
{
    private static Button _listening;
    private static Func<object, bool> _set;
    private static Action _restore;
    private static int _startFrame;

    /// <summary>True while a key is being captured.</summary>
    public static bool Listening => _listening != null;

    /// <summary>
    /// True while capturing and for the frame after capture ended, so a cancel press that ended
    /// capture is not also taken as a Back.
    /// </summary>
    public static bool ConsumesCancel => _listening != null || Time.frameCount - _cancelledFrame <= 1;

    /// <summary>
    /// A button showing the binding, capturing the next keypress when clicked. <paramref name="refresh"/>
    /// puts the binding back as configured.
    /// </summary>
    public static Button Create(SettingRow row, ConfigEntryBase entry, Func<object, bool> set, out Action refresh)
    {
        VisualElement frame = new VisualElement();
        frame.AddToClassList("cycle-control");

        Button button = new Button();
        button.AddToClassList("options-text");
        button.AddToClassList("cycle-btn");
        button.AddToClassList("cycle-btn-single");

        Action show = () =>
        {
            // A button mid-capture keeps its prompt instead of the stored binding.
            if (_listening == button) return;
            KeyboardShortcut binding = (KeyboardShortcut)entry.BoxedValue;
            button.text = binding.MainKey == KeyCode.None ? "Not bound" : binding.ToString();
        };
        button.clicked += () =>
        {
            if (_listening == button) return;
            // Only one button captures at a time; clicking a second button cancels the first one's
            // capture.
            Cancel();
            _listening = button;
            _set = set;
            _restore = show;
            // Recorded so Tick skips this frame and the click cannot bind its own key.
            _startFrame = Time.frameCount;
            button.text = "Press a key…";
        };

        // Leaving the panel ends capture rather than leaving it armed.
        button.RegisterCallback<DetachFromPanelEvent>(_ => { if (_listening == button) Cancel(); });

        frame.Add(button);
        row.Add(frame);
        show();
        refresh = show;
        return button;
    }

    /// <summary>
    /// Ends capture without applying, restoring the button to what is configured. No-op otherwise.
    /// </summary>
    public static void Cancel()
    {
        if (_listening == null) return;
        Action restore = _restore;
        End();
        restore?.Invoke();
    }

    /// <summary>
    /// Drives a pending capture; call once per frame.
    /// </summary>
    /// <remarks>
    /// <para>Capture starts on the next frame, so the click that opened it cannot bind its own key.</para>
    /// <para>Escape cancels; Backspace clears the binding.</para>
    /// </remarks>
    public static void Tick()
    {
        if (_listening == null) return;
        // A button that left its panel cannot show a result, so capture ends.
        if (_listening.panel == null) { Cancel(); return; }
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null || Time.frameCount == _startFrame) return;
        // Escape is checked before the key scan, so it can never be bound.
        if (keyboard.escapeKey.wasPressedThisFrame) { Cancel(); return; }

        // Any non-modifier key, chorded with the modifiers held, like every shortcut BepInEx stores.
        foreach (KeyControl key in keyboard.allKeys)
        {
            if (key == null || !key.wasPressedThisFrame) continue;
            // Modifiers alone do not finish capture; they are read as held keys once a main key
            // arrives.
            if (!Hotkey.TryGetKeyCode(key.keyCode, out KeyCode code) || KeyNames.IsModifier(code.ToString())) continue;

            // Copied before End clears them, since End must run first for Listening to be false
            // when the setter runs.
            Func<object, bool> commit = _set;
            Action restore = _restore;
            End();
            // Backspace stores an empty shortcut, unbinding the setting.
            commit(code == KeyCode.Backspace ? KeyboardShortcut.Empty : new KeyboardShortcut(code, HeldModifiers(keyboard)));
            restore();
            return;
        }
    }

    /// <summary>
    /// Ends capture and forgets the button.
    /// </summary>
    private static void End()
    {
        _listening = null;
        _set = null;
        _restore = null;
        // Recorded so ConsumesCancel still swallows the cancel press on the next frame.
        _cancelledFrame = Time.frameCount;
    }

    /// <summary>
    /// The frame on which capture last ended, read by <see cref="ConsumesCancel"/>.
    /// </summary>
    private static int _cancelledFrame = -10;

    private static KeyCode[] HeldModifiers(Keyboard keyboard)
    {
        List<KeyCode> held = new List<KeyCode>();
        if (keyboard.leftCtrlKey.isPressed) held.Add(KeyCode.LeftControl);
        if (keyboard.rightCtrlKey.isPressed) held.Add(KeyCode.RightControl);
        if (keyboard.leftShiftKey.isPressed) held.Add(KeyCode.LeftShift);
        if (keyboard.rightShiftKey.isPressed) held.Add(KeyCode.RightShift);
        if (keyboard.leftAltKey.isPressed) held.Add(KeyCode.LeftAlt);
        if (keyboard.rightAltKey.isPressed) held.Add(KeyCode.RightAlt);
        if (keyboard.leftMetaKey.isPressed) held.Add(KeyCode.LeftCommand);
        if (keyboard.rightMetaKey.isPressed) held.Add(KeyCode.RightCommand);
        return held.ToArray();
    }
}
