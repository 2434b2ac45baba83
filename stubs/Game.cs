// Stand-in for the game's own classes (its assembly is not on this machine): the signal table, language,
// keys, the icon picker window and the text fields that src/ patches, built as the game builds its UI.
// Written from src/ and its comments; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Youthcat;

public static class LDB
{
    public static readonly SignalProtoSet signals = new SignalProtoSet();
}

public class SignalProtoSet
{
    public readonly (int id, string code, string name)[] dataArray =
    {
        (1101, "meik", "Iron ingot"), (1104, "tonk", "Copper ingot"), (1105, "gui", "Silicon"), (1201, "chil", "Gear"),
    };

    public int IdOf(string code) => dataArray.FirstOrDefault(s => s.code == code).id;

    // "\code;" (the icon), or "\code-;" (the icon with its name).
    public string IconTag(int signalId, bool includeName)
    {
        var code = dataArray.FirstOrDefault(s => s.id == signalId).code;
        return code == null ? "" : "\\" + code + (includeName ? "-;" : ";");
    }
}

public static class Localization
{
    // True while the game's language is Simplified Chinese.
    public static bool isZHCN { get; set; }
}

public static class VFInput
{
    public static bool control => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
}

public class UIRoot
{
    public static UIRoot instance;
    public UIGame uiGame;
}

public class UIGame
{
    public UISignalTagPicker signalTagPicker;
    public UIInputField memo;
    public UISmartInputField blueprintName;
    public UIMarkerDesc markerDesc;

    // Builds the picker window and one window of each kind of field, as the game does after plugins load.
    public static UIGame Build()
    {
        var ui = new UIGame();
        UIRoot.instance = new UIRoot { uiGame = ui };

        var picker = New("signal-tag-picker", null).AddComponent<UISignalTagPicker>();
        var button = New("display-unlock-btn", New("bottom", picker.transform).transform, typeof(Image), typeof(UIButton));
        var rt = (RectTransform)button.transform;
        rt.anchoredPosition = new Vector2(100f, -20f);
        rt.sizeDelta = new Vector2(40f, 24f);
        New("label", button.transform, typeof(Text), typeof(Localizer)).GetComponent<Text>().text = "Display unlocked";
        picker.checkbox = New("check", button.transform, typeof(Image)).GetComponent<Image>();
        picker.displayUnlockBtn = button.GetComponent<UIButton>();
        picker.checkboxOn = new Sprite { name = "checkbox-on" };
        picker.checkboxOff = new Sprite { name = "checkbox-off" };
        ui.signalTagPicker = picker;
        picker._OnCreate();

        ui.memo = New("planet-memo", null, typeof(UIInputField)).GetComponent<UIInputField>();
        ui.memo.inputField = NewInputField(ui.memo.transform, ui.memo.OnTextTriggerClick);
        ui.blueprintName = New("blueprint-name", null, typeof(UISmartInputField)).GetComponent<UISmartInputField>();
        ui.blueprintName.inputField = NewInputField(ui.blueprintName.transform, ui.blueprintName.OnTextTriggerClick);
        var marker = ui.markerDesc = New("marker-desc", null, typeof(UIMarkerDesc)).GetComponent<UIMarkerDesc>();
        marker.marker = new MarkerComponent { id = 1 };
        marker.factory = new PlanetFactory();
        marker.todoInputField = NewInputField(marker.transform, marker.OnTextTriggerClick);
        return ui;
    }

    internal static GameObject New(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    // An InputField whose Text carries a TextEventTrigger; the wrapper's click handler is subscribed to it.
    internal static InputField NewInputField(Transform parent, Action<PointerEventData, TextTriggerBounds> onTriggerClick)
    {
        var field = New("input", parent, typeof(InputField)).GetComponent<InputField>();
        var label = New("text", field.transform, typeof(Text), typeof(TextEventTrigger));
        field.textComponent = label.GetComponent<Text>();
        label.GetComponent<TextEventTrigger>().inputField = field;
        field.textComponent.onTriggerClick += onTriggerClick;
        return field;
    }
}

// The component that puts one of the game's localized strings on its label; the strings are not rebuilt.
public class Localizer : MonoBehaviour { }

public class UIButton : MonoBehaviour
{
    public enum ItemTipType { Normal }

