// Stands in for Jotunn's LocalizationManager: hands out plug-in word tables and adds their words
// to the game whenever the game sets up a language.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        private static LocalizationManager instance;
        public static LocalizationManager Instance => instance ??= new LocalizationManager();

        private readonly Dictionary<Assembly, CustomLocalization> byMod = new Dictionary<Assembly, CustomLocalization>();

        private LocalizationManager()
        {
            new Harmony(Main.ModGuid + ".localization").Patch(
                AccessTools.Method(typeof(Localization), nameof(Localization.SetupLanguage)),
                postfix: new HarmonyMethod(typeof(LocalizationManager), nameof(SetupLanguagePostfix)));
        }

        /// <summary>The word tables of the calling plug-in.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CustomLocalization GetLocalization()
        {
            var mod = Assembly.GetCallingAssembly();
            if (!byMod.TryGetValue(mod, out var loc))
                byMod[mod] = loc = new CustomLocalization();
            return loc;
        }

        private static void SetupLanguagePostfix(Localization __instance, string language)
        {
            foreach (var loc in Instance.byMod.Values)
                loc.AddWordsTo(__instance, language);
        }
    }
}
