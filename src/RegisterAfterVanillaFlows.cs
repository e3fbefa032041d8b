using HarmonyLib;
using LethalLevelLoader;

namespace PlatformZero;

/// <summary>
/// Patching this method ensures registration runs only after vanilla flows exist, keeping those
/// lists vanilla-only.
/// </summary>
[HarmonyPatch(typeof(AssetBundleLoader), "CreateVanillaExtendedDungeonFlows")]
internal static class RegisterAfterVanillaFlows
{
    /// <summary>
    /// Registers the interior once the vanilla extended dungeon flows have been created.
    /// </summary>
    private static void Postfix() => InteriorRegistration.Register();
}
