// Stand-in for the game's windows and widgets (global namespace): each builds its own children in
// Awake, and each method a patch targets keeps its name and parameter names. Bodies do the game's
// plain part: fill the list, record the popup, tooltip or state shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Pixelplacement;
using SparkleServices.Chat;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Builds the children the game's prefabs would hold.</summary>
public static class GameUi
{
    public static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static T Stretched<T>(T component) where T : Component
    {
        var rect = (RectTransform)component.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return component;
    }
}

public class CreditsWin
{
    public enum CreditType { Header, Subheader, Content }

    public class LineDisplayData
    {
        public LineDisplayData(CreditType type, string text) { Type = type; Text = text; }
        public CreditType Type { get; }
        public string Text { get; }
    }
}

public static class CreditsLoader
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadCreditsForDisplay(List<CreditsWin.LineDisplayData> outCreditsDisplayData)
    {
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Header, "Game Credits"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Content, "The Game Team"));
    }
}

public class CardHangersController
{
    public class HangerDisplayData { public string Text; }
}

public class CardHangers : MonoBehaviour
{
    public enum DisplayMode { Left, Right }
    public float Offset;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePositionAndShow(RectTransform target, CanvasScaler scaler, Camera camera, float offset) => Offset = offset;
}

public class CardHangerItem : MonoBehaviour
{
    public string Text;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(CardHangersController.HangerDisplayData displayData, CardHangers.DisplayMode displayMode) => Text = displayData.Text;
}

public class EndGameState : MonoBehaviour
{
    public bool Shown;
    private void OnEnable() => Shown = true;
}

public class SoloArena
{
    public bool Ended;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SoloArenaEndSequence() => Ended = true;
}

public class SplashWin : MonoBehaviour
{
    private TextMeshProUGUI _tipsLbl;

    private void Awake()
    {
        _tipsLbl = GameUi.Child<TextMeshProUGUI>(transform, "TipsLbl");
        _tipsLbl.rectTransform.anchoredPosition = new Vector2(0, -300);
        _tipsLbl.text = "Tip: build a deck.";
    }
}

public class SettingsManager : Singleton<SettingsManager>
{
    public bool DemoMode;
}

/// <summary>The game's texts per language; SetLanguage loads one set and refreshes the screen texts.</summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
    public static readonly Dictionary<string, Dictionary<string, string>> GameTexts = new()
    {
        ["en"] = Enumerable.Range(1, 12).ToDictionary(m => "months." + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m), m => CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m))
            .Concat(new Dictionary<string, string>
            {
                ["enum.hydra.enums.AIDifficulties.Easy"] = "Novice", ["enum.hydra.enums.AIDifficulties.Medium"] = "Adept",
                ["enum.hydra.enums.AIDifficulties.Hard"] = "Expert", ["common.dialog.ok"] = "OK",
                ["deck.import.hover.export"] = "Export deck", ["deck.export.confirmation.text"] = "Deck code copied."
            }).ToDictionary(p => p.Key, p => p.Value)
    };

    private Dictionary<string, string> _localizedData = new();
    private bool _loading;
    public string CurrentLanguageCode = "en";
    public string CurrentCultureName = "en-US";

    private void Awake() => SetLanguage(CurrentLanguageCode);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLanguage(string languageCode)
    {
        _loading = true;
        CurrentLanguageCode = languageCode;
        _localizedData = new Dictionary<string, string>(GameTexts.TryGetValue(languageCode, out var texts) ? texts : new());
        _loading = false;
        UpdateObjects();
    }

    public bool IsLoading() => _loading;
    public bool TryGetText(string key, out string text) => _localizedData.TryGetValue(key ?? "", out text);
    public string GetText(string key) => TryGetText(key, out var text) ? text : key;

    public void UpdateObjects()
    {
        foreach (var label in Resources.FindObjectsOfTypeAll<LocalizeTextMeshProUGUI>()) label.Refresh();
    }
}

public class LocalizeTextMeshProUGUI : MonoBehaviour
{
    public string Key;

    public void SetLocalizedText(string text)
    {
        Key = null;
        GetComponent<TextMeshProUGUI>().text = text;
    }

    public void SetKey(string key)
    {
        Key = key;
        Refresh();
    }

    public void Refresh()
    {
        if (Key != null) GetComponent<TextMeshProUGUI>().text = LocalizationManager.Instance.GetText(Key);
    }
}

public class TooltipTrigger : MonoBehaviour
{
    public List<string> Messages = new();
    public void SetLocalizedMessages(List<string> messages) => Messages = messages;
}

