/*
 * Shows a vault file in the spawner's details panel while a tagged file list button is pointed at,
 * and restores the last selected file shortly after the pointer leaves. A prefix on every
 * pointable button's Update finds the button's VaultFileButtonTag through a cache. It acts only
 * when the button changes between pointed and not pointed, which the tag's ExecuteCodeOnHover flag
 * tracks. Each preview raises the spawner tag's counter and stamps that value on the button tag,
 * so a delayed hide from one button is dropped once another button has previewed since. With quick
 * spawn on outside portable mode, previews also focus the file and no hide is scheduled.
 */
using System.Collections;
using System.Collections.Generic;
using FistVR;
using HarmonyLib;
using Cyneno.ItemSpawnerTweaks.Common;
using Cyneno.ItemSpawnerTweaks.Tags;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Patches
{
    [HarmonyPatch(typeof(FVRPointableButton))]
    [HarmonyWrapSafe]
    internal static class PreviewVaultFileOnHoverButtonPatcher
    {
        /// <summary>
        /// Field references into private game state: whether the button is pointed at, the list's
        /// full file array, its current page, its per-page buttons, and whether the details panel
        /// has unsaved edits.
        /// </summary>
        private static readonly AccessTools.FieldRef<FVRPointableButton, bool> m_isBeingPointedAt =
            AccessTools.FieldRefAccess<FVRPointableButton, bool>("m_isBeingPointedAt");

        private static readonly AccessTools.FieldRef<ItemSpawnerV2_VaultFileList, VaultFile[]> _childItems =
            AccessTools.FieldRefAccess<ItemSpawnerV2_VaultFileList, VaultFile[]>("_childItems");

        private static readonly AccessTools.FieldRef<ItemSpawnerV2_VaultFileList, int> _currentPage =
            AccessTools.FieldRefAccess<ItemSpawnerV2_VaultFileList, int>("_currentPage");

        private static readonly AccessTools.FieldRef<ItemSpawnerV2_VaultFileList, ItemSpawnerV2_VaultFileListButton[]>
            _fileButtons =
                AccessTools
                    .FieldRefAccess<ItemSpawnerV2_VaultFileList, ItemSpawnerV2_VaultFileListButton[]>(
                        "_fileButtons");

        private static readonly AccessTools.FieldRef<ItemSpawnerV2_VaultFileDetails, bool> _unsavedChanges =
            AccessTools.FieldRefAccess<ItemSpawnerV2_VaultFileDetails, bool>("_unsavedChanges");

        /// <summary>
        /// Caches the GetComponent result per button, including null for untagged buttons, so each
        /// button is looked up only once. Plugin clears the cache on every scene load.
        /// </summary>
        public static readonly Dictionary<FVRPointableButton, VaultFileButtonTag> ButtonTagsCache = new();

        [HarmonyPrefix]
        [HarmonyPatch(nameof(FVRPointableButton.Update))]
        private static void Update_Prefix(
            FVRPointableButton __instance)
        {
            // Returns before any lookup when both options are off. Quick spawn alone is enough to
            // enable previews.
            if (!Plugin.PluginConfig.PreviewVaultFilesOnHover.Value &&
                !Plugin.PluginConfig.QuickSpawnVaultFiles.Value) return;
            
            if (!ButtonTagsCache.TryGetValue(__instance, out var buttonTag))
            {
                buttonTag = __instance.GetComponent<VaultFileButtonTag>();
                ButtonTagsCache[__instance] = buttonTag;
                
                Plugin.Log.LogDebug($"[{nameof(PreviewVaultFileOnHoverButtonPatcher)}] " +
                                    $"Caching {nameof(buttonTag)}={buttonTag} for {__instance}");
            }

            if (buttonTag == null) return;

            var spawnerTag = buttonTag.ItemSpawnerTag;

            if (spawnerTag == null) return;

            // Leaves the details panel alone while it has unsaved changes, so a preview cannot
            // replace an edited file.
            if (_unsavedChanges(buttonTag.VaultFileDetails))
            {
                return;
            }

            if (m_isBeingPointedAt(__instance))
            {
                // ExecuteCodeOnHover is true between hovers, so the preview runs once when
                // pointing starts rather than every frame. The flag is set back to true when
                // pointing ends.
                if (!buttonTag.ExecuteCodeOnHover) return;
                buttonTag.ExecuteCodeOnHover = false;
                
                PreviewVaultFile(buttonTag, spawnerTag);
            }
            else
            {
                if (buttonTag.ExecuteCodeOnHover) return;
                buttonTag.ExecuteCodeOnHover = true;

                // don't schedule the 'hide' task if we're quick-spawning files
                if (Plugin.PluginConfig.QuickSpawnVaultFiles.Value && !buttonTag.ItemSpawner.IsInPortableMode) return;
                
                // The handle is stored so that a new preview on this button can stop the pending
                // hide.
                buttonTag.HideVaultFilePreviewCoroutine =
                    CoroutineRunner.Run(ScheduleHideVaultFilePreview(buttonTag, spawnerTag));
            }
        }

        /// <summary>
        /// Computes the file index as page times buttons per page plus the button's index. For
        /// example, on page 2 with 8 buttons per page, button 3 shows file 2*8+3 = 19. An index
        /// past the end of the array, as on a partly filled last page, shows nothing.
        /// </summary>
        public static void PreviewVaultFile(
            VaultFileButtonTag tag,
            ItemSpawnerV2Tag spawnerTag)
        {
            // Cancels this button's pending hide, which would otherwise restore the previous file
            // after this preview.
            if (tag.HideVaultFilePreviewCoroutine != null)
            {
                CoroutineRunner.Stop(tag.HideVaultFilePreviewCoroutine);
            }

            // Incremented before the bounds checks, so even hovering an empty slot cancels the
            // effect of hides already scheduled by other buttons.
            spawnerTag.VaultFilePreviewCounter++;
            tag.VaultFilePreviewCounterLocal = spawnerTag.VaultFilePreviewCounter;

            var vaultFileListIndex = _currentPage(tag.VaultFileList) *
                                     _fileButtons(tag.VaultFileList).Length + tag.ButtonIndexOnPage;

            var vaultFiles = _childItems(tag.VaultFileList);
            if (vaultFileListIndex >= vaultFiles.Length) return;

            var vaultFile = vaultFiles[vaultFileListIndex];

            if (vaultFile == null) return;

            tag.VaultFileDetails.SetFile(vaultFile);

            if (Plugin.PluginConfig.QuickSpawnVaultFiles.Value &&
                !tag.ItemSpawner.IsInPortableMode &&
                !_unsavedChanges(tag.VaultFileDetails))
            {
                // Focusing selects the file in the list. In this mode no hide is scheduled when
                // the pointer leaves, so the selection stays.
                tag.VaultFileList.FocusFile(vaultFile);
            }
        }

        private static IEnumerator ScheduleHideVaultFilePreview(
            VaultFileButtonTag tag,
            ItemSpawnerV2Tag spawnerTag)
        {
            // give the code that executes when hovering (resolved in the same frame) 'next-frame priority'
            yield return new WaitForSecondsRealtime(0.02f);

            HideVaultFilePreview(tag, spawnerTag);
        }

        public static void HideVaultFilePreview(VaultFileButtonTag tag, ItemSpawnerV2Tag spawnerTag)
        {
            // A newer preview from any button of this spawner has raised the counter past this
            // button's stamp, and restoring now would undo it. For example, if button A stamps 5
            // and button B then stamps 6, A's hide sees 6 > 5 and returns.
            if (spawnerTag.VaultFilePreviewCounter > tag.VaultFilePreviewCounterLocal)
            {
                return;
            }

            // Puts back the spawner tag's LastSelectedVaultFile in place of the preview.
            tag.VaultFileDetails.SetFile(spawnerTag.LastSelectedVaultFile);
        }
    }
}
