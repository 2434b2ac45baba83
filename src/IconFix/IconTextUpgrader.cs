using System;
using System.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Youthcat;

namespace IconFix
{
    // Shift+Click on a plain icon tag in a text field to upgrade it in place to
    // the named version, e.g. \meik; -> \meik-;.
    // Used by the UIInputField, UISmartInputField and UIMarkerDesc postfixes and
    // by IconHoverEnabler.
    internal static class IconTextUpgrader
    {
        public enum UpgradeResult { NotFound, AlreadyNamed, Replaced }

        // Pure text logic. Returns the upgraded text (caret is repositioned past
        // the tag), or null if nothing to do.
        public static string UpgradeAtCaret(string text, int caret, out int newCaret, out UpgradeResult result)
        {
            newCaret = -1;
            result = UpgradeResult.NotFound;
            if (string.IsNullOrEmpty(text)) return null;
            // Clamp the caret into [0, text.Length] so the scan below never indexes outside the
            // string.
            if (caret < 0) caret = 0;
            if (caret > text.Length) caret = text.Length;

            // caret can sit on the trailing ';', or one position past it.
            for (int startOffset = 0; startOffset < 2; startOffset++)
            {
                int bufIdx = caret - startOffset;
                if (bufIdx < 0 || bufIdx >= text.Length) continue;

                int semi = -1;
                // Only the next 32 characters are searched for ';', so a caret far before any tag
                // finds nothing.
                int end = Math.Min(text.Length, bufIdx + 32);
                for (int t = bufIdx; t < end; t++)
                {
                    if (text[t] == ';') { semi = t; break; }
                }
                if (semi < 0) continue;

                // Walk back to the '\' over letters, digits and dashes.
                int i = semi - 1;
                // Any dash between '\' and ';' marks the tag as already named; the walk continues
                // over it.
                bool sawDash = false;
                while (i >= 0)
                {
                    char c = text[i];
                    if (c == '-') { sawDash = true; i--; continue; }
                    if (!char.IsLetterOrDigit(c)) break;
                    i--;
                }

                if (i < 0 || text[i] != '\\') continue;
                // Reject a tag that lies wholly before or after the caret, such as a ';' found
                // further along the text.
                if (i > bufIdx || semi < bufIdx) continue; // caret must lie inside the tag

                if (sawDash)
                {
                    result = UpgradeResult.AlreadyNamed;
                    return null;
                }

                // Insert '-' right before the trailing ';'.
                var sb = new StringBuilder(text.Length + 1);
                // Example: "a\meik;b" with semi = 6 becomes "a\meik-;b", and the caret goes to 8,
                // just past the new ';'.
                sb.Append(text, 0, semi).Append('-').Append(text, semi, text.Length - semi);
                newCaret = semi + 2;
                result = UpgradeResult.Replaced;
                return sb.ToString();
            }

            return null;
        }

        private static void DebugLog(string msg)
        {
            if (IconFixPlugin.DebugLog != null && IconFixPlugin.DebugLog.Value)
                IconFixPlugin.Log.LogInfo("[upgrade] " + msg);
        }

        // A rough identity for an input field: its type name plus its GameObject
        // name and up to 3 ancestors.
        private static string Describe(InputField field)
        {
            if (field == null) return "<null>";
            string path = field.gameObject.name;
            Transform p = field.transform.parent;
            for (int i = 0; p != null && i < 3; i++, p = p.parent) path = p.name + "/" + path;
            return field.GetType().Name + "(" + path + ")";
        }

        /// <summary>
        /// All conditions must hold: feature enabled, left button, Shift held, Ctrl not held, and
        /// the click hit an icon (bounds type 2). Ctrl is excluded so Ctrl+Click keeps its own
        /// behaviour.
        /// </summary>
        private static bool CanProcess(InputField field, PointerEventData e, TextTriggerBounds bounds)
        {
            if (IconFixPlugin.ShiftClickUpgradeIconInText == null || !IconFixPlugin.ShiftClickUpgradeIconInText.Value) return false;
            // The postfix and the raw hook both get here for one click; only the first goes on, so a
            // click is handled and logged once, whether it is skipped or not.
            if (_lastFrame == Time.frameCount) return false;
            _lastFrame = Time.frameCount;

            if (e == null || e.button != PointerEventData.InputButton.Left)
            {
                DebugLog($"skip: button={e?.button} field={Describe(field)}");
                return false;
            }
            if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
            {
                DebugLog("skip: no shift field=" + Describe(field));
                return false;
            }
            if (VFInput.control)
            {
                DebugLog("skip: ctrl held field=" + Describe(field));
                return false;
            }
            // Only clicks that hit an icon tag.
            if (bounds.type != 2)
            {
                DebugLog($"skip: bounds.type={bounds.type} iconId={bounds.iconId} field={Describe(field)}");
                return false;
            }
            return true;
        }

