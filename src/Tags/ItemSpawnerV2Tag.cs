using FistVR;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Tags
{
    /// <summary>
    /// Per-spawner state. VaultFilePreviewCounter rises by one on every hover preview.
    /// </summary>
    internal class ItemSpawnerV2Tag : MonoBehaviour
    {
        public VaultFile? LastSelectedVaultFile { get; set; }
        public bool QuickSpawnNextSelectedFile { get; set; }
        public long VaultFilePreviewCounter { get; set; }
    }
}
