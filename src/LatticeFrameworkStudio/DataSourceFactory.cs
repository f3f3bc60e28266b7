/*
 * Hands out one shared factory whose Create returns a data provider for an instance name. On the
 * first request for a name it builds a provider from a fixed set of names and fills its DataSource
 * and ConnectionInfo from ConfigManager. It then caches the provider, so later calls with the same
 * name return the same object.
 */
using System.Collections;
namespace LatticeFrameworkStudio
{
    internal class DataSourceFactory
    {
        private Hashtable _htDataSource = new Hashtable();
        private const string _sDataSource = "DataSource.xml";
        private Hashtable _htDataSetting = new Hashtable();

        public static DataSourceFactory Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating one.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new DataSourceFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        public IDataProvider Create(string p_instanceName)
        {
            return CreateProvider(p_instanceName);
        }


        private IDataProvider CreateProvider(string p_instanceName)
        {
            // The cache is keyed by the name exactly as passed, while the switch below ignores
            // case, so "SQLServer" and "sqlserver" end up as two separately cached providers.
            IDataProvider datasource = _htDataSource[p_instanceName] as IDataProvider;
            if (datasource != null)
            {
                return datasource;
            }

            switch (p_instanceName.ToLower())
            {
                case "sqlserver":
                    datasource = new SqlServerProvider();
                    break;
                case "oracle":
                    datasource = new OracleProvider();
                    break;
                case "mysql":
                    datasource = new MySqlSchemaReader();
                    break;
                case "postgresql":
                    datasource = new PostgresSchemaProvider();
                    break;
            }

            datasource.DataSource = ConfigManager.Instance.GetDataSource(p_instanceName);
            datasource.ConnectionInfo = ConfigManager.Instance.GetLanguageMap(p_instanceName);

            _htDataSource[p_instanceName] = datasource;
            return datasource;
        }

        private static DataSourceFactory _instance = null;
        private static object _syncRoot = new object();
        
    }
}
