/*
 * Shows the Product Line folder under the application base directory as a checkbox tree in which
 * only .xsl and .xslt files keep a visible checkbox. SetCheckNode hides every other checkbox
 * through a raw TVM_SETITEM message and has to run again after every rebuild. Checking a template
 * loads it through ConfigurationManager and records it in a dictionary keyed by path plus name,
 * which the Templates property hands out as a copy. Selecting a template raises TemplateChanged,
 * double-clicking a file opens it in the MainForm, and the context menu refreshes a folder or
 * marks an .xeml or .xml file as the active model in red. A static ConfigurationManager.Refresh
 * subscription reloads the checked templates after configuration changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.ComponentModel;
using LatticeFramework.Core;
using System.IO;
using System.Runtime.InteropServices;


using System.Windows.Forms.Themes;

namespace LatticeFramework.WindowsUI
{
    public class SolutionExplorer : DockContent
    {
        private IContainer components;
        private TreeView tvSolutionExplorer;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem btnRefresh;
        private ImageList imageList1;
        /// <summary>
        /// The node currently drawn red as the active model; set by Set as Active Model and by
        /// LoadTree, which both turn the previous one back to black.
        /// </summary>
        public TreeNode ActiveNode;
        private ToolStripMenuItem btnActiveModel;

        private IList<TemplateInfo> templates = new List<TemplateInfo>();
        /// <summary>
        /// Checked templates keyed by Path + Name; the AfterCheck handler adds and removes them and
        /// ConfigurationManager_Refresh reloads them.
        /// </summary>
        private Dictionary<string, TemplateInfo> dictTemplates = new Dictionary<string, TemplateInfo>();


        /// <summary>
        /// Backing delegate for TemplateChanged, read by OnTemplateChanged.
        /// </summary>
        private event EventHandler _TemplateChanged;
        public event EventHandler TemplateChanged
        {
            add { _TemplateChanged += value; }
            remove { _TemplateChanged -= value; }
        }

        private ActiveDataObject activeDataObject = new ActiveDataObject();
        /// <summary>
        /// Root of the Product Line folder path.
        /// </summary>
        private string applicationStarupPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Win32 SendMessage, used to send TVM_SETITEM directly to the tree view's window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

        public const Int32 TV_FIRST = 0x1100;
        /// <summary>
        /// TVM_SETITEM changes one tree item; with TVIF_STATE in mask only state and stateMask are
        /// applied.
        /// </summary>
        public const Int32 TVM_SETITEM = TV_FIRST + 63;
        public const Int32 TVIF_STATE = 0x0008;
        /// <summary>
        /// The state image index lives in these bits; setting them to 0 removes the item's state
        /// image, which in a checkbox tree is its checkbox.
        /// </summary>
        public const Int32 TVIS_STATEIMAGEMASK = 0xF000;

        /// <summary>
        /// Managed mirror of the native TVITEM, laid out sequentially so it can be marshalled to
        /// unmanaged memory; SetUncheckCheckBox fills only mask, hItem, state and stateMask.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }


        public SolutionExplorer()
        {
            InitializeComponent();

            // Handles user checks only; programmatic changes arrive with TreeViewAction.Unknown,
            // so the unchecking below does not re-enter this logic.
            tvSolutionExplorer.AfterCheck += new TreeViewEventHandler((sender, e) =>
            {
                if (e.Action != TreeViewAction.Unknown)
                {
                    // Node text is the file name, so its extension decides whether the node is a
                    // template.
                    FileInfo f = new FileInfo(e.Node.Text);
                    if (f.Extension.ToLower() == ".xslt" || f.Extension.ToLower() == ".xsl")
                    {
                        // The node's Tag holds the file's full path.
                        TemplateInfo template = ConfigurationManager.Instance.LoadTemplate(e.Node.Tag.ToString());
                        if (template == null)
                        {
                            string msg = "Please add the selected template to the template repository first.";
                            DialogResult result = MessageBox.Show(msg, "Template Checking", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            if (result == DialogResult.OK)
                            {
                                e.Node.Checked = false;
                                return;
                            }
                        }
                        // IsInclude mirrors the checkbox on the loaded TemplateInfo.
                        template.IsInclude = e.Node.Checked;
                        if (e.Node.Checked)
                        {
                            // Keyed by Path + Name; a template checked again is not added twice.
                            if (!dictTemplates.ContainsKey(template.Path + template.Name))
                                dictTemplates.Add(template.Path + template.Name, template);
                        }
                        else
                        {
                            dictTemplates.Remove(template.Path + template.Name);
                        }

                        // Selecting the node fires AfterSelect, which raises TemplateChanged for
                        // it.
                        tvSolutionExplorer.SelectedNode = e.Node;
                    }                
                }
            });

            PopulateTree();
            // Order matters: checkboxes are hidden after the tree exists; the root is hidden
            // first, then SetCheckNode covers folders and non-template files.
            // Without a Product Line folder the tree is empty.
            if (tvSolutionExplorer.Nodes.Count > 0)
            {
                SetUncheckCheckBox(tvSolutionExplorer.Nodes[0]);
                SetCheckNode(tvSolutionExplorer.Nodes[0]);
            }

            // A static event: this panel stays subscribed until Dispose removes the handler.
            ConfigurationManager.Refresh += this.ConfigurationManager_Refresh;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Removes the static subscription made in the constructor.
            ConfigurationManager.Refresh -= this.ConfigurationManager_Refresh;
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SolutionExplorer));
            this.tvSolutionExplorer = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.btnActiveModel = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvSolutionExplorer
            // 
            this.tvSolutionExplorer.CheckBoxes = true;
            this.tvSolutionExplorer.ContextMenuStrip = this.contextMenuStrip1;
            this.tvSolutionExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvSolutionExplorer.ImageIndex = 0;
            this.tvSolutionExplorer.ImageList = this.imageList1;
            this.tvSolutionExplorer.Location = new System.Drawing.Point(0, 3);
            this.tvSolutionExplorer.Name = "tvSolutionExplorer";
            this.tvSolutionExplorer.SelectedImageIndex = 0;
            this.tvSolutionExplorer.Size = new System.Drawing.Size(289, 263);
            this.tvSolutionExplorer.TabIndex = 0;
            this.tvSolutionExplorer.DoubleClick += new System.EventHandler((sender, e) =>
            {
                if (tvSolutionExplorer.SelectedNode != null)
                {
                    string fileName = tvSolutionExplorer.SelectedNode.Tag.ToString();
                    if (fileName == "FOLDER")
                        return;

                    ((MainForm)ParentForm).LoadDocument(fileName);
                }
            });
            this.tvSolutionExplorer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSolutionExplorer_AfterSelect);
            this.tvSolutionExplorer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvSolutionExplorer_KeyDown);
            this.tvSolutionExplorer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvSolutionExplorer_MouseDown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefresh,
            this.btnActiveModel});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.ShowItemToolTips = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(180, 48);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(179, 22);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(ReloadFolder);
            // 
            // btnActiveModel
            // 
            this.btnActiveModel.Name = "btnActiveModel";
            this.btnActiveModel.Size = new System.Drawing.Size(179, 22);
            this.btnActiveModel.Text = "Set as Active Model";
            this.btnActiveModel.Click += new System.EventHandler(this.btnActiveModel_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "folder2.png");
            this.imageList1.Images.SetKeyName(1, "xlst.png");
            this.imageList1.Images.SetKeyName(2, "");
            this.imageList1.Images.SetKeyName(3, "DocumentHS.png");
            // 
            // SolutionExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 269);
            this.Controls.Add(this.tvSolutionExplorer);
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SolutionExplorer";
            this.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.TabText = "Product Line";
            this.Text = "Product Line";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Copies the delegate to a local before the null check, then raises TemplateChanged with a
        /// TemplateChangedEventArgs carrying the template.
        /// </summary>
        public void OnTemplateChanged(TemplateInfo template)
        {
            EventHandler handler = _TemplateChanged;
            if (handler != null)
            {
                TemplateChangedEventArgs e = new TemplateChangedEventArgs();
                e.Template = template;
                handler(this, e);
            }
        }

        /// <summary>
        /// Hides one node's checkbox: the TVITEM is copied into unmanaged memory for SendMessage
        /// and freed as soon as the call returns.
        /// </summary>
        private void SetUncheckCheckBox(TreeNode n)
        {
            TVITEM tvi = new TVITEM();

            // The native item handle tells TVM_SETITEM which item to change.
            tvi.hItem = n.Handle;
            tvi.mask = TVIF_STATE;
            tvi.stateMask = TVIS_STATEIMAGEMASK;
            tvi.state = 0;

            IntPtr ptrvi = Marshal.AllocHGlobal(Marshal.SizeOf(tvi));
            Marshal.StructureToPtr(tvi, ptrvi, false);

            SendMessage(tvSolutionExplorer.Handle, TVM_SETITEM, IntPtr.Zero, ptrvi);
            Marshal.FreeHGlobal(ptrvi);
        }

        /// <summary>
        /// Clears the main form's property grid on every selection, then raises TemplateChanged
        /// when the node is an .xsl or .xslt file that ConfigurationManager can load.
        /// </summary>
        private void tvSolutionExplorer_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // No host form means no property grid to clear.
            if (ParentForm == null)
                return;

            ((MainForm)ParentForm).dockProperty.propertyGrid.SelectedObject = null;

            // Folder nodes carry the tag FOLDER instead of a path.
            string fileName = e.Node.Tag.ToString();
            if (fileName == "FOLDER")
                return;
            
            FileInfo file = new FileInfo(fileName);
            if (file.Extension.ToLower() == ".xslt" || file.Extension.ToLower() == ".xsl")
            {

                TemplateInfo template = ConfigurationManager.Instance.LoadTemplate(e.Node.Tag.ToString());
                if (template != null)
                {
                    OnTemplateChanged(template);
                }
            }
        }


        /// <summary>
        /// Replaces a folder node with a fresh scan of its directory; the root rebuilds the whole
        /// tree. A folder deleted on disk just disappears.
        /// </summary>
        private void ReloadTree(TreeNode treeNode)
        {
            if (treeNode.Parent == null)
            {
                PopulateTree();
                return;
            }
            // Kept first because treeNode.Parent is null once the node is removed.
            TreeNode parent = treeNode.Parent;
            treeNode.Parent.Nodes.Remove(treeNode);
            // Folder nodes keep their full path in ToolTipText.
            string path = treeNode.ToolTipText;
            TreeNode solutionNode = null;
            if (Directory.Exists(path))
            {
                DirectoryInfo dinfo = new DirectoryInfo(path);
                solutionNode = new TreeNode();
                solutionNode.Text = dinfo.Name;
                solutionNode.Tag = "FOLDER";
                solutionNode.ToolTipText = path;
                solutionNode.Expand();
                PopulateTreeView(solutionNode, dinfo);
            }
            if (solutionNode == null)
                return;
            tvSolutionExplorer.BeginUpdate();
            // The rebuilt folder is appended after all of the parent's existing children.
            parent.Nodes.Add(solutionNode);
            tvSolutionExplorer.EndUpdate();
        }

        /// <summary>
        /// Rebuilds the tree and marks as active the node in the root's Models folder whose Tag, a
        /// full file path, equals nodeName, expanding that folder.
        /// </summary>
        public void LoadTree(string nodeName)
        {
            PopulateTree();
            // Nodes["Models"] finds the child by Name, which PopulateTreeView sets to the folder
            // name; only direct children of Models are searched.
            foreach (TreeNode node in tvSolutionExplorer.Nodes[0].Nodes["Models"].Nodes)
            {
                if (node.Tag.Equals(nodeName))
                {
                    if (ActiveNode != null)
                    {
                        ActiveNode.ForeColor = System.Drawing.Color.Black;
                    }
                    ActiveNode = node;
                    node.Parent.Expand();
                    node.ForeColor = System.Drawing.Color.Red;
                }
            }
            // Rebuilt nodes have visible checkboxes again, so they are hidden anew.
            SetCheckNode(tvSolutionExplorer.Nodes[0]);
        }

        /// <summary>
        /// Clears and rebuilds the whole tree from disk; if the Product Line folder does not exist
        /// the tree stays empty.
        /// </summary>
        private void PopulateTree()
        {
            tvSolutionExplorer.Nodes.Clear();
            string solutionPath = applicationStarupPath + "\\Product Line";
            TreeNode solutionNode = null;
            if (Directory.Exists(solutionPath))
            {
                DirectoryInfo dinfo = new DirectoryInfo(solutionPath);
                solutionNode = new TreeNode();
                solutionNode.Text = dinfo.Name;
                solutionNode.Tag = "FOLDER";
                solutionNode.ToolTipText = solutionPath;
                solutionNode.Expand();
                PopulateTreeView(solutionNode, dinfo);
            }
            Cursor.Current = Cursors.WaitCursor;
            tvSolutionExplorer.BeginUpdate();
            if (solutionNode != null)
                tvSolutionExplorer.Nodes.Add(solutionNode);
            tvSolutionExplorer.EndUpdate();
            Cursor.Current = Cursors.Default;
        }


        /// <summary>
        /// Adds every file of the directory as a leaf, then every subdirectory as a FOLDER node
        /// filled recursively, so files come before folders at each level.
        /// </summary>
        private void PopulateTreeView(TreeNode solutionNode, DirectoryInfo dinfo)
        {
            FileInfo[] files = dinfo.GetFiles();
            TreeNode treeNode;
            foreach (FileInfo file in files)
            {

                treeNode = new TreeNode();
                treeNode.Text = file.Name;
                treeNode.Tag = file.FullName;

                // Example: a.XSLT and b.xsl both get image 1, .xeml files image 2, any other file
                // image 3; ToUpper makes the comparison case-insensitive.
                if (file.Extension.ToUpper() == ".XSL" || file.Extension.ToUpper() == ".XSLT")
                {
                    treeNode.ImageIndex = 1;
                    treeNode.SelectedImageIndex = 1;
                    // Template nodes also take their containing directory as Name.
                    treeNode.Name = file.DirectoryName;
                }
                else if (file.Extension.ToUpper() == ".XEML")
                {
                    treeNode.ImageIndex = 2;
                    treeNode.SelectedImageIndex = 2;
                }
                else
                {
                    treeNode.ImageIndex = 3;
                    treeNode.SelectedImageIndex = 3;
                }

                solutionNode.Nodes.Add(treeNode);
            }

            DirectoryInfo[] subdirs = dinfo.GetDirectories();
            TreeNode subTreeNode;
            foreach (DirectoryInfo subdir in subdirs)
            {

                subTreeNode = new TreeNode();
                subTreeNode.Text = subdir.Name;
                subTreeNode.Tag = "FOLDER";
                // Name is the plain folder name, which LoadTree uses to find Models; ToolTipText
                // keeps the full path for ReloadTree.
                subTreeNode.Name = subdir.Name;
                subTreeNode.ToolTipText = subdir.FullName;
                solutionNode.Nodes.Add(subTreeNode);

                // A folder named Templates is expanded once it has at least one subfolder.
                if (solutionNode.Text == "Templates")
                {
                    solutionNode.Expand();
                }
                PopulateTreeView(subTreeNode, subdir);
            }
        }

        /// <summary>
        /// Returns a new list of the checked templates, so callers cannot change the checked set
        /// through it.
        /// </summary>
        public IList<TemplateInfo> Templates
        {
            get { return new List<TemplateInfo>(dictTemplates.Values); }
        }

        /// <summary>
        /// Static, so every SolutionExplorer shares it; each menu opening overwrites it.
        /// </summary>
        private static TreeNode treeNode;
        /// <summary>
        /// Shows Refresh only for folders and Set as Active Model only for files ending in .xeml or
        /// .xml.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            treeNode = tvSolutionExplorer.SelectedNode;
            if (treeNode != null)
            {
                string path = treeNode.Tag.ToString();

                if (path != "FOLDER")
                {
                    this.contextMenuStrip1.Items["btnRefresh"].Visible = false;
                    // The extension is taken from the node's text, which is the file name.
                    FileInfo file = new FileInfo(treeNode.Text);
                    switch (file.Extension.ToLower())
                    {
                        case ".xeml":
                        case ".xml":
                            this.contextMenuStrip1.Items["btnActiveModel"].Visible = true;
                            break;
                        default:
                            this.contextMenuStrip1.Items["btnActiveModel"].Visible = false;
                            break;
                    }
                }
                else
                {
                    this.contextMenuStrip1.Items["btnRefresh"].Visible = true;
                    this.contextMenuStrip1.Items["btnActiveModel"].Visible = false;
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
                tvSolutionExplorer.SelectedNode = tvSolutionExplorer.GetNodeAt(e.X, e.Y);
            }
        }

        /// <summary>
        /// Refreshes the selected folder, then hides checkboxes again across the whole tree, since
        /// rescanned nodes come back with checkboxes.
        /// </summary>
        private void ReloadFolder(object sender, EventArgs e)
        {
            TreeNode solutionNode = tvSolutionExplorer.SelectedNode;
            ReloadTree(solutionNode);
            SetCheckNode(tvSolutionExplorer.Nodes[0]);
        }

        /// <summary>
        /// Recursively hides checkboxes on every node with children and on every leaf whose text
        /// does not end in .xsl or .xslt; example: an empty folder Models has extension "" and
        /// loses its checkbox, while a.xslt keeps its own.
        /// </summary>
        private void SetCheckNode(TreeNode treeNode)
        {
            if (treeNode.Nodes.Count > 0)
            {
                SetUncheckCheckBox(treeNode);
                foreach (TreeNode node in treeNode.Nodes)
                {
                    SetCheckNode(node);
                }
            }
            else
            {
                FileInfo f = new FileInfo(treeNode.Text);
                string ext = f.Extension.ToLower();
                if (ext != ".xslt" && ext != ".xsl")
                {
                    SetUncheckCheckBox(treeNode);
                }
            }
        }

        private void tvSolutionExplorer_KeyDown(object sender, KeyEventArgs e)
        {
            // Space would toggle the selected node's checkbox in a checkbox tree; suppressing it
            // leaves checking to the mouse.
            if (e.KeyCode == Keys.Space)
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Moves the red active marker from the previous node to the selected one and then clears
        /// the selection.
        /// </summary>
        private void btnActiveModel_Click(object sender, EventArgs e)
        {
            TreeNode treeNode = tvSolutionExplorer.SelectedNode;
            if (ActiveNode != null)
            {
                ActiveNode.ForeColor = System.Drawing.Color.Black;
            }                      
            ActiveNode = treeNode;
            treeNode.ForeColor = System.Drawing.Color.Red;
            tvSolutionExplorer.SelectedNode = null;
        }

        /// <summary>
        /// Reloads each checked template by its key after configuration changes, keeping the
        /// checked set, less any template removed, while refreshing its content.
        /// </summary>
        private void ConfigurationManager_Refresh(object sender, EventArgs e)
        {
            // Iterates a copy of the keys because the loop replaces and removes entries, which
            // would break enumeration of the live Keys collection.
            List<string> templatePaths = new List<string>(dictTemplates.Keys);

            for (int i = 0; i < templatePaths.Count; i++)
            {
                string path = templatePaths[i];
                dictTemplates[path] = ConfigurationManager.Instance.LoadTemplate(path);
                // A template removed from the configuration is no longer checked.
                if (dictTemplates[path] == null)
                    dictTemplates.Remove(path);
            }
        }
    }

}
