namespace LatticeFrameworkStudio
{
    internal interface IDataProvider
    {
        void ExportSchema(string connectionstring, string v, string TargetdataBase, bool IsReverse);
        void Connect(string server, string user, string password, bool trust);
        SchemaNode GetSchema();
        /// <summary>
        /// A table's columns and keys, read through the server key that GetSchema stored.
        /// </summary>
        SchemaNode GetEntitySchema(string table, string database, string key);
        /// <summary>
        /// Returns a node whose Children replace a table's placeholder "dummy" column list.
        /// </summary>
        SchemaNode GenerateCollectiveColumnAttributes(string p_TableName, string p_SchemaName, string p_NameSpace);
        DataSource DataSource { get; set; }
        MappingContext ConnectionInfo
        {
            get;
            set;
        }
    }
}