public class TooltipShowSettings
{
    public RectTransform anchorRectTransform;
    public RectTransform.Edge anchorEdge;
    public RectTransform.Edge tooltipEdge;
    public float anchorEdgeOffset;
    public float tooltipEdgeOffset;
    public float distanceFromAnchor;
    public List<string> locKeys;
    public List<string> Messages;
    public void SetLocalizedMessages(List<string> messages) => Messages = messages;
}

public class TooltipManager : Singleton<TooltipManager>
{
    public TooltipShowSettings Current;
    public void ShowTooltip(TooltipShowSettings settings, GameObject source) => Current = settings;
    public void HideTooltip() => Current = null;
}

public class Popup
{
    public string Title;
    public string Message;

    public void Show(string title, Sprite icon, string message, Action onConfirm, string confirmText, Action onCancel,
        bool showCancel, bool closeOnBackground, string cancelText, Action onClose, GameObject content)
    {
        Title = title;
        Message = message;
    }
}

public class WinManager : Singleton<WinManager>
{
    public Popup Popup = new();
}

public class MenuStateMachine
{
    public string currentState = "MainMenuState";
    public void ChangeState(string state, string data) => currentState = state;
}

public class MenuOnboardingProgress : Singleton<MenuOnboardingProgress>
{
    public MenuStateMachine MenuStateMachine = new();
}

public static class DeckEditorState
{
    public static long PendingEditDeckId;
    public static void SetPendingEditDeckId(long deckId) => PendingEditDeckId = deckId;
}

public class MenuNewsWidget : MonoBehaviour
{
    public class SecondaryNewsItem
    {
        public GameObject Root;
        public TextMeshProUGUI TitleText, MonthText, DayText;
        public Button Button;
    }

    public class PrimaryNewsItem : SecondaryNewsItem
    {
        public TextMeshProUGUI DescriptionText;
    }

    private GameObject _loadingUi;
    private GameObject _unavailableUi;
    private PrimaryNewsItem _primaryNewsItem;
    private SecondaryNewsItem[] _secondaryNewsItems;
    private string _lastShownShownLanguage;
    private bool _loadInProgress;

    private T Item<T>(string name) where T : SecondaryNewsItem, new()
    {
        var root = new GameObject(name);
        root.transform.SetParent(transform, false);
        return new T
        {
            Root = root, TitleText = GameUi.Child<TextMeshProUGUI>(root.transform, "Title"),
            MonthText = GameUi.Child<TextMeshProUGUI>(root.transform, "Month"),
            DayText = GameUi.Child<TextMeshProUGUI>(root.transform, "Day"), Button = root.AddComponent<Button>()
        };
    }

    private void Awake()
    {
        _loadingUi = GameUi.Child<Image>(transform, "Loading").gameObject;
        _unavailableUi = GameUi.Child<Image>(transform, "Unavailable").gameObject;
        _primaryNewsItem = Item<PrimaryNewsItem>("Primary");
        _primaryNewsItem.DescriptionText = GameUi.Child<TextMeshProUGUI>(_primaryNewsItem.Root.transform, "Description");
        _secondaryNewsItems = Enumerable.Range(0, 3).Select(i => Item<SecondaryNewsItem>("Secondary" + i)).ToArray();
    }

    /// <summary>The game's own feed loader; it would fetch the game's feed for the language.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator LoadNews(string languageCode)
    {
        _lastShownShownLanguage = languageCode;
        _unavailableUi.SetActive(true);
        yield break;
    }
}

public class DeckTile : MonoBehaviour
{
    public Text DeckNameText;
    public GameObject InvalidIcon;
    private long _deckId;
    public bool IsToggleOn { get; private set; }

    private void Awake()
    {
        DeckNameText = GameUi.Child<Text>(transform, "DeckName");
        InvalidIcon = GameUi.Child<Image>(DeckNameText.transform, "InvalidIcon").gameObject;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetData(SparkleServices.Inventory.Deck deck, bool disableInvalid)
    {
        _deckId = deck.id;
        DeckNameText.text = deck.DisplayName;
        InvalidIcon.SetActive(false);
    }

    public long GetDeckId() => _deckId;
    public void SetToggleIsOn(bool isOn) => IsToggleOn = isOn;
}

public class DeckPickerWin : MonoBehaviour
{
    private GameObject _grid;
    private long _activeDeckId;
    private DeckTile _activeDeckTile;

    private void Awake() => _grid = GameUi.Child<VerticalLayoutGroup>(transform, "Grid").gameObject;

    public DeckTile AddDeck(SparkleServices.Inventory.Deck deck)
    {
        var tile = GameUi.Child<DeckTile>(_grid.transform, "DeckTile");
        tile.SetData(deck, false);
        return tile;
    }
}

/// <summary>One row of the match history: result label and the two deck portraits.</summary>
public class MatchEntry : MonoBehaviour
{
    private LocalizeTextMeshProUGUI _winLossText;
    private List<Image> _userDeckImages;
    private List<Image> _opponentDeckImages;

