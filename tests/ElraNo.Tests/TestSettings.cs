using System;
using System.IO;
using Xunit;

// The library keeps its options in static fields (credential saving, tag format, ...): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElraNo.Tests
{
    /// <summary>Where the tests find this machine's servers (started by tests/servers.sh); each value may be overridden by an environment variable.</summary>
    public static class TestSettings
    {
        public static string Host => Env("ELRANO_DB_HOST", "127.0.0.1");
        public static string User => Env("ELRANO_DB_USER", "elrano");
        public static string Password => Env("ELRANO_DB_PASSWORD", "elrano");
        public static string Database => Env("ELRANO_DB_NAME", "elrano_sample");

        /// <summary>A new empty folder for one test's files.</summary>
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elrano-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    }
}
