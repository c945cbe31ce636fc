/*
 * Adjusts each item spawner right after its Start runs. It applies the configured default page and
 * top bar selection, can switch the item details list to vault files, and tags each vault file
 * list button so hover previews can find their spawner and slot. A per-spawner ItemSpawnerV2Tag is
 * added on the first Start and holds the top bar button set. The postfixes on the tutorial vault
 * button and on SetPageMode later read that set to move the top bar highlight to the save-and-load
 * category. Private game state is reached through a field reference and a SetPageMode delegate,
 * both built once when the class loads.
 */
using System;
using System.Collections;
using FistVR;
using HarmonyLib;
using Cyneno.ItemSpawnerTweaks.Common;
using Cyneno.ItemSpawnerTweaks.Data;
using Cyneno.ItemSpawnerTweaks.Tags;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Patches
{
    [HarmonyPatch(typeof(ItemSpawnerV2))]
    [HarmonyWrapSafe]
    internal static class ItemSpawnerV2Patcher
    {
        /// <summary>
        /// Field reference to the spawner's private linked-resource mode. Start_Postfix writes it
        /// and the tutorial-vault postfix reads it.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemSpawnerV2, ItemSpawnerV2.DetailsLinkedResourceMode>
            m_detailsLinkedResourceMode =
                AccessTools.FieldRefAccess<ItemSpawnerV2, ItemSpawnerV2.DetailsLinkedResourceMode>(
                    "m_detailsLinkedResourceMode");

        /// <summary>
        /// Delegate to the spawner's SetPageMode, which takes the page mode as an int, so
        /// Start_Postfix casts the enum before calling it.
        /// </summary>
        private static readonly Action<ItemSpawnerV2, int> SetPageMode =
            ReflectionExtensions.Delegate<ItemSpawnerV2, int>("SetPageMode");

        /// <summary>
        /// These are shared by all spawners. Each spawner's Start overwrites them with its own
        /// objects and uses them at once; the top bar, used later, is kept on the spawner's tag.
        /// </summary>
        private static OptionsPanel_ButtonSet? _itemDetailsListModeButtonSet;
        private static FVRPointableButton? _saveLoadCategoryButton;

        /// <summary>
        /// Indices passed to SetSelectedButton. They must match the order of buttons in the
        /// spawner's canvas, or the wrong category is highlighted.
        /// </summary>
        private const int TopBarCategoryMainMenuIndex = 0;
        private const int TopBarCategoryFirearmsIndex = 1;
        private const int TopBarCategorySaveAndLoadButtonIndex = 6;
        private const int ItemDetailsListModeVaultFilesButtonIndex = 1;

        [HarmonyPostfix]
        [HarmonyPatch(nameof(ItemSpawnerV2.Start))]
        private static void Start_Postfix(ItemSpawnerV2 __instance)
        {
            Plugin.Log.LogInfo("Setting initial item spawner preferences.");

            // Reuses a tag that is already present, so a second Start on the same spawner keeps
            // its state and does not stack components.
            var tag = __instance.GetComponent<ItemSpawnerV2Tag>();
            if (tag == null)
            {
                tag = __instance.gameObject.AddComponent<ItemSpawnerV2Tag>();
                // HideAndDontSave keeps the added component out of the hierarchy view and out of
                // saved scene data.
                tag.hideFlags = HideFlags.HideAndDontSave;
            }

            // Must run before the settings below, which use the button sets it finds. A missing
            // set is logged, and the null-conditional calls below then skip that step.
            SaveUIReferences(__instance, tag);

            if (Plugin.PluginConfig.OpenRelatedVaultFilesByDefault.Value)
            {
                // Writes the private mode field directly so the details page opens on vault files.
                // The button highlight is then set separately so the shown selection agrees with
                // the mode.
                m_detailsLinkedResourceMode(__instance) = ItemSpawnerV2.DetailsLinkedResourceMode.Vaultfiles;
                _itemDetailsListModeButtonSet?.SetSelectedButton(ItemDetailsListModeVaultFilesButtonIndex);
            }

            var defaultPage = Plugin.PluginConfig.ItemSpawnerDefaultPage.Value;

            // Both switches map the same configured value. For example, Firearms gives
            // PageMode.FirearmsList and top bar index 1. An unlisted value gives null to both,
            // which leaves the page and the highlight as the game set them.
            var pageMode = defaultPage switch
            {
                ItemSpawnerDefaultPageDto.WelcomePage => ItemSpawnerV2.PageMode.MainMenu,
                ItemSpawnerDefaultPageDto.Firearms => ItemSpawnerV2.PageMode.FirearmsList,
                ItemSpawnerDefaultPageDto.SaveAndLoad => ItemSpawnerV2.PageMode.ManageLocal,
                _ => null as ItemSpawnerV2.PageMode?
            };

            var topBarCategory = defaultPage switch
            {
                ItemSpawnerDefaultPageDto.WelcomePage => TopBarCategoryMainMenuIndex,
                ItemSpawnerDefaultPageDto.Firearms => TopBarCategoryFirearmsIndex,
                ItemSpawnerDefaultPageDto.SaveAndLoad => TopBarCategorySaveAndLoadButtonIndex,
                _ => null as int?
            };

            if (pageMode.HasValue)
            {
                SetPageMode(__instance, (int)pageMode.Value);
            }

            if (topBarCategory.HasValue)
            {
                // For SaveAndLoad, the SetPageMode call above also makes SetPageMode_Postfix
                // schedule the same selection a moment later.
                tag.TopBarCategoryButtonSet?.SetSelectedButton(topBarCategory.Value);
            }

            Plugin.Log.LogInfo("Finished setting initial item spawner preferences.");
        }

        /// <summary>
        /// Looks up UI objects by fixed paths under the spawner's canvas. The save-load button and
        /// the detail-list-mode set go into the shared static fields, and the top bar set goes onto
        /// the tag. Then each child of the vault file list whose name starts with BTN_FileList gets
        /// a VaultFileButtonTag recording its position among those buttons.
        /// </summary>
        private static void SaveUIReferences(
            ItemSpawnerV2 __instance,
            ItemSpawnerV2Tag tag)
        {
            var spawnerTransform = __instance.transform;

            // Null-conditional access turns a missing child into null, which is logged instead of
            // thrown.
            _saveLoadCategoryButton = spawnerTransform.Find("Canvas/0_TopBar/BTN_Cat_7_Saved")
                ?.GetComponent<FVRPointableButton>();
            if (_saveLoadCategoryButton == null)
            {
                Plugin.Log.LogError($"{nameof(_saveLoadCategoryButton)} is null");
            }

            // Passing true lets GetComponentInChildren find the button set even when its object is
            // inactive.
            tag.TopBarCategoryButtonSet = spawnerTransform.Find("Canvas/0_TopBar/BTNSet_Cat")
                ?.GetComponentInChildren<OptionsPanel_ButtonSet>(true);
            if (tag.TopBarCategoryButtonSet == null)
            {
                Plugin.Log.LogError($"{nameof(tag.TopBarCategoryButtonSet)} is null");
            }

            _itemDetailsListModeButtonSet = spawnerTransform.Find("Canvas/3_ItemDetailsPage/BTNSet_DetailListMode")
                ?.GetComponentInChildren<OptionsPanel_ButtonSet>(true);
            if (_itemDetailsListModeButtonSet == null)
            {
                Plugin.Log.LogError($"{nameof(_itemDetailsListModeButtonSet)} is null");
            }

            var vaultFileListGameO = spawnerTransform.Find("Canvas/4_VaultFileList/VLG_FileList");
            if (vaultFileListGameO == null)
            {
                Plugin.Log.LogError($"{nameof(vaultFileListGameO)} is null");
                // Without the list there are no file buttons to tag, so the method stops here. The
                // references found earlier are already stored.
                return;
            }

            // Counts only matching buttons, so other children do not shift the numbering. With
            // three buttons the indices are 0, 1 and 2, which the hover preview combines with the
            // current page number.
            var buttonIndex = 0;
            foreach (var vaultFileButtonGameO in vaultFileListGameO.GetAllChildren())
            {
                if (!vaultFileButtonGameO.name.StartsWith("BTN_FileList"))
                {
                    continue;
                }

                // Tags a button only once, so a repeated Start keeps the first spawner and index.
                // The counter still advances either way.
                if (vaultFileButtonGameO.GetComponent<VaultFileButtonTag>() == null)
                {
                    var vaultFileButtonTag = vaultFileButtonGameO.AddComponent<VaultFileButtonTag>();
                    vaultFileButtonTag.ItemSpawner = __instance;
                    vaultFileButtonTag.ItemSpawnerTag = tag;
                    vaultFileButtonTag.ButtonIndexOnPage = buttonIndex;
                    vaultFileButtonTag.hideFlags = HideFlags.HideAndDontSave;
                }

                Plugin.Log.LogDebug($"Attached VaultFileButtonTag to: {vaultFileButtonGameO.name}");

                buttonIndex++;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(ItemSpawnerV2.BTN_Details_PressTutorialVaultButton))]
        private static void BTN_Details_PressTutorialVaultButton_Postfix(
            ItemSpawnerV2 __instance)
        {
            // Acts only while the details page is set to vault files, whether the game set that
            // mode or Start_Postfix did.
            if (m_detailsLinkedResourceMode(__instance) != ItemSpawnerV2.DetailsLinkedResourceMode.Vaultfiles)
            {
                return;
            }

            // Moves the top bar highlight to save-and-load. If the tag or its button set is
            // absent, nothing happens.
            __instance.GetComponent<ItemSpawnerV2Tag>()?.TopBarCategoryButtonSet
                ?.SetSelectedButton(TopBarCategorySaveAndLoadButtonIndex);
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(ItemSpawnerV2.SetPageMode))]
        private static void SetPageMode_Postfix(
            ItemSpawnerV2 __instance,
            int i)
        {
            // Only the ManageLocal page triggers the top bar change. That is the same page the
            // SaveAndLoad default maps to.
            if (i == (int)ItemSpawnerV2.PageMode.ManageLocal)
            {
                // runs in the next game frame to let the game do its things, and we can apply our preference later.
                CoroutineRunner.Run(ScheduleSetCategoryButtonSetToSaveLoad(
                    __instance.GetComponent<ItemSpawnerV2Tag>()?.TopBarCategoryButtonSet));
            }
        }

        /// <summary>
        /// Receives the button set captured when the page was set, so it acts on that spawner's top
        /// bar even if another spawner starts in the meantime. The short wait lets the game finish
        /// handling the page change before save-and-load is selected. Because the wait is in real
        /// time, it is unaffected by time scale.
        /// </summary>
        private static IEnumerator ScheduleSetCategoryButtonSetToSaveLoad(
            OptionsPanel_ButtonSet? topBarCategoryButtonSet)
        {
            yield return new WaitForSecondsRealtime(0.005f);

            topBarCategoryButtonSet?.SetSelectedButton(TopBarCategorySaveAndLoadButtonIndex);
        }
    }
}
