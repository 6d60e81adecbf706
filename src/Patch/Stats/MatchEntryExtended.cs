/*
 * Extra per-match data fetched alongside match history. A deckId of -1 means no deck can be
 * opened, and null stats are shown as deleted.
 */
using System;
using TeslRebornPlugin.Patch.Inventory;

namespace TeslRebornPlugin.Patch.Stats
{
    public class MatchEntryExtended
    {
        public DateTime playedAt;
        public int deckId;
        public string deckName;
        public DeckStats deckStats;
        public string opponentDeckName;
        public DeckStats opponentDeckStats;
    }
}
