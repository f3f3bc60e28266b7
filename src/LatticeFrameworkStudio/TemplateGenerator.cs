/*
 * Runs XSLT templates over schema XML and writes each result to a file, reporting progress through
 * Worker. The XmlDocument form applies every template to the whole document. The SchemaNode form
 * chooses by each template's Tag: entity writes one file per included table, schema writes one
 * file for the whole tree. Tables are read from generationSchema.Children[0].Children. A table
 * whose first child has Text "dummy" first gets its columns through DataSourceFactory with the
 * stored server key, and the fetched columns replace that placeholder in the shared tree.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;

namespace LatticeFrameworkStudio
{
    internal class TemplateGenerator
    {
        #region =====[ Public properties ]=================================================

        /// <summary>
        /// Must be set before the SchemaNode form of Generate, which reports progress and checks
        /// for cancellation through it; the XmlDocument form does not use it.
        /// </summary>
        public BackgroundWorker Worker;

        public string ServerKey
        {
            // Write-only; the server key that a table's column details are fetched through on
            // demand.
            set { serverKey = value; }
        }

        #endregion

        #region =====[ Public Methodss ]===================================================

        public void Generate(XmlDocument xmlDocument, IList<TemplateInfo> p_TemplatesHolder)
        {
            DoWork(xmlDocument, p_TemplatesHolder);
        }
        public void Generate(SchemaNode generationSchema, IList<TemplateInfo> p_TemplatesHolder)
        {
            DoWork(generationSchema, p_TemplatesHolder);
        }

        #endregion

        #region =====[ Private methods ]===================================================

        /// <summary>
        /// Each template gets its own parse of the document and its own transform; the output name
        /// is OutPutFileName plus the extension, with no placeholder replaced.
        /// </summary>
        private void DoWork(XmlDocument xmlDocument, IList<TemplateInfo> p_TemplatesHolder)
        {
            foreach (TemplateInfo i_TemplateEntry in p_TemplatesHolder)
            {
                string outputPath = i_TemplateEntry.TargetDirectory;

                //Create the output directory if it does not exist..
                string lastChar = outputPath.Substring(outputPath.Length - 1, 1);
                // A missing trailing backslash is added, so Out becomes Out\ and the file name can
                // be appended directly; an empty TargetDirectory makes the Substring above throw.
                if (lastChar != @"\") outputPath += @"\";

                if (!Directory.Exists(outputPath))
                {
                    Directory.CreateDirectory(outputPath);
                }

                //xml reader settings
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are allowed, but with no resolver external ones are not fetched.
                settings.ProhibitDtd = false;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(new StringReader(xmlDocument.InnerXml), settings);

                XPathDocument myXPathDoc = new XPathDocument(xmlReader);
                XsltSettings trustedSettings = new XsltSettings();
                // EnableScript lets a template carry embedded script blocks, and the
                // XmlUrlResolver given to Load lets it pull in xsl:include and xsl:import files.
                trustedSettings.EnableScript = true;
                XslCompiledTransform myXslTrans = new XslCompiledTransform();

                string outputFileName = i_TemplateEntry.OutPutFileName + "." + i_TemplateEntry.Extension;
                outputFileName = outputPath + outputFileName;

                myXslTrans.Load(i_TemplateEntry.Path + i_TemplateEntry.Name, trustedSettings, new XmlUrlResolver());

                // IsAppend true adds to an existing file; false overwrites it.
                using (StreamWriter sw = new StreamWriter(outputFileName, i_TemplateEntry.IsAppend))
                {
                    myXslTrans.Transform(myXPathDoc, null, sw);

                    sw.Close();
                }
            }
        }
        private void DoWork(SchemaNode generationSchema, IList<TemplateInfo> p_TemplatesHolder)
        {
            foreach (TemplateInfo tInfo in p_TemplatesHolder)
            {
                ProgressInfo info = new ProgressInfo();
                info.Kind = "template";
                info.OutputPath = tInfo.TargetDirectory;

                // Progress 1 is reported before the switch, so a template whose Tag is neither
                // entity nor schema is reported but writes nothing.
                Worker.ReportProgress(1, info);

                switch (tInfo.Tag)
                {
                    case "entity":
                        GenerateEntity(generationSchema, generationSchema.Name, tInfo);
                        break;
                    case "schema":
                        GenerateSchema(generationSchema, generationSchema.Name, tInfo);
                        break;
                }
            }
        }

        private void GenerateSchema(SchemaNode generationSchema, string schemaName, TemplateInfo tInfo)
        {
            int progress = 0;
            ProgressInfo status = new ProgressInfo();

            status.Kind = "Schema";
            int count = 0;
            int total = 0;
            // Included tables are counted first so that each message and percentage can show a
            // fixed total.
            foreach (SchemaNode i_pGenerationSchema in generationSchema.Children[0].Children)
            {
                if (i_pGenerationSchema.IsInclude)
                    total += 1;
            }
            for (int i = 0; i < generationSchema.Children[0].Children.Count; i++)
            {
                SchemaNode gMeta = generationSchema.Children[0].Children[i];
                string tableName = gMeta.Name;

                if (gMeta.IsInclude)
                {
                    count += 1;
                    status.SchemaName = schemaName;
                    status.TableName = tableName;

                    status.Message = "Processing " + count.ToString() + " of " + total.ToString() + " tables";

                    // Only the first child is checked, so an included table needs at least one
                    // child. The fetched columns stay in the tree, so later templates in the same
                    // run skip the fetch for that table.
                    if (gMeta.Children[0].Text == "dummy")
                    {
                        IDataProvider i_datasource = DataSourceFactory.Instance.Create(generationSchema.DataSource);
                        string tableName_internal = gMeta.Name;

                        // The test is exact and case-sensitive; for these two sources the name is
                        // qualified by the tableschema attribute, so Orders with tableschema sales
                        // becomes sales.Orders.
                        if (generationSchema.DataSource == "SQLServer"
                            || generationSchema.DataSource == "PostgreSQL")
                        {
                            tableName_internal = string.Format("{1}.{0}",gMeta.Name,gMeta.Attributes["tableschema"].ToString());
                        }
                        SchemaNode i_genSchema = i_datasource.GetEntitySchema
                        (tableName_internal, schemaName, serverKey);

                        gMeta.Children = i_genSchema.Children;
                    }

                    // With 3 included tables, the second gives 2/3*100 = 66.67, rounded to 67.
                    // This runs only inside the IsInclude branch, so total is at least 1 here.
                    double d = (count/(double) total)*100;
                    progress = (int)Math.Round(d,0);
                    Worker.ReportProgress(progress, status);
                }
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = false;
            settings.XmlResolver = null;
            // The XML is built only after every included table has its columns; ToXml leaves
            // excluded tables out.
            XmlReader xmlReader = XmlReader.Create(new StringReader(generationSchema.ToXml()),settings);

            XPathDocument myXPathDoc = new XPathDocument(xmlReader);
            XsltSettings trustedSettings = new XsltSettings();
            trustedSettings.EnableScript = true;
            XslCompiledTransform myXslTrans = new XslCompiledTransform();

            // %schema% is replaced in both the file name and the directory; location keeps the
            // bare file name, and that is what the last report carries as OutputPath.
            string outputFileName = tInfo.OutPutFileName.Replace("%schema%",schemaName) + "." + tInfo.Extension;
         
            string location = outputFileName;
            string outputPath = tInfo.TargetDirectory.Replace("%schema%", schemaName);

            //Create the output directory if it does not exist..
            string lastChar = outputPath.Substring(outputPath.Length - 1, 1);
            if (lastChar != @"\") outputPath += @"\";
            

            Logger.Instance.Write("outputpath: " + outputPath, Logger.LogLevel.Debug);
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }

            outputFileName = outputPath + outputFileName;

            myXslTrans.Load(tInfo.Path + tInfo.Name, trustedSettings, new XmlUrlResolver());

            using (StreamWriter sw = new StreamWriter(outputFileName, tInfo.IsAppend))
            {
                myXslTrans.Transform(myXPathDoc, null, sw);

                sw.Close();
            }
            status.OutputPath = location;

            progress = 100;
            Worker.ReportProgress(progress, status);
        }
        /// <summary>
        /// Runs the template once per included table, each time over that table's own XML rather
        /// than the whole schema.
        /// </summary>
        private void GenerateEntity(SchemaNode generationSchema, string schemaName, TemplateInfo tInfo)
        {
            //some books keeping stuff..
            ProgressInfo status = new ProgressInfo();
            int progress = 0;
            int count = 0;
            int total = 0;
            foreach (SchemaNode i_pGenerationSchema in generationSchema.Children[0].Children)
            {
                if (i_pGenerationSchema.IsInclude)
                    total += 1;
            }

            for (int i = 0; i < generationSchema.Children[0].Children.Count; i++)
            {
                SchemaNode gMeta = generationSchema.Children[0].Children[i];
                string tableName = gMeta.Name;
                   

                if (gMeta.IsInclude)
                {
                    count += 1;
                    // Add on an existing NameValueCollection key would append a second value that
                    // reads back comma-joined, so an existing key is replaced through the indexer
                    // instead.
                    if (gMeta.Attributes[@"schemaname"] == null)
                    {
                        gMeta.Attributes.Add(@"schemaname", schemaName);
                    }
                    else
                    {
                        gMeta.Attributes[@"schemaname"] = schemaName;
                    }
                    status.SchemaName = schemaName;
                    status.TableName = tableName;
                    status.Kind = "Entity";

                    status.Message = "Processing " + count.ToString() + " of " + total.ToString() + " tables";

                    //Online generation support..
                    if (gMeta.Children[0].Text == "dummy")
                    {
                        IDataProvider i_datasource = DataSourceFactory.Instance.Create(generationSchema.DataSource);
                        string tableName_internal = gMeta.Name;
                        if (generationSchema.DataSource == "SQLServer"
                            || generationSchema.DataSource == "PostgreSQL")
                        {
                            tableName_internal = string.Format("{1}.{0}", gMeta.Name, gMeta.Attributes["tableschema"].ToString());
                        }
                        SchemaNode i_genSchema = i_datasource.GetEntitySchema
                            (tableName_internal, schemaName, serverKey);
                        gMeta.Children = i_genSchema.Children;
                    }

                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.ProhibitDtd = false;
                    settings.XmlResolver = null;
                    XmlReader xmlReader = 
                        XmlReader.Create(new StringReader(gMeta.ToXml()),settings);

                    XPathDocument myXPathDoc = new XPathDocument(xmlReader);
                    XsltSettings trustedSettings = new XsltSettings();
                    trustedSettings.EnableScript = true;                    
                    XslCompiledTransform myXslTrans = new XslCompiledTransform();

                    // Table Order Items with OutPutFileName %entity%Dto=>%uppercase% becomes
                    // OrderItems, then OrderItem, then ORDERITEM, and the file is ORDERITEMDto
                    // plus the extension. Text after => other than %lowercase% or %uppercase%
                    // leaves the case as is.
                    tableName = tableName.Replace(" ", "");
                    tableName = Singularize(tableName);

                    string[] delimiter = new string[] {"=>"};
                    string[] OutPutFileNames = tInfo.OutPutFileName.Split(
                        delimiter, StringSplitOptions.RemoveEmptyEntries);

                    if (OutPutFileNames.Length > 1)
                    {
                        if (OutPutFileNames[1].ToLower().Trim() == "%lowercase%")
                            tableName = tableName.ToLower();
                        if (OutPutFileNames[1].ToLower().Trim() == "%uppercase%")
                            tableName = tableName.ToUpper();
                    }
                   

                    string outputFileName = 
                        OutPutFileNames[0].Replace("%entity%", tableName);


                    // The table schema is the part of Text before the first dot, so dbo.Orders
                    // gives dbo; with no dot, %tableschema% becomes empty.
                    string tableSchemaName = string.Empty;
                    if (gMeta.Text != null)
                    {
                        string[] stringList = gMeta.Text.Split('.');
                        if (stringList.Length > 1)
                            tableSchemaName = stringList[0];
                    }

                    outputFileName = 
                        outputFileName.Replace("%tableschema%", tableSchemaName);

                    outputFileName += "." + tInfo.Extension;

                    // Cancellation is checked once per table, before its file is written;
                    // returning here leaves this table and all later ones unwritten.
                    if (Worker.CancellationPending)
                    {
                        return;
                    }
                    System.Threading.Thread.Sleep(100);
                    status.OutputPath = outputFileName;

                    double d = (count/(double) total)*100;

                    progress = (int)Math.Round(d,0);
                    Worker.ReportProgress(progress, status);

                    // %entity% in the directory takes the same processed name as the file, so a
                    // per-table folder matches its file in spelling and case.
                    string outputPath = tInfo.TargetDirectory.Replace("%entity%", tableName);
                    //Create the output directory if it does not exist..
                    string lastChar = outputPath.Substring(outputPath.Length - 1, 1);
                    if (lastChar != @"\") outputPath += @"\";

                    Logger.Instance.Write("outputpath: " + outputPath, Logger.LogLevel.Debug);

                    if (!Directory.Exists(outputPath))
                    {
                        Directory.CreateDirectory(outputPath);
                    }

                    outputFileName = outputPath + outputFileName;

                    myXslTrans.Load(tInfo.Path + tInfo.Name, trustedSettings, new XmlUrlResolver());
                    using (StreamWriter sw = new StreamWriter(outputFileName, tInfo.IsAppend))
                    {
                        myXslTrans.Transform(myXPathDoc, null, sw);
                    }
                    
                }
            }


        }
        /// <summary>
        /// Checks two endings without regard to case: ies becomes y (Categories gives Category),
        /// and a final s is dropped (Orders gives Order); any other name is returned unchanged. The
        /// name needs at least three characters, or the first Substring throws.
        /// </summary>
        private string Singularize(string tableName)
        {
            string lastThree = tableName.Substring(tableName.Length - 3, 3).ToLower();
            string lastOne = tableName.Substring(tableName.Length - 1, 1).ToLower();

            if (lastThree == "ies")
            {
                string shortTable = tableName.Remove(tableName.Length - 3, 3);
                return shortTable + "y";
            }
            else if (lastOne == "s")
            {
                return tableName.Remove(tableName.Length - 1, 1);
            }
            else
            {
                return tableName;
            }
        }

        #endregion

        #region =====[ Private Feilds ]=====================================================

        private string dataDirectory = AppDomain.CurrentDomain.BaseDirectory
            + @"\Product Line\Generated\";

        /// <summary>
        /// Empty until ServerKey is set; passed unchanged to each GetEntitySchema call.
        /// </summary>
        private string serverKey = string.Empty;

        #endregion
    }
}
