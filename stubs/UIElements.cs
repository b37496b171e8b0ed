// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the element tree, classes, inline and
// resolved style, queries, events dispatched trickle-down, at the target and bubbling up, focus
// and navigation, the controls ModSettings builds, style sheets, and a panel whose update runs
// scheduled work and a layout pass that resolves font sizes. Nothing is drawn: the example host
// prints the tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum FlexDirection { Column, Row }
    public enum WhiteSpace { Normal, NoWrap }
    public enum TrickleDown { NoTrickleDown, TrickleDown }
    public enum ScrollViewMode { Vertical, Horizontal }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public delegate void EventCallback<in T>(T evt);

    /// <summary>The style an element is given in code; a zero font size is unset.</summary>
    public sealed class InlineStyle
    {
        public DisplayStyle display;
        public FlexDirection flexDirection;
        public WhiteSpace whiteSpace;
        public float opacity = 1f, fontSize, flexGrow, marginLeft, marginTop, marginBottom;
        public FontStyle unityFontStyleAndWeight;
        public TextAnchor unityTextAlign;
    }

    /// <summary>The style as the last layout pass resolved it.</summary>
    public sealed class ResolvedStyle
    {
        public float fontSize { get; internal set; }
    }

    public sealed class StyleSheet
    {
        public string name;
    }

    /// <summary>The style sheets an element carries, by reference.</summary>
    public sealed class StyleSheetSet
    {
        private readonly List<StyleSheet> _sheets = new List<StyleSheet>();

        public int count => _sheets.Count;
        public StyleSheet this[int index] => _sheets[index];
        public void Add(StyleSheet styleSheet) => _sheets.Add(styleSheet);
    }

    /// <summary>Work an element has queued for its panel's next update.</summary>
    public sealed class Scheduler
    {
        internal readonly List<Action> Pending = new List<Action>();

        public void Execute(Action timerUpdateEvent) => Pending.Add(timerUpdateEvent);
    }

    public class VisualElement
    {
        /// <summary>The font size resolved where the style sets none.</summary>
        public const float DefaultFontSize = 30f;

        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<string> _classes = new List<string>();
        private readonly List<(Type Type, Action<EventBase> Callback, bool TrickleDown)> _callbacks =
            new List<(Type, Action<EventBase>, bool)>();
        private bool _enabledSelf = true;

        /// <summary>Whether a layout pass has resolved this element since it joined its panel.</summary>
        internal bool LaidOut;

        public string name { get; set; }
        public object userData { get; set; }
        public bool focusable { get; set; }
        public VisualElement parent { get; private set; }
        public Panel panel { get; internal set; }
        public InlineStyle style { get; } = new InlineStyle();
        public ResolvedStyle resolvedStyle { get; } = new ResolvedStyle();
        public StyleSheetSet styleSheets { get; } = new StyleSheetSet();
        public Scheduler schedule { get; } = new Scheduler();

        /// <summary>Where Add, Insert, IndexOf, RemoveAt, Clear and childCount work.</summary>
        public virtual VisualElement contentContainer => this;

        public int childCount => contentContainer._children.Count;
        public bool enabledSelf => _enabledSelf;
        public bool enabledInHierarchy => _enabledSelf && (parent == null || parent.enabledInHierarchy);

        /// <summary>Focusable, enabled and not itself hidden; a hidden ancestor does not count.</summary>
        public bool canGrabFocus => focusable && enabledInHierarchy && style.display != DisplayStyle.None;

        /// <summary>Neither this element nor an ancestor is hidden.</summary>
        internal bool Displayed => style.display != DisplayStyle.None && (parent == null || parent.Displayed);

        /// <summary>The element's own children, a ScrollView's content container among them.</summary>
        public IEnumerable<VisualElement> Children() => _children;

        public void Add(VisualElement child) => Insert(childCount, child);

        public void Insert(int index, VisualElement element) => contentContainer.InsertChild(index, element);

        public int IndexOf(VisualElement element) => contentContainer._children.IndexOf(element);

        public void RemoveAt(int index) => contentContainer._children[index].RemoveFromHierarchy();

        public void Clear()
        {
            while (childCount > 0) RemoveAt(childCount - 1);
        }

        public void RemoveFromHierarchy()
        {
            if (parent == null) return;
            parent._children.Remove(this);
            parent = null;
            if (panel != null) Detach();
        }

        /// <summary>True when child is this element or lies under it.</summary>
        public bool Contains(VisualElement child)
        {
            for (VisualElement at = child; at != null; at = at.parent)
                if (at == this) return true;
            return false;
        }

        internal void InsertChild(int index, VisualElement child)
        {
            child.RemoveFromHierarchy();
            _children.Insert(index, child);
            child.parent = this;
            if (panel != null)
                foreach (VisualElement element in child.Descendants()) element.panel = panel;
        }

        /// <summary>Each element leaving the panel is told, and loses focus.</summary>
        private void Detach()
        {
            foreach (VisualElement element in Descendants().ToList())
            {
                element.SendEvent(new DetachFromPanelEvent());
                element.panel.focusController.Forget(element);
                element.panel = null;
                element.LaidOut = false;
            }
        }

        /// <summary>This element, then everything under it in tree order.</summary>
        internal IEnumerable<VisualElement> Descendants()
        {
            yield return this;
            foreach (VisualElement child in _children.ToList())
                foreach (VisualElement element in child.Descendants())
                    yield return element;
        }

        /// <summary>This element and everything under it of type T, in tree order.</summary>
        public List<T> Query<T>() where T : VisualElement => Descendants().OfType<T>().ToList();

        /// <summary>The first element, this one included, of type T with that name and class.</summary>
        public T Q<T>(string name = null, string className = null) where T : VisualElement =>
            Descendants().OfType<T>().FirstOrDefault(e => (name == null || e.name == name) && (className == null || e.ClassListContains(className)));

        public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);

        public T GetFirstAncestorOfType<T>() where T : VisualElement
        {
            for (VisualElement at = parent; at != null; at = at.parent)
                if (at is T found) return found;
            return null;
        }

        public void AddToClassList(string className)
        {
            if (!_classes.Contains(className)) _classes.Add(className);
        }

        public void RemoveFromClassList(string className) => _classes.Remove(className);
        public bool ClassListContains(string cls) => _classes.Contains(cls);
        public IEnumerable<string> GetClasses() => _classes.ToList();

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        /// <summary>A disabled element, and everything under it, takes no input and no focus.</summary>
        public void SetEnabled(bool value) => _enabledSelf = value;

        public void Focus()
        {
            if (canGrabFocus) panel?.focusController.SwitchFocus(this);
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase =>
            _callbacks.Add((typeof(TEventType), e => callback((TEventType)e), useTrickleDown == TrickleDown.TrickleDown));

        /// <summary>
        /// Dispatches at once: down from the root through the trickle-down callbacks, at this
        /// element through all of its own, then up through the others, until one stops it; then
        /// the default action. Input to a disabled element is dropped.
        /// </summary>
        public void SendEvent(EventBase evt)
        {
            if (evt.IsInput && !enabledInHierarchy) return;
            evt.target = this;
            var ancestors = new List<VisualElement>();
            if (evt.Propagates)
                for (VisualElement at = parent; at != null; at = at.parent) ancestors.Add(at);
            for (int i = ancestors.Count - 1; i >= 0 && !evt.Stopped; i--) ancestors[i].Invoke(evt, trickleDown: true);
            if (!evt.Stopped)
            {
                Invoke(evt, trickleDown: true);
                Invoke(evt, trickleDown: false);
            }
            foreach (VisualElement ancestor in ancestors)
            {
                if (evt.Stopped) break;
                ancestor.Invoke(evt, trickleDown: false);
            }
            try { ExecuteDefaultAction(evt); }
            catch (Exception e) { Engine.LogException(e); }
        }

        private void Invoke(EventBase evt, bool trickleDown)
        {
            foreach (var (type, callback, trickle) in _callbacks.ToList())
            {
                if (type != evt.GetType() || trickle != trickleDown) continue;
                try { callback(evt); }
                catch (Exception e) { Engine.LogException(e); }
            }
        }

        /// <summary>A pointer down takes focus; a navigation move goes on to the focus controller.</summary>
        protected virtual void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is PointerDownEvent) Focus();
            else if (evt is NavigationMoveEvent move && !move.FocusIgnored) panel?.focusController.Navigate(this, move.direction);
        }
    }

    /// <summary>A tree shown on screen, its focus, and its per-frame update.</summary>
    public sealed class Panel
    {
        /// <summary>Every panel the player loop updates.</summary>
        internal static readonly List<Panel> Live = new List<Panel>();

        public Panel()
        {
            visualTree = new VisualElement { name = "root", panel = this };
            focusController = new FocusController(this);
            Live.Add(this);
        }

        public VisualElement visualTree { get; }
        public FocusController focusController { get; }

        /// <summary>
        /// Runs the work scheduled by attached elements, then lays out: each element newly in the
        /// panel, or whose font size changed, resolves it and gets a GeometryChangedEvent.
        /// </summary>
        internal void Update()
        {
            foreach (VisualElement element in visualTree.Descendants().ToList())
            {
                List<Action> work = element.schedule.Pending.ToList();
                element.schedule.Pending.Clear();
                foreach (Action action in work)
                {
                    try { action(); }
                    catch (Exception e) { Engine.LogException(e); }
                }
            }
            foreach (VisualElement element in visualTree.Descendants().ToList())
            {
                float size = element.style.fontSize > 0f ? element.style.fontSize : VisualElement.DefaultFontSize;
                if (element.LaidOut && size == element.resolvedStyle.fontSize) continue;
                element.LaidOut = true;
                element.resolvedStyle.fontSize = size;
                element.SendEvent(new GeometryChangedEvent());
            }
        }
    }

    /// <summary>Which element has focus, and where navigation takes it.</summary>
    public sealed class FocusController
    {
        private readonly Panel _panel;

        internal FocusController(Panel panel) => _panel = panel;

        public VisualElement focusedElement { get; private set; }

        /// <summary>Keeps the focus where it is for this navigation event.</summary>
        public void IgnoreEvent(EventBase evt) => evt.FocusIgnored = true;

        internal void SwitchFocus(VisualElement element)
        {
            if (element == focusedElement) return;
            VisualElement left = focusedElement;
            focusedElement = element;
            left?.SendEvent(new FocusOutEvent());
            element.SendEvent(new FocusInEvent());
        }

        internal void Forget(VisualElement element)
        {
            if (focusedElement == element) focusedElement = null;
        }

        /// <summary>Down and Right go to the next shown element that can take focus, Up and Left to the one before.</summary>
        internal void Navigate(VisualElement from, NavigationMoveEvent.Direction direction)
        {
            List<VisualElement> order = _panel.visualTree.Query<VisualElement>().Where(e => e.canGrabFocus && e.Displayed).ToList();
            bool forward = direction == NavigationMoveEvent.Direction.Down || direction == NavigationMoveEvent.Direction.Right;
            int index = order.IndexOf(from) + (forward ? 1 : -1);
            if (index >= 0 && index < order.Count) order[index].Focus();
        }
    }

    public abstract class EventBase
    {
        public VisualElement target { get; internal set; }
        internal bool Stopped, FocusIgnored;
        internal virtual bool Propagates => true;
        internal virtual bool IsInput => false;

        public void StopPropagation() => Stopped = true;
    }

    public sealed class FocusInEvent : EventBase { }
    public sealed class FocusOutEvent : EventBase { }

    public sealed class GeometryChangedEvent : EventBase
    {
        internal override bool Propagates => false;
    }

    public sealed class DetachFromPanelEvent : EventBase
    {
        internal override bool Propagates => false;
    }

    public sealed class PointerDownEvent : EventBase
    {
        internal override bool IsInput => true;
    }

    public sealed class ClickEvent : EventBase
    {
        internal override bool IsInput => true;
    }

    public sealed class NavigationSubmitEvent : EventBase
    {
        internal override bool IsInput => true;
    }

    public sealed class NavigationMoveEvent : EventBase
    {
        public enum Direction { None, Left, Up, Right, Down }

        public NavigationMoveEvent(Direction direction) => this.direction = direction;

        public Direction direction { get; }
        internal override bool IsInput => true;
    }

    public sealed class ChangeEvent<T> : EventBase
    {
        public ChangeEvent(T newValue) => this.newValue = newValue;

        public T newValue { get; }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) => this.text = text;
    }

    /// <summary>Raises clicked on a click or a submit.</summary>
    public class Button : TextElement
    {
        public Button() => focusable = true;

        public event Action clicked;

        protected override void ExecuteDefaultAction(EventBase evt)
        {
            base.ExecuteDefaultAction(evt);
            if (evt is ClickEvent || evt is NavigationSubmitEvent) clicked?.Invoke();
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            ((VisualElement)control).RegisterCallback(callback);
            return true;
        }
    }

    /// <summary>A control holding a value; setting a different one sends a ChangeEvent.</summary>
    public abstract class BaseField<T> : VisualElement, INotifyValueChanged<T>
    {
        private T _value;

        protected BaseField() => focusable = true;

        public T value
        {
            get => _value;
            set
            {
                T previous = _value;
                SetValueWithoutNotify(value);
                if (!EqualityComparer<T>.Default.Equals(previous, _value)) SendEvent(new ChangeEvent<T>(_value));
            }
        }

        public virtual void SetValueWithoutNotify(T newValue) => _value = newValue;
    }

    public class TextField : BaseField<string>
    {
        /// <summary>The value changes when the text is committed, not per keystroke.</summary>
        public bool isDelayed { get; set; }
    }

    /// <summary>A value kept between the two ends.</summary>
    public class Slider : BaseField<float>
    {
        public Slider(float start, float end)
        {
            lowValue = start;
            highValue = end;
        }

        public float lowValue { get; }
        public float highValue { get; }

        public override void SetValueWithoutNotify(float newValue) => base.SetValueWithoutNotify(Math.Clamp(newValue, lowValue, highValue));
    }

    /// <summary>
    /// A choice among strings. A pointer down or a submit opens its menu, an element of class
    /// unity-base-dropdown on the panel's tree holding one label a choice; a click on a label
    /// picks it and closes the menu.
    /// </summary>
    public class DropdownField : BaseField<string>
    {
        private VisualElement _menu;

        public DropdownField(List<string> choices, int index)
        {
            this.choices = choices;
            if (index >= 0) SetValueWithoutNotify(choices[index]);
        }

        public List<string> choices { get; set; }

        protected override void ExecuteDefaultAction(EventBase evt)
        {
            base.ExecuteDefaultAction(evt);
            if ((evt is PointerDownEvent || evt is NavigationSubmitEvent) && panel != null && _menu?.panel == null) Open();
        }

        private void Open()
        {
            _menu = new VisualElement();
            _menu.AddToClassList("unity-base-dropdown");
            foreach (string choice in choices)
            {
                var item = new Label(choice);
                item.RegisterCallback<ClickEvent>(_ =>
                {
                    _menu.RemoveFromHierarchy();
                    value = choice;
                });
                _menu.Add(item);
            }
            panel.visualTree.Add(_menu);
        }
    }

    /// <summary>Holds its children in a content container; nothing scrolls, since nothing is drawn.</summary>
    public class ScrollView : VisualElement
    {
        private readonly VisualElement _content = new VisualElement { name = "unity-content-container" };

        public ScrollView(ScrollViewMode scrollViewMode) => InsertChild(0, _content);

        public override VisualElement contentContainer => _content;
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }

        /// <summary>The element last scrolled into view.</summary>
        public VisualElement scrolledTo { get; private set; }

        public void ScrollTo(VisualElement child) => scrolledTo = child;
    }
}
