/*
 * Shows connected data-source hosts as a tree built from SchemaNode metadata and offers per-node
 * context commands. AddModel stores each host's metadata under its Id, caches the host's
 * context-menu XML by root Id, and builds the tree recursively. Entity nodes that still hold only
 * a childless placeholder are filled with columns from the data provider when first expanded. When
 * the context menu opens, the selected node's root supplies the key for the cached menu XML, and a
 * "generate" submenu is rebuilt from it. Generate and export then look up stored metadata by the
 * root node's Name and the selected node's Name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.ComponentModel;
using System.Xml;

namespace LatticeFrameworkStudio
{
    internal class ServerExplorer : DockContent
    {
        /// <summary>
        /// Keyed by metadata Id, which LoadMetadata also writes to the root tree node's Name;
        /// generate and export read it back through that Name. Dictionary.Add throws on a duplicate
        /// Id.
        /// </summary>
        private Dictionary<string, SchemaNode> hostMetadata = new Dictionary<string, SchemaNode>();
        /// <summary>
        /// Context-menu XML per root Id, fetched from ConfigManager once per key and read again
        /// each time the menu opens.
        /// </summary>
        private Dictionary<string, XmlNode> menuConfigs = new Dictionary<string, XmlNode>();

        /// <summary>
        /// Substituted for "%basepath%" in template keys taken from menu item names.
        /// </summary>
        private string basePath = System.AppDomain.CurrentDomain.BaseDirectory;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView tvServerExplorer;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem btnDisconnect;
        private System.Windows.Forms.ToolStripMenuItem btnExportSchemaMetadata;
        /// <summary>
        /// Node under the pointer when the menu last opened; Disconnect removes this node.
        /// </summary>
        private TreeNode contextNode;
        /// <summary>
        /// Menu XML used by the last Opening; its "text" attribute decides whether the generate
        /// item is shown.
        /// </summary>
        private XmlNode menuConfig;
        private LicenseLoader licenseLoader;
        private ConfigValues licenseValues;

        public ServerExplorer()
        {
            InitializeComponent();
            // Image indices used below (16, each node's Depth, 26) index into this shared list.
            this.tvServerExplorer.ImageList = ConfigManager.Instance.GetImageList();

            this.CheckLicense();

            // When the third license value is exactly one character long, export stays disabled
            // even on schema nodes where Opening makes it visible. This runs even after
            // CheckLicense has called Close.
            if (this.licenseValues.third.Length.Equals(1))
            {
                this.contextMenuStrip1.Items["btnExportSchemaMetadata"].Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tvServerExplorer = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.btnExportSchemaMetadata = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvServerExplorer
            // 
            this.tvServerExplorer.ContextMenuStrip = this.contextMenuStrip1;
            this.tvServerExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvServerExplorer.Location = new System.Drawing.Point(3, 3);
            this.tvServerExplorer.Name = "tvServerExplorer";
            this.tvServerExplorer.Size = new System.Drawing.Size(289, 263);
            this.tvServerExplorer.TabIndex = 0;
            this.tvServerExplorer.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvServerExplorer_BeforeExpand);
            this.tvServerExplorer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvServerExplorer_AfterSelect);
            this.tvServerExplorer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvServerExplorer_MouseDown);
            this.tvServerExplorer.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvServerExplorer_ItemDrag);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDisconnect,
            this.btnExportSchemaMetadata});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(207, 48);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Image = global::LatticeFrameworkStudio.Properties.ImageResources.DisconnectImage;
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(206, 22);
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.Visible = false;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // btnExportSchemaMetadata
            // 
            this.btnExportSchemaMetadata.Image = global::LatticeFrameworkStudio.Properties.ImageResources.ExportImage;
            this.btnExportSchemaMetadata.Name = "btnExportSchemaMetadata";
            this.btnExportSchemaMetadata.Size = new System.Drawing.Size(206, 22);
            this.btnExportSchemaMetadata.Text = "Export Schema Metadata";
            this.btnExportSchemaMetadata.Click += new System.EventHandler(this.btnExportSchemaMetadata_Click);
            // 
            // ServerExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 269);
            this.Controls.Add(this.tvServerExplorer);
            this.HideOnClose = true;
            this.Name = "ServerExplorer";
            this.Padding = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.TabText = "Server Explorer";
            this.Text = "Server Explorer";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Loads the license values and closes the window unless the last character of third is
        /// "$"; the values stay stored for the constructor's export check.
        /// </summary>
        private void CheckLicense()
        {
            this.licenseLoader = new LicenseLoader();
            this.licenseValues = this.licenseLoader.Load();

            if (!this.licenseValues.third.Substring(this.licenseValues.third.Length - 1, 1).Equals("$"))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Only nodes tagged "entity" load lazily; every other tag expands with the children it
        /// already has.
        /// </summary>
        private void tvServerExplorer_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode tn = e.Node;

            if (!tn.Tag.ToString().Equals("entity"))
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            // An unloaded entity is recognised by shape: one child with no children of its own.
            // The test is structural, so an entity whose loaded columns are exactly one leaf is
            // fetched again on every expansion.
            if (tn.Nodes.Count == 1 && tn.Nodes[0].Nodes.Count == 0)
            {
                this.LoadEntityColumns(tn);
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Walks to the host root for the data source name (ToolTipText) and host id (Name), asks
        /// the provider for the entity's schema, and replaces the placeholder with its children.
        /// </summary>
        private void LoadEntityColumns(TreeNode selectedNode)
        {
            // Get host info
            TreeNode host = this.FindRootNode(selectedNode);
            string dataSourceName = host.ToolTipText;
            string id = host.Name;

            // Retrive dictionary column info
            IDataProvider provider = DataSourceFactory.Instance.Create(dataSourceName);
            // Arguments are the entity's text, the text of its grandparent node, and the host id.
            SchemaNode metadata = provider.GetEntitySchema(selectedNode.Text, selectedNode.Parent.Parent.Text, id);

            // Clearing first removes the placeholder; without it the placeholder would stay beside
            // the loaded columns.
            selectedNode.Nodes.Clear();

            // Show column
            this.AddChildNodes(selectedNode, metadata);
        }

        public void AddModel(SchemaNode metadata)
        {
            // The only public way in; all tree building goes through LoadMetadata.
            this.LoadMetadata(metadata);
        }

        private void LoadMetadata(SchemaNode metadata)
        {
            // Each existing root is reset to image 16 before the new root is added with its Depth
            // as image index.
            foreach (TreeNode tn in this.tvServerExplorer.Nodes)
            {
                tn.ImageIndex = 16;
                tn.SelectedImageIndex = 16;
            }

            this.hostMetadata.Add(metadata.Id, metadata.Clone());

            Cursor.Current = Cursors.WaitCursor;

            this.tvServerExplorer.BeginUpdate();

            // The menu is keyed by the root's Id, not the host's Id, so hosts sharing a root reuse
            // one cached XML node.
            string configKey = metadata.Root.Id;
            if (!this.menuConfigs.ContainsKey(configKey))
            {
                this.menuConfig = ConfigManager.Instance.GetContextMenu(metadata.DataSource);
                this.menuConfigs.Add(configKey, this.menuConfig);
            }

            // The root node carries the data source name in ToolTipText and the host Id in Name,
            // which LoadEntityColumns and the menu handlers read back.
            TreeNode node = new TreeNode(metadata.Text);
            node.Tag = metadata.Tag;
            node.Name = metadata.Id;
            node.ToolTipText = metadata.DataSource;
            node.ImageIndex = metadata.Depth;
            node.SelectedImageIndex = metadata.Depth;

            node.Expand();

            this.AddChildNodes(node, metadata);

            // The root is added only after its whole subtree is built, and BeginUpdate above holds
            // off repainting until EndUpdate.
            this.tvServerExplorer.Nodes.Add(node);

            this.tvServerExplorer.EndUpdate();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Mirrors the schema recursively; a disabled child is skipped together with its whole
        /// subtree. Both LoadMetadata and LoadEntityColumns use it.
        /// </summary>
        private void AddChildNodes(TreeNode rootNode, SchemaNode schema)
        {
            foreach (SchemaNode table in schema.Children)
            {
                if (table.IsEnabled)
                {
                    TreeNode tableNode = new TreeNode(table.Text);
                    tableNode.Name = table.Id;
                    tableNode.Tag = table.Tag;
                    tableNode.ImageIndex = table.Depth;
                    tableNode.SelectedImageIndex = table.Depth;

                    rootNode.Nodes.Add(tableNode);

                    // A parent tagged "schemas" is expanded as soon as it gets a child, so schema
                    // lists show open.
                    if (rootNode.Tag.ToString().Equals("schemas"))
                    {
                        rootNode.Expand();
                    }

                    this.AddChildNodes(tableNode, table);
                }
            }
        }

        /// <summary>
        /// Recurses up through Parent until a node has none and writes that node into rootNode;
        /// recursion depth equals the node's level.
        /// </summary>
        private void FindRootNode(TreeNode node, ref TreeNode rootNode)
        {
            if (node.Parent != null)
            {
                this.FindRootNode(node.Parent, ref rootNode);
            }
            else
            {
                rootNode = node;
            }
        }

        /// <summary>
        /// Wrapper returning the top-level ancestor, or the node itself when it is already a root.
        /// </summary>
        private TreeNode FindRootNode(TreeNode node)
        {
            TreeNode rootNode = null;

            this.FindRootNode(node, ref rootNode);

            return rootNode;
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            this.contextNode = this.tvServerExplorer.SelectedNode;
            if (this.contextNode != null)
            {
                TreeNode rootNode = this.FindRootNode(this.contextNode);

                string key = rootNode.Name;

                // A root with an empty Name skips the rebuild, and menuConfig then keeps its value
                // from the previous Opening. Otherwise the indexer needs the root's Name among the
                // menuConfigs keys, which are root Ids.
                if (key != string.Empty)
                {
                    this.menuConfig = this.menuConfigs[key];
                    this.BuildGenerateMenu(key);
                }

                // Every item, including the just-built generate item, is hidden first; the switch
                // then reveals only the items valid for the node's tag.
                foreach (ToolStripMenuItem item in this.contextMenuStrip1.Items)
                {
                    item.Visible = false;
                }

                // Example: a "schema" node shows Export, plus Generate if the menu XML has a
                // "text" attribute. A "dbschema" node shows only Generate, a "host" node only
                // Disconnect, and any other tag shows nothing.
                switch (this.contextNode.Tag.ToString())
                {
                    case "host":
                        this.contextMenuStrip1.Items["btnDisconnect"].Visible = true;
                        break;
                    case "schema":
                        this.contextMenuStrip1.Items["btnExportSchemaMetadata"].Visible = true;
                        if (this.menuConfig.Attributes["text"] != null)
                        {
                            this.contextMenuStrip1.Items["generate"].Visible = true;
                        }
                        break;
                    case "dbschema":
                        if (this.menuConfig.Attributes["text"] != null)
                        {
                            this.contextMenuStrip1.Items["generate"].Visible = true;
                        }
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
            TreeNode node = (TreeNode)e.Item;

            // The TreeNode itself is the drag data, offered only as a copy.
            DoDragDrop(node, DragDropEffects.Copy);
        }

        private void tvServerExplorer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click selects the node under the pointer, or null on empty space, so
                // Opening and the command handlers act on the clicked node.
                this.tvServerExplorer.SelectedNode = this.tvServerExplorer.GetNodeAt(e.X, e.Y);
            }
        }

        private void tvServerExplorer_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }

        /// <summary>
        /// Opens the generator modally and disposes it once it closes; an empty template list shows
        /// a warning instead.
        /// </summary>
        private void ShowGenerator(SchemaNode schema, IList<TemplateInfo> templates, string key)
        {
            if (templates.Count > 0)
            {
                CodeGenerationForm generationForm = new CodeGenerationForm(schema, templates);

                generationForm.ServerKey = key;

                generationForm.ShowDialog();
                generationForm.Dispose();
            }
            else
            {
                MessageBox.Show("Please select the template for the generator!", "NO TEMPLATE", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void generateMenuItem_Click(object sender, EventArgs e)
        {
            IList<TemplateInfo> templates = new List<TemplateInfo>();

            // Get Predefined Template Info
            string keys = ((ToolStripDropDownItem)sender).Name;

            // The item's Name holds semicolon-separated template keys. For example,
            // "%basepath%a.xsl;%basepath%b.xsl" yields basePath + "a.xsl" and basePath + "b.xsl".
            // Each key's GetTemplate result is added as returned.
            string[] keysplit = keys.Split(';');
            foreach (string key in keysplit)
            {
                string templateKey = key.Replace("%basepath%", this.basePath);
                TemplateInfo t = ConfigManager.Instance.GetTemplate(templateKey);
                templates.Add(t);
            }

            // Get active host metadata
            TreeNode selectedNode = this.tvServerExplorer.SelectedNode;

            // The stored host metadata is found by the root node's Name, and the sub-schema by the
            // selected node's Name. The host's DataSource is copied onto that sub-schema before it
            // is handed on.
            string hostKey = this.FindRootNode(selectedNode).Name;
            SchemaNode metadata = this.hostMetadata[hostKey];
            SchemaNode schema = metadata.FindById(selectedNode.Name);
            schema.DataSource = metadata.DataSource;

            this.ShowGenerator(schema, templates, metadata.Id);
        }

        /// <summary>
        /// Mirrors the XML children recursively as submenu items, reading each child's "text"
        /// attribute. Only children with a "template" attribute get a click handler, with its value
        /// stored in Name; the rest act as submenus.
        /// </summary>
        private void CreateChildMenuItem(ToolStripMenuItem parentNode, XmlNode xmlNode)
        {
            if (xmlNode.ChildNodes.Count > 0)
            {
                foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
                {
                    string text = childXmlNode.Attributes["text"].Value;

                    ToolStripMenuItem childToolStripItem = new ToolStripMenuItem();
                    childToolStripItem.Text = text;

                    if (childXmlNode.Attributes["template"] != null)
                    {
                        childToolStripItem.Name = childXmlNode.Attributes["template"].Value;
                        childToolStripItem.Click += new EventHandler(generateMenuItem_Click);
                    }

                    parentNode.DropDownItems.Add(childToolStripItem);

                    this.CreateChildMenuItem(childToolStripItem, childXmlNode);
                }
            }
        }

        /// <summary>
        /// Drops the previous generate item and rebuilds it from the cached XML, but only when the
        /// XML's own element has a "text" attribute.
        /// </summary>
        private void BuildGenerateMenu(string dbserver)
        {
            this.contextMenuStrip1.Items.RemoveByKey("generate");

            XmlNode menu = this.menuConfigs[dbserver];

            if (menu.Attributes["text"] != null)
            {
                string text = menu.Attributes["text"].Value;

                ToolStripMenuItem generateMenu = new ToolStripMenuItem(text);
                // The generate menu is named "generate", which is how the next build removes it
                // and Opening finds it.
                generateMenu.Name = "generate";

                // Icon index 26 of the shared tree image list.
                generateMenu.Image = this.tvServerExplorer.ImageList.Images[26];

                this.contextMenuStrip1.Items.Add(generateMenu);

                this.CreateChildMenuItem(generateMenu, menu);
            }
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            // Only the tree node is removed; Opening shows this item only for "host" nodes.
            this.tvServerExplorer.Nodes.Remove(this.contextNode);
        }

        private void btnExportSchemaMetadata_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.tvServerExplorer.SelectedNode;

            TreeNode hostNode = this.FindRootNode(selectedNode);

            // Same lookup as generate. The export dialog's server key is the host metadata Id.
            SchemaNode metadata = this.hostMetadata[hostNode.Name];
            SchemaNode schema = metadata.FindById(selectedNode.Name);
            schema.DataSource = metadata.DataSource;

            // Shown modally and disposed after it closes.
            ExportDialog exportDialog = new ExportDialog(schema);
            exportDialog.ServerKey = metadata.Id;

            exportDialog.ShowDialog();
            exportDialog.Dispose();
        }
    }
}