        // ---- application -------------------------------------------------

        // Write the new text and put the caret at the given position.
        private static void Apply(InputField field, string newText, int caret)
        {
            // Anchor and focus are set to the caret as well, so the new text is left with no
            // selection.
            field.text = newText;
            field.caretPosition = caret;
            field.selectionAnchorPosition = caret;
            field.selectionFocusPosition = caret;
            field.ForceLabelUpdate();
        }

        /// <summary>
        /// Frame of the last handled click. The postfix and the raw Text hook can both fire for one
        /// click, and this stops the second one.
        /// </summary>
        private static int _lastFrame = -1;

        // Logs the outcome.
        private static void Finish(InputField field, TextTriggerBounds bounds, UpgradeResult result, int caret)
        {
            DebugLog($"{result}: caret={caret} bounds(index={bounds.index},iconId={bounds.iconId},type={bounds.type}) field={Describe(field)}");
        }

        // ---- entry points ------------------------------------------------

        // For plain UIInputField.
        public static void Handle(InputField field, PointerEventData e, TextTriggerBounds bounds)
        {
            if (field == null || !CanProcess(field, e, bounds)) return;

            int caret = field.caretPosition;
            string upgraded = UpgradeAtCaret(field.text, caret, out int newCaret, out UpgradeResult result);
            if (upgraded == null) { Finish(field, bounds, result, caret); return; }

            Apply(field, upgraded, newCaret);
            Finish(field, bounds, result, newCaret);
        }

        // For UISmartInputField; after writing, the field's text colouring is
        // recalculated.
        public static void HandleSmart(InputField field, PointerEventData e, TextTriggerBounds bounds)
        {
            if (field == null || !CanProcess(field, e, bounds)) return;

            int caret = field.caretPosition;
            string upgraded = UpgradeAtCaret(field.text, caret, out int newCaret, out UpgradeResult result);
            if (upgraded == null) { Finish(field, bounds, result, caret); return; }

            Apply(field, upgraded, newCaret);
            field.CalculateColorText(false);
            Finish(field, bounds, result, newCaret);
        }

        // For UIMarkerDesc's todo field: writes the comment to the factory and
        // re-runs the editor layout.
        public static void HandleMarker(UIMarkerDesc marker, PointerEventData e, TextTriggerBounds bounds)
        {
            // Only a marker with a nonzero id has a comment to write back to.
            if (marker == null || marker.marker == null || marker.marker.id == 0) return;
            InputField field = marker.todoInputField;
            if (field == null || !CanProcess(field, e, bounds)) return;

            int caret = field.caretPosition;
            string upgraded = UpgradeAtCaret(field.text, caret, out int newCaret, out UpgradeResult result);
            if (upgraded == null) { Finish(field, bounds, result, caret); return; }

            Apply(field, upgraded, newCaret);
            // The factory holds the marker comment, so without this write the upgrade would live
            // only in the field.
            marker.factory?.WriteMarkerComment(marker.marker.id, field.text);

            // The todo field's height tracks its line count, so recompute the
            // marker editor's layout after the text grew.
            try
            {
                // These members are reached by reflection. Any failure is caught and logged so the
                // text change already made is kept.
                var markerTr = Traverse.Create(marker);
                bool advanced = markerTr.Property("advancedSettingsOpened").GetValue<bool>();
                AccessTools.Method(typeof(UIMarkerDesc), "AdaptiveWindowRect").Invoke(marker, new object[] { advanced, 0, 0, true });
                markerTr.Method("HandleTodoInputFieldHeight").GetValue();
            }
            catch (Exception ex) { IconFixPlugin.Log.LogWarning("marker layout refresh failed: " + ex.Message); }

            Finish(field, bounds, result, newCaret);
        }
    }
}
