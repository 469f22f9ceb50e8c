// The host example: starts the plug-in and the game's world, then reads lines from standard input.
// A line starting with '/' is a player's action (see /help); any other line goes to the game's console.
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Host;
using UnityEngine;

var world = new GameWorld();
string configDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "SkillsReworkedHost", "config");
// Further arguments are skills that a second add-on registers as it loads, before the world comes up.
foreach (string addonSkill in args.Skip(1)) GameWorld.RegisterAddonSkill(addonSkill);
world.LoadPlugin(configDir);
var info = (BepInEx.BepInPlugin)Attribute.GetCustomAttribute(world.Plugin.GetType(), typeof(BepInEx.BepInPlugin));
// Awake's last step applies the plug-in's Harmony patches: without them it stopped on the way.
if (!HarmonyLib.Harmony.HasAnyPatches(info.GUID))
{
    System.Console.Error.WriteLine($"{info.Name} {info.Version} failed to load: its Awake did not run to its end.");
    Environment.Exit(1);
}
System.Console.WriteLine($"Loaded {info.Name} {info.Version}: Awake ran to its end.");
Player me = world.StartWorld();
Console.instance.Printed += text => System.Console.WriteLine("console: " + text);
MessageHud.MessageShown += (type, text) => System.Console.WriteLine($"[{type}] {text}");
Game.LoggedOut += save => System.Console.WriteLine($"logged out{(save ? " (saved)" : "")}; {Player.m_localPlayer.GetPlayerName()} logged in again");
System.Console.WriteLine($"Config: {world.Plugin.Config.ConfigFilePath}. Type /help for the actions.");

