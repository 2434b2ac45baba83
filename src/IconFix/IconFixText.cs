using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Youthcat;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace IconFix
{
    internal static class IconFixText
    {
        /// <summary>
        /// Returns zh when the game reports Simplified Chinese; if reading the localization flag
        /// throws, English is returned.
        /// </summary>
        public static string L(string zh, string en)
        {
            try { return Localization.isZHCN ? zh : en; }
            catch { return en; }
        }

        public static string ToggleLabel => L("图标附带名称", "Icon With Name");
        public static string ToggleTipTitle => L("图标附带名称", "Icon With Name");
        public static string ToggleTipText =>
            L("开启时，点选图标会同时插入名称文本（\\meik-;，图标+名称）；关闭则仅插入图标（\\meik;）。\\n按住 Shift 点击图标可临时取反本选项。\\n在文本框中按住 Shift 点击已插入的纯图标，可原地补上名称（Ctrl+点击为查看详情）。",
              "When on, clicking an icon also inserts its name text (\\meik-;, icon + name); when off, only the icon (\\meik;) is inserted.\\nHold Shift while clicking an icon to temporarily invert this option.\\nHold Shift and click a plain icon inside a text field to add its name in place (Ctrl+Click opens the item details).");
    }

    // Makes every interactive (TextEventTrigger) text field report icon hovers,
    // re-scanning periodically so fields that appear later are covered too.
    internal static class IconHoverEnabler
    {
        private const float ScanInterval = 1.0f;
        /// <summary>
        /// Keys are weak, so a destroyed Text drops out of the table; a present key means its click
        /// handler is already attached, which stops later scans from subscribing it again.
        /// </summary>
        private static readonly ConditionalWeakTable<Text, object> Hooked = new ConditionalWeakTable<Text, object>();
        private static float _nextScan;
        public static void Tick()
        {
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + ScanInterval;
            try
            {
                // FindObjectsOfTypeAll also returns inactive objects, so fields in hidden windows
                // are prepared before they are shown.
                TextEventTrigger[] all = Resources.FindObjectsOfTypeAll<TextEventTrigger>();
                for (int i = 0; i < all.Length; i++)
                {
                    TextEventTrigger t = all[i];
                    if (t == null) continue;
                    InputField field = t.inputField != null ? t.inputField : t.GetComponentInParent<InputField>(true);
                    if (field == null) continue;
                    t.enableIconHover = true;

                    // Route the text's trigger clicks straight to the icon
                    // upgrader, once per Text component.
                    Text text = t.GetComponent<Text>();
                    if (text != null && !Hooked.TryGetValue(text, out _))
                    {
                        Hooked.Add(text, null);
                        // The lambda captures the field found in this scan; a click can reach both
                        // this handler and a patched OnTextTriggerClick postfix, and the
                        // upgrader's per-frame check lets only the first act.
                        text.onTriggerClick += (e, bounds) => RawDispatch(field, e, bounds);
                    }
                }
            }
            catch { /* fields may be mid-construction; next scan catches them */ }
        }

        private static void RawDispatch(InputField field, PointerEventData e, TextTriggerBounds bounds)
        {
            if (field == null) return;
            UIMarkerDesc marker = field.GetComponentInParent<UIMarkerDesc>(true);
            if (marker != null && marker.todoInputField == field)
            {
                IconTextUpgrader.HandleMarker(marker, e, bounds); return;
            }
            if (field.GetComponentInParent<UISmartInputField>(true) != null)
            {
                IconTextUpgrader.HandleSmart(field, e, bounds); return;
            }
            IconTextUpgrader.Handle(field, e, bounds);
        }
    }
}
