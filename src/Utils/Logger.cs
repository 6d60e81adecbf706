/*
 * Forwards each log level to a BepInEx ManualLogSource. LogInfoOnce also suppresses repeats of the
 * same text.
 */
using System.Collections.Generic;
using BepInEx.Logging;

namespace TeslRebornPlugin.Utils;

internal class Logger(ManualLogSource logger)
{
    /// <summary>
    /// Grows with each distinct once-logged message and is never cleared.
    /// </summary>
    private readonly HashSet<string> loggedMessages = [];

    public void LogInfoOnce(object data)
    {
        // Messages are compared by their ToString text; HashSet.Add returns false when that text
        // has already been logged.
        if (loggedMessages.Add(data.ToString()))
        {
            logger.LogInfo(data);
        }
    }
    
    public void LogInfo(object data)
    {
        logger.LogInfo(data);
    }
    
    public void LogWarning(object data)
    {
        logger.LogWarning(data);
    }
    
    public void LogError(object data)
    {
        logger.LogError(data);
    }
    
    public void LogDebug(object data)
    {
        logger.LogDebug(data);
    }
}
