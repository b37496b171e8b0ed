// Stand-in for Unity's engine core (UnityEngine): objects, game objects in a parent chain,
// components and behaviours whose messages (Awake, OnEnable, OnDisable, Update, OnDestroy) are
// called by reflection as Unity calls them, frame time, and the enums ModSettings names. Engine
// plays Unity's player loop for the example host. Awake runs as a component is added, even on an
// inactive object, so a screen's tree exists before it first shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace UnityEngine
{
    /// <summary>The legacy input API's key names, which BepInEx's shortcuts are built on.</summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Pause, Escape, Space, Quote, Comma, Minus, Period, Slash,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon, Equals, LeftBracket, Backslash, RightBracket, BackQuote,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Numlock, CapsLock, ScrollLock,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        AltGr, Print, Menu,
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum FindObjectsInactive { Exclude, Include }

    /// <summary>Frame time, advanced by the player loop: 60 frames to the second.</summary>
    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Mathf
    {
        /// <summary>Equal within a millionth of the larger size.</summary>
        public static bool Approximately(float a, float b) =>
            Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    /// <summary>Anything the engine keeps: game objects and their components.</summary>
    public class Object
    {
        /// <summary>Every game object not yet destroyed, in the order made.</summary>
        internal static readonly List<GameObject> Live = new List<GameObject>();

        public string name { get; set; }

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            foreach (GameObject gameObject in Live)
            {
                if (findObjectsInactive == FindObjectsInactive.Include || gameObject.activeInHierarchy)
                {
                    T found = gameObject.GetComponent<T>();
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>Disables the object and its children, then destroys them: OnDestroy runs.</summary>
        public static void Destroy(GameObject gameObject)
        {
            gameObject.SetActive(false);
            gameObject.transform.SetParent(null);
            gameObject.Broadcast("OnDestroy", all: true);
        }
    }

    /// <summary>Places a game object under a parent.</summary>
    public sealed class Transform
    {
        internal readonly List<Transform> Children = new List<Transform>();

        internal Transform(GameObject gameObject) => this.gameObject = gameObject;

        public GameObject gameObject { get; }
        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            Live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            component.Send("Awake");
            if (activeInHierarchy) component.Send("OnEnable");
            return component;
        }

        public T GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

        /// <summary>OnEnable or OnDisable runs on each behaviour whose activeInHierarchy changes.</summary>
        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) Broadcast(value ? "OnEnable" : "OnDisable", all: false);
        }

        /// <summary>
        /// Sends a message to this object's components and its children's, skipping inactive
        /// children unless all; with all, the objects are also forgotten.
        /// </summary>
        internal void Broadcast(string message, bool all)
        {
            foreach (Component component in _components.ToList()) component.Send(message);
            if (all) Live.Remove(this);
            foreach (Transform child in transform.Children.ToList())
                if (all || child.gameObject.activeSelf) child.gameObject.Broadcast(message, all);
        }

        /// <summary>Runs Update on the behaviours of every active object.</summary>
        internal static void UpdateAll()
        {
            foreach (GameObject gameObject in Live.ToList())
                if (gameObject.activeInHierarchy)
                    foreach (Component component in gameObject._components.ToList()) component.Send("Update");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        /// <summary>The first T on this object or a parent; inactive ones only when asked.</summary>
        public T GetComponentInParent<T>(bool includeInactive) where T : class
        {
            for (Transform at = transform; at != null; at = at.parent)
            {
                T found = includeInactive || at.gameObject.activeInHierarchy ? at.gameObject.GetComponent<T>() : null;
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Calls the message method of that name, private or not, declared by the most derived
        /// class that has one. An exception is logged, and the loop goes on, as in Unity.
        /// </summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(this, null); }
                catch (TargetInvocationException e) { Engine.LogException(e.InnerException); }
                return;
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Unity's player loop, as the example host runs it.</summary>
    public static class Engine
    {
        /// <summary>A new game: no objects or panels, a keyboard with no key down.</summary>
        public static void Start()
        {
            Object.Live.Clear();
            Panel.Live.Clear();
            Keyboard.current = new Keyboard();
        }

        /// <summary>
        /// One frame, with these keys down for it alone: time advances, the keys go down and the
        /// game's input handlers run, then Update on active behaviours, then each panel's scheduled
        /// work and layout, and the keys go up.
        /// </summary>
        public static void RunFrame(params Key[] pressed)
        {
            Time.frameCount++;
            Time.unscaledTime = Time.frameCount / 60f;
            Keyboard.current.Update(pressed);
            GameObject.UpdateAll();
            foreach (Panel panel in Panel.Live.ToList()) panel.Update();
            Keyboard.current.Update(Array.Empty<Key>());
        }

        /// <summary>As the game quits: every object is disabled, then destroyed.</summary>
        public static void Quit()
        {
            List<GameObject> roots = Object.Live.Where(g => g.transform.parent == null).ToList();
            foreach (GameObject root in roots) root.SetActive(false);
            foreach (GameObject root in roots) Object.Destroy(root);
        }

        internal static void LogException(Exception e) => Console.WriteLine("[Error  :Unity] " + e);
    }
}
