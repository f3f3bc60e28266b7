/*
 * Reads MySQL metadata from SHOW DATABASES and INFORMATION_SCHEMA into SchemaNode trees.
 * BuildSchemaTree builds a server node holding its databases and their tables, and registers the
 * connection string in ConnectionStrings under the server node's new Id. BuildTableTree later
 * takes that Id to look the string up, fetches columns and keys through the two private readers,
 * and marks columns that belong to keys. A table tree therefore needs a server whose schema build
 * succeeded. Every query opens and closes its own connection, and query failures are logged rather
 * than thrown, leaving nodes partly filled.
 */
#region

using System;
using System.Data;
using MySql.Data.MySqlClient;

#endregion

namespace LatticeFrameworkStudio
{
    internal class MySqlSchemaReader : MetadataProviderBase, IDataProvider
    {
        #region Constants and Fields

        private string GetDataBaseCommandString = "SHOW DATABASES";

        /// <summary>
        /// Ends in "TABLE_SCHEMA = " so that BuildSchemaTree can append a parameter placeholder; it
        /// lists base tables and system views but leaves out ordinary views.
        /// </summary>
        private string GetTableQueryString =
            "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (TABLE_TYPE='BASE TABLE' OR TABLE_TYPE='SYSTEM VIEW') AND TABLE_SCHEMA = ";

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the server node with one Databases child, which holds a node per database, each
        /// with its own Tables node. One connection lists the databases, then one new connection
        /// per database lists its tables. If the database listing fails, the error text goes to the
        /// server node's Alias, no connection string is registered, and the server node is still
        /// returned with an empty Databases node.
        /// </summary>
        internal override SchemaNode BuildSchemaTree()
        {
            // For example, server "db1" with data source "Local" gives the text "db1 <Local>".
            string strNodeText = ServerName + " <" + DataSource.Name + ">";

            // Stored in the inherited ServerTreeNode, so the last built tree stays on the
            // instance; a fresh Guid per call keeps each registered connection-string key distinct
            // across repeated builds.
            ServerTreeNode = new SchemaNode(strNodeText, ServerTag, (int)eDbTreeNode.DataSource)
                                 {
                                     Name = ServerName,
                                     Id = Guid.NewGuid().ToString()
                                 };

            // Collects one child per database; it is attached to the server node only at the end,
            // after every database has its Tables node.
            var node = new SchemaNode(DatabasesText, DatabasesTag, 0);

            MySqlConnection myConnection = null;
            MySqlDataReader rdr = null;

            try
            {
                myConnection = new MySqlConnection(ConnectionString);
                myConnection.Open();
                var myCommand = new MySqlCommand(GetDataBaseCommandString, myConnection);
                myCommand.CommandType = CommandType.Text;

                rdr = myCommand.ExecuteReader();
                while (rdr.Read())
                {
                    var strDataBaseName = rdr["database"].ToString();
                    var oDBNode = new SchemaNode(strDataBaseName, DatabaseTag, (int)eDbTreeNode.Database)
                                      {
                                          Name = strDataBaseName,
                                          Id = Guid.NewGuid().ToString()
                                      };
                    node.Children.Add(oDBNode);
                }
                // Reached only after every database row was read, so a failure anywhere in the
                // listing leaves this server Id with no connection string for BuildTableTree to
                // use.
                ConnectionStrings.Add(ServerTreeNode.Id, ConnectionString);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the error text stays on the server
                // node.
                ServerTreeNode.Alias = ex.Message;
                Logger.Instance.WriteLine("error: " + ex.Message, Logger.LogLevel.Error);
            }
            finally
            {
                // Either object may still be null if the connection constructor, Open or
                // ExecuteReader threw, hence the checks; the reader is closed before its
                // connection.
                if (rdr != null)
                {
                    rdr.Close();
                }
                if (myConnection != null)
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
            }

            SchemaNode tables;
            string strTableCommandString;
            MySqlConnection connection = null;
            MySqlDataReader dataReader = null;

            // A failure for one database is logged and leaves that database with an empty Tables
            // node, while the remaining databases are still queried.
            foreach (var dbNode in node.Children)
            {
                tables = new SchemaNode(TablesText, TablesTag, 0);
                // The database name is bound as a parameter, not spliced into the SQL: for
                // database "shop" the text ends "TABLE_SCHEMA = ?tableSchema" and ?tableSchema is
                // bound to "shop".
                strTableCommandString = GetTableQueryString + "?tableSchema";
                // Reset on every pass so that, if a new connection cannot be created, the finally
                // block does not close the previous database's connection a second time.
                connection = null;
                dataReader = null;

                try
                {
                    connection = new MySqlConnection(ConnectionString);
                    connection.Open();
                    var myCommand = new MySqlCommand(strTableCommandString, connection);
                    myCommand.CommandType = CommandType.Text;
                    var schemaParameter = new MySqlParameter("?tableSchema", dbNode.Name);
                    myCommand.Parameters.Add(schemaParameter);
                    dataReader = myCommand.ExecuteReader();

                    while (dataReader.Read())
                    {
                        var strTableName = dataReader["table_name"].ToString();
                        var tableNode = new SchemaNode(strTableName, TableTag, (int)eDbTreeNode.Table)
                                            {
                                                Name = strTableName,
                                                Id = Guid.NewGuid().ToString()
                                            };

                        // Each table gets a single placeholder child named "dummy"; its real
                        // columns and keys are built only by BuildTableTree.
                        var oChild = new SchemaNode("dummy", "dummy", 0);
                        tableNode.Children.Add(oChild);
                        tables.Children.Add(tableNode);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLine("error: " + ex.Message, Logger.LogLevel.Error);
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                    if (connection != null)
                    {
                        connection.Close();
                        connection.Dispose();
                    }
                }

                // Added after the finally, so a database whose table query failed still gets its
                // (empty) Tables node.
                dbNode.Children.Add(tables);
            }

            ServerTreeNode.Children.Add(node);

            return ServerTreeNode;
        }

        /// <summary>
        /// Builds a table node with a Columns child and, when the table has any primary or foreign
        /// key constraint, a Keys child, then marks each column that appears in a key. strConnUUID
        /// must be a server-node Id registered by BuildSchemaTree. Both helpers return nodes even
        /// on failure, so a failed column query yields an empty Columns node and a failed
        /// constraint query yields no Keys node.
        /// </summary>
        internal override SchemaNode BuildTableTree(string strTable, string strDatabase, string strConnUUID)
        {
            var root = new SchemaNode(strTable, TableTag, (int)eDbTreeNode.Table);

            var columnsNode = this.GetColumnsForTable(strTable, strDatabase, strConnUUID);
            root.Children.Add(columnsNode);

            var keysNode = this.GetKeysForTable(strTable, strDatabase, strConnUUID);

            // A table with no PK or FK constraint ends up with the Columns child only.
            if (keysNode.Children.Count > 0)
            {
                // PK & FK
                string columnName;
                // Every column is compared by name with every key column of every constraint, so a
                // column in several constraints is handled once per constraint, and a column in
                // both a primary and a foreign key matches both.
                foreach (var column in columnsNode.Children)
                {
                    columnName = column.Name;
                    foreach (var constraintNode in keysNode.Children)
                    {
                        foreach (var keyColumn in constraintNode.Children)
                        {
                            if (columnName == keyColumn.Name)
                            {
                                // PrimaryKeyDepth marks a primary-key column and ForeignKeyDepth a
                                // foreign-key column, as on the constraint nodes in GetKeysForTable.
                                if (keyColumn.Qualifier == "pk")
                                {
                                    column.Depth = PrimaryKeyDepth;
                                    column.Attributes.Add("pkey", "true");
                                }

                                if (keyColumn.Qualifier == "fk")
                                {
                                    // The constraint query sorts by type descending, so PRIMARY
                                    // KEY comes before FOREIGN KEY. A column is therefore already
                                    // at PrimaryKeyDepth when its foreign key is seen, and the
                                    // relation is recorded as 1:1. A column that is only a foreign
                                    // key is recorded as 1:n and its form field becomes a ComboBox
                                    // bound to the parent table.
                                    if (column.Depth != PrimaryKeyDepth)
                                    {
                                        // For example, column customer_id referencing table
                                        // customer: Depth becomes ForeignKeyDepth, the key column
                                        // gets type "1:n", and the column's only child, its ui
                                        // node, becomes a ComboBox with store "customer" and
                                        // valuefield "customer_id".
                                        column.Depth = ForeignKeyDepth;
                                        keyColumn.Attributes.Add("type", "1:n");
                                        column.Children[0].Attributes["type"] = "ComboBox";
                                        column.Children[0].Attributes["store"] = keyColumn.Attributes["parent"];
                                        column.Children[0].Attributes["valuefield"] = keyColumn.Name;
                                        column.Children[0].Text = "ui:ComboBox";
                                    }
                                    else
                                    {
                                        keyColumn.Attributes.Add("type", "1:1");
                                    }

                                    // The check keeps a column that sits in two foreign keys from
                                    // having fkey added twice.
                                    if (column.Attributes["fkey"] != "true")
                                    {
                                        column.Attributes.Add("fkey", "true");
                                    }
                                }

                                if (keyColumn.Attributes["sqltype"] == null)
                                {
                                    var type = column.Attributes["sqltype"];
                                    keyColumn.Attributes.Add("sqltype", type);
                                    if (type == "varchar" || type == "char")
                                    {
                                        var length = column.Attributes["length"];
                                        keyColumn.Attributes.Add("length", length);
                                    }
                                }
                            }
                        }
                    }
                }

                // Attached after the marking, so the table node lists Columns first and Keys
                // second.
                root.Children.Add(keysNode);
            }

            return root;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a Columns node with one child per column in ordinal order, each carrying sqltype
        /// and nullable, optional type, length, precision and scale attributes, and exactly one
        /// "ui" child describing a form field. The connection string is looked up by strConnUUID.
        /// On any error the columns read so far are kept and the error and stack trace are logged.
        /// </summary>
        private SchemaNode GetColumnsForTable(string table, string tableSchema, string strConnUUID)
        {
            Logger.Instance.WriteLine("MySQL::table: " + table, Logger.LogLevel.Info);
            var columnsNode = new SchemaNode(ColumnsText, ColumnsTag, 0);

            // Get Field Name and Type
            var strGetColumn = "select column_name, is_nullable, data_type, character_maximum_length, " +
                               "numeric_precision, numeric_scale  " +
                               "from INFORMATION_SCHEMA.Columns where table_name = ?tableName " +
                               "AND table_schema = ?tableSchema order by ordinal_position";

            MySqlConnection myTempConn = null;
            MySqlDataReader myTempRes = null;

            try
            {
                myTempConn = new MySqlConnection(ConnectionStrings[strConnUUID]);
                myTempConn.Open();

                var cmdCol = new MySqlCommand(strGetColumn, myTempConn);
                // Gives the INFORMATION_SCHEMA query up to 300 seconds.
                cmdCol.CommandTimeout = 300;
                cmdCol.CommandType = CommandType.Text;
                var tableParameter = new MySqlParameter("?tableName", table);
                cmdCol.Parameters.Add(tableParameter);
                var schemaParameter = new MySqlParameter("?tableSchema", tableSchema);
                cmdCol.Parameters.Add(schemaParameter);

                myTempRes = cmdCol.ExecuteReader();

                while (myTempRes.Read())
                {
                    var strTempName = myTempRes["column_name"].ToString();
                    var null_flag = "not null";
                    var sqltype = myTempRes["data_type"].ToString();

                    if (myTempRes["is_nullable"].ToString() == "YES")
                    {
                        null_flag = "null";
                    }

                    // For example, a nullable varchar(50) column "name" gets the text
                    // "name(varchar(50), null)", and a not-null int column "id" gets "id(int, not
                    // null)".
                    if (sqltype == "varchar" || sqltype == "char")
                    {
                        strTempName = strTempName + "(" + sqltype + "(" + myTempRes["character_maximum_length"] + "), " +
                                      null_flag + ")";
                    }
                    else
                    {
                        strTempName = strTempName + "(" + sqltype + ", " + null_flag + ")";
                    }

                    var infoNode = new SchemaNode(strTempName, ColumnTag, (int)eDbTreeNode.Column)
                                       {
                                           Name = myTempRes["column_name"].ToString(),
                                           Id = Guid.NewGuid().ToString()
                                       };
                    // The mapped name, not the raw MySQL data_type, is what the ui field choice
                    // below tests.
                    if (SqlTypeMap.SqlType2LSType.ContainsKey(sqltype))
                    {
                        infoNode.Attributes.Add("type", SqlTypeMap.SqlType2LSType[sqltype]);
                    }

                    infoNode.Attributes.Add("sqltype", sqltype);
                    // A database null converts to an empty string, so only character-like types
                    // get a length; text and blob are left out even though the server reports one.
                    // For example, varchar(50) gets length 50 and int gets none.
                    var length = myTempRes["character_maximum_length"].ToString();
                    if (length != string.Empty & sqltype != "text" & sqltype != "blob")
                    {
                        infoNode.Attributes.Add("length", length);
                    }

                    var nullable = myTempRes["is_nullable"].ToString() == "YES" ? "true" : "false";
                    infoNode.Attributes.Add("nullable", nullable);

                    // Precision and scale are kept for types outside this list, such as decimal:
                    // decimal(10,2) yields precision 10 and scale 2, while int, whose
                    // numeric_precision is also filled, is excluded by name.
                    var precision = myTempRes["numeric_precision"].ToString();
                    if (precision != string.Empty & sqltype != "smallint" & sqltype != "tinyint" & sqltype != "mediumint"
                        & sqltype != "int" & sqltype != "bigint" & sqltype != "datetime" & sqltype != "bit" & sqltype != "date")
                    {
                        infoNode.Attributes.Add("precision", precision);
                        infoNode.Attributes.Add("scale", myTempRes["numeric_scale"].ToString());
                    }

                    // Every column gets the same defaults: label equal to the column name, width
                    // 180, searchable, shown in the grid, and allowblank false whatever the
                    // column's nullability.
                    var uiFieldNode = new SchemaNode
                                          {
                                              Name = infoNode.Name,
                                              Tag = "ui"
                                          };

                    uiFieldNode.Attributes.Add("label", infoNode.Name);
                    uiFieldNode.Attributes.Add("width", "180");
                    uiFieldNode.Attributes.Add("searchable", "true");
                    uiFieldNode.Attributes.Add("gridfield", "true");
                    uiFieldNode.Attributes.Add("allowblank", "false");

                    var type = "TextField";
                    // The "type" attribute is read back here. A SQL type missing from SqlTypeMap
                    // leaves it unset, and the column keeps the default TextField.
                    var sType = infoNode.Attributes["type"];
                    // Each test compares the one mapped value, so at most one matches: "integer"
                    // gives NumberField, "datetime" DateField, "timestamp" TimeField, "boolean"
                    // Checkbox.
                    if (sType == "text")
                    {
                        type = "TextArea";
                    }

                    if (sType == "integer")
                    {
                        type = "NumberField";
                    }

                    if (sType == "decimal" || sType == "float" || sType == "double")
                    {
                        type = "NumberField";
                    }

                    if (sType == "datetime")
                    {
                        type = "DateField";
                    }

                    if (sType == "timestamp")
                    {
                        type = "TimeField";
                    }

                    if (sType == "boolean")
                    {
                        type = "Checkbox";
                    }

                    uiFieldNode.Attributes.Add("type", type);

                    // Start empty; BuildTableTree fills store and valuefield when the column turns
                    // out to be a 1:n foreign key.
                    uiFieldNode.Attributes.Add("store", string.Empty);
                    uiFieldNode.Attributes.Add("displayfield", string.Empty);
                    uiFieldNode.Attributes.Add("valuefield", string.Empty);
                    uiFieldNode.Text = "ui:" + type;
                    uiFieldNode.IsEnabled = false;

                    infoNode.Children.Add(uiFieldNode);
                    columnsNode.Children.Add(infoNode);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLine("error: getColumnsForTable: message - " + ex.Message, Logger.LogLevel.Error);
                Logger.Instance.WriteLine("error: getColumnsForTable: stacktrace - " + ex.StackTrace, Logger.LogLevel.Error);
            }
            finally
            {
                if (myTempRes != null)
                {
                    myTempRes.Close();
                }
                if (myTempConn != null)
                {
                    myTempConn.Close();
                    myTempConn.Dispose();
                }
            }
            return columnsNode;
        }

        /// <summary>
        /// Returns a Keys node with one child per PRIMARY KEY or FOREIGN KEY constraint of the
        /// table, each holding one child per key column with its sqltype and, for char and varchar,
        /// its length. One query lists the constraints and its connection is closed first; then
        /// each constraint opens a new connection for its own column query. Constraint and
        /// key-column nodes get the short qualifiers "pk" or "fk" that BuildTableTree compares
        /// against.
        /// </summary>
        private SchemaNode GetKeysForTable(string table, string tableSchema, string strConnUUID)
        {
            var keysNode = new SchemaNode(KeysText, KeysTag, 0);

            // Unique and check constraints are not listed, so they never reach the Keys node.
            var strConstraintCommandString = "select CONSTRAINT_NAME,CONSTRAINT_TYPE from INFORMATION_SCHEMA.TABLE_CONSTRAINTS " +
                                             "where constraint_schema = ?tableSchema and table_name = ?tableName " +
                                             "and constraint_type in ('PRIMARY KEY','FOREIGN KEY') order by constraint_type desc";

            MySqlConnection myTempConn = null;
            MySqlDataReader myTempRes1 = null;

            try
            {
                myTempConn = new MySqlConnection(ConnectionStrings[strConnUUID]);
                myTempConn.Open();

                var cmdCol = new MySqlCommand(strConstraintCommandString, myTempConn);
                cmdCol.CommandTimeout = 300;
                cmdCol.CommandType = CommandType.Text;

                var tableParameter = new MySqlParameter("?tableName", table);
                cmdCol.Parameters.Add(tableParameter);
                var schemaParameter = new MySqlParameter("?tableSchema", tableSchema);
                cmdCol.Parameters.Add(schemaParameter);

                myTempRes1 = cmdCol.ExecuteReader();

                while (myTempRes1.Read())
                {
                    var strConstraintName = myTempRes1["CONSTRAINT_NAME"].ToString();
                    // Qualifier holds the raw server type, such as "PRIMARY KEY", only until the
                    // loop below replaces it.
                    var constraintNode = new SchemaNode(strConstraintName)
                                             {
                                                 Name = strConstraintName,
                                                 Qualifier = myTempRes1["CONSTRAINT_TYPE"].ToString()
                                             };
                    keysNode.Children.Add(constraintNode);
                    Logger.Instance.WriteLine("constraint: " + strConstraintName, Logger.LogLevel.Info);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLine("error: getKeysForTable: message - " + ex.Message, Logger.LogLevel.Error);
                Logger.Instance.WriteLine("error: getKeysForTable: stacktrace - " + ex.StackTrace, Logger.LogLevel.Error);
            }
            finally
            {
                if (myTempRes1 != null)
                {
                    myTempRes1.Close();
                }
                if (myTempConn != null)
                {
                    myTempConn.Close();
                    myTempConn.Dispose();
                }
            }

            foreach (var constraintNode in keysNode.Children)
            {
                if (constraintNode.Qualifier == "PRIMARY KEY")
                {
                    constraintNode.Tag = "pkey";
                    constraintNode.Qualifier = "pk";
                    constraintNode.Depth = PrimaryKeyDepth;

                    // COLUMNS is joined by column name within the same table and schema to get
                    // each key column's type and length; with no ORDER BY, the order of key
                    // columns is not fixed.
                    var strPkCommandString = "select KCU.column_name,C.data_type,C.CHARACTER_MAXIMUM_LENGTH " +
                                             "from INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU " +
                                             "inner join INFORMATION_SCHEMA.COLUMNS C on KCU.COLUMN_NAME = C.COLUMN_NAME " +
                                             "where KCU.table_schema = ?tableSchema and KCU.table_name = ?tableName " +
                                             "and C.table_name = ?tableName and C.table_schema = ?tableSchema " +
                                             "and KCU.constraint_name = ?constraintName";

                    MySqlConnection pkConn = null;
                    MySqlDataReader pkRes = null;

                    try
                    {
                        pkConn = new MySqlConnection(ConnectionStrings[strConnUUID]);
                        pkConn.Open();

                        var cmdPk = new MySqlCommand(strPkCommandString, pkConn);
                        cmdPk.CommandTimeout = 300;
                        cmdPk.CommandType = CommandType.Text;
                        var tableParameter = new MySqlParameter("?tableName", table);
                        cmdPk.Parameters.Add(tableParameter);
                        var schemaParameter = new MySqlParameter("?tableSchema", tableSchema);
                        cmdPk.Parameters.Add(schemaParameter);
                        var constraintParameter = new MySqlParameter("?constraintName", constraintNode.Name);
                        cmdPk.Parameters.Add(constraintParameter);

                        pkRes = cmdPk.ExecuteReader();

                        while (pkRes.Read())
                        {
                            // Key-column nodes get the tag "key" and, unlike column nodes, no Id.
                            var infoNode = new SchemaNode(pkRes["COLUMN_NAME"].ToString(), "key", (int)eDbTreeNode.Column)
                                               {
                                                   Name = pkRes["COLUMN_NAME"].ToString()
                                               };
                            var type = pkRes["DATA_TYPE"].ToString();
                            infoNode.Attributes.Add("sqltype", type);
                            if (type == "varchar" || type == "char")
                            {
                                var length = pkRes["CHARACTER_MAXIMUM_LENGTH"].ToString();
                                infoNode.Attributes.Add("length", length);
                            }

                            // BuildTableTree decides pk or fk marking from this per-column
                            // Qualifier, not from the constraint's.
                            infoNode.Qualifier = "pk";
                            constraintNode.Children.Add(infoNode);
                            Logger.Instance.WriteLine("pk: " + infoNode.Name, Logger.LogLevel.Info);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteLine("error: getKeysForTable: message - " + ex.Message, Logger.LogLevel.Error);
                        Logger.Instance.WriteLine("error: getKeysForTable: stacktrace - " + ex.StackTrace, Logger.LogLevel.Error);
                    }
                    finally
                    {
                        if (pkRes != null)
                        {
                            pkRes.Close();
                        }
                        if (pkConn != null)
                        {
                            pkConn.Close();
                            pkConn.Dispose();
                        }
                    }
                }

                // The primary-key branch has already changed Qualifier to "pk", so this test fails
                // for that node and each constraint takes only one branch.
                if (constraintNode.Qualifier == "FOREIGN KEY")
                {
                    constraintNode.Tag = "fkey";
                    constraintNode.Qualifier = "fk";
                    constraintNode.Depth = ForeignKeyDepth;

                    // COLUMNS is joined in the key's own schema, so a table of the same name in
                    // another schema adds no rows.
                    var strFkCommandString = "SELECT KCU.CONSTRAINT_NAME,KCU.COLUMN_NAME as FK_Column,KCU.REFERENCED_TABLE_NAME PK_Table," +
                                             "C.data_type,C.CHARACTER_MAXIMUM_LENGTH " +
                                             "FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU " +
                                             "INNER JOIN INFORMATION_SCHEMA.COLUMNS C on KCU.COLUMN_NAME = C.COLUMN_NAME AND C.TABLE_SCHEMA = KCU.TABLE_SCHEMA " +
                                             "WHERE C.TABLE_NAME = ?tableName AND KCU.TABLE_NAME = ?tableName " +
                                             "AND KCU.CONSTRAINT_SCHEMA = ?tableSchema AND KCU.CONSTRAINT_NAME = ?constraintName";

                    MySqlConnection fkConn = null;
                    MySqlDataReader fkRes = null;

                    try
                    {
                        fkConn = new MySqlConnection(ConnectionStrings[strConnUUID]);
                        fkConn.Open();

                        var cmdFk = new MySqlCommand(strFkCommandString, fkConn);
                        cmdFk.CommandTimeout = 300;
                        cmdFk.CommandType = CommandType.Text;
                        var tableParameter = new MySqlParameter("?tableName", table);
                        cmdFk.Parameters.Add(tableParameter);
                        var schemaParameter = new MySqlParameter("?tableSchema", tableSchema);
                        cmdFk.Parameters.Add(schemaParameter);
                        var constraintParameter = new MySqlParameter("?constraintName", constraintNode.Name);
                        cmdFk.Parameters.Add(constraintParameter);

                        fkRes = cmdFk.ExecuteReader();

                        while (fkRes.Read())
                        {
                            // For example, column customer_id referencing table customer gives the
                            // text "customer_id -> customer", Name "customer_id" and parent
                            // "customer".
                            var strFKColumnName = fkRes["FK_COLUMN"].ToString();
                            var strPtableName = fkRes["PK_TABLE"].ToString();
                            var formatColumnName = strFKColumnName + " -> " + strPtableName;

                            var infoNode = new SchemaNode(formatColumnName, "key", (int)eDbTreeNode.Column)
                                               {
                                                   Name = strFKColumnName,
                                                   Qualifier = "fk"
                                               };
                            // BuildTableTree copies this referenced table name into the ComboBox
                            // store of a 1:n column.
                            infoNode.Attributes.Add("parent", strPtableName);
                            var type = fkRes["DATA_TYPE"].ToString();
                            infoNode.Attributes.Add("sqltype", type);
                            if (type == "varchar" || type == "char")
                            {
                                var length = fkRes["CHARACTER_MAXIMUM_LENGTH"].ToString();
                                infoNode.Attributes.Add("length", length);
                            }

                            constraintNode.Children.Add(infoNode);
                            Logger.Instance.WriteLine("fk: " + infoNode.Name, Logger.LogLevel.Info);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteLine("error: getKeysForTable: message - " + ex.Message, Logger.LogLevel.Error);
                        Logger.Instance.WriteLine("error: getKeysForTable: stacktrace - " + ex.StackTrace, Logger.LogLevel.Error);
                    }
                    finally
                    {
                        if (fkRes != null)
                        {
                            fkRes.Close();
                        }
                        if (fkConn != null)
                        {
                            fkConn.Close();
                            fkConn.Dispose();
                        }
                    }
                }
            }

            return keysNode;
        }

        #endregion
    }
}
