/*
 * Builds the main window in code: a DockPanel fills the area under the menu strip. Once the form
 * loads, Solution Explorer and Server Explorer are docked left and the Properties window right.
 * The Edit menu commands and Save go through Edit, which acts on the active document only when
 * that document is an IDocumentEditor. Generate reads the active model's file path from its tree
 * node's Tag, loads the file as XML and runs the ticked templates on the UI thread. A template
 * selected in Solution Explorer is shown in the Properties grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using LatticeFramework.WindowsUI;
using WeifenLuo.WinFormsUI.Docking;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Main window: the Product Line (Solution Explorer), the Server Explorer and the Properties
    /// window docked around the opened documents, with the menu commands that act on them.
    /// </summary>
    internal class MainForm : Form
    {
        private readonly DockPanel dockPanel = new DockPanel();
        private readonly MenuStrip menuStrip = new MenuStrip();
        private readonly SolutionExplorer solutionExplorer;
        private readonly ServerExplorer serverExplorer;

        public MainForm()
        {
            this.Text = "LatticeFramework Studio";
            this.ClientSize = new Size(1000, 680);

            this.dockPanel.Dock = DockStyle.Fill;
            this.dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
            this.dockPanel.Theme = new PlainDockTheme();

            // Keys.None leaves an item without a shortcut. Save writes the active document back to
            // its own path.
            this.menuStrip.Items.Add(Menu("&File",
                Item("mnuConnect", "&Connect...", Keys.None, this.Connect),
                Item("mnuSave", "&Save", Keys.Control | Keys.S, this.Save),
                Item("mnuExit", "E&xit", Keys.None, delegate { this.Close(); })));
            // Undo and Redo take no arguments, so anonymous delegates that ignore the sender and
            // event args call them; the other edit items pass their arguments through to the
            // document.
            this.menuStrip.Items.Add(Menu("&Edit",
                Item("mnuUndo", "&Undo", Keys.Control | Keys.Z, delegate { this.Edit(d => d.Undo()); }),
                Item("mnuRedo", "&Redo", Keys.Control | Keys.Y, delegate { this.Edit(d => d.Redo()); }),
                Item("mnuCut", "Cu&t", Keys.Control | Keys.X, (s, e) => this.Edit(d => d.Cut(s, e))),
                Item("mnuCopy", "&Copy", Keys.Control | Keys.C, (s, e) => this.Edit(d => d.Copy(s, e))),
                Item("mnuPaste", "&Paste", Keys.Control | Keys.V, (s, e) => this.Edit(d => d.Paste(s, e))),
                Item("mnuDelete", "&Delete", Keys.None, (s, e) => this.Edit(d => d.Delete(s, e))),
                Item("mnuSelectAll", "Select &All", Keys.Control | Keys.A, (s, e) => this.Edit(d => d.SelectAll(s, e)))));
            this.menuStrip.Items.Add(Menu("&Tools",
                Item("mnuGenerate", "&Generate from Active Model", Keys.F5, this.Generate),
                Item("mnuGlobalSettings", "Global &Settings", Keys.None, this.ShowGlobalSettings)));

            // The menu strip, added last, is laid out first and takes the top edge, so the
            // DockPanel's Fill covers only what is left below it.
            this.Controls.Add(this.dockPanel);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;

            this.PropertiesWindow = new PropertiesWindow();
            this.solutionExplorer = new SolutionExplorer();
            // The handler expects TemplateChangedEventArgs; any other EventArgs makes the cast
            // throw.
            this.solutionExplorer.TemplateSelected += delegate(object sender, EventArgs e)
            {
                this.PropertiesWindow.PropertyGrid.SelectedObject = ((TemplateChangedEventArgs)e).Template;
            };

            // Without a licence the Server Explorer closes itself as it is made.
            this.serverExplorer = new ServerExplorer();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.solutionExplorer.Show(this.dockPanel, DockState.DockLeft);
            // The Server Explorer is shown only if it has not disposed itself; Connect makes the
            // same check before adding a model.
            if (!this.serverExplorer.IsDisposed)
            {
                this.serverExplorer.Show(this.dockPanel, DockState.DockLeft);
            }
            this.PropertiesWindow.Show(this.dockPanel, DockState.DockRight);
        }

        public PropertiesWindow PropertiesWindow { get; private set; }

        /// <summary>
        /// Opens a file in a document window, or shows the window that already holds it.
        /// </summary>
        public void OpenDocument(string path)
        {
            // Paths are compared with exact string equality, so the same file written differently,
            // such as C:\a.txt and c:\a.txt, opens a second window.
            foreach (IDockContent content in this.dockPanel.Documents)
            {
                DocumentEditor editor = content as DocumentEditor;
                if (editor != null && editor.DocumentPath == path)
                {
                    editor.Activate();
                    return;
                }
            }

            new DocumentEditor(path).Show(this.dockPanel, DockState.Document);
        }

        private static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            menu.DropDownItems.AddRange(items);
            return menu;
        }

        private static ToolStripMenuItem Item(string name, string text, Keys keys, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            item.Name = name;
            item.ShortcutKeys = keys;
            return item;
        }

        private void Edit(Action<IDocumentEditor> command)
        {
            // Documents that are not IDocumentEditor are ignored, and so is the case with no
            // active document.
            IDocumentEditor editor = this.dockPanel.ActiveDocument as IDocumentEditor;
            if (editor != null)
            {
                command(editor);
            }
        }

        private void Save(object sender, EventArgs e)
        {
            this.Edit(d => d.Save(d.DocumentPath));
        }

        private void Connect(object sender, EventArgs e)
        {
            using (LoginForm login = new LoginForm())
            {
                // ActiveDataObject is read only after the login dialog returns OK.
                if (login.ShowDialog(this) == DialogResult.OK && !this.serverExplorer.IsDisposed)
                {
                    this.serverExplorer.AddModel(login.ActiveDataObject.DataObject);
                }
            }
        }

        /// <summary>
        /// Runs the ticked templates over the active model's file.
        /// </summary>
        private void Generate(object sender, EventArgs e)
        {
            TreeNode model = this.solutionExplorer.ActiveModelNode;
            IList<TemplateInfo> templates = this.solutionExplorer.Templates;
            if (model == null || templates.Count == 0)
            {
                string message = model == null
                    ? "Please set an active model first (Product Line > Models > Set as Active Model)."
                    : "Please tick the templates to generate.";
                MessageBox.Show(message, "Generate", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs and entities that the model file refers to are
                // not fetched.
                document.XmlResolver = null;
                document.Load(model.Tag.ToString());
                // This overload takes the loaded XML and runs on the UI thread, so the window does
                // not respond until it returns; CodeGenerationForm runs the schema overload on a
                // worker instead.
                new TemplateGenerator().Generate(document, templates);
                MessageBox.Show("Generated " + templates.Count + " template(s) from " + model.Text + ".", "Generate",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog("error: generate: " + ex, Logger.LogLevel.Error);
                MessageBox.Show(ex.Message, "Generate", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowGlobalSettings(object sender, EventArgs e)
        {
            // The grid edits the object that GlobalSetting returns; Show puts the Properties
            // window back into the dock panel.
            this.PropertiesWindow.PropertyGrid.SelectedObject = ConfigManager.Instance.GlobalSetting();
            this.PropertiesWindow.Show(this.dockPanel);
        }
    }
}
