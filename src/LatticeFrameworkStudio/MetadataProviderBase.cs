using System;
using System.Collections.Generic;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Implements IDataProvider for every provider over two builders: the server tree, and one
    /// table's columns and keys. Connect fills the data source's connection string template; each
    /// server read is kept under its server node's Id, the key that the table builder is given.
    /// </summary>
    internal abstract class MetadataProviderBase : IDataProvider
    {
        /// <summary>
        /// Node tags that ServerExplorer and TemplateGenerator test, and the container texts.
        /// </summary>
        protected const string ServerTag = "host";
        protected const string DatabasesTag = "schemas";
        protected const string DatabaseTag = "schema";
        protected const string TablesTag = "entities";
        protected const string TableTag = "entity";
        protected const string ColumnsTag = "columns";
        protected const string ColumnTag = "column";
        protected const string KeysTag = "keys";
        protected const string DatabasesText = "Databases";
        protected const string TablesText = "Tables";
        protected const string ColumnsText = "Columns";
        protected const string KeysText = "Keys";

        /// <summary>
        /// Node depths, which double as image indexes.
        /// </summary>
        protected enum eDbTreeNode
        {
            Table = 2,
            DataSource = 17,
            Database = 18,
            Column = 19
        }

        /// <summary>
        /// Depth doubles as a key marker. BuildTableTree compares a column's Depth with these
        /// values to tell primary-key columns from foreign-key columns.
        /// </summary>
        protected const int PrimaryKeyDepth = 21;
        protected const int ForeignKeyDepth = 22;

        private readonly Dictionary<string, string> connectionStrings = new Dictionary<string, string>();
        private string serverName;
        private string connectionString;
        private SchemaNode serverTreeNode;

        public DataSource DataSource { get; set; }

        public MappingContext ConnectionInfo { get; set; }

        protected string ServerName
        {
            get { return serverName; }
        }

        protected string ConnectionString
        {
            get { return connectionString; }
        }

        /// <summary>
        /// Connection strings of the servers read, keyed by server node Id.
        /// </summary>
        protected Dictionary<string, string> ConnectionStrings
        {
            get { return connectionStrings; }
        }

        protected SchemaNode ServerTreeNode
        {
            get { return serverTreeNode; }
            set { serverTreeNode = value; }
        }

        /// <summary>
        /// Appended to a server connection string, followed by a database name and ";".
        /// </summary>
        protected string m_connDelim
        {
            get { return DataSource.Token + "="; }
        }

        public void Connect(string server, string user, string password, bool trust)
        {
            serverName = server;
            connectionString = string.Format(DataSource.ConnectionString, server, user, password, trust);
        }

        public SchemaNode GetSchema()
        {
            return BuildSchemaTree();
        }

        public SchemaNode GetEntitySchema(string table, string database, string key)
        {
            return BuildTableTree(table, database, key);
        }

        /// <summary>
        /// No caller in the program; schema export is not part of it.
        /// </summary>
        public void ExportSchema(string connectionstring, string v, string TargetdataBase, bool IsReverse)
        {
            throw new NotSupportedException("Schema export to a database is not supported.");
        }

        internal abstract SchemaNode BuildSchemaTree();

        internal abstract SchemaNode BuildTableTree(string strTable, string strDatabase, string strConnUUID);
    }
}
