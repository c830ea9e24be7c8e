using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FentaVikAPI.Domain.Enums;

namespace FentaVikAPI.Helpers
{
    public static class DialogHelper
    {
        public static void ShowInfoMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// An information message with a "do not show again" box; once ticked, the message is
        /// remembered in the settings and not shown again.
        /// </summary>
        public static void ShowInfoMessageBoxCheck(string text, string caption)
        {
            string setting = "Hidden " + text;
            if (ConfigHelper.GetValue(setting, "") == bool.TrueString)
            {
                return;
            }
            using (var form = new Form { Text = caption, ClientSize = new Size(360, 100), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false })
            {
                var checkBox = new CheckBox { Name = "checkBoxHide", Text = "Do not show this again", Location = new Point(12, 68), AutoSize = true };
                var button = new Button { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 65) };
                form.Controls.AddRange(new Control[] { new Label { Text = text, Location = new Point(12, 12), Size = new Size(336, 45) }, checkBox, button });
                form.AcceptButton = button;
                form.ShowDialog();
                if (checkBox.Checked)
                {
                    ConfigHelper.SetValue(setting, bool.TrueString);
                }
            }
        }

        /// <summary>
        /// The full path that Office takes for a document.
        /// </summary>
        public static string OfficePath(string path, ApplicationTypes applicationType)
        {
            return Path.GetFullPath(path);
        }

        public static bool EquatePathComponent(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares two folders by their full paths, ignoring case and trailing separators.
        /// </summary>
        public static bool EquatePathNames(string first, string second)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
            {
                return false;
            }
            return EquatePathComponent(Path.GetFullPath(first).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(second).TrimEnd(Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Throws when Office could not save under the path: Excel takes 218 characters, the others 259.
        /// </summary>
        public static void ValidatePathLength(string path, ApplicationTypes applicationType)
        {
            int limit = applicationType == ApplicationTypes.Excel ? 218 : 259;
            if (path.Length > limit)
            {
                throw new PathTooLongException("The path is longer than " + limit + " characters: " + path);
            }
        }
    }
}
