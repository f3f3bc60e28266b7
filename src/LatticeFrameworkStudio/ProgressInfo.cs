namespace LatticeFrameworkStudio
{
    /// <summary>
    /// small class to monitor operations once the 
    /// ReportProgress event of the BackgroundWorker is called
    /// </summary>
    internal class ProgressInfo
    {
        /// <summary>
        /// Kind is "template", "Schema" or "Entity" in the generator, telling the handler what the
        /// other fields describe.
        /// </summary>
        public string Kind;
        public string SchemaName;
        public string TableName;
        public string Message;
        public string OutputPath;
    }

}
