namespace LatticeFrameworkStudio
{
    /// <summary>
    /// A data source from Config.xml. ConnectionString is the template that a provider's Connect
    /// fills ({0} server, {1} user, {2} password, {3} trust); Token is the connection-string key
    /// that names a database.
    /// </summary>
    internal class DataSource
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }
        public string Token { get; set; }
    }
}
