using System;
using System.IO;
using TeslRebornPlugin;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeslRebornPlugin.Tests;

/// <summary>Starts the plug-in once, as the loader does.</summary>
public class PluginFixture
{
    public PluginFixture()
    {
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }
}

[CollectionDefinition("Plugin")]
public class PluginCollection : ICollectionFixture<PluginFixture> { }

public static class TestUi
{
    /// <summary>A root canvas of the given screen size with a child object of the given type.</summary>
    public static T OnCanvas<T>(string name = "Window") where T : UnityEngine.Component
    {
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var go = new GameObject(name);
        go.transform.SetParent(canvas.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>Runs the action and returns what it wrote to the console.</summary>
    public static string Logs(Action action)
    {
        var original = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(original); }
        return writer.ToString();
    }
}
