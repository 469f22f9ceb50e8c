/*
 * Builds a Yes/No confirmation dialog: a centred panel with a top-anchored message label and the
 * two buttons along the bottom. The dialog starts hidden; callers show and hide its root. While it
 * is shown, DialogInputBlock holds the game's input, so the gamepad acts on the dialog alone.
 */
using System;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.Dialogs
{
    internal static class ConfirmationDialogFactory
    {
        internal struct DialogReferences
        {
            public GameObject Root;
            public Text Label;
        }

        public static DialogReferences Create(string name, RectTransform parent, Vector2 size, string message,
            float labelWidth, float labelHeight, Action onYes, Action onNo)
        {
            var root = new GameObject(name, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)root.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = size;
            root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.9f);
            root.SetActive(false);
            root.AddComponent<DialogInputBlock>();

            GUIManager gui = GUIManager.Instance;
            Text label = gui.CreateText(message, rect, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -20f),
                gui.AveriaSerifBold, 18, Color.white, true, Color.black, labelWidth, labelHeight, false).GetComponent<Text>();
            label.rectTransform.pivot = new Vector2(0.5f, 1f);
            label.alignment = TextAnchor.UpperCenter;

            AddButton(rect, "$menu_yes", new Vector2(-70f, 35f), onYes);
            AddButton(rect, "$menu_no", new Vector2(70f, 35f), onNo);
            return new DialogReferences { Root = root, Label = label };
        }

        private static void AddButton(RectTransform dialog, string token, Vector2 position, Action onClick)
        {
            Vector2 bottom = new Vector2(0.5f, 0f);
            GameObject button = GUIManager.Instance.CreateButton(Localization.instance.Localize(token), dialog, bottom, bottom, position, 120f, 32f);
            button.name = token.TrimStart('$');
            button.GetComponent<Button>().onClick.AddListener(() => onClick?.Invoke());
            // The dialogs are built once and kept, so their Yes/No follow a language change.
            Text label = button.GetComponentInChildren<Text>(true);
            Localization.OnLanguageChange += () => { if (label != null) label.text = Localization.instance.Localize(token); };
        }
    }
}
