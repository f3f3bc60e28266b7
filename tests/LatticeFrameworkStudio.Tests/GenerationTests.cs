/*
 * Tests code generation end to end. CodeGenerationForm and ExportDialog run over databases read
 * from the live servers. TemplateGenerator also runs directly over schemas built in memory from
 * XML, so those tests need no server. Templates come either from a data source's context menu in
 * the configuration or from EntityTemplate, which sets the target folder and the output-name
 * pattern. Generate passes in a BackgroundWorker whose progress handler can cancel partway
 * through, and every test checks the files written into folders made by NewFolder.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace LatticeFrameworkStudio.Tests
{
    public class GenerationTests
    {
        /// <summary>
        /// The folder that EntityTemplate points its Entity.xslt at.
        /// </summary>
        private static readonly string TemplatePath = TestEnvironment.BasePath + "Product Line/Templates/";

        /// <summary>
        /// The templates that a data source's generate menu item names, as the Server Explorer
        /// looks them up.
        /// </summary>
        private static IList<TemplateInfo> MenuTemplates(string dataSource, string menuText)
        {
            // The XPath is built by concatenation, so menuText must contain no apostrophe. The
            // menu item's template attribute holds %basepath%, which is replaced with the test
            // base path to give the key that GetTemplate takes.
            XmlNode item = ConfigManager.Instance.GetContextMenu(dataSource).SelectSingleNode("menuitem[@text='" + menuText + "']");
            string key = item.Attributes["template"].Value.Replace("%basepath%", TestEnvironment.BasePath);
            return new List<TemplateInfo> { ConfigManager.Instance.GetTemplate(key) };
        }

        private static SchemaNode ConnectedDatabase(string dataSource, out string key)
        {
            IDataProvider provider;
            SchemaNode host = TestDatabases.Connect(dataSource, out provider);
            SchemaNode database = TestDatabases.FindDatabase(host);
            // The database node is given the host's DataSource, and key gets the host's Id. The
            // forms take that key as ServerKey.
            database.DataSource = host.DataSource;
            key = host.Id;
            return database;
        }

        /// <summary>
        /// Runs the form until it is done, and returns the messages it shows.
        /// </summary>
        private static List<string> RunForm(SchemaNode schema, IList<TemplateInfo> templates, string key)
        {
            using (CodeGenerationForm form = new CodeGenerationForm(schema, templates))
            {
                form.ServerKey = key;
                form.Show();
                // After Show the form runs generation by itself. PumpUntil processes messages
                // until the Cancel button reads "Close", which marks the end, and the status must
                // then say "Generation finished.".
                TestEnvironment.PumpUntil(() => TestEnvironment.Field<Button>(form, "btnCancel").Text == "Close");
                Assert.Equal("Generation finished.", TestEnvironment.Field<Label>(form, "lblStatus").Text);
                return TestEnvironment.Field<ListBox>(form, "lbMessages").Items.Cast<string>().ToList();
            }
        }

        [Fact]
        public void CodeGenerationFormWritesOneEntityFilePerTableWithItsColumns()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                string folder = TestEnvironment.NewFolder("Generated");
                string key;
                SchemaNode database = ConnectedDatabase("MySQL", out key);
                // IsInclude false drops customer_details, so four entity files are expected rather
                // than five.
                TestDatabases.Child(database.Children[0], "customer_details").IsInclude = false;

                List<string> messages = RunForm(database, MenuTemplates("MySQL", "Entity Classes"), key);
                // The messages name each file in singular form: orders gives order.cs and
                // all_types gives all_type.cs.
                Assert.Contains("Entity: order.cs", messages);
                Assert.Contains("Entity: all_type.cs", messages);

                string entities = Path.Combine(folder, "Entities");
                Assert.Equal(new[] { "all_type.cs", "category.cs", "customer.cs", "order.cs" },
                    Directory.GetFiles(entities).Select(Path.GetFileName).OrderBy(f => f));
                string order = File.ReadAllText(Path.Combine(entities, "order.cs"));
                // The class keeps the table name, orders, while the file name is singular.
                Assert.Contains("public class orders", order);
                Assert.Contains("public int customer_id { get; set; }", order);
                // NOT NULL INT becomes int, and nullable DATE becomes System.DateTime?.
                Assert.Contains("public System.DateTime? placed { get; set; }", order);
            });
        }

        [Fact]
        public void CodeGenerationFormWritesOneSchemaFileLoadingColumnsOnDemand()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                string folder = TestEnvironment.NewFolder("Generated");
                string key;
                SchemaNode database = ConnectedDatabase("PostgreSQL", out key);

                // The tree from ConnectedDatabase holds only dummy children, so the columns in the
                // output had to be read from the server during generation. One file per database
                // is written, named after it.
                RunForm(database, MenuTemplates("PostgreSQL", "Schema Dictionary"), key);

                string text = File.ReadAllText(Path.Combine(folder, "Schemas", "lattice_test.txt"));
                Assert.Contains("Table orders", text);
                // The PostgreSQL types and the foreign-key target appear as the server reports
                // them.
                Assert.Contains("buyer_id integer not null references customers", text);
                Assert.Contains("name character varying(50) not null", text);
            });
        }

        [Fact]
        public void ExportDialogWritesAModelThatReadsBackWithTablesAndColumns()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                string key;
                SchemaNode database = ConnectedDatabase("MySQL", out key);
                string file = TestEnvironment.BasePath + "Product Line/Models/lattice_test.xml";
                // Deleting first makes the later read check this export's file. The dialog must
                // propose Models/<database>.xml without being told.
                File.Delete(file);
                using (ExportDialog dialog = new ExportDialog(database))
                {
                    dialog.ServerKey = key;
                    dialog.Show();
                    Assert.Equal(Path.GetFullPath(file), Path.GetFullPath(TestEnvironment.Field<TextBox>(dialog, "txtFile").Text));
                    TestEnvironment.Field<Button>(dialog, "btnExport").PerformClick();
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                }

                XmlDocument document = new XmlDocument();
                document.Load(file);
                // Create rebuilds the tree from the exported XML: the root takes the database
                // name, and its first child holds the entities with their column attributes.
                SchemaNode model = new SchemaNode().Create(document);
                Assert.Equal(TestDatabases.Database, model.Name);
                SchemaNode orders = TestDatabases.Child(model.Children[0], "orders");
                Assert.Equal("entity", orders.Tag);
                SchemaNode customerId = TestDatabases.Child(orders.Children[0], "customer_id");
                Assert.Equal("true", customerId.Attributes["fkey"]);
                Assert.Equal("int", customerId.Attributes["sqltype"]);
            });
        }

        /// <summary>
        /// A schema whose tables already hold their columns, so no server is asked.
        /// </summary>
        private static SchemaNode LoadedSchema(params string[] tables)
        {
            XmlDocument document = new XmlDocument();
            // For example, LoadedSchema("Books") gives the schema shop with one entity, Books,
            // holding a non-null integer column id.
            document.LoadXml("<schema name=\"shop\"><!-- tables --><entities>" + string.Concat(tables.Select(t =>
                "<entity name=\"" + t + "\"><columns><column name=\"id\" type=\"integer\" nullable=\"false\" /></columns></entity>"))
                + "</entities></schema>");
            return new SchemaNode().Create(document);
        }

        /// <summary>
        /// Builds a template for Entity.xslt without the configuration. outputFileName is a pattern
        /// such as "%entity%", and may be followed by "=&gt;%lowercase%" or "=&gt;%uppercase%"; the
        /// extension cs is added to it. A slash is appended to the folder.
        /// </summary>
        private static TemplateInfo EntityTemplate(string folder, string outputFileName, bool append)
        {
            TemplateInfo template = new TemplateInfo();
            template.Name = "Entity.xslt";
            template.Path = TemplatePath;
            template.Tag = "entity";
            template.Extension = "cs";
            template.OutPutFileName = outputFileName;
            template.TargetDirectory = folder + "/";
            template.IsAppend = append;
            return template;
        }

        /// <summary>
        /// Generation runs on the calling thread. With cancelAtFirstTable, the first report of kind
        /// "Entity" requests cancellation, and CancelStopsBeforeTheNextTable shows the generator
        /// honouring it before the next table.
        /// </summary>
        private static BackgroundWorker Generate(SchemaNode schema, TemplateInfo template, bool cancelAtFirstTable)
        {
            // The worker is not running, so its reports reach the handler at once, in order.
            BackgroundWorker worker = new BackgroundWorker();
            // ReportProgress throws unless WorkerReportsProgress is true, and CancelAsync throws
            // unless WorkerSupportsCancellation is true.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.ProgressChanged += (s, e) =>
            {
                if (cancelAtFirstTable && ((ProgressInfo)e.UserState).Kind == "Entity")
                {
                    worker.CancelAsync();
                }
            };
            TemplateGenerator generator = new TemplateGenerator();
            generator.Worker = worker;
            generator.Generate(schema, new List<TemplateInfo> { template });
            return worker;
        }

        private static string[] Files(string folder)
        {
            // Names are sorted so the comparisons do not depend on the order in which the file
            // system lists them.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void EntityFileNamesAreMadeSingularAndTakeTheCaseThatTheTemplateAsks()
        {
            string folder = TestEnvironment.NewFolder("Names");
            // Worked singulars: Categories gives Category, "Order Items" gives OrderItem with the
            // space dropped, and Staff stays Staff.
            SchemaNode schema = LoadedSchema("Categories", "Order Items", "Staff");
            Generate(schema, EntityTemplate(folder, "%entity%", false), false);
            Assert.Equal(new[] { "Category.cs", "OrderItem.cs", "Staff.cs" }, Files(folder));

            folder = TestEnvironment.NewFolder("Names");
            // Only the entity part is lowercased, and the literal suffix keeps its case: "Order
            // Items" gives orderitemDao.cs.
            Generate(schema, EntityTemplate(folder, "%entity%Dao=>%lowercase%", false), false);
            Assert.Equal(new[] { "categoryDao.cs", "orderitemDao.cs", "staffDao.cs" }, Files(folder));

            folder = TestEnvironment.NewFolder("Names");
            Generate(schema, EntityTemplate(folder, "%entity%=>%uppercase%", false), false);
            Assert.Equal(new[] { "CATEGORY.cs", "ORDERITEM.cs", "STAFF.cs" }, Files(folder));
        }

        [Fact]
        public void AppendAddsToTheFileAndOverwriteReplacesIt()
        {
            string folder = TestEnvironment.NewFolder("Append");
            SchemaNode schema = LoadedSchema("Books");
            string file = Path.Combine(folder, "Book.cs");

            Generate(schema, EntityTemplate(folder, "%entity%", true), false);
            Generate(schema, EntityTemplate(folder, "%entity%", true), false);
            // Splitting on the marker gives n+1 parts for n occurrences. Two appending runs leave
            // 2 classes in one file, and an overwriting run then leaves 1.
            Assert.Equal(2, File.ReadAllText(file).Split(new[] { "public class Books" }, System.StringSplitOptions.None).Length - 1);

            Generate(schema, EntityTemplate(folder, "%entity%", false), false);
            Assert.Equal(1, File.ReadAllText(file).Split(new[] { "public class Books" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void CancelStopsBeforeTheNextTable()
        {
            string folder = TestEnvironment.NewFolder("Cancel");
            // Of three tables only Author.cs exists: the table being reported finishes, and the
            // remaining two are skipped.
            Generate(LoadedSchema("Authors", "Books", "Shelves"), EntityTemplate(folder, "%entity%", false), true);
            Assert.Equal(new[] { "Author.cs" }, Files(folder));
        }

        [Fact]
        public void GenerateRunsTheTickedTemplatesOverTheActiveModel()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                string folder = TestEnvironment.NewFolder("Generated");
                string model = TestEnvironment.BasePath + "Product Line/Models/shop.xml";
                // ToXml writes the in-memory schema into Models, so the Solution Explorer tree
                // lists shop.xml.
                File.WriteAllText(model, LoadedSchema("Books", "Authors").ToXml());

                using (MainForm form = new MainForm())
                {
                    form.Show();
                    SolutionExplorer explorer = TestEnvironment.Field<SolutionExplorer>(form, "solutionExplorer");
                    TreeView tree = TestEnvironment.Field<TreeView>(explorer, "tvSolutionExplorer");
                    ToolStripItem generate = TestEnvironment.Command(form, "mnuGenerate");

                    // With no active model the command says so and writes nothing.
                    Assert.Equal(new[] { "Generate" }, TestEnvironment.AnswerMessageBoxes(generate.PerformClick));

                    // Selecting the model and clicking btnActiveModel makes shop.xml the active
                    // model.
                    tree.SelectedNode = tree.Nodes[0].Nodes["Models"].Nodes.Cast<TreeNode>().Single(n => n.Text == "shop.xml");
                    TestEnvironment.Field<ToolStripMenuItem>(explorer, "btnActiveModel").PerformClick();

                    // Setting the model clears the selection: the menu does not open on no node.
                    ContextMenuStrip menu = TestEnvironment.Field<ContextMenuStrip>(explorer, "contextMenuStrip1");
                    menu.Show(tree, new System.Drawing.Point(5, tree.Height - 5));
                    Assert.False(menu.Visible);
                    TreeNode template = tree.Nodes[0].Nodes["Templates"].Nodes.Cast<TreeNode>().Single(n => n.Text == "Entity.xslt");
                    template.Checked = true;
                    // The check is applied in code, so the test calls the AfterCheck handler
                    // itself with TreeViewAction.ByMouse, as a mouse tick reports it.
                    TestEnvironment.Call(explorer, "tvSolutionExplorer_AfterCheck", tree, new TreeViewEventArgs(template, TreeViewAction.ByMouse));

                    // The same "Generate" caption now comes after generating over the active model
                    // with the ticked template.
                    Assert.Equal(new[] { "Generate" }, TestEnvironment.AnswerMessageBoxes(generate.PerformClick));
                }

                // The test expects both classes in a single file whose name is the literal
                // "%entity%.cs" under Entities.
                string text = File.ReadAllText(Path.Combine(folder, "Entities", "%entity%.cs"));
                Assert.Contains("public class Books", text);
                Assert.Contains("public class Authors", text);
            });
        }
    }
}
