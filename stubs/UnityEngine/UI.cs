// Stand-in for Unity's UnityEngine.UI components: data with working events, plain text measurement, no rendering.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public abstract class Graphic : UIBehaviour
{
    public Color color { get; set; } = Color.white;
    public bool raycastTarget { get; set; } = true;
    public Material material { get; set; }
    public RectTransform rectTransform => (RectTransform)transform;
}

public class Image : Graphic
{
    public enum Type { Simple, Sliced }

    public Sprite sprite { get; set; }
    public Type type { get; set; }
    public bool preserveAspect { get; set; }
    public float pixelsPerUnitMultiplier { get; set; } = 1f;
}

public class Text : Graphic
{
    public string text { get; set; } = "";
    public Font font { get; set; }
    public int fontSize { get; set; } = 14;
    public TextAnchor alignment { get; set; }
    public bool supportRichText { get; set; } = true;
    public HorizontalWrapMode horizontalOverflow { get; set; }
    public VerticalWrapMode verticalOverflow { get; set; }

    // Plain measurement: a glyph is half the font size wide, a line is the font size tall.
    float GlyphWidth => fontSize * 0.5f;
    string[] Lines => (supportRichText ? Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "").Split('\n');

    public float preferredWidth => Lines.Max(l => l.Length) * GlyphWidth;

    public float preferredHeight
    {
        get
        {
            float width = rectTransform.rect.width;
            bool wrap = horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f;
            // A wrapped line counts as its character width divided by the rect width, rounded up.
            // Unity breaks at word boundaries, so it can need more lines.
            return Lines.Sum(l => wrap ? Math.Max(1, (int)Math.Ceiling(l.Length * GlyphWidth / width)) : 1) * fontSize;
        }
    }
}

public struct Navigation
{
    public enum Mode { Automatic = 3, Explicit = 4 }

    public Mode mode { get; set; }
    public Selectable selectOnUp { get; set; }
    public Selectable selectOnDown { get; set; }
    public Selectable selectOnLeft { get; set; }
    public Selectable selectOnRight { get; set; }
}

public struct ColorBlock
{
    public Color highlightedColor { get; set; }
    public Color selectedColor { get; set; }
}

public class Selectable : UIBehaviour
{
    static readonly Color Tint = new Color(0.9608f, 0.9608f, 0.9608f);

    public bool interactable { get; set; } = true;
    public Graphic targetGraphic { get; set; }
    public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
    public ColorBlock colors { get; set; } = new ColorBlock { highlightedColor = Tint, selectedColor = Tint };
    public bool IsInteractable() => interactable && enabled && gameObject.activeInHierarchy;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }

    /// <summary>
    /// Nothing here invokes onClick, while Unity's Button fires it on a pointer click or a submit.
    /// </summary>
    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
}

public class InputField : Selectable
{
    public enum LineType { SingleLine }
    public enum ContentType { Standard = 0, IntegerNumber = 2 }
    public class OnChangeEvent : UnityEvent<string> { }
    public class SubmitEvent : UnityEvent<string> { }

    string _text = "";
    int _caret;

    public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
    /// <summary>
    /// Nothing here invokes onEndEdit, while Unity fires it when editing ends on submit or
    /// deselect.
    /// </summary>
    public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    public Text textComponent { get; set; }
    public LineType lineType { get; set; }
    public ContentType contentType { get; set; }
    public int characterLimit { get; set; }
    public int caretPosition { get => _caret; set => _caret = Math.Clamp(value, 0, _text.Length); }

    // Setting the text validates it as Unity does (line type, integer content, limit) and reports a change.
    public string text
    {
        get => _text;
        set
        {
            string v = value ?? "";
            if (lineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\r", "").Replace("\t", "");
            if (contentType == ContentType.IntegerNumber) v = new string(v.Where((ch, i) => char.IsAsciiDigit(ch) || ch == '-' && i == 0).ToArray());
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (v == _text) return;
            _text = v;
            _caret = Math.Min(_caret, v.Length);
            if (textComponent != null) textComponent.text = v;
            onValueChanged.Invoke(v);
        }
    }
}

public class Outline : UIBehaviour
{
    public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
}

public class ScrollRect : UIBehaviour
{
    public RectTransform content { get; set; }
    public RectTransform viewport { get; set; }

    RectTransform View => viewport != null ? viewport : (RectTransform)transform;

    // 0 = bottom of the content in view, 1 = top, from the world positions of the two rects.
    public float verticalNormalizedPosition
    {
        get
        {
            if (content == null) return 0f;
            float viewMin = View.position.y + View.rect.yMin, contentMin = content.position.y + content.rect.yMin;
            float scrollable = content.rect.height - View.rect.height;
            return scrollable <= 0f ? (viewMin > contentMin ? 1f : 0f) : (viewMin - contentMin) / scrollable;
        }
        set
        {
            if (content == null) return;
            float viewMin = View.position.y + View.rect.yMin, contentMin = content.position.y + content.rect.yMin;
            float scrollable = Math.Max(0f, content.rect.height - View.rect.height);
            content.anchoredPosition += new Vector2(0f, viewMin - value * scrollable - contentMin);
        }
    }
}

public static class LayoutUtility
{
    public static float GetPreferredHeight(RectTransform rect)
    {
        var text = rect.GetComponent<Text>();
        // An object without a Text reports its current rect height here. Unity instead asks every
        // layout element on the object, images and layout groups included, and gives 0 when there
        // is none.
        return text != null ? text.preferredHeight : rect.rect.height;
    }
}
