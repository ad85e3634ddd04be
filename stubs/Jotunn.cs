// Stand-in for the Jotunn library: the members that the plug-in names, and a logger that writes
// to the console.
using System;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "Jotunn";
    }

    public static class Logger
    {
        public static void LogWarning(object data) => Console.WriteLine("[Warning] " + data);
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    // The game's server would compare versions with it; here it is only declared.
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) { }
    }
}
