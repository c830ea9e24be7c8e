using System;
using System.IO;
using System.Windows.Forms;
using FentaVikResources.Properties;

namespace FentaVikAPI.Helpers
{
    /// <summary>
    /// Appends errors to a log file beside the settings, and shows them to the user on request.
    /// </summary>
    public class LogHelper
    {
        public static LogHelper CurrentLog { get; } = new LogHelper();

        public string LogPath
        {
            get { return Path.Combine(Path.GetDirectoryName(ConfigHelper.SettingsPath), "error.log"); }
        }

        public void WriteError(Exception ex, bool showMessage = true)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            File.AppendAllText(LogPath, DateTime.Now.ToString("s") + " " + ex + Environment.NewLine);
            if (showMessage)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
