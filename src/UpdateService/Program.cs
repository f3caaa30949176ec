/*
 * A Windows service that, when sent custom command 242, reads a JSON list of applications from
 * ProgramData and updates each one's launcher executable. For every entry, CheckApp compares a
 * local version record with a remote version text and downloads the new launcher beside the old
 * one as a .new file. It installs that file only if the remote text has a matching sha256= line,
 * then swaps the files by renaming; if a rename hits an IOException, it kills the running launcher
 * and bundled java processes and retries. After a swap it stores the remote text as the new local
 * record, optionally starts a scheduled task and deletes .old backups, logging every step to the
 * Windows event log under the service name. Running with --debug does one config reset and update
 * pass in a console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace IxriTo
{
    static class Program
    {
        /// <summary>
        /// With --debug as the first argument, the service class is driven from the console through
        /// DebugRun. Any other invocation hands the instance to the Service Control Manager, which
        /// then calls OnStart, OnStop and OnCustomCommand.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--debug")
            {
                new UpdateService().DebugRun();
                return;
            }
            ServiceBase.Run(new ServiceBase[] { new UpdateService() });
        }
    }

    public class UpdateService : ServiceBase
    {
        /// <summary>
        /// Location of the app list; it falls back to C:\ProgramData when the ProgramData variable
        /// is unset. OnStart and DebugRun create its folder before any write.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramData") ?? "C:\\ProgramData", "PelmenexUpdater", "apps.json");

        public UpdateService()
        {
            // The service name is also the event log source passed to every WriteEntry call in
            // this class.
            ServiceName = "IxriTo";
        }

        /// <summary>
        /// Only prepares the config; no update runs at start. An existing apps.json is left
        /// untouched, and failures are logged rather than rethrown, so the service still reports as
        /// started.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));

                if (!File.Exists(ConfigPath))
                {
                    WriteDefaultConfig();
                }

                EventLog.WriteEntry(ServiceName, "Servis başlatıldı. Güncelleme tetiklemek için custom command (ör: 242) bekleniyor.", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ServiceName, "OnStart hatası: " + ex, EventLogEntryType.Error);
            }
        }

        protected override void OnStop()
        {
            EventLog.WriteEntry(ServiceName, "Servis durduruldu.", EventLogEntryType.Information);
        }

        /// <summary>
        /// Windows delivers custom control codes (128 to 255, for example from sc control) here.
        /// Only 242 triggers an update pass over all configured apps, and other codes do nothing.
        /// The call blocks until CheckAllApps returns, and any exception that escapes is logged.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);

            try
            {
                if (command == 242)
                {
                    EventLog.WriteEntry(ServiceName, "CustomCommand 242 alındı. Uygulamalar güncelleniyor...", EventLogEntryType.Information);
                    CheckAllApps();
                    EventLog.WriteEntry(ServiceName, "CustomCommand 242 işlemi tamamlandı.", EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ServiceName, "OnCustomCommand hatası: " + ex, EventLogEntryType.Error);
            }
        }

        private void WriteDefaultConfig()
        {
            // The default entry has no ScheduledTaskName, so with this config the relaunch step
            // only logs that it was skipped. Backslashes are doubled because the text is JSON
            // inside a verbatim string.
            const string defaultCfg = @"
[
  {
    ""Name"": ""PelmenexSigner"",
    ""InstallDir"": ""C:\\Program Files\\PelmenexSigner"",
    ""LocalLauncher"": ""PelmenexSignerLauncher.exe"",
    ""RemoteLauncher"": ""https://downloads.example/signer/PelmenexSignerLauncher.exe"",
    ""VersionFile"": ""C:\\ProgramData\\PelmenexUpdater\\version.txt"",
    ""RemoteVersion"": ""https://downloads.example/signer/PelmenexSigner.version""
  }
]";
            // Overwrites any existing file; OnStart calls this only when the file is missing,
            // while DebugRun calls it every time.
            File.WriteAllText(ConfigPath, defaultCfg);
        }

        /// <summary>
        /// Rereads apps.json on every call, so edits take effect on the next 242 command without a
        /// restart. Apps are processed one after another, and CheckApp catches its own errors, so
        /// one failing app does not stop later ones. A JSON parse error, however, aborts the whole
        /// pass into the catch below.
        /// </summary>
        private void CheckAllApps()
        {
            try
            {
                if (!File.Exists(ConfigPath))
                {
                    EventLog.WriteEntry(
                        ServiceName,
                        "Config dosyası bulunamadı: " + ConfigPath,
                        EventLogEntryType.Warning
                    );
                    return;
                }

                var json = File.ReadAllText(ConfigPath);
                // A null result, such as a file holding just the JSON literal null, is treated
                // like an empty array: nothing to update.
                var apps = JsonConvert.DeserializeObject<List<AppConfig>>(json);

                if (apps == null || apps.Count == 0)
                {
                    EventLog.WriteEntry(
                        ServiceName,
                        "Config içinde güncellenecek uygulama bulunamadı.",
                        EventLogEntryType.Information
                    );
                    return;
                }

                foreach (var a in apps)
                {
                    CheckApp(a);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ServiceName, "Config load/update error: " + ex, EventLogEntryType.Error);
            }
        }

        // Accepts either plain "2.3.1" or a small ini/KV .version file with
        // lines like "version=2.3.1" / "sha256=abc...".
        private string ExtractVersion(string iniText)
        {
            // The first version= line wins; the key match is case-insensitive and the value is
            // trimmed. For example, "sha256=ab\nversion= 2.3.1\r" yields "2.3.1", because Trim
            // also removes the \r left by Windows line endings.
            foreach (var line in iniText.Split('\n'))
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("version=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring("version=".Length).Trim();
                }
            }

            // Legacy fall-back: treat entire content as a plain version number
            var whole = iniText.Trim();
            // The whole-text fallback accepts only dotted digits such as "2.3.1". Anything else,
            // including empty text, yields "0", which CompareVersions ranks below any version with
            // a nonzero part.
            if (Regex.IsMatch(whole, @"^\d+(\.\d+)*$"))
            {
                return whole;
            }
            return "0";
        }

        /// <summary>
        /// Returns the lowercased value of the first sha256= line, or an empty string when there is
        /// none; CheckApp treats empty as a reason to abort the update.
        /// </summary>
        private string ExtractSha256(string iniText)
        {
            foreach (var line in iniText.Split('\n'))
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("sha256=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring("sha256=".Length).Trim().ToLowerInvariant();
                }
            }
            return "";
        }

        /// <summary>
        /// Streams the file through SHA-256 and renders the 32-byte digest as 64 lowercase hex
        /// characters, the same form ExtractSha256 returns.
        /// </summary>
        private string ComputeSha256(string filePath)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                var hash = sha.ComputeHash(stream);
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Frees the launcher file so it can be renamed. It first kills every process named after
        /// the launcher file without its extension, from any path, then java and javaw processes
        /// whose executable lies under installDir. Errors are logged as warnings and never
        /// propagate back to CheckApp.
        /// </summary>
        private void KillLauncherIfRunning(string launcherFileName, string installDir)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(launcherFileName)) return;

                var stubName = Path.GetFileNameWithoutExtension(launcherFileName);
                if (!string.IsNullOrWhiteSpace(stubName))
                {
                    TerminateProcessesByName(stubName, null, "stub");
                }

                if (!string.IsNullOrWhiteSpace(installDir))
                {
                    TerminateProcessesByName("javaw", installDir, "bundled-jvm");
                    TerminateProcessesByName("java",  installDir, "bundled-jvm-console");
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ServiceName, "KillLauncherIfRunning outer error: " + ex.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// With a null or blank installDirFilter, every process of that name is killed. Otherwise
        /// only processes whose main module path starts with the filter (case-insensitive) are
        /// killed, and processes whose module path cannot be read are skipped rather than killed.
        /// </summary>
        private void TerminateProcessesByName(string procName, string installDirFilter, string label)
        {
            Process[] procs;
            try { procs = Process.GetProcessesByName(procName); } catch { return; }

            foreach (var p in procs)
            {
                // pid stays 0 in the log messages if the failure happens before Id is read.
                int pid = 0;
                try
                {
                    if (p.HasExited) continue;
                    pid = p.Id;

                    if (!string.IsNullOrWhiteSpace(installDirFilter))
                    {
                        string modulePath = null;
                        try { modulePath = p.MainModule.FileName; }
                        catch (Exception ex)
                        {
                            EventLog.WriteEntry(ServiceName,
                                "Cannot read MainModule for " + procName + " PID " + pid + " (" + ex.Message + "); skipping.",
                                EventLogEntryType.Information);
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(modulePath) ||
                            !modulePath.StartsWith(installDirFilter, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }

                    p.Kill();
                    // Waits at most 3 s, so one process that is slow to exit cannot hold up the
                    // update pass indefinitely.
                    p.WaitForExit(3000);
                    EventLog.WriteEntry(ServiceName,
                        "Killed " + label + " " + procName + ".exe (PID " + pid + ") to free launcher handle.",
                        EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry(ServiceName,
                        "Kill attempt failed for " + procName + " PID " + pid + ": " + ex.Message, EventLogEntryType.Warning);
                }
                finally
                {
                    // The finally block also runs on the continue statements above, so skipped
                    // processes release their handles too.
                    try { p.Dispose(); } catch { }
                }
            }
        }

        /// <summary>
        /// The launcher is started by the Task Scheduler under that task's own settings, not as a
        /// child of this service. A blank name only logs that the relaunch was skipped.
        /// </summary>
        private void TryRelaunchViaScheduledTask(string taskName)
        {
            if (string.IsNullOrWhiteSpace(taskName))
            {
                EventLog.WriteEntry(ServiceName, "No ScheduledTaskName configured; relaunch skipped.", EventLogEntryType.Information);
                return;
            }
            try
            {
                // Double quotes are stripped so the name stays a single quoted argument; for
                // example, the name My"Task becomes /Run /TN "MyTask".
                var psi = new ProcessStartInfo
                {
                    FileName = "schtasks.exe",
                    Arguments = "/Run /TN \"" + taskName.Replace("\"", "") + "\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var p = Process.Start(psi))
                {
                    if (p == null)
                    {
                        EventLog.WriteEntry(ServiceName, "schtasks /Run process handle is null for task: " + taskName, EventLogEntryType.Warning);
                        return;
                    }
                    // Caps the wait at 5 s; on timeout, schtasks is killed and a warning is
                    // logged. A nonzero exit code is only recorded in the log message, not treated
                    // as a failure.
                    if (!p.WaitForExit(5000))
                    {
                        try { p.Kill(); } catch { }
                        EventLog.WriteEntry(ServiceName, "schtasks /Run timed out (>5s) for task: " + taskName, EventLogEntryType.Warning);
                        return;
                    }
                    EventLog.WriteEntry(ServiceName, "Relaunched via schtasks /Run \"" + taskName + "\" (exit=" + p.ExitCode + ").", EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ServiceName, "schtasks /Run failed for \"" + taskName + "\": " + ex.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Deletes files in installDir that match "&lt;launcher&gt;.*.old", the backup naming used
        /// by CheckApp. Failures on single files, such as locked ones, are ignored silently.
        /// </summary>
        private void CleanupOldBackups(string installDir, string localLauncher)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(installDir) || !Directory.Exists(installDir)) return;
                var pattern = localLauncher + ".*.old";
                foreach (var f in Directory.GetFiles(installDir, pattern))
                {
                    try { File.Delete(f); } catch { }
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ServiceName, "CleanupOldBackups hata: " + ex, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Compares numerically, part by part, and returns 1, -1 or 0, with missing parts counted
        /// as 0. For example, "2.10" vs "2.9" gives 2 = 2, then 10 &gt; 9, so 1, and "1.0" vs "1"
        /// gives 0. A non-numeric or empty part makes int.Parse throw a FormatException, which ends
        /// in CheckApp's outer catch.
        /// </summary>
        private int CompareVersions(string v1, string v2)
        {
            string[] parts1 = v1.Split('.');
            string[] parts2 = v2.Split('.');
            int len = Math.Max(parts1.Length, parts2.Length);

            for (int i = 0; i < len; i++)
            {
                int n1 = i < parts1.Length ? int.Parse(parts1[i]) : 0;
                int n2 = i < parts2.Length ? int.Parse(parts2[i]) : 0;

                if (n1 > n2) return 1;
                if (n1 < n2) return -1;
            }
            return 0;
        }

        /// <summary>
        /// Null or blank paths are returned unchanged, and %VAR% references to unknown variables
        /// are left as literal text.
        /// </summary>
        private string ResolvePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return path;

            // ör: %USERPROFILE%\Desktop\PelmenexSigner -> C:\Users\xxx\Desktop\PelmenexSigner
            return Environment.ExpandEnvironmentVariables(path);
        }

        /// <summary>
        /// Runs the update for one app: resolve paths, read the local and remote versions, stop
        /// unless the remote one is newer, download and hash-check a staged copy, swap it in,
        /// record the version, relaunch and clean up. Every early exit before the swap leaves the
        /// installed launcher untouched. The resolved paths are written back into the AppConfig
        /// object itself.
        /// </summary>
        private void CheckApp(AppConfig app)
        {
            try
            {
                if (app == null) return;
                app.InstallDir = ResolvePath(app.InstallDir);
                app.VersionFile = ResolvePath(app.VersionFile);

                if (!Directory.Exists(app.InstallDir))
                {
                    EventLog.WriteEntry(
                        ServiceName,
                        "InstallDir not found: " + app.InstallDir,
                        EventLogEntryType.Warning
                    );
                    return;
                }

                string versionFile = app.VersionFile;
                string versionDir = Path.GetDirectoryName(versionFile);
                // The version file may live outside InstallDir (the default puts it under
                // ProgramData), so its folder is created when needed.
                if (!Directory.Exists(versionDir)) Directory.CreateDirectory(versionDir);

                // Lokal sürumu oku (plain text or small ini)
                string currentVersion = "0";
                // A missing local file leaves currentVersion at "0".
                if (File.Exists(versionFile))
                {
                    var currentRaw = File.ReadAllText(versionFile).Trim();
                    currentVersion = ExtractVersion(currentRaw);
                }

                // Uzak sürumu oku (may be plain text or small ini including sha256=)
                string remoteVersion = "";
                string remoteMeta = "";
                try
                {
                    // The remote text is kept whole in remoteMeta because both the sha256 line and
                    // the final local record come from it. Any download failure ends this app's
                    // check with no changes.
                    remoteMeta = DownloadString(app.RemoteVersion).Trim();
                    remoteVersion = ExtractVersion(remoteMeta);
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry(ServiceName, $"RemoteVersion read failed: {ex}", EventLogEntryType.Warning);
                    return;
                }

                // First run: with no local record, the remote version is simply recorded as
                // current and nothing is downloaded. Only a later, higher remote version then
                // triggers an update.
                if (!File.Exists(versionFile))
                {
                    File.WriteAllText(versionFile, "version=" + remoteVersion + Environment.NewLine);
                    EventLog.WriteEntry(ServiceName, "Version file missing, created with version " + remoteVersion, EventLogEntryType.Information);
                    return;
                }

                // Equal or older remote versions stop here. For example, remote "2.3" vs local
                // "2.3.1" compares 2 = 2, 3 = 3, then 0 < 1, giving -1, so no update runs.
                if (CompareVersions(remoteVersion, currentVersion) <= 0) return;

                EventLog.WriteEntry(ServiceName, "Update required: local=" + currentVersion + ", remote=" + remoteVersion, EventLogEntryType.Information);

                // ------------------------------------------------------------
                // A) Stage the new binary alongside the current one.
                //    * $path.new       = freshly downloaded file
                //    * $path.<stamp>.old = previous file, kept for rollback
                // ------------------------------------------------------------
                string localPath = Path.Combine(app.InstallDir, app.LocalLauncher);
                string newPath   = localPath + ".new";
                // The timestamp is taken once, in UTC, so the fallback below retries into the same
                // backup name.
                string oldPath   = localPath + "." + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".old";

                // Removes a .new file left by an earlier interrupted or aborted run before
                // downloading again.
                if (File.Exists(newPath))
                {
                    try { File.Delete(newPath); } catch { }
                }

                // A download failure throws to the outer catch, and any partial .new file is
                // deleted at the start of the next update attempt.
                DownloadFile(app.RemoteLauncher, newPath);

                // ------------------------------------------------------------
                // B) SHA-256 verification; the update is aborted when the
                //    .version file does not carry a sha256= line.
                // ------------------------------------------------------------
                string expectedSha = ExtractSha256(remoteMeta);
                if (!string.IsNullOrWhiteSpace(expectedSha))
                {
                    string actualSha = ComputeSha256(newPath);
                    if (!string.Equals(expectedSha, actualSha, StringComparison.OrdinalIgnoreCase))
                    {
                        EventLog.WriteEntry(ServiceName,
                            "SHA-256 mismatch for " + app.Name + ". expected=" + expectedSha + " actual=" + actualSha + ". Abort update, bozuk/sahte binary silindi.",
                            EventLogEntryType.Error);
                        try { File.Delete(newPath); } catch { }
                        return;
                    }
                    EventLog.WriteEntry(ServiceName, "SHA-256 verified for " + app.Name + ".", EventLogEntryType.Information);
                }
                else
                {
                    EventLog.WriteEntry(ServiceName,
                        "No sha256 line in remote .version for " + app.Name + ". Abort update, doğrulanamayan binary silindi.",
                        EventLogEntryType.Error);
                    try { File.Delete(newPath); } catch { }
                    return;
                }

                // ------------------------------------------------------------
                // C) Swap:
                //      1) Rename the current launcher to a timestamped backup.
                //      2) Move the staged newPath onto $localPath.
                //    If either step fails with an IOException (e.g. because the
                //    launcher is currently running), release the handle by
                //    killing the launcher and retry step 1/2.
                // ------------------------------------------------------------
                bool swapped = false;
                // swapped marks success on the first try and swappedWithKill success on the
                // fallback; at most one of them becomes true.
                bool swappedWithKill = false;

                try
                {
                    // On a fresh install with no current launcher, no backup is made.
                    if (File.Exists(localPath))
                    {
                        File.Move(localPath, oldPath);
                    }
                    File.Move(newPath, localPath);
                    swapped = true;
                }
                catch (IOException atomicSwapException)
                {
                    EventLog.WriteEntry(ServiceName,
                        "Atomic swap (deferred apply) failed for " + app.Name + ": " + atomicSwapException.Message + ". Falling back to kill+swap+relaunch.",
                        EventLogEntryType.Warning);

                    KillLauncherIfRunning(app.LocalLauncher, app.InstallDir);
                    Thread.Sleep(500);  // give Windows a moment to drop the file handle

                    try
                    {
                        // Covers both failure points. If the first move failed, localPath still
                        // exists and oldPath does not, so the backup is retried. If only the
                        // second move failed, the backup already exists and is not overwritten.
                        if (File.Exists(localPath) && !File.Exists(oldPath))
                        {
                            File.Move(localPath, oldPath);
                        }
                        // If the .new file is gone, the previous launcher is moved back into place
                        // before the throw, so the app is not left without its launcher.
                        if (File.Exists(newPath))
                        {
                            File.Move(newPath, localPath);
                            swappedWithKill = true;
                        }
                        else
                        {
                            // Rollback to previous only if .new is gone entirely
                            if (File.Exists(oldPath) && !File.Exists(localPath))
                            {
                                File.Move(oldPath, localPath);
                            }
                            throw new IOException(".new file missing after kill; cannot complete swap");
                        }
                    }
                    catch (Exception swapException)
                    {
                        EventLog.WriteEntry(ServiceName,
                            "Fallback swap failed for " + app.Name + ": " + swapException.Message + ". Rolling back if possible and aborting this cycle; will retry on next trigger.",
                            EventLogEntryType.Error);
                        try
                        {
                            // Restores the backup only when nothing is at localPath, so a
                            // half-done swap is rolled back while an intact launcher is never
                            // replaced. The .new file is then deleted, and the next 242 command
                            // downloads it again.
                            if (File.Exists(oldPath) && !File.Exists(localPath))
                            {
                                File.Move(oldPath, localPath);
                            }
                        }
                        catch { }
                        try { if (File.Exists(newPath)) File.Delete(newPath); } catch { }
                        return;
                    }
                }

                // D) Write the new version record
                File.WriteAllText(versionFile, remoteMeta);

                // One of the two flags is always set here, because every failed swap path returned
                // before the version record above was written.
                if (swapped)         EventLog.WriteEntry(ServiceName, "Update completed to " + remoteVersion + " (atomic swap).", EventLogEntryType.Information);
                else if (swappedWithKill) EventLog.WriteEntry(ServiceName, "Update completed to " + remoteVersion + " (kill+swap fallback).", EventLogEntryType.Information);

                // E) Relaunch via scheduled task so the new launcher starts
                TryRelaunchViaScheduledTask(app.ScheduledTaskName);

                // F) Opportunistic cleanup of older backups matching the pattern
                CleanupOldBackups(app.InstallDir, app.LocalLauncher);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(ServiceName, $"CheckApp error: {ex}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Creates a new WebClient for each call; network and HTTP errors propagate to the caller
        /// as exceptions.
        /// </summary>
        private string DownloadString(string url)
        {
            using (WebClient wc = new WebClient())
            {
                return wc.DownloadString(url);
            }
        }

        /// <summary>
        /// Writes straight to dest, which CheckApp has already cleared of any earlier staged file.
        /// </summary>
        private void DownloadFile(string url, string dest)
        {
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(url, dest);
            }
        }

        /// <summary>
        /// Deserialized from the apps.json entries, whose keys match these property names.
        /// InstallDir and VersionFile may contain %VAR% references that ResolvePath expands, and
        /// ScheduledTaskName is optional.
        /// </summary>
        public class AppConfig
        {
            public string Name { get; set; }
            public string InstallDir { get; set; }
            public string LocalLauncher { get; set; }
            public string RemoteLauncher { get; set; }
            public string VersionFile { get; set; }
            public string RemoteVersion { get; set; }
            public string ScheduledTaskName { get; set; }
        }

        /// <summary>
        /// Console entry point: it overwrites apps.json with the default config, runs one update
        /// pass, then waits for Enter so the console stays open. Event log entries are written just
        /// as they are in the service.
        /// </summary>
        public void DebugRun()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            WriteDefaultConfig();
            CheckAllApps();
            Console.WriteLine("Updater çalıştı. Çıkmak için Enter.");
            Console.ReadLine();
        }
    }
}
