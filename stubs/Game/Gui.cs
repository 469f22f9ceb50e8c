// Stand-in for the game's GUI (assembly_valheim): HUD with its health bar, inventory with its
// Skills button, the skills dialog that lists the skills in rows, gamepad hints and ZInput.
// Nothing is drawn: the objects are the Unity stand-in's components, which a host can print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class GuiBuild
{
    public static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 position = default)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        return rect;
    }

    public static TMP_Text Text(string name, Transform parent, string text)
    {
        var label = Rect(name, parent, new Vector2(160f, 30f)).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }
}

public class ZInput
{
    public static ZInput instance;
    public static Dictionary<string, Dictionary<string, string>> s_gamepadSpriteMap = new Dictionary<string, Dictionary<string, string>>();
    public static event Action OnInputLayoutChanged;
    public static bool m_gamepadActive;
    public static Vector2 m_leftStick;
    private static readonly HashSet<string> s_down = new HashSet<string>();
    private static readonly HashSet<string> s_pressed = new HashSet<string>();

    public ZInput()
    {
        instance = this;
        foreach (string button in new[] { "JoyButtonA", "JoyButtonX", "JoyBack", "JoyRStick", "JoyDPadLeft", "JoyDPadRight" })
            s_gamepadSpriteMap[button] = new Dictionary<string, string> { ["xbox"] = button.Substring(3) };
    }

    // A button pressed by the host is down during the next frame.
    public static void Press(string button) => s_pressed.Add(button);
    public static void NextFrame() { s_down.Clear(); s_down.UnionWith(s_pressed); s_pressed.Clear(); }
    public static void SetGamepad(bool active) { m_gamepadActive = active; OnInputLayoutChanged?.Invoke(); }

    /// <summary>
    /// Only buttons the host pressed are down; no controller or keyboard is read, unlike the game's
    /// ZInput.
    /// </summary>
    public static bool GetButtonDown(string name) => s_down.Contains(name);
    public static Vector2 GetJoyLeftStick() => m_leftStick;
    public static bool IsGamepadActive() => m_gamepadActive;
    public static bool IsExclusiveGamepadActive() => m_gamepadActive;
    public static bool IsTouchActive() => false;
    public string GetBoundKeyString(string name, bool emptyIfNone = false) =>
        s_gamepadSpriteMap.ContainsKey(name) ? "<sprite=\"xbox\" name=\"" + name.Substring(3) + "\">" : name;
}

public class UIInputHint : MonoBehaviour { }

// A focus group: while a gamepad is used, the open group of highest priority holds the selection
// (its default element first each time it opens); the D-pad moves it along the buttons' navigation
// and A presses it. Gamepad bindings inside a group behind it do not act.
public class UIGroupHandler : MonoBehaviour
{
    private static readonly List<UIGroupHandler> s_open = new List<UIGroupHandler>();
    public int m_groupPriority;
    public GameObject m_defaultElement;
    private Selectable m_selected;

    private void OnEnable() { s_open.Add(this); m_selected = null; }
    private void OnDisable() => s_open.Remove(this);

    public bool IsActive() => !s_open.Exists(g => g.m_groupPriority > m_groupPriority);

    private void Update()
    {
        if (!ZInput.IsGamepadActive() || !IsActive()) return;
        if (m_selected == null && m_defaultElement != null) m_selected = m_defaultElement.GetComponent<Selectable>();
        if (m_selected == null) return;
        Navigation nav = m_selected.navigation;
        if (ZInput.GetButtonDown("JoyDPadUp") && nav.selectOnUp != null) m_selected = nav.selectOnUp;
        else if (ZInput.GetButtonDown("JoyDPadDown") && nav.selectOnDown != null) m_selected = nav.selectOnDown;
        else if (ZInput.GetButtonDown("JoyDPadLeft") && nav.selectOnLeft != null) m_selected = nav.selectOnLeft;
        else if (ZInput.GetButtonDown("JoyDPadRight") && nav.selectOnRight != null) m_selected = nav.selectOnRight;
        else if (ZInput.GetButtonDown("JoyButtonA") && m_selected is Button button && button.IsInteractable()) button.onClick.Invoke();
    }
}

