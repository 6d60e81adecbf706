/*
 * Before the game handles a stats fetch response, a successful response starts a separate HTTP
 * request to the stats endpoint's fetchExtendedData path. The entries it returns become the
 * MatchEntryData list that MatchEntryPatch reads. The original handler still runs on every path,
 * and the list is replaced later from the request callback, with FinishedLoading marking when that
 * happens. RemoveDeckFromMatchEntryData clears the ids of a deleted deck so rows no longer link to
 * it.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Pixelplacement;
using SparkleServices;
using TeslRebornPlugin.Patch.Inventory;
using TeslRebornPlugin.Utils;

namespace TeslRebornPlugin.Patch.Stats
{
    [HarmonyPatch(typeof(SparkleServices.Stats))]
    public class StatsPatch
    {
        /// <summary>
        /// Kept in the same order as the services' match history, and replaced as a whole when a
        /// fetch completes.
        /// </summary>
        public static List<MatchEntryExtended> MatchEntryData = new List<MatchEntryExtended>();
        /// <summary>
        /// False from the start of a successful fetch until its callback assigns the new list.
        /// </summary>
        public static bool FinishedLoading = false;

        [HarmonyPrefix]
        [HarmonyPatch(nameof(SparkleServices.Stats.OnResponse))]
        public static bool Prefix_OnResponse(SparkleServices.Stats.FetchStatsResponse response, System.Action completed)
        {
            if (response.resultCode == ResultCode.SUCCESS)
            {
                // Filled as a local list and assigned in a single step at the end, so readers of
                // MatchEntryData never see a half-built list.
                List<MatchEntryExtended> matchEntryData = new List<MatchEntryExtended>();
                var url = Singleton<ServicesManager>.Instance.Endpoints
                              .Get(Endpoints.EndpointType.STATS) + "/fetchExtendedData";
                FinishedLoading = false;
                
                HTTPRequest.Get(url, (data) =>
                {
                    for (int i = 0; i < data["entries"].Count; i++)
                    {
                        SimpleJSON.JSONNode entry = data["entries"][i];

                        matchEntryData.Add(new MatchEntryExtended()
                        {
                            playedAt = DateTime.Parse(entry["playedAt"].Value),
                            deckId = entry["deckId"].AsInt,
                            deckName = entry["deckName"].Value,
                            deckStats = entry["deckStats"].IsNull ? null : new DeckStats()
                            {
                                wins = entry["deckStats"]["wins"].AsInt,
                                losses = entry["deckStats"]["losses"].AsInt
                            },
                            opponentDeckName = entry["opponentDeckName"].Value,
                            opponentDeckStats = entry["opponentDeckStats"].IsNull ? null : new DeckStats()
                            {
                                wins = entry["opponentDeckStats"]["wins"].AsInt,
                                losses = entry["opponentDeckStats"]["losses"].AsInt
                            }
                        });
                    }

                    MatchEntryData = matchEntryData;
                    FinishedLoading = true;
                });
            }

            return true;
        }


        public static void RemoveDeckFromMatchEntryData(SparkleServices.Inventory.Deck deck)
        {
            foreach (var entry in MatchEntryData)
            {
                // Only the id becomes -1, and the name and stats are kept, so the row still shows
                // a tooltip but gets no new editor button.
                if (entry.deckId == deck.id)
                {
                    entry.deckId = -1;
                }
            }
        }
    }
}
