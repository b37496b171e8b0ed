/*
 * Lays out the rows of a Unity UI panel named "ModSettings" as a two-column grid, with labels on
 * the left and controls on the right. prepare_panel stretches the panel's row group and scroll
 * content to full width and sets its spacing and padding. Each toggle, slider and button row call,
 * including dropdown through button, first runs prepare_row for the fixed height and label
 * trimming, then reparents its control directly under the row. fit_columns must run after those
 * per-row calls, because it reads the widths they stored in LayoutElement.preferredWidth and
 * expects toggle visuals to be direct row children. It then picks one shared division x for every
 * row.
 */
using Il2CppScheduleOne;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ModSettings
{
    internal static class SettingsLayout
    {
        /// <summary>
        /// Left offset of every label's left edge from the row's left edge, used by both label and
        /// fit_columns.
        /// </summary>
        internal const float label_left = -4f;
        /// <summary>
        /// Gap between a control and its value text, and between a toggle indicator and its text.
        /// </summary>
        const float value_gap = 12f;
        const float row_height = 50f;
        const float row_gap = 10f;
        /// <summary>
        /// Caps control heights below the 50-unit row height; taller controls are clamped or scaled
        /// down to this.
        /// </summary>
        const float control_height_max = 48f;

        /// <summary>
        /// Finds the first VerticalLayoutGroup on the panel or its descendants, including inactive
        /// ones, and makes it and the scroll content span the full width. The group then controls
        /// child sizes, forcing rows to full width but not stretching their height.
        /// </summary>
        internal static VerticalLayoutGroup prepare_panel(GameObject panel, VerticalLayoutGroup native_layout)
        {
            if (panel.name != "ModSettings")
                throw new System.InvalidOperationException("Only the Mods panel can be laid out.");
            var rows = panel.GetComponentInChildren<VerticalLayoutGroup>(true);
            if (rows == null)
                throw new System.InvalidOperationException("Settings panel has no row layout.");
            var scroll = panel.GetComponentInChildren<ScrollRect>(true);
            if (scroll != null && scroll.content != null) stretch_width(scroll.content);
            stretch_width(rows.GetComponent<RectTransform>());
            rows.childControlWidth = true;
            rows.childForceExpandWidth = true;
            rows.childControlHeight = true;
            rows.childForceExpandHeight = false;
            rows.spacing = row_gap;
            // Only the vertical padding comes from native_layout; left and right padding are fixed
            // at 24.
            var padding = native_layout.padding;
            rows.padding = new RectOffset(24, 24, padding.top, padding.bottom);
            return rows;
        }

        /// <summary>
        /// Finds the toggle's row-level visual and the nearest Image above toggleImage as its
        /// indicator background. It then fills the row with the visual, pins the indicator at the
        /// left middle, and fills the rest with the toggle text.
        /// </summary>
        internal static void toggle(GameObject row, UIToggle option)
        {
            prepare_row(row);
            if (option.toggleImage == null) return;
            var visual = option.toggleImage.transform;
            // Stops at 16 levels or when the parent is the row; if toggleImage is already a direct
            // row child, visual stays toggleImage.
            for (var i = 0; i < 16 && visual.parent != null && visual.parent != row.transform; i++)
                visual = visual.parent;
            if (visual.parent != row.transform)
                throw new System.InvalidOperationException(
                    "Toggle visual has no row parent within 16 levels.");
            Image indicator = null;
            // The search starts at the parent, so an Image on toggleImage's own object is not
            // considered, and it stops before reaching the row.
            var ancestor = option.toggleImage.transform.parent;
            for (var i = 0; i < 16 && ancestor != null && ancestor != row.transform; i++)
            {
                indicator = ancestor.GetComponent<Image>();
                if (indicator != null) break;
                ancestor = ancestor.parent;
            }
            if (indicator == null)
                throw new System.InvalidOperationException(
                    "Toggle indicator has no background image.");
            var indicator_rect = indicator.rectTransform;
            var size = indicator_rect.rect.size;
            // Scales both axes so the aspect ratio is kept; for example 40x60 becomes 32x48
            // (factor 0.8), while heights of 48 or less are left unchanged.
            if (size.y > control_height_max) size *= control_height_max / size.y;
            // When the indicator is itself the row-level visual, it cannot be parented under
            // itself, so an empty RectTransform wrapper takes the visual's place.
            if (indicator.transform == visual)
            {
                // The component type list makes the new object carry a RectTransform, which
                // GetComponent<RectTransform> below relies on.
                var control = new GameObject("ToggleControl", new Il2CppSystem.Type[]
                {
                    Il2CppInterop.Runtime.Il2CppType.Of<RectTransform>()
                });
                control.transform.SetParent(row.transform, false);
                control.GetComponent<RectTransform>().sizeDelta = size;
                visual = control.transform;
            }
            var control_rect = visual.GetComponent<RectTransform>();
            // Zero anchors-to-one and zero offsets make the visual fill the whole row rect.
            control_rect.SetParent(row.transform, false);
            control_rect.anchorMin = Vector2.zero;
            control_rect.anchorMax = Vector2.one;
            control_rect.offsetMin = Vector2.zero;
            control_rect.offsetMax = Vector2.zero;
            indicator_rect.SetParent(visual, false);
            indicator_rect.anchorMin = new Vector2(0f, 0.5f);
            indicator_rect.anchorMax = indicator_rect.anchorMin;
            indicator_rect.pivot = new Vector2(0f, 0.5f);
            indicator_rect.anchoredPosition = Vector2.zero;
            indicator_rect.sizeDelta = size;
            if (option.buttonText != null)
            {
                var text = option.buttonText.rectTransform;
                text.SetParent(visual, false);
                text.anchorMin = Vector2.zero;
                text.anchorMax = Vector2.one;
                // Text starts after the indicator plus the gap; for example a 32-wide indicator
                // puts the text's left edge at 44.
                text.offsetMin = new Vector2(size.x + value_gap, 0f);
                text.offsetMax = Vector2.zero;
                option.buttonText.alignment = TextAlignmentOptions.MidlineLeft;
            }
        }

        /// <summary>
        /// Caps the slider height and records its current width as preferredWidth, which
        /// fit_columns later reads as the slider's wanted width. The slider spans the row
        /// horizontally in a vertically centred band, and the value text sits just past the row's
        /// right edge.
        /// </summary>
        internal static void slider(GameObject row, Slider control, TextMeshProUGUI value)
        {
            prepare_row(row);
            var control_rect = control.GetComponent<RectTransform>();
            // The width is read before reparenting, so the value stored comes from the slider's
            // previous parent layout.
            var height = System.Math.Min(control_rect.rect.height, control_height_max);
            var layout = control.GetComponent<LayoutElement>() ?? control.gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth = control_rect.rect.width;
            control_rect.SetParent(row.transform, false);
            control_rect.anchorMin = new Vector2(0f, 0.5f);
            control_rect.anchorMax = new Vector2(1f, 0.5f);
            control_rect.pivot = new Vector2(0.5f, 0.5f);
            // With height 48, the band runs from 24 below to 24 above the row's middle.
            control_rect.offsetMin = new Vector2(0f, -height / 2f);
            control_rect.offsetMax = new Vector2(0f, height / 2f);
            if (value == null) return;
            var text = value.rectTransform;
            text.SetParent(row.transform, false);
            text.anchorMin = new Vector2(1f, 0.5f);
            text.anchorMax = text.anchorMin;
            text.pivot = new Vector2(0f, 0.5f);
            text.anchoredPosition = new Vector2(value_gap, 0f);
            // These horizontal values are provisional; fit_columns re-anchors the value text at x
            // 0 and overwrites its horizontal offsets.
            text.sizeDelta = new Vector2(96f, row_height);
            value.alignment = TextAlignmentOptions.MidlineLeft;
            value.margin = Vector4.zero;
            value.enableWordWrapping = false;
        }

        internal static void dropdown(GameObject row, TMP_Dropdown control)
        {
            // A dropdown is laid out like a button, using its current rect size as the fixed size.
            button(row, control, control.GetComponent<RectTransform>().rect.size);
        }

        internal static void button(GameObject row, Selectable control, Vector2 size)
        {
            prepare_row(row);
            // A finite sqrMagnitude rules out NaN or infinite components, and components whose
            // squares overflow; zero or negative sides are also rejected.
            if (!float.IsFinite(size.sqrMagnitude) || size.x <= 0f || size.y <= 0f)
                throw new System.ArgumentOutOfRangeException("size");
            var rect = control.GetComponent<RectTransform>();
            rect.SetParent(row.transform, false);
            rect.anchorMin = new Vector2(0f, 0.5f);
            rect.anchorMax = rect.anchorMin;
            rect.pivot = new Vector2(0f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            // Only the height is capped at 48; the width stays size.x.
            rect.sizeDelta = new Vector2(size.x, System.Math.Min(size.y, control_height_max));
            var layout = control.GetComponent<LayoutElement>() ?? control.gameObject.AddComponent<LayoutElement>();
            // fit_columns reads this value as the control's wanted width.
            layout.preferredWidth = size.x;
        }

        /// <summary>
        /// Runs two passes. The first pass walks up to 512 row children and pairs each active
        /// non-text row with the next registry entry in order. It measures the widest label text,
        /// each control's width plus value width, and the narrowest row. The second pass places
        /// every label, control and value relative to one shared division.
        /// </summary>
        internal static void fit_columns(Transform rows, Registry registry)
        {
            var labels = new TextMeshProUGUI[registry.count];
            var controls = new RectTransform[registry.count];
            var values = new TextMeshProUGUI[registry.count];
            var control_widths = new float[registry.count];
            var value_widths = new float[registry.count];
            var label_width = 0f;
            var control_width = 0f;
            // Starts at infinity so the first row sets it; if no rows are counted it stays
            // infinite and the check after the loop throws.
            var row_width = float.PositiveInfinity;
            var count = 0;
            for (var i = 0; i < System.Math.Min(rows.childCount, 512); i++)
            {
                var row = rows.GetChild(i).gameObject;
                // Inactive rows and rows whose own object carries text are skipped and do not use
                // up a registry entry.
                if (!row.activeSelf || row.GetComponent<TextMeshProUGUI>() != null)
                    continue;
                // More matching rows than registry entries throws here; fewer is caught after the
                // loop.
                if (count >= registry.count)
                    throw new System.InvalidOperationException("Unexpected Mods row count.");
                var setting = registry.at(count);
                var row_labels = row.GetComponentsInChildren<TextMeshProUGUI>(true);
                TextMeshProUGUI label = null;
                // The label is the first direct row child among the first 32 texts whose name
                // starts with "Option Name" or equals "Label".
                for (var j = 0; j < System.Math.Min(row_labels.Length, 32); j++)
                {
                    if (row_labels[j].transform.parent != row.transform) continue;
                    if (row_labels[j].name.StartsWith("Option Name",
                        System.StringComparison.Ordinal) || row_labels[j].name == "Label")
                    {
                        label = row_labels[j];
                        break;
                    }
                }
                if (label == null) throw new System.InvalidOperationException("Mods row has no label.");
                // Regenerates the text before measuring, so GetPreferredValues uses the label's
                // current font settings.
                label.ForceMeshUpdate(true, true);
                label_width = System.Math.Max(label_width,
                    label.GetPreferredValues(setting.label).x);
                RectTransform control;
                float width;
                if (setting.kind == ControlKind.Slider)
                {
                    control = row.GetComponentInChildren<Slider>(true).GetComponent<RectTransform>();
                    width = control.GetComponent<LayoutElement>().preferredWidth;
                    values[count] = row.GetComponentInChildren<UISlider>(true)?.valueText;
                    var value = values[count];
                    if (value != null)
                    {
                        value.ForceMeshUpdate(true, true);
                        // Takes the widest of the formatted minimum, maximum and current value;
                        // for example widths 10, 30 and 40 give 40.
                        var range = System.Math.Max(
                            value.GetPreferredValues(setting.format(setting.minimum)).x,
                            value.GetPreferredValues(setting.format(setting.maximum)).x);
                        value_widths[count] = System.Math.Max(range,
                            value.GetPreferredValues(setting.format(setting.read())).x);
                    }
                }
                else if (setting.kind == ControlKind.Toggle)
                {
                    var toggle = row.GetComponentInChildren<UIToggle>(true);
                    var visual = toggle.toggleImage.transform;
                    for (var j = 0; j < 16 && visual.parent != row.transform; j++)
                        visual = visual.parent;
                    if (visual.parent != row.transform)
                        throw new System.InvalidOperationException(
                            "Toggle control has no row parent.");
                    control = visual.GetComponent<RectTransform>();
                    // The toggle's wanted width is the width of toggleImage's parent, plus the
                    // gap, plus the width of the text "Off".
                    width = toggle.toggleImage.transform.parent
                        .GetComponent<RectTransform>().rect.width + value_gap
                        + toggle.buttonText.GetPreferredValues("Off").x;
                }
                else
                {
                    Component select = setting.kind == ControlKind.Dropdown
                        ? (Component)row.GetComponentInChildren<TMP_Dropdown>(true)
                        : row.GetComponentInChildren<Button>(true);
                    control = select.GetComponent<RectTransform>();
                    width = control.GetComponent<LayoutElement>().preferredWidth;
                }
                if (!float.IsFinite(width) || width <= 0f)
                    throw new System.InvalidOperationException("Mods control width is invalid.");
                labels[count] = label;
                controls[count] = control;
                control_widths[count] = width;
                // For example, a slider 200 wide with a 40-wide value needs 200 + 12 + 40 = 252.
                var value_width = values[count] != null ? value_gap + value_widths[count] : 0f;
                control_width = System.Math.Max(control_width, width + value_width);
                row_width = System.Math.Min(row_width, row.GetComponent<RectTransform>().rect.width);
                count++;
            }
            if (count != registry.count || !float.IsFinite(row_width) || row_width <= 0f)
                throw new System.InvalidOperationException("Mods rows have no resolved width.");
            // The label column ends 16 units past the widest label, clamped so the widest control
            // plus value still fits. For example, label 150 gives -4 + 150 + 16 = 162; in a
            // 600-wide row with control width 252 the upper bound is 348, so the division is 162.
            var division = System.Math.Clamp(label_left + label_width + 16f, 0f,
                System.Math.Max(0f, row_width - control_width));
            for (var i = 0; i < count; i++)
            {
                var label = labels[i].rectTransform;
                // Zero horizontal anchors make the offsets absolute distances from the row's left
                // edge; vertical anchors and offsets are kept.
                label.anchorMin = new Vector2(0f, label.anchorMin.y);
                label.anchorMax = new Vector2(0f, label.anchorMax.y);
                label.offsetMin = new Vector2(label_left, label.offsetMin.y);
                // The label's right edge stops 16 before the division, leaving a gap before the
                // controls.
                label.offsetMax = new Vector2(division - 16f, label.offsetMax.y);
                var control = controls[i];
                var value_width = values[i] != null ? value_gap + value_widths[i] : 0f;
                // Controls shrink only when the row is too narrow; with row 600, division 162 and
                // value 52, 386 is available, so a 200-wide control keeps 200.
                var width = System.Math.Min(control_widths[i],
                    System.Math.Max(0f, row_width - division - value_width));
                control.anchorMin = new Vector2(0f, control.anchorMin.y);
                control.anchorMax = new Vector2(0f, control.anchorMax.y);
                control.offsetMin = new Vector2(division, control.offsetMin.y);
                control.offsetMax = new Vector2(division + width, control.offsetMax.y);
                var value = values[i];
                if (value == null) continue;
                var text = value.rectTransform;
                text.anchorMin = new Vector2(0f, text.anchorMin.y);
                text.anchorMax = new Vector2(0f, text.anchorMax.y);
                // The value text starts one gap after the control's right edge and is as wide as
                // its measured text.
                text.offsetMin = new Vector2(division + width + value_gap, text.offsetMin.y);
                text.offsetMax = new Vector2(division + width + value_gap + value_widths[i],
                    text.offsetMax.y);
            }
        }

        /// <summary>
        /// Copies font, size, spacing, colour, auto-sizing and alignment from template onto each
        /// direct-child label of the row. Of the rect, only the vertical pivot, anchors, offsets
        /// and margins are copied, so the horizontal placement set by label and fit_columns
        /// survives.
        /// </summary>
        internal static void typography(GameObject row, TextMeshProUGUI template)
        {
            var labels = row.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (var i = 0; i < System.Math.Min(labels.Length, 32); i++)
            {
                var label = labels[i];
                if (label.transform.parent != row.transform) continue;
                if (!label.name.StartsWith("Option Name", System.StringComparison.Ordinal)
                    && label.name != "Label")
                    continue;
                label.font = template.font;
                label.fontSharedMaterial = template.fontSharedMaterial;
                label.fontSize = template.fontSize;
                label.fontWeight = template.fontWeight;
                label.fontStyle = template.fontStyle;
                label.characterSpacing = template.characterSpacing;
                label.wordSpacing = template.wordSpacing;
                label.lineSpacing = template.lineSpacing;
                label.color = template.color;
                label.fontSizeMin = template.fontSizeMin;
                label.fontSizeMax = template.fontSizeMax;
                label.enableAutoSizing = template.enableAutoSizing;
                label.alignment = template.alignment;
                var rect = label.rectTransform;
                var source = template.rectTransform;
                rect.pivot = new Vector2(rect.pivot.x, source.pivot.y);
                rect.anchorMin = new Vector2(rect.anchorMin.x, source.anchorMin.y);
                rect.anchorMax = new Vector2(rect.anchorMax.x, source.anchorMax.y);
                rect.offsetMin = new Vector2(rect.offsetMin.x, source.offsetMin.y);
                rect.offsetMax = new Vector2(rect.offsetMax.x, source.offsetMax.y);
                label.margin = new Vector4(0f, template.margin.y, 0f, template.margin.w);
            }
        }

        /// <summary>
        /// Puts each direct-child label's left edge at label_left and clears horizontal margins.
        /// Text is kept to one line with an ellipsis, so long labels truncate rather than wrap
        /// inside the fixed row height.
        /// </summary>
        internal static void label(GameObject row)
        {
            var labels = row.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (var i = 0; i < System.Math.Min(labels.Length, 32); i++)
            {
                var label = labels[i];
                if (label.transform.parent != row.transform) continue;
                if (!label.name.StartsWith("Option Name", System.StringComparison.Ordinal)
                    && label.name != "Label")
                    continue;
                label.rectTransform.offsetMin = new Vector2(label_left, label.rectTransform.offsetMin.y);
                label.margin = new Vector4(0f, label.margin.y, 0f, label.margin.w);
                label.overflowMode = TextOverflowModes.Ellipsis;
                label.enableWordWrapping = false;
            }
        }

        /// <summary>
        /// Accepts the row only if the row or one of its next 15 ancestors is named "ModSettings".
        /// It then fixes the row's height and flexible width, trims its labels, and re-applies the
        /// row group settings from prepare_panel to the row's parent.
        /// </summary>
        static void prepare_row(GameObject row)
        {
            var panel_ancestor = row.transform;
            var in_mods_panel = false;
            for (var i = 0; i < 16 && panel_ancestor != null; i++, panel_ancestor = panel_ancestor.parent)
            {
                if (panel_ancestor.name == "ModSettings")
                {
                    in_mods_panel = true;
                    break;
                }
            }
            if (!in_mods_panel)
                throw new System.InvalidOperationException("Only Mods rows can be laid out.");
            // Without this, the fitter would resize the row to its content, overriding the fixed
            // height set below.
            var fitter = row.GetComponent<ContentSizeFitter>();
            if (fitter != null)
            {
                fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            }
            var layout = row.GetComponent<LayoutElement>() ?? row.AddComponent<LayoutElement>();
            // A higher layoutPriority makes these values win over layout components on the row
            // with lower priority.
            layout.layoutPriority = 2;
            layout.minWidth = 0f;
            // In a Unity LayoutElement, -1 means preferred width is unset, so width comes from
            // flexibleWidth within the group.
            layout.preferredWidth = -1f;
            layout.flexibleWidth = 1f;
            layout.minHeight = row_height;
            layout.preferredHeight = row_height;
            layout.flexibleHeight = 0f;
            label(row);
            var rows = row.transform.parent.GetComponent<VerticalLayoutGroup>();
            if (rows == null) return;
            rows.childControlWidth = true;
            rows.childForceExpandWidth = true;
            rows.childControlHeight = true;
            rows.childForceExpandHeight = false;
            rows.spacing = row_gap;
        }

        /// <summary>
        /// Makes a rect span its parent's full width with zero side offsets, leaving its vertical
        /// anchors and offsets unchanged. It also stops a content size fitter from resizing the
        /// width.
        /// </summary>
        static void stretch_width(RectTransform rect)
        {
            var fitter = rect.GetComponent<ContentSizeFitter>();
            if (fitter != null) fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            rect.anchorMin = new Vector2(0f, rect.anchorMin.y);
            rect.anchorMax = new Vector2(1f, rect.anchorMax.y);
            rect.offsetMin = new Vector2(0f, rect.offsetMin.y);
            rect.offsetMax = new Vector2(0f, rect.offsetMax.y);
        }
    }
}
