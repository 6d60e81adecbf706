using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace TeslRebornPlugin.Utils;

public static class UnityObjectFinder
{
    private static TMP_FontAsset _defaultFontAsset;
    
    /// <summary>
    /// Alternative to Unity's built-in FindObjectOfType, this function allows you to search for specific objects using a predicate function.
    /// </summary>
    /// <param name="match">The predicate to use to find the object</param>
    /// <typeparam name="T">The type of object to search for</typeparam>
    /// <returns>The object found</returns>
    public static T FindObjectOfType<T>(Func<T, bool> match) where T : UnityEngine.Object
    {
        // FindObjectsOfTypeAll also returns inactive objects and loaded assets, not just active
        // scene objects.
        return Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(match);
    }
    
    /// <summary>
    /// Finds the default font asset for the game by looking for the first text mesh pro with a font asset named "Merriweather".
    /// Returns text mesh pro 
    /// </summary>
    /// <returns>Default font asset</returns>
    public static TMP_FontAsset FindDefaultFontAsset()
    {
        // The cached font is reused even if the scene changes after the first lookup.
        if (_defaultFontAsset != null)
        {
            return _defaultFontAsset;
        }
        
        // Matches only a text component whose font reports the name "Merriweather".
        var tmpText = FindObjectOfType<TextMeshProUGUI>(tm => 
            tm.font != null && 
            tm.font.fontInfo != null && 
            tm.font.fontInfo.Name == "Merriweather"
        );
        
        if(tmpText != null)
        {
            _defaultFontAsset = tmpText.font;
        }
        else
        {
            Plugin.Logger.LogWarning("No existing TextMeshProUGUI found to copy font from. Using default TMP font.");
            
            // The TMP fallback is cached too, so later calls never retry the search.
            _defaultFontAsset = TMP_FontAsset.defaultFontAsset;
        }

        return _defaultFontAsset;
    }
}
