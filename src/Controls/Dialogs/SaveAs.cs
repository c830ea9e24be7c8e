/*
 * Shows a Windows Forms dialog that saves the document open in an Office application into a chosen
 * notebook folder as an attachment. A hosted Browser control supplies the folder, notebook and
 * file selections, and every selection or name change re-runs CheckingHelper.CheckIfCanSave to
 * decide whether Save is enabled. Saving builds a file name carrying the document's extension,
 * asks before overwriting a listed file, and saves the document to a temporary path while
 * AppContext.IsSilentSave is set. It then uploads the bytes as a new or updated attachment inside
 * a progress dialog. Afterwards it renames the open document to the returned entry's file name and
 * closes with OK.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.CSharp;
using FentaVikAPI.Domain;
using FentaVikAPI.Domain.Xml;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;
using FentaVikAPI.Domain.Behaviors;
using FentaVikResources.Properties;
using ThreadHelper = TalnoTix.Helpers.ThreadHelper;
using System.Text.RegularExpressions;

namespace TalnoTix.Controls.Dialogs
{
    public class SaveAs : Form
    {
        private System.ComponentModel.IContainer components;
        private Button buttonSave;
        private Button buttonCancel;
        private TextBox textBoxName;
        private Label label1;
        private Panel panel1;

        /// <summary>
        /// Created in the constructor; every selection property of this dialog reads through it.
        /// </summary>
        protected Browser Browser { get; set; }
        protected Entry AppEntry { get; set; }
        protected LA_AppContext AppContext { get; set; }
        /// <summary>
        /// Office document used through dynamic; it must be set before Save runs, since saving
        /// reads its FullName, Name and Path and calls SaveAs on it.
        /// </summary>
        public object ActiveDocument { get; set; }
        /// <summary>
        /// Copied into the name box in OnLoad, so it must be set before the dialog is shown.
        /// </summary>
        public string NewFileName { get; set; }
        
        public SaveAs(Entry appEntry, LA_AppContext appContext)
        {
            InitializeComponent();
            
            // InitializeComponent has already set Text to "Save As", so version 2.1.7 gives "Save
            // As (v2.1.7)".
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Text += " (v" + version.Major + "." + version.Minor + "." + version.Build + ")";
            AppEntry = appEntry;
            AppContext = appContext;
            Browser = new Browser(appEntry, appContext.UserInfo);
            // These handlers keep the Save button state and the name box in step with the Browser
            // selection.
            Browser.TreeNodeAfterSelect += TreeViewFoldersAfterSelect;
            Browser.FilesSelectedIndexChanged += OnFilesSelectedIndexChanged;
            Browser.NotebooksSelectedIndexChanged += OnNotebooksSelectedIndexChanged;
            
            Browser.ListViewFilesDoubleClick += ListViewFilesDoubleClick;
            
            panel1.Controls.Add(Browser);
        }
        
        /// <summary>
        /// Double-clicking a file runs the same path as the Save button, including the overwrite
        /// prompt.
        /// </summary>
        private void ListViewFilesDoubleClick(object sender, EventArgs e)
        {
            try
            {
                ButtonSaveClick(sender, e);
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }
        
        private void OnNotebooksSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
            	CheckingHelper.CheckIfCanSave(SelectedLevelNode, buttonSave, textBoxName.Text);
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }
        
        /// <summary>
        /// Copies the picked file's name without its extension into the box, which raises
        /// TextChanged and re-checks Save.
        /// </summary>
        private void OnFilesSelectedIndexChanged(object sender, EventArgs e)
        {
        	try
            {
                if(SelectedEntry != null)
                {
                    textBoxName.Text = Path.GetFileNameWithoutExtension(SelectedEntry.AttachFileName);
                }
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }
        
        public Entry SelectedEntry
        {
            get { return Browser.SelectedEntry; }
        }

        public string SelectedNotebookId
        {
            get { return Browser.NotebookId; }
        }
        
        /// <summary>
        /// Set only after a successful upload; it stays null when the user cancels or saving
        /// throws.
        /// </summary>
        public Entry CreatedEntry { get; set; }

		public LevelNode SelectedLevelNode
        {
            get {
            	return Browser.SelectedLevelNode;
            }
        }

        public ApplicationTypes ApplicationType
        {
            get { return Browser.ApplicationType; }
            set { Browser.ApplicationType = value; }
        }
        
        /// <summary>
        /// Assigning the text here raises TextChanged, so the Save button state is evaluated once
        /// on load.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            textBoxName.Text = NewFileName;
        }
        
        /// <summary>
        /// Trims only leading whitespace and turns each run of characters other than word
        /// characters, dots and hyphens into one underscore, so " My report (v2).docx" becomes
        /// "My_report_v2_.docx".
        /// </summary>
        private string NormalizeAttachmentName(string name)
        {
            name = name.TrimStart();
            name = Regex.Replace(name, @"[^\w\d\.\-_]+", "_");
            return name;
        }
        
        /// <summary>
        /// Runs only when the server's file name differs from the document's. It saves a copy
        /// beside the document under the new name, replacing any file already there, and then
        /// deletes the old file, so the open document ends up under the entry's name.
        /// </summary>
        private void RenameActiveDocumentToMatchEntry(Entry entry)
        {
            dynamic document = ActiveDocument;
            if (document.Name != entry.AttachFileName)
            {
                string pathname = document.FullName;
                string newPathname = document.Path + Path.DirectorySeparatorChar + entry.AttachFileName;
                if (File.Exists(newPathname))
                {
                    File.Delete(newPathname);
                }
                try
                {
                    AppContext.IsSilentSave = true;
                    document.SaveAs(newPathname);
                } finally
                {
                	AppContext.IsSilentSave = false;
                }
                if (File.Exists(pathname))
                {
                    File.Delete(pathname);
                }
            }
        }
        
        /// <summary>
        /// Builds the name, saves locally, uploads, then renames. Any exception is logged, and the
        /// dialog then stays open without a result.
        /// </summary>
        private void ButtonSaveClick(object sender, EventArgs e)
        {
            try
            {
                dynamic document = ActiveDocument;
                string fileName = textBoxName.Text;
                // Takes the extension from the document's current path and falls back to the
                // application type's default when the path has none.
                string extension = Path.GetExtension(document.FullName);
                if (string.IsNullOrEmpty(extension))
                {
                    extension = FileTypesHelper.GetExtension(ApplicationType);
                }
                // Appends the extension unless the name already ends with it, so "Budget" becomes
                // "Budget.xlsx", while "Budget.txt" becomes "Budget.txt.xlsx".
                if (!DialogHelper.EquatePathComponent(Path.GetExtension(fileName), extension))
                {
                    fileName += extension;
                }
                // The check runs on the name before normalization, and the message quotes the raw
                // text the user typed.
                if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                {
                    MessageBox.Show(string.Format(Resources.SaveInvalidFileName, textBoxName.Text), Resources.SaveInvalidFileNameCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                bool isOverwrite = false;

                // Normalizing comes before the overwrite search, so the search compares listed
                // names against the cleaned name.
                fileName = NormalizeAttachmentName(fileName);
                // On a match, the listed item is selected and the user must confirm. Cancel leaves
                // without saving anything, while OK marks the upload as an update of
                // SelectedEntry.
                foreach (ListViewItem item in Browser.listViewFiles.Items)
                {
                	if (DialogHelper.EquatePathComponent(item.Text, fileName))
                	{
                		item.Selected = true;
                        if (MessageBox.Show(string.Format(Resources.SaveOverwriteExistingFile, fileName), Resources.SaveOverwriteExistingFileCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                        {
                            return;
                        }
                        isOverwrite = true;
                        break;
                	}
                }

                // The temporary folder mirrors the selected entry's path under the temp documents
                // root and is created when missing.
                string tempPathDirectory = ConfigHelper.TempDocumentsPath + Browser.SelectedEntryPath();
                if (!Directory.Exists(tempPathDirectory))
                {
                    Directory.CreateDirectory(tempPathDirectory);
                }
                string tempPathname = tempPathDirectory + Path.DirectorySeparatorChar + fileName;
                
                // Ensure that the pathname is short enough to save properly
                DialogHelper.ValidatePathLength(tempPathname, ApplicationType);
                
                // When the target is the document's own current file, the document is re-saved in
                // place. For Excel, alerts are turned off meanwhile so the replace prompt does not
                // appear, and they are restored in finally.
                if (DialogHelper.EquatePathComponent(fileName, document.Name) && DialogHelper.EquatePathNames(tempPathDirectory, document.Path))
                {
                    // Stores and restores DisplayAlerts
                    DisplayAlertsTracker displayAlertsTracker = new DisplayAlertsTracker();
                    
                    try
                    {
                    	AppContext.IsSilentSave = true;
                        displayAlertsTracker.DisableDisplayAlerts(ApplicationType, ActiveDocument);
                        document.SaveAs(document.FullName);
                    }
                    finally
                    {
                    	AppContext.IsSilentSave = false;
                        displayAlertsTracker.RestoreDisplayAlerts(ApplicationType, ActiveDocument);
                    }
                }
                else
                {
                    // Otherwise any stale temporary file is deleted first, and the document is
                    // saved under the new temporary path.
                    if (File.Exists(tempPathname))
                    {
                        File.Delete(tempPathname);
                    }

                    try
                    {
                    	AppContext.IsSilentSave = true;
                        // Word's format codes are Word's alone; the other applications keep the
                        // document's own format, whose extension the name keeps.
                        if (ApplicationType == ApplicationTypes.Word)
                        {
                            // Word needs an explicit format code derived from the final extension,
                            // for example ".doc" gives the binary document format.
                            var fileFormat = GetFileFormat(tempPathname);
                            document.SaveAs(FileName: DialogHelper.OfficePath(tempPathname, ApplicationType), FileFormat: fileFormat);
                        }
                        else
                        {
                            document.SaveAs(FileName: DialogHelper.OfficePath(tempPathname, ApplicationType));
                        }
                    }
                    finally
                    {
                    	AppContext.IsSilentSave = false;
                    }
                }

                // The saved bytes and the selection values are read here on the dialog's thread,
                // and the background call uses only these captured locals.
                byte[] contents = DocumentHelper.ReadAllBytes(tempPathname);

				string parentId = SelectedLevelNode.TreeId;
                UserInfo userInfo = Browser.UserInfo;
                string notebookId = SelectedNotebookId;
                Entry selectedEntry = SelectedEntry;
                Entry entryResult = null;
                ThreadHelper.ExecuteAsyncAndShowProgressDialog(this, () =>
                {
                	// An overwrite updates the existing entry by its EId; otherwise a new
                	// attachment is added under the selected tree node and notebook.
                	entryResult = isOverwrite
                    	? ApiHelper.UpdateAttachment(userInfo.Id, fileName, selectedEntry.EId, contents)
						: ApiHelper.AddAttachment(userInfo.Id, fileName, parentId, notebookId, contents);
                });
                // Runs after the upload returns, because the server may store a different file
                // name than the one sent.
                RenameActiveDocumentToMatchEntry(entryResult);
                CreatedEntry = entryResult;
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }

        /// <summary>
        /// Holds Excel's previous DisplayAlerts value between the two calls. Being a struct, the
        /// local copy in ButtonSaveClick carries that value, and for other applications neither
        /// call does anything.
        /// </summary>
        private struct DisplayAlertsTracker
        {
            bool displayAlerts;

            public void DisableDisplayAlerts(ApplicationTypes applicationType, dynamic document)
            {
                if (CheckingHelper.IsExcel(applicationType))
                {
                    displayAlerts = document.Application.DisplayAlerts;
                    document.Application.DisplayAlerts = false;
                }
            }
            
            public void RestoreDisplayAlerts(ApplicationTypes applicationType, dynamic document)
            {
                if (CheckingHelper.IsExcel(applicationType))
                {
                    document.Application.DisplayAlerts = displayAlerts;
                }
            }
        }
        
        /// <summary>
        /// Maps the lowercased extension to a Word save format, so "Notes.RTF" gives RTF. ".docx",
        /// any other extension and a missing one fall back to the XML document format.
        /// </summary>
        private Microsoft.Office.Interop.Word.WdSaveFormat GetFileFormat(string filePathname)
        		{
        			var extension = Path.GetExtension(filePathname)?.ToLowerInvariant();
        			var format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatXMLDocument;
        			switch (extension)
        			{
                        case ".doc":
        					format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatDocument;
        					break;
        				case ".pdf":
        					format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF;
        					break;
        				case ".rtf":
        					format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatRTF;
        					break;
        				case ".txt":
        					format = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatText;
        					break;
        			}
        			return format;
        		}
        
        /// <summary>
        /// A folder change can make Save valid or invalid, so the button state is re-checked.
        /// </summary>
        private void TreeViewFoldersAfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
            	CheckingHelper.CheckIfCanSave(SelectedLevelNode, buttonSave, textBoxName.Text);
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }
        
        /// <summary>
        /// Re-checks on every keystroke, so the Save button and the Enter key follow the current
        /// name.
        /// </summary>
        private void TextBoxNameTextChanged(object sender, EventArgs e)
        {
        	try
            {
                CheckingHelper.CheckIfCanSave(SelectedLevelNode, buttonSave, textBoxName.Text);
        	}
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Save starts disabled until CheckIfCanSave enables it. AcceptButton makes Enter run Save,
        /// and CancelButton makes Escape close the dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveAs));
            textBoxName = new TextBox();
            label1 = new Label();
            buttonSave = new Button();
            buttonCancel = new Button();
            panel1 = new Panel();
            SuspendLayout();
            // 
            // textBoxName
            // 
            textBoxName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxName.Location = new Point(77, 629);
            textBoxName.Name = "textBoxName";
            textBoxName.Size = new Size(465, 19);
            textBoxName.TabIndex = 2;
            textBoxName.TextChanged += new EventHandler(TextBoxNameTextChanged);
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 7.875f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            label1.Location = new Point(4, 632);
            label1.Name = "label1";
            label1.Size = new Size(67, 13);
            label1.TabIndex = 0;
            label1.Text = "File Name:";
            // 
            // buttonSave
            // 
            buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonSave.Enabled = false;
            buttonSave.Font = new Font("Microsoft Sans Serif", 7.875f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            buttonSave.Location = new Point(705, 627);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new Size(75, 23);
            buttonSave.TabIndex = 3;
            buttonSave.Text = "Save";
            buttonSave.UseVisualStyleBackColor = true;
            buttonSave.Click += new EventHandler(ButtonSaveClick);
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(786, 627);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(874, 616);
            panel1.TabIndex = 1;
            // 
            // SaveAs
            // 
            AcceptButton = buttonSave;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(874, 660);
            Controls.Add(panel1);
            Controls.Add(textBoxName);
            Controls.Add(label1);
            Controls.Add(buttonSave);
            Controls.Add(buttonCancel);
            DoubleBuffered = true;
            Font = new Font("Microsoft Sans Serif", 7.875f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "SaveAs";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Save As";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
