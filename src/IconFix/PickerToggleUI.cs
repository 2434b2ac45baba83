/*
 * Adds a custom checkbox to the signal icon picker by cloning the picker's displayUnlockBtn and
 * placing the copy to its left. EnsureCreated either re-binds to an existing clone found by name
 * or builds one through CreateToggle, which strips Localizer components, sets tips, keeps one
 * label, finds the check image and lays the clone out. The button, check image and label live in
 * static fields shared by all methods. Clicking flips IconFixPlugin.IncludeName, saves the config
 * and redraws the checkbox.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IconFix
{
    /// <summary>
    /// 克隆信号图标选择器里的 displayUnlockBtn 复选框，自管图标开关，
    /// 并移除克隆上的 Localizer，避免自定义文案被官方 key 覆盖。
    /// </summary>
    internal static class PickerToggleUI
    {
        /// <summary>
        /// EnsureCreated looks this name up under the source's parent, so repeated calls reuse one
        /// clone instead of stacking copies.
        /// </summary>
        public const string ObjectName = "iconfix-include-name-toggle";

        /// <summary>
        /// Gap is used twice: as trailing padding after the label inside the clone, and as the
        /// space between the clone and the source button.
        /// </summary>
        private const float Gap = 10f;
        /// <summary>
        /// The label's x offset from the clone's left edge; it is also the first term of the clone
        /// width in Layout.
        /// </summary>
        private const float LabelStartX = 24f;

        private static UIButton  _button;
        private static Image     _checkImage;
        private static Text      _label;

        public static void EnsureCreated(UISignalTagPicker picker)
        {
            if (picker == null || picker.displayUnlockBtn == null) return;

            var parent = picker.displayUnlockBtn.transform.parent;
            if (parent == null) return;

            var existing = parent.Find(ObjectName);
            // An existing clone only has its static references, label text and label size
            // refreshed; no click handler is added on this path.
            if (existing != null)
            {
                _button     = existing.GetComponent<UIButton>();
                _checkImage = FindCheckImage(picker, existing.gameObject);
                _label      = existing.GetComponentInChildren<Text>(true);
                if (_label != null)
                {
                    _label.text = IconFixText.ToggleLabel;
                    FixLabelRect(_label);
                }
                RefreshVisual(picker);
                return;
            }

            CreateToggle(picker, parent);
            RefreshVisual(picker);
        }

        private static void CreateToggle(UISignalTagPicker picker, Transform parent)
        {
            var source   = picker.displayUnlockBtn;
            var sourceRT = (RectTransform)source.transform;
            var srcGo    = source.gameObject;

            // The clone is placed under the same parent, so Layout can copy the source's anchors
            // and offsets directly.
            var go = UnityEngine.Object.Instantiate(srcGo, parent);
            go.name = ObjectName;

            // 关键：克隆体上的 Localizer 会把文案在官方 key 间切换，必须移除
            foreach (var loc in go.GetComponentsInChildren<Localizer>(true))
                UnityEngine.Object.Destroy(loc);

            _button = go.GetComponent<UIButton>();
            if (_button != null)
            {
                _button.onClick += OnToggleClick;

                var tip = _button.tips;
                tip.tipTitle = IconFixText.ToggleTipTitle;
                tip.tipText  = IconFixText.ToggleTipText;
                tip.type     = UIButton.ItemTipType.Normal;
                tip.delay    = 0.2f;
                tip.topLevel = true;
                _button.tips = tip;
            }

            // 只保留一个文本标签
            _label = FindSingleLabel(go);
            // If the clone has no Text, a white size-14 label using the built-in Arial font is
            // created under it.
            if (_label == null)
            {
                var labelGo = new GameObject("label", typeof(Text));
                labelGo.transform.SetParent(go.transform, false);
                _label = labelGo.GetComponent<Text>();
                _label.font      = Resources.GetBuiltinResource<Font>("Arial.ttf");
                _label.fontSize  = 14;
                _label.color     = Color.white;
            }

            _label.text             = IconFixText.ToggleLabel;
            _label.alignment        = TextAnchor.MiddleLeft;
            _label.horizontalOverflow = HorizontalWrapMode.Overflow;
            _label.verticalOverflow   = VerticalWrapMode.Overflow;
            _label.raycastTarget    = false;

            FixLabelRect(_label);
            _checkImage = FindCheckImage(picker, go);
            Layout(picker, sourceRT, (RectTransform)go.transform);
        }

        private static void FixLabelRect(Text label)
        {
            var lr = (RectTransform)label.transform;

            lr.anchorMin = new Vector2(0f, 0.5f);
            lr.anchorMax = new Vector2(0f, 0.5f);
            lr.pivot = new Vector2(0f, 0.5f);
            lr.anchoredPosition = new Vector2(LabelStartX, 0f);
            // The left-middle anchor and pivot put the text start 24 px from the clone's left
            // edge; the width comes from EstimateTextWidth and the height is fixed at 30.
            lr.sizeDelta = new Vector2(EstimateTextWidth(label), 30f);
        }

        private static Text FindSingleLabel(GameObject go)
        {
            var labels = go.GetComponentsInChildren<Text>(true);
            if (labels == null || labels.Length == 0) return null;

            // The first Text in hierarchy order is kept, and every other Text's GameObject is
            // destroyed.
            var main = labels[0];
            for (int i = 1; i < labels.Length; i++)
                UnityEngine.Object.Destroy(labels[i].gameObject);
            return main;
        }

        private static Image FindCheckImage(UISignalTagPicker picker, GameObject clone)
        {
            var src = picker.checkbox;
            var srcButton = picker.displayUnlockBtn.transform;
            if (src == null) return clone.GetComponent<Image>();

            // 源对象可能就是按钮自身背景，不能拿来切显隐/换图标
            if (src.transform == srcButton)
                return clone.GetComponent<Image>();

            // Walks up from the checkbox to the button, collecting names that, once reversed, form
            // a path Transform.Find resolves inside the clone; if the walk never reaches the
            // button, or the path or Image is missing, the clone's own Image is used.
            var chain = new List<string>();
            var cur = src.transform;
            while (cur != null && cur != srcButton)
            {
                chain.Add(cur.name);
                cur = cur.parent;
            }
            if (cur == srcButton)
            {
                chain.Reverse();
                var path = string.Join("/", chain.ToArray());
                var dst = clone.transform.Find(path);
                if (dst != null)
                {
                    var img = dst.GetComponent<Image>();
                    if (img != null) return img;
                }
            }
            return clone.GetComponent<Image>();
        }

        private static void Layout(UISignalTagPicker picker, RectTransform srcRT, RectTransform myRT)
        {
            myRT.anchorMin = srcRT.anchorMin;
            myRT.anchorMax = srcRT.anchorMax;
            myRT.pivot     = srcRT.pivot;
            myRT.localScale = srcRT.localScale;

            // Falls back to sizeDelta.y when the computed rect height is not positive.
            float h = srcRT.rect.height > 0f ? srcRT.rect.height : srcRT.sizeDelta.y;
            float labelW = 0f;
            if (_label != null)
                labelW = EstimateTextWidth(_label);

            // With fontSize 14 and text "AB", the estimate is 2×14×0.62+4 = 21.36, so w = max(48,
            // 24+21.36+10) = 55.36.
            float w = Mathf.Max(48f, LabelStartX + labelW + Gap);

            // Left edge of the source in parent space, e.g. x=100, width 40, pivot 0.5 gives 80;
            // the clone's right edge is then placed at 70.
            float srcLeft = srcRT.anchoredPosition.x - srcRT.rect.width * srcRT.pivot.x;

            myRT.sizeDelta        = new Vector2(w, h);
            // Subtracting w×(1−pivot) converts the right edge into a pivot position: with srcLeft
            // 80, Gap 10, pivot 0.5 and w 60, x = 80−10−30 = 40.
            myRT.anchoredPosition = new Vector2(srcLeft - Gap - w * (1f - myRT.pivot.x), srcRT.anchoredPosition.y);
        }

        // 估算 UI 字体（CJK 等宽）宽度，避免依赖不可靠的 Layout().x
        private static float EstimateTextWidth(Text label)
        {
            if (label == null || string.IsNullOrEmpty(label.text)) return 0f;

            float width = 0f;
            string s = label.text;
            // Characters at or above U+2E80 count a full fontSize each and all others count 0.62
            // of it; 4 px of padding is added at the end.
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // CJK 统一视为全角
                if (c >= 0x2E80)
                    width += label.fontSize;
                else
                    width += label.fontSize * 0.62f;
            }
            return width + 4f;
        }

        private static void OnToggleClick(int obj)
        {
            // The config is saved right away so the choice persists, and the redraw then reads the
            // new value.
            IconFixPlugin.IncludeName.Value = !IconFixPlugin.IncludeName.Value;
            IconFixPlugin.Instance.Config.Save();
            RefreshVisual(CurrentPicker());
        }

        /// <summary>
        /// Returns null if any link in UIRoot.instance.uiGame.signalTagPicker is null;
        /// RefreshVisual then skips the sprite swap but still resets the label.
        /// </summary>
        private static UISignalTagPicker CurrentPicker()
        {
            var root = UIRoot.instance;
            var ui = root != null ? root.uiGame : null;
            return ui != null ? ui.signalTagPicker : null;
        }

        public static void RefreshVisual(UISignalTagPicker picker)
        {
            bool on = IconFixPlugin.IncludeName.Value;

            if (_checkImage != null && picker != null)
                _checkImage.sprite = on ? picker.checkboxOn : picker.checkboxOff;

            if (_label != null)
                _label.text = IconFixText.ToggleLabel;
        }
    }
}