// Clicks its button when its gamepad input goes down, and shows its hint while a gamepad is used.
public class UIGamePad : MonoBehaviour
{
    public string m_zinputKey = "";
    public KeyCode m_keyCode;
    public GameObject m_hint;

    private void Update()
    {
        if (m_hint != null) m_hint.SetActive(ZInput.IsGamepadActive());
        Button button = GetComponent<Button>();
        if (ZInput.IsGamepadActive() && ZInput.GetButtonDown(m_zinputKey) && button != null && button.IsInteractable() && !Blocked())
            button.onClick.Invoke();
    }

    // Blocked while the focus group it sits in (the nearest above it) is behind another.
    private bool Blocked()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            UIGroupHandler group = t.GetComponent<UIGroupHandler>();
            if (group != null) return !group.IsActive();
        }
        return false;
    }
}

public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    public float m_width = 100f;
    private float m_value;

    public void SetValue(float value)
    {
        m_value = Mathf.Clamp01(value);
        if (m_bar != null) m_bar.sizeDelta = new Vector2(m_width * m_value, m_bar.sizeDelta.y);
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public RectTransform m_healthPanel;
    public GuiBar m_healthBarFast;

    private void Awake()
    {
        instance = this;
        // Only a root, a health panel and its bar are built, in code; the game's Hud takes its
        // whole layout from its prefab.
        m_rootObject = GuiBuild.Rect("hudroot", transform, new Vector2(1920f, 1080f)).gameObject;
        m_healthPanel = GuiBuild.Rect("healthpanel", m_rootObject.transform, new Vector2(300f, 30f), new Vector2(-700f, -480f));
        m_healthBarFast = m_healthPanel.gameObject.AddComponent<GuiBar>();
        m_healthBarFast.m_bar = GuiBuild.Rect("bar", m_healthPanel, new Vector2(300f, 30f));
        m_healthBarFast.m_width = 300f;
    }

    /// <summary>
    /// Only the fast health bar is set here; the game's Hud also updates its other bars and panels
    /// each frame.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player != null) m_healthBarFast.SetValue(player.GetHealth() / player.GetMaxHealth());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_crafting;
    public SkillsDialog m_skillsDialog;
    public GameObject m_root;

    private void Awake()
    {
        instance = this;
        // The inventory is built in code with just the parts named below, and its root starts
        // hidden; in the game it comes from a prefab.
        m_root = GuiBuild.Rect("root", transform, new Vector2(1920f, 1080f)).gameObject;
        m_crafting = GuiBuild.Rect("Crafting", m_root.transform, new Vector2(600f, 500f));
        GuiBuild.Rect("Level", m_crafting, new Vector2(32f, 32f)).gameObject.AddComponent<Image>().sprite =
            Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        RectTransform info = GuiBuild.Rect("Info", m_root.transform, new Vector2(200f, 400f));
        RectTransform skills = GuiBuild.Rect("Skills", info, new Vector2(40f, 40f));
        skills.gameObject.AddComponent<Image>();
        skills.gameObject.AddComponent<Button>().onClick.AddListener(() => m_skillsDialog.Setup(Player.m_localPlayer));
        m_skillsDialog = new GameObject("SkillsDialog", typeof(RectTransform)).AddComponent<SkillsDialog>();
        m_skillsDialog.transform.SetParent(m_root.transform, false);
        m_root.SetActive(false);
    }

    /// <summary>
    /// Only the root is shown here, and both arguments are ignored; the game also opens the given
    /// container.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1) => m_root.SetActive(true);
}

public class Container : MonoBehaviour { }

public class SkillsDialog : MonoBehaviour
{
    public RectTransform m_listRoot;
    public ScrollRect skillListScrollRect;
    public List<GameObject> m_elements = new List<GameObject>();
    public float m_spacing = 42f;
    public float m_baseListSize = 420f;
    public int m_selectionIndex;

