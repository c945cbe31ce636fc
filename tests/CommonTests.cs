/*
 * Checks that ExceptionCatcher logs a thrown exception as an error and still runs the next action,
 * and that a coroutine stopped through CoroutineRunner takes no more steps.
 */
using System;
using System.Collections;
using System.IO;
using BepInEx.Logging;
using Cyneno.ItemSpawnerTweaks.Common;
using UnityEngine;
using Xunit;

namespace Cyneno.ItemSpawnerTweaks.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ExceptionCatcher_LogsTheExceptionAndTheNextRunStillRuns()
        {
            var console = Console.Out;
            var log = new StringWriter();
            // The stub logger writes to the console, so the error line is captured here, and the
            // console is restored in finally.
            Console.SetOut(log);
            var ran = false;
            try
            {
                var catcher = new ExceptionCatcher(new ManualLogSource("Test"));
                catcher.Run(() => throw new InvalidOperationException("patch target missing"));
                catcher.Run(() => ran = true);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("[Error:Test] System.InvalidOperationException: patch target missing", log.ToString());
            Assert.True(ran);
        }

        [Fact]
        public void CoroutineRunner_StoppedCoroutineDoesNotGoOn()
        {
            var steps = 0;
            IEnumerator Count()
            {
                while (true)
                {
                    steps++;
                    yield return null;
                }
            }

            var coroutine = CoroutineRunner.Run(Count());
            Engine.Step(2);
            CoroutineRunner.Stop(coroutine);
            Engine.Step(2);

            // Three is one step when the coroutine starts and one for each frame before Stop; the
            // two frames after Stop add none.
            Assert.Equal(3, steps);
        }
    }
}
