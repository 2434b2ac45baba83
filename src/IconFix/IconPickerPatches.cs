/*
 * Replaces the game's icon-picker return handlers for three kinds of text field, so the inserted
 * tag includes or omits the icon name. It also adds postfixes that pass clicks on icon tags to the
 * upgrader. IconFixState combines the saved checkbox value with the Shift key at the moment of
 * insertion. Each prefix returns false, so the game's handler never runs; the marker prefix
 * therefore repeats that handler's guards, comment write and layout refresh.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Youthcat;

namespace IconFix
{
    internal static class IconFixState
    {
        /// <summary>Base toggle stays as-is unless Shift is held when insert-with-name is enabled.</summary>
        public static bool ApplyShift(bool baseValue, bool shiftHeld)
        {
            // Shift inverts only when the option is on; a null entry also leaves the base value
            // unchanged. Example: checkbox off and Shift held gives true, so the named tag \meik-;
            // is inserted.
            if (!shiftHeld || IconFixPlugin.ShiftClickInsertName == null || !IconFixPlugin.ShiftClickInsertName.Value)
                return baseValue;
            return !baseValue; // Shift inverts the checkbox
        }

        /// <summary>
        /// Reads the keys when called, so the result depends on whether Shift is down as the picker
        /// returns its choice, not when the picker opened.
        /// </summary>
        public static bool EffectiveIncludeName() =>
            ApplyShift(IconFixPlugin.IncludeName.Value, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
    }

    internal static class IconPickerPatches
    {
        public static void Apply(Harmony harmony)
        {
            harmony.Patch(AccessTools.Method(typeof(UIInputField), "OnIconSelectSignalPickerReturn"),
                prefix: new HarmonyMethod(typeof(IconPickerPatches), nameof(UIInputField_Return_Prefix)));
            harmony.Patch(AccessTools.Method(typeof(UISmartInputField), "OnIconSelectSignalPickerReturn"),
                prefix: new HarmonyMethod(typeof(IconPickerPatches), nameof(UISmartInputField_Return_Prefix)));
            // UIMarkerDesc.OnTodoIconSelectSignalPickerReturn inserts into todoInputField
            // and writes the marker comment; mirror its guards.
            harmony.Patch(AccessTools.Method(typeof(UIMarkerDesc), "OnTodoIconSelectSignalPickerReturn"),
                prefix: new HarmonyMethod(typeof(IconPickerPatches), nameof(UIMarkerTodo_Return_Prefix)));
            // Insert the checkbox into the icon picker window.
            harmony.Patch(AccessTools.Method(typeof(UISignalTagPicker), "_OnCreate"),
                postfix: new HarmonyMethod(typeof(IconPickerPatches), nameof(SignalTagPicker_OnCreate_Postfix)));

            // Shift+Click an icon to upgrade it in place to the named version.
            harmony.Patch(AccessTools.Method(typeof(UIInputField), "OnTextTriggerClick"),
                postfix: new HarmonyMethod(typeof(IconPickerPatches), nameof(UIInputField_Trigger_Postfix)));
            // These are postfixes, so the game's own click handling, such as Ctrl+Click details,
            // runs first; the upgrader then ignores clicks without Shift or with Ctrl held.
            harmony.Patch(AccessTools.Method(typeof(UISmartInputField), "OnTextTriggerClick"),
                postfix: new HarmonyMethod(typeof(IconPickerPatches), nameof(UISmartInputField_Trigger_Postfix)));
            harmony.Patch(AccessTools.Method(typeof(UIMarkerDesc), "OnTextTriggerClick"),
                postfix: new HarmonyMethod(typeof(IconPickerPatches), nameof(UIMarkerTodo_Trigger_Postfix)));
        }

        // ---- picked-icon insertion ---------------------------------------

        static string IconTag(int signalId) => LDB.signals.IconTag(signalId, IconFixState.EffectiveIncludeName());

        // UIInputField (used by planet/blueprint description fields etc.)
        static bool UIInputField_Return_Prefix(UIInputField __instance, int signalId)
        {
            // A zero signalId, a missing field or an unfocused field inserts nothing, and
            // returning false still blocks the original handler, so the pick is dropped.
            if (signalId == 0 || __instance.inputField == null || !__instance.inputField.isFocused) return false;
            __instance.inputField.InsertGeneralString(IconTag(signalId), true);
            return false;
        }

        // UISmartInputField (used by blueprint names)
        static bool UISmartInputField_Return_Prefix(UISmartInputField __instance, int signalId)
        {
            // Unlike the UIInputField prefix, this one has no focus check, so the tag is inserted
            // even if the name field lost focus.
            if (signalId == 0 || __instance.inputField == null) return false;
            __instance.inputField.InsertGeneralString(IconTag(signalId), true);
            return false;
        }

        // UIMarkerDesc todo field: insert at caret, then write the marker comment, as
        // the game's own OnTodoIconSelectSignalPickerReturn does.
        static bool UIMarkerTodo_Return_Prefix(UIMarkerDesc __instance, int signalId)
        {
            // These guards and the _event_lock check mirror the game's handler; while the lock is
            // set, nothing is inserted or written.
            if (signalId == 0 || __instance.marker == null || __instance.marker.id == 0) return false;
            // Traverse reaches the private _event_lock field, the advancedSettingsOpened property
            // and the HandleTodoInputFieldHeight method by name.
            var tr = Traverse.Create(__instance);
            if (tr.Field("_event_lock").GetValue<bool>()) return false;
            var todo = __instance.todoInputField;
            if (todo == null) return false;

            todo.InsertGeneralString(IconTag(signalId), true);
            // The marker comment is saved from the field's full text after insertion, so the
            // stored comment already contains the new tag.
            if (__instance.factory != null) __instance.factory.WriteMarkerComment(__instance.marker.id, todo.text);

            try
            {
                bool advanced = tr.Property("advancedSettingsOpened").GetValue<bool>();
                AccessTools.Method(typeof(UIMarkerDesc), "AdaptiveWindowRect").Invoke(__instance, new object[] { advanced, 0, 0, true });
                tr.Method("HandleTodoInputFieldHeight").GetValue();
            }
            catch (System.Exception e) { IconFixPlugin.Log.LogWarning("marker layout refresh failed: " + e.Message); }

            return false;
        }

        // ---- window-level toggle UI ---------------------------------------

        static void SignalTagPicker_OnCreate_Postfix(UISignalTagPicker __instance)
        {
            // Any exception is logged and swallowed, so a failure to add the checkbox does not
            // stop the game from creating the picker.
            try { PickerToggleUI.EnsureCreated(__instance); }
            catch (System.Exception e) { IconFixPlugin.Log.LogWarning("toggle UI init failed: " + e); }
        }

        // After UIInputField's handler: a Shift+Click upgrades the tag to its
        // named form. Ctrl+Click and normal clicks leave the text untouched.
        static void UIInputField_Trigger_Postfix(UIInputField __instance, PointerEventData e, TextTriggerBounds bounds)
        {
            // Exceptions are caught so an upgrade failure cannot escape into the game's click
            // handling, which has already run.
            try { IconTextUpgrader.Handle(__instance.inputField, e, bounds); }
            catch (System.Exception ex) { IconFixPlugin.Log.LogWarning("icon upgrade failed: " + ex.Message); }
        }

        static void UISmartInputField_Trigger_Postfix(UISmartInputField __instance, PointerEventData e, TextTriggerBounds bounds)
        {
            try { IconTextUpgrader.HandleSmart(__instance.inputField, e, bounds); }
            catch (System.Exception ex) { IconFixPlugin.Log.LogWarning("icon upgrade failed: " + ex.Message); }
        }

        static void UIMarkerTodo_Trigger_Postfix(UIMarkerDesc __instance, PointerEventData e, TextTriggerBounds bounds)
        {
            try { IconTextUpgrader.HandleMarker(__instance, e, bounds); }
            catch (System.Exception ex) { IconFixPlugin.Log.LogWarning("icon upgrade failed: " + ex.Message); }
        }
    }
}