string line;
while ((line = System.Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith("#")) continue;
    System.Console.WriteLine("> " + line);
    if (!line.StartsWith("/")) { Console.instance.TryRunCommand(line); world.Tick(); continue; }
    string[] a = line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string rest = string.Join(" ", a.Skip(1));
    me = Player.m_localPlayer;
    try
    {
        switch (a[0])
        {
            case "help":
                System.Console.WriteLine(string.Join("\n", new[]
                {
                    "/kill <prefab> <biome> [health] [bossKey]  spawn a creature and kill it", "/killby <player> <prefab> <biome> [health]",
                    "/mate <name> <distance>  another player near you", "/party <player|me> <id>  Social System party", "/group <names...>  Groups group",
                    "/use <skill> [times]  use a skill", "/die", "/give <item> <amount>", "/skills  open the skills window", "/tree  print the windows",
                    "/click <names...>", "/type <names...> = <text>", "/drag <names...> -> <names...>", "/gamepad on|off", "/press <button>",
                    "/join <name> [<skill>=<level>...] [<unique key>...]  a saved character joins", "/save", "/relog", "/lang <language>", "/set <section> | <key> = <value>  change a setting in game",
                    "/cfg <section> | <key> = <value>  edit the .cfg on disk", "/hud", "/players", "/zdo", "/api", "/globalkey <key>",
                    "/admin on|off", "/net on|off", "/addon <skill>  an add-on registers a skill late (one loading with the game: host arguments after the config folder)", "/tick [frames]", "/tab <command>",
                }));
                break;
            case "tick": world.Tick(a.Length > 1 ? int.Parse(a[1]) : 1); break;
            case "kill":
            case "killby":
            {
                Player killer = a[0] == "kill" ? me : Player.GetAllPlayers().First(p => p.GetPlayerName() == a[1]);
                string[] c = a[0] == "kill" ? a.Skip(1).ToArray() : a.Skip(2).ToArray();
                float health = c.Length > 2 ? float.Parse(c[2]) : 100f;
                Character creature = world.SpawnCreature(c[0], Enum.Parse<Heightmap.Biome>(c[1], true), health, c.Length > 3 ? c[3] : null);
                world.Hit(killer, creature, health * 2f);
                break;
            }
            case "mate": world.AddPeerPlayer(a[1], me.transform.position + new Vector3(float.Parse(a[2]), 0f, 0f)); break;
            case "party":
                (a[1] == "me" ? me : Player.GetAllPlayers().First(p => p.GetPlayerName() == a[1])).m_nview.GetZDO().Set("SocialSystem_PartyId", int.Parse(a[2]));
                break;
            case "group":
                Groups.API.Members.Clear();
                Groups.API.Members.AddRange(a.Skip(1).Select(n => new Groups.PlayerReference { name = n }));
                break;
            case "use":
                for (int i = a.Length > 2 ? int.Parse(a[2]) : 1; i > 0; i--) me.RaiseSkill(Enum.Parse<Skills.SkillType>(a[1], true), 1f);
                world.Tick();
                break;
            case "die": world.Die(me); break;
            case "give": world.Give(me, a[1], int.Parse(a[2])); break;
            case "skills": world.OpenSkills(); break;
            case "tree": foreach (GameObject root in world.Roots()) GameWorld.PrintTree(root, System.Console.Out); break;
            case "click": System.Console.WriteLine(world.Click(null, a.Skip(1).ToArray()) || world.Click(null, rest) ? "clicked" : "no such button"); break;
            case "type":
            {
                string[] parts = rest.Split('=', 2);
                System.Console.WriteLine(world.Type(parts[1].Trim(), parts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries)) ? "typed" : "no such field");
                break;
            }
            case "drag":
            {
                string[] parts = rest.Split("->", 2);
                System.Console.WriteLine(world.Drag(parts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries), parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries)) ? "dropped" : "nothing to drag");
                break;
            }
            case "gamepad": ZInput.SetGamepad(a[1] == "on"); world.Tick(); break;
            case "press": ZInput.Press(a[1]); world.Tick(); break;
            case "save": world.SaveProfile(); System.Console.WriteLine("saved"); break;
            case "relog": world.Relog(); break;
            case "join":
                world.Join(a[1], a.Skip(2).Where(t => t.Contains('=')).Select(t => (Enum.Parse<Skills.SkillType>(t.Split('=')[0], true), float.Parse(t.Split('=')[1]))).ToList(),
                    a.Skip(2).Where(t => !t.Contains('=')).ToList());
                break;
            case "lang": Localization.instance.SetLanguage(a[1]); world.Tick(); break;
            case "set":
            case "cfg":
            {
                string[] parts = rest.Split('|', 2);
                string[] kv = parts[1].Split('=', 2);
                string section = parts[0].Trim(), key = kv[0].Trim(), value = kv[1].Trim();
                if (a[0] == "set")
                    world.Plugin.Config.First(e => e.Key.Section == section && e.Key.Key == key).Value.SetSerializedValue(value);
                else
                    EditConfigFile(world.Plugin.Config.ConfigFilePath, section, key, value);
                world.Tick(2);
                break;
            }
            case "hud":
            {
                GameObject bar = world.Find(Hud.instance.gameObject, "SkillsReworked_LevelXpBar");
                System.Console.WriteLine(bar == null ? "no XP bar shown" : $"XP bar \"{GameWorld.Label(bar.GetComponentInChildren<UnityEngine.UI.Text>().gameObject)}\" size {((RectTransform)bar.transform).sizeDelta}");
                break;
            }
            case "players":
                foreach (Player p in Player.GetAllPlayers())
                    System.Console.WriteLine($"{p.GetPlayerName()}: " + string.Join(", ", p.GetSkills().m_skillData.Values
                        .Where(s => s.m_level > 0f || s.m_accumulator > 0f).Select(s => $"{Localization.instance.Localize("$skill_" + SkillName(s.m_info.m_skill))} {s.m_level:0.##} (+{s.m_accumulator:0.##})")));
                break;
            case "zdo":
                foreach (Player p in Player.GetAllPlayers())
                    System.Console.WriteLine($"{p.GetPlayerName()}: SkillsReworked_Level={p.m_nview.GetZDO().GetInt("SkillsReworked_Level")} SkillsReworked_Prestige={p.m_nview.GetZDO().GetInt("SkillsReworked_Prestige")}");
                break;
            case "api": PrintApi(me); break;
            case "globalkey": ZoneSystem.instance.SetGlobalKey(a[1]); break;
            case "admin": Jotunn.Managers.SynchronizationManager.Instance.PlayerIsAdmin = a[1] == "on"; break;
            case "net": ZNet.m_connectionStatus = a[1] == "on" ? ZNet.ConnectionStatus.Connected : ZNet.ConnectionStatus.ErrorDisconnected; break;
            case "addon": System.Console.WriteLine($"registered {rest} as {GameWorld.RegisterAddonSkill(rest)}"); break;
            case "tab": System.Console.WriteLine(string.Join(", ", Console.instance.GetTabOptions(a[1]))); break;
            default: System.Console.WriteLine("unknown action; /help lists them"); break;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException)
    {
        System.Console.WriteLine("could not do that: " + e.Message);
    }
}

// Own skills have their words under their number, the game's under their name.
static string SkillName(Skills.SkillType type) => Enum.IsDefined(type) ? type.ToString().ToLower() : ((int)type).ToString();

static void PrintApi(Player player)
{
    System.Console.WriteLine($"LevelSkillType={SkillsReworked.Api.SkillsReworkedApi.LevelSkillType} Level={SkillsReworked.Api.SkillsReworkedApi.GetLevel(player)} "
        + $"Prestige={SkillsReworked.Api.SkillsReworkedApi.GetPrestigeLevel(player)} BossesDefeated={SkillsReworked.Api.SkillsReworkedApi.GetDefeatedBossCount(player)}");
}

// Rewrites one "key = value" line inside its [section], as a player editing the file would.
static void EditConfigFile(string path, string section, string key, string value)
{
    string[] lines = File.ReadAllLines(path);
    string current = null;
    for (int i = 0; i < lines.Length; i++)
    {
        string l = lines[i].Trim();
        if (l.StartsWith("[") && l.EndsWith("]")) current = l.Substring(1, l.Length - 2);
        else if (current == section && l.Split('=')[0].Trim() == key) lines[i] = key + " = " + value;
    }
    File.WriteAllLines(path, lines);
}
