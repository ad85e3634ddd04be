// Stand-in for the two HarmonyX members that Lib.Harmony lacks; both hand on to Lib.Harmony.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyXExtensions
{
    extension(Harmony harmony)
    {
        public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
        {
            Harmony created = new(harmonyInstanceId);
            created.PatchAll(assembly);
            return created;
        }

        public void UnpatchSelf() => harmony.UnpatchAll(harmony.Id);
    }
}
