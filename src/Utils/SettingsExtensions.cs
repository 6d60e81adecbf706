/*
 * Stores typed setting values in PlayerPrefs, keyed by setting.ToString(). Bools are stored as
 * ints 1 and 0, and objects as JsonUtility JSON strings. Each getter returns its default when the
 * key is absent.
 */
using UnityEngine;

namespace TeslRebornPlugin.Utils;

public static class SettingsExtensions
{
    public static int GetInt(this Settings setting, int defaultValue = 0)
    {
        // The key is the setting's text form, so a setting whose ToString changes no longer finds
        // earlier values.
        return PlayerPrefs.GetInt(setting.ToString(), defaultValue);
    }
    
    public static void SetInt(this Settings setting, int value)
    {
        PlayerPrefs.SetInt(setting.ToString(), value);
    }
    
    public static float GetFloat(this Settings setting, float defaultValue = 0)
    {
        return PlayerPrefs.GetFloat(setting.ToString(), defaultValue);
    }
    
    public static void SetFloat(this Settings setting, float value)
    {
        PlayerPrefs.SetFloat(setting.ToString(), value);
    }
    
    public static void SetString(this Settings setting, string value)
    {
        PlayerPrefs.SetString(setting.ToString(), value);
    }
    
    public static string GetString(this Settings setting, string defaultValue = "")
    {
        return PlayerPrefs.GetString(setting.ToString(), defaultValue);
    }
    
    public static bool GetBool(this Settings setting, bool defaultValue = false)
    {
        // Any nonzero stored int reads as true.
        return PlayerPrefs.GetInt(setting.ToString(), defaultValue ? 1 : 0) != 0;
    }
    
    public static void SetBool(this Settings setting, bool value)
    {
        PlayerPrefs.SetInt(setting.ToString(), value ? 1 : 0);
    }
    
    public static void SetObject(this Settings setting, object value)
    {
        // Objects are stored as JsonUtility JSON, so only fields JsonUtility can serialize survive
        // a round trip.
        string json = JsonUtility.ToJson(value);
        PlayerPrefs.SetString(setting.ToString(), json);
    }

    public static T GetObject<T>(this Settings setting, T defaultValue = default)
    {
        // The null default lets a missing key be detected, separately from any stored value.
        string json = PlayerPrefs.GetString(setting.ToString(), null);
        
        // Both a missing key and an empty stored string return defaultValue instead of
        // deserializing.
        return string.IsNullOrEmpty(json) ? defaultValue : JsonUtility.FromJson<T>(json);
    }

}
