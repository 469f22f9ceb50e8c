// Stand-in for the game's texts and console (assembly_valheim): Localization with a few words of its
// own, MessageHud, and the Terminal/Console with the game's raiseskill, resetskill, devcommands and
// debugmode commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Localization
{
    public class WordCache
    {
        private readonly Dictionary<string, string> m_items = new Dictionary<string, string>();
        public bool TryGet(string key, out string value) => m_items.TryGetValue(key, out value);
        public void Put(string key, string value) => m_items[key] = value;
        public void EvictAll() => m_items.Clear();
    }

    /// <summary>
    /// The game's Localization loads words for all of its texts, but this stub knows only these few
    /// keys in English and German. Any other key stays as its $token, and any other language gets
    /// only the skill names.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> s_gameWords = new Dictionary<string, Dictionary<string, string>>
    {
        ["English"] = new Dictionary<string, string>
        {
            ["msg_skills_lowered"] = "Skills lowered", ["msg_skillup"] = "Skill improved", ["msg_youdied"] = "You died",
            ["item_coins"] = "Coins", ["item_trophy_fader"] = "Fader trophy", ["menu_yes"] = "Yes", ["menu_no"] = "No",
        },
        ["German"] = new Dictionary<string, string>
        {
            ["msg_skills_lowered"] = "Fertigkeiten gesenkt", ["msg_skillup"] = "Fertigkeit verbessert", ["msg_youdied"] = "Du bist gestorben",
            ["item_coins"] = "Münzen", ["item_trophy_fader"] = "Fader-Trophäe", ["menu_yes"] = "Ja", ["menu_no"] = "Nein",
        },
    };

    public static Localization instance;
    public static event Action OnLanguageChange;
    public Dictionary<string, string> m_translations = new Dictionary<string, string>();
    public WordCache m_cache = new WordCache();
    private string m_language = "English";

    public Localization()
    {
        instance = this;
        SetupLanguage(m_language);
    }

    public string GetSelectedLanguage() => m_language;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        m_cache.EvictAll();
        string[] skills = Enum.GetNames(typeof(Skills.SkillType));
        // Skill words come from the enum names instead: a name such as ElementalMagic gives the
        // key skill_elementalmagic with the word "Elemental Magic", since the regex puts a space
        // wherever a lower-case letter is followed by an upper-case one.
        foreach (string skill in skills) m_translations["skill_" + skill.ToLower()] = Regex.Replace(skill, "(?<=[a-z])(?=[A-Z])", " ");
        if (s_gameWords.TryGetValue(language, out var words))
            foreach (var pair in words) m_translations[pair.Key] = pair.Value;
    }

    public void SetLanguage(string language)
    {
        SetupLanguage(language);
        OnLanguageChange?.Invoke();
    }

    public void AddWord(string key, string value)
    {
        m_translations[key.TrimStart('$')] = value;
        m_cache.EvictAll();
    }

    // Replaces every $token by its word; unknown tokens stay as written.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        if (m_cache.TryGet(text, out string cached)) return cached;
        string result = Regex.Replace(text, @"\$[\w.]+", m => m_translations.TryGetValue(m.Value.Substring(1), out string word) ? word : m.Value);
        m_cache.Put(text, result);
        return result;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public static event Action<MessageType, string> MessageShown;

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        // Unlike the game's HUD, nothing is queued or drawn here and the icon is ignored. The
        // localized text, with " x3" added for an amount of 3 and nothing added for 0 or 1, only
        // goes to MessageShown.
        string shown = Localization.instance.Localize(text) + (amount > 1 ? " x" + amount : "");
        MessageShown?.Invoke(type, shown);
    }
}

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public delegate List<string> ConsoleOptionsFetcher();

    public class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        public ConsoleOptionsFetcher m_tabOptionsFetcher;
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false, bool isNetwork = false,
            bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false, ConsoleOptionsFetcher optionsFetcher = null)
        {
            Command = command.ToLower();
            Description = description;
            IsCheat = isCheat;
            m_action = action;
            m_tabOptionsFetcher = optionsFetcher;
            commands[Command] = this;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public static bool m_terminalInitialized;
    protected static bool m_cheat;
    public event Action<string> Printed;

    protected virtual void Awake() => InitTerminal();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
        new ConsoleCommand("devcommands", "toggles cheats", args =>
        {
            m_cheat = !m_cheat;
            args.Context.AddString("Dev commands: " + m_cheat);
        });
        new ConsoleCommand("debugmode", "fly mode", args =>
        {
            Player.m_debugMode = !Player.m_debugMode;
            args.Context.AddString("Debugmode " + Player.m_debugMode);
        }, true);
        new ConsoleCommand("raiseskill", "[skill] [amount]", args =>
        {
            if (args.Args.Length < 3 || !float.TryParse(args.Args[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
                args.Context.AddString("Syntax: raiseskill [skill] [amount]");
            else
                Player.m_localPlayer?.GetSkills().CheatRaiseSkill(args.Args[1], value);
        }, true, optionsFetcher: SkillNames);
        new ConsoleCommand("resetskill", "[skill]", args =>
        {
            if (args.Args.Length < 2) args.Context.AddString("Syntax: resetskill [skill]");
            else Player.m_localPlayer?.GetSkills().CheatResetSkill(args.Args[1]);
        }, true, optionsFetcher: SkillNames);
    }

    private static List<string> SkillNames() =>
        Enum.GetNames(typeof(Skills.SkillType)).Where(n => n != "None" && n != "All").ToList();

    public bool IsCheatsEnabled() => m_cheat;

    public void AddString(string text) => Printed?.Invoke(text);

    public void TryRunCommand(string text)
    {
        string[] args = text.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (!commands.TryGetValue(args[0].ToLower(), out ConsoleCommand command))
            AddString("Unknown command: " + args[0]);
        else if (command.IsCheat && !IsCheatsEnabled())
            AddString("'" + command.Command + "' is a cheat command: turn on devcommands first.");
        else
            command.RunAction(new ConsoleEventArgs { Args = args, FullLine = text, Context = this });
    }

    // The options that Tab cycles through for the command being typed.
    public List<string> GetTabOptions(string command) =>
        commands.TryGetValue(command.ToLower(), out ConsoleCommand c) && c.m_tabOptionsFetcher != null ? c.m_tabOptionsFetcher() : new List<string>();
}

public class Console : Terminal
{
    public static Console instance;

    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public void Print(string text) => AddString(text);
}
