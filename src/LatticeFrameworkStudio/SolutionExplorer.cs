/*
 * Shows the files under the "Product Line" folder beside the executable as a checkbox tree and
 * tracks which XSL/XSLT templates the user has checked. LoadSolution rebuilds the whole tree from
 * disk through recursive LoadFolder, and RefreshFolder rebuilds one folder. After a rebuild
 * HideCheckBoxes must run again, because checkboxes are hidden per native item through a Win32
 * message. Checking a template keeps its ConfigManager entry in selectedTemplates, which Templates
 * copies out and ReloadTemplates refreshes on ConfigManager.Refresh. Selecting a template raises
 * TemplateSelected, opening goes through MainForm.OpenDocument, and one model node can be marked
 * active in red.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace LatticeFrameworkStudio
{
    internal class SolutionExplorer : DockContent
    {
        /// <summary>
        /// Win32 tree-view constants for HideCheckBox: the state-image bits of an item's state, and
        /// the Unicode set-item message.
        /// </summary>
        public const int TVIF_STATE = 0x0008;
        /// <summary>
        /// Bits 12 to 15 of an item's state hold its state-image index, which with CheckBoxes on
        /// selects the checkbox image.
        /// </summary>
        public const int TVIS_STATEIMAGEMASK = 0xF000;
        public const int TV_FIRST = 0x1100;
        /// <summary>
        /// TV_FIRST + 63 gives 0x113F.
        /// </summary>
        public const int TVM_SETITEM = TV_FIRST + 63;

        /// <summary>
        /// Node painted red as the active model; set by SelectModel and by the Active Model
        /// command.
        /// </summary>
        public TreeNode ActiveModelNode = null;
        private IList<TemplateInfo> templates = new List<TemplateInfo>();
        /// <summary>
        /// Checked templates keyed by Path + Name; filled and emptied by AfterCheck, read by
        /// Templates.
        /// </summary>
        private Dictionary<string, TemplateInfo> selectedTemplates = new Dictionary<string, TemplateInfo>();
        private ActiveDataObject activeDataObject = new ActiveDataObject();

        private string basePath = AppDomain.CurrentDomain.BaseDirectory;

        public SolutionExplorer()
        {
            this.InitializeComponent();
            this.tvSolutionExplorer.ImageList = ConfigManager.Instance.GetImageList();
            this.tvSolutionExplorer.AfterCheck += tvSolutionExplorer_AfterCheck;

            LoadSolution();

            // The root is handled on its own before the recursive pass. Both calls must run after
            // LoadSolution, because they act on native items that exist only once nodes are in the
            // tree; without a Product Line folder the tree is empty.
            if (this.tvSolutionExplorer.Nodes.Count > 0)
            {
                HideCheckBox(this.tvSolutionExplorer.Nodes[0]);

                HideCheckBoxes(this.tvSolutionExplorer.Nodes[0]);
            }
            // Refresh is reached through the type, so it is static and keeps this instance
            // referenced until Dispose unsubscribes.
            ConfigManager.Refresh += ReloadTemplates;
        }

        /// <summary>
        /// Passed to native code through StructureToPtr, so the fields must keep the native TVITEM
        /// order; a struct's default layout is sequential.
        /// </summary>
        public struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        /// <summary>
        /// lParam carries a pointer to the marshalled TVITEM.
        /// </summary>
        [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Clearing the state-image bits to 0 removes the checkbox image for this one item.
        /// lpszText stays null and mask covers only state, so label and icons are untouched. The
        /// setting lives on the native item, so it is lost whenever nodes are rebuilt.
        /// </summary>
        private void HideCheckBox(TreeNode tn)
        {
            TVITEM tvItem = new TVITEM();
            tvItem.hItem = tn.Handle;
            tvItem.mask = TVIF_STATE;
            tvItem.stateMask = TVIS_STATEIMAGEMASK;
            tvItem.state = 0;

            // The unmanaged buffer is freed in finally, so it is released even if marshalling or
            // SendMessage throws.
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(tvItem));
            try
            {
                Marshal.StructureToPtr(tvItem, lParam, false);
                SendMessage(this.tvSolutionExplorer.Handle, (uint)TVM_SETITEM, IntPtr.Zero, lParam);
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
            }
        }

        private void tvSolutionExplorer_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Unknown means the check changed in code, as with the uncheck below, so such changes
            // never re-enter this logic.
            if (e.Action != TreeViewAction.Unknown)
            {
                // The extension comes from the node's text, which is the file name.
                FileInfo fi = new FileInfo(e.Node.Text);
                if (fi.Extension.ToLower().Equals(".xslt") || fi.Extension.ToLower().Equals(".xsl"))
                {
                    // Looked up by Tag, which LoadFolder sets to the file's full path.
                    TemplateInfo t = ConfigManager.Instance.GetTemplate(e.Node.Tag.ToString());

                    // When the template is not registered, the user is told and the check is
                    // undone before any TemplateInfo is touched.
                    if (t == null)
                    {
                        string msg = "Please add the selected template to the template repository first.";
                        DialogResult result = MessageBox.Show(msg, "Template Checking", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                        if (result == DialogResult.OK)
                        {
                            e.Node.Checked = false;
                            return;
                        }
                    }

                    // IsInclude follows the check state on the TemplateInfo returned by
                    // ConfigManager.
                    t.IsInclude = e.Node.Checked;
                    if (e.Node.Checked)
                    {
                        // A template already present under the same Path + Name is not added
                        // again.
                        if (!this.selectedTemplates.ContainsKey(t.Path + t.Name))
                        {
                            this.selectedTemplates.Add(t.Path + t.Name, t);
                        }
                    }
                    else
                    {
                        this.selectedTemplates.Remove(t.Path + t.Name);
                    }

                    // Selecting the node runs AfterSelect, which raises TemplateSelected for it.
                    this.tvSolutionExplorer.SelectedNode = e.Node;
                }
            }
        }

        private void tvSolutionExplorer_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nothing happens until the window is hosted in a parent form, whose properties window
            // this handler clears.
            if (this.ParentForm == null)
            {
                return;
            }

            ((MainForm)this.ParentForm).PropertiesWindow.PropertyGrid.SelectedObject = null;

            // A tag is either "FOLDER" or a file's full path.
            string tag = e.Node.Tag.ToString();

            if (tag.Equals("FOLDER"))
            {
                return;
            }

            FileInfo fi = new FileInfo(tag);

            if (fi.Extension.ToLower().Equals(".xslt") || fi.Extension.ToLower().Equals(".xsl"))
            {
                // Only templates known to ConfigManager raise the event; other files just leave
                // the property grid cleared.
                TemplateInfo t = ConfigManager.Instance.GetTemplate(e.Node.Tag.ToString());

                if (t != null)
                {
                    this.RaiseTemplateSelected(t);
                    return;
                }
            }
        }


        /// <summary>
        /// Handlers receive TemplateChangedEventArgs through the plain EventArgs parameter and must
        /// cast it to read Template.
        /// </summary>
        public event EventHandler TemplateSelected;

        public void RaiseTemplateSelected(TemplateInfo t)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null call.
            EventHandler handler = this.TemplateSelected;

            if (handler != null)
            {
                TemplateChangedEventArgs em = new TemplateChangedEventArgs();

                em.Template = t;
                handler(this, em);
            }

        }

        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1 = null;
        private IContainer components;
        private System.Windows.Forms.TreeView tvSolutionExplorer;
        private System.Windows.Forms.ToolStripMenuItem btnRefresh;
        private System.Windows.Forms.ToolStripMenuItem btnActiveModel;
        private System.Windows.Forms.ToolStripMenuItem btnOpen;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tvSolutionExplorer = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.btnActiveModel = new System.Windows.Forms.ToolStripMenuItem();
            this.btnOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvSolutionExplorer
            // 
            this.tvSolutionExplorer.CheckBoxes = true;
            this.tvSolutionExplorer.ContextMenuStrip = this.contextMenuStrip1;
            this.tvSolutionExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvSolutionExplorer.Location = new System.Drawing.Point(0, 3);
            this.tvSolutionExplorer.Name = "tvSolutionExplorer";
            this.tvSolutionExplorer.Size = new System.Drawing.Size(289, 263);
            this.tvSolutionExplorer.TabIndex = 0;
            this.tvSolutionExplorer.DoubleClick += new System.EventHandler(this.tvSolutionExplorer_DoubleClick);
            this.tvSolutionExplorer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSolutionExplorer_AfterSelect);
            this.tvSolutionExplorer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvSolutionExplorer_MouseDown);
            this.tvSolutionExplorer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvSolutionExplorer_KeyDown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefresh,
            this.btnActiveModel,
            this.btnOpen});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.ShowItemToolTips = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(180, 70);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(179, 22);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnActiveModel
            // 
            this.btnActiveModel.Name = "btnActiveModel";
            this.btnActiveModel.Size = new System.Drawing.Size(179, 22);
            this.btnActiveModel.Text = "Set as Active Model";
            this.btnActiveModel.Click += new System.EventHandler(this.btnActiveModel_Click);
            // 
            // btnOpen
            // 
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(179, 22);
            this.btnOpen.Text = "Open";
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // SolutionExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 269);
            this.Controls.Add(this.tvSolutionExplorer);
            this.HideOnClose = true;
            this.Name = "SolutionExplorer";
            this.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.TabText = "Product Line";
            this.Text = "Product Line";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // Detaches from the static Refresh event so the event no longer references this
            // disposed window.
            ConfigManager.Refresh -= this.ReloadTemplates;
            base.Dispose(disposing);
        }

        /// <summary>
        /// A root node reloads the whole solution. Any other folder is removed, rebuilt from the
        /// path in its ToolTipText and appended to its parent, so it ends up last among its
        /// siblings. If the directory no longer exists, the node stays removed.
        /// </summary>
        private void RefreshFolder(TreeNode folderNode)
        {
            if (folderNode.Parent == null)
            {
                this.LoadSolution();
                return;
            }

            TreeNode parentNode = folderNode.Parent;
            folderNode.Parent.Nodes.Remove(folderNode);

            string folderPath = folderNode.ToolTipText;

            TreeNode refreshedNode = null;
            if (Directory.Exists(folderPath))
            {
                DirectoryInfo di = new DirectoryInfo(folderPath);

                refreshedNode = new TreeNode();
                refreshedNode.Text = di.Name;
                refreshedNode.Tag = "FOLDER";
                refreshedNode.ToolTipText = folderPath;
                refreshedNode.Expand();

                this.LoadFolder(refreshedNode, di);
            }

            if (refreshedNode == null)
            {
                return;
            }

            this.tvSolutionExplorer.BeginUpdate();
            parentNode.Nodes.Add(refreshedNode);
            this.tvSolutionExplorer.EndUpdate();
        }

        public void SelectModel(string modelPath)
        {
            this.LoadSolution();
            // The tree is rebuilt first, so the match is made against fresh nodes under the root
            // child named "Models". A model matches when its Tag, the full file path, equals
            // modelPath exactly.
            foreach (TreeNode modelNode in this.tvSolutionExplorer.Nodes[0].Nodes["Models"].Nodes)
            {
                if (modelNode.Tag.Equals(modelPath))
                {
                    if (this.ActiveModelNode != null)
                    {
                        this.ActiveModelNode.ForeColor = Color.Black;
                    }

                    this.ActiveModelNode = modelNode;
                    modelNode.Parent.Expand();
                    modelNode.ForeColor = Color.Red;
                }
            }

            // The rebuild above restored every checkbox, so they are hidden again.
            this.HideCheckBoxes(this.tvSolutionExplorer.Nodes[0]);
        }

        private void LoadSolution()
        {
            this.tvSolutionExplorer.Nodes.Clear();

            // Root Path
            string rootPath = this.basePath + "\\Product Line";

            TreeNode root = null;
            if (Directory.Exists(rootPath))
            {
                DirectoryInfo di = new DirectoryInfo(rootPath);

                root = new TreeNode();
                root.Text = di.Name;
                root.Tag = "FOLDER";
                root.ToolTipText = rootPath;
                root.Expand();

                this.LoadFolder(root, di);
            }

            Cursor.Current = Cursors.WaitCursor;
            this.tvSolutionExplorer.BeginUpdate();

            if (root != null)
                this.tvSolutionExplorer.Nodes.Add(root);
            
            this.tvSolutionExplorer.EndUpdate();
            Cursor.Current = Cursors.Default;

            
        }

        /// <summary>
        /// Adds a folder's files first and then its subfolders, recursing into each, so within a
        /// folder files are listed before folders.
        /// </summary>
        private void LoadFolder(TreeNode rootNode, DirectoryInfo folder)
        {
            FileInfo[] files = folder.GetFiles();
            foreach (FileInfo file in files)
            {
                TreeNode fn = new TreeNode();
                fn.Text = file.Name;
                // File nodes carry the full path in Tag and the file name in Text; other methods
                // rely on both.
                fn.Tag = file.FullName;

                // Extensions are compared upper-cased, so the match ignores case. For example,
                // "Order.Xslt" gives ".XSLT" and image 1; an extension not listed falls through to
                // image 8.
                if (file.Extension.ToUpper().Equals(".XSL") || file.Extension.ToUpper().Equals(".XSLT"))
                {
                    fn.ImageIndex = 1;
                    fn.SelectedImageIndex = 1;
                    // Only template nodes get a Name, holding their directory.
                    fn.Name = file.DirectoryName;
                }
                else if (file.Extension.ToUpper().Equals(".XEML"))
                {
                    fn.ImageIndex = 2;
                    fn.SelectedImageIndex = 2;
                }
                else if (file.Extension.ToUpper().Equals(".CS"))
                {
                    fn.ImageIndex = 3;
                    fn.SelectedImageIndex = 3;
                }
                else if (file.Extension.ToUpper().Equals(".VB"))
                {
                    fn.ImageIndex = 4;
                    fn.SelectedImageIndex = 4;
                }
                else if (file.Extension.ToUpper().Equals(".HTM") || file.Extension.ToUpper().Equals(".HTML"))
                {
                    fn.ImageIndex = 5;
                    fn.SelectedImageIndex = 5;
                }
                else if (file.Extension.ToUpper().Equals(".XML"))
                {
                    fn.ImageIndex = 6;
                    fn.SelectedImageIndex = 6;
                }
                else if (file.Extension.ToUpper().Equals(".ASPX"))
                {
                    fn.ImageIndex = 7;
                    fn.SelectedImageIndex = 7;
                }
                else if (file.Extension.ToUpper().Equals(".JS"))
                {
                    fn.ImageIndex = 9;
                    fn.SelectedImageIndex = 9;
                }
                else if (file.Extension.ToUpper().Equals(".DOC"))
                {
                    fn.ImageIndex = 10;
                    fn.SelectedImageIndex = 10;
                }
                else if (file.Extension.ToUpper().Equals(".PDF"))
                {
                    fn.ImageIndex = 11;
                    fn.SelectedImageIndex = 11;
                }
                else if (file.Extension.ToUpper().Equals(".JAVA"))
                {
                    fn.ImageIndex = 12;
                    fn.SelectedImageIndex = 12;
                }
                else if (file.Extension.ToUpper().Equals(".PHP"))
                {
                    fn.ImageIndex = 13;
                    fn.SelectedImageIndex = 13;
                }
                else if (file.Extension.ToUpper().Equals(".SQL"))
                {
                    fn.ImageIndex = 14;
                    fn.SelectedImageIndex = 14;
                }
                else if (file.Extension.ToUpper().Equals(".SWF"))
                {
                    fn.ImageIndex = 15;
                    fn.SelectedImageIndex = 15;
                }
                else
                {
                    fn.ImageIndex = 8;
                    fn.SelectedImageIndex = 8;
                }
                rootNode.Nodes.Add(fn);
            }

            DirectoryInfo[] subFolders = folder.GetDirectories();
            foreach (DirectoryInfo subFolder in subFolders)
            {
                TreeNode tn = new TreeNode();

                tn.Text = subFolder.Name;
                // Folder nodes are tagged "FOLDER", named by folder name for lookups such as
                // Nodes["Models"], and keep the full path in ToolTipText for RefreshFolder.
                tn.Tag = "FOLDER";
                tn.Name = subFolder.Name;
                tn.ToolTipText = subFolder.FullName;

                rootNode.Nodes.Add(tn);

                // A folder named "Templates" is expanded once it receives a subfolder.
                if (rootNode.Text == "Templates")
                    rootNode.Expand();

                this.LoadFolder(tn, subFolder);
            }
        }

        private void tvSolutionExplorer_DoubleClick(object sender, EventArgs e)
        {
            this.OpenSelectedNode();
        }

        public IList<TemplateInfo> Templates
        {
            get
            {
                // Returns a new list, so callers cannot change the selection through it.
                return new List<TemplateInfo>(this.selectedTemplates.Values);
            }
        }

        /// <summary>
        /// Static, so every SolutionExplorer instance shares it; Opening overwrites it each time.
        /// </summary>
        private static TreeNode contextNode = null;

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            contextNode = this.tvSolutionExplorer.SelectedNode;

            if (contextNode != null)
            {
                string tag = contextNode.Tag.ToString();

                // Files show Open and hide Refresh. Active Model appears only for .xeml and .xml
                // files. Folders show only Refresh.
                if (!tag.Equals("FOLDER"))
                {
                    this.contextMenuStrip1.Items["btnRefresh"].Visible = false;

                    this.contextMenuStrip1.Items["btnOpen"].Visible = true;

                    FileInfo fi = new FileInfo(contextNode.Text);
                    string ext = fi.Extension.ToLower();
                    if (ext.Equals(".xeml") || ext.Equals(".xml"))
                    {
                        this.contextMenuStrip1.Items["btnActiveModel"].Visible = true;
                    }
                    else
                    {
                        this.contextMenuStrip1.Items["btnActiveModel"].Visible = false;
                    }
                }
                else
                {
                    this.contextMenuStrip1.Items["btnRefresh"].Visible = true;

                    this.contextMenuStrip1.Items["btnActiveModel"].Visible = false;

                    this.contextMenuStrip1.Items["btnOpen"].Visible = false;
                }
            }
            else
            {
                // Right-clicking empty space selects no node, and no command acts without one.
                e.Cancel = true;
            }
        }

        private void tvSolutionExplorer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                this.tvSolutionExplorer.SelectedNode = this.tvSolutionExplorer.GetNodeAt(e.X, e.Y);
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.tvSolutionExplorer.SelectedNode;

            this.RefreshFolder(selectedNode);

            // RefreshFolder creates new native items with checkboxes showing, so the whole tree is
            // hidden again.
            HideCheckBoxes(tvSolutionExplorer.Nodes[0]);
        }

        /// <summary>
        /// Nodes with children always lose their checkbox and are walked recursively. A leaf keeps
        /// it only when its text ends in .xsl or .xslt, so "Report.xslt" stays checkable and
        /// "Model.xeml" does not.
        /// </summary>
        private void HideCheckBoxes(TreeNode tn)
        {
            if (tn.Nodes.Count > 0)
            {
                this.HideCheckBox(tn);

                foreach (TreeNode subTn in tn.Nodes)
                {
                    HideCheckBoxes(subTn);
                }
            }
            else
            {
                FileInfo fi = new FileInfo(tn.Text);
                string ext = fi.Extension.ToLower();
                if (!ext.Equals(".xslt") && !ext.Equals(".xsl"))
                {
                    this.HideCheckBox(tn);
                }
            }
        }
        
        private void tvSolutionExplorer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Space))
            {
                // Space toggles a checkbox in a TreeView, so suppressing it means checks change
                // only by mouse.
                e.SuppressKeyPress = true;
            }
        }

        private void btnActiveModel_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.tvSolutionExplorer.SelectedNode;

            // Only one node is red at a time: the previous one goes back to black first.
            if (this.ActiveModelNode != null)
            {
                this.ActiveModelNode.ForeColor = Color.Black;
            }

            this.ActiveModelNode = selectedNode;

            selectedNode.ForeColor = Color.Red;

            // The command leaves no node selected.
            this.tvSolutionExplorer.SelectedNode = null;
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            this.OpenSelectedNode();
        }

        /// <summary>
        /// Folders are ignored; a file's full path goes to MainForm.OpenDocument. This assumes the
        /// window is hosted in a MainForm.
        /// </summary>
        private void OpenSelectedNode()
        {
            if (this.tvSolutionExplorer.SelectedNode != null)
            {
                string nodeValue = this.tvSolutionExplorer.SelectedNode.Tag.ToString();

                if (nodeValue.Equals("FOLDER"))
                {
                    return;
                }

                ((MainForm)this.ParentForm).OpenDocument(nodeValue);
            }
        }

        private void ReloadTemplates(object sender, EventArgs e)
        {
            // The keys are copied first because the loop replaces and removes entries, which would
            // invalidate an enumerator over Keys.
            List<string> templateKeys = new List<string>(this.selectedTemplates.Keys);
            for (int i = 0; i < templateKeys.Count; i++)
            {
                string key = templateKeys[i];
                // Each key is passed back to GetTemplate so the selection holds the current
                // configuration's TemplateInfo.
                selectedTemplates[key] = ConfigManager.Instance.GetTemplate(key);
                // A template removed from the configuration is no longer selected.
                if (selectedTemplates[key] == null)
                    selectedTemplates.Remove(key);
            }
        }
    }
}
