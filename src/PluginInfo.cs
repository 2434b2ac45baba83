/*
 * Constant GUID, name and version strings that identify this plugin.
 */
using BepInEx;

internal static class PluginInfo
{
    public const string PLUGIN_GUID = "SeldeVia.DSP.IconFix";
    public const string PLUGIN_NAME = "IconFix";
    public const string PLUGIN_VERSION = "1.0.0";
}
