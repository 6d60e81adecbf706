// Stand-in for the game's configuration, titles, match and player panels (SPTESL). Each patched
// method keeps the name and parameter names the plug-in's patches use; bodies do the game's plain
// part.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Pixelplacement;
using UnityEngine;
using UnityEngine.UI;

namespace SPTESL
{
    public enum CardRarity { COMMON, RARE, EPIC, LEGENDARY }
    public enum MatchMode { CASUAL, RANKED, FRIENDLY, TUTORIAL }
    public enum PlayerControllerType { LocalPlayer, RemotePlayer }

    public static class LocalizationKeys
    {
        public const string Common_Dialog_Ok = "common.dialog.ok";
    }

    public static class AudioPlaybackManager
    {
        public static string LastPlayed;
        public static void PlayFxSfxAudio(string name, uint delay, GameObject source) => LastPlayed = name;
    }

    public class ResourceId
    {
        public string UniqueName;
    }

    public class TitleData
    {
        public ResourceId ResourceId;
        public CardRarity Rarity;
        public string Title;
    }

    public class OverviewSection
    {
        public string Image;
    }

    public class MatchIntroModalData
    {
        public string Title;
        public OverviewSection OverviewSection = new();
    }

    public class Scenario
    {
        public ResourceId ResourceId;
        public MatchIntroModalData IntroModalData = new();
    }

    public class GameConfiguration
    {
        public bool initialized;
        public List<TitleData> Titles;
        public List<Scenario> Scenarios;

        /// <summary>The configuration counts as loaded when both of its lists arrived.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator LoadGameConfigurationAtRuntime()
        {
            yield return null;
            initialized = Titles != null && Scenarios != null;
        }
    }

    public class GameManager : Singleton<GameManager>
    {
        public GameConfiguration Config = new();
    }

    public class GameNetworkManager : Singleton<GameNetworkManager>
    {
        public string MatchId;
        public readonly Dictionary<int, PlayerControllerType> Controllers = new();

        public PlayerControllerType GetPlayerControllerType(int playerInstanceId) =>
            Controllers.TryGetValue(playerInstanceId, out var type) ? type : PlayerControllerType.RemotePlayer;
    }

    /// <summary>Holds one title banner sprite per rarity.</summary>
    public class UIResourceManager : Singleton<UIResourceManager>
    {
        private readonly Sprite[] _titleBanners = new Sprite[4];

        private void Awake()
        {
            for (int i = 0; i < _titleBanners.Length; i++)
                _titleBanners[i] = new Sprite { name = "TitleBanner_" + (CardRarity)i };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Sprite GetTitleBannerSprite(CardRarity titleRarity) => _titleBanners[(int)titleRarity];
    }

    public class MatchPlayerData
    {
        public string Title;
    }

    /// <summary>Shows the banner of the player's title rarity, one banner per rarity.</summary>
    public class PlayerInfoPanel : MonoBehaviour
    {
        private Image[] _titleBanners;
        private MatchPlayerData _matchPlayerData;

        private void Awake()
        {
            _titleBanners = new Image[4];
            for (int i = 0; i < _titleBanners.Length; i++)
                _titleBanners[i] = GameUi.Child<Image>(transform, "Banner_" + (CardRarity)i);
        }

        public void SetData(MatchPlayerData data) => _matchPlayerData = data;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateUi()
        {
            var title = GameManager.Instance.Config.Titles?.Find(t => t.ResourceId.UniqueName == _matchPlayerData.Title);
            for (int i = 0; i < _titleBanners.Length; i++)
                _titleBanners[i].gameObject.SetActive(title != null && (int)title.Rarity == i);
        }
    }

    public class PlayerProfileTitleItem : MonoBehaviour
    {
        private TitleData _titleData;
        public Image BackgroundImage;

        private void Awake() => BackgroundImage = GameUi.Child<Image>(transform, "Background");

        public void SetData(TitleData titleData) => _titleData = titleData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateUi() => BackgroundImage.sprite = UIResourceManager.Instance.GetTitleBannerSprite(_titleData.Rarity);
    }
}
