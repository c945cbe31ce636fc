/*
 * Mod entry point. On load it sets up the logger, the configuration and an exception catcher, then
 * waits for the game manager before applying the patches. Patching is skipped with a fatal log
 * when the game's update number is below 120. Each patcher class is applied in its own
 * ExceptionCatcher.Run call, so one that fails does not stop the rest. PluginConfig binds the
 * options to a dedicated config file and registers that file with the mod settings panel.
 */
using System.Collections;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FistVR;
using HarmonyLib;
using Cyneno.ItemSpawnerTweaks.Common;
using Cyneno.ItemSpawnerTweaks.Data;
using Cyneno.ItemSpawnerTweaks.Patches;
using Sodalite.ModPanel;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cyneno.ItemSpawnerTweaks
{
    [BepInPlugin(Id, Name, Version)]
    [BepInProcess("h3vr.exe")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static handles set in Awake. The null! initializers rely on Awake running before any
        /// patch reads them, since patches are applied only after Awake.
        /// </summary>
        internal static ManualLogSource Log = null!;
        internal static PluginConfig PluginConfig = null!;
        internal static ExceptionCatcher ExceptionCatcher = null!;

        public const string Id = "Cyneno.ItemSpawnerTweaks";
        public const string Name = "ItemSpawnerTweaks";
        public const string Version = "1.2.2";

        private void Awake()
        {
            Log = Logger;
            PluginConfig = new PluginConfig(Info);
            ExceptionCatcher = new ExceptionCatcher(Logger);

            // Runs as a coroutine because the game manager may not exist yet when the plugin
            // wakes.
            CoroutineRunner.Run(WaitForGM());
        }

        private IEnumerator WaitForGM()
        {
            // Checks the singleton every frame until the game manager exists. The GM version
            // fields are read only after that.
            yield return new WaitUntil(() => ManagerSingleton<GM>.Instance != null);

            Log.LogInfo($"GM Versions: update '{GM.Version_UpdateNumber}', alpha '{GM.Version_AlphaNumber}', patch {GM.Version_PatchNumber}, 'build {GM.Version_BuildIndex}'");
            
            const int requiredUpdateVersion = 120;
            if (GM.Version_UpdateNumber < requiredUpdateVersion)
            {
                Log.LogFatal($"Incompatible version detected! You must update H3VR to at least " +
                             $"U{requiredUpdateVersion} to use this mod. You might need to change your game branch.");
                // Ends the coroutine, so no patch and no scene hook is installed.
                yield break;
            }
            
            ExceptionCatcher.Run(() => Harmony.CreateAndPatchAll(typeof(ItemSpawnerV2Patcher)));
            ExceptionCatcher.Run(() => Harmony.CreateAndPatchAll(typeof(PreviewVaultFileOnHoverButtonPatcher)));
            ExceptionCatcher.Run(() => Harmony.CreateAndPatchAll(typeof(VaultFileListPreviewPatcher)));
            ExceptionCatcher.Run(() => Harmony.CreateAndPatchAll(typeof(VaultFileListLocalVaultPatcher)));
            ExceptionCatcher.Run(() => Harmony.CreateAndPatchAll(typeof(QuickSpawnPatcher)));
            
            // Registered after patching, so the hover cache is emptied on every scene load and
            // drops buttons from the previous scene.
            SceneManager.sceneLoaded += ClearButtonTagsCache;
        }

        private void ClearButtonTagsCache(Scene scene, LoadSceneMode loadSceneMode)
        {
            PreviewVaultFileOnHoverButtonPatcher.ButtonTagsCache.Clear();
        }
    }

    /// <summary>
    /// Holds the options the patchers read. Each patcher reads an entry's Value at the moment it
    /// runs rather than copying it.
    /// </summary>
    internal class PluginConfig
    {
        private const string ConfigFileName = "Cyneno.ItemSpawnerTweaks.cfg";

        public ConfigEntry<ItemSpawnerDefaultPageDto> ItemSpawnerDefaultPage = null!;

        public ConfigEntry<bool> OpenRelatedVaultFilesByDefault = null!;

        public ConfigEntry<bool> OpenLocalVaultByDefault = null!;

        public ConfigEntry<bool> QuickSpawnVaultFiles = null!;

        public ConfigEntry<bool> PreviewVaultFilesOnHover = null!;

        private static ConfigFile _configFile = null!;

        public PluginConfig(BepInEx.PluginInfo pluginInfo)
        {
            // Uses its own file name under the BepInEx config folder. The true argument creates
            // the file right away if it does not exist.
            _configFile = new ConfigFile(Path.Combine(Paths.ConfigPath, ConfigFileName), true);
            BindFields();
            // Registered after binding so the panel receives every entry.
            UniversalModPanel.RegisterPluginSettings(pluginInfo, _configFile);
        }

        private void BindFields()
        {
            ItemSpawnerDefaultPage = _configFile.Bind(
                section: "Item Spawner Settings",
                key: "Default open page",
                defaultValue: ItemSpawnerDefaultPageDto.Firearms,
                description: "Controls which item spawner page should be open by default. " +
                             "Set the value to 'WelcomePage' for vanilla behaviour."
            );

            OpenRelatedVaultFilesByDefault = _configFile.Bind(
                section: "Item Spawner Settings",
                key: "Display related vault files by default",
                defaultValue: true,
                description: "Controls whether related vault files should be displayed in the item details panel by default. " +
                             "Set the value to 'false' for vanilla behaviour, which will display the tutorials list instead."
            );

            OpenLocalVaultByDefault = _configFile.Bind(
                section: "Item Spawner Settings",
                key: "Open local vault folder by default",
                defaultValue: false,
                description: "When enabled, your local vault folder will be the default open folder instead of the home/root folder."
            );
            
            // Quick spawn also turns on hover previews, because the hover prefix runs when either
            // this option or the preview option is set.
            QuickSpawnVaultFiles = _configFile.Bind(
                section: "Item Spawner Settings",
                key: "Enable quick-spawning vault files",
                defaultValue: false,
                description: "When enabled, hover over items in the file list to select them, and click to spawn them! " +
                             "Enables 'Preview vault files on hover' regardless of its setting."
                );

            PreviewVaultFilesOnHover = _configFile.Bind(
                section: "Item Spawner Settings",
                key: "Preview vault files on hover",
                defaultValue: true,
                description: "Enables previews of a vault files when hovering over them in the file list."
            );
        }
    }
}
