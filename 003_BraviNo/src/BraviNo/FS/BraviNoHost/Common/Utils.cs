using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace BraviNo.FS.BraviNoHost.Common
{
    /// <summary>
    /// Host helpers shared by the client, the PerfServer and the core: program paths and version,
    /// JSON and XML (de)serialisation, file and process chores, and Windows account checks.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string exePath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The file name of the program that was started, e.g. "BraviNo.Rest.exe".
        /// </summary>
        public static string exeName => Path.GetFileName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);

        public static string currentAssemblyVersion => getVersion(typeof(Utils).Assembly.GetName().Version);

        public static string getVersion(Version version)
        {
            return version.ToString();
        }

        /// <summary>
        /// The program's folder under the user's application data, created when missing.
        /// </summary>
        public static string appDataPath(string name)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), name);
            createDir(path);
            return path;
        }

        /// <summary>
        /// The first IPv4 address of this machine that is not a loopback one, else 127.0.0.1.
        /// </summary>
        public static string getmachineIP()
        {
            try
            {
                var ip = Dns.GetHostAddresses(Dns.GetHostName())
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                if (ip != null)
                {
                    return ip.ToString();
                }
            }
            catch (SocketException)
            {
            }
            return IPAddress.Loopback.ToString();
        }

        public static string jsonSerialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T jsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string serialize<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T deserialize<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static string fileToString(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Indents the XML; the declaration is written only when the text had one.
        /// </summary>
        public static string xmlPrettyPrint(Encoding encoding, string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var settings = new XmlWriterSettings { Encoding = encoding, Indent = true, OmitXmlDeclaration = !(doc.FirstChild is XmlDeclaration) };
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    doc.Save(writer);
                }
                return encoding.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
        }

        public static void createDir(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the file even when it is read-only; a missing file is no error.
        /// </summary>
        public static void fileDeleteForced(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }

        public static void fileDeleteAll(string dir, bool recursive)
        {
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    fileDeleteForced(file);
                }
            }
        }

        public static void directoryDelete2(string dir, bool recursive)
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, recursive);
            }
        }

        public static void copyDirectory2(string source, string target)
        {
            copyDirectory(source, target, new List<Action<string>>());
        }

        /// <summary>
        /// Copies every file under source to the same place under target, overwriting. Each action
        /// gets the target path of a file before that file is copied.
        /// </summary>
        public static void copyDirectory(string source, string target, List<Action<string>> beforeCopy)
        {
            var root = Path.GetFullPath(source);
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                var targetFile = Path.Combine(target, file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                createDir(Path.GetDirectoryName(targetFile));
                beforeCopy.ForEach(a => a(targetFile));
                File.Copy(file, targetFile, true);
            }
        }

        /// <summary>
        /// True when the file's MD5, in hex, is the one given (case ignored).
        /// </summary>
        public static bool isAssemblyValid(string path, string md5)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            using (var hasher = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                var hash = BitConverter.ToString(hasher.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hash, md5, StringComparison.OrdinalIgnoreCase);
            }
        }

        public static Process launchNewProcess(string exe, string args)
        {
            return Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false });
        }

        /// <summary>
        /// How many processes run under the given program name, with or without its extension.
        /// </summary>
        public static int countProcess(string name)
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)).Length;
        }

        public static int getProcessId()
        {
            return Process.GetCurrentProcess().Id;
        }

        public static bool domainUserIsValid(string user, string password, string domain)
        {
            return logonUser(user, password, domain);
        }

        public static bool localUserIsValid(string user, string password)
        {
            return logonUser(user, password, ".");
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// A network logon through Windows; other systems have no Windows accounts and answer false.
        /// </summary>
        static bool logonUser(string user, string password, string domain)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return false;
            }
            IntPtr token;
            if (!LogonUser(user, domain, password, 3, 0, out token))
            {
                return false;
            }
            CloseHandle(token);
            return true;
        }
    }
}
