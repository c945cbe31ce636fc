using FistVR;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Tags
{
    /// <summary>
    /// Per-spawner state. VaultFilePreviewCounter rises by one on every hover preview.
    /// TopBarCategoryButtonSet is this spawner's own top bar, found in its Start.
    /// </summary>
    internal class ItemSpawnerV2Tag : MonoBehaviour
    {
        public VaultFile? LastSelectedVaultFile { get; set; }
        public bool QuickSpawnNextSelectedFile { get; set; }
        public long VaultFilePreviewCounter { get; set; }
        public OptionsPanel_ButtonSet? TopBarCategoryButtonSet { get; set; }
    }
}
