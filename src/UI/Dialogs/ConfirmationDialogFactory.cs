/*
 * Builds a Yes/No confirmation dialog: a centred panel with a top-anchored message label and the
 * two buttons along the bottom. The dialog starts hidden; callers show and hide its root. While it
 * is shown, DialogInputBlock holds the game's input and its focus group, in front of the skills
 * window's, gives the gamepad to the dialog alone: Yes first, Left/Right between the buttons.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.UI.Dialogs
{
    internal static class ConfirmationDialogFactory
    {
        private const int GroupPriority = 20;  // UI focus group priority for gamepad control

        // The Yes/No labels of the dialogs built so far, relocalized by RefreshButtonLabels.
        private static readonly List<KeyValuePair<Text, string>> ButtonLabels = new List<KeyValuePair<Text, string>>();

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

            Button yes = AddButton(rect, "$menu_yes", new Vector2(-70f, 35f), onYes);
            Button no = AddButton(rect, "$menu_no", new Vector2(70f, 35f), onNo);
            yes.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = no };
            no.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = yes };
            var handler = root.AddComponent<UIGroupHandler>();
            handler.m_groupPriority = GroupPriority;
            handler.m_defaultElement = yes.gameObject;
            return new DialogReferences { Root = root, Label = label };
        }

        /// <summary>The dialogs are built once and kept, so SkillsReworkedPlugin.OnLanguageChanged
        /// has their Yes/No follow a language change; labels of destroyed dialogs are dropped.</summary>
        internal static void RefreshButtonLabels()
        {
            ButtonLabels.RemoveAll(label => label.Key == null);
            foreach (KeyValuePair<Text, string> label in ButtonLabels)
                label.Key.text = Localization.instance.Localize(label.Value);
        }

        private static Button AddButton(RectTransform dialog, string token, Vector2 position, Action onClick)
        {
            Vector2 bottom = new Vector2(0.5f, 0f);
            GameObject button = GUIManager.Instance.CreateButton(Localization.instance.Localize(token), dialog, bottom, bottom, position, 120f, 32f);
            button.name = token.TrimStart('$');
            Button click = button.GetComponent<Button>();
            click.onClick.AddListener(() => onClick?.Invoke());
            ButtonLabels.Add(new KeyValuePair<Text, string>(button.GetComponentInChildren<Text>(true), token));
            return click;
        }
    }
}
