/*
 * Checks the update service end to end by running its assembly through ScmHost, which sends it a
 * start, the numbered custom commands and a stop, then asserts on the files it changed and the
 * Event Log text it wrote. Each test builds apps in folders under Machine.Root, where the local
 * launcher is "old launcher" and the remote launcher and .version are file URIs to sibling files.
 * Install then writes those apps as the JSON config before the service runs. The shared Machine
 * fixture must set ProgramData, the Event Log folder, the task folder and PATH before
 * UpdateService is first loaded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

namespace IxriTo.Tests
{
    /// <summary>
    /// Joining the "service" collection shares one Machine for every test here and keeps these
    /// tests from running in parallel, since they share the environment variables, config file and
    /// Event Log folder.
    /// </summary>
    [Collection("service")]
    public class ServiceTests
    {
        [Fact]
        public void StartWritesTheDefaultConfigOnlyWhenMissing()
        {
            if (File.Exists(Machine.ConfigPath)) File.Delete(Machine.ConfigPath);

            // With the config missing, starting writes the default app list, and "stop" then ends
            // the run.
            var log = Machine.Scm("stop\n");
            Assert.Contains("\"Name\": \"PelmenexSigner\"", File.ReadAllText(Machine.ConfigPath));
            Assert.Contains("Servis başlatıldı.", log);
            Assert.Contains("Servis durduruldu.", log);

            File.WriteAllText(Machine.ConfigPath, "[]");
            // Empty input reads as end of input, which also stops the service, and an existing
            // config, even an empty list, must stay as written.
            log = Machine.Scm("");
            Assert.Equal("[]", File.ReadAllText(Machine.ConfigPath));
            Assert.Contains("Servis durduruldu.", log);
        }

        [Fact]
        public void Command242SwapsInANewerLauncherAndRelaunchesIt()
        {
            // The local version 1.9 is older than the remote 1.10 only when compared as version
            // numbers, since as strings "1.10" sorts before "1.9".
            var app = App("Signer", "version=1.9", "version=1.10\nsha256=" + Sha256("new launcher"));
            var installDir = app.InstallDir;
            Environment.SetEnvironmentVariable("IXRITO_APPS", Machine.Root);
            // Here InstallDir holds an unexpanded %IXRITO_APPS% reference, so the update works
            // only if the service expands it to the real folder kept in installDir.
            app.InstallDir = Path.Combine("%IXRITO_APPS%", "Signer");
            app.ScheduledTaskName = "PelmenexSigner";
            var relaunched = Path.Combine(Machine.Root, "relaunched");
            Directory.CreateDirectory(Machine.Tasks);
            // The file named after the task in Machine.Tasks is a shell script that creates the
            // relaunched marker, which the test waits up to five seconds for.
            File.WriteAllText(Path.Combine(Machine.Tasks, "PelmenexSigner"), "#!/bin/sh\ntouch '" + relaunched + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(Machine.Tasks, "PelmenexSigner")).WaitForExit();
            Install(app);

            var log = Machine.Scm("242\n");
            Assert.Equal("new launcher", File.ReadAllText(Path.Combine(installDir, "Signer.exe")));
            Assert.Equal("version=1.10\nsha256=" + Sha256("new launcher"), File.ReadAllText(app.VersionFile));
            // Only Signer.exe may match, so no .new or backup copy of the launcher is left after
            // the swap.
            Assert.Equal(new[] { "Signer.exe" }, Directory.GetFiles(installDir, "Signer.exe*").Select(Path.GetFileName));
            Assert.Contains("Update completed to 1.10 (atomic swap).", log);
            Assert.Contains("Relaunched via schtasks /Run \"PelmenexSigner\" (exit=0).", log);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(relaunched), 5000));
        }

        [Fact]
        public void Command242UpdatesOnlyWhatTheChecksAllow()
        {
            // The expected hash is taken from "another launcher" while remote.exe holds "new
            // launcher", so the check must fail.
            var mismatch = App("Mismatch", "1.0", "version=2.0\nsha256=" + Sha256("another launcher"));
            var current = App("Current", "2.0", "2.0");
            // Unseeded has no local version file, so the service only seeds that file from the
            // remote version and must leave the launcher alone.
            var unseeded = App("Unseeded", null, "version=3.0");
            // The remote .version for Legacy has no sha256 line, so the update is refused.
            var legacy = App("Legacy", "1.0", "2.0");
            var gone = App("Gone", "1.0", "2.0");
            gone.InstallDir += "-missing";
            Install(mismatch, current, unseeded, legacy, gone);

            // Command 243 must not start the 242 update, so Legacy still has its old launcher
            // afterwards.
            var log = Machine.Scm("243\n");
            Assert.DoesNotContain("CustomCommand 242", log);
            Assert.Equal("old launcher", Launcher(legacy));

            log = Machine.Scm("242\n");
            Assert.Contains("SHA-256 mismatch for Mismatch", log);
            Assert.Equal("old launcher", Launcher(mismatch));
            Assert.Equal("1.0", File.ReadAllText(mismatch.VersionFile));
            Assert.False(File.Exists(Path.Combine(mismatch.InstallDir, "Mismatch.exe.new")));
            Assert.Equal("old launcher", Launcher(current));
            Assert.Equal("2.0", File.ReadAllText(current.VersionFile));
            Assert.Equal("old launcher", Launcher(unseeded));
            Assert.Equal("version=3.0" + Environment.NewLine, File.ReadAllText(unseeded.VersionFile));
            Assert.Equal("old launcher", Launcher(legacy));
            Assert.Equal("1.0", File.ReadAllText(legacy.VersionFile));
            Assert.False(File.Exists(Path.Combine(legacy.InstallDir, "Legacy.exe.new")));
            Assert.Contains("No sha256 line in remote .version for Legacy", log);
            Assert.Contains("InstallDir not found: " + gone.InstallDir, log);
        }

        [Fact]
        public void BlockedSwapKillsTheRunningLauncherAndRollsBack()
        {
            var app = App("HeldLauncher", "1.0", "version=2.0\nsha256=" + Sha256("new launcher"));
            var launcherPath = Path.Combine(app.InstallDir, app.LocalLauncher);
            File.Delete(launcherPath);
            // Turning the launcher path into a folder makes the swap fail, so this test can reach
            // the kill and rollback path.
            Directory.CreateDirectory(launcherPath);
            var bin = Directory.CreateDirectory(Path.Combine(Machine.Root, "bin")).FullName;
            // The copied sleep binary runs under the launcher's name without ".exe", so the
            // 60-second process is still alive when the service looks for it and has to be killed.
            File.Copy("/bin/sleep", Path.Combine(bin, "HeldLauncher"));
            Install(app);

            using (var running = Process.Start(Path.Combine(bin, "HeldLauncher"), "60"))
            {
                var log = Machine.Scm("242\n");
                Assert.True(running.WaitForExit(5000));
                Assert.Contains("Killed stub HeldLauncher.exe", log);
                Assert.Contains("Fallback swap failed for HeldLauncher", log);
            }
            Assert.True(Directory.Exists(launcherPath));
            Assert.False(File.Exists(launcherPath + ".new"));
            Assert.Equal("1.0", File.ReadAllText(app.VersionFile));
        }

        [Fact]
        public void DebugRunChecksTheDefaultApps()
        {
            // ProgramData is deleted so that the first pass starts with no config at all.
            if (Directory.Exists(Machine.ProgramData)) Directory.Delete(Machine.ProgramData, true);
            var console = Console.Out;
            try
            {
                // The second pass starts from the "[]" written at the end of the first pass, so
                // the same assertions show that the debug run brings the default apps back even
                // over an existing config.
                for (int run = 0; run < 2; run++)
                {
                    var output = new StringWriter();
                    Console.SetOut(output);
                    // The single newline answers the debug prompt to press Enter, which ends the
                    // run.
                    Console.SetIn(new StringReader("\n"));
                    var log = Machine.Logged(() => typeof(UpdateService).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--debug" } }));
                    Assert.Contains("Updater çalıştı. Çıkmak için Enter.", output.ToString());
                    Assert.Contains("\"Name\": \"PelmenexSigner\"", File.ReadAllText(Machine.ConfigPath));
                    Assert.Contains("InstallDir not found: C:\\Program Files\\PelmenexSigner", log);
                    File.WriteAllText(Machine.ConfigPath, "[]");
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        // An installed app at version local (no version file when null) whose remote .version says remote.
        static UpdateService.AppConfig App(string name, string local, string remote)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Machine.Root, name)).FullName;
            File.WriteAllText(Path.Combine(dir, name + ".exe"), "old launcher");
            File.WriteAllText(Path.Combine(dir, "remote.exe"), "new launcher");
            File.WriteAllText(Path.Combine(dir, "remote.version"), remote);
            if (local != null) File.WriteAllText(Path.Combine(dir, "version.txt"), local);
            return new UpdateService.AppConfig
            {
                Name = name,
                InstallDir = dir,
                LocalLauncher = name + ".exe",
                RemoteLauncher = new Uri(Path.Combine(dir, "remote.exe")).AbsoluteUri,
                VersionFile = Path.Combine(dir, "version.txt"),
                RemoteVersion = new Uri(Path.Combine(dir, "remote.version")).AbsoluteUri
            };
        }

        static void Install(params UpdateService.AppConfig[] apps)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Machine.ConfigPath));
            File.WriteAllText(Machine.ConfigPath, JsonConvert.SerializeObject(apps));
        }

        static string Launcher(UpdateService.AppConfig app)
        {
            return File.ReadAllText(Path.Combine(app.InstallDir, app.LocalLauncher));
        }

        /// <summary>
        /// Gives the hash as lowercase hex with no dashes, which is the form written after
        /// "sha256=" in the remote .version files.
        /// </summary>
        static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }
    }
}
