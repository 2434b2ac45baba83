/*
 * Checks one plugin load cycle through PluginHost. The first load writes the UI settings with
 * their descriptions and defaults, patches seven methods and logs its load line. Reloading after
 * the file is edited reads the new value back, and a final destroy leaves no patch owned by the
 * plugin's GUID.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace IconFix.Tests
{
    public class LoadTests : PluginHost
    {
        /// <summary>
        /// Counts the game methods that carry at least one patch registered under the plugin's
        /// GUID.
        /// </summary>
        private static int PatchedMethods() =>
            Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(IconFixPlugin.Guid));

        [Fact]
        public void Loading_binds_the_settings_patches_the_game_and_destroying_unpatches()
        {
            var cfg = File.ReadAllText(ConfigPath);
            Assert.Contains("[UI]", cfg);
            Assert.Contains("\n## Default state of the picker checkbox.", cfg);
            foreach (var entry in new[] { "IncludeNameWhenPick = False", "ShiftClickInsertName = True", "ShiftClickUpgradeIconInText = True", "DebugLog = True" })
                Assert.Contains("\n" + entry + "\n", cfg);
            Assert.Equal(7, PatchedMethods());
            Assert.Contains("IconFix 1.0.0 loaded. includeName(default) = False", LogText);
            Assert.DoesNotContain("Patch failed", LogText);

            // A second load reads back a value changed in the file.
            UnityEngine.Object.Destroy(PluginObject);
            // Lowercase "true" is written on purpose; the log line at 825 shows it read back as
            // True.
            File.WriteAllText(ConfigPath, cfg.Replace("IncludeNameWhenPick = False", "IncludeNameWhenPick = true"));
            PluginObject = Load();
            Assert.Contains("includeName(default) = True", LogText);

            // While patched, with IncludeNameWhenPick on, a pick inserts "\meik-;". After the
            // unpatch, the game's own handler inserts "\meik;" at the caret, which sits after the
            // first tag. The field therefore ends as "\meik-;\meik;".
            Pick(Ui.blueprintName.OpenIconPicker, 1101);
            UnityEngine.Object.Destroy(PluginObject);
            Assert.Equal(0, PatchedMethods());
            Pick(Ui.blueprintName.OpenIconPicker, 1101);
            Assert.Equal("\\meik-;\\meik;", Ui.blueprintName.inputField.text);
        }
    }
}
