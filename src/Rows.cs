using System;
using System.Collections.Generic;
using Trash;
using UnityEngine;
using UnityEngine.UIElements;

namespace ModSettings
{
    /// <summary>
    /// Builders for one row's control. Every field refreshes through
    /// SetValueWithoutNotify so repainting never writes back.
    /// </summary>
    internal static class Rows
    {
        /// <summary>
        /// A row for one setting: the name and its description under it.
        /// </summary>
        public static SettingRow Row(string label, string description = null)
        {
            var row = new SettingRow();
            var cell = new VisualElement();
            cell.AddToClassList("setting-label");
            cell.style.flexDirection = FlexDirection.Column;

            var name = new Label(label);
            name.AddToClassList("options-text");
            cell.Add(name);

            if (!string.IsNullOrEmpty(description))
            {
                var note = new Label(description);
                note.AddToClassList("options-text");
                note.style.whiteSpace = WhiteSpace.Normal;
                note.style.opacity = 0.7f;

                // Set from the name's measured size, and again whenever that
                // size changes, so the description keeps this scale rather
                // than the stylesheet's.
                name.RegisterCallback<GeometryChangedEvent>(_ =>
                {
                    // The description is drawn at 0.6 of the name's size; a 30px name gives an
                    // 18px description. The 0.5 tolerance skips rewrites that would only
                    // re-trigger layout, and a zero size before layout is skipped.
                    float size = name.resolvedStyle.fontSize * 0.6f;
                    if (size > 0f && Math.Abs(note.resolvedStyle.fontSize - size) > 0.5f)
                        note.style.fontSize = size;
                });

                cell.Add(note);
            }

            row.Add(cell);
            return row;
        }

        /// <summary>
        /// A single button for a short set: a click or right moves to the next
        /// choice, left to the previous. <c>refresh</c> repaints the label
        /// without firing a change.
        /// </summary>
        public static Button Cycle(SettingRow row, Func<string> text, Action next, Action previous, out Action refresh)
        {
            var cell = new VisualElement();
            cell.AddToClassList("cycle-control");

            var button = new Button();
            button.AddToClassList("options-text");
            button.AddToClassList("cycle-btn");
            button.AddToClassList("cycle-btn-single");

            void Update() => button.text = text();
            button.clicked += () => { next(); Update(); };
            button.RegisterCallback<NavigationMoveEvent>(evt =>
            {
                // Left and right step through the choices instead of moving
                // focus.
                if (evt.direction != NavigationMoveEvent.Direction.Left
                    && evt.direction != NavigationMoveEvent.Direction.Right) return;
                // The focus controller is read before the handlers run, in case they change the
                // tree.
                var focus = button.panel?.focusController;
                if (evt.direction == NavigationMoveEvent.Direction.Left) previous();
                else next();
                Update();
                evt.StopPropagation();
                // Telling the focus controller to ignore the event keeps focus on the button after
                // the step.
                focus?.IgnoreEvent(evt);
            });

            cell.Add(button);
            row.Add(cell);
            Update();

            refresh = Update;
            return button;
        }

        /// <summary>
        /// A slider with its current value displayed, for numbers that read
        /// better as a position than as typed text.
        /// </summary>
        public static Slider Slider(SettingRow row, float low, float high, bool integer,
                                    Func<float> get, Action<float> set, out Action refresh)
        {
            var cell = new VisualElement();
            cell.AddToClassList("setting-control");

            var valueLabel = new Label();
            valueLabel.AddToClassList("options-text");
            valueLabel.AddToClassList("slider-value-label");

            var slider = new Slider(low, high);
            slider.AddToClassList("setting-slider");
            slider.RegisterValueChangedCallback(e =>
            {
                // Integer sliders land on whole numbers, others on the step ValueParsing derives
                // from the range, and the handle is moved to the snapped value without firing
                // again.
                float value = integer
                    ? (float)ValueParsing.SnapInteger(e.newValue)
                    : ValueParsing.RoundToStep(e.newValue, low, high);
                slider.SetValueWithoutNotify(value);
                valueLabel.text = ValueParsing.FormatSlider(value, integer);

                // The snapped value is shown at once; the guard skips writing
                // a value that is already set.
                if (!Mathf.Approximately(value, get()))
                    set(value);
            });

            cell.Add(valueLabel);
            cell.Add(slider);
            row.Add(cell);

            refresh = () =>
            {
                float value = get();
                slider.SetValueWithoutNotify(value);
                valueLabel.text = ValueParsing.FormatSlider(value, integer);
            };
            refresh();

            return slider;
        }

