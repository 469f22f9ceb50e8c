/*
 * The Level XP bar on the HUD: a background with a fill for the progress towards the next Level and
 * a label with the Level and the percentage, placed relative to the HUD's health bar by the "XP bar"
 * settings. It is built on the first HUD frame, follows every Level change, re-reads the local
 * player's Level and its settings each frame (so a setting changed in game shows at once), and drops
 * the HUD when the HUD is destroyed.
 */
using Jotunn.Managers;
using SkillsReworked.Bootstrap;
using SkillsReworked.Systems.Progression;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.LevelHud;

internal static class LevelXpHudController
{
    private const int BaseFontSize = 14;

    private static Hud _hud;
    private static RectTransform _root;
    private static RectTransform _fill;
    private static Text _label;
    private static float _fraction;

    public static void Register()
    {
        LevelProgressionService.OnLevelChanged -= RefreshForLocalPlayer;
        LevelProgressionService.OnLevelChanged += RefreshForLocalPlayer;
    }

    public static void Update(float dt)
    {
        RefreshForLocalPlayer();
    }

    public static void RefreshForLocalPlayer()
    {
        if (!EnsureBar()) return;
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            _fraction = Mathf.Clamp01(LevelSkillService.GetCurrentLevelFraction(player));
            _label.text = $"{Localization.instance.Localize("$m2_sr_skill_name")} {LevelSkillService.GetLevel(player)}  {Mathf.FloorToInt(_fraction * 100f)}%";
        }
        Layout();
    }

    public static void OnHudDestroy(Hud hud)
    {
        if (hud != _hud) return;
        if (_root != null) Object.Destroy(_root.gameObject);
        _hud = null;
        _root = _fill = null;
        _label = null;
    }

    private static bool EnsureBar()
    {
        if (_root != null) return true;
        Hud hud = Hud.instance;
        if (hud == null || hud.m_healthPanel == null) return false;

        _hud = hud;
        var root = new GameObject("SkillsReworked_LevelXpBar", typeof(RectTransform), typeof(Image));
        _root = (RectTransform)root.transform;
        _root.SetParent(hud.m_healthPanel.parent, false);
        _root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);

        var fill = new GameObject("Fill", typeof(RectTransform), typeof(Image));
        _fill = (RectTransform)fill.transform;
        _fill.SetParent(_root, false);
        _fill.anchorMin = _fill.anchorMax = _fill.pivot = new Vector2(0f, 0.5f);
        fill.GetComponent<Image>().color = GUIManager.Instance.ValheimOrange;

        _label = GUIManager.Instance.CreateText(string.Empty, _root, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
            GUIManager.Instance.AveriaSerifBold, BaseFontSize, Color.white, true, Color.black, 300f, 30f, false).GetComponent<Text>();
        _label.alignment = TextAnchor.MiddleCenter;
        return true;
    }

    /// <summary>Places the bar under the health bar by the offsets; the label scales with the height.</summary>
    private static void Layout()
    {
        RectTransform health = _hud.m_healthPanel;
        float width = ModConfig.XpBarWidth, height = ModConfig.XpBarHeight;
        _root.anchorMin = health.anchorMin;
        _root.anchorMax = health.anchorMax;
        _root.anchoredPosition = health.anchoredPosition + new Vector2(ModConfig.XpBarOffsetX, ModConfig.XpBarOffsetY);
        _root.sizeDelta = new Vector2(width, height);
        _fill.sizeDelta = new Vector2(width * _fraction, height);
        _label.fontSize = Mathf.Max(1, (int)(BaseFontSize * height / ModConfig.DefaultXpBarHeight + 0.5f));
        ((RectTransform)_label.transform).sizeDelta = new Vector2(width, height);
        _root.gameObject.SetActive(ModConfig.XpBarEnabled && Player.m_localPlayer != null);
    }
}
