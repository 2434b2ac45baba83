/*
 * Binds four configuration entries, installs the Harmony patches that change how picked icons are
 * inserted into text fields, and forwards Unity's per-frame Update to the periodic field scan.
 * Awake sets the static logger and config entries before it applies the patches, so patched code
 * and the scan find them already set. The patches are removed when the plugin object is destroyed.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IconFix
{
    [BepInPlugin(Guid, Name, Version)]
    public class IconFixPlugin : BaseUnityPlugin
    {
        public const string Guid = "SeldeVia.DSP.IconFix";
        public const string Name = "IconFix";
        public const string Version = "1.0.0";

        /// <summary>
        /// Shared logger, assigned in Awake and used by the other classes for warnings and
        /// diagnostics.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> IncludeName;   // default checkbox state (when no hotkey)
        internal static ConfigEntry<bool> ShiftClickInsertName; // Shift+Click inverts the checkbox
        internal static ConfigEntry<bool> ShiftClickUpgradeIconInText; // Shift+Click upgrades icon in text fields
        internal static ConfigEntry<bool> DebugLog;      // verbose diagnostics to the log
        private Harmony _harmony;

        internal static IconFixPlugin Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            IncludeName = Config.Bind("UI", "IncludeNameWhenPick", false,
                "Default state of the picker checkbox. When on, picking an icon also inserts its name text, e.g. \\meik-; (icon + name) instead of \\meik; (icon only). Changes in game are saved automatically.\n图标选取勾选框的默认状态。开启时，选取图标会同时插入名称文本，如 \\meik-;（图标+名称）；关闭则仅插入图标 \\meik;。游戏内的改动会自动保存。");
            ShiftClickInsertName = Config.Bind("UI", "ShiftClickInsertName", true,
                "When on, Shift+LeftClick on an icon temporarily inverts the checkbox state: with the checkbox off, Shift+Click inserts the named tag \\meik-;; with the checkbox on, it inserts the icon-only tag \\meik;.\n开启后，Shift+左键点击图标会临时取反勾选框状态：未勾选时按住 Shift 点击插入带名称的 \\meik-;；已勾选时按住 Shift 点击则插入纯图标 \\meik;。");
            ShiftClickUpgradeIconInText = Config.Bind("UI", "ShiftClickUpgradeIconInText", true,
                "When on, Shift+LeftClick on a plain icon inside a text field upgrades it in place to the named version, e.g. \\meik; becomes \\meik-;. Works in blueprint descriptions, names, planet/star memos and marker comments. Ctrl+Click still opens the item details.\n开启后，在文本框中按住 Shift 左键点击不含名称的图标，会原地替换为带名称图标（如 \\meik; 变为 \\meik-;）。适用于蓝图介绍、名称、星球/恒星备注与行星标记备注。Ctrl+点击仍是查看详情。");
            DebugLog = Config.Bind("UI", "DebugLog", true,
                "Print one log line per Shift+Click icon-upgrade attempt to BepInEx/LogOutput.log (for troubleshooting).\n每次 Shift+点击图标升级尝试都会在 BepInEx/LogOutput.log 输出一行日志（用于排查）。");

            // The Harmony id is the plugin Guid, so UnpatchSelf in OnDestroy removes only the
            // patches registered under this id.
            _harmony = new Harmony(Guid);
            // A failure while applying patches is logged rather than thrown, so the plugin still
            // loads and the config entries and hover scan stay active; any patches applied before
            // the failure stay in place.
            try
            {
                IconPickerPatches.Apply(_harmony);
            }
            catch (System.Exception e) { Log.LogError($"Patch failed: {e}"); }

            Log.LogInfo($"{Name} {Version} loaded. includeName(default) = {IncludeName.Value}");
        }

        private void OnDestroy() { _harmony?.UnpatchSelf(); }

        /// <summary>
        /// Runs every frame; Tick throttles itself to one scan per second of unscaled time.
        /// </summary>
        private void Update() { IconHoverEnabler.Tick(); }
    }
}
