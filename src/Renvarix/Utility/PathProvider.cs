using System.IO;

namespace Renvarix.Utility
{
    public static class PathProvider
    {
        /// <summary>
        /// The module folder: the mod's assembly lies in bin/Win64_Shipping_Client/ under it.
        /// </summary>
        public static string ModFolderPath => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(PathProvider).Assembly.Location), "..", ".."));

        public static string ConfigFilePath => Path.Combine(ModFolderPath, "MixedGenderCompanionsConfig.xml");
    }
}
