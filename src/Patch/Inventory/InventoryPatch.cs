/*
 * Holds per-deck win/loss stats that DeckTile badges read. After a successful inventory response
 * it fetches the stats from the account info endpoint and replaces the list. It wraps the
 * DeleteDeck, SaveDeck and CreateDeck callbacks so that, on success, the list and StatsPatch's
 * match data are updated before the game's own callback runs.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Pixelplacement;
using TeslRebornPlugin.Patch.Stats;
using TeslRebornPlugin.Utils;
using SparkleServices;
using SimpleJSON;
using static SparkleServices.Endpoints;
using static SparkleServices.Inventory;
namespace TeslRebornPlugin.Patch.Inventory
{
    [HarmonyPatch(typeof(SparkleServices.Inventory))]
    public class InventoryPatch
    {
        public static List<DeckStats> DeckStats = new();

        [HarmonyPrefix]
        [HarmonyPatch("OnResponse")]
        public static bool Prefix_OnResponse(InventoryListResponse response)
        {
            // The stats request is only sent after a successful inventory load, and its result
            // arrives asynchronously.
            if (response.resultCode == ResultCode.SUCCESS)
            {
                List<DeckStats> deckStats = new();
                HTTPRequest.Get(ServicesManager.Instance.Endpoints.Get(EndpointType.APIAccountInfo) + "/fetchDeckStats",
                    data =>
                    {
                        // Each item supplies deckId, wins and losses; a missing "items" node
                        // yields a count of zero and leaves the list empty.
                        for(int i = 0; i < data["items"].Count; i++)
                        {
                            JSONNode deckStatNode = data["items"][i];
                            deckStats.Add(new DeckStats
                            {
                                deckId = deckStatNode["deckId"].AsInt,
                                wins = deckStatNode["wins"].AsInt,
                                losses = deckStatNode["losses"].AsInt
                            });
                        }
                        // The shared list is swapped in only after every item has been read, so
                        // readers see either the old list or the full new one.
                        DeckStats = deckStats;
                    }
                );
            }
            // Returning true lets the game's own OnResponse run as well.
            return true;
        }

        [HarmonyPrefix]
        [HarmonyPatch("DeleteDeck")]
        public static void Prefix_DeleteDeck(Deck deck, ref Action<bool> callback)
        {
            Action<bool> originalCallback = callback;

            // Because the callback is passed by ref, the game's DeleteDeck receives this wrapper
            // in place of its own callback.
            callback = success =>
            {
                // Cleanup also requires the services manager to be ready; in either case the
                // original callback still receives the result.
                if (success && ServicesManager.Instance.IsReady())
                {
                    StatsPatch.RemoveDeckFromMatchEntryData(deck);
                    RemoveDeckStats(deck.id);
                }
                originalCallback?.Invoke(success);
            };
        }

        [HarmonyPrefix]
        [HarmonyPatch("SaveDeck")]
        public static void Prefix_SaveDeck(Deck deck, ref Action<bool> callback)
        {
            Action<bool> originalCallback = callback;

            // After a successful save, the deck moves to the front of the stats list, and any
            // match entries for it take its current display name.
            callback = success =>
            {
                if (success)
                {
                    AddDeckStats(deck.id);
                    UpdateMatchEntryData(deck);
                }
                originalCallback?.Invoke(success);
            };
        }

        [HarmonyPrefix]
        [HarmonyPatch("CreateDeck")]
        public static void Prefix_CreateDeck(ref Action<bool, long> callback)
        {
            Action<bool, long> originalCallback = callback;

            // A created deck gets a zeroed stats entry under the ID returned by the service.
            callback = (success, deckId) =>
            {
                if (success)
                {
                    AddDeckStats(deckId);
                }
                originalCallback?.Invoke(success, deckId);
            };
        }

        public static void UpdateMatchEntryData(Deck deck)
        {
            foreach (MatchEntryExtended entry in StatsPatch.MatchEntryData.FindAll(me => me.deckId == deck.id))
            {
                entry.deckName = deck.DisplayName;
            }
        }

        public static void RemoveDeckStats(long deckId)
        {
            DeckStats.RemoveAll(x => x.deckId == deckId);
        }

        public static void AddDeckStats(long deckId)
        {
            // A deck already in the list keeps its counts and is only reordered.
            DeckStats existingDeckStats = DeckStats.Find(ds => ds.deckId == deckId);
            if (existingDeckStats == null)
            {
                // New decks go first with zero wins and losses.
                DeckStats.Insert(0, new DeckStats
                {
                    deckId = deckId,
                    wins = 0,
                    losses = 0,
                });
            }
            else
            {
                // Moving the entry to the front turns [A, B, C] into [C, A, B] when C is saved.
                DeckStats.Remove(existingDeckStats);
                DeckStats.Insert(0, existingDeckStats);
            }
        }
    }
}
