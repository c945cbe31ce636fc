using FistVR;
using HarmonyLib;
using Cyneno.ItemSpawnerTweaks.Tags;

namespace Cyneno.ItemSpawnerTweaks.Patches
{
    /// <summary>
    /// Records the file that the user selected, which a hover preview falls back to, and arms
    /// quick-spawn for the SetFile that a file-button press leads to.
    /// </summary>
    [HarmonyPatch(typeof(ItemSpawnerV2_VaultFileList))]
    [HarmonyWrapSafe]
    internal static class VaultFileListPreviewPatcher
    {
        private static readonly AccessTools.FieldRef<ItemSpawnerV2_VaultFileList, ItemSpawnerV2> Spawner =
            AccessTools.FieldRefAccess<ItemSpawnerV2_VaultFileList, ItemSpawnerV2>("Spawner");

        [HarmonyPostfix]
        [HarmonyPatch(nameof(ItemSpawnerV2_VaultFileList.FocusFile))]
        private static void FocusFile_Postfix(ItemSpawnerV2_VaultFileList __instance, VaultFile file)
        {
            var spawnerV2Tag = Spawner(__instance).GetComponent<ItemSpawnerV2Tag>();
            // A spawner without a tag was never set up by the Start patch and is left alone.
            if (!spawnerV2Tag)
            {
                return;
            }

            spawnerV2Tag.LastSelectedVaultFile = file;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(ItemSpawnerV2_VaultFileList.FileButtonPressed))]
        private static void FileButtonPressed_Prefix(ItemSpawnerV2_VaultFileList __instance)
        {
            var spawner = Spawner(__instance);
            var spawnerV2Tag = spawner.GetComponent<ItemSpawnerV2Tag>();
            if (!spawnerV2Tag)
            {
                return;
            }

            // In portable mode a press only selects, as a hover does there.
            spawnerV2Tag.QuickSpawnNextSelectedFile =
                Plugin.PluginConfig.QuickSpawnVaultFiles.Value && !spawner.IsInPortableMode;
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(ItemSpawnerV2_VaultFileList.FileButtonPressed))]
        private static void FileButtonPressed_Postfix(ItemSpawnerV2_VaultFileList __instance)
        {
            var spawnerV2Tag = Spawner(__instance).GetComponent<ItemSpawnerV2Tag>();
            // A press on an empty slot reaches no SetFile, so the flag is cleared here and not
            // left armed for the next hover.
            if (spawnerV2Tag)
            {
                spawnerV2Tag.QuickSpawnNextSelectedFile = false;
            }
        }
    }
}
