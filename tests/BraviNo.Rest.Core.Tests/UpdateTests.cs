/*
 * Drives UpdateManager against a LocalServer that serves the update feed from the served
 * dictionary, after the global UpdatesUrl setting is pointed at it. One test expects the manager
 * to report the latest version without making any request. The other test publishes release 9 with
 * a three-file manifest holding MD5 hashes and stages releases 8 and 7 locally as the chain
 * release 9 requires. It downloads and verifies release 9, then installs into a temporary program
 * folder by redirecting the AppContext base directory. That install first fails and is restored
 * from backup, then succeeds and also applies 8 and 7.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Constants;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Updater;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own server, and so its own served content.
        /// </summary>
        readonly LocalServer server = new LocalServer();
        readonly Dictionary<string, string> served = new Dictionary<string, string>();

        public UpdateTests()
        {
            // The reply is chosen by exact request target; any path not in served gets a 404 with
            // an empty body.
            server.Respond = r => served.TryGetValue(r.Target, out var body) ? (200, body, new string[0]) : (404, "", new string[0]);
            // The URL ends in a slash, and every served key below starts with /Updates/.
            SettingsCop.upsertReqSetting("UpdatesUrl", server.Url("/Updates/").AbsoluteUri, AppConstants.AppliesToGlobal);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Uppercase hex without dashes, for example "AB01…", hashed from the UTF-8 bytes of the
        /// text.
        /// </summary>
        static string Md5(string text) => BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");

        [Fact]
        public void LiteLicenseIsToldItHasTheLatestVersion()
        {
            Assert.Equal(Tuple.Create(false, "You have the latest version for your license type"), new UpdateManager().IsUpdateAvailableForDownload());
            // The answer comes without any request reaching the update server.
            Assert.Empty(server.Requests);
        }

        [Fact]
        public void ReleaseIsDownloadedCheckedInstalledAndRestored()
        {
            // The unique location keeps this run's download and staged folders apart from those of
            // any other run.
            var location = Wait.Unique("v9-");
            var files = new[] { ("tool.dll", ".", "new tool"), ("extra.txt", "plugins", "extra"), ("notes.txt", ".", "notes") };
            served["/Updates/Release.xml"] = $"<Release><CurrentReleaseVersion>9.0.0.0</CurrentReleaseVersion><ReleaseDate>2026-12-01T00:00:00</ReleaseDate><ReleaseLocation>{location}</ReleaseLocation><RequiresRelease>8.0.0.0</RequiresRelease><ReleaseName>Nine</ReleaseName></Release>";
            // Each entry holds the MD5 of the file's content and a relative install path: "." for
            // the program folder, "plugins" for a subfolder.
            served[$"/Updates/{location}/ReleaseManifest.xml"] = "<ReleaseManifest><ReleaseFiles>" + string.Concat(files.Select(f =>
                $"<ReleaseFile><FileName>{f.Item1}</FileName><Version>9.0.0.0</Version><MD5Hash>{Md5(f.Item3)}</MD5Hash><IsNew>false</IsNew><InstallPath><Path>{f.Item2}</Path><IsRelative>true</IsRelative></InstallPath></ReleaseFile>")) + "</ReleaseFiles></ReleaseManifest>";
            // Each file is served under the release location with the content its hash was made
            // from.
            foreach (var f in files) served[$"/Updates/{location}/{f.Item1}"] = f.Item3;

            var download = new UpdateManager();
            // Release 9 requires 8, which requires 7; both wait in the updates folder.
            foreach (var (version, requires) in new[] { ("8.0.0.0", "7.0.0.0"), ("7.0.0.0", "") })
            {
                // The folder name is location plus version, the same value written as
                // ReleaseLocation in that version's Release file.
                var dir = Path.Combine(download.UpdatesLocalFolder, location + version);
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "v" + version + ".txt"), version);
                File.WriteAllText(Path.Combine(dir, "ReleaseManifest.xml"), $"<ReleaseManifest><ReleaseFiles><ReleaseFile><FileName>v{version}.txt</FileName><InstallPath><Path>.</Path></InstallPath></ReleaseFile></ReleaseFiles></ReleaseManifest>");
                // Release 7 has an empty RequiresRelease, which ends the chain.
                File.WriteAllText(Path.Combine(download.UpdatesLocalFolder, $"Release.{version}.xml"), $"<Release><CurrentReleaseVersion>{version}</CurrentReleaseVersion><ReleaseLocation>{location + version}</ReleaseLocation><RequiresRelease>{requires}</RequiresRelease></Release>");
            }
            // SetupForDownload runs before DownloadThisRelease; the progress callback is ignored.
            download.SetupForDownload();
            download.DownloadThisRelease(s => { });
            var notes = Path.Combine(download.NewReleaseLocalFolder, "notes.txt");
            Assert.Equal("new tool", File.ReadAllText(Path.Combine(download.NewReleaseLocalFolder, "tool.dll")));
            // The hash check accepts the lowercase MD5 of the file's content and rejects a wrong
            // hash.
            Assert.True(Utils.isAssemblyValid(notes, Md5("notes").ToLowerInvariant()));
            Assert.False(Utils.isAssemblyValid(notes, Md5("other")));

            var program = Path.Combine(Path.GetTempPath(), Wait.Unique("program"));
            Directory.CreateDirectory(program);
            File.WriteAllText(Path.Combine(program, "tool.dll"), "old tool");
            // The install writes under the AppContext base directory, so this points it at the
            // temporary program folder; the old value is restored in finally.
            var baseDir = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", program + Path.DirectorySeparatorChar);
            try
            {
                // An install that fails half way leaves the backup to restore.
                File.Move(notes, notes + ".away");
                // With notes.txt gone from the download folder, the install throws after tool.dll
                // has already been overwritten, as the next asserts show.
                var failing = new UpdateManager();
                failing.BackupCurrentFiles(s => { });
                Assert.True(failing.IsBackupCreated);
                Assert.ThrowsAny<IOException>(() => failing.InstallThisRelease(s => { }));
                Assert.Equal("new tool", File.ReadAllText(Path.Combine(program, "tool.dll")));
                // RestoreBackupFiles reports success and brings the old tool.dll back.
                Assert.True(failing.RestoreBackupFiles(s => { }));
                Assert.Equal("old tool", File.ReadAllText(Path.Combine(program, "tool.dll")));

                // Puts notes.txt back so the second install can run to the end.
                File.Move(notes + ".away", notes);
                var install = new UpdateManager();
                install.BackupCurrentFiles(s => { });
                install.InstallThisRelease(s => { });
                Assert.Equal("new tool", File.ReadAllText(Path.Combine(program, "tool.dll")));
                // A successful install keeps the replaced file next to the new one with a .bak
                // suffix.
                Assert.Equal("old tool", File.ReadAllText(Path.Combine(program, "tool.dll.bak")));
                Assert.Equal("extra", File.ReadAllText(Path.Combine(program, "plugins", "extra.txt")));
                Assert.Equal("notes", File.ReadAllText(Path.Combine(program, "notes.txt")));
                // The staged prerequisites 8 and 7 are installed along with release 9.
                Assert.Equal(("8.0.0.0", "7.0.0.0"), (File.ReadAllText(Path.Combine(program, "v8.0.0.0.txt")), File.ReadAllText(Path.Combine(program, "v7.0.0.0.txt"))));
                // After install, the release 9 description is kept in the updates folder.
                Assert.True(File.Exists(Path.Combine(install.UpdatesLocalFolder, "Release.9.0.0.0.xml")));
            }
            finally
            {
                // Restores the base directory and removes the program folder, the download and the
                // staged 8 and 7 folders and files, even if an assert failed.
                AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDir);
                Utils.directoryDelete2(program, true);
                Utils.directoryDelete2(download.NewReleaseLocalFolder, true);
                foreach (var version in new[] { "8.0.0.0", "7.0.0.0" })
                {
                    Utils.directoryDelete2(Path.Combine(download.UpdatesLocalFolder, location + version), true);
                    File.Delete(Path.Combine(download.UpdatesLocalFolder, $"Release.{version}.xml"));
                }
            }
        }
    }
}
