using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IxriTo.Tests
{
    /// <summary>
    /// Every test in the "service" collection shares one Machine and runs one at a time, since the
    /// environment variables it sets are process-wide.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<Machine> { }

    // This machine for the tests: ProgramData, the Event Log and the scheduled tasks in a temporary
    // folder, stubs/ first on PATH; set before UpdateService is first touched.
    public class Machine : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test run, so leftovers from an earlier run never count.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ixrito-" + Guid.NewGuid().ToString("N"));
        public static readonly string ProgramData = Path.Combine(Root, "ProgramData");
        public static readonly string ConfigPath = Path.Combine(ProgramData, "PelmenexUpdater", "apps.json");
        public static readonly string Tasks = Path.Combine(Root, "tasks");
        static readonly string Events = Path.Combine(Root, "events");

        public Machine()
        {
            // Goes five folders up from the test binaries to reach the repository's stubs folder.
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
            Environment.SetEnvironmentVariable("ProgramData", ProgramData);
            // Mono's local Event Log writes each entry as a file under this folder, which Logged
            // reads back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Events);
            Environment.SetEnvironmentVariable("SCHTASKS_DIR", Tasks);
            // With stubs first on PATH, tools such as schtasks resolve to the stubs, not to system
            // commands.
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        // Runs the service as the SCM does, one command a line, and returns what it wrote to the Event Log.
        public static string Scm(string commands)
        {
            return Logged(() => ScmHost.Host.Run(typeof(UpdateService).Assembly, new StringReader(commands)));
        }

        public static string Logged(Action run)
        {
            // Clearing the log first makes the result hold only what this run wrote.
            if (Directory.Exists(Events)) Directory.Delete(Events, true);
            run();
            return string.Join("\n", Directory.GetFiles(Path.Combine(Events, "Application"), "*.log").Select(File.ReadAllText));
        }
    }
}
