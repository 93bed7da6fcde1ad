/*
 * Checks an update server for a newer release, downloads and validates its files, backs up the
 * program folder and installs the release. Release and ReleaseManifest, with ReleaseFile and
 * InstallPath, are the shapes deserialized from the release descriptor XML and from
 * ReleaseManifest.xml. UpdateManager keeps every URL and local path in fields that each step
 * reads. SetupForDownload must run before GetReleaseNotes or DownloadThisRelease, since it creates
 * the web client and derives the server folder. Installation requires a successful
 * BackupCurrentFiles first and installs any required earlier release before the target's own
 * files. EnsureWithin keeps every combined path inside its intended base folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Licensing;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Licensing;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.Constants;

namespace BraviNo.Rest.Updater {
    /// <summary>
    /// CurrentReleaseVersion is parsed with System.Version. ReleaseLocation names the release's
    /// folder both on the server and under the local updates folder. RequiresRelease, when set, is
    /// a version that is installed first.
    /// </summary>
    public class Release {
        public Release() {
        }

        public string CurrentReleaseVersion { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string ReleaseLocation { get; set; }
        public string RequiresRelease { get; set; }
        public string ReleaseName { get; set; }
    }

    /// <summary>
    /// Lists the files of one release, read from the ReleaseManifest.xml inside the release folder.
    /// </summary>
    public class ReleaseManifest {
        public ReleaseManifest() {
            ReleaseFiles = new List<ReleaseFile>();
        }

        public List<ReleaseFile> ReleaseFiles { get; set; }
    }

    /// <summary>
    /// MD5Hash is passed to Utils.isAssemblyValid to check the downloaded copy. InstallPath gives
    /// the target folder under the program folder.
    /// </summary>
    public class ReleaseFile {
        public ReleaseFile() {
        }

        public string      FileName    { get; set; }
        public string      Version     { get; set; }
        public string      MD5Hash     { get; set; }
        public bool        IsNew       { get; set; }
        public InstallPath InstallPath { get; set; }
    }

    /// <summary>
    /// A Path of "." means the program folder itself. Any other Path is combined under it and must
    /// stay inside it.
    /// </summary>
    public class InstallPath {
        public InstallPath() {
        }

        public string Path { get; set; }
        public bool   IsRelative { get; set; }
    }

    internal class UpdateManager {
        // The "UpdatesUrl" global setting names another update server.
        private string _updatesUrlBasePath    = SettingsCop.getSetting("UpdatesUrl", AppConstants.AppliesToGlobal)?.ItemValue ?? "https://updates.example/wcf/Data/Sites/1/BraviNoRest/Updates/";
        private string _releaseNotesUrl       = "";
        private string _releaseXmlUrl         = "";
        private string _releaseXmlFileName    = "Release.xml";
        /// <summary>
        /// The running program's version, which every release version is compared against.
        /// </summary>
        private string _currentAssemblyVersion = Utils.currentAssemblyVersion;
        /// <summary>
        /// Downloads and backups live under the machine-wide application data folder, so all users
        /// share them.
        /// </summary>
        private string _updatesLocalFolder     = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZenriFen/Updates");
        private string _backupBaseLocalFolder  = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZenriFen/Backup");
        private string _newReleaseServerFolder = "";
        private string _newReleaseServerManifestXml = "";
        
        /// <summary>
        /// The fields below are filled by the constructors, SetupForDownload and the NewRelease
        /// getter, and are then read by later steps.
        /// </summary>
        private string _localReleaseManifestXml     = "";
        private string _localReleaseXml             = "";
        private string _versionToProcess            = "";
        private string _backUpDir                   = "";
        private string _newReleaseLocalFolder       = "";

        /// <summary>
        /// Set only by BackupCurrentFiles. InstallFiles refuses to run while it is false.
        /// </summary>
        private bool           _backupCreated    = false;
        /// <summary>
        /// Created in SetupWebClient and disposed when DownloadThisRelease finishes.
        /// </summary>
        private WebClient      _client;
        private ReleaseManifest _newReleaseManifest;
        private Release         _newRelease;

        public bool IsBackupCreated {
            get { return _backupCreated; }
        }

        public string UpdatesLocalFolder {
            get { return _updatesLocalFolder; }
        }

        public string BackUpDir {
            get { return _backUpDir; }
        }

        public string NewReleaseLocalFolder {
            get { return _newReleaseLocalFolder; }
        }

        /// <summary>
        /// Loaded from _localReleaseManifestXml on first read and cached afterwards.
        /// DownloadThisRelease assigns it directly after fetching the manifest. A missing file
        /// makes XmlDocument.Load throw.
        /// </summary>
        public ReleaseManifest NewReleaseManifest {
            get {
                if (_newReleaseManifest == null) {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(_localReleaseManifestXml);
                    _newReleaseManifest = Utils.deserialize<ReleaseManifest>(xdoc.OuterXml);
                }
                return _newReleaseManifest;
            }
        }

        /// <summary>
        /// On first read, loads the local release descriptor and redirects _versionToProcess, the
        /// local release folder and the manifest path to what it names. An empty file leaves the
        /// result null. A missing file throws from FileInfo.Length.
        /// </summary>
        public Release NewRelease {
            get {
                if (_newRelease == null) {
                    XmlDocument xdoc = new XmlDocument();
                    FileInfo fi = new FileInfo(_localReleaseXml);
                    if (fi.Length > 0) {
                        xdoc.Load(_localReleaseXml);
                        _newRelease             = Utils.deserialize<Release>(xdoc.OuterXml);
                        _versionToProcess       = _newRelease.CurrentReleaseVersion;
                        _newReleaseLocalFolder  = EnsureWithin(_updatesLocalFolder, Path.Combine(_updatesLocalFolder, _newRelease.ReleaseLocation));
                        _localReleaseManifestXml = Path.Combine(_newReleaseLocalFolder, "ReleaseManifest.xml");
                    }
                }
                return _newRelease;
            }
        }

        /// <summary>
        /// Runs the default constructor first, then swaps in versioned names. For example, "2.1.0"
        /// gives Release.2.1.0.xml on the server and locally, and a local folder "v2.1.0". That
        /// folder is replaced by ReleaseLocation once NewRelease loads the descriptor.
        /// </summary>
        public UpdateManager(string versionToProcess):this() {
            _versionToProcess       = versionToProcess;
            _releaseXmlFileName     = string.Format("Release.{0}.xml", versionToProcess);
            _releaseXmlUrl          = _updatesUrlBasePath + _releaseXmlFileName;
            _localReleaseXml        = Path.Combine(_updatesLocalFolder, _releaseXmlFileName);
            _newReleaseLocalFolder  = Path.Combine(_updatesLocalFolder, "v" + versionToProcess);
            _localReleaseManifestXml = Path.Combine(_newReleaseLocalFolder, "ReleaseManifest.xml");
        }

        /// <summary>
        /// Uses the plain Release.xml name and creates the local updates folder if it is missing.
        /// </summary>
        public UpdateManager() {
            _releaseXmlUrl   = _updatesUrlBasePath + _releaseXmlFileName;
            _localReleaseXml = Path.Combine(_updatesLocalFolder, _releaseXmlFileName);
            if (!Directory.Exists(_updatesLocalFolder)) {
                Utils.createDir(_updatesLocalFolder);
            }
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined. It points at the beta URL
        /// and folders. Paths already derived from the old values are not recomputed.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void SetupDownloadPathForDebug() {
            _updatesUrlBasePath       = "https://updates.example/wcf/Data/Sites/1/BraviNoRest/UpdatesBeta/";
            _updatesLocalFolder     = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZenriFen/UpdatesBeta");
            _backupBaseLocalFolder  = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZenriFen/BackupBeta");
        }

        /// <summary>
        /// Auto-detection uses the system proxy. Otherwise the configured URL is used, with
        /// bypassOnLocal set to true. Credentials are either the default ones or the configured
        /// account's name, password and domain.
        /// </summary>
        private IWebProxy CreateProxy(Core.Config.ClientConfig cfg) {
            IWebProxy proxy;
            if (cfg.ProxyConfig.AutoDetectProxy) {
                proxy = WebRequest.GetSystemWebProxy();
            }
            else {
                proxy = new WebProxy(cfg.ProxyConfig.Url, true);
            }
            if (cfg.ProxyConfig.UseDefaultCredentials) {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }
            else {
                proxy.Credentials = new NetworkCredential() {
                    UserName = cfg.ProxyConfig.UserAccount.Username
                  , Password = cfg.ProxyConfig.UserAccount.Password
                  , Domain = cfg.ProxyConfig.UserAccount.Domain
                };
            }
            return proxy;
        }

        /// <summary>
        /// Reads a fresh ClientConfig. The cache is bypassed so every check sees the server's
        /// current files. A proxy is attached only when it is enabled.
        /// </summary>
        private void SetupWebClient() {
            var cfg = new Core.Config.ClientConfig();
            _client = new WebClient();
            _client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
            if (cfg.EnableProxy) {
                IWebProxy proxy   = CreateProxy(cfg);
                _client.Proxy = proxy;
            }
            _client.UseDefaultCredentials   = true;
        }

        /// <summary>
        /// Fetches the release descriptor, adopts the server's version, and derives the server
        /// folder, release-notes URL, manifest URL and local folder from its ReleaseLocation.
        /// </summary>
        public void SetupForDownload() {
            this.SetupWebClient();

            _localReleaseXml = Path.Combine(_updatesLocalFolder, _releaseXmlFileName);
            // The old copy is removed first, so that a failed download leaves no earlier
            // descriptor to be parsed.
            if (File.Exists(_localReleaseXml)) {
                Utils.fileDeleteForced(_localReleaseXml);
            }
            // For example, "Release.xml (2.1.0)". With the default constructor _versionToProcess
            // is still empty, which gives "Release.xml ()".
            string fn = string.Format("{0} ({1})", Path.GetFileName(_localReleaseXml), _versionToProcess);
            this.DownloadWithWebClient(fn, this._releaseXmlUrl, this._localReleaseXml);

            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(_localReleaseXml);
            _newRelease = Utils.deserialize<Release>(xdoc.OuterXml);
            _versionToProcess = _newRelease.CurrentReleaseVersion;

            // For example, ReleaseLocation "v2.1" gives base + "v2.1/", with ReleaseNotes.txt and
            // ReleaseManifest.xml under it.
            _newReleaseServerFolder                 = _updatesUrlBasePath + _newRelease.ReleaseLocation + "/";
            this._releaseNotesUrl                   = this._newReleaseServerFolder + "ReleaseNotes.txt";
            this._newReleaseServerManifestXml       = _newReleaseServerFolder + "ReleaseManifest.xml";

            // Throws if ReleaseLocation climbs out of the updates folder, for example "../x".
            _newReleaseLocalFolder  = EnsureWithin(_updatesLocalFolder, Path.Combine(_updatesLocalFolder, _newRelease.ReleaseLocation));
            _localReleaseManifestXml = Path.Combine(_newReleaseLocalFolder, "ReleaseManifest.xml");
        }

        /// <summary>
        /// Deletes every subfolder and the files directly in the updates folder, but keeps the
        /// folder itself.
        /// </summary>
        public void CleanupDownloadDir() {
            if (Directory.Exists(_updatesLocalFolder)) {
                var dirs = Directory.GetDirectories(_updatesLocalFolder);
                foreach(var dir in dirs) {
                    Utils.fileDeleteAll(dir, true);
                    Utils.directoryDelete2(dir, true);
                }

                Utils.fileDeleteAll(_updatesLocalFolder, false);
            }
        }

        /// <summary>
        /// Without a license, or outside Full operation mode, the server is never contacted.
        /// Otherwise the local folder is cleared and the descriptor fetched. For example, server
        /// "2.1" against current "2.1.0" compares as -1, because an undefined build number ranks
        /// lower, so the result is "no updates". The descriptor is deleted whenever the release is
        /// not newer.
        /// </summary>
        public Tuple<bool, string> IsUpdateAvailableForDownload() {
            // Just to make sure we have a license
            IBraviNoLicense license = LicenseCop.verifyLicense();
            if (license.Mode != LicenseMode.None && license.OperationMode == ProductOperationMode.Full)  {
                this.CleanupDownloadDir();

                this.SetupForDownload();

                if (new Version(_newRelease.CurrentReleaseVersion).CompareTo(new Version(_currentAssemblyVersion)) == 1) {
                    return Tuple.Create(true, "Version " + _newRelease.CurrentReleaseVersion + " is available for download");
                }
                else {
                    Utils.fileDeleteForced(this._localReleaseXml);
                    if (new Version(_newRelease.CurrentReleaseVersion).CompareTo(new Version(_currentAssemblyVersion)) == 0) {
                        return Tuple.Create(false, "You have the latest version");
                    }
                    else {
                        return Tuple.Create(false, "There are no updates available for download");
                    }
                }

            }
            else {
                return Tuple.Create(false, "You have the latest version for your license type");
            }
        }

        /// <summary>
        /// Always reads the unversioned Release.xml. It reports true only when the release folder
        /// holds more than one file, so a folder holding just the manifest gives false.
        /// </summary>
        public bool IsThereReleaseToInstall() {
            string localReleaseXml = Path.Combine(_updatesLocalFolder, "Release.xml");
            if (File.Exists(localReleaseXml) && new FileInfo(localReleaseXml).Length > 0) {
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(localReleaseXml);
                Release release = Utils.deserialize<Release>(xdoc.OuterXml);

                string releaseLocalFolder = EnsureWithin(_updatesLocalFolder, Path.Combine(_updatesLocalFolder, release.ReleaseLocation));
                if (Directory.Exists(releaseLocalFolder) && Directory.GetFiles(releaseLocalFolder).Length > 1) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the whole program folder to Backup/ReleaseLocation before anything is
        /// overwritten. Reading NewRelease may load the descriptor from disk here. Any failure is
        /// logged and leaves IsBackupCreated false instead of throwing.
        /// </summary>
        public void BackupCurrentFiles(Action<string> log) {
            try {
                _newReleaseLocalFolder  = EnsureWithin(_updatesLocalFolder, Path.Combine(_updatesLocalFolder, this.NewRelease.ReleaseLocation));
                this._backUpDir         = EnsureWithin(_backupBaseLocalFolder, Path.Combine(_backupBaseLocalFolder,  this.NewRelease.ReleaseLocation));
                
                // Create directory & create immediately, so we backup first before we copy files over this one, in case something goes wrong.
                Utils.createDir(_backUpDir);
                
                Utils.copyDirectory2(Utils.exePath, _backUpDir);

                _backupCreated = true;
            }
            catch (Exception ex) {
                _backupCreated = false;
                log("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Needs the client and URL set by SetupForDownload.
        /// </summary>
        internal string GetReleaseNotes() {
            return this._client.DownloadString(this._releaseNotesUrl);
        }

        /// <summary>
        /// Empties and recreates the local release folder, then fetches the manifest and each
        /// listed file. Each file gets up to three validated attempts, and each attempt itself
        /// retries the download up to three times, so a file can be fetched up to nine times.
        /// </summary>
        internal void DownloadThisRelease(Action<string> log) {
            Utils.directoryDelete2(this._newReleaseLocalFolder, true);
            Utils.createDir(this._newReleaseLocalFolder);

            this.DownloadWithWebClient(Path.GetFileName(this._localReleaseManifestXml), this._newReleaseServerManifestXml, this._localReleaseManifestXml);
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(_localReleaseManifestXml);
            _newReleaseManifest = Utils.deserialize<ReleaseManifest>(xdoc.OuterXml);
            // cnt advances on every attempt, retries included, so the logged position also counts
            // repeated attempts.
            int cnt = 1;
            // The web client is released whether the files download or one of them fails.
            try {
                foreach(ReleaseFile r in _newReleaseManifest.ReleaseFiles) {
                    int count = 0;
                    bool isFileValid = false;
                    do {
                        count++;
                        string server = _newReleaseServerFolder + r.FileName;
                        string local  = EnsureWithin(this._newReleaseLocalFolder, Path.Combine(this._newReleaseLocalFolder, r.FileName));

                        log(string.Format("Downloading {0} out of {1} : {2}", cnt, _newReleaseManifest.ReleaseFiles.Count, r.FileName));
                        this.DownloadWithWebClient(string.Format("{0} ({1})", r.FileName, _versionToProcess), server, local);

                        log(string.Format("Validating {0}", r.FileName));
                        isFileValid = Utils.isAssemblyValid(local, r.MD5Hash);
                        if (!isFileValid) {
                            Utils.fileDeleteForced(local);
                            log(string.Format("Downloaded file \"{0}\" is invalid. Retrying...", r.FileName));
                            System.Threading.Thread.Sleep(100);
                        }
                        cnt++;

                    } while (!isFileValid && count < 3);

                    // After three invalid copies the whole download stops. Files already fetched
                    // stay in the folder.
                    if (!isFileValid) {
                        log(string.Format("Download failed. file \"{0}\" is invalid.", r.FileName));
                        throw new Exception(string.Format("Download failed. Retry exceeded. file \"{0}\" is invalid.", r.FileName));
                    }
                }
            }
            finally {
                this._client.Dispose();
            }
        }

        /// <summary>
        /// Resolves both paths to full form and compares them case-insensitively. The separator
        /// added to the root stops "C:\Updates2" from matching "C:\Updates". For example,
        /// "C:\U\..\X" under "C:\U" resolves to "C:\X" and throws. The original, unnormalized path
        /// is what gets returned.
        /// </summary>
        private static string EnsureWithin(string baseDir, string path) {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path);
            if (!string.Equals(full, root, StringComparison.OrdinalIgnoreCase) && !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidOperationException(string.Format("Path \"{0}\" is outside of \"{1}\"", path, baseDir));
            }
            return path;
        }

        /// <summary>
        /// Makes three attempts, each starting with a 3-second wait, including the first. Any
        /// exception, an empty file included, is retried until the third attempt, which rethrows.
        /// </summary>
        private void DownloadWithWebClient(string friendlyname, string server, string local) {
            for (int i = 1; i <= 3; i++) {
                try {
                    System.Threading.Thread.Sleep(3000);
                    this._client.DownloadFile(server, local);
                    FileInfo fi = new FileInfo(local);
                    // An empty file is tried again, like a failed download.
                    if (fi.Length == 0) {
                        throw new Exception(string.Format("Downloading of {0} failed. File is empty", friendlyname));
                    }
                }
                catch {
                    if (i == 3) throw;
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Recurses through RequiresRelease before installing each release's own files, and stops
        /// at a version that is not newer than the running one. For example, with 2.0 running, 3.0
        /// requiring 2.5 requiring 2.0 installs 2.5 and then 3.0. Each version's descriptor is read
        /// from its local Release.{version}.xml.
        /// </summary>
        private static void InstallRelease(string version, Action<string> log, bool backUpCreated) {
            if (new Version(version).CompareTo(new Version(Utils.currentAssemblyVersion)) == 1) {
                UpdateManager updMgr = new UpdateManager(version);
                // A required release is installed first, then this release's own files.
                if (!string.IsNullOrEmpty(updMgr.NewRelease.RequiresRelease)) {
                    InstallRelease(updMgr.NewRelease.RequiresRelease, log, backUpCreated);
                }
                InstallFiles(log, updMgr, backUpCreated);
            }
        }

        /// <summary>
        /// Throws unless a backup exists. For each manifest file it ensures the target folder,
        /// moves an existing .exe, .dll or .pdb to .bak (replacing any older .bak), then copies the
        /// downloaded file over the target.
        /// </summary>
        private static void InstallFiles(Action<string> log, UpdateManager updMgr, bool backUpCreated) {
            if (backUpCreated) {
                ReleaseManifest manifest = updMgr.NewReleaseManifest;
                string baseDir = Utils.exePath;
                foreach (ReleaseFile f in manifest.ReleaseFiles) {
                    // Each file's folder is its own install path under the program folder.
                    string dir = f.InstallPath.Path != "." ? EnsureWithin(baseDir, Path.Combine(baseDir, f.InstallPath.Path)) : baseDir;
                    Utils.createDir(dir);
                    if (f.FileName.ToLower().EndsWith(".exe") || f.FileName.ToLower().EndsWith(".dll") || f.FileName.ToLower().EndsWith(".pdb")) {
                        var fileToMove         = EnsureWithin(baseDir, Path.Combine(dir, f.FileName));
                        string fileNameToMove  = fileToMove + ".bak";
                        Utils.fileDeleteForced(fileNameToMove);
                        if (File.Exists(fileToMove)) {
                            File.Move(fileToMove, fileNameToMove);
                        }
                    }

                    string installFilePath  = EnsureWithin(baseDir, Path.Combine(dir, f.FileName));
                    string releaseFilePath  = EnsureWithin(updMgr.NewReleaseLocalFolder, Path.Combine(updMgr.NewReleaseLocalFolder, f.FileName));
                    
                    log(string.Format("Installing file \"{0}\" to {1}", f.FileName, installFilePath));
                    
                    File.Copy(releaseFilePath, installFilePath, true);
                }
            }
            else {
                throw new Exception("Unable to proceed with the installation.\nReason: Backup creation failed");
            }
        }

        internal void InstallThisRelease(Action<string> log) {
            // Does nothing unless the version being processed is newer than the running one.
            // Required releases are installed first, using the same backup flag.
            if (new Version(_versionToProcess).CompareTo(new Version(Utils.currentAssemblyVersion)) == 1) {
                if (!string.IsNullOrEmpty(this.NewRelease.RequiresRelease)) {
                    InstallRelease(this.NewRelease.RequiresRelease, log, this.IsBackupCreated);
                }
                InstallFiles(log, this, this.IsBackupCreated);

                // For example, version 2.1.0 becomes Release.2.1.0.xml, the name the version
                // constructor reads.
                string rlsXml   = Path.Combine(_updatesLocalFolder, $"Release.{this.NewRelease.CurrentReleaseVersion}.xml");

                log("Finishing up installation...");
                // Downloading this version as a required release already left a copy there.
                Utils.fileDeleteForced(rlsXml);
                File.Move(_localReleaseXml, rlsXml);
            }
        }

        /// <summary>
        /// Copies the backup back over the program folder. The callback moves an existing .exe,
        /// .dll or .pdb at a target path aside to .bak, and ignores failures of that move. Any
        /// other failure is logged and returns false.
        /// </summary>
        internal bool RestoreBackupFiles(Action<string> log) {
            try {
                string dir = Utils.exePath;

                Utils.copyDirectory(this.BackUpDir, dir, new List<Action<string>> {
                    (string targetFile) => {
                        if (targetFile.ToLower().EndsWith(".exe") || targetFile.ToLower().EndsWith(".dll") || targetFile.ToLower().EndsWith(".pdb")) {
                            try {
                                Utils.fileDeleteForced(targetFile + ".bak");
                                File.Move(targetFile, targetFile + ".bak");
                            }
                            catch { }
                        }
                    }
                });
                return true;
            }
            catch (Exception ex) {
                log("Error: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Removes the downloaded release folder and the local descriptor. File.Delete does not
        /// throw when the file is already gone.
        /// </summary>
        internal void DeleteDownloadedFiles() {
            Utils.fileDeleteAll(this.NewReleaseLocalFolder, true);
            Utils.directoryDelete2(this.NewReleaseLocalFolder, true);
            File.Delete(this._localReleaseXml);
        }
    }
}
