/*
 * Builds the test tables on both servers and connects the program's providers to them. Prepare
 * drops and recreates the tables once per process, guarded by a static flag, and uses one
 * connection string for both drivers. Connect always calls Prepare before it reads the server
 * tree. FindDatabase and Child are linear searches by Name that return null when nothing matches;
 * callers use the result directly, so a missing name fails with a NullReferenceException.
 */
using MySql.Data.MySqlClient;
using Npgsql;

namespace LatticeFrameworkStudio.Tests
{
    /// <summary>
    /// The local MariaDB and PostgreSQL test databases (the login is made by .ci/run): customers,
    /// orders (a foreign key to customers), customer_details (a key that is both primary and
    /// foreign) and categories; MariaDB's second database holds a table of the same name.
    /// </summary>
    internal static class TestDatabases
    {
        public const string Server = "127.0.0.1";
        public const string User = "lattice";
        public const string Password = "lattice";
        public const string Database = "lattice_test";

        /// <summary>
        /// A column of every MariaDB type.
        /// </summary>
        public const string AllMySqlTypes =
            "c1 TINYINT, c2 SMALLINT, c3 MEDIUMINT, c4 INT, c5 BIGINT, c6 DECIMAL(5,2), c7 FLOAT, c8 DOUBLE, c9 BIT(3)," +
            " c10 DATE, c11 DATETIME, c12 TIMESTAMP NULL, c13 TIME, c14 YEAR, c15 CHAR(2), c16 VARCHAR(5), c17 BINARY(2)," +
            " c18 VARBINARY(5), c19 TINYBLOB, c20 BLOB, c21 MEDIUMBLOB, c22 LONGBLOB, c23 TINYTEXT, c24 TEXT, c25 MEDIUMTEXT," +
            " c26 LONGTEXT, c27 ENUM('x','y'), c28 SET('x','y'), c29 JSON, c30 GEOMETRY, c31 POINT, c32 LINESTRING," +
            " c33 POLYGON, c34 MULTIPOINT, c35 MULTILINESTRING, c36 MULTIPOLYGON, c37 GEOMETRYCOLLECTION, c38 UUID, c39 INET6";

        /// <summary>
        /// The flag is set only after both servers succeed, so a failure on either one is retried
        /// on the next call.
        /// </summary>
        private static bool prepared;

        public static void Prepare()
        {
            if (prepared)
            {
                return;
            }

            // The same keys are accepted by both MySqlConnection and NpgsqlConnection, so one
            // string serves both.
            string connection = string.Format("Server={0};User Id={1};Password={2};Database={3};", Server, User, Password, Database);
            using (MySqlConnection mysql = new MySqlConnection(connection))
            {
                mysql.Open();
                // customer_details and orders are dropped in the same statement as customers,
                // which they reference. lattice_test_copy.orders is rebuilt in the second
                // database, and all_types gets one column per entry of AllMySqlTypes.
                new MySqlCommand(
                    "DROP TABLE IF EXISTS customer_details, orders, categories, customers;" +
                    "CREATE TABLE customers (id INT PRIMARY KEY AUTO_INCREMENT, name VARCHAR(50) NOT NULL, notes TEXT NULL," +
                    " active BIT(1) NOT NULL, balance DECIMAL(10,2) NULL, created DATETIME NULL, updated TIMESTAMP NULL) ENGINE=InnoDB;" +
                    "CREATE TABLE orders (id INT PRIMARY KEY, customer_id INT NOT NULL, placed DATE NULL," +
                    " FOREIGN KEY (customer_id) REFERENCES customers(id)) ENGINE=InnoDB;" +
                    "CREATE TABLE customer_details (customer_id INT PRIMARY KEY," +
                    " FOREIGN KEY (customer_id) REFERENCES customers(id)) ENGINE=InnoDB;" +
                    "CREATE TABLE categories (id INT PRIMARY KEY, title VARCHAR(20) NULL) ENGINE=InnoDB;" +
                    "DROP TABLE IF EXISTS all_types, lattice_test_copy.orders;" +
                    "CREATE TABLE lattice_test_copy.orders (id INT PRIMARY KEY, customer_id INT NOT NULL) ENGINE=InnoDB;" +
                    "CREATE TABLE all_types (" + AllMySqlTypes + ") ENGINE=InnoDB;", mysql).ExecuteNonQuery();
            }

            using (NpgsqlConnection postgres = new NpgsqlConnection(connection))
            {
                postgres.Open();
                // PostgreSQL has neither categories nor all_types, and its key columns are
                // customer_id, order_id and buyer_id. These are the names AssertKeyedColumns is
                // given for this server.
                new NpgsqlCommand(
                    "DROP TABLE IF EXISTS customer_details, orders, customers;" +
                    "CREATE TABLE customers (customer_id SERIAL PRIMARY KEY, name VARCHAR(50) NOT NULL, notes TEXT," +
                    " active BOOLEAN NOT NULL DEFAULT true, balance NUMERIC(10,2), created TIMESTAMP);" +
                    "CREATE TABLE orders (order_id INT PRIMARY KEY, buyer_id INT NOT NULL REFERENCES customers(customer_id), placed DATE);" +
                    "CREATE TABLE customer_details (customer_id INT PRIMARY KEY REFERENCES customers(customer_id));", postgres).ExecuteNonQuery();
            }
            prepared = true;
        }

        /// <summary>
        /// Connects a provider of the program and reads the server's tree.
        /// </summary>
        public static SchemaNode Connect(string dataSource, out IDataProvider provider)
        {
            Prepare();
            provider = DataSourceFactory.Instance.Create(dataSource);
            provider.Connect(Server, User, Password, false);
            SchemaNode host = provider.GetSchema();
            // Setting DataSource on the host lets callers copy it onward, as ConnectedDatabase
            // does for the database node.
            host.DataSource = dataSource;
            return host;
        }

        public static SchemaNode FindDatabase(SchemaNode host)
        {
            // Databases sit under the host's first child, the schemas node.
            foreach (SchemaNode database in host.Children[0].Children)
            {
                if (database.Name == Database)
                {
                    return database;
                }
            }
            return null;
        }

        public static SchemaNode Child(SchemaNode parent, string name)
        {
            foreach (SchemaNode child in parent.Children)
            {
                if (child.Name == name)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
