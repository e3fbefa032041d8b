/*
 * Hooks RoundManager.FinishGeneratingLevel through Harmony so that Plugin.Instance.Build receives
 * the round manager before the original method runs.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using Unity.Netcode;
using GameNetcodeStuff;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using LethalLevelLoader;

namespace PlatformZero
{
    [HarmonyPatch(typeof(RoundManager), "FinishGeneratingLevel")]
    static class FinishFloor
    {
        /// <summary>
        /// Harmony runs a method named Prefix first; because it returns void, the original method
        /// always runs afterward.
        /// </summary>
        static void Prefix(RoundManager __instance)
        {
            Plugin.Instance.Build(__instance);
        }
    }
}
