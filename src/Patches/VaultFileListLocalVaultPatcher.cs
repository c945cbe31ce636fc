/*
 * When the option is on, opens each vault file list at the local vault's root once its Start has
 * run. The list's private current node is overwritten, and the list's own CollectAndRedraw is
 * called so the shown files match the new node.
 */
using FistVR;
using HarmonyLib;
using Cyneno.ItemSpawnerTweaks.Common;

namespace Cyneno.ItemSpawnerTweaks.Patches
{
    [HarmonyPatch(typeof(ItemSpawnerV2_VaultFileList))]
    [HarmonyWrapSafe]
    internal static class VaultFileListLocalVaultPatcher
    {
        private static readonly AccessTools.FieldRef<ItemSpawnerV2_VaultFileList, FistVR.Ugc.ItemTreeNode<VaultFile>>
            _currentNode =
                AccessTools.FieldRefAccess<ItemSpawnerV2_VaultFileList, FistVR.Ugc.ItemTreeNode<VaultFile>>("_currentNode");

        private static readonly System.Action<ItemSpawnerV2_VaultFileList> CollectAndRedraw =
            ReflectionExtensions.Delegate<ItemSpawnerV2_VaultFileList>("CollectAndRedraw");

        [HarmonyPostfix]
        [HarmonyPatch(nameof(ItemSpawnerV2_VaultFileList.Start))]
        private static void Start_Postfix(
            ItemSpawnerV2_VaultFileList __instance)
        {
            if (!Plugin.PluginConfig.OpenLocalVaultByDefault.Value)
            {
                return;
            }

            var localVaultRootNode = FistVR.Ugc.UgcManager.LocalVaultModule?.GetRootNode<VaultFile>();
            // If the local vault module or its root is unavailable, the list keeps the folder the
            // game chose.
            if (localVaultRootNode == null) return;

            Plugin.Log.LogDebug($"[{nameof(VaultFileListLocalVaultPatcher)}] " +
                                $"Got local vault node: {localVaultRootNode.Name}");

            _currentNode(__instance) = localVaultRootNode;
            CollectAndRedraw(__instance);
        }
    }
}
