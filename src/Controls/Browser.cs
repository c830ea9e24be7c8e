/*
 * Lets the user walk the server's content from notebook to folder to file. OnLoad fills the
 * notebook list, and each notebook selection clears the view and loads the root folders. Each
 * folder selection loads that folder's subfolders the first time and lists its files of the
 * current ApplicationType. Each server call uses UserInfo.Id, so UserInfo must be set before the
 * control loads. The Selected… members read the current choice back from the controls'
 * SelectedItem and Tag values, and every failure is logged and shown rather than thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FentaVikAPI.Domain.Behaviors;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Helpers;

namespace TalnoTix.Controls
{
    /// <summary>
    /// Browses the server: the user's notebooks, the selected notebook's folder tree and the
    /// selected folder's files of the application's type. Its events are raised after it has
    /// updated itself.
    /// </summary>
    public class Browser : UserControl
    {
        private ComboBox comboBoxNotebooks;
        private TreeView treeViewFolders;
        public ListView listViewFiles;

        public event TreeViewEventHandler TreeNodeAfterSelect;
        public event EventHandler NotebooksSelectedIndexChanged;
        public event EventHandler FilesSelectedIndexChanged;
        public event EventHandler ListViewFilesDoubleClick;

        protected Entry Entry { get; set; }
        public UserInfo UserInfo { get; set; }
        public ApplicationTypes ApplicationType { get; set; }

        public Browser(Entry entry, UserInfo userInfo)
        {
            InitializeComponent();
            Entry = entry;
            UserInfo = userInfo;
        }

        public Entry SelectedEntry
        {
            // Each list item's Tag holds the Entry it was built from, so this cast holds for every
            // item.
            get { return listViewFiles.SelectedItems.Count > 0 ? (Entry)listViewFiles.SelectedItems[0].Tag : null; }
        }

        public string NotebookId
        {
            get { return (comboBoxNotebooks.SelectedItem as Notebook)?.Id; }
        }

        public LevelNode SelectedLevelNode
        {
            get { return treeViewFolders.SelectedNode?.Tag as LevelNode; }
        }

        /// <summary>
        /// The separator, the notebook's name and the selected folders' names, each after a separator.
        /// </summary>
        public string SelectedEntryPath()
        {
            // Needs a selected notebook; with none, the cast yields null and reading Name throws.
            // FullPath joins the node names with the directory separator set in
            // InitializeComponent, so on Windows notebook "Work" with folder "A" and subfolder "B"
            // gives "\Work\A\B".
            string path = Path.DirectorySeparatorChar + ((Notebook)comboBoxNotebooks.SelectedItem).Name;
            return treeViewFolders.SelectedNode == null ? path : path + Path.DirectorySeparatorChar + treeViewFolders.SelectedNode.FullPath;
        }

        /// <summary>
        /// Opens at the entry's notebook when it has one, else at the first.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                foreach (Notebook notebook in ApiHelper.GetNotebooks(UserInfo.Id))
                {
                    int index = comboBoxNotebooks.Items.Add(notebook);
                    // && binds tighter than ||, so a notebook is selected when it is the entry's
                    // notebook or when nothing is selected yet. With notebooks A and B and an
                    // entry in B, A is selected first and then B, and each change reloads the
                    // tree.
                    if (Entry != null && notebook.Id == Entry.NotebookId || comboBoxNotebooks.SelectedIndex < 0)
                    {
                        comboBoxNotebooks.SelectedIndex = index;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }

        private void AddLevels(TreeNodeCollection nodes, string parentId)
        {
            foreach (LevelNode levelNode in ApiHelper.GetTreeLevel(UserInfo.Id, NotebookId, parentId))
            {
                nodes.Add(new TreeNode(levelNode.Name) { Tag = levelNode });
            }
        }

        private void ComboBoxNotebooksSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                treeViewFolders.Nodes.Clear();
                listViewFiles.Items.Clear();
                // An empty parent id asks for the notebook's top level.
                AddLevels(treeViewFolders.Nodes, "");
                NotebooksSelectedIndexChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }

        /// <summary>
        /// Loads the folder's children the first time it is selected, and lists its files.
        /// </summary>
        private void TreeViewFoldersAfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // A folder is fetched only while it has no child nodes, so a folder without
                // subfolders is asked for again on every selection.
                if (e.Node.Nodes.Count == 0)
                {
                    AddLevels(e.Node.Nodes, SelectedLevelNode.TreeId);
                }
                listViewFiles.Items.Clear();
                string extension = FileTypesHelper.GetExtension(ApplicationType);
                foreach (Entry entry in ApiHelper.GetEntries(UserInfo.Id, NotebookId, SelectedLevelNode.TreeId))
                {
                    // The extension check ignores case, so for Excel a file named "Budget.XLSX" is
                    // listed.
                    if (DialogHelper.EquatePathComponent(Path.GetExtension(entry.AttachFileName), extension))
                    {
                        listViewFiles.Items.Add(new ListViewItem(entry.AttachFileName) { Tag = entry });
                    }
                }
                // Subscribers see the tree and the file list already updated.
                TreeNodeAfterSelect?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, true);
            }
        }

        private void InitializeComponent()
        {
            comboBoxNotebooks = new ComboBox { Name = "comboBoxNotebooks", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
            comboBoxNotebooks.SelectedIndexChanged += new EventHandler(ComboBoxNotebooksSelectedIndexChanged);
            treeViewFolders = new TreeView { Name = "treeViewFolders", Dock = DockStyle.Left, Width = 280, HideSelection = false, PathSeparator = Path.DirectorySeparatorChar.ToString() };
            treeViewFolders.AfterSelect += new TreeViewEventHandler(TreeViewFoldersAfterSelect);
            listViewFiles = new ListView { Name = "listViewFiles", Dock = DockStyle.Fill, View = View.List, MultiSelect = false, HideSelection = false };
            listViewFiles.SelectedIndexChanged += (sender, e) => FilesSelectedIndexChanged?.Invoke(sender, e);
            listViewFiles.DoubleClick += (sender, e) => ListViewFilesDoubleClick?.Invoke(sender, e);
            Controls.Add(listViewFiles);
            Controls.Add(treeViewFolders);
            Controls.Add(comboBoxNotebooks);
            Dock = DockStyle.Fill;
            Name = "Browser";
        }
    }
}
