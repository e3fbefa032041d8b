/*
 * Rewrites LethalLevelLoader's list of valid interiors for a level so that the registered
 * interior's rarity becomes StationPlan.FairWeight of every other entry's rarity, adding the entry
 * if it is missing. Nothing changes when there is no interior or level, the level spawns no
 * enemies and scrap, a plugin with key SampleAuthor.RandomInteriors is loaded, or the
 * AdaptiveWeight setting is off.
 */
using System.Linq;
using HarmonyLib;

namespace PlatformZero
{
    /// <summary>
    /// Prevents conspicuous random-interior mods from starving Platform Zero.
    /// </summary>
    [HarmonyPatch(typeof(LethalLevelLoader.DungeonManager), "GetValidExtendedDungeonFlows")]
    internal static class FairInteriorWeight
    {
        /// <summary>
        /// Priority.Last runs this postfix after higher-priority postfixes, so the fair weight is
        /// computed from rarities they have already edited.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        static void Postfix(LethalLevelLoader.ExtendedLevel __0, System.Collections.Generic.List<LethalLevelLoader.ExtendedDungeonFlowWithRarity> __result)
        {
            var entry = InteriorRegistration.Interior;
            if (entry == null || __0 == null || __0.SelectableLevel == null || !__0.SelectableLevel.spawnEnemiesAndScrap) return;
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("SampleAuthor.RandomInteriors")) return;
            if (!Plugin.Instance.AdaptiveWeight.Value) return;
            int fair = StationPlan.FairWeight(__result.Where(x => x.extendedDungeonFlow != entry).Select(x => x.rarity));
            var ours = __result.FirstOrDefault(x => x.extendedDungeonFlow == entry);
            if (ours == null) __result.Add(new LethalLevelLoader.ExtendedDungeonFlowWithRarity(entry, fair));
            else ours.rarity = fair;
        }
    }
}
