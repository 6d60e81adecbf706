/*
 * Sends an authenticated GET request through BestHTTP, parses the body with SimpleJSON and passes
 * the parsed node to the callback. A failed request is only logged.
 */
using System;
using BestHTTP;
using Pixelplacement;
using SimpleJSON;

namespace TeslRebornPlugin.Utils;

/// <summary>
/// We use our own HTTPRequest abstraction since the original game's implementation is clunky and unwieldy
/// </summary>
public class HTTPRequest
{  
    public static void Get(string url, Action<JSONNode> callback)
    {
        var request = new BestHTTP.HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            // On a null or unsuccessful response the callback is never invoked, so callers must
            // not wait on it.
            if (resp == null || !resp.IsSuccess)
            {
                Plugin.Logger.LogError("Error fetching data from " + url);

                return;
            }

            var data = JSON.Parse(resp.DataAsText);
            
            callback?.Invoke(data);
        });
        
        request.AddHeader("Accept", "application/json");
        request.DisableCache = false;
        // The bearer token is read from ServicesManager at the moment of sending.
        request.AddHeader("Authorization", "Bearer " + Singleton<SparkleServices.ServicesManager>.Instance.AuthData.token);
        
        request.Send();
    }
}
