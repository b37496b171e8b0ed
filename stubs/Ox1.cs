// Stand-in for the game's menu framework (namespace Ox1): menu scenes, the stack that shows the
// top one of its scenes on its own panel, and the manager's list of open stacks. Escape is read as
// a cancel on each open stack's active scene.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Ox1
{
    /// <summary>One screen of a menu stack, active while it is on top.</summary>
    public class MenuScene : MonoBehaviour
    {
        /// <summary>The name of the element that takes focus when the scene shows.</summary>
        public string DefaultFocusElementName;

        /// <summary>Back: closes this scene, showing the one under it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnNavigationCancel() => GetComponentInParent<MenuSceneStack>(true).Pop(this);
    }

    /// <summary>Scenes shown one at a time, the last pushed on top, on the stack's own panel.</summary>
    public class MenuSceneStack : MonoBehaviour
    {
        private readonly List<MenuScene> _scenes = new List<MenuScene>();

        /// <summary>The panel the stack's scenes draw their trees on.</summary>
        public Panel Panel { get; } = new Panel();

        /// <summary>Hides the top scene and shows this one on top of it.</summary>
        public void PushActiveScene(MenuScene scene)
        {
            if (_scenes.Count > 0) _scenes[_scenes.Count - 1].gameObject.SetActive(false);
            _scenes.Add(scene);
            Show(scene);
        }

        public bool TryGetActiveScene(out MenuScene scene)
        {
            scene = _scenes.LastOrDefault();
            return scene != null;
        }

        /// <summary>Closes the top scene, when it is this one and there is one under it.</summary>
        internal void Pop(MenuScene scene)
        {
            if (_scenes.Count < 2 || _scenes[_scenes.Count - 1] != scene) return;
            _scenes.RemoveAt(_scenes.Count - 1);
            scene.gameObject.SetActive(false);
            Show(_scenes[_scenes.Count - 1]);
        }

        /// <summary>Activates the scene (OnEnable runs), then focuses its default element.</summary>
        private void Show(MenuScene scene)
        {
            scene.gameObject.SetActive(true);
            if (scene.DefaultFocusElementName != null) Panel.visualTree.Q(scene.DefaultFocusElementName)?.Focus();
        }

        private void OnEnable() => Keyboard.current.onKeyDown += OnKeyDown;
        private void OnDisable() => Keyboard.current.onKeyDown -= OnKeyDown;
        private void OnDestroy() => MenuSceneManager.Close(this);

        private void OnKeyDown(Key key)
        {
            if (key == Key.Escape && MenuSceneManager.IsStackOpen(this) && TryGetActiveScene(out MenuScene scene)) scene.OnNavigationCancel();
        }
    }

    /// <summary>The open menu stacks, and whether menus may open at all.</summary>
    public static class MenuSceneManager
    {
        private static readonly List<MenuSceneStack> _stack = new List<MenuSceneStack>();

        public static bool MenusSuppressed { get; set; }

        public static bool IsStackOpen(MenuSceneStack stack) => _stack.Contains(stack);

        /// <summary>Opens a stack on its first scene.</summary>
        public static void Open(MenuSceneStack stack, MenuScene first)
        {
            _stack.Add(stack);
            stack.PushActiveScene(first);
        }

        /// <summary>Closes a stack; a destroyed stack is closed too.</summary>
        public static void Close(MenuSceneStack stack) => _stack.Remove(stack);
    }
}