    private void Awake()
    {
        // The dialog is built in code here, with its list, close button and gamepad hint; in the
        // game it comes from a prefab.
        RectTransform frame = GuiBuild.Rect("SkillsFrame", transform, new Vector2(560f, 600f));
        RectTransform panel = GuiBuild.Rect("Skills", frame, new Vector2(520f, 500f));
        skillListScrollRect = panel.gameObject.AddComponent<ScrollRect>();
        RectTransform viewport = GuiBuild.Rect("SkillElements", panel, new Vector2(500f, 480f));
        m_listRoot = GuiBuild.Rect("ListRoot", viewport, new Vector2(500f, m_baseListSize));
        m_listRoot.anchorMin = m_listRoot.anchorMax = m_listRoot.pivot = new Vector2(0.5f, 1f);
        skillListScrollRect.viewport = viewport;
        skillListScrollRect.content = m_listRoot;
        RectTransform close = GuiBuild.Rect("Closebutton", frame, new Vector2(120f, 40f), new Vector2(0f, -280f));
        close.gameObject.AddComponent<Button>().onClick.AddListener(OnClose);
        UIGamePad pad = close.gameObject.AddComponent<UIGamePad>();
        pad.m_zinputKey = "JoyButtonB";
        pad.m_hint = GuiBuild.Rect("gamepad_hint", close, new Vector2(40f, 40f)).gameObject;
        pad.m_hint.AddComponent<UIInputHint>();
        GuiBuild.Text("Text", pad.m_hint.transform, "B");
        pad.m_hint.SetActive(false);
        gameObject.AddComponent<UIGroupHandler>(); // the window's focus group
        gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Player player)
    {
        gameObject.SetActive(true);
        foreach (GameObject element in m_elements) Destroy(element);
        m_elements.Clear();
        List<Skills.Skill> skillList = player.GetSkills().GetSkillList();
        for (int i = 0; i < skillList.Count; i++)
        {
            Skills.Skill skill = skillList[i];
            RectTransform row = GuiBuild.Rect("SkillElement", m_listRoot, new Vector2(480f, m_spacing), new Vector2(0f, -i * m_spacing));
            RectTransform iconBkg = GuiBuild.Rect("icon_bkg", row, new Vector2(36f, 36f), new Vector2(-210f, 0f));
            GuiBuild.Rect("icon", iconBkg, new Vector2(32f, 32f)).gameObject.AddComponent<Image>().sprite = skill.m_info.m_icon;
            GuiBuild.Text("name", row, Localization.instance.Localize("$skill_" + skill.m_info.m_skill.ToString().ToLower()));
            GuiBuild.Text("leveltext", row, ((int)skill.m_level).ToString());
            foreach (string bar in new[] { "levelbar", "levelbar_total" })
            {
                RectTransform barRect = GuiBuild.Rect(bar, row, new Vector2(200f, 6f), new Vector2(100f, -12f));
                GuiBar guiBar = barRect.gameObject.AddComponent<GuiBar>();
                guiBar.m_bar = GuiBuild.Rect("bar", barRect, new Vector2(200f, 6f));
                guiBar.m_width = 200f;
                guiBar.SetValue(bar == "levelbar" ? skill.m_accumulator / skill.GetNextLevelRequirement() : skill.m_level / 100f);
            }
            m_elements.Add(row.gameObject);
        }
        m_listRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_baseListSize, skillList.Count * m_spacing));
        StartCoroutine(SelectFirstEntry());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator SelectFirstEntry()
    {
        yield return null;
        m_selectionIndex = 0;
        skillListScrollRect.verticalNormalizedPosition = 1f;
    }

    // Moves the gamepad selection through the rows.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!ZInput.IsGamepadActive() || m_elements.Count == 0) return;
        if (ZInput.GetButtonDown("JoyLStickDown") || ZInput.GetButtonDown("JoyDPadDown")) m_selectionIndex++;
        if (ZInput.GetButtonDown("JoyLStickUp") || ZInput.GetButtonDown("JoyDPadUp")) m_selectionIndex--;
        m_selectionIndex = Mathf.Clamp(m_selectionIndex, 0, m_elements.Count - 1);
    }

    public void OnClose() => gameObject.SetActive(false);
}
