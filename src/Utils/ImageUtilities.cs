/*
 * Loads card sprites by name in a coroutine, with a cache and de-duplication of concurrent
 * requests. A cached sprite is returned at once. A request for a sprite already loading only
 * queues its callback. Otherwise the load starts, and every queued callback receives the result,
 * or null on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pixelplacement;
using UnityEngine;

namespace TeslRebornPlugin.Utils;

public class ImageUtilities
{
    /// <summary>
    /// Holds callbacks for loads still in flight, keyed by image name; an entry exists only while
    /// its load is running.
    /// </summary>
    private static readonly Dictionary<string, List<Action<Sprite>>> PendingLoads = new();
    /// <summary>
    /// Only successful loads are stored, so a failed name is retried on the next call.
    /// </summary>
    private static readonly Dictionary<string, Sprite> SpriteCache = new();

    /// <summary>
    /// This is an iterator, so nothing happens, not even the cached callback, unless it is run as a
    /// coroutine.
    /// </summary>
    public static IEnumerator LoadSprite(string imageName, Action<Sprite> callback)
    {
        if (SpriteCache.TryGetValue(imageName, out var sprite))
        {
            callback.Invoke(sprite);

            yield break;
        }
        
        if (PendingLoads.TryGetValue(imageName, out var waiters))
        {
            waiters.Add(callback);

            yield break;
        }
        
        waiters = new List<Action<Sprite>> { callback };

        PendingLoads.Add(imageName, waiters);
        
        var operation = LoadingUtilities.LoadCardImageAsync<Sprite>(imageName);
        
        yield return operation;

        Sprite loadedSprite = null;
        
        if(operation != null)
        {
            loadedSprite = operation.GetAsset<Sprite>();

            if(loadedSprite != null)
            {
                SpriteCache[imageName] = loadedSprite;
            }
            else
            {
                Plugin.Logger.LogError("Loaded sprite is null: " + imageName);
            }
        }
        else
        {
            Plugin.Logger.LogError("Error loading: " + imageName);
        }
        
        // Includes callbacks appended by other calls while this one was yielded.
        foreach (var waiter in waiters)
        {
            waiter.Invoke(loadedSprite);
        }
        
        // Removing the entry after notifying makes later calls hit the cache or start a new load.
        PendingLoads.Remove(imageName);
    }
}
