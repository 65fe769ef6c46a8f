using HarmonyLib;

namespace Renvarix.Utility
{
    public static class HarmonyPatchFactory
    {
        /// <summary>
        /// Installs TPatch's static method methodName as a Harmony prefix on TTarget's method of
        /// the same name; either may be private.
        /// </summary>
        public static void Prefix<TTarget, TPatch>(string harmonyId, string methodName)
        {
            var original = AccessTools.Method(typeof(TTarget), methodName);
            var prefix = AccessTools.Method(typeof(TPatch), methodName);

            new Harmony(harmonyId).Patch(original, prefix: new HarmonyMethod(prefix));
        }
    }
}
