// Stand-in for the game's characters, players and skills (assembly_valheim): plain game rules,
// no physics, animation or effects. Patched methods keep the game's names and parameter names.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Damage is a single value here, while the game's HitData splits damage by type and GetTotalDamage
/// adds those parts up.
/// </summary>
public class HitData
{
    public float m_damage;
    public ZDOID m_attacker;

    public float GetTotalDamage() => m_damage;

    public Character GetAttacker()
    {
        GameObject go = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(m_attacker) : null;
        return go != null ? go.GetComponent<Character>() : null;
    }
}

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters, Dverger }

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss;
    public bool m_tamed;
    public string m_defeatSetGlobalKey = "";
    public float m_health = 10f;
    public ZNetView m_nview;
    protected HitData m_lastHit;
    /// <summary>
    /// Current health is kept in this field, with -1 meaning full, while the game stores current
    /// health in the character's ZDO.
    /// </summary>
    private float m_currentHealth = -1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
    }

    protected virtual void OnDestroy() { }

    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    public float GetMaxHealth() => m_health;
    public float GetHealth() => m_currentHealth < 0f ? m_health : m_currentHealth;
    public bool IsDead() => GetHealth() <= 0f;

    // Called on the attacker's side; the hit is sent to the owner of the character.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.InvokeRPC("RPC_Damage", hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview.IsOwner() || IsDead()) return;
        m_lastHit = hit;
        // The whole total comes off health here; the game first applies resistances, armor and
        // blocking.
        m_currentHealth = GetHealth() - hit.GetTotalDamage();
        if (m_currentHealth <= 0f) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath()
    {
        if (m_defeatSetGlobalKey.Length > 0)
        {
            ZoneSystem.instance?.SetGlobalKey(m_defeatSetGlobalKey);
            foreach (Player player in Player.GetAllPlayers())
                if (Vector3.Distance(player.transform.position, transform.position) < 100f)
                    player.AddUniqueKey(m_defeatSetGlobalKey);
        }
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    public static bool m_debugMode;
    private static readonly List<Player> s_players = new List<Player>();

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    private readonly HashSet<string> m_uniques = new HashSet<string>();
    private readonly Inventory m_inventory = new Inventory();
    private Skills m_skills;
    private string m_playerName = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Awake()
    {
        base.Awake();
        m_faction = Faction.Players;
        m_health = 100f;
        m_skills = GetComponent<Skills>() ?? gameObject.AddComponent<Skills>();
        m_skills.m_player = this;
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public static List<Player> GetAllPlayers() => s_players;
    public override bool IsPlayer() => true;
    public Skills GetSkills() => m_skills;
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public Inventory GetInventory() => m_inventory;
    public string GetPlayerName() => m_playerName;
    public void SetPlayerName(string name) => m_playerName = name;
    public Vector3 GetCenterPoint() => transform.position + new Vector3(0f, 1f, 0f);
    public bool HaveUniqueKey(string name) => m_uniques.Contains(name);
    public void AddUniqueKey(string name) => m_uniques.Add(name);
    public void StartEmote(string emote) { } // nothing is animated here

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_localPlayer = this;
    }

    // Messages reach the screen only on the client whose player this is.
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool topLeftOnly = false)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public void OnSkillLevelup(Skills.SkillType skill, float level)
    {
        Message(MessageHud.MessageType.TopLeft, "$msg_skillup $skill_" + skill.ToString().ToLower() + ": " + (int)level);
    }

    public override void OnDeath()
    {
        m_skills.OnDeath();
        Message(MessageHud.MessageType.Center, "$msg_youdied");
    }

    // Writes what the game keeps of a character in its profile: skills, keys and custom data.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        // Only skills, unique keys and custom data are written here, with no leading version
        // number; the game's Player.Save also writes health, inventory, known recipes and more.
        m_skills.Save(pkg);
        pkg.Write(m_uniques.Count);
        foreach (string key in m_uniques) pkg.Write(key);
        pkg.Write(m_customData.Count);
        foreach (var pair in m_customData) { pkg.Write(pair.Key); pkg.Write(pair.Value); }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        m_skills.Load(pkg);
        m_uniques.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) m_uniques.Add(pkg.ReadString());
        m_customData.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) m_customData[pkg.ReadString()] = pkg.ReadString();
    }
}

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Cooking = 105, Farming = 106, Crafting = 107,
        Ride = 110, All = 999
    }

    [Serializable]
    public class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info) => m_info = info;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor * Game.m_skillGainRate;
            float needed = GetNextLevelRequirement();
            if (m_accumulator < needed) return false;
            m_level = Mathf.Clamp(m_level + 1f, 0f, 100f);
            m_accumulator = 0f;
            return true;
        }

        public float GetNextLevelRequirement() => Mathf.Pow(Mathf.Floor(m_level) + 1f, 1.5f) * 0.5f + 0.5f;
    }

    public float m_DeathLowerFactor = 0.25f;
    public bool m_useSkillCap;
    public float m_totalSkillCap = 600f;
    public List<SkillDef> m_skills = new List<SkillDef>();
    public Player m_player;
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    private void Awake()
    {
        // The defs are made here from the enum, one for each value except None and All, with no
        // icon; in the game they are set on the player prefab.
        foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
            if (type != SkillType.None && type != SkillType.All)
                m_skills.Add(new SkillDef { m_skill = type, m_description = "$skill_" + type.ToString().ToLower() + "_description" });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SkillDef GetSkillDef(SkillType type) => m_skills.Find(def => def.m_skill == type);

    public Skill GetSkill(SkillType skillType)
    {
        if (m_skillData.TryGetValue(skillType, out Skill skill)) return skill;
        SkillDef def = GetSkillDef(skillType);
        if (def == null) return null;
        skill = new Skill(def);
        m_skillData.Add(skillType, skill);
        return skill;
    }

    public float GetSkillLevel(SkillType type) => GetSkill(type)?.m_level ?? 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<Skill> GetSkillList() => new List<Skill>(m_skillData.Values);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None) return;
        Skill skill = GetSkill(skillType);
        if (skill == null || !skill.Raise(factor)) return;
        if (m_useSkillCap) RebalanceSkills(skillType);
        m_player.OnSkillLevelup(skillType, skill.m_level);
    }

    // Keeps the sum of all levels under the cap by lowering the other skills evenly.
    public void RebalanceSkills(SkillType skillType)
    {
        float total = 0f;
        foreach (Skill skill in m_skillData.Values) total += skill.m_level;
        float excess = total - m_totalSkillCap;
        if (excess <= 0f) return;
        float others = total - GetSkillLevel(skillType);
        foreach (var pair in m_skillData)
            if (pair.Key != skillType && others > 0f)
                pair.Value.m_level = Mathf.Max(0f, pair.Value.m_level - excess * pair.Value.m_level / others);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        float factor = m_DeathLowerFactor * Game.m_skillReductionRate;
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level -= skill.m_level * factor;
            skill.m_accumulator = 0f;
        }
        m_player.Message(MessageHud.MessageType.TopLeft, "$msg_skills_lowered");
    }

    public void ResetSkill(SkillType skillType) => m_skillData.Remove(skillType);

    private bool TryFindCheatSkill(string name, out SkillType type)
    {
        foreach (SkillDef def in m_skills)
            if (string.Equals(def.m_skill.ToString(), name, StringComparison.OrdinalIgnoreCase)) { type = def.m_skill; return true; }
        type = SkillType.None;
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheatRaiseSkill(string name, float value)
    {
        if (!TryFindCheatSkill(name, out SkillType type)) { Console.instance.Print("Skill not found " + name); return; }
        Skill skill = GetSkill(type);
        skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
        m_player.Message(MessageHud.MessageType.TopLeft, "Skill increased " + type + ": " + (int)skill.m_level, 0, skill.m_info.m_icon);
        Console.instance.Print("Skill " + type + " = " + skill.m_level);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheatResetSkill(string name)
    {
        if (!TryFindCheatSkill(name, out SkillType type)) { Console.instance.Print("Skill not found " + name); return; }
        ResetSkill(type);
        Console.instance.Print("Skill " + type + " reset");
    }

    public void Save(ZPackage pkg)
    {
        // No version number comes before the count here, unlike the game's Skills.Save, so data
        // saved here does not match the game's format.
        pkg.Write(m_skillData.Count);
        foreach (var pair in m_skillData) { pkg.Write((int)pair.Key); pkg.Write(pair.Value.m_level); pkg.Write(pair.Value.m_accumulator); }
    }

    public void Load(ZPackage pkg)
    {
        m_skillData.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--)
        {
            var type = (SkillType)pkg.ReadInt();
            float level = pkg.ReadSingle(), accumulator = pkg.ReadSingle();
            Skill skill = GetSkill(type);
            if (skill == null) continue;
            skill.m_level = level;
            skill.m_accumulator = accumulator;
        }
    }
}