    private List<Image> Deck(string name)
    {
        var root = GameUi.Child<TooltipTrigger>(transform, name);
        var frame = new GameObject("Frame");
        frame.transform.SetParent(root.transform, false);
        return new List<Image> { GameUi.Child<Image>(frame.transform, "Image") };
    }

    private void Awake()
    {
        _winLossText = GameUi.Child<TextMeshProUGUI>(transform, "WinLoss").gameObject.AddComponent<LocalizeTextMeshProUGUI>();
        _userDeckImages = Deck("UserDeck");
        _opponentDeckImages = Deck("OpponentDeck");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateUi(SparkleServices.Stats.MatchEntry match) => _winLossText.SetKey("match." + match.matchMode);
}

public class ChatMessageEntry : MonoBehaviour
{
    private InputField _input;

    private void Awake()
    {
        _input = GameUi.Child<InputField>(transform, "Input");
        _input.textComponent = GameUi.Child<Text>(transform, "Text");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetData(Message message) => _input.text = message.Username + ": " + message.Text;
}

/// <summary>The friends chat window: a text input at its bottom.</summary>
public class FriendsChatWin : MonoBehaviour
{
    private TMP_InputField _input;

    private void Awake()
    {
        var rect = (RectTransform)transform;
        rect.sizeDelta = new Vector2(600, 700);
        _input = GameUi.Child<TMP_InputField>(transform, "InputField");
        var inputRect = (RectTransform)_input.transform;
        inputRect.anchorMin = Vector2.zero;
        inputRect.anchorMax = new Vector2(1, 0);
        inputRect.pivot = new Vector2(0.5f, 0);
        inputRect.sizeDelta = new Vector2(0, 80);
        _input.gameObject.AddComponent<LayoutElement>();
        _input.textViewport = GameUi.Stretched(GameUi.Child<RectTransform>(inputRect, "TextArea"));
        _input.textComponent = GameUi.Stretched(GameUi.Child<TextMeshProUGUI>(_input.textViewport, "Text"));
        _input.textComponent.fontSize = 20;
    }
}

public class MatchSeekingWin : MonoBehaviour
{
    public bool Searching;

    private void Awake() => GameUi.Child<Image>(transform, "Overlay");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        Searching = true;
        gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleOnCancelSearch() => gameObject.SetActive(false);

    private void OnDisable() => Searching = false;
}

public class MatchIntroModalController : MonoBehaviour
{
    public MatchIntroModalData Data;
    public bool RulesOnly;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(MatchIntroModalData modalData) { Data = modalData; RulesOnly = false; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowRulesOnly(MatchIntroModalData modalData) { Data = modalData; RulesOnly = true; }
}

public class MatchIntroPlayer
{
    public int PlayerInstanceId;
    public List<string> InventoryTypes = new();
    public List<string> InventoryValues = new();
}

public class ActionData
{
    public List<MatchIntroPlayer> MatchIntroPlayers;
}

public class MatchLogAnimationData
{
    public ActionData ActionData = new();
}

public class MatchIntroPlayerUi : MonoBehaviour
{
    public Image TitleBanner;
    private void Awake() => TitleBanner = GameUi.Child<Image>(transform, "TitleBanner");
}

public class MatchIntroWin
{
    public MatchIntroPlayerUi MyInfoPanel = new GameObject("MyInfoPanel").AddComponent<MatchIntroPlayerUi>();
    public MatchIntroPlayerUi UrInfoPanel = new GameObject("UrInfoPanel").AddComponent<MatchIntroPlayerUi>();
}

public class MatchUI
{
    public MatchIntroWin MatchIntroWin = new();
}

public class BoardState
{
    public MatchUI MatchUI = new();
}

/// <summary>Shows each player's title banner when the player has a title.</summary>
public class SequenceMatchIntro
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(MatchLogAnimationData matchLogData, BoardState boardState)
    {
        foreach (var player in matchLogData.ActionData.MatchIntroPlayers ?? new List<MatchIntroPlayer>())
        {
            var ui = GameNetworkManager.Instance.GetPlayerControllerType(player.PlayerInstanceId) == PlayerControllerType.LocalPlayer
                ? boardState.MatchUI.MatchIntroWin.MyInfoPanel : boardState.MatchUI.MatchIntroWin.UrInfoPanel;
            ui.TitleBanner.gameObject.SetActive(player.InventoryTypes.Contains("title"));
        }
    }
}

public class PlayerProfileTitles : MonoBehaviour
{
    public Transform RarityFilters;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => RarityFilters = transform.Find("Layout_Filters/Widget_Filters_Rarity");
}
