/*
 * Drives MainForm and its editors the way menu clicks and the property grid would, then checks the
 * results on disk. A text document is opened twice, edited through its RichTextBox, saved and
 * undone through named commands. A template chosen in the Product Line tree, and the global
 * settings, are changed through TypeDescriptor property descriptors, as the grid sets them. Each
 * check reads the document or Config.xml directly, so the tests show that edits are written
 * without an explicit save of the configuration.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace LatticeFrameworkStudio.Tests
{
    public class DocumentTests
    {
        private static void Click(MainForm form, string name)
        {
            // TestEnvironment.Command finds the command by name, and the click acts on the active
            // editor as a menu click would.
            TestEnvironment.Command(form, name).PerformClick();
        }

        [Fact]
        public void OpenEditSaveAndUndoADocument()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                string file = Path.Combine(TestEnvironment.NewFolder("Documents"), "notes.txt");
                File.WriteAllText(file, "first line");
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    form.OpenDocument(file);
                    // Opening the same path a second time must not add an editor, because Single()
                    // below requires exactly one.
                    form.OpenDocument(file);
                    DocumentEditor editor = Application.OpenForms.OfType<DocumentEditor>().Single();
                    Assert.Equal(file, editor.DocumentPath);

                    RichTextBox text = TestEnvironment.Field<RichTextBox>(editor, "textBox");
                    Assert.Equal("first line", text.Text);
                    // Moving the caret to the end makes the inserted text append, which gives
                    // "first line edited".
                    text.Select(text.TextLength, 0);
                    text.SelectedText = " edited";
                    Click(form, "mnuSave");
                    Assert.Equal("first line edited", File.ReadAllText(file));

                    // Undo reverts the editor's text; the file saved before it is not checked
                    // again.
                    Click(form, "mnuUndo");
                    Assert.Equal("first line", text.Text);
                }
            });
        }

        [Fact]
        public void SelectingATemplateShowsItAndAnEditIsSavedToTheConfiguration()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                // The configuration may leave a template's setting out.
                XmlDocument config = new XmlDocument();
                config.Load(TestEnvironment.BasePath + "Config.xml");
                // Removing isappend from the Schema.xslt entry checks that loading copes without
                // it. Load rereads the edited file before MainForm is built.
                XmlNode isAppend = config.SelectSingleNode("config/templates/template[@name='Schema.xslt']/isappend");
                isAppend.ParentNode.RemoveChild(isAppend);
                config.Save(TestEnvironment.BasePath + "Config.xml");
                ConfigManager.Instance.Load();
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    TreeView tree = TestEnvironment.ProductLine(form);
                    // Selecting the node puts its TemplateInfo into the properties window's grid.
                    tree.SelectedNode = tree.Nodes[0].Nodes["Templates"].Nodes.Cast<TreeNode>().Single(n => n.Text == "Schema.xslt");
                    TemplateInfo template = (TemplateInfo)form.PropertiesWindow.PropertyGrid.SelectedObject;
                    Assert.Equal("schema", template.Tag);

                    TypeDescriptor.GetProperties(template)["Extension"].SetValue(template, "md");
                    // The template is fetched again from ConfigManager by path and name, so
                    // IsAppend is set on the configuration's own object.
                    template = ConfigManager.Instance.GetTemplate(template.Path + template.Name);
                    TypeDescriptor.GetProperties(template)["IsAppend"].SetValue(template, true);

                    // The output folder's editor opens on a path that was never set; closing it keeps none.
                    using (Timer close = new Timer())
                    {
                        // The folder editor shows a modal dialog, so EditValue would block. The
                        // timer closes every modal form after 200 ms, and with no path set the
                        // returned value must be null.
                        close.Interval = 200;
                        close.Tick += delegate
                        {
                            Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                        };
                        close.Start();
                        UITypeEditor editor = (UITypeEditor)TypeDescriptor.GetProperties(template)["TargetDirectory"].GetEditor(typeof(UITypeEditor));
                        Assert.Null(editor.EditValue(null, null, null));
                    }
                }
                // The file is reloaded after the form is disposed: both edits are there, and
                // isappend has been written back.
                config.Load(TestEnvironment.BasePath + "Config.xml");
                Assert.Equal("md", config.SelectSingleNode("config/templates/template[@name='Schema.xslt']/extension").InnerText);
                Assert.Equal("true", config.SelectSingleNode("config/templates/template[@name='Schema.xslt']/isappend").InnerText);
                Assert.Equal("md", ConfigManager.Instance.GetTemplate(TestEnvironment.BasePath + "Product Line/Templates/Schema.xslt").Extension);
            });
        }

        [Fact]
        public void GlobalSettingsShowThePathsAndAnEditIsSaved()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Click(form, "mnuGlobalSettings");
                    GlobalSetting settings = (GlobalSetting)form.PropertiesWindow.PropertyGrid.SelectedObject;
                    // The default output path is the base path's "Product Line/Generated".
                    Assert.Equal(TestEnvironment.BasePath + "Product Line/Generated", settings.GlobalOutPutPath);

                    TypeDescriptor.GetProperties(settings)["GraphVizPath"].SetValue(settings, "/usr/bin");
                }
                // The attribute must already be in Config.xml once the form is gone, and the
                // shared instance must return the new value.
                Assert.Contains("graphvizpath=\"/usr/bin\"", File.ReadAllText(TestEnvironment.BasePath + "Config.xml"));
                Assert.Equal("/usr/bin", ConfigManager.Instance.GlobalSetting().GraphVizPath);
            });
        }
    }
}
