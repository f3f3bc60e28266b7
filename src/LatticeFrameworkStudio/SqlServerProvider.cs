using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Builds the server/database/table tree for SQL Server and, for one table, its columns and
    /// keys. The work is written against System.Data.Common so that OracleProvider can reuse it by
    /// overriding only the connection, the parameter marker and the query texts. Every query opens
    /// its own connection and closes it in a finally block, so a failure on one database or
    /// constraint is logged and the remaining nodes are still built.
    /// </summary>
    internal class SqlServerProvider : MetadataProviderBase, IDataProvider
    {
        /// <summary>
        /// Types whose length is shown in the column text and kept in the "length" attribute
        /// (SQL Server and Oracle names; Oracle reports them in upper case).
        /// </summary>
        private static readonly HashSet<string> m_sizedTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "char", "varchar", "nchar", "nvarchar", "binary", "varbinary", "varchar2", "nvarchar2", "raw"
        };

        #region provider specifics

        protected virtual DbConnection CreateConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Marks a parameter in the query texts.
        /// </summary>
        protected virtual string ParameterPrefix
        {
            get { return "@"; }
        }

        protected virtual DbParameter CreateParameter(string name, string value)
        {
            return new SqlParameter(ParameterPrefix + name, value);
        }

        protected virtual string DatabaseConnectionString(string serverConnStr, string dbName)
        {
            return serverConnStr + m_connDelim + dbName + ";";
        }

        // The query texts below may use the parameters tableSchema, tableName and constraintName,
        // and must return the column names the shared code reads: the database name first; then
        // TABLE_SCHEMA, TABLE_NAME; COLUMN_NAME, IS_NULLABLE ('YES'/'NO'), DATA_TYPE,
        // CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE; CONSTRAINT_NAME,
        // CONSTRAINT_TYPE ('PRIMARY KEY'/'FOREIGN KEY', primary key first); COLUMN_NAME; and
        // FK_COLUMN, PK_TABLE.

        /// <summary>
        /// The four system databases (master, tempdb, model, msdb) are left out.
        /// </summary>
        protected virtual string DatabasesQuery
        {
            get { return "SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name"; }
        }

        protected virtual string TablesQuery
        {
            get
            {
                return "SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES " +
                       "WHERE TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_SCHEMA, TABLE_NAME";
            }
        }

        /// <summary>
        /// INFORMATION_SCHEMA reports a rowversion column as "timestamp", which is no point in
        /// time; it is renamed so SqlTypeMap does not turn it into a TimeField.
        /// </summary>
        protected virtual string ColumnsQuery
        {
            get
            {
                return "SELECT COLUMN_NAME, IS_NULLABLE, " +
                       "CASE DATA_TYPE WHEN 'timestamp' THEN 'rowversion' ELSE DATA_TYPE END AS DATA_TYPE, " +
                       "CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE " +
                       "FROM INFORMATION_SCHEMA.COLUMNS " +
                       "WHERE TABLE_SCHEMA = @tableSchema AND TABLE_NAME = @tableName ORDER BY ORDINAL_POSITION";
            }
        }

        protected virtual string ConstraintsQuery
        {
            get
            {
                return "SELECT CONSTRAINT_NAME, CONSTRAINT_TYPE FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS " +
                       "WHERE TABLE_SCHEMA = @tableSchema AND TABLE_NAME = @tableName " +
                       "AND CONSTRAINT_TYPE IN ('PRIMARY KEY', 'FOREIGN KEY') " +
                       "ORDER BY CONSTRAINT_TYPE DESC, CONSTRAINT_NAME";
            }
        }

        protected virtual string PrimaryKeyColumnsQuery
        {
            get
            {
                return "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE " +
                       "WHERE TABLE_SCHEMA = @tableSchema AND TABLE_NAME = @tableName " +
                       "AND CONSTRAINT_NAME = @constraintName ORDER BY ORDINAL_POSITION";
            }
        }

        /// <summary>
        /// The key's own columns come from its KEY_COLUMN_USAGE rows; the referenced table is the
        /// table of the unique constraint it points to.
        /// </summary>
        protected virtual string ForeignKeyColumnsQuery
        {
            get
            {
                return "SELECT KCU.COLUMN_NAME AS FK_COLUMN, UC.TABLE_NAME AS PK_TABLE " +
                       "FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS RC " +
                       "INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU " +
                       "ON KCU.CONSTRAINT_SCHEMA = RC.CONSTRAINT_SCHEMA AND KCU.CONSTRAINT_NAME = RC.CONSTRAINT_NAME " +
                       "INNER JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS UC " +
                       "ON UC.CONSTRAINT_SCHEMA = RC.UNIQUE_CONSTRAINT_SCHEMA AND UC.CONSTRAINT_NAME = RC.UNIQUE_CONSTRAINT_NAME " +
                       "WHERE RC.CONSTRAINT_SCHEMA = @tableSchema AND RC.CONSTRAINT_NAME = @constraintName " +
                       "ORDER BY KCU.ORDINAL_POSITION";
            }
        }

        #endregion

        internal override SchemaNode BuildSchemaTree()
        {
            string nodeText = ServerName + " (" + DataSource.Name + ")";
            ServerTreeNode = new SchemaNode(nodeText, ServerTag, (int)eDbTreeNode.DataSource);
            ServerTreeNode.Name = ServerName;
            ServerTreeNode.Id = Guid.NewGuid().ToString();
            SchemaNode dbContainer = new SchemaNode(DatabasesText, DatabasesTag, 0);

            Exception failure = ReadRows(ConnectionString, DatabasesQuery, "buildSchemaTree", null, null, null, row =>
            {
                string databaseName = row[0].ToString();
                SchemaNode dbNode = new SchemaNode(databaseName, DatabaseTag, (int)eDbTreeNode.Database);
                dbNode.Name = databaseName;
                dbNode.Id = Guid.NewGuid().ToString();
                dbContainer.Children.Add(dbNode);
            });

            // The connection string is kept under the server node's Id only once the server could
            // be read; otherwise the node carries the failure message instead of an empty tree.
            if (failure == null)
            {
                ConnectionStrings.Add(ServerTreeNode.Id, ConnectionString);
            }
            else
            {
                ServerTreeNode.Alias = failure.Message;
            }

            foreach (SchemaNode dbNode in dbContainer.Children)
            {
                SchemaNode tableContainer = new SchemaNode(TablesText, TablesTag, 0);
                string dbConnStr = DatabaseConnectionString(ConnectionString, dbNode.Name);

                ReadRows(dbConnStr, TablesQuery, "buildSchemaTree", dbNode.Name, null, null, row =>
                {
                    string tableName = row["TABLE_NAME"].ToString();
                    string schemaName = row["TABLE_SCHEMA"].ToString();

                    // The text "owner.table" is what BuildTableTree is handed back and splits.
                    SchemaNode tableNode = new SchemaNode(schemaName + "." + tableName, TableTag, (int)eDbTreeNode.Table);
                    tableNode.Name = tableName;
                    tableNode.Id = Guid.NewGuid().ToString();
                    tableNode.Attributes.Add("tableschema", schemaName);
                    // The placeholder child only makes the table expandable; BuildTableTree
                    // supplies the real columns and keys.
                    tableNode.Children.Add(new SchemaNode("dummy", "dummy", 0));
                    tableContainer.Children.Add(tableNode);
                });

                dbNode.Children.Add(tableContainer);
            }

            ServerTreeNode.Children.Add(dbContainer);
            return ServerTreeNode;
        }

        /// <summary>
        /// Builds the expanded table: columns first, then keys. Each key column that matches a
        /// table column by name marks that column and copies its type details onto the key node.
        /// </summary>
        internal override SchemaNode BuildTableTree(string strTable, string strDatabase, string strConnUUID)
        {
            SchemaNode treeRoot = new SchemaNode(strTable, TableTag, (int)eDbTreeNode.Table);

            string serverConnStr;
            if (strConnUUID == null || !ConnectionStrings.TryGetValue(strConnUUID, out serverConnStr))
            {
                Logger.Instance.Write("error: buildTableTree: no server was read under key " + strConnUUID, Logger.LogLevel.Error);
                treeRoot.Children.Add(new SchemaNode(ColumnsText, ColumnsTag, 0));
                return treeRoot;
            }
            string dbConnStr = DatabaseConnectionString(serverConnStr, strDatabase);

            // TemplateGenerator passes Oracle tables without their owner; there the database node
            // is the owner's schema.
            int dot = strTable.IndexOf('.');
            string schemaName = dot < 0 ? strDatabase : strTable.Substring(0, dot);
            string tableName = strTable.Substring(dot + 1);

            SchemaNode columnContainer = GetColumnsForTable(dbConnStr, schemaName, tableName);
            treeRoot.Children.Add(columnContainer);

            SchemaNode keyContainer = GetKeysForTable(dbConnStr, schemaName, tableName);
            if (keyContainer.Children.Count > 0)
            {
                foreach (SchemaNode sColumn in columnContainer.Children)
                {
                    foreach (SchemaNode sKey in keyContainer.Children)
                    {
                        foreach (SchemaNode sValue in sKey.Children)
                        {
                            if (sColumn.Name != sValue.Name)
                            {
                                continue;
                            }
                            if (sValue.Qualifier == "pk")
                            {
                                // Primary keys are listed before foreign keys, so a column is
                                // already marked as primary key when its foreign key is seen.
                                sColumn.Depth = PrimaryKeyDepth;
                                sColumn.Attributes.Add("pkey", "true");
                            }
                            if (sValue.Qualifier == "fk")
                            {
                                // A foreign-key column outside the primary key becomes a lookup
                                // on the parent table (1:n); one inside it keeps its field (1:1).
                                if (sColumn.Depth != PrimaryKeyDepth)
                                {
                                    sColumn.Depth = ForeignKeyDepth;
                                    sValue.Attributes.Add("type", "1:n");
                                    sColumn.Children[0].Attributes["type"] = "ComboBox";
                                    sColumn.Children[0].Attributes["store"] = sValue.Attributes["parent"];
                                    sColumn.Children[0].Attributes["valuefield"] = sValue.Name;
                                    sColumn.Children[0].Text = "ui:ComboBox";
                                }
                                else
                                {
                                    sValue.Attributes.Add("type", "1:1");
                                }
                                if (sColumn.Attributes["fkey"] != "true")
                                {
                                    sColumn.Attributes.Add("fkey", "true");
                                }
                            }
                            if (sValue.Attributes["sqltype"] == null)
                            {
                                string sqlType = sColumn.Attributes["sqltype"];
                                sValue.Attributes.Add("sqltype", sqlType);
                                string len = sColumn.Attributes["length"];
                                if (len != null && m_sizedTypes.Contains(sqlType))
                                {
                                    sValue.Attributes.Add("length", len);
                                }
                            }
                        }
                    }
                }
                treeRoot.Children.Add(keyContainer);
            }

            return treeRoot;
        }

        #region fill attributes

        /// <summary>
        /// Returns the column container, one node per column in table order, each with exactly one
        /// "ui" child at index 0 (BuildTableTree rewrites it for foreign keys).
        /// </summary>
        private SchemaNode GetColumnsForTable(string dbConnStr, string schemaName, string tableName)
        {
            Logger.Instance.Write(DataSource.Name + "::table: " + schemaName + "." + tableName, Logger.LogLevel.Debug);
            SchemaNode columnContainer = new SchemaNode(ColumnsText, ColumnsTag, 0);

            ReadRows(dbConnStr, ColumnsQuery, "getColumnsForTable", schemaName, tableName, null, row =>
            {
                string name = row["COLUMN_NAME"].ToString();
                string sqlType = row["DATA_TYPE"].ToString();
                bool isNullable = row["IS_NULLABLE"].ToString() == "YES";
                string length = row["CHARACTER_MAXIMUM_LENGTH"].ToString();
                bool isSized = length != string.Empty && m_sizedTypes.Contains(sqlType);

                // For example "name(nvarchar(50), null)"; SQL Server reports (max) types as -1.
                string nullText = isNullable ? "null" : "not null";
                string columnText = isSized
                    ? name + "(" + sqlType + "(" + (length == "-1" ? "max" : length) + "), " + nullText + ")"
                    : name + "(" + sqlType + ", " + nullText + ")";

                SchemaNode column = new SchemaNode(columnText, ColumnTag, (int)eDbTreeNode.Column);
                column.Name = name;
                column.Id = Guid.NewGuid().ToString();
                if (SqlTypeMap.SqlType2LSType.ContainsKey(sqlType))
                {
                    column.Attributes.Add("type", SqlTypeMap.SqlType2LSType[sqlType]);
                }
                column.Attributes.Add("sqltype", sqlType);
                if (isSized && length != "-1")
                {
                    column.Attributes.Add("length", length);
                }
                column.Attributes.Add("nullable", isNullable ? "true" : "false");

                string attType = column.Attributes["type"] ?? string.Empty;
                string precision = row["NUMERIC_PRECISION"].ToString();
                if (precision != string.Empty && attType != "integer" && attType != "boolean")
                {
                    column.Attributes.Add("precision", precision);
                    column.Attributes.Add("scale", row["NUMERIC_SCALE"].ToString());
                }

                string uitype = "TextField";
                if (attType == "text")
                {
                    uitype = "TextArea";
                }
                else if (attType == "integer" || attType == "decimal" || attType == "float" || attType == "double")
                {
                    uitype = "NumberField";
                }
                else if (attType == "datetime")
                {
                    uitype = "DateField";
                }
                else if (attType == "timestamp")
                {
                    uitype = "TimeField";
                }
                else if (attType == "boolean")
                {
                    uitype = "Checkbox";
                }

                SchemaNode ui = new SchemaNode();
                ui.Name = name;
                ui.Tag = "ui";
                ui.Attributes.Add("label", name);
                ui.Attributes.Add("width", "180");
                ui.Attributes.Add("searchable", "true");
                ui.Attributes.Add("gridfield", "true");
                ui.Attributes.Add("allowblank", "false");
                ui.Attributes.Add("type", uitype);
                ui.Attributes.Add("store", "");
                ui.Attributes.Add("displayfield", "");
                ui.Attributes.Add("valuefield", "");
                ui.Text = "ui:" + uitype;
                ui.IsEnabled = false;
                column.Children.Add(ui);

                columnContainer.Children.Add(column);
            });

            return columnContainer;
        }

        /// <summary>
        /// Returns the key container, one node per primary or foreign key holding its columns.
        /// The key columns are read after the constraint list is closed, one query per constraint.
        /// </summary>
        private SchemaNode GetKeysForTable(string dbConnStr, string schemaName, string tableName)
        {
            SchemaNode keyContainer = new SchemaNode(KeysText, KeysTag, 0);

            ReadRows(dbConnStr, ConstraintsQuery, "getKeysForTable", schemaName, tableName, null, row =>
            {
                string constraintName = row["CONSTRAINT_NAME"].ToString();
                SchemaNode constraint = new SchemaNode(constraintName);
                constraint.Name = constraintName;
                // The raw type is kept until the loop below replaces it with "pk"/"fk".
                constraint.Qualifier = row["CONSTRAINT_TYPE"].ToString();
                keyContainer.Children.Add(constraint);
                Logger.Instance.Write("constraint: " + constraintName, Logger.LogLevel.Debug);
            });

            foreach (SchemaNode constraint in keyContainer.Children)
            {
                if (constraint.Qualifier == "PRIMARY KEY")
                {
                    constraint.Tag = "pkey";
                    constraint.Qualifier = "pk";
                    constraint.Depth = PrimaryKeyDepth;
                    ReadRows(dbConnStr, PrimaryKeyColumnsQuery, "getKeysForTable", schemaName, tableName, constraint.Name, row =>
                    {
                        string columnName = row["COLUMN_NAME"].ToString();
                        SchemaNode pk = new SchemaNode(columnName, "key", (int)eDbTreeNode.Column);
                        pk.Name = columnName;
                        pk.Qualifier = "pk";
                        constraint.Children.Add(pk);
                        Logger.Instance.Write("pk: " + pk.Name, Logger.LogLevel.Debug);
                    });
                }
                else if (constraint.Qualifier == "FOREIGN KEY")
                {
                    constraint.Tag = "fkey";
                    constraint.Qualifier = "fk";
                    constraint.Depth = ForeignKeyDepth;
                    ReadRows(dbConnStr, ForeignKeyColumnsQuery, "getKeysForTable", schemaName, tableName, constraint.Name, row =>
                    {
                        string columnName = row["FK_COLUMN"].ToString();
                        string parent = row["PK_TABLE"].ToString();
                        SchemaNode fk = new SchemaNode(columnName + " -> " + parent, "key", (int)eDbTreeNode.Column);
                        fk.Name = columnName;
                        fk.Qualifier = "fk";
                        fk.Attributes.Add("parent", parent);
                        constraint.Children.Add(fk);
                        Logger.Instance.Write("fk: " + fk.Name, Logger.LogLevel.Debug);
                    });
                }
            }

            return keyContainer;
        }

        #endregion

        /// <summary>
        /// Runs one query on its own connection and hands each row to readRow. A failure is logged
        /// and returned, and the rows read before it are kept, so the caller goes on.
        /// </summary>
        private Exception ReadRows(string connStr, string sql, string context, string tableSchema, string tableName,
                                   string constraintName, Action<IDataRecord> readRow)
        {
            DbConnection conn = null;
            DbDataReader reader = null;
            try
            {
                conn = CreateConnection(connStr);
                conn.Open();
                DbCommand command = conn.CreateCommand();
                command.CommandText = sql;
                command.CommandType = CommandType.Text;
                command.CommandTimeout = 300;
                AddParameter(command, "tableSchema", tableSchema);
                AddParameter(command, "tableName", tableName);
                AddParameter(command, "constraintName", constraintName);
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    readRow(reader);
                }
                return null;
            }
            catch (Exception e)
            {
                Logger.Instance.Write("error: " + context + ": message - " + e.Message, Logger.LogLevel.Error);
                Logger.Instance.Write("error: " + context + ": stacktrace - " + e.StackTrace, Logger.LogLevel.Error);
                return e;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Binds a value only when the query text names it: Oracle rejects a bound parameter that
        /// its statement does not use.
        /// </summary>
        private void AddParameter(DbCommand command, string name, string value)
        {
            if (command.CommandText.IndexOf(ParameterPrefix + name, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                command.Parameters.Add(CreateParameter(name, value));
            }
        }
    }
}
