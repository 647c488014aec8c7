using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SDK.Tests
{
    /// Where the stand-ins (stubs/out) and the tests' data are, and a fresh folder for output.
    static class Native
    {
        /// <summary>
        /// Found once, by walking up from the test binaries until a stubs/out folder appears.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static string StandIns => Path.Combine(Root, "stubs", "out");
        public static string AiLibraries => Path.Combine(StandIns, "ai");
        public static string Models => Path.Combine(StandIns, "models");
        public static string Data(string name) => Path.Combine(Root, "tests", "data", name);

        public static string NewFolder()
        {
            // The "N" GUID format is 32 hex digits with no hyphens, so every call gets a folder no
            // other call uses.
            string dir = Path.Combine(Path.GetTempPath(), "sdktests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "out")))
                dir = Path.GetDirectoryName(dir) ?? throw new DirectoryNotFoundException("stubs/out: run make -C stubs");
            return dir;
        }
    }
}
