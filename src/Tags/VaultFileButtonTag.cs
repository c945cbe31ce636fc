/*
 * Per-button state on each vault file list button: the owning spawner and its tag, the button's
 * position on the page, the hover flag, and the preview stamp and pending hide coroutine used to
 * order previews.
 */
using FistVR;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Tags
{
    internal class VaultFileButtonTag : MonoBehaviour
    {
        public ItemSpawnerV2 ItemSpawner { get; set; } = null!;
        public ItemSpawnerV2Tag ItemSpawnerTag { get; set; } = null!;
        public ItemSpawnerV2_VaultFileDetails VaultFileDetails => ItemSpawner.VaultFileDetails;
        public ItemSpawnerV2_VaultFileList VaultFileList => ItemSpawner.VaultFileList;
        
        public bool ExecuteCodeOnHover { get; set; } = true;
        public int ButtonIndexOnPage { get; set; }

        public long VaultFilePreviewCounterLocal { get; set; }
        public Coroutine HideVaultFilePreviewCoroutine { get; set; } = null!;
    }
}
