// The start: does the loader's part (adds the plug-in to a game object, whose Awake applies the
// patches), then opens the game's splash window and prints what the plug-in changed.
using System;
using HarmonyLib;
using TeslRebornPlugin;
using TMPro;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

var canvas = new GameObject("Canvas", typeof(Canvas));
var splash = new GameObject("SplashWin");
splash.transform.SetParent(canvas.transform, false);
splash.AddComponent<SplashWin>();

var label = splash.transform.Find("RebornPluginVersionContainer/RebornPluginVersion").GetComponent<TextMeshProUGUI>();
Console.WriteLine("Splash label: " + label.text);

Console.WriteLine("Patched methods:");
foreach (var method in Harmony.GetAllPatchedMethods())
    Console.WriteLine($"  {method.DeclaringType}.{method.Name}");
