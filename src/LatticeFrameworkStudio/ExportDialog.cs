/*
 * Asks for a target file and writes the schema's XML to it. It first loads columns for included
 * tables that have not been expanded yet. The default path is the Models folder under Product Line
 * beside the program, with the file named after the schema; Browse only changes the path text.
 * Export sets DialogResult OK, which closes the dialog, only after the file is written. On any
 * error the dialog stays open and shows the message. ServerKey must be set beforehand, because it
 * is passed to each provider as the key for its table reads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Writes a schema, with its tables' columns, as a model file (root "schema") that
    /// SchemaNode.Create reads back.
    /// </summary>
    internal class ExportDialog : Form
    {
        private readonly SchemaNode schema;
        private readonly TextBox txtFile = new TextBox();
        private readonly Button btnBrowse = new Button();
        private readonly Button btnExport = new Button();
        private readonly Button btnCancel = new Button();

        /// <summary>
        /// The server key that loads a table's columns on demand.
        /// </summary>
        public string ServerKey;

        public ExportDialog(SchemaNode schema)
        {
            this.schema = schema;

            Label label = new Label();
            label.Text = "Model file:";
            label.Location = new Point(12, 15);
            label.AutoSize = true;
            this.txtFile.Location = new Point(12, 35);
            this.txtFile.Width = 380;
            this.txtFile.Text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Product Line", "Models", schema.Name + ".xml");
            this.btnBrowse.Text = "...";
            this.btnBrowse.Location = new Point(398, 34);
            this.btnBrowse.Width = 30;
            this.btnBrowse.Click += this.btnBrowse_Click;
            this.btnExport.Text = "Export";
            this.btnExport.Location = new Point(272, 72);
            this.btnExport.Click += this.btnExport_Click;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Location = new Point(353, 72);
            this.btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { label, this.txtFile, this.btnBrowse, this.btnExport, this.btnCancel });
            this.AcceptButton = this.btnExport;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(440, 108);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Export Schema Metadata";
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Model files (*.xml)|*.xml|All files (*.*)|*.*";
                // Seeding FileName with the current text opens the save dialog on the proposed
                // file.
                dialog.FileName = this.txtFile.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.txtFile.Text = dialog.FileName;
                }
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Tables still holding the "dummy" placeholder get their columns from the
                // provider, as the generator loads them.
                foreach (SchemaNode table in this.schema.Children[0].Children)
                {
                    if (table.IsInclude && table.Children.Count > 0 && table.Children[0].Text == "dummy")
                    {
                        // A new provider is made for each table that needs loading; the server key
                        // passed below links the read to a server's connection.
                        IDataProvider provider = DataSourceFactory.Instance.Create(this.schema.DataSource);
                        string tableName = table.Name;
                        if (this.schema.DataSource == "SQLServer" || this.schema.DataSource == "PostgreSQL")
                        {
                            // The format swaps the order: table "Orders" with tableschema "dbo"
                            // becomes "dbo.Orders". Other data sources pass the bare name.
                            tableName = string.Format("{1}.{0}", table.Name, table.Attributes["tableschema"]);
                        }
                        // Only the returned tree's children are kept, in place of the placeholder,
                        // so the table node keeps its own name and attributes.
                        table.Children = provider.GetEntitySchema(tableName, this.schema.Name, this.ServerKey).Children;
                    }
                }

                File.WriteAllText(this.txtFile.Text, this.schema.ToXml());
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog("error: export: " + ex, Logger.LogLevel.Error);
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
