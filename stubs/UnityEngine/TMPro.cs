// Stand-in for TextMesh Pro's text components (text data only, no rendering).
using UnityEngine.UI;

namespace TMPro;

public abstract class TMP_Text : Graphic
{
    public string text { get; set; }
}

public class TextMeshProUGUI : TMP_Text { }
