/*
 * Serves as the BepInEx entry point. Awake wraps the BepInEx logger, applies every Harmony patch
 * in this assembly, and registers the emoji sheet loader. Static helpers build version strings and
 * folder paths relative to the plugin assembly.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using TeslRebornPlugin.Utils;

namespace TeslRebornPlugin;

[BepInPlugin("TeslRebornPlugin", "TESL Reborn Plugin", "1.3.1")]
public class Plugin : BaseUnityPlugin
{
    public const string Stability = "beta";
    /// <summary>
    /// Assigned in Awake; the patches and utilities log through it, so it is null until Awake has
    /// run.
    /// </summary>
    internal static Utils.Logger Logger;
    public const string SteamIdOverride = "";

    public static string GetVersionString()
    {
        var version = GetBuildVersion();
        // With Stability set to "beta" the result is "1.3.1-beta"; an empty Stability yields only
        // the build version.
        if (!string.IsNullOrEmpty(Stability))
        {
            version += $"-{Stability}";
        }

        return version;
    }

    public static string GetBuildVersion()
    {
        return "1.3.1";
    }

    public static string GetPath()
    {
        // Data and image folders are resolved next to the plugin's own assembly file, not the
        // game's folder.
        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }

    public static string GetDataPath()
    {
        return Path.Combine(GetPath(), "data");
    }

    public static string GetImagesPath()
    {
        return Path.Combine(GetDataPath(), "images");
    }
    
    private void Awake()
    {
        // Plugin startup logic
        Logger = new Utils.Logger(base.Logger);

        // Apply our patches
        var harmony = new Harmony("TeslRebornPlugin");
        // PatchAll scans this assembly for HarmonyPatch classes and applies each one.
        harmony.PatchAll();

        // Only registers the type; the loader instance is created on the first Get call.
        ServiceLocator.Instance.Add<Utils.RichText.EmojiSheetLoader>();
    }

    private void Update()
    {
    }
}
