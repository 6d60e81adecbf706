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

/// <summary>Destroys the canvases a test opened, so no window outlives its test.</summary>
public abstract class SceneTest : IDisposable
{
    public void Dispose() => TestUi.CloseAll();
}

public static class TestUi
{
    private static readonly System.Collections.Generic.List<GameObject> Canvases = new();

    public static void CloseAll()
    {
        Canvases.ForEach(UnityEngine.Object.DestroyImmediate);
        Canvases.Clear();
    }

    /// <summary>A root canvas of the given screen size with a child object of the given type.</summary>
    public static T OnCanvas<T>(string name = "Window") where T : UnityEngine.Component
    {
        var canvas = new GameObject("Canvas", typeof(Canvas));
        Canvases.Add(canvas);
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
