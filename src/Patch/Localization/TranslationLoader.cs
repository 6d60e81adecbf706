/*
 * Reads per-language overrides from translations/<code>.json under the plugin data path, e.g. "fr"
 * gives translations/fr.json. A missing file logs a warning and yields an empty dictionary; other
 * exceptions propagate.
 */
using System.Collections.Generic;
using System.IO;
using TeslRebornPlugin.Utils;

namespace TeslRebornPlugin.Patch.Localization;

public static class TranslationLoader
{
    public static IDictionary<string, string> Load(string language)
    {
        string path = Path.Combine(Path.Combine(Plugin.GetDataPath(), "translations"), language + ".json");
        try
        {
            return Json.Load<Dictionary<string, string>>(path);
        }
        catch (FileNotFoundException)
        {
            Plugin.Logger.LogWarning("Translation patch not found: " + path);
        }

        return new Dictionary<string, string>();
    }
}
