// Stand-in for the game's main menu (FejdStartup) and its character screen (PlayerCustomizaton): the
// preview player, and under a Canvas a drawn panel of rows laid out top-down, each anchored to the
// panel's top: the male/female toggle, hair, beard, and the skin and hair tone sliders.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FejdStartup : MonoBehaviour
{
    public GameObject m_playerInstance;
    // The character screen; showing it runs its OnEnable.
    public GameObject m_newCharacterPanel;

    private void Awake()
    {
        m_playerInstance = new GameObject("PreviewPlayer");
        m_playerInstance.AddComponent<Player>();
        m_playerInstance.AddComponent<ZNetView>();
        m_playerInstance.AddComponent<VisEquipment>();

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<Canvas>();
        canvas.transform.parent = transform;
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
        m_newCharacterPanel = new GameObject("CharacterScreen", typeof(RectTransform));
        m_newCharacterPanel.SetActive(false);
        m_newCharacterPanel.transform.parent = canvas.transform;
        var screenRect = (RectTransform)m_newCharacterPanel.transform;
        screenRect.anchorMin = Vector2.zero;
        screenRect.anchorMax = Vector2.one;
        screenRect.sizeDelta = Vector2.zero;
        var screen = m_newCharacterPanel.AddComponent<PlayerCustomizaton>();

        var panel = Part("Panel", m_newCharacterPanel.transform, Vector2.zero, new Vector2(400f, 280f));
        panel.gameObject.AddComponent<Graphic>();
        screen.m_femaleToggle = Row(panel, "SexRow", 0).gameObject.AddComponent<Toggle>();
        var hair = Row(panel, "HairRow", 1);
        Text(hair, "Title", -150f, "Hair");
        Arrow(hair, "Left", -100f, "<", screen, "OnHairLeft");
        screen.m_selectedHair = Text(hair, "Name", 0f, PlayerCustomizaton.Hairs[0]);
        Arrow(hair, "Right", 100f, ">", screen, "OnHairRight");
        screen.m_beardPanel = Row(panel, "BeardRow", 2);
        Text(screen.m_beardPanel, "Title", -150f, "Beard");
        Arrow(screen.m_beardPanel, "Left", -100f, "<", screen, "OnBeardLeft");
        screen.m_selectedBeard = Text(screen.m_beardPanel, "Name", 0f, PlayerCustomizaton.Beards[0]);
        Arrow(screen.m_beardPanel, "Right", 100f, ">", screen, "OnBeardRight");
        Row(panel, "SkinToneRow", 3).gameObject.AddComponent<Slider>();
        Row(panel, "HairToneRow", 4).gameObject.AddComponent<Slider>();
    }

    public Player GetPreviewPlayer() => m_playerInstance ? m_playerInstance.GetComponent<Player>() : null;

    private static RectTransform Part(string name, Transform parent, Vector2 at, Vector2 size)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.parent = parent;
        rect.anchoredPosition = at;
        rect.sizeDelta = size;
        return rect;
    }

    private static RectTransform Row(RectTransform panel, string name, int index)
    {
        var row = Part(name, panel, new Vector2(0f, -30f - 50f * index), new Vector2(360f, 40f));
        row.anchorMin = new Vector2(0.5f, 1f);
        row.anchorMax = new Vector2(0.5f, 1f);
        return row;
    }

    private static TMP_Text Text(RectTransform row, string name, float x, string text)
    {
        var label = Part(name, row, new Vector2(x, 0f), new Vector2(80f, 30f)).gameObject.AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    private static void Arrow(RectTransform row, string name, float x, string label, PlayerCustomizaton screen, string method)
    {
        var button = Part(name, row, new Vector2(x, 0f), new Vector2(30f, 30f)).gameObject.AddComponent<Button>();
        button.onClick.AddPersistentListener(screen, method);
        Text((RectTransform)button.transform, "Label", 0f, label);
    }
}

public class PlayerCustomizaton : MonoBehaviour
{
    public static readonly string[] Hairs = { "Hair1", "Hair2", "Hair3" };
    public static readonly string[] Beards = { "No beard", "Short beard", "Long beard" };

    public Toggle m_femaleToggle;
    public TMP_Text m_selectedHair;
    public TMP_Text m_selectedBeard;
    public RectTransform m_beardPanel;
    private int _hair;
    private int _beard;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }

    public void OnHairLeft() => m_selectedHair.text = Hairs[_hair = (_hair + Hairs.Length - 1) % Hairs.Length];
    public void OnHairRight() => m_selectedHair.text = Hairs[_hair = (_hair + 1) % Hairs.Length];
    public void OnBeardLeft() => m_selectedBeard.text = Beards[_beard = (_beard + Beards.Length - 1) % Beards.Length];
    public void OnBeardRight() => m_selectedBeard.text = Beards[_beard = (_beard + 1) % Beards.Length];
}
