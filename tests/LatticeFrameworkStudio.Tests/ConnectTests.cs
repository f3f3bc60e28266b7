/*
 * Tests the connect dialog and the data providers against the local test databases. The login
 * tests run inside a real modal ShowDialog and fill the form's controls from its Shown event. They
 * then check the tree left in ActiveDataObject and the servers and users written through
 * ConfigManager.Instance. The provider tests call DataSourceFactory providers directly and check
 * the columns, keys and input-field types that GetEntitySchema returns. Each test first calls
 * ResetConfig, because the assertions count entries in the shared configuration and read
 * Config.xml.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LatticeFramework.WindowsUI;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace LatticeFrameworkStudio.Tests
{
    public class ConnectTests
    {
        /// <summary>
        /// Fills the form as a user would: the MySQL data source, the test server and user, the
        /// given password and the remember flag, then a click on Connect. Callers run it from
        /// inside the shown dialog, so a successful connect is what closes the dialog and decides
        /// what ShowDialog returns.
        /// </summary>
        private static void ConnectWith(LoginForm login, string password, bool remember)
        {
            TestEnvironment.Field<ListBox>(login, "lbDataSource").SelectedItem = "MySQL";
            TestEnvironment.Field<ComboBox>(login, "cmServerList").Text = TestDatabases.Server;
            TestEnvironment.Field<ComboBox>(login, "cmUserList").Text = TestDatabases.User;
            TestEnvironment.Field<TextBox>(login, "txtPassword").Text = password;
            TestEnvironment.Field<CheckBox>(login, "chkEnableRememberUser").Checked = remember;
            TestEnvironment.Field<Button>(login, "btnConnect").PerformClick();
        }

        /// <summary>
        /// Shows the dialog modally, as the Connect command does, and runs the steps in it.
        /// </summary>
        private static DialogResult ShowModal(LoginForm login, Action steps)
        {
            // The handler runs once the dialog is visible, inside ShowDialog's modal loop.
            // ShowDialog returns only when something closes the form, either a successful connect
            // or, in the wrong-password test, a timer.
            login.Shown += delegate { steps(); };
            return login.ShowDialog();
        }

        [Fact]
        public void ConnectDialogReadsTheServerTreeAndSavesServerAndUser()
        {
            TestEnvironment.OnUiThread(() =>
            {
                // The saved-server list must start empty, because the checks after the dialog use
                // Single(). Prepare creates the tables that the tree is checked against.
                TestEnvironment.ResetConfig();
                TestDatabases.Prepare();
                using (LoginForm login = new LoginForm())
                {
                    // The order of the four data sources is fixed here.
                    Assert.Equal(new[] { "MySQL", "PostgreSQL", "SQLServer", "Oracle" },
                        TestEnvironment.Field<ListBox>(login, "lbDataSource").Items.Cast<string>());
                    Assert.Equal(DialogResult.OK, ShowModal(login, () => ConnectWith(login, TestDatabases.Password, false)));

                    // After OK the tree runs host, schemas, databases, "Tables" and then entities.
                    // An entity here holds one child named dummy rather than its columns, which
                    // GetEntitySchema returns separately.
                    SchemaNode host = login.ActiveDataObject.DataObject;
                    Assert.Equal("host", host.Tag);
                    Assert.Equal("MySQL", host.DataSource);
                    Assert.Equal("schemas", host.Children[0].Tag);
                    // FindDatabase matches lattice_test by name, which skips the second database
                    // that also has an orders table.
                    SchemaNode database = TestDatabases.FindDatabase(host);
                    Assert.Equal("schema", database.Tag);
                    SchemaNode tables = database.Children[0];
                    Assert.Equal("Tables", tables.Text);
                    SchemaNode orders = TestDatabases.Child(tables, "orders");
                    Assert.Equal("entity", orders.Tag);
                    Assert.Equal("dummy", orders.Children[0].Text);
                }

                // Exactly one MySQL server with one user must be saved. Because "remember" was
                // false, the stored password is the empty string rather than the typed one.
                ActiveDataObject saved = ConfigManager.Instance.GetServersByDataSource("MySQL").Single();
                Assert.Equal(TestDatabases.Server, saved.Server);
                Assert.Equal(TestDatabases.User, saved.Users.Single().UserName);
                Assert.Equal(string.Empty, saved.Users.Single().Password);

                // Connecting again to the saved server with "Remember password" keeps the password.
                using (LoginForm login = new LoginForm())
                {
                    Assert.Equal(DialogResult.OK, ShowModal(login, () =>
                    {
                        // Index 0 is the server saved by the first connect. ConnectWith then
                        // retypes the same server and user, so the configuration must still hold
                        // one server with one user, now with the password kept and Saved set.
                        TestEnvironment.Field<ComboBox>(login, "cmServerList").SelectedIndex = 0;
                        ConnectWith(login, TestDatabases.Password, true);
                    }));
                }
                User user = ConfigManager.Instance.GetServersByDataSource("MySQL").Single().Users.Single();
                Assert.Equal(TestDatabases.Password, user.Password);
                Assert.True(user.Saved);
            });
        }

        [Fact]
        public void WrongPasswordShowsTheServerMessageAndKeepsTheDialogOpen()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                // captions stays null if the dialog's Shown handler never ran, which the assertion
                // on it would then report.
                List<string> captions = null;
                bool stillOpen = false;
                using (LoginForm login = new LoginForm())
                using (Timer later = new Timer())
                {
                    // A failed connect leaves the dialog open, so ShowDialog would not return by
                    // itself. The timer starts only after the message box is answered, records
                    // half a second later whether the form is still visible, and closes it.
                    later.Interval = 500;
                    later.Tick += delegate
                    {
                        later.Stop();
                        stillOpen = login.Visible;
                        login.Close();
                    };
                    ShowModal(login, () =>
                    {
                        // AnswerMessageBoxes runs the action and returns the captions of the boxes
                        // it answered; exactly one "Connect to Server" box is expected.
                        captions = TestEnvironment.AnswerMessageBoxes(() => ConnectWith(login, "wrong", false));
                        later.Start();
                    });
                    // A failed connect sets no tree and, as checked below, saves no server.
                    Assert.Null(login.ActiveDataObject);
                }
                Assert.Equal(new[] { "Connect to Server" }, captions);
                Assert.True(stillOpen);
                Assert.Empty(ConfigManager.Instance.GetServersByDataSource("MySQL"));

                // Called directly, the provider is expected not to throw on a bad password. The
                // server's error text appears instead in the Alias of the root that GetSchema
                // returns.
                IDataProvider provider = DataSourceFactory.Instance.Create("MySQL");
                provider.Connect(TestDatabases.Server, TestDatabases.User, "wrong", false);
                Assert.Contains("Access denied", provider.GetSchema().Alias);
            });
        }

        /// <summary>
        /// Shared by the MySQL and PostgreSQL tests. table must hold its columns as the first child
        /// and its keys as the second, with pk as the primary-key column and fk as a non-null 1:n
        /// foreign key to parent. Attribute values are the strings "true" and "false".
        /// </summary>
        private static void AssertKeyedColumns(SchemaNode table, string pk, string fk, string parent)
        {
            SchemaNode columns = table.Children[0];
            Assert.Equal("columns", columns.Tag);
            SchemaNode pkColumn = TestDatabases.Child(columns, pk);
            Assert.Equal("true", pkColumn.Attributes["pkey"]);
            // The Depth values 21 and 22 are those the provider assigns; they are pinned here, not
            // derived.
            Assert.Equal(21, pkColumn.Depth);
            // A column's first child describes its input field: the primary key gets a
            // NumberField.
            Assert.Equal("NumberField", pkColumn.Children[0].Attributes["type"]);

            // A foreign key that is not also the primary key is 1:n and becomes a lookup field.
            SchemaNode fkColumn = TestDatabases.Child(columns, fk);
            Assert.Equal("true", fkColumn.Attributes["fkey"]);
            Assert.Equal(22, fkColumn.Depth);
            Assert.Equal("false", fkColumn.Attributes["nullable"]);
            SchemaNode ui = fkColumn.Children[0];
            Assert.Equal("ui", ui.Tag);
            Assert.Equal("ComboBox", ui.Attributes["type"]);
            Assert.Equal(parent, ui.Attributes["store"]);

            SchemaNode keys = table.Children[1];
            Assert.Equal("keys", keys.Tag);
            SchemaNode fkey = keys.Children.Single(k => k.Tag == "fkey");
            Assert.Equal("1:n", fkey.Children.Single().Attributes["type"]);
            Assert.Equal(parent, fkey.Children.Single().Attributes["parent"]);
            // Exactly one key must have Qualifier "pk", and its tag must be pkey.
            Assert.Equal("pkey", keys.Children.Single(k => k.Qualifier == "pk").Tag);
        }

        /// <summary>
        /// Reads the type attribute of the named column's first child, the ui node. A missing
        /// column makes Child return null and the lookup throw.
        /// </summary>
        private static string UiType(SchemaNode table, string column)
        {
            return TestDatabases.Child(table.Children[0], column).Children[0].Attributes["type"];
        }

        [Fact]
        public void ExpandingAMySqlTableGivesItsColumnsAndKeys()
        {
            // No form is created, so this test runs outside OnUiThread and works through the
            // provider alone.
            TestEnvironment.ResetConfig();
            IDataProvider provider;
            SchemaNode host = TestDatabases.Connect("MySQL", out provider);

            // GetEntitySchema takes the table name, the database name and the host's Id, and
            // returns the table with its columns and keys loaded.
            SchemaNode orders = provider.GetEntitySchema("orders", TestDatabases.Database, host.Id);
            AssertKeyedColumns(orders, "id", "customer_id", "customers");
            Assert.Equal("true", TestDatabases.Child(orders.Children[0], "placed").Attributes["nullable"]);

            SchemaNode customers = provider.GetEntitySchema("customers", TestDatabases.Database, host.Id);
            // VARCHAR(50) gives the string length "50". The ui types below follow the SQL types of
            // customers: VARCHAR gives TextField, TEXT gives TextArea, BIT(1) gives Checkbox,
            // DECIMAL gives NumberField, DATETIME gives DateField and TIMESTAMP gives TimeField.
            Assert.Equal("50", TestDatabases.Child(customers.Children[0], "name").Attributes["length"]);
            Assert.Equal("TextField", UiType(customers, "name"));
            Assert.Equal("TextArea", UiType(customers, "notes"));
            Assert.Equal("Checkbox", UiType(customers, "active"));
            Assert.Equal("NumberField", UiType(customers, "balance"));
            Assert.Equal("DateField", UiType(customers, "created"));
            Assert.Equal("TimeField", UiType(customers, "updated"));

            // A key that is both primary and foreign is 1:1 and keeps its input field.
            SchemaNode details = provider.GetEntitySchema("customer_details", TestDatabases.Database, host.Id);
            SchemaNode column = details.Children[0].Children.Single();
            Assert.Equal("true", column.Attributes["pkey"]);
            Assert.Equal("true", column.Attributes["fkey"]);
            Assert.Equal(21, column.Depth);
            Assert.Equal("NumberField", column.Children[0].Attributes["type"]);
            Assert.Equal("1:1", details.Children[1].Children.Single(k => k.Tag == "fkey").Children.Single().Attributes["type"]);

            // Every MariaDB type is mapped.
            SchemaNode allTypes = provider.GetEntitySchema("all_types", TestDatabases.Database, host.Id);
            // 39 is the count of columns c1 to c39 in AllMySqlTypes; each of them must get a type
            // attribute.
            Assert.Equal(39, allTypes.Children[0].Children.Count);
            Assert.All(allTypes.Children[0].Children, c => Assert.NotNull(c.Attributes["type"]));
        }

        [Fact]
        public void PostgreSqlTreeNamesTablesBySchemaAndExpandsThem()
        {
            TestEnvironment.ResetConfig();
            IDataProvider provider;
            SchemaNode host = TestDatabases.Connect("PostgreSQL", out provider);
            // A successful connect leaves Alias null, unlike the failed connect above, which puts
            // the server message there.
            Assert.Null(host.Alias);
            SchemaNode orders = TestDatabases.Child(TestDatabases.FindDatabase(host).Children[0], "orders");
            // PostgreSQL entities are named with their schema, and the schema is also kept in
            // tableschema. That qualified text is what GetEntitySchema is given below.
            Assert.Equal("public.orders", orders.Text);
            Assert.Equal("public", orders.Attributes["tableschema"]);
            Assert.Equal("dummy", orders.Children[0].Text);

            SchemaNode expanded = provider.GetEntitySchema(orders.Text, TestDatabases.Database, host.Id);
            AssertKeyedColumns(expanded, "order_id", "buyer_id", "customers");
            // This is the column node's own type attribute, which holds the SQL type, not the ui
            // type that UiType reads from the first child.
            Assert.Equal("date", TestDatabases.Child(expanded.Children[0], "placed").Attributes["type"]);

            SchemaNode customers = provider.GetEntitySchema("public.customers", TestDatabases.Database, host.Id);
            Assert.Equal("Checkbox", UiType(customers, "active"));
            Assert.Equal("TextArea", UiType(customers, "notes"));
            Assert.Equal("NumberField", UiType(customers, "balance"));
        }

        [Fact]
        public void ChangingALanguageMapEntrySavesTheMap()
        {
            TestEnvironment.ResetConfig();
            // Assigning To on the first entity map must update ColumnTypeMap and write Config.xml
            // without any save call. The check assumes that map is the one for "int".
            ConfigManager.Instance.GetLanguageMap("MySQL").EntityMaps[0].To = "System.Int32";
            Assert.Equal("System.Int32", ConfigManager.Instance.GetLanguageMap("MySQL").ColumnTypeMap["int"]);
            Assert.Contains("to=\"System.Int32\"", System.IO.File.ReadAllText(TestEnvironment.BasePath + "Config.xml"));
        }
    }
}
