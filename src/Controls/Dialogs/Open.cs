/*
 * Hosts a Browser in its panel and turns the chosen file into a local path. The Open button is
 * enabled only while a file is selected, and a double-click on the list runs the same handler. The
 * handler joins TempDocumentsPath, the browser's notebook and folder path and the file name. For
 * example, "C:\Docs\FentaVik", "\Work\A" and "x.docx" give "C:\Docs\FentaVik\Work\A\x.docx".
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;

namespace TalnoTix.Controls.Dialogs
{
    /// <summary>
    /// Open dialog: the user picks a file of the server; FilePath is where its local copy goes,
    /// mirroring the server's folders under ConfigHelper.TempDocumentsPath. The caller downloads it.
    /// </summary>
    public class Open : Form
    {
        private Button buttonOpen;
        private Button buttonCancel;
        private Panel panel1;

        protected Browser Browser { get; set; }
        public string FilePath { get; private set; }

        public Open(Entry entry, UserInfo userInfo)
        {
            InitializeComponent();
            Browser = new Browser(entry, userInfo);
            // The button follows the list selection, so Open cannot be pressed with nothing
            // chosen.
            Browser.FilesSelectedIndexChanged += (sender, e) => buttonOpen.Enabled = SelectedEntry != null;
            Browser.ListViewFilesDoubleClick += ButtonOpenClick;
            panel1.Controls.Add(Browser);
        }

        public Entry SelectedEntry
        {
            get { return Browser.SelectedEntry; }
        }

        /// <summary>
        /// Set this before the user picks a folder, because the browser filters files by this type
        /// when it lists them.
        /// </summary>
        public ApplicationTypes ApplicationType
        {
            get { return Browser.ApplicationType; }
            set { Browser.ApplicationType = value; }
        }

        private void ButtonOpenClick(object sender, EventArgs e)
        {
            try
            {
                // A double-click that leaves no item selected ends here without closing.
                if (SelectedEntry == null)
                {
                    return;
                }
                FilePath = ConfigHelper.TempDocumentsPath + Browser.SelectedEntryPath() + Path.DirectorySeparatorChar + SelectedEntry.AttachFileName;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(874, 660);
            panel1 = new Panel { Name = "panel1", Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(0, 0), Size = new Size(874, 616) };
            buttonOpen = new Button { Name = "buttonOpen", Text = "Open", Enabled = false, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(705, 627), Size = new Size(75, 23) };
            buttonOpen.Click += new EventHandler(ButtonOpenClick);
            buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(786, 627), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { panel1, buttonOpen, buttonCancel });
            AcceptButton = buttonOpen;
            CancelButton = buttonCancel;
            Name = "Open";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Open";
        }
    }
}
