/*
 * Test base class that gives each test its own BepInEx root under the temp folder, clears all
 * existing GameObjects, loads the plugin and builds the game UI, in that order. The plugin is
 * loaded before the UI is built, so whatever it adds is present on the UI the tests use.
 * Subclasses use Pick and SetText to drive fields and read ConfigPath and LogText to check
 * results. Dispose destroys the plugin and deletes the whole root.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plugin, Harmony, the stand-in engine and the config share statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IconFix.Tests
{
    /// <summary>Loads the plugin as BepInEx does, into a fresh BepInEx root, then lets the stand-in game build its UI.</summary>
    public abstract class PluginHost : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps the config and log of one test separate from the
        /// next.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "iconfix-" + Guid.NewGuid().ToString("N"));
        protected GameObject PluginObject;
        protected readonly UIGame Ui;

        protected PluginHost()
        {
            // Objects left from a previous test are destroyed so lookups only find the new plugin
            // and UI.
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>()) UnityEngine.Object.Destroy(go);
            Paths.BepInExRootPath = Root;
            // Calling HoldKeys with no keys releases any held by an earlier test.
            Host.HoldKeys();
            Localization.isZHCN = false;
            PluginObject = Load();
            Ui = UIGame.Build();
        }

        /// <summary>
        /// Each call creates a new plugin instance; PickTests uses it to reload after destroying
        /// the old one.
        /// </summary>
        protected static GameObject Load()
        {
            var go = new GameObject("BepInEx_Manager");
            go.AddComponent<IconFixPlugin>();
            return go;
        }

        protected string ConfigPath => Path.Combine(Root, "config", IconFixPlugin.Guid + ".cfg");
        protected string LogText => File.ReadAllText(Path.Combine(Root, "LogOutput.log"));

        /// <summary>
        /// Every opener shares the single signalTagPicker on UIRoot, so the pick reaches whichever
        /// field opened it.
        /// </summary>
        protected static void Pick(Action open, int signalId)
        {
            open();
            UIRoot.instance.uiGame.signalTagPicker.Pick(signalId);
        }

        /// <summary>
        /// Putting the caret at the end and forcing a label update makes the text component match
        /// before the next step runs.
        /// </summary>
        protected static void SetText(InputField field, string text)
        {
            field.text = text;
            field.caretPosition = text.Length;
            field.ForceLabelUpdate();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(PluginObject);
            Directory.Delete(Root, true);
        }
    }
}
