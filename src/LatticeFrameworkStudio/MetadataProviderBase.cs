using System;
using System.Collections.Generic;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Implements IDataProvider for every provider over two builders: the server tree, and one
    /// table's columns and keys. Connect fills the data source's connection string template; each
    /// server read is kept under its server node's Id, the key that the table builder is given.
    /// The providers read the same values under the names below.
    /// </summary>
    internal abstract class MetadataProviderBase : IDataProvider
    {
        /// <summary>
        /// Node tags that ServerExplorer and TemplateGenerator test, and the container texts.
        /// </summary>
        protected const string imageServer = "host";
        protected const string imageFolder = "schemas";
        protected const string imageDb = "schema";
        protected const string imageTableFolder = "entities";
        protected const string imageTable = "entity";
        protected const string imageColumnFolder = "columns";
        protected const string imageColumn = "column";
        protected const string imageKeyFolder = "keys";
        protected const string itemTable = "Tables";
        protected const string itemColumns = "Columns";
        protected const string itemKeys = "Keys";

        protected const string m_sqlDataSourceImageIndex = imageServer;
        protected const string m_sqlDatabasesImageIndex = imageFolder;
        protected const string m_sqlDatabaseImageIndex = imageDb;
        protected const string m_sqlTablesImageIndex = imageTableFolder;
        protected const string m_sqlTableImageIndex = imageTable;
        protected const string m_sqlColumnsImageIndex = imageColumnFolder;
        protected const string m_sqlColumnImageIndex = imageColumn;
        protected const string m_sqlKeysImageIndex = imageKeyFolder;
        protected const string m_tableContainerText = itemTable;
        protected const string m_columnContainerText = itemColumns;
        protected const string m_keyContainerText = itemKeys;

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

        private readonly Dictionary<string, string> connectionStrings = new Dictionary<string, string>();
        private string serverName;
        private string connectionString;
        private SchemaNode serverTreeNode;

        public DataSource DataSource { get; set; }

        public MappingContext ConnectionInfo { get; set; }

        protected string itemDataBaseServer
        {
            get { return serverName; }
        }

        protected string m_name
        {
            get { return serverName; }
        }

        protected string ConnectionString
        {
            get { return connectionString; }
        }

        protected string m_connStr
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

        protected Dictionary<string, string> m_dbStructureNodeDictionary
        {
            get { return connectionStrings; }
        }

        protected SchemaNode ServerTreeNode
        {
            get { return serverTreeNode; }
            set { serverTreeNode = value; }
        }

        protected SchemaNode m_dbStructureNode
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

        public SchemaNode GenerateCollectiveColumnAttributes(string p_TableName, string p_SchemaName, string p_NameSpace)
        {
            return BuildTableTree(p_TableName, p_SchemaName, p_NameSpace);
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
