/*
 * Drives each feature end to end. Load builds a fresh game folder with six home and two local
 * vault files and a settings file, removes all Harmony patches, and starts the host while
 * capturing its console output. Each test then uses the host's commands or the spawner directly
 * and reads the host's state line. The static fields carry Load's results to the asserts, which
 * works because tests never run in parallel.
 */
using System;
using System.IO;
using Cyneno.ItemSpawnerTweaks.Patches;
using FistVR;
using HarmonyLib;
using Sodalite.ModPanel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Patches, the plug-in's fields and the engine's frames are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyneno.ItemSpawnerTweaks.Tests
{
    /// <summary>
    /// One test per feature, through the host's start: the plug-in loaded as BepInEx does, GM, one
    /// spawner, then the host's commands and its state line.
    /// </summary>
    public class FeatureTests
    {
        /// <summary>
        /// HasAnyPatches takes a Harmony id, so each patch class is expected to patch under its own
        /// full type name as that id.
        /// </summary>
        private static readonly Type[] PatchClasses =
        [
            typeof(ItemSpawnerV2Patcher), typeof(PreviewVaultFileOnHoverButtonPatcher), typeof(VaultFileListPreviewPatcher),
            typeof(VaultFileListLocalVaultPatcher), typeof(QuickSpawnPatcher)
        ];

        private static string _log = "";
        private static string _gameFolder = "";

        private static string ConfigFile => Path.Combine(_gameFolder, "BepInEx", "config", "Cyneno.ItemSpawnerTweaks.cfg");

        /// <summary>Six home files, a to f, and two local ones; settings as `key = value` lines.</summary>
        private static ItemSpawnerV2 Load(string settings = "", int update = 120, bool portable = false)
        {
            _gameFolder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(_gameFolder, "Vault", "Local"));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile)!);
            foreach (var file in new[] { "a", "b", "c", "d", "e", "f", "Local/x", "Local/y" })
            {
                File.WriteAllText(Path.Combine(_gameFolder, "Vault", file + ".json"), "{}");
            }
            File.WriteAllText(ConfigFile, "[Item Spawner Settings]\n" + settings);
            // UnpatchAll with no id removes every patch in the process, so the previous test's
            // patches are gone before this start.
            new Harmony(nameof(FeatureTests)).UnpatchAll();

            var console = Console.Out;
            var log = new StringWriter();
            // The stub logger writes to the console, so this capture is what fills _log; finally
            // restores the console even if Start throws.
            Console.SetOut(log);
            try
            {
                return Host.Start(_gameFolder, update, portable);
            }
            finally
            {
                Console.SetOut(console);
                _log = log.ToString();
            }
        }

        [Fact]
        public void Load_WritesSettingsRegistersThemAndPatches()
        {
            // The value 'true' must come back as 'True': Bind converts the text to a bool, and
            // Save writes the bool's ToString.
            Load("Enable quick-spawning vault files = true");

            var lines = File.ReadAllLines(ConfigFile);
            Assert.Contains("Default open page = Firearms", lines);
            Assert.Contains("Display related vault files by default = True", lines);
            Assert.Contains("Open local vault folder by default = False", lines);
            Assert.Contains("Enable quick-spawning vault files = True", lines);
            Assert.Contains("Preview vault files on hover = True", lines);
            Assert.Equal(ConfigFile, UniversalModPanel.RegisteredSettings[Plugin.Id].ConfigFilePath);
            Assert.Contains("GM Versions: update '120'", _log);
            Assert.All(PatchClasses, type => Assert.True(Harmony.HasAnyPatches(type.FullName)));
        }

        [Fact]
        public void OldGameUpdate_IsRefusedAndNothingIsPatched()
        {
            // Update 119 must be refused, which shows as a fatal log, no patches, and the stub
            // spawner's own Start defaults.
            Load(update: 119);

            Assert.Contains("[Fatal:ItemSpawnerTweaks] Incompatible version detected!", _log);
            Assert.DoesNotContain(PatchClasses, type => Harmony.HasAnyPatches(type.FullName));
            Assert.StartsWith("page=MainMenu top=0 list=Tutorials/0", Host.State());
        }

        [Theory]
        [InlineData("WelcomePage", "page=MainMenu top=0")]
        [InlineData("Firearms", "page=FirearmsList top=1")]
        [InlineData("SaveAndLoad", "page=ManageLocal top=6")]
        [InlineData("7", "page=MainMenu top=0")]
        public void DefaultPage_SetsPageAndTopBar(string page, string expected)
        {
            Load($"Default open page = {page}");

            // The trailing space makes the field match whole, so top=1 cannot pass on a longer
            // value such as top=10.
            Assert.StartsWith(expected + " ", Host.State());
        }

        [Theory]
        [InlineData("true", "list=Vaultfiles/1")]
        [InlineData("false", "list=Tutorials/0")]
        public void RelatedVaultFiles_SetTheDetailsListMode(string setting, string expected)
        {
            Load($"Display related vault files by default = {setting}");

            Assert.Contains(expected, Host.State());
        }

        [Fact]
        public void TopBar_FollowsSaveAndLoad()
        {
            var spawner = Load("Default open page = WelcomePage\nDisplay related vault files by default = false");
            // In Tutorials mode the details button does nothing, so the top bar stays on 0.
            spawner.BTN_Details_PressTutorialVaultButton();
            Assert.Equal(0, spawner.BTNSet_Cat.SelectedButton);

            spawner.SetPageMode((int)ItemSpawnerV2.PageMode.ManageLocal);
            Assert.Equal(0, spawner.BTNSet_Cat.SelectedButton);
            // A page change made directly reaches the top bar only on the next frame.
            Engine.Step();
            Assert.Equal(6, spawner.BTNSet_Cat.SelectedButton);

            spawner = Load("Default open page = WelcomePage");
            // With related vault files on by default, the button opens Save and Load, and the top
            // bar shows 6 without waiting a frame.
            spawner.BTN_Details_PressTutorialVaultButton();
            Assert.Equal(6, spawner.BTNSet_Cat.SelectedButton);

            // Each spawner highlights its own top bar, also after another one started.
            spawner = Load("Default open page = WelcomePage");
            var other = ItemSpawnerV2.Create(false);
            Engine.Step();
            spawner.BTN_Details_PressTutorialVaultButton();
            spawner.SetPageMode((int)ItemSpawnerV2.PageMode.ManageLocal);
            Engine.Step();
            Assert.Equal((6, 0), (spawner.BTNSet_Cat.SelectedButton, other.BTNSet_Cat.SelectedButton));
        }

        [Theory]
        [InlineData("true", "folder=Local/0 files=[x,y,,]")]
        [InlineData("false", "folder=Home/0 files=[a,b,c,d]")]
        public void LocalVault_IsTheFirstFolderWhenSet(string setting, string expected)
        {
            Load($"Open local vault folder by default = {setting}");

            Assert.Contains(expected, Host.State());
        }

        [Fact]
        public void HoverPreview_ShowsTheFileAndRestoresTheSelection()
        {
            Load();
            Assert.Contains("shown=a ", Host.Run("point 0"));
            Assert.Contains("shown=- ", Host.Run("leave"));
            Host.Run("click 1");
            Assert.Contains("shown=a ", Host.Run("point 0"));
            Assert.Contains("shown=b ", Host.Run("leave"));

            // The restore waits 0.02 s for a preview from another button, which then wins.
            Host.Run("point 0");
            // The pointer leaves button 0 without a leave command. One frame later a still shows,
            // because the restore is still waiting.
            Host.Spawner.VaultFileList._fileButtons[0].GetComponent<FVRPointableButton>().m_isBeingPointedAt = false;
            Engine.Step();
            Assert.Contains("shown=a ", Host.State());
            Assert.Contains("shown=c ", Host.Run("point 2"));
            Assert.Contains("shown=b ", Host.Run("leave"));

            Host.Run("unsaved on");
            Assert.Contains("shown=b ", Host.Run("point 3"));
            Host.Run("unsaved off");
            Host.Run("leave");

            // Page 2 holds e and f: the index counts the page, and an empty slot shows nothing new.
            Host.Run("next");
            // Next moves to page 1 because 1 × 4 < 6. Button 1 is then index 4 + 1 = 5, which is
            // f; button 3 is index 7, past the end, so f stays shown.
            Assert.Contains("shown=f ", Host.Run("point 1"));
            Assert.Contains("shown=f ", Host.Run("point 3"));
            Assert.Contains("shown=b spawned=[]", Host.Run("leave"));
        }

        [Fact]
        public void QuickSpawn_SelectsOnHoverAndSpawnsOnClick()
        {
            Load("Enable quick-spawning vault files = true\nPreview vault files on hover = false");
            // With previews off, hovering still selects a file, which stays after leaving, and a
            // click spawns the file it selects.
            Host.Run("point 0");
            Assert.Contains("shown=a spawned=[]", Host.Run("leave"));
            Assert.Contains("shown=b spawned=[b]", Host.Run("click 1"));

            // A press on an empty slot leaves nothing armed for the next hover.
            Host.Run("next");
            // Slot 3 on page 1 is index 7, past the six files, so nothing is armed, and hovering
            // slot 0 then only selects e.
            Host.Run("click 3");
            Assert.Contains("shown=e spawned=[b]", Host.Run("point 0"));

            // In portable mode hovering changes nothing, and a click only selects the file without
            // spawning it.
            Load("Enable quick-spawning vault files = true", portable: true);
            Host.Run("point 0");
            Assert.Contains("shown=- ", Host.Run("leave"));
            Assert.Contains("shown=b spawned=[]", Host.Run("click 1"));
        }

        [Fact]
        public void SceneLoad_ClearsTheButtonTagCache()
        {
            Load();
            Assert.NotEmpty(PreviewVaultFileOnHoverButtonPatcher.ButtonTagsCache);

            SceneManager.LoadScene("next");

            Assert.Empty(PreviewVaultFileOnHoverButtonPatcher.ButtonTagsCache);
        }
    }
}
