/*
 * Tests the shift-click upgrade that turns a plain icon tag into its dashed form. They first call
 * IconTextUpgrader.UpgradeAtCaret directly, then click real fields with keys held and check the
 * text, the selection, the mirrored copies and the "[upgrade]" lines in the log. Clicks run one
 * frame afterwards, and a frame must run before a field is hooked, so tests run a frame first. The
 * last test checks that the per-frame scan hooks only text inside an input field, and hooks each
 * field only once.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Youthcat;
using Xunit;
using static UnityEngine.EventSystems.PointerEventData;
using Result = IconFix.IconTextUpgrader.UpgradeResult;

namespace IconFix.Tests
{
    public class UpgradeTests : PluginHost
    {
        [Fact]
        public void UpgradeAtCaret_rules()
        {
            // On any failure the method returns null with caret -1; on success the caret lands
            // just after the new ';'.
            void Check(string text, int caret, string expected, int expectedCaret, Result expectedResult)
            {
                Assert.Equal(expected, IconTextUpgrader.UpgradeAtCaret(text, caret, out int newCaret, out var result));
                Assert.Equal(expectedCaret, newCaret);
                Assert.Equal(expectedResult, result);
            }
            // In "a\meik;b" the ';' is at index 6; after the upgrade it moves to 7, so the caret
            // becomes 8.
            Check("a\\meik;b", 6, "a\\meik-;b", 8, Result.Replaced); // on the ';'
            Check("a\\meik;b", 7, "a\\meik-;b", 8, Result.Replaced); // one past it
            Check("a\\meik;b", 3, "a\\meik-;b", 8, Result.Replaced); // inside the tag
            // Caret 1 lies before the backslash at index 2, so no tag is found.
            Check("ab\\meik;", 1, null, -1, Result.NotFound); // before it
            Check("\\meik-;", 6, null, -1, Result.AlreadyNamed);
            Check("", 0, null, -1, Result.NotFound);
            // The caret is inside the tag, but the ';' is more than 40 characters ahead, beyond
            // what the search reaches.
            Check("\\meik" + new string('a', 40) + ";", 1, null, -1, Result.NotFound); // ';' beyond reach
        }

        /// <summary>
        /// One frame runs after each click so that per-frame handling happens before the asserts.
        /// </summary>
        private static void Click(InputField field, int index, InputButton button = InputButton.Left)
        {
            field.Click(index, button);
            Host.RunFrame(1f);
        }

        [Fact]
        public void Shift_click_upgrades_a_plain_icon_in_each_field()
        {
            // The first frame lets the scan hook every field before any click.
            Host.RunFrame(1f);
            Host.HoldKeys(KeyCode.LeftShift);
            var marker = Ui.markerDesc;
            foreach (var field in new[] { Ui.memo.inputField, Ui.blueprintName.inputField, marker.todoInputField })
            {
                // Index 4 is inside the tag; after the dash is inserted the ';' sits at 8, so the
                // caret and selection collapse to 9.
                SetText(field, "a\n\\meik; b");
                Click(field, 4);
                Assert.Equal("a\n\\meik-; b", field.text);
                Assert.Equal("a\n\\meik-; b", field.textComponent.text);
                Assert.Equal(9, field.selectionAnchorPosition);
                Assert.Equal(9, field.selectionFocusPosition);
            }
            // The blueprint name mirrors the text into colorText, while the memo's stays null.
            Assert.Equal(Ui.blueprintName.inputField.text, Ui.blueprintName.inputField.colorText);
            Assert.Null(Ui.memo.inputField.colorText);
            Assert.Equal(marker.todoInputField.text, marker.factory.markerComments[1]);
            Assert.Equal(40f, ((RectTransform)marker.todoInputField.transform).sizeDelta.y);
            // Exactly three "[upgrade]" lines, all Replaced, so no field logged twice or logged a
            // skip.
            Assert.Equal(3, Regex.Matches(LogText, @"\[upgrade\] Replaced: caret=9").Count);
            Assert.Equal(3, Regex.Matches(LogText, @"\[upgrade\]").Count);
        }

        [Fact]
        public void Clicks_that_leave_the_text_unchanged()
        {
            Host.RunFrame(1f);
            var field = Ui.memo.inputField;
            // Index 2 is in the plain tag, 7 is on "x", and 12 is inside the dashed tag.
            SetText(field, "\\meik; x \\meik-;");
            Click(field, 2);
            Host.HoldKeys(KeyCode.LeftShift, KeyCode.LeftControl);
            Click(field, 2);
            // The right shift counts as shift, so the next skip comes from the right button.
            Host.HoldKeys(KeyCode.RightShift);
            Click(field, 2, InputButton.Right);
            Click(field, 7);
            Click(field, 12);
            // With the setting off the click writes no log line at all, which is why only five
            // lines are expected.
            IconFixPlugin.ShiftClickUpgradeIconInText.Value = false;
            Click(field, 2);
            Assert.Equal("\\meik; x \\meik-;", field.text);
            var lines = LogText.Split('\n').Where(l => l.Contains("[upgrade] ")).ToArray();
            string[] expected = { "skip: no shift", "skip: ctrl held", "skip: button=Right", "skip: bounds.type=0", "AlreadyNamed" };
            Assert.Equal(expected.Length, lines.Length);
            for (int i = 0; i < lines.Length; i++) Assert.Contains("[upgrade] " + expected[i], lines[i]);
        }

        [Fact]
        public void The_hover_scan_hooks_field_triggers_once_and_a_bare_field_upgrades_through_it()
        {
            // This field and its text are built by hand, outside UIGame, so only the hover scan
            // can hook them.
            var bare = new GameObject("bare", typeof(InputField)).GetComponent<InputField>();
            bare.textComponent = new GameObject("text", typeof(Text), typeof(TextEventTrigger)).GetComponent<Text>();
            bare.textComponent.transform.SetParent(bare.transform, false);
            var loose = new GameObject("loose", typeof(Text), typeof(TextEventTrigger)).GetComponent<TextEventTrigger>();
            Host.HoldKeys(KeyCode.LeftShift);
            SetText(bare, "\\meik;");
            // No frame has run since the field was created, so this shift-click does nothing.
            Click(bare, 2);
            Assert.Equal("\\meik;", bare.text);

            // After the scan, a trigger that is not inside an input field keeps hover disabled,
            // while the bare field now upgrades.
            Host.RunFrame(1f);
            Assert.False(loose.enableIconHover);
            Click(bare, 2);
            Assert.Equal("\\meik-;", bare.text);

            var memoText = Ui.memo.inputField.textComponent;
            // The private onTriggerClick delegate is read by reflection; several frames have run,
            // yet it still holds only two handlers.
            var handlers = (System.Delegate)typeof(Text).GetField("onTriggerClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(memoText);
            Assert.Equal(2, handlers.GetInvocationList().Length); // the game's handler and one raw hook
        }
    }
}
