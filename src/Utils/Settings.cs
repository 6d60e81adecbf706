namespace TeslRebornPlugin.Utils;

/// <summary>
/// The plug-in's stored settings; SettingsExtensions keeps each under its name.
/// </summary>
public enum Settings
{
    ChatWindowFontSize,
    ChatWindowLayout
}
