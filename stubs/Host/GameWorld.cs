// The host example's part of BepInEx and of the game: it loads the plug-in as BepInEx's chain loader
// does (a GameObject with the plug-in component, so Awake runs), brings up the game's world with a
// local player, ticks frames, and carries out the few actions a player takes. Tests use it too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace Host
{
    public class GameWorld
    {
        public static readonly string[] Items = { "Coins:$item_coins", "TrophyFader:$item_trophy_fader", "TrophyEikthyr:$item_trophy_eikthyr" };
        public BaseUnityPlugin Plugin { get; private set; }
        public Player LocalPlayer => Player.m_localPlayer;
        private ZPackage _savedProfile;
        private int _peers = 1;

        // BepInEx's part: a config folder of its own, then the plug-in component on its GameObject.
        public void LoadPlugin(string configDir)
        {
            Paths.ConfigPath = configDir;
            Directory.CreateDirectory(configDir);
            new Localization();
            Type type = AppDomain.CurrentDomain.Load("SkillsReworked").GetTypes()
                .First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            Plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
        }

        // A second add-on, with its own copy of SkillManager, registers a skill in its Awake.
        public static Skills.SkillType RegisterAddonSkill(string name)
        {
            new SkillManager.Skill(name, null);
            return SkillManager.Skill.fromName(name);
        }

        // The game's part: the main scene's managers, the GUI, and a local player.
        public Player StartWorld(string playerName = "Ragnar")
        {
            new ZInput();
            new WorldGenerator();
            var main = new GameObject("_GameMain");
            main.AddComponent<Game>();
            main.AddComponent<ZNetScene>();
            main.AddComponent<ZNet>();
            main.AddComponent<ZoneSystem>();
            ObjectDB db = main.AddComponent<ObjectDB>();
            foreach (string item in Items)
            {
                string[] parts = item.Split(':');
                var prefab = new GameObject(parts[0]);
                prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = parts[1];
                db.m_items.Add(prefab);
            }
            foreach (string effect in new[] { "vfx_MeadHasty", "sfx_gdking_scream" })
                ZNetScene.instance.m_prefabs.Add(new GameObject(effect));
            main.AddComponent<MessageHud>();
            main.AddComponent<Console>();
            new GameObject("hud").AddComponent<Hud>();
            new GameObject("InventoryGui", typeof(RectTransform)).AddComponent<InventoryGui>();
            // Leaving the world brings the player back to the login, where the saved character joins again.
            Game.LoggedOut += save => Relog(save);
            return SpawnLocalPlayer(playerName);
        }

        // A character saved with these skill levels and unique keys (and no custom data) joins in place of the local player.
        public Player Join(string playerName, IList<(Skills.SkillType Skill, float Level)> skills, IList<string> uniqueKeys = null)
        {
            uniqueKeys ??= new List<string>();
            if (LocalPlayer != null) Leave();
            var profile = new ZPackage();
            profile.Write(skills.Count);
            foreach (var (skill, level) in skills) { profile.Write((int)skill); profile.Write(level); profile.Write(0f); }
            profile.Write(uniqueKeys.Count);
            foreach (string key in uniqueKeys) profile.Write(key);
            profile.Write(0);
            return SpawnLocalPlayer(playerName, new ZPackage(profile.GetArray()));
        }

        public Player SpawnLocalPlayer(string playerName, ZPackage profile = null)
        {
            Player player = NewPlayer(playerName, default, ZNet.GetUID());
            if (profile != null) player.Load(profile);
            player.OnSpawned();
            Tick();
            return player;
        }

        // Another client's player: its own peer owns its ZDO.
        public Player AddPeerPlayer(string playerName, Vector3 position) => NewPlayer(playerName, position, ++_peers);

        private static Player NewPlayer(string playerName, Vector3 position, long owner)
        {
            var go = new GameObject("Player");
            go.transform.position = position;
            go.AddComponent<ZNetView>().GetZDO().SetOwner(owner);
            Player player = go.AddComponent<Player>();
            player.SetPlayerName(playerName);
            return player;
        }

        public void Tick(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                ZInput.NextFrame();
                EngineLoop.Tick(1f / 30f);
            }
        }

        // A creature of the given biome, placed in that biome's ring of the world, owned here.
        public Character SpawnCreature(string prefab, Heightmap.Biome biome, float health, string bossKey = null)
        {
            int ring = Array.IndexOf(WorldGenerator.s_rings, biome);
            var go = new GameObject(prefab);
            go.transform.position = new Vector3(ring * 1000f + 500f, 0f, 0f);
            go.AddComponent<ZNetView>();
            Character creature = go.AddComponent<Character>();
            creature.m_name = prefab;
            creature.m_health = health;
            creature.m_boss = bossKey != null;
            creature.m_defeatSetGlobalKey = bossKey ?? "";
            creature.m_faction = bossKey != null ? Character.Faction.Boss : Character.Faction.ForestMonsters;
            return creature;
        }

        // The attacker hits the creature; the game sends the hit to the creature's owner.
        // The players travel together: everyone moves by the attacker's way to the creature.
        public void Hit(Player attacker, Character creature, float damage)
        {
            Vector3 way = creature.transform.position - attacker.transform.position;
            foreach (Player player in Player.GetAllPlayers()) player.transform.position += way;
            creature.Damage(new HitData { m_damage = damage, m_attacker = attacker.m_nview.GetZDO().m_uid });
            Tick();
        }

        public void Die(Player player)
        {
            player.RPC_Damage(0L, new HitData { m_damage = player.GetMaxHealth() * 10f });
            Tick();
        }

        public void Give(Player player, string item, int amount) => player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);

        public void SaveProfile()
        {
            _savedProfile = new ZPackage();
            LocalPlayer.Save(_savedProfile);
        }

        // Logs out (saving) and logs in again: a new player object loads the saved profile.
        public Player Relog(bool save = true)
        {
            string name = LocalPlayer.GetPlayerName();
            if (save) SaveProfile();
            Leave();
            return SpawnLocalPlayer(name, new ZPackage(_savedProfile.GetArray()));
        }

        // Leaving the world changes the scene: the player and the GUI drawn above the world go with it.
        private void Leave()
        {
            UnityEngine.Object.Destroy(LocalPlayer.gameObject);
            UnityEngine.Object.Destroy(Jotunn.Managers.GUIManager.CustomGUIFront);
        }

        public void OpenSkills()
        {
            InventoryGui.instance.Show(null);
            Tick();
            Click(InventoryGui.instance.m_root, "Info", "Skills");
            Tick(2);
        }

        public IEnumerable<GameObject> Roots()
        {
            yield return InventoryGui.instance.gameObject;
            yield return Jotunn.Managers.GUIManager.CustomGUIFront;
            yield return Hud.instance.gameObject;
        }

        // Finds an active object by names or shown texts: each next token is looked for in the
        // nearest ancestor of the previous match that holds it ("Strength +" is the + of Strength's row).
        public GameObject Find(GameObject scope, params string[] tokens)
        {
            GameObject match = scope != null ? FindIn(scope, tokens[0], null) : Roots().Select(r => FindIn(r, tokens[0], null)).FirstOrDefault(m => m != null);
            for (int i = 1; i < tokens.Length && match != null; i++)
            {
                GameObject next = null;
                for (Transform t = match.transform; t != null && next == null; t = t.parent) next = FindIn(t.gameObject, tokens[i], match);
                match = next;
            }
            return match;
        }

        private static GameObject FindIn(GameObject root, string token, GameObject except)
        {
            if (!root.activeInHierarchy) return null;
            if (root != except && (root.name == token || Label(root) == token)) return root;
            foreach (Transform child in root.transform)
            {
                GameObject found = FindIn(child.gameObject, token, except);
                if (found != null) return found;
            }
            return null;
        }

        public static string Label(GameObject go)
        {
            var text = go.GetComponent<UnityEngine.UI.Text>();
            if (text != null) return text.text;
            var tmp = go.GetComponent<TMPro.TMP_Text>();
            return tmp != null ? tmp.text : null;
        }

        public bool Click(GameObject scope, params string[] tokens)
        {
            GameObject target = Find(scope, tokens);
            UnityEngine.UI.Button button = null;
            for (Transform t = target != null ? target.transform : null; t != null && button == null; t = t.parent) button = t.GetComponent<UnityEngine.UI.Button>();
            if (button == null || !button.IsInteractable()) return false;
            button.onClick.Invoke();
            Tick();
            return true;
        }

        public bool Type(string text, params string[] tokens)
        {
            GameObject target = Find(null, tokens);
            UnityEngine.UI.InputField field = null;
            for (Transform t = target != null ? target.transform : null; t != null && field == null; t = t.parent) field = t.GetComponentInChildren<UnityEngine.UI.InputField>();
            if (field == null) return false;
            field.text = text;
            field.onEndEdit.Invoke(text);
            Tick();
            return true;
        }

        // Drags the row holding the source onto the target, as the pointer would.
        public bool Drag(string[] source, string[] target)
        {
            GameObject from = Find(null, source), to = Find(null, target);
            if (from == null || to == null) return false;
            var data = new UnityEngine.EventSystems.PointerEventData(null)
            {
                position = to.transform.position,
                pointerCurrentRaycast = new UnityEngine.EventSystems.RaycastResult { gameObject = to },
            };
            Component handler = null;
            for (Transform t = from.transform; t != null && handler == null; t = t.parent)
                handler = t.GetComponent<UnityEngine.EventSystems.IBeginDragHandler>() as Component;
            if (handler == null) return false;
            ((UnityEngine.EventSystems.IBeginDragHandler)handler).OnBeginDrag(data);
            ((UnityEngine.EventSystems.IDragHandler)handler).OnDrag(data);
            ((UnityEngine.EventSystems.IEndDragHandler)handler).OnEndDrag(data);
            Tick();
            return true;
        }

        public static void PrintTree(GameObject go, System.IO.TextWriter output, int depth = 0)
        {
            if (!go.activeInHierarchy) return;
            string label = Label(go);
            var field = go.GetComponent<UnityEngine.UI.InputField>();
            string line = new string(' ', depth * 2) + go.name
                + (label != null ? " \"" + label.Replace("\n", "\\n") + "\"" : "")
                + (go.GetComponent<UnityEngine.UI.Button>() != null ? " [button]" : "")
                + (field != null ? " [field: " + field.text + "]" : "");
            output.WriteLine(line);
            // The skills list's rows are printed top to bottom as they are placed, not as they were made.
            IEnumerable<Transform> children = go.transform.Cast<Transform>();
            if (InventoryGui.instance != null && go.transform == InventoryGui.instance.m_skillsDialog.m_listRoot)
                children = children.OrderByDescending(c => ((RectTransform)c).anchoredPosition.y);
            foreach (Transform child in children.ToList()) PrintTree(child.gameObject, output, depth + 1);
        }
    }
}
