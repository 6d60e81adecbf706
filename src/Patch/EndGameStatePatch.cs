/*
 * Before EndGameState.OnEnable runs, builds a notice for the current match with receivedRewards
 * set to true, serializes it with JsonUtility, and raises it as a "matchrewards" push
 * notification.
 */
using HarmonyLib;
using SparkleServices;
using SparkleServices.Rewards;
using UnityEngine;

namespace TeslRebornPlugin.Patch;

[HarmonyPatch(typeof(EndGameState), "OnEnable")]
internal class EndGameStatePatch
{
    private static bool Prefix()
    {
        Plugin.Logger.LogInfo($"[{nameof(EndGameState)}.OnEnable]: Forcing rewards refresh");

        var pushNoticeData = JsonUtility.ToJson(new MatchRewardsNotice
        {
            matchId = SPTESL.GameNetworkManager.Instance.MatchId, 
            receivedRewards = true
        });
        
        PubSub.CreatePushNotification("matchrewards", pushNoticeData);

        // True lets the original OnEnable continue after the notice is raised.
        return true;
    }
}
