namespace LatticeFrameworkStudio
{
    internal interface IDataProvider
    {
        void ExportSchema(string connectionstring, string v, string TargetdataBase, bool IsReverse);
        void Connect(string server, string user, string password, bool trust);
        SchemaNode GetSchema();
        /// <summary>
        /// A table's columns and keys, read through the server key that GetSchema stored. Its
        /// Children replace a table's placeholder "dummy" column list.
        /// </summary>
        SchemaNode GetEntitySchema(string table, string database, string key);
        DataSource DataSource { get; set; }
        MappingContext ConnectionInfo
        {
            get;
            set;
        }
    }
}
