// Stand-in for HarmonyX's PatchAll(Type) overload (BepInEx's Harmony), handed on to
// the served Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
