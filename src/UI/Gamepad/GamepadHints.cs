using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace SkillsReworked.UI.Gamepad
{
  /// <summary>Builds controller hints by copying a gamepad hint that already exists
  /// in the game's skills dialog, so the dialogs show the game's own hint look
  /// without a sprite table or input handling of their own.</summary>
  internal static class GamepadHints
  {
    /// <summary>Attaches a <see cref="UIGamePad" /> to <paramref name="button" /> and,
    /// if it has no hint yet, a cloned controller hint. <paramref name="keyCode" /> is
    /// the keyboard key that stands in for the button. The hint is null without the
    /// dialog template.</summary>
    public static UIGamePad Bind(Button button, string zinputKey,
      string glyph = null, KeyCode keyCode = KeyCode.None)
    {
      // A missing button yields no binding at all, so callers must handle null.
      if (button == null)
        return null;

      // Reusing an existing UIGamePad keeps repeated binds on one component instead of stacking
      // several.
      UIGamePad bound = button.GetComponent<UIGamePad>();
      if (bound == null)
        bound = button.gameObject.AddComponent<UIGamePad>();

      bound.m_zinputKey = zinputKey ?? string.Empty;
      bound.m_keyCode = keyCode;

      // An existing hint is kept, so rebinding changes the input but never the hint's glyph; this
      // also avoids cloning a second hint.
      if (bound.m_hint == null)
        bound.m_hint = CreateHint(button.transform, glyph ?? zinputKey);

      return bound;
    }

    /// <summary>Clones the game's gamepad hint under <paramref name="parent" /> and
    /// shows the glyphs for the given inputs; several glyphs form a combo. The clone
    /// starts inactive. Returns null without the template.</summary>
    public static GameObject CreateHint(Transform parent, params string[] glyphs)
    {
      GameObject template = FindTemplate();
      if (template == null || parent == null)
        return null;

      // Passing false keeps the template's local layout, so the clone sits where the game's own
      // hint would.
      GameObject hint = UnityEngine.Object.Instantiate(template, parent, false);
      hint.name = "gamepad_hint";

      // The copied UIInputHint would keep driving the clone's text itself; removing it at once
      // leaves GamepadGlyph as the only writer.
      UIInputHint input = hint.GetComponent<UIInputHint>();
      if (input != null)
        UnityEngine.Object.DestroyImmediate(input);
      // Children the template had hidden are shown, so the clone is visible whenever the hint
      // object itself is.
      foreach (Transform child in hint.transform)
        child.gameObject.SetActive(true);
      // Hints are decoration and must not swallow clicks meant for the button under them.
      foreach (Graphic graphic in hint.GetComponentsInChildren<Graphic>(true))
        graphic.raycastTarget = false;

      hint.AddComponent<GamepadGlyph>().Set(string.Empty, glyphs);
      // The clone starts hidden; the attached UIGamePad shows the hint when it applies.
      hint.SetActive(false);
      return hint;
    }

    /// <summary>Clones the game's gamepad hint text under <paramref name="parent" />;
    /// null without the dialog template.</summary>
    public static TMP_Text CreateText(Transform parent, string name)
    {
      GameObject template = FindTemplate();
      TMP_Text textTemplate = template != null ? template.GetComponentInChildren<TMP_Text>(true) : null;
      if (textTemplate == null || parent == null)
        return null;

      TMP_Text text = UnityEngine.Object.Instantiate(textTemplate, parent, false);
      text.name = name;
      text.raycastTarget = false;
      text.gameObject.SetActive(true);
      return text;
    }

    /// <summary>Controller glyphs for the given inputs joined by <paramref name="separator" />.</summary>
    public static string Glyphs(string separator, params string[] names)
    {
      // Null or empty names give an empty string rather than a lone separator.
      if (names == null || names.Length == 0)
        return string.Empty;

      string[] glyphs = new string[names.Length];
      for (int i = 0; i < names.Length; ++i)
        glyphs[i] = Glyph(names[i]);
      return string.Join(separator, glyphs);
    }

    /// <summary>The glyph for one input: for names in the gamepad sprite map, a sprite
    /// tag using the sprite asset of the bound A button; otherwise the bound key
    /// string. Empty without input or name.</summary>
    public static string Glyph(string name)
    {
      if (ZInput.instance == null || string.IsNullOrEmpty(name))
        return string.Empty;

      System.Collections.Generic.Dictionary<string, string> aliases;
      if (!ZInput.s_gamepadSpriteMap.TryGetValue(name, out aliases))
        return ZInput.instance.GetBoundKeyString(name, true);

      // The bound A button string carries the sprite asset name between its first pair of quotes;
      // that name picks the alias for the current controller.
      string[] button = ZInput.instance.GetBoundKeyString("JoyButtonA", true).Split(new[] { '"' });
      string alias;
      // A mapped input with no alias for the current asset shows nothing rather than a broken
      // sprite tag.
      return button.Length > 1 && aliases.TryGetValue(button[1], out alias)
        ? "<sprite=\"" + button[1] + "\" name=\"" + alias + "\">"
        : string.Empty;
    }

    /// <summary>The first gamepad hint in the game's skills dialog that has an input
    /// hint and a text; not cached.</summary>
    private static GameObject FindTemplate()
    {
      SkillsDialog skillsDialog = InventoryGui.instance != null
        ? InventoryGui.instance.m_skillsDialog : null;
      if (skillsDialog == null)
        return null;

      // Searching inactive children too finds hints while the skills dialog is closed.
      foreach (UIGamePad hint in skillsDialog.GetComponentsInChildren<UIGamePad>(true))
      {
        GameObject candidate = hint.m_hint;
        if (candidate != null
          && candidate.GetComponent<UIInputHint>() != null
          && candidate.GetComponentInChildren<TMP_Text>(true) != null)
          return candidate;
      }
      return null;
    }
  }

  /// <summary>Keeps its text on the glyphs for the current input layout, refreshing
  /// whenever the layout changes.</summary>
  internal sealed class GamepadGlyph : MonoBehaviour
  {
    private string _separator = string.Empty;
    private string[] _glyphs;
    private TMP_Text _text;

    public void Set(string separator, params string[] glyphs)
    {
      _separator = separator ?? string.Empty;
      _glyphs = glyphs;
      Refresh();
    }

    private void OnEnable()
    {
      // Subscribing only while enabled means disabled hints never refresh, and OnEnable catches
      // any layout change missed meanwhile.
      ZInput.OnInputLayoutChanged += Refresh;
      Refresh();
    }

    private void OnDisable()
    {
      ZInput.OnInputLayoutChanged -= Refresh;
    }

    private void Refresh()
    {
      // Until Set runs there is nothing to show, so a refresh from OnEnable during AddComponent
      // does nothing.
      if (_glyphs == null)
        return;
      if (_text == null)
        _text = GetComponentInChildren<TMP_Text>(true);
      if (_text != null)
        _text.text = GamepadHints.Glyphs(_separator, _glyphs);
    }
  }
}
