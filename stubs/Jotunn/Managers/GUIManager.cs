// Stands in for Jotunn's GUIManager: the front GUI layer, the game's UI fonts, colours and
// sprites, ready-made buttons, texts and panels, and the input block for open dialogs.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        private static GUIManager instance;
        public static GUIManager Instance => instance ??= new GUIManager();

        private static GameObject front;

        /// <summary>Root of custom GUI drawn above the game's, a 1920×1080 screen layer; made again if destroyed.</summary>
        public static GameObject CustomGUIFront
        {
            get
            {
                if (front == null)
                {
                    front = new GameObject("CustomGUIFront", typeof(RectTransform), typeof(Canvas));
                    var rect = (RectTransform)front.transform;
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.zero;
                    rect.pivot = Vector2.zero;
                    rect.sizeDelta = new Vector2(1920f, 1080f);
                }
                return front;
            }
        }

        // Blocks player input (movement, camera) for a GUI: nothing here moves the player.
        public static void BlockInput(bool block) { }

        public Color ValheimOrange = new Color(1f, 0.631f, 0.235f, 1f);
        public Color ValheimBeige = new Color(0.8529f, 0.725f, 0.5331f, 1f);
        public Color ValheimYellow = new Color(1f, 0.889f, 0f, 1f);

        private Font averiaSerif, averiaSerifBold;
        public Font AveriaSerif => averiaSerif ??= new Font("AveriaSerifLibre-Regular");
        public Font AveriaSerifBold => averiaSerifBold ??= new Font("AveriaSerifLibre-Bold");

        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        /// <summary>The game's UI sprite of that name (blank here: no art is loaded).</summary>
        public Sprite GetSprite(string spriteName)
        {
            if (!sprites.TryGetValue(spriteName, out var sprite) || sprite == null)
            {
                var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = spriteName };
                sprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                sprites[spriteName] = sprite;
            }
            return sprite;
        }

        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f, bool draggable = true)
        {
            // There is no pointer in this host, so a draggable panel needs nothing more.
            var go = Place(new GameObject("Woodpanel", typeof(RectTransform), typeof(Image)), parent, anchorMin, anchorMax, position, width, height);
            var image = go.GetComponent<Image>();
            image.sprite = GetSprite("woodpanel_trophys");
            image.type = Image.Type.Sliced;
            return go;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f)
        {
            var go = Place(new GameObject(text, typeof(RectTransform), typeof(Image), typeof(Button)), parent, anchorMin, anchorMax, position, width, height);
            var image = go.GetComponent<Image>();
            image.sprite = GetSprite("button");
            image.type = Image.Type.Sliced;
            go.GetComponent<Button>().targetGraphic = image;

            var label = CreateText(text, go.transform, Vector2.zero, Vector2.one, Vector2.zero, AveriaSerifBold, 16,
                ValheimOrange, true, Color.black, 0f, 0f, false);
            label.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            return go;
        }

        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            var go = Place(new GameObject("Text", typeof(RectTransform), typeof(Text)), parent, anchorMin, anchorMax, position, width, height);
            var label = go.GetComponent<Text>();
            label.text = text;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;
            if (outline)
                go.AddComponent<Outline>().effectColor = outlineColor;
            // The fitter sizes the rect to the text; the size is set once here.
            if (addContentSizeFitter)
                ((RectTransform)go.transform).sizeDelta = new Vector2(label.preferredWidth, label.preferredHeight);
            return go;
        }

        private static GameObject Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            return go;
        }
    }
}