    public struct TipSettings
    {
        public string tipTitle, tipText;
        public ItemTipType type;
        public float delay;
        public bool topLevel;
    }

    public TipSettings tips;
    public event Action<int> onClick;

    // A player's click.
    public void Click() => onClick?.Invoke(0);
}

public class UISignalTagPicker : MonoBehaviour
{
    public UIButton displayUnlockBtn;
    public Image checkbox;
    public Sprite checkboxOn, checkboxOff;
    private Action<int> _onReturn;

    // The window's own set-up when the game creates it; none of it is needed here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnCreate() { }

    public void Open(Action<int> onReturn) => _onReturn = onReturn;

    // A player picks a signal: the opener's callback gets its id and the window closes.
    public void Pick(int signalId)
    {
        var onReturn = _onReturn;
        _onReturn = null;
        onReturn?.Invoke(signalId);
    }
}

// Planet and star memos, blueprint descriptions.
public class UIInputField : MonoBehaviour
{
    public InputField inputField;

    public void OpenIconPicker() => UIRoot.instance.uiGame.signalTagPicker.Open(OnIconSelectSignalPickerReturn);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnIconSelectSignalPickerReturn(int signalId)
    {
        if (signalId != 0 && inputField.isFocused) inputField.InsertGeneralString(LDB.signals.IconTag(signalId, false), true);
    }

    // The game's click handler (its Ctrl+Click item details are not rebuilt).
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void OnTextTriggerClick(PointerEventData e, TextTriggerBounds bounds) { }
}

// Blueprint names.
public class UISmartInputField : MonoBehaviour
{
    public InputField inputField;

    public void OpenIconPicker() => UIRoot.instance.uiGame.signalTagPicker.Open(OnIconSelectSignalPickerReturn);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnIconSelectSignalPickerReturn(int signalId)
    {
        if (signalId != 0) inputField.InsertGeneralString(LDB.signals.IconTag(signalId, false), true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void OnTextTriggerClick(PointerEventData e, TextTriggerBounds bounds) { }
}

public class MarkerComponent
{
    public int id;
}

public class PlanetFactory
{
    public readonly Dictionary<int, string> markerComments = new Dictionary<int, string>();
    public void WriteMarkerComment(int id, string text) => markerComments[id] = text;
}

// The marker editor, with its todo field.
public class UIMarkerDesc : MonoBehaviour
{
    public MarkerComponent marker;
    public PlanetFactory factory;
    public InputField todoInputField;
    private bool _event_lock;
    private bool advancedSettingsOpened { get; set; }

    public void OpenTodoIconPicker() => UIRoot.instance.uiGame.signalTagPicker.Open(OnTodoIconSelectSignalPickerReturn);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTodoIconSelectSignalPickerReturn(int signalId)
    {
        if (signalId == 0 || marker.id == 0 || _event_lock) return;
        todoInputField.InsertGeneralString(LDB.signals.IconTag(signalId, false), true);
        factory.WriteMarkerComment(marker.id, todoInputField.text);
        AdaptiveWindowRect(advancedSettingsOpened, 0, 0, true);
        HandleTodoInputFieldHeight();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void OnTextTriggerClick(PointerEventData e, TextTriggerBounds bounds) { }

    private int TodoLines => todoInputField.text.Split('\n').Length;

    // The editor's height follows the todo text's line count and the advanced settings.
    private void AdaptiveWindowRect(bool advanced, int extraWidth, int extraHeight, bool animate) =>
        ((RectTransform)transform).sizeDelta = new Vector2(320f + extraWidth, 120f + TodoLines * 20f + (advanced ? 160f : 0f) + extraHeight);

    private void HandleTodoInputFieldHeight() => ((RectTransform)todoInputField.transform).sizeDelta = new Vector2(300f, TodoLines * 20f);
}
