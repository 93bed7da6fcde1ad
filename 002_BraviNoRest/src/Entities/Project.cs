/*
 * Describes a test project as a version string, a target folder, a file name and its list of test
 * folders, and writes it to disk as pretty-printed JSON. ProjectPath and FileName must be set
 * before Save is called, because Save builds the target path from both.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Rest.Entities.TestCase;

namespace BraviNo.Rest.Entities {
    public class Project {
        public Project() {
            this.Folders = new List<TestFolder>();
            // The version is stamped from this assembly's version through Utils.getVersion, so a
            // newly built project records the program version that created it.
            _version = Utils.getVersion(typeof(Project).Assembly.GetName().Version);
        }

        private string _version;
        [XmlIgnore()]
        private string _path;

        [XmlAttribute("version")]
        public string Version {
            get { return _version; }
            set { _version = value; }
        }
        public string FileName { get; set; }
        /// <summary>
        /// Backslashes become forward slashes on every read. Reading this before a value is set
        /// throws, because _path is still null.
        /// </summary>
        public string ProjectPath { get { return _path.Replace("\\", "/"); }
            set { _path = value; }
        }

        public List<TestFolder> Folders { get; set; }

        /// <summary>
        /// Creates the folder when it is missing. Serializes to JSON, pretty-prints it, and
        /// overwrites any existing file as UTF-8.
        /// </summary>
        internal void Save() {
            if (!Directory.Exists(ProjectPath)) {
                Directory.CreateDirectory(ProjectPath);
            }
            var fullpath    = Path.Combine(ProjectPath, FileName);
            string serialized = Utils.jsonSerialize<Project>(this);
            CS.BraviNoHost.Common.JsonPrettyPrinter pp = new CS.BraviNoHost.Common.JsonPrettyPrinter(new CS.BraviNoHost.Common.JsonPPStrategyContext());
            string json     = pp.PrettyPrint(serialized);
            File.WriteAllText(fullpath, json, Encoding.UTF8);
        }
    }
}
