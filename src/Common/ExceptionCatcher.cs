using System;
using BepInEx.Logging;

namespace Cyneno.ItemSpawnerTweaks.Common
{
    /// <summary>
    /// Runs an action and logs what it throws instead of letting it out, so the caller's next step
    /// still runs.
    /// </summary>
    internal class ExceptionCatcher
    {
        private readonly ManualLogSource _logger;

        public ExceptionCatcher(ManualLogSource logger)
        {
            _logger = logger;
        }

        public void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                _logger.LogError(exception);
            }
        }
    }
}
