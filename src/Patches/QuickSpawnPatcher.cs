/*
 * After the details panel loads a file, spawns it at once if the owning spawner's tag has a
 * quick-spawn request pending.
 */
using FistVR;
using HarmonyLib;
using Cyneno.ItemSpawnerTweaks.Tags;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Patches
{
    [HarmonyPatch(typeof(ItemSpawnerV2_VaultFileDetails))]
    [HarmonyWrapSafe]
    internal static class QuickSpawnPatcher
    {
        private static readonly AccessTools.FieldRef<ItemSpawnerV2_VaultFileDetails, ItemSpawnerV2> Spawner =
            AccessTools.FieldRefAccess<ItemSpawnerV2_VaultFileDetails, ItemSpawnerV2>("Spawner");

        [HarmonyPostfix]
        [HarmonyPatch(nameof(ItemSpawnerV2_VaultFileDetails.SetFile))]
        private static void SetFile_Postfix(ItemSpawnerV2_VaultFileDetails __instance)
        {
            var spawnerV2Tag = Spawner(__instance).GetComponent<ItemSpawnerV2Tag>();
            // The Unity bool conversion also treats a destroyed tag as absent.
            if (!spawnerV2Tag)
            {
                return;
            }

            if (spawnerV2Tag.QuickSpawnNextSelectedFile)
            {
                // Cleared before spawning, so the request fires for one file only.
                spawnerV2Tag.QuickSpawnNextSelectedFile = false;
                __instance.BtnSpawnClicked();
            }
        }
    }
}
