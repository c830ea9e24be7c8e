/*
 * Keeps settings as name and value lines separated by a tab in settings.txt under the user's
 * application data folder. Every read parses the whole file, and every write reads it, changes one
 * value and rewrites it all. Nothing is cached, so a change to the file shows on the next read.
 * Typed properties wrap GetValue and SetValue with their defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FentaVikAPI.Helpers
{
    /// <summary>
    /// The user's settings, kept as name and value lines in one small file of the user's.
    /// </summary>
    public static class ConfigHelper
    {
        public static string SettingsPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalnoTix", "settings.txt"); }
        }

        public static string ConfigUserId
        {
            // The default is empty; LA_AppContext.GetUserId maps empty to null.
            get { return GetValue("UserId", ""); }
            set { SetValue("UserId", value); }
        }

        /// <summary>
        /// Where local copies of the server's documents go, without a trailing separator.
        /// </summary>
        public static string TempDocumentsPath
        {
            get { return GetValue("TempDocumentsPath", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FentaVik")); }
            set { SetValue("TempDocumentsPath", value); }
        }

        public static string ServerAddress
        {
            get { return GetValue("ServerAddress", "http://localhost:8400/"); }
            set { SetValue("ServerAddress", value); }
        }

        public static string GetValue(string name, string defaultValue)
        {
            string value;
            // A missing file or a missing name both give the default.
            return Read().TryGetValue(name, out value) ? value : defaultValue;
        }

        public static void SetValue(string name, string value)
        {
            var settings = Read();
            settings[name] = value;
            // The folder is created first, because WriteAllLines does not create folders.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            File.WriteAllLines(SettingsPath, settings.Select(s => s.Key + "\t" + s.Value));
        }

        private static Dictionary<string, string> Read()
        {
            var settings = new Dictionary<string, string>();
            if (File.Exists(SettingsPath))
            {
                foreach (string line in File.ReadAllLines(SettingsPath))
                {
                    int tab = line.IndexOf('\t');
                    // The line is split at the first tab, so a value may hold tabs. A line with no
                    // tab or starting with a tab is skipped, and a repeated name keeps its last
                    // value. "UserId\tu1" gives UserId = "u1".
                    if (tab > 0) settings[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
            return settings;
        }
    }
}
