// The plug-in and the game's world, started once for all tests as the host example starts them
// (Harmony patches and the game's statics are process-wide, so the tests run one at a time).
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Host;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SkillsReworked.Tests
{
    internal static class TestWorld
    {
        private static GameWorld _world;

        /// <summary>The skill that a second add-on registers through its own copy of SkillManager.</summary>
        public const string AddonSkill = "Building";
        public static Skills.SkillType AddonSkillType { get; private set; }

        public static GameWorld World
        {
            get
            {
                if (_world != null) return _world;
                _world = new GameWorld();
                // A second add-on loads with the game and registers a skill of its own.
                AddonSkillType = GameWorld.RegisterAddonSkill(AddonSkill);
                _world.LoadPlugin(Path.Combine(Path.GetTempPath(), "SkillsReworkedTests-" + Guid.NewGuid().ToString("N")));
                _world.StartWorld();
                return _world;
            }
        }

        public static ConfigFile Config => World.Plugin.Config;

        public static ConfigEntryBase Entry(string section, string key) =>
            Config.First(e => e.Key.Section == section && e.Key.Key == key).Value;

        /// <summary>Changes a setting for one test; disposing puts the old value back.</summary>
        public static IDisposable Setting(string section, string key, string value)
        {
            ConfigEntryBase entry = Entry(section, key);
            string old = entry.GetSerializedValue();
            entry.SetSerializedValue(value);
            return new Restore(() => entry.SetSerializedValue(old));
        }

        /// <summary>A new character: every other player leaves and a fresh local player spawns.</summary>
        public static Player NewCharacter(string name = "Tester")
        {
            foreach (Player player in Player.GetAllPlayers().ToList()) UnityEngine.Object.Destroy(player.gameObject);
            Groups.API.Members.Clear();
            return World.SpawnLocalPlayer(name);
        }

        /// <summary>A world of its own for one test's global keys: a fresh ZoneSystem until disposed.</summary>
        public static IDisposable WorldKeys(params string[] keys)
        {
            ZoneSystem shared = ZoneSystem.instance;
            ZoneSystem own = new UnityEngine.GameObject("ZoneSystem").AddComponent<ZoneSystem>();
            foreach (string key in keys) own.SetGlobalKey(key);
            return new Restore(() => { UnityEngine.Object.Destroy(own.gameObject); ZoneSystem.instance = shared; });
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action _action;
            public Restore(Action action) => _action = action;
            public void Dispose() => _action();
        }
    }
}
