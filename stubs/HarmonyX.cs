// Stand-in for the two HarmonyX members that the plug-in calls and Lib.Harmony lacks. The patching
// itself is Lib.Harmony's.
using System;

namespace HarmonyLib
{
    /// <summary>HarmonyX catches a wrapped patch's exceptions; Lib.Harmony does not read this marker.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HarmonyWrapSafe : Attribute { }

    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type)
            {
                var harmony = new Harmony(type.FullName);
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
