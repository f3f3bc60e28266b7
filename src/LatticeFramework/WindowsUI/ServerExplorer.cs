/*
 * Shows connected data sources as a tree of database objects and offers context-menu commands per
 * node. PopulateTree(DataObject) adds one root per data source, keeps a clone of its DataObject
 * keyed by Id and caches that server's context-menu XML. The root node's Name and ToolTipText
 * carry that Id and the data source name for later lookups. Nodes tagged entity load their
 * children the first time they expand. Each time the menu opens, the selected node's root picks
 * the cached XML and a generate submenu is rebuilt from it; its items and Export Schema Metadata
 * map the selected node back to a DataObject through the root's clone and the node's Name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using ICSharpCode.TextEditor;
using System.IO;
using System.ComponentModel;
using LatticeFramework.Core;
using System.Xml;
using DataObject = LatticeFramework.Core.DataObject;


using System.Windows.Forms.Themes;

namespace LatticeFramework.WindowsUI
{
    public class ServerExplorer : DockContent
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView tvServerExplorer;

        /// <summary>
        /// Clones of each root DataObject keyed by its Id, which is also the Name of its root tree
        /// node; Export and code generation look up the selected node's data here.
        /// </summary>
        private Dictionary<string, DataObject> dataObjects = new Dictionary<string, DataObject>();

        /// <summary>
        /// Context-menu XML per server, keyed by the DataObject's Top.Id and loaded at most once
        /// per key.
        /// </summary>
        private Dictionary<string, XmlNode> contextMenus = new Dictionary<string, XmlNode>();

        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem btnDisconnect;
        private ImageList imageList1;
        private ToolStripMenuItem btnExportSchemaMetadata;
        /// <summary>
        /// Node the context menu was opened on; Disconnect removes this node from the tree.
        /// </summary>
        private TreeNode selectedNode;
        /// <summary>
        /// Menu XML for the root whose context menu is opening; the tag switch checks its text
        /// attribute to decide whether the generate item shows.
        /// </summary>
        private XmlNode currentNode;
        /// <summary>
        /// Base directory substituted for %basepath% in template paths.
        /// </summary>
        private string applicationStarupPath = AppDomain.CurrentDomain.BaseDirectory;

        public ServerExplorer()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout, plus two inline handlers: Disconnect removes the captured node, and
        /// Export Schema Metadata opens a MetadataForm for the selected node's DataObject.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerExplorer));
            this.tvServerExplorer = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnExportSchemaMetadata = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvServerExplorer
            // 
            this.tvServerExplorer.ContextMenuStrip = this.contextMenuStrip1;
            this.tvServerExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvServerExplorer.ImageIndex = 0;
            this.tvServerExplorer.ImageList = this.imageList1;
            this.tvServerExplorer.Location = new System.Drawing.Point(3, 3);
            this.tvServerExplorer.Name = "tvServerExplorer";
            this.tvServerExplorer.SelectedImageIndex = 0;
            this.tvServerExplorer.Size = new System.Drawing.Size(289, 263);
            this.tvServerExplorer.TabIndex = 0;
            this.tvServerExplorer.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvServerExplorer_BeforeExpand);
            this.tvServerExplorer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvServerExplorer_AfterSelect);
            this.tvServerExplorer.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvServerExplorer_ItemDrag);
            this.tvServerExplorer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvServerExplorer_MouseDown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDisconnect,
            this.btnExportSchemaMetadata});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(207, 70);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(206, 22);
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.Visible = false;
            this.btnDisconnect.Click += new System.EventHandler((sender, e)=>{ this.tvServerExplorer.Nodes.Remove(this.selectedNode); });
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "database_16x16.gif");
            this.imageList1.Images.SetKeyName(1, "folder2.png");
            this.imageList1.Images.SetKeyName(2, "db2.png");
            this.imageList1.Images.SetKeyName(3, "TableHS.png");
            this.imageList1.Images.SetKeyName(4, "View.bmp");
            this.imageList1.Images.SetKeyName(5, "database_table.png");
            this.imageList1.Images.SetKeyName(6, "column.png");
            this.imageList1.Images.SetKeyName(7, "Index.png");
            this.imageList1.Images.SetKeyName(8, "Trigger.png");
            this.imageList1.Images.SetKeyName(9, "pk.png");
            this.imageList1.Images.SetKeyName(10, "fk.png");
            this.imageList1.Images.SetKeyName(11, "CheckConstraint.png");
            this.imageList1.Images.SetKeyName(12, "UniqueConstraint.png");
            this.imageList1.Images.SetKeyName(13, "RelationshipsHS.png");
            this.imageList1.Images.SetKeyName(14, "DataContainer_NewRecordHS.png");
            this.imageList1.Images.SetKeyName(15, "Schemas.png");
            this.imageList1.Images.SetKeyName(16, "Schema.png");
            this.imageList1.Images.SetKeyName(17, "script_(start)_16x16.gif");
            // 
            // btnExportSchemaMetadata
            // 
            this.btnExportSchemaMetadata.Name = "btnExportSchemaMetadata";
            this.btnExportSchemaMetadata.Size = new System.Drawing.Size(206, 22);
            this.btnExportSchemaMetadata.Text = "Export Schema Metadata";

            this.btnExportSchemaMetadata.Click += new EventHandler((object s, EventArgs arg) =>
            {

                TreeNode selectedNode = this.tvServerExplorer.SelectedNode;

                DataObject metadataObject = dataObjects[GetRootNode(selectedNode).Name];
                DataObject subDataObject = metadataObject.GetByKey(selectedNode.Name);
                subDataObject.DataSource = metadataObject.DataSource;

                MetadataForm metadataForm = new MetadataForm(subDataObject);

                metadataForm.ShowDialog();
                metadataForm.Dispose();

            });
            // 
            // ServerExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 269);
            this.Controls.Add(this.tvServerExplorer);
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ServerExplorer";
            this.Padding = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.TabText = "Server Explorer";
            this.Text = "Server Explorer";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Fills nodes tagged entity the first time they expand; other nodes already hold their
        /// full subtree from PopulateTree.
        /// </summary>
        private void tvServerExplorer_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode treeNode = e.Node;

            if (treeNode.Tag.ToString() != "entity")
                return;

            Cursor.Current = Cursors.WaitCursor;
            // Loads only when the node holds exactly one child that has no children of its own;
            // LoadChildNodes then clears that child and adds the loaded ones.
            if (treeNode.Nodes.Count == 1 && treeNode.Nodes[0].Nodes.Count == 0)
            {
                LoadChildNodes(treeNode);
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Asks the engine for the root's data source to load columns, passing this node's text and
        /// its grandparent's text, then replaces the node's children with the result.
        /// </summary>
        void LoadChildNodes(TreeNode node)
        {
            // The root node's ToolTipText holds the data source name set in
            // PopulateTree(DataObject).
            string dataSourceName = GetRootNode(node).ToolTipText;
            IDatabaseEngine databaseEngine = DatasourceFactory.Instance.Create(dataSourceName);
            DataObject dataObject = databaseEngine.LoadColumns(node.Text, node.Parent.Parent.Text);
            node.Nodes.Clear();
            this.PopulateTree(node, dataObject);
        }

        public void PopulateTree(DataObject dataObject)
        {
            // Dictionary.Add throws if a data source with the same Id has already been added.
            dataObjects.Add(dataObject.Id, dataObject.Clone());

            Cursor.Current = Cursors.WaitCursor;
            tvServerExplorer.BeginUpdate();

            string serverKey = dataObject.Top.Id;
            // Only the first DataObject with a given Top.Id loads the menu XML; that load also
            // leaves currentNode pointing at it.
            if (!contextMenus.ContainsKey(serverKey))
            {
                currentNode = ConfigurationManager.Instance.LoadContextMenu(dataObject.DataSource);
                contextMenus.Add(serverKey, currentNode);
            }

            TreeNode serverNode = new TreeNode(dataObject.Text);
            serverNode.Tag = dataObject.Tag;
            serverNode.Name = dataObject.Id;
            serverNode.ToolTipText = dataObject.DataSource;
            serverNode.ImageIndex = dataObject.Icon;
            serverNode.Expand();
            this.PopulateTree(serverNode, dataObject);
            tvServerExplorer.Nodes.Add(serverNode);
            tvServerExplorer.EndUpdate();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Recursively mirrors the visible children as tree nodes; an invisible child is skipped
        /// together with its whole subtree.
        /// </summary>
        private void PopulateTree(TreeNode parentNode, DataObject dataObject)
        {
            TreeNode treeNode;
            foreach (DataObject dtvNode in dataObject.Childs)
            {
                if (dtvNode.IsVisible)
                {
                    treeNode = new TreeNode(dtvNode.Text);
                    // Name carries the DataObject Id so commands can find it again through
                    // GetByKey.
                    treeNode.Name = dtvNode.Id;
                    treeNode.Tag = dtvNode.Tag;
                    treeNode.ImageIndex = dtvNode.Icon;
                    treeNode.SelectedImageIndex = dtvNode.Icon;
                    parentNode.Nodes.Add(treeNode);

                    // Children of a node tagged schemas are shown expanded.
                    if (parentNode.Tag.ToString() == "schemas")
                    {
                        parentNode.Expand();
                    }

                    this.PopulateTree(treeNode, dtvNode);
                }
            }
        }

        /// <summary>
        /// Recurses up through Parent until it reaches a node without one, which becomes the
        /// result.
        /// </summary>
        private void GetRootNode(TreeNode node, ref TreeNode rootNode)
        {
            if (node.Parent != null)
            {
                this.GetRootNode(node.Parent, ref rootNode);
            }
            else
            {
                rootNode = node;
            }
        }

        private TreeNode GetRootNode(TreeNode node)
        {
            TreeNode rootNode = null;
            GetRootNode(node, ref rootNode);
            return rootNode;
        }

        /// <summary>
        /// Rebuilds and filters the menu every time it opens, based on the selected node's root and
        /// Tag.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            selectedNode = tvServerExplorer.SelectedNode;

            if (selectedNode != null)
            {
                TreeNode nodeRoot = GetRootNode(selectedNode);
                string dbserver = nodeRoot.Name;
                if (dbserver != string.Empty)
                {
                    // Looked up by the root node's Name, which is the data source's Id.
                    currentNode = contextMenus[dbserver];
                    AppendSubMenu(dbserver);
                }

                // Everything starts hidden; the switch below shows only what fits the node's Tag,
                // so nodes with other tags show no items.
                foreach (ToolStripMenuItem item in this.contextMenuStrip1.Items)
                {
                    item.Visible = false;
                }
                switch (selectedNode.Tag.ToString())
                {
                    case "host":
                        this.contextMenuStrip1.Items["btnDisconnect"].Visible = true;
                        break;
                    case "schema":
                        this.contextMenuStrip1.Items["btnExportSchemaMetadata"].Visible = true;
                        // The generate item exists only when AppendSubMenu found a text attribute,
                        // so the same check guards the lookup.
                        if (currentNode.Attributes["text"] != null)
                            this.contextMenuStrip1.Items["generate"].Visible = true;
                        break;
                    case "dbschema":
                        if (currentNode.Attributes["text"] != null)
                            this.contextMenuStrip1.Items["generate"].Visible = true;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Right-clicking empty space selects no node, and no command acts without one.
                e.Cancel = true;
            }
        }


        private void tvServerExplorer_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The TreeNode itself is the drag payload, offered only as a copy.
            TreeNode node = (TreeNode)e.Item;
            DoDragDrop(node, DragDropEffects.Copy);
        }

        private void tvServerExplorer_MouseDown(object sender, MouseEventArgs e)
        {
            // Right-click selects the node under the pointer so the menu's Opening handler sees
            // it; over empty space GetNodeAt returns null and the menu is cancelled.
            if (e.Button == MouseButtons.Right)
            {
                tvServerExplorer.SelectedNode = tvServerExplorer.GetNodeAt(e.X, e.Y);
            }
        }

        private void tvServerExplorer_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }



        #region AppendSubMenuItem

        /// <summary>
        /// Shows the code generation dialog for the chosen DataObject; an empty template list only
        /// produces a warning.
        /// </summary>
        private void GenerateCode(DataObject metadataObject, IList<TemplateInfo> templates)
        {
            if (templates.Count > 0)
            {
                CodeGeneration generateCodeFromTemplate = new CodeGeneration(metadataObject, templates);
                generateCodeFromTemplate.ShowDialog();
                generateCodeFromTemplate.Dispose();
            }
            else
            {
                MessageBox.Show("Please select the template for the generator!", "NO TEMPLATE", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Handles clicks on template items of the generate submenu, whose Name holds the template
        /// paths.
        /// </summary>
        private void GenerateCodeFromTemplate(object sender, EventArgs e)
        {
            IList<TemplateInfo> templates = new List<TemplateInfo>();
            string text = ((ToolStripDropDownItem)sender).Name;

            // Example: a Name of %basepath%Templates\a.xslt;%basepath%Templates\b.xslt yields two
            // templates, each path with %basepath% replaced by the base directory.
            string[] templateSplit = text.Split(';');
            foreach (string templateStr in templateSplit)
            {
                string templatePath = templateStr.Replace("%basepath%", applicationStarupPath);
                TemplateInfo template = ConfigurationManager.Instance.LoadTemplate(templatePath);
                templates.Add(template);
            }

            TreeNode selectedNode = this.tvServerExplorer.SelectedNode;

            // Same resolution as Export: the root's Name selects the cloned DataObject, the
            // selected node's Name its sub-object, which then receives the root's DataSource.
            DataObject metadataObject = dataObjects[GetRootNode(selectedNode).Name];
            DataObject subDataObject = metadataObject.GetByKey(selectedNode.Name);
            subDataObject.DataSource = metadataObject.DataSource;

            GenerateCode(subDataObject, templates);
        }

        /// <summary>
        /// Turns each XML child into a menu item and recurses, so nested elements become nested
        /// submenus; each child must carry a text attribute.
        /// </summary>
        void CreateConextMenuSub(ToolStripMenuItem item, XmlNode xmlNode)
        {
            if (xmlNode.ChildNodes.Count > 0)
            {
                string key;
                ToolStripMenuItem subMenuItem;

                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    key = node.Attributes["text"].Value;
                    subMenuItem = new ToolStripMenuItem();
                    subMenuItem.Text = key;
                    // Only elements with a template attribute get a click handler, and that
                    // attribute's value is stored in Name for GenerateCodeFromTemplate.
                    if (node.Attributes["template"] != null)
                    {
                        subMenuItem.Name = node.Attributes["template"].Value;
                        subMenuItem.Click += new EventHandler(GenerateCodeFromTemplate);
                    }
                    item.DropDownItems.Add(subMenuItem);
                    CreateConextMenuSub(subMenuItem, node);
                }
            }
        }

        /// <summary>
        /// Adds the generate menu when the server's XML root has a text attribute.
        /// </summary>
        void AppendSubMenu(string serverKey)
        {
            // Removing the previous generate item first keeps repeated openings from stacking
            // duplicates.
            this.contextMenuStrip1.Items.RemoveByKey("generate");

            XmlNode xmlNode = contextMenus[serverKey];
            if (xmlNode.Attributes["text"] != null)
            {
                string key = xmlNode.Attributes["text"].Value;
                ToolStripMenuItem generateMenu = new ToolStripMenuItem(key);
                generateMenu.Name = "generate";
                // Index 17 is the script_(start)_16x16.gif image.
                generateMenu.Image = this.imageList1.Images[17];
                this.contextMenuStrip1.Items.Add(generateMenu);
                CreateConextMenuSub(generateMenu, xmlNode);
            }
        }



        #endregion
    }
}