        /// <summary>
        /// A drop-down with a plain tab to its left, so the choice reads the
        /// same as every other tab-styled option.
        /// </summary>
        public static DropdownField Dropdown(SettingRow row, List<string> labels,
                                             Func<int> getIndex, Func<string> currentLabel, Action<int> setIndex,
                                             VisualElement skinRoot, out Action refresh)
        {
            // Index -1 starts with no choice shown; refresh sets the real one just below.
            var dropdown = new DropdownField(labels, -1);
            dropdown.AddToClassList("options-text");
            dropdown.AddToClassList("setting-dropdown");

            // The menu is built when it opens on a click or submit, so it is
            // skinned on the next scheduled tick after either.
            dropdown.RegisterCallback<PointerDownEvent>(_ => skinRoot.schedule.Execute(() => SkinOpenDropdown(skinRoot)));
            dropdown.RegisterCallback<NavigationSubmitEvent>(_ => skinRoot.schedule.Execute(() => SkinOpenDropdown(skinRoot)));

            dropdown.RegisterValueChangedCallback(_ =>
            {
                // The value is mapped back by its shown label, so two choices with the same label
                // resolve to the first.
                int i = labels.IndexOf(dropdown.value);
                if (i >= 0) setIndex(i);
            });

            row.Add(dropdown);
            refresh = () =>
            {
                int index = getIndex();
                // A value outside the list still shows, as its own label, rather than a blank
                // field.
                dropdown.SetValueWithoutNotify(index >= 0 ? labels[index] : currentLabel());
            };
            refresh();
            return dropdown;
        }

        /// <summary>
        /// Brings a menu this mod opened onto its own styles. UI Toolkit draws
        /// the choices on the dropdown's panel, separate from the screen's
        /// stylesheets, so rules on the screen never reach them. The sheets are
        /// referenced, never copied, and this runs at most once per menu.
        /// </summary>
        private static void SkinOpenDropdown(VisualElement skinRoot)
        {
            // Only the first open menu on the panel is found; the class marker stops the sheets
            // being added twice when both events fire.
            var menu = skinRoot.panel?.visualTree.Q(className: "unity-base-dropdown");
            if (menu == null || menu.ClassListContains("trash-dropdown-skinned")) return;
            menu.AddToClassList("trash-dropdown-skinned");
            for (int i = 0; i < skinRoot.styleSheets.count; i++)
                menu.styleSheets.Add(skinRoot.styleSheets[i]);
        }

        /// <summary>
        /// A text field for an open-ended value. Changes apply when the field
        /// is left rather than on every keystroke, and when the commit fails
        /// the field shows the current value again.
        /// </summary>
        public static TextField Text(SettingRow row, Func<string> get, Func<string, bool> commit, out Action refresh)
        {
            var cell = new VisualElement();
            cell.AddToClassList("setting-control");

            // Delayed means the change event fires on leaving the field or on Enter, not per
            // keystroke.
            var field = new TextField { isDelayed = true };
            field.AddToClassList("options-text");
            field.style.flexGrow = 1f;

            void Update() => field.SetValueWithoutNotify(get());
            field.RegisterValueChangedCallback(e =>
            {
                // A rejected value is replaced by the stored one, so the field never shows text
                // that was not saved.
                if (!commit(e.newValue)) Update();
            });

            cell.Add(field);
            row.Add(cell);
            Update();

            refresh = Update;
            return field;
        }

        /// <summary>
        /// Text that only reports: the open kinds get a plain line instead of
        /// an editor, which is honester than a control that cannot do anything
        /// with what it shows.
        /// </summary>
        public static Label ReadOnly(SettingRow row, Func<string> text, out Action refresh)
        {
            var cell = new VisualElement();
            cell.AddToClassList("setting-control");

            var label = new Label();
            label.AddToClassList("options-text");
            label.style.opacity = 0.7f;
            cell.Add(label);
            row.Add(cell);

            // The text is read again on every refresh, so a changed value shows without rebuilding
            // the row.
            Action update = () => label.text = text();
            update();
            refresh = update;
            return label;
        }

        /// <summary>
        /// A quiet note along the bottom of a row, hidden until it means
        /// something.
        /// </summary>
        public static Label Note(SettingRow row, string text)
        {
            var label = new Label(text);
            label.AddToClassList("options-text");
            label.style.opacity = 0.7f;
            label.style.marginLeft = 12f;
            // Hidden at first; the editor shows it once a write succeeds.
            label.style.display = DisplayStyle.None;
            row.Add(label);
            return label;
        }

        /// <summary>
        /// The name of a mod, or of a shared section, drawn above its group of
        /// rows.
        /// </summary>
        public static void Heading(VisualElement parent, string text)
        {
            var label = new Label(text);
            label.AddToClassList("options-text");
            label.style.unityFontStyleAndWeight = FontStyle.Bold;
            label.style.marginTop = 18f;
            label.style.marginBottom = 6f;
            parent.Add(label);
        }

        /// <summary>
        /// A full line of placeholder text, for the stub pages.
        /// </summary>
        public static void Message(VisualElement parent, string text)
        {
            var label = new Label(text);
            label.AddToClassList("options-text");
            label.style.marginTop = 24f;
            label.style.unityTextAlign = TextAnchor.MiddleCenter;
            parent.Add(label);
        }
    }
}
