// Stand-in for the game's classes that the plug-in patches and reads: the GM singleton with its
// version numbers, the user's vault folders, and the item spawner with its details panel and file
// list, doing the game's own part in the plainest form. Members are public, as in the publicized
// game assembly that mods build against.
using System.Collections.Generic;
using System.Linq;
using FistVR.Ugc;
using UnityEngine;

namespace FistVR
{
    public class ManagerSingleton<T> : MonoBehaviour where T : ManagerSingleton<T>
    {
        public static T Instance { get; private set; }

        protected void Awake() => Instance = (T)this;
    }

    public class GM : ManagerSingleton<GM>
    {
        public static int Version_UpdateNumber;
        public static int Version_AlphaNumber;
        public static int Version_PatchNumber;
        public static int Version_BuildIndex;
    }

    public class VaultFile(string fileName)
    {
        public string FileName { get; } = fileName;
    }

    public class OptionsPanel_ButtonSet : MonoBehaviour
    {
        public int SelectedButton;

        public void SetSelectedButton(int i) => SelectedButton = i;
    }

    public class FVRPointableButton : MonoBehaviour
    {
        public bool m_isBeingPointedAt;

        public void Update() { }
    }

    public class ItemSpawnerV2 : MonoBehaviour
    {
        public enum PageMode { MainMenu, FirearmsList, ManageLocal }

        public enum DetailsLinkedResourceMode { Tutorials, Vaultfiles }

        public PageMode m_pageMode;
        public DetailsLinkedResourceMode m_detailsLinkedResourceMode;
        public bool IsInPortableMode;
        public ItemSpawnerV2_VaultFileDetails VaultFileDetails;
        public ItemSpawnerV2_VaultFileList VaultFileList;
        public OptionsPanel_ButtonSet BTNSet_Cat;
        public OptionsPanel_ButtonSet BTNSet_DetailListMode;

        public void Start()
        {
            m_pageMode = PageMode.MainMenu;
            BTNSet_Cat.SetSelectedButton(0);
            m_detailsLinkedResourceMode = DetailsLinkedResourceMode.Tutorials;
            BTNSet_DetailListMode.SetSelectedButton(0);
        }

        public void SetPageMode(int i) => m_pageMode = (PageMode)i;

        /// <summary>In vault-file mode the details panel's button opens the Save and Load page.</summary>
        public void BTN_Details_PressTutorialVaultButton()
        {
            if (m_detailsLinkedResourceMode == DetailsLinkedResourceMode.Vaultfiles) m_pageMode = PageMode.ManageLocal;
        }

        /// <summary>Builds the spawner with the object paths of the game's prefab.</summary>
        public static ItemSpawnerV2 Create(bool portable)
        {
            var spawner = new GameObject("ItemSpawnerV2").AddComponent<ItemSpawnerV2>();
            spawner.IsInPortableMode = portable;
            spawner.BTNSet_Cat = Child(spawner, "Canvas/0_TopBar/BTNSet_Cat").AddComponent<OptionsPanel_ButtonSet>();
            Child(spawner, "Canvas/0_TopBar/BTN_Cat_7_Saved").AddComponent<FVRPointableButton>();
            spawner.BTNSet_DetailListMode = Child(spawner, "Canvas/3_ItemDetailsPage/BTNSet_DetailListMode")
                .AddComponent<OptionsPanel_ButtonSet>();
            spawner.VaultFileDetails = Child(spawner, "Canvas/3_ItemDetailsPage").AddComponent<ItemSpawnerV2_VaultFileDetails>();
            spawner.VaultFileDetails.Spawner = spawner;
            var list = spawner.VaultFileList = Child(spawner, "Canvas/4_VaultFileList").AddComponent<ItemSpawnerV2_VaultFileList>();
            list.Spawner = spawner;
            list._fileButtons = new ItemSpawnerV2_VaultFileListButton[4];
            for (var i = 0; i < list._fileButtons.Length; i++)
            {
                var button = Child(spawner, $"Canvas/4_VaultFileList/VLG_FileList/BTN_FileList_{i}");
                button.AddComponent<FVRPointableButton>();
                list._fileButtons[i] = button.AddComponent<ItemSpawnerV2_VaultFileListButton>();
            }
            return spawner;
        }

        private static GameObject Child(Component root, string path)
        {
            var parent = root.transform;
            foreach (var childName in path.Split('/'))
            {
                var child = parent.Find(childName);
                if (child == null)
                {
                    child = new GameObject(childName).transform;
                    child.SetParent(parent);
                }
                parent = child;
            }
            return parent.gameObject;
        }
    }

    public class ItemSpawnerV2_VaultFileDetails : MonoBehaviour
    {
        public ItemSpawnerV2 Spawner;
        public bool _unsavedChanges;
        public VaultFile ShownFile;
        public readonly List<VaultFile> SpawnedFiles = new();

        public void SetFile(VaultFile file) => ShownFile = file;

        public void BtnSpawnClicked() => SpawnedFiles.Add(ShownFile);
    }

    public class ItemSpawnerV2_VaultFileListButton : MonoBehaviour
    {
        public string Label;
    }

    public class ItemSpawnerV2_VaultFileList : MonoBehaviour
    {
        public ItemSpawnerV2 Spawner;
        public VaultFile[] _childItems = [];
        public int _currentPage;
        public ItemSpawnerV2_VaultFileListButton[] _fileButtons;
        public ItemTreeNode<VaultFile> _currentNode;

        /// <summary>The list opens in the home folder.</summary>
        public void Start()
        {
            _currentNode = UgcManager.HomeNode;
            CollectAndRedraw();
        }

        private void CollectAndRedraw()
        {
            _childItems = _currentNode.Items.ToArray();
            _currentPage = 0;
            Redraw();
        }

        public void BTN_NextPage()
        {
            if ((_currentPage + 1) * _fileButtons.Length < _childItems.Length) _currentPage++;
            Redraw();
        }

        private void Redraw()
        {
            for (var i = 0; i < _fileButtons.Length; i++)
            {
                _fileButtons[i].Label = FileUnderButton(i)?.FileName ?? "";
            }
        }

        private VaultFile FileUnderButton(int i) => _childItems.ElementAtOrDefault(_currentPage * _fileButtons.Length + i);

        public void FocusFile(VaultFile file) => Spawner.VaultFileDetails.SetFile(file);

        /// <summary>Pressing an empty slot does nothing.</summary>
        public void FileButtonPressed(int i)
        {
            var file = FileUnderButton(i);
            if (file != null) FocusFile(file);
        }
    }
}

namespace FistVR.Ugc
{
    public class ItemTreeNode<T>(string name, List<T> items)
    {
        public string Name { get; } = name;
        public List<T> Items { get; } = items;
    }

    public class UgcModule(object rootNode)
    {
        public ItemTreeNode<T> GetRootNode<T>() => (ItemTreeNode<T>)rootNode;
    }

    public static class UgcManager
    {
        /// <summary>Set by the host: the home folder and the local vault module.</summary>
        public static ItemTreeNode<VaultFile> HomeNode { get; set; }
        public static UgcModule LocalVaultModule { get; set; }
    }
}
