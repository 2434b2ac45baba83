/*
 * Tests that drive the icon picker through the game's UI objects: a field's opener is called, a
 * signal id is picked, and the tag written into that field is checked. Each test starts from the
 * UI and plugin that PluginHost builds fresh, so a setting flipped in one test does not carry into
 * the next. The tests also check the checkbox the plugin adds beside the signal tag picker's
 * unlock button, and that its state reaches the config file and survives a plugin reload.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IconFix.Tests
{
    public class PickTests : PluginHost
    {
        /// <summary>
        /// Finds the checkbox by PickerToggleUI.ObjectName among the siblings of displayUnlockBtn,
        /// so this is null if the plugin did not add it there.
        /// </summary>
        private Transform Toggle => Ui.signalTagPicker.displayUnlockBtn.transform.parent.Find(PickerToggleUI.ObjectName);

        [Fact]
        public void Picking_an_icon_inserts_its_tag_as_the_checkbox_says()
        {
            var memo = Ui.memo.inputField;
            // The memo only takes a pick while focused, so it is activated before the first pick.
            memo.ActivateInputField();
            // With the default setting the first pick writes the tag without the dash; the click
            // then turns the setting on, so the second pick writes the dashed form and leaves the
            // caret at the end.
            Pick(Ui.memo.OpenIconPicker, 1101);
            Toggle.GetComponent<UIButton>().Click();
            Pick(Ui.memo.OpenIconPicker, 1101);
            Assert.Equal("\\meik;\\meik-;", memo.text);
            Assert.Equal(memo.text.Length, memo.caretPosition);

            var marker = Ui.markerDesc;
            SetText(marker.todoInputField, "a\nb");
            Pick(marker.OpenTodoIconPicker, 1101);
            Assert.Equal("a\nb\\meik-;", marker.todoInputField.text);
            // The inserted text must also reach the factory's comment store under key 1, and the
            // field must resize to a height of 40.
            Assert.Equal(marker.todoInputField.text, marker.factory.markerComments[1]);
            Assert.Equal(40f, ((RectTransform)marker.todoInputField.transform).sizeDelta.y);
        }

        [Fact]
        public void Picks_that_insert_nothing_and_the_shift_key()
        {
            // The memo was never focused here, so this pick changes nothing.
            Pick(Ui.memo.OpenIconPicker, 1101); // not focused
            Assert.Equal("", Ui.memo.inputField.text);

            // Unlike the memo, the blueprint name takes a pick while unfocused; picking id 0 adds
            // nothing to it.
            var name = Ui.blueprintName.inputField; // inserts unfocused
            Pick(Ui.blueprintName.OpenIconPicker, 0);
            // Holding shift inverts the off setting and gives the dashed form; once
            // ShiftClickInsertName is false, shift is ignored and the plain form follows.
            Host.HoldKeys(KeyCode.LeftShift);
            Pick(Ui.blueprintName.OpenIconPicker, 1101);
            IconFixPlugin.ShiftClickInsertName.Value = false;
            Pick(Ui.blueprintName.OpenIconPicker, 1101);
            Assert.Equal("\\meik-;\\meik;", name.text);

            var marker = Ui.markerDesc;
            // A set _event_lock blocks the pick, and so does a marker id of 0, so nothing reaches
            // the field or the comment store.
            Traverse.Create(marker).Field("_event_lock").SetValue(true);
            Pick(marker.OpenTodoIconPicker, 1101);
            Traverse.Create(marker).Field("_event_lock").SetValue(false);
            marker.marker.id = 0;
            Pick(marker.OpenTodoIconPicker, 1101);
            Assert.Equal("", marker.todoInputField.text);
            Assert.Empty(marker.factory.markerComments);
        }

        [Fact]
        public void The_picker_gets_one_checkbox_that_flips_and_saves_the_setting()
        {
            var source = Ui.signalTagPicker.displayUnlockBtn;
            var toggle = Toggle;
            // The label is not driven by a Localizer, which lets the plugin set both language
            // variants itself.
            Assert.Null(toggle.GetComponentInChildren<Localizer>(true));
            var label = Assert.Single(toggle.gameObject.GetComponentsInChildren<Text>(true));
            Assert.Equal("Icon With Name", label.text);
            var tips = toggle.GetComponent<UIButton>().tips;
            Assert.Equal("Icon With Name", tips.tipTitle);
            Assert.Contains("\\meik-;", tips.tipText);
            var rt = (RectTransform)toggle;
            // Right edge of the checkbox: anchoredPosition.x plus the part of the width to the
            // right of the pivot, compared to three decimals.
            Assert.Equal(70f, rt.anchoredPosition.x + rt.sizeDelta.x * (1f - rt.pivot.x), 3); // 10 left of the source's left edge

            // Running the picker's create step again must not add a second checkbox; the two
            // buttons are the source and the checkbox.
            Ui.signalTagPicker._OnCreate();
            Assert.Equal(2, source.transform.parent.gameObject.GetComponentsInChildren<UIButton>(true).Length);

            // The language flag changes before the click, and the click refreshes the label, so
            // the Chinese text appears.
            Localization.isZHCN = true;
            toggle.GetComponent<UIButton>().Click();
            Assert.Equal("图标附带名称", label.text);
            // Only the checkbox's own check image swaps sprites; the picker's checkbox sprite
            // stays null.
            Assert.Same(Ui.signalTagPicker.checkboxOn, toggle.Find("check").GetComponent<Image>().sprite);
            Assert.Null(Ui.signalTagPicker.checkbox.sprite);
            Assert.Contains("IncludeNameWhenPick = True", System.IO.File.ReadAllText(ConfigPath));
            // The plugin is destroyed and loaded again to prove the value is read back from the
            // saved config.
            UnityEngine.Object.Destroy(PluginObject);
            PluginObject = Load();
            Assert.True(IconFixPlugin.IncludeName.Value);

            toggle.GetComponent<UIButton>().Click();
            Assert.Same(Ui.signalTagPicker.checkboxOff, toggle.Find("check").GetComponent<Image>().sprite);
        }
    }
}
