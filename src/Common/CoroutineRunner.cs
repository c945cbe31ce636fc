using System.Collections;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Common
{
    /// <summary>
    /// Runs coroutines for static code, on a hidden behaviour of its own that outlives scene loads.
    /// </summary>
    internal static class CoroutineRunner
    {
        private static Runner _runner = null!;

        public static Coroutine Run(IEnumerator routine) => GetRunner().StartCoroutine(routine);

        public static void Stop(Coroutine coroutine) => GetRunner().StopCoroutine(coroutine);

        private static Runner GetRunner()
        {
            // Unity's null check is also true for a destroyed runner, which is then made again.
            if (_runner == null)
            {
                var gameObject = new GameObject(nameof(CoroutineRunner)) { hideFlags = HideFlags.HideAndDontSave };
                Object.DontDestroyOnLoad(gameObject);
                _runner = gameObject.AddComponent<Runner>();
            }

            return _runner;
        }

        private class Runner : MonoBehaviour
        {
        }
    }
}
