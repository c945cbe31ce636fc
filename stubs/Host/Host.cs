// The start: plays BepInEx's and the game's part around the plug-in. It loads the plug-in as
// BepInEx does, creates the game's GM and one item spawner, runs the stand-in engine's frames and
// takes typed commands that stand for the user's pointer and buttons.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Cyneno.ItemSpawnerTweaks;
using FistVR;
using FistVR.Ugc;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    private const string Usage = "usage: Host GAME_FOLDER [--update N] [--portable]; " +
                                 "commands: point N, leave, click N, next, vault, page N, unsaved on|off, scene, quit";

    // About 0.1 s of frames after each command.
    private const int FramesPerCommand = 9;

    public static ItemSpawnerV2 Spawner = null!;

    public static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine(Usage);
            return;
        }

        var updateAt = Array.IndexOf(args, "--update");
        Start(args[0], updateAt < 0 ? 120 : int.Parse(args[updateAt + 1]), args.Contains("--portable"));
        Console.WriteLine(State());
        while (Console.ReadLine() is { } line && line.Trim() != "quit")
        {
            Console.WriteLine(Run(line));
        }
    }

    /// <summary>
    /// The game folder holds BepInEx/config, the home vault folder Vault and the local vault
    /// Vault/Local; a vault file is a file there, named without its extension.
    /// </summary>
    public static ItemSpawnerV2 Start(string gameFolder, int updateNumber, bool portable)
    {
        Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
        var vaultFolder = Path.Combine(gameFolder, "Vault");
        UgcManager.HomeNode = Folder("Home", vaultFolder);
        UgcManager.LocalVaultModule = new UgcModule(Folder("Local", Path.Combine(vaultFolder, "Local")));
        GM.Version_UpdateNumber = updateNumber;

        // BepInEx's chainloader: each plug-in class on a GameObject of its own, Awake on adding.
        foreach (var pluginType in typeof(Plugin).Assembly.GetTypes().Where(type => type.IsDefined(typeof(BepInPlugin), false)))
        {
            new GameObject(pluginType.Name).AddComponent(pluginType);
        }
        Engine.Step(FramesPerCommand);
        new GameObject(nameof(GM)).AddComponent<GM>();
        Engine.Step(FramesPerCommand);
        Spawner = ItemSpawnerV2.Create(portable);
        Engine.Step(FramesPerCommand);
        return Spawner;
    }

    public static string Run(string command)
    {
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.FirstOrDefault())
            {
                case "point": PointAt(int.Parse(words[1])); break;
                case "leave": PointAt(-1); break;
                case "click": Spawner.VaultFileList.FileButtonPressed(int.Parse(words[1])); break;
                case "next": Spawner.VaultFileList.BTN_NextPage(); break;
                case "vault": Spawner.BTN_Details_PressTutorialVaultButton(); break;
                case "page": Spawner.SetPageMode(int.Parse(words[1])); break;
                case "unsaved": Spawner.VaultFileDetails._unsavedChanges = words[1] == "on"; break;
                case "scene": SceneManager.LoadScene(nameof(Host)); break;
                default: return Usage;
            }
        }
        catch (Exception exception) when (exception is FormatException or IndexOutOfRangeException)
        {
            return Usage;
        }

        Engine.Step(FramesPerCommand);
        return State();
    }

    public static string State()
    {
        var list = Spawner.VaultFileList;
        var details = Spawner.VaultFileDetails;
        return $"page={Spawner.m_pageMode} top={Spawner.BTNSet_Cat.SelectedButton} " +
               $"list={Spawner.m_detailsLinkedResourceMode}/{Spawner.BTNSet_DetailListMode.SelectedButton} " +
               $"folder={list._currentNode.Name}/{list._currentPage} files=[{string.Join(",", list._fileButtons.Select(button => button.Label))}] " +
               $"shown={details.ShownFile?.FileName ?? "-"} spawned=[{string.Join(",", details.SpawnedFiles.Select(file => file.FileName))}]";
    }

    /// <summary>The pointer on file button N and off the others; -1 is off all of them.</summary>
    private static void PointAt(int buttonIndex)
    {
        var buttons = Spawner.VaultFileList._fileButtons;
        for (var i = 0; i < buttons.Length; i++)
        {
            buttons[i].GetComponent<FVRPointableButton>().m_isBeingPointedAt = i == buttonIndex;
        }
    }

    private static ItemTreeNode<VaultFile> Folder(string name, string path) =>
        new(name, Directory.Exists(path)
            ? Directory.GetFiles(path).Order().Select(file => new VaultFile(Path.GetFileNameWithoutExtension(file))).ToList()
            : []);
}
