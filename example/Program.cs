// Example host: does BepInEx's and the game's part for the plugin, and takes a player's actions as typed
// commands, one a line; after each, one game frame runs with game time one second on.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using IconFix;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.EventSystems.PointerEventData;

// Drives IconFixPlugin from standard input as a player would. It loads the plugin on a GameObject,
// builds the game's UI, then reads one command per line and passes its words to Run. Run acts on
// one of three text fields, the icon picker, the held keys or the picker's name checkbox. A
// rejected command prints the usage text. One frame with one second of game time runs after every
// line, and the plugin object is destroyed when input ends.
const string Usage = "usage: lang zh|en | focus FIELD | text FIELD [TEXT...] | keys shift|ctrl|shift+ctrl|none | pick FIELD ID"
    + " | click FIELD INDEX [left|right] | toggle | show   (FIELD: memo, name, marker)";

Paths.BepInExRootPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
var plugin = new GameObject("BepInEx_Manager");
plugin.AddComponent<IconFixPlugin>();
// The UI is built after the plugin exists, so whatever the plugin does when the picker window is
// created already applies to it.
var ui = UIGame.Build();
// Maps each FIELD word to its input field and to the wrapper method that opens the picker for it,
// so "pick" goes through that field's own return handler.
var fields = new (string name, InputField field, Action openPicker)[]
{
    ("memo", ui.memo.inputField, ui.memo.OpenIconPicker),
    ("name", ui.blueprintName.inputField, ui.blueprintName.OpenIconPicker),
    ("marker", ui.markerDesc.todoInputField, ui.markerDesc.OpenTodoIconPicker),
};
// The name checkbox is looked up by name among the children of the display-unlock button's parent;
// Find gives null when no such child exists.
var toggle = ui.signalTagPicker.displayUnlockBtn.transform.parent.Find("iconfix-include-name-toggle");

string line;
while ((line = Console.ReadLine()) != null)
{
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length > 0 && !Run(w)) Console.WriteLine(Usage);
    // Runs even after an empty or rejected line, so each line advances time by exactly one second.
    Host.RunFrame(1f);
}
UnityEngine.Object.Destroy(plugin);

bool Run(string[] w)
{
    // With one word or an unknown FIELD, f is the default tuple and f.field is null, so every case
    // guarded on f.field falls through to false.
    var f = w.Length > 1 ? fields.FirstOrDefault(x => x.name == w[1]) : default;
    int n = 0;
    switch (w[0])
    {
        case "lang" when w.Length == 2 && (w[1] == "zh" || w[1] == "en"):
            Localization.isZHCN = w[1] == "zh";
            return true;
        case "focus" when f.field != null:
            f.field.ActivateInputField();
            return true;
        case "text" when f.field != null:
            f.field.text = string.Join(" ", w.Skip(2));
            f.field.caretPosition = f.field.text.Length;
            f.field.ForceLabelUpdate();
            return true;
        case "keys" when w.Length == 2:
            var keys = w[1] == "none" ? new KeyCode[0] : w[1].Split('+').Select(k => k == "shift" ? KeyCode.LeftShift : k == "ctrl" ? KeyCode.LeftControl : (KeyCode)(-1)).ToArray();
            if (keys.Contains((KeyCode)(-1))) return false;
            Host.HoldKeys(keys);
            return true;
        case "pick" when f.field != null && w.Length == 3 && int.TryParse(w[2], out n):
            f.openPicker();
            ui.signalTagPicker.Pick(n);
            return true;
        // The index may equal the text length: for text "ab", 0, 1 and 2 are accepted. Without a
        // fourth word the click is a left click.
        case "click" when f.field != null && (w.Length == 3 || w.Length == 4 && (w[3] == "left" || w[3] == "right")) && int.TryParse(w[2], out n) && n >= 0 && n <= f.field.text.Length:
            f.field.Click(n, w.Length == 4 && w[3] == "right" ? InputButton.Right : InputButton.Left);
            return true;
        case "toggle" when w.Length == 1:
            toggle.GetComponent<UIButton>().Click();
            return true;
        case "show" when w.Length == 1:
            foreach (var x in fields) Console.WriteLine($"{x.name}: \"{x.field.text}\" caret {x.field.caretPosition}");
            // When nothing was written for the marker, TryGetValue leaves comment null, which
            // prints as "".
            ui.markerDesc.factory.markerComments.TryGetValue(ui.markerDesc.marker.id, out var comment);
            Console.WriteLine($"marker comment: \"{comment}\"");
            var tips = toggle.GetComponent<UIButton>().tips;
            Console.WriteLine($"checkbox: \"{toggle.GetComponentInChildren<Text>(true).text}\" {toggle.Find("check").GetComponent<Image>().sprite?.name ?? "no sprite"}");
            Console.WriteLine($"tooltip: {tips.tipTitle}: {tips.tipText}");
            var cfg = Path.Combine(Paths.ConfigPath, IconFixPlugin.Guid + ".cfg");
            // Only the "key = value" lines are printed; section headers and "## " description
            // lines carry no " = ".
            foreach (var setting in File.ReadAllLines(cfg).Where(l => l.Contains(" = "))) Console.WriteLine("config: " + setting);
            return true;
    }
    return false;
}
