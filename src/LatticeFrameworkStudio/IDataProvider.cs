namespace LatticeFrameworkStudio
{
    internal interface IDataProvider
    {
        void ExportSchema(string connectionstring, string v, string TargetdataBase, bool IsReverse);
        SchemaNode GetSchema();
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
