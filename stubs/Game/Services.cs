// Stand-in for the game's online services (SparkleServices): the services manager, endpoints,
// inventory, stats, chat messages, friends, config fetch and push notifications. Plain and local:
// each service keeps its data in memory and answers its callbacks at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Pixelplacement;

namespace SparkleServices
{
    public enum ResultCode { SUCCESS, FAILURE }

    public class AuthData
    {
        public string token = "";
    }

    public class Endpoints
    {
        public enum EndpointType { STATS, APIAccountInfo }

        /// <summary>Base address of each endpoint.</summary>
        public readonly Dictionary<EndpointType, string> Urls = new();

        public string Get(EndpointType type) => Urls.TryGetValue(type, out var url) ? url : "";
    }

    public class ServicesManager : Singleton<ServicesManager>
    {
        public Endpoints Endpoints = new();
        public Inventory Inventory = new();
        public Stats Stats = new();
        public AuthData AuthData = new();
        public bool Ready = true;

        public bool IsReady() => Ready;
    }

    /// <summary>Pushes raised locally are handed to every listener.</summary>
    public static class PubSub
    {
        public static event Action<string, string> PushNotificationReceived;

        public static void CreatePushNotification(string type, string data) => PushNotificationReceived?.Invoke(type, data);
    }

    public static class FetchConfig
    {
        public static string LocalConfigUrl { get; private set; }
        public static string ConfigUrl { get; private set; }
        public static bool AttemptLocalConnect { get; private set; }

        /// <summary>Keeps the addresses it is given and hands back the game's endpoints.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartProcess(string localConfigUrl, string configUrl, bool attemptLocalConnect, Action<Endpoints> callback)
        {
            LocalConfigUrl = localConfigUrl;
            ConfigUrl = configUrl;
            AttemptLocalConnect = attemptLocalConnect;
            callback?.Invoke(ServicesManager.Instance.Endpoints);
        }
    }

    public class Friends : UnityEngine.MonoBehaviour
    {
        public int Updates;

        private void Update() => Updates++;
    }

    public class BaseServicesFetch<T>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResultCode GetResponseStatus(T response) => response == null ? ResultCode.FAILURE : ResultCode.SUCCESS;
    }

    public class Inventory
    {
        public class Deck
        {
            public long id;
            public string DisplayName;
        }

        public class InventoryListResponse
        {
            public ResultCode resultCode;
            public List<Deck> decks = new();
        }

        public List<Deck> Decks = new();
        private long _nextDeckId = 1000;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnResponse(InventoryListResponse response)
        {
            if (response.resultCode == ResultCode.SUCCESS) Decks = response.decks;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateDeck(Deck deck, Action<bool, long> callback)
        {
            deck.id = _nextDeckId++;
            Decks.Add(deck);
            callback?.Invoke(true, deck.id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveDeck(Deck deck, Action<bool> callback)
        {
            bool known = Decks.Any(d => d.id == deck.id);
            if (known) Decks[Decks.FindIndex(d => d.id == deck.id)] = deck;
            callback?.Invoke(known);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteDeck(Deck deck, Action<bool> callback) => callback?.Invoke(Decks.RemoveAll(d => d.id == deck.id) > 0);

        /// <summary>A deck code here is "SP" followed by at least two letters, an even count in all.</summary>
        public bool CheckForDeckInString(string value) =>
            value != null && value.Length >= 4 && value.Length % 2 == 0 && value.StartsWith("SP") && value.All(char.IsAsciiLetter);
    }

    public class Stats
    {
        public class FetchStatsResponse
        {
            public ResultCode resultCode;
            public List<MatchEntry> matches = new();
        }

        public class MatchEntry
        {
            public string matchMode;
            public string aiDifficulty = "None";
        }

        public List<MatchEntry> MatchHistory = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnResponse(FetchStatsResponse response, Action completed)
        {
            if (response.resultCode == ResultCode.SUCCESS) MatchHistory = response.matches;
            completed?.Invoke();
        }
    }
}

namespace SparkleServices.Rewards
{
    public class MatchRewardsNotice
    {
        public string matchId;
        public bool receivedRewards;
    }
}

namespace SparkleServices.Chat
{
    public enum MessageType { Incoming, Outgoing }

    public class Message
    {
        public int Id;
        public string Username;
        public string Text;
        public MessageType Type;
    }
}
