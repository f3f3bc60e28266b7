#region

using System.Collections.Generic;
using System.Xml;

#endregion

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// This is a dynamic data object that stores all of the data that an Active document needs to be saved.
    /// </summary>
    public class ActiveDataObject
    {
        #region Constants and Fields

        /// <summary>
        /// Templates used by this document.
        /// </summary>
        public IList<TemplateInfo> Templates;

        /// <summary>
        /// The Generating Type(MySQL or Quick Model).
        /// </summary>
        public string GeneratingType;

        /// <summary>
        /// The name of the Data Source.
        /// </summary>
        public string DataSource;

        private string server;

        /// <summary>
        /// The Server of the Data Source.
        /// </summary>
        public string Server
        {
            get { return server; }
            set { server = value; }
        }
        /// <summary>
        /// The Port of the Data Source.
        /// </summary>
        public string Port;
        /// <summary>
        /// The Username for the Database.
        /// </summary>
        public string UserName;

        /// <summary>
        /// The Password for the Database.
        /// </summary>
        public string Password;

        /// <summary>
        /// Whether or not to trust the Server security.
        /// </summary>
        public bool Trust;
        
        /// <summary>
        /// Starts as an empty list so callers can add users without a null check.
        /// </summary>
        public IList<User> Users = new List<User>();

        /// <summary>
        /// The active Model for the Active file
        /// </summary>
        public string ActiveModel;

        /// <summary>
        /// The Xml Document of the Generated model.
        /// </summary>
        public XmlDocument Document;

        /// <summary>
        /// The schema tree read from the server on a successful connect.
        /// </summary>
        internal SchemaNode DataObject;

        #endregion
    }
}
