using System.Data.Common;
using System.Data.OracleClient;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Builds the tree for Oracle with the tree-building code of SqlServerProvider; only the
    /// connection, the parameters and the catalog queries differ. A connection reaches one
    /// database, so the tree holds a single database node named after the connected user's
    /// schema, and its tables are that schema's tables.
    /// </summary>
    internal class OracleProvider : SqlServerProvider, IDataProvider
    {
        protected override DbConnection CreateConnection(string connectionString)
        {
            return new OracleConnection(connectionString);
        }

        protected override string ParameterPrefix
        {
            get { return ":"; }
        }

        /// <summary>
        /// System.Data.OracleClient takes the name without the colon that marks it in the SQL.
        /// </summary>
        protected override DbParameter CreateParameter(string name, string value)
        {
            return new OracleParameter(name, value);
        }

        /// <summary>
        /// An Oracle connection string has no database key; the server string reaches the schema.
        /// </summary>
        protected override string DatabaseConnectionString(string serverConnStr, string dbName)
        {
            return serverConnStr;
        }

        protected override string DatabasesQuery
        {
            get { return "SELECT USER FROM DUAL"; }
        }

        /// <summary>
        /// Nested tables, secondary (domain index) tables and index-organized overflow segments
        /// are storage, not tables of the model.
        /// </summary>
        protected override string TablesQuery
        {
            get
            {
                return "SELECT OWNER AS TABLE_SCHEMA, TABLE_NAME FROM ALL_TABLES " +
                       "WHERE OWNER = :tableSchema AND NESTED = 'NO' AND SECONDARY = 'N' " +
                       "AND (IOT_TYPE IS NULL OR IOT_TYPE = 'IOT') ORDER BY TABLE_NAME";
            }
        }

        /// <summary>
        /// CHAR_LENGTH is the declared length of character types (0 for the others); DATA_LENGTH
        /// is a byte count, meaningful only for RAW.
        /// </summary>
        protected override string ColumnsQuery
        {
            get
            {
                return "SELECT COLUMN_NAME, CASE NULLABLE WHEN 'Y' THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, " +
                       "DATA_TYPE, " +
                       "CASE WHEN CHAR_LENGTH > 0 THEN CHAR_LENGTH WHEN DATA_TYPE = 'RAW' THEN DATA_LENGTH END AS CHARACTER_MAXIMUM_LENGTH, " +
                       "DATA_PRECISION AS NUMERIC_PRECISION, DATA_SCALE AS NUMERIC_SCALE " +
                       "FROM ALL_TAB_COLUMNS WHERE OWNER = :tableSchema AND TABLE_NAME = :tableName ORDER BY COLUMN_ID";
            }
        }

        /// <summary>
        /// 'P' sorts before 'R', so primary keys come first as the shared code expects; the ORDER
        /// BY is qualified so it sorts on the catalog code, not on the renamed column.
        /// </summary>
        protected override string ConstraintsQuery
        {
            get
            {
                return "SELECT C.CONSTRAINT_NAME, " +
                       "CASE C.CONSTRAINT_TYPE WHEN 'P' THEN 'PRIMARY KEY' ELSE 'FOREIGN KEY' END AS CONSTRAINT_TYPE " +
                       "FROM ALL_CONSTRAINTS C WHERE C.OWNER = :tableSchema AND C.TABLE_NAME = :tableName " +
                       "AND C.CONSTRAINT_TYPE IN ('P', 'R') ORDER BY C.CONSTRAINT_TYPE, C.CONSTRAINT_NAME";
            }
        }

        protected override string PrimaryKeyColumnsQuery
        {
            get
            {
                return "SELECT COLUMN_NAME FROM ALL_CONS_COLUMNS " +
                       "WHERE OWNER = :tableSchema AND TABLE_NAME = :tableName AND CONSTRAINT_NAME = :constraintName " +
                       "ORDER BY POSITION";
            }
        }

        /// <summary>
        /// The key's own columns come from ALL_CONS_COLUMNS; the referenced table is the table of
        /// the constraint named by R_OWNER/R_CONSTRAINT_NAME.
        /// </summary>
        protected override string ForeignKeyColumnsQuery
        {
            get
            {
                return "SELECT CC.COLUMN_NAME AS FK_COLUMN, RC.TABLE_NAME AS PK_TABLE " +
                       "FROM ALL_CONSTRAINTS C " +
                       "INNER JOIN ALL_CONS_COLUMNS CC ON CC.OWNER = C.OWNER AND CC.CONSTRAINT_NAME = C.CONSTRAINT_NAME " +
                       "INNER JOIN ALL_CONSTRAINTS RC ON RC.OWNER = C.R_OWNER AND RC.CONSTRAINT_NAME = C.R_CONSTRAINT_NAME " +
                       "WHERE C.OWNER = :tableSchema AND C.CONSTRAINT_NAME = :constraintName ORDER BY CC.POSITION";
            }
        }
    }
}
