/*
 * Keeps an in-memory copy of Config.xml, which sits beside the program, and writes edits back to
 * it. Load calls InitilizeConfigItem, which parses data sources, language maps, context menus,
 * global output settings, templates and servers into dictionaries and lists that the getters read.
 * Each editing method follows the same order: load a fresh XmlDocument from disk, change nodes,
 * save the whole file, then call InitilizeConfigItem so the caches match the file. Some of them
 * then raise the static Refresh event. Change events from cached EntityMap, TemplateInfo and
 * GlobalSetting objects feed back into the same write path, so editing a loaded object also
 * rewrites the file.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using LatticeFrameworkStudio.Properties;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// config 工厂
    /// </summary>
    class ConfigManager
    {
        /// <summary>
        /// Joined directly onto _basePath with no separator added, both when loading and when
        /// saving.
        /// </summary>
        private const string ConfigFileName = "Config.xml";

        /// <summary>
        /// Stays null until Instance is first read; RaiseRefresh passes this field as sender, so
        /// handlers get null if the event fires before that.
        /// </summary>
        private static ConfigManager _instance = null;
        private string _basePath = AppDomain.CurrentDomain.BaseDirectory;
        private static object lockHelper = new object();

        /// <summary>
        /// Class Factory 实例
        /// </summary>
        public static ConfigManager Instance
        {
            get
            {

                if (_instance == null)//instance为静态对象
                {
                    lock (lockHelper)
                    {//保证线程安全
                        // Checked again under the lock because another thread may have created the
                        // instance while this one was waiting.
                        if (_instance == null)
                        {//构造对象并赋给给静态对象
                            _instance = new ConfigManager();
                        }
                    }
                }
                return _instance;

            }
        }


        /// <summary>
        /// These caches are filled by InitilizeConfigItem and stay null until it first runs, so
        /// before that the getters that index or enumerate them throw, while GetDataSources returns
        /// null.
        /// </summary>
        private Dictionary<string, MappingContext> entityMaps;
        private Dictionary<string, DataSource> dataSources;
        private Dictionary<string, XmlNode> contextMenus;
        private Dictionary<string, TemplateInfo> templateInfos;
        private List<ActiveDataObject> serverCollections;
        private GlobalSetting _GlobalSetting;
        /// <summary>
        /// Replaced by every GetImageList call; only the most recent list is held here.
        /// </summary>
        private ImageList _imageList;

        /// <summary>
        /// 变更通知
        /// </summary>
        public static event EventHandler Refresh;

        /// <summary>
        /// 变更通知
        /// </summary>
        public static void RaiseRefresh()
        {
            if (ConfigManager.Refresh != null)
            {
                // Handlers get no details of what changed, only the singleton as sender, so they
                // must read whatever they need back through the getters.
                ConfigManager.Refresh(ConfigManager._instance, new EventArgs());
            }
        }


        /// <summary>
        /// ImageList 可以动态修改首选项对应的图标
        /// </summary>
        /// <returns>ImageList</returns>
        public ImageList GetImageList()
        {
            // Builds a new ImageList on each call, so two callers never share one list through
            // this method.
            return this.AllocImageList();
        }



        /// <summary>
        /// 载入配置
        /// </summary>
        public void Load()
        {
            // Must run before the getters are used; calling it again re-reads the file but keeps
            // the data sources from the first load.
            this.InitilizeConfigItem();
        }

        /// <summary>
        /// 按照数据源名称获取 DataSource 类
        /// </summary>
        /// <param name="dataSourceName">数据源名称</param>
        /// <returns>DataSource 类</returns>
        public DataSource GetDataSource(string dataSourceName)
        {
            // An unknown name throws KeyNotFoundException; GetTemplate instead returns null.
            return dataSources[dataSourceName];
        }

        /// <summary>
        /// 获取语言影射
        /// </summary>
        /// <param name="languageMapName">语言影射名称</param>
        /// <returns>MappingContext</returns>
        public MappingContext GetLanguageMap(string languageMapName)
        {
            // Returns the live cached object; its EntityMap entries write back to the file when
            // changed, and after any reload the cache holds a new object in its place.
            return entityMaps[languageMapName];
        }

        /// <summary>
        /// 获取上下文菜单结点
        /// </summary>
        /// <param name="contextMenuName">上下文菜单名称</param>
        /// <returns>XmlNode</returns>
        public XmlNode GetContextMenu(string contextMenuName)
        {
            // The returned node belongs to the document parsed at the last load, not to the one
            // later edits save, so changing it does not reach the file.
            return contextMenus[contextMenuName];
        }

        /// <summary>
        /// 获取模板信息
        /// </summary>
        /// <param name="templateName">模板名称</param>
        /// <returns>TemplateInfo</returns>
        public TemplateInfo GetTemplate(string templateName)
        {
            // Keys are the template's expanded Path followed by its name, as built in
            // InitilizeConfigItem, so callers must pass both joined.
            if (templateInfos.ContainsKey(templateName))
            { return templateInfos[templateName]; }
            else
                return null;
        }

        /// <summary>
        /// 获取模板集合
        /// </summary>
        /// <returns>List&lt;TemplateInfo&gt;</returns>
        public List<TemplateInfo> GetTemplates()
        { return new List<TemplateInfo>(templateInfos.Values); }

        /// <summary>
        /// 获取数据源
        /// </summary>
        /// <returns>List&lt;DataSource&gt;</returns>
        public List<DataSource> GetDataSources()
        {
            // Null before the first load rather than an empty list.
            if (dataSources == null)
                return null;
            else
                return new List<DataSource>(dataSources.Values);
        }

        /// <summary>
        /// 获取 ActiveDataObjects
        /// </summary>
        /// <param name="dataSource">数据源</param>
        /// <returns>List&lt;ActiveDataObject&gt;</returns>
        public List<ActiveDataObject> GetServersByDataSource(string dataSource)
        {
            List<ActiveDataObject> list = new List<ActiveDataObject>();
            foreach (ActiveDataObject ado in serverCollections)
            {
                // Exact, case-sensitive match against the server's type attribute; an unknown
                // source gives an empty list.
                if (ado.DataSource == dataSource)
                { list.Add(ado); }
            }
            return list;
        }

        /// <summary>
        /// 保存语言影射
        /// </summary>
        /// <param name="mapName">语言影射名称</param>
        public void SaveLanguageMap(string mapName)
        {
            // Writes the cached entries of that map to the file, so changes must already have been
            // made on the object from GetLanguageMap.
            this.ModifyLanguageMap(mapName);
        }

        /// <summary>
        /// 添加 Server
        /// </summary>
        /// <param name="ado">Active Data Object</param>
        /// <param name="isTrust">是否允许自动登录</param>
        public void SaveServer(ActiveDataObject ado, bool isTrust)
        {
            this.AddAndEditeServer(ado, isTrust);
        }

        /// <summary>
        /// Add and Edite Server
        /// </summary>
        /// <param name="ado">ActiveDataObject</param>
        /// <param name="isTrust">isTrust</param>
        private void AddAndEditeServer(ActiveDataObject ado, bool isTrust)
        {
            // Adds a server, or replaces an existing one with the same type attribute and name
            // element text, then saves and reloads.
            XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);
            XmlNode parentNode = xmlDoc.SelectSingleNode("config//servers");
            XmlElement newElement = xmlDoc.CreateElement("server");
            newElement.SetAttribute("type", ado.DataSource);
            //Name
            StringBuilder xmlString = new StringBuilder();
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            // Fragment conformance lets the writer emit several top-level elements (name, port,
            // trust, users) with no single root.
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "\t";
            xmlSettings.OmitXmlDeclaration = true;
            XmlWriter xmlWriter = XmlWriter.Create(xmlString, xmlSettings);
            xmlWriter.WriteStartElement("name");
            xmlWriter.WriteString(ado.Server);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("port");
            xmlWriter.WriteString(ado.Port);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("trust");
            // Lower-cased so the file holds true or false; bool.Parse on reload accepts either
            // case, which is also why the saved attribute below, written as True or False, loads.
            xmlWriter.WriteString(ado.Trust.ToString().ToLower());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("users");
            foreach (User user in ado.Users)
            {
                xmlWriter.WriteStartElement("user");
                xmlWriter.WriteAttributeString("name", user.UserName);
                xmlWriter.WriteAttributeString("password", user.Password);
                xmlWriter.WriteAttributeString("saved", user.Saved.ToString());
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            // The writer buffers its output; without this flush the StringBuilder may lack the
            // final elements when it is read on the next line.
            xmlWriter.Flush();

            // Assigning InnerXml parses the fragment text into child nodes of the new server
            // element.
            newElement.InnerXml = xmlString.ToString();

            bool isHas = false;
            XmlNode orinNode = null;
            // The XPath picks candidates by type; the loop then matches the name element's text
            // exactly, and only the first match is replaced.
            XmlNodeList childNodeList = parentNode.SelectNodes("server[@type='" + ado.DataSource + "']");
            if (childNodeList != null)
            {
                foreach (XmlNode node in childNodeList)
                {
                    string strName = node["name"].InnerText;
                    if (strName == ado.Server)
                    {
                        isHas = true;
                        orinNode = node;
                        break;
                    }
                }
            }
            // For example, a server with type A and name S already in the file is swapped in place
            // and keeps its position, while a new name under type A is appended at the end of
            // servers.
            if (isHas)
            { parentNode.ReplaceChild(newElement, orinNode); }
            else
            { parentNode.AppendChild(newElement); }
            xmlDoc.Save(_basePath + ConfigFileName);
            this.InitilizeConfigItem();
        }


        /// <summary>
        /// 添加 Template
        /// </summary>
        /// <param name="template">模板信息</param>
        public void SaveTemplate(TemplateInfo template)
        {
            this.AddAndEditeTemplate(template);
        }

        /// <summary>
        /// 删除 Template
        /// </summary>
        /// <param name="template">模板信息</param>
        public void DeleteTemplate(TemplateInfo template)
        {
            this.RemoveTemplate(template);
        }

        /// <summary>
        /// 删除 Template
        /// </summary>
        /// <param name="template">模板信息</param>
        private void RemoveTemplate(TemplateInfo template)
        {
            // Removes each template element whose name and expanded path equal the given
            // template's, then each context menu item whose template attribute, once expanded, is
            // exactly that template's Path plus Name.
            XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);

            XmlNodeList nodelist = xmlDoc.SelectNodes("config//templates//template");
            foreach (XmlElement xmlElement in nodelist)
            {
                XmlNode pathNode = xmlElement.SelectSingleNode("path");
                // The file may hold the %basepath% token while TemplateInfo.Path holds the
                // expanded path, so the token is expanded before comparing.
                if (xmlElement.GetAttribute("name") == template.Name && pathNode.InnerText.Replace("%basepath%", _basePath) == template.Path)
                {
                    xmlElement.ParentNode.RemoveChild(xmlElement);
                }
            }
            //删除菜单配置
            string _itemName = template.Path + template.Name;
            // A menu item that lists this template among others, joined with semicolons, does not
            // equal the single key and is left as it is.
            XmlNodeList menunodelist = xmlDoc.SelectNodes("config//contextmenus//contextmenu//menuitem");
            foreach (XmlElement xmlElement in menunodelist)
            {
                if (xmlElement.GetAttribute("template").Replace("%basepath%", _basePath) == _itemName)
                    xmlElement.ParentNode.RemoveChild(xmlElement);
            }

            xmlDoc.Save(_basePath + ConfigFileName);
            this.InitilizeConfigItem();
            // Raised after the reload so handlers already see the shortened template and menu
            // lists.
            ConfigManager.RaiseRefresh();
        }

        /// <summary>
        /// Add and Edite Template
        /// </summary>
        /// <param name="template">TemplateInfo</param>
        private void AddAndEditeTemplate(TemplateInfo template)
        {
            // Adds a template element only when none has the same name and expanded path; an
            // existing match returns before saving, so this cannot update an existing template's
            // other settings.
            XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);
            XmlNodeList nodelist = xmlDoc.SelectNodes("config//templates//template");
            foreach (XmlElement xmlElement in nodelist)
            {
                string _name = xmlElement.Attributes["name"].Value;
                XmlNode _pathNode = xmlElement.SelectSingleNode("path");
                string _path = _pathNode.InnerText.Replace("%basepath%", _basePath);
                // Both name and expanded path must match for the entry to count as present; a
                // template with the same name under a different path is added.
                if (template.Name == _name & template.Path == _path)
                {
                    return;
                }
            }
            XmlNode parentNode = xmlDoc.SelectSingleNode("config//templates");
            XmlElement newElement = xmlDoc.CreateElement("template");
            newElement.SetAttribute("name", template.Name);
            StringBuilder xmlString = new StringBuilder();
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "\t";
            xmlSettings.OmitXmlDeclaration = true;
            XmlWriter xmlWriter = XmlWriter.Create(xmlString, xmlSettings);
            xmlWriter.WriteStartElement("path");
            // The path is written as given, so an expanded path goes into the file rather than the
            // %basepath% token.
            xmlWriter.WriteString(template.Path);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("tag");
            xmlWriter.WriteString(template.Tag);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("isappend");
            xmlWriter.WriteString(template.IsAppend.ToString().ToLower());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("extension");
            xmlWriter.WriteString(template.Extension);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("outputfilename");
            xmlWriter.WriteString(template.OutPutFileName);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("targetdirectory");
            xmlWriter.WriteString(template.TargetDirectory);
            xmlWriter.WriteEndElement();

            xmlWriter.Flush();

            newElement.InnerXml = xmlString.ToString();
            // No include element is written, so on reload IsInclude keeps whatever value a new
            // TemplateInfo starts with.
            parentNode.AppendChild(newElement);

            xmlDoc.Save(_basePath + ConfigFileName);
            // Unlike the removal and menu edits, no Refresh event is raised here.
            this.InitilizeConfigItem();
        }

        /// <summary>
        /// ContextMenu
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="mode"></param>
        /// <param name="parentPath"></param>
        /// <param name="edit"></param>
        /// <param name="templates"></param>
        public void SaveContextMenu(string menuItem, string mode, string parentPath, string edit, List<TemplateInfo> templates)
        {
            this.AddAndEditeContextMenu(menuItem, mode, parentPath, edit, templates);
        }

        /// <summary>
        /// Add and Edite menu
        /// </summary>
        /// <param name="menuItem">menu 的名称</param>
        /// <param name="mode">广度或者深度</param>
        /// <param name="parentPath">menu 的父级路径</param>
        /// <param name="edit">编辑状态</param>
        /// <param name="templates">模板信息</param>
        private void AddAndEditeContextMenu(string menuItem, string mode,
            string parentPath, string edit, List<TemplateInfo> templates)
        {
            // Finds the contextmenu whose name attribute equals parentPath; the node to change is
            // then picked inside it.
            XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);
            XmlNode parentNode = xmlDoc.SelectSingleNode("config//contextmenus//contextmenu[@name='"
                + parentPath + "']");
            XmlElement refElement = null;

            // generate, in any letter case, targets the contextmenu element itself; any other mode
            // is taken as the text attribute of a menu item to find below it.
            if (mode.ToLower() == "generate")
            {
                refElement = parentNode as XmlElement;
            }
            else
            {
                SelectContextMenus(mode, parentNode, ref refElement);
            }

            // edit chooses the action: delete removes the target, new appends a menu item to it,
            // edit rewrites its text and template attributes; any other value changes nothing, yet
            // the file is still saved and reloaded.
            if (edit == "delete")
            {
                // In generate mode the target is the contextmenu itself, so the whole menu is
                // removed.
                refElement.ParentNode.RemoveChild(refElement);
            }
            else
            {
                XmlElement itemElement = xmlDoc.CreateElement("menuitem");
                itemElement.SetAttribute("text", menuItem);


                StringBuilder tempString = new StringBuilder();
                int i = 0;
                foreach (TemplateInfo template in templates)
                {
                    i++;
                    // Each entry is Path followed by Name, the same key GetTemplate uses; two
                    // templates give P1N1;P2N2, with a semicolon only between entries because i
                    // equals Count on the last one.
                    tempString.AppendFormat("{0}{1}", template.Path, template.Name);
                    if (i < templates.Count)
                    { tempString.Append(";"); }
                }
                // With no templates a new item gets no template attribute, whereas the edit branch
                // below still writes an empty one.
                if (tempString.ToString().Length > 0)
                { itemElement.SetAttribute("template", tempString.ToString()); }

                if (edit == "new")
                {
                    refElement.AppendChild(itemElement);
                }
                if (edit == "edit")
                {
                    // The target must already carry a text attribute here.
                    refElement.Attributes["text"].Value = menuItem;
                    if (refElement.Attributes["template"] != null)
                    { refElement.Attributes["template"].Value = tempString.ToString(); }
                    else
                    { refElement.SetAttribute("template", tempString.ToString()); }
                }
            }

            xmlDoc.Save(_basePath + ConfigFileName);
            this.InitilizeConfigItem();
            ConfigManager.RaiseRefresh();
        }

        /// <summary>
        /// 选择被修改的节点
        /// </summary>
        /// <param name="mode">广度或者深度</param>
        /// <param name="parentNode">修改节点的父节点</param>
        /// <param name="refElement">修改的节点</param>
        private void SelectContextMenus(string mode, XmlNode parentNode, ref XmlElement refElement)
        {
            // Walks the children depth-first looking for a node whose text attribute equals mode.
            // A match among direct children ends the loop at that level, but a match inside a
            // recursive call does not stop the caller's loop, so a later match in document order
            // can replace it; with no match refElement is left as passed in.
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.Attributes["text"].Value == mode)
                {
                    refElement = node as XmlElement;
                    break;
                }
                else
                { SelectContextMenus(mode, node, ref refElement); }
            }
        }


        /// <summary>
        /// Rebuilds the caches from the file in a fixed order: data sources, language maps, context
        /// menus, global settings, templates, servers. Any exception is only logged. The failing
        /// section is left partly filled, and the sections after it keep their previous contents,
        /// because each is cleared only when its turn comes.
        /// </summary>
        private void InitilizeConfigItem()
        {
            try
            {
                XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);

                XmlNodeList dataSourceNodeList = xmlDoc.SelectNodes("config//datasources//datasource");
                // Built only on the first load; later reloads skip it, so data-source changes in
                // the file are not picked up while this instance lives.
                if (dataSources == null)
                {
                    dataSources = new Dictionary<string, DataSource>();
                    DataSource ds;
                    foreach (XmlElement xmlElement in dataSourceNodeList)
                    {
                        ds = new DataSource();
                        ds.Name = xmlElement.GetAttribute("name");
                        ds.ConnectionString = xmlElement.GetAttribute("connectionString");
                        ds.Token = xmlElement.GetAttribute("token");
                        // Dictionary.Add throws on a repeated name, which stops the whole load at
                        // this point.
                        dataSources.Add(ds.Name, ds);
                    }
                }

                XmlNodeList langeMapNodeList = xmlDoc.SelectNodes("config//languagemaps//languagemap");
                if (entityMaps == null)
                    entityMaps = new Dictionary<string, MappingContext>();
                // Cleared and refilled rather than replaced, so the dictionary instance stays the
                // same across reloads while every MappingContext in it is new.
                entityMaps.Clear();
                foreach (XmlElement xmlElement in langeMapNodeList)
                {
                    MappingContext languageMap = new MappingContext();
                    string languageMapName = xmlElement.GetAttribute("name");
                    languageMap.Name = languageMapName;
                    XmlNodeList mapNodeList = xmlElement.ChildNodes;
                    // Each child must be an element, since the foreach casts to XmlElement; its
                    // from and to attributes become both a ColumnTypeMap entry and an EntityMap.
                    foreach (XmlElement xmlNode in mapNodeList)
                    {
                        string fromStr = xmlNode.GetAttribute("from");
                        string toStr = xmlNode.GetAttribute("to");
                        languageMap.ColumnTypeMap.Add(fromStr, toStr);
                        EntityMap map = new EntityMap();
                        map.From = fromStr;
                        map.To = toStr;
                        map.Parent = languageMap.Name;
                        languageMap.EntityMaps.Add(map);
                        // The handler is attached after the values are set, so building the map
                        // does not trigger a write back.
                        map.PropertyChanged += new PropertyChangedEventHandler(EntityMap_PropertyChanged);
                    }
                    entityMaps.Add(languageMapName, languageMap);
                }

                XmlNodeList contextMenuNodeList = xmlDoc.SelectNodes("config//contextmenus//contextmenu");
                if (contextMenus == null)
                    contextMenus = new Dictionary<string, XmlNode>();
                contextMenus.Clear();
                foreach (XmlElement xmlElement in contextMenuNodeList)
                {
                    string name = xmlElement.GetAttribute("name");
                    // The live XmlElement is stored, and GetContextMenu hands these nodes out.
                    contextMenus.Add(name, xmlElement);
                }

                //GlobalSetting 全局设置
                XmlNode templateParent = xmlDoc.SelectSingleNode("config//templates");
                // Created once, so its change handler is attached only once; later loads just
                // update its properties.
                if (_GlobalSetting == null)
                {
                    _GlobalSetting = new GlobalSetting();
                    _GlobalSetting.PropertyChanged += new PropertyChangedEventHandler(_GlobalSetting_PropertyChanged);
                }
                // The templates element must carry both globaloutputpath and graphvizpath
                // attributes; a missing one throws and ends the load before templates and servers.
                // %basepath% is expanded only in the output path.
                string globalpath = templateParent.Attributes["globaloutputpath"].Value.Replace("%basepath%", _basePath);
                _GlobalSetting.GlobalOutPutPath = globalpath;
                _GlobalSetting.GraphVizPath = templateParent.Attributes["graphvizpath"].Value;

                //Template 模板
                XmlNodeList templateNodeList = xmlDoc.SelectNodes("config//templates//template");
                if (templateInfos == null)
                    templateInfos = new Dictionary<string, TemplateInfo>();
                templateInfos.Clear();

                foreach (XmlElement xmlElement in templateNodeList)
                {
                    TemplateInfo templateInfo = new TemplateInfo();
                    string nameStr = xmlElement.GetAttribute("name");
                    templateInfo.Name = nameStr;
                    foreach (XmlNode templateChildNode in xmlElement.ChildNodes)
                    {
                        switch (templateChildNode.Name.ToLower())
                        {
                            case "path":
                                string pathStr = templateChildNode.InnerText.Replace("%basepath%", _basePath);
                                templateInfo.Path = pathStr;
                                break;
                            case "include":
                                templateInfo.IsInclude = templateChildNode.InnerText.ToLower() == "true";
                                break;
                            case "tag":
                                templateInfo.Tag = templateChildNode.InnerText;
                                break;
                            case "isappend":
                                templateInfo.IsAppend = templateChildNode.InnerText.ToLower() == "true";
                                break;
                            case "extension":
                                templateInfo.Extension = templateChildNode.InnerText;
                                break;
                            case "outputfilename":
                                templateInfo.OutPutFileName = templateChildNode.InnerText;
                                break;
                            case "targetdirectory":
                                // Example: globaloutputpath %basepath%out and targetdirectory
                                // %globaloutputpath%sub give _basePath + outsub, and a trailing
                                // backslash is added below.
                                string targetDirectory = templateChildNode.InnerText.Replace("%globaloutputpath%", globalpath);
                                if (targetDirectory == string.Empty)
                                { targetDirectory = globalpath; }
                                // An empty result, possible only when the global path is empty
                                // too, counts as already ending in a backslash and stays empty;
                                // otherwise one backslash is ensured, so C:\x becomes C:\x\ and
                                // C:\x\ is kept.
                                string endChar = targetDirectory == string.Empty ? @"\" : targetDirectory.Substring(targetDirectory.Length - 1, 1);
                                if (endChar != @"\")
                                { targetDirectory += @"\"; }

                                templateInfo.TargetDirectory = targetDirectory;
                                break;
                        }
                    }
                    // Keyed by expanded Path plus name, matching GetTemplate and the menu item
                    // template lists; a repeated key throws and ends the load.
                    templateInfos.Add(templateInfo.Path + nameStr, templateInfo);
                    templateInfo.PropertyChanged += new PropertyChangedEventHandler(TemplateInfo_PropertyChanged);
                }

                XmlNodeList serverNodeList = xmlDoc.SelectNodes("config//servers//server");
                if (serverCollections == null)
                    serverCollections = new List<ActiveDataObject>();
                serverCollections.Clear();
                foreach (XmlElement xmlElement in serverNodeList)
                {
                    ActiveDataObject ado = new ActiveDataObject();
                    ado.DataSource = xmlElement.GetAttribute("type");
                    foreach (XmlNode xmlNode in xmlElement.ChildNodes)
                    {
                        switch (xmlNode.Name.ToLower())
                        {
                            case "name":
                                ado.Server = xmlNode.InnerText;
                                break;
                            case "port":
                                ado.Port = xmlNode.InnerText;
                                break;
                            case "trust":
                                // bool.Parse accepts true or false in any case and throws on
                                // anything else, which ends the load.
                                ado.Trust = bool.Parse(xmlNode.InnerText);
                                break;
                            case "users":
                                XmlNodeList userNodeList = xmlNode.SelectNodes("user");
                                foreach (XmlElement xml in userNodeList)
                                {
                                    User user = new User();
                                    user.UserName = xml.GetAttribute("name");
                                    user.Password = xml.GetAttribute("password");
                                    user.Saved = bool.Parse(xml.GetAttribute("saved"));
                                    ado.Users.Add(user);
                                }
                                break;
                        }
                    }
                    serverCollections.Add(ado);
                }

            }
            catch (Exception ex)
            { Logger.Instance.WriteLog("error: load user: message - " + ex.Message, Logger.LogLevel.Error); }
        }

        /// <summary>
        /// CreateConfigFile
        /// </summary>
        /// <returns></returns>
        private XmlDocument CreateXmlDocument(string fileName)
        {
            // Reads the file fresh from disk on every call, so each edit starts from the saved
            // state rather than from the cached objects.
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources such as DTDs referenced by the file are not
            // fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_basePath + ConfigFileName);
            return xmlDoc;
        }


        private void _GlobalSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GlobalSetting gs = sender as GlobalSetting;
            // Reads the changed property by reflection from both the cached setting and the
            // sender, and writes only when their text differs.
            object oldValue = _GlobalSetting.GetType().GetProperty(e.PropertyName).GetValue(_GlobalSetting, null);
            object newValue = gs.GetType().GetProperty(e.PropertyName).GetValue(gs, null);
            if (oldValue.ToString() != newValue.ToString())
            {
                XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);
                XmlNode parentNode = xmlDoc.SelectSingleNode("config//templates");
                // The attribute name is the property name lower-cased, so GraphVizPath updates
                // graphvizpath and GlobalOutPutPath updates globaloutputpath; the value is written
                // as held, so an expanded path replaces a %basepath% token.
                parentNode.Attributes[e.PropertyName.ToLower()].Value = newValue.ToString();
                xmlDoc.Save(_basePath + ConfigFileName);
                this.InitilizeConfigItem();
                ConfigManager.RaiseRefresh();
            }

        }


        private void ModifyLanguageMap(string mapName)
        {
            // Rewrites the children of each languagemap named mapName from the cached EntityMaps,
            // discarding the file's old entries, and saves after each match.
            XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);

            XmlNodeList langeMapNodeList = xmlDoc.SelectNodes("config//languagemaps//languagemap");
            foreach (XmlElement xmlElement in langeMapNodeList)
            {
                if (xmlElement.Attributes["name"].Value == mapName)
                {
                    // Entries come from the cache, so a name present in the file but missing from
                    // the cache throws KeyNotFoundException.
                    List<EntityMap> maps = entityMaps[mapName].EntityMaps;

                    StringBuilder xmlString = new StringBuilder();
                    XmlWriterSettings xmlSettings = new XmlWriterSettings();
                    xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
                    xmlSettings.Indent = true;
                    xmlSettings.IndentChars = "\t";
                    xmlSettings.OmitXmlDeclaration = true;
                    XmlWriter xmlWriter = XmlWriter.Create(xmlString, xmlSettings);
                    foreach (EntityMap map in maps)
                    {
                        xmlWriter.WriteStartElement("type");
                        xmlWriter.WriteAttributeString("from", map.From);
                        xmlWriter.WriteAttributeString("to", map.To);
                        xmlWriter.WriteEndElement();

                        xmlWriter.Flush();
                    }
                    // Assigning InnerXml replaces all existing children, so entries removed from
                    // the list drop out of the file.
                    xmlElement.InnerXml = xmlString.ToString();
                    xmlDoc.Save(_basePath + ConfigFileName);
                    this.InitilizeConfigItem();
                    ConfigManager.RaiseRefresh();
                }

            }
        }

        private void EntityMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EntityMap map = sender as EntityMap;
            // Any change to a single entry rewrites its whole map, found through the Parent name
            // set at load.
            this.ModifyLanguageMap(map.Parent);
        }

        private void TemplateInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TemplateInfo ti = sender as TemplateInfo;
            // Finds the template element with the same name and expanded path and replaces the
            // child element named after the changed property in lower case, so a change to
            // TargetDirectory rewrites targetdirectory.
            XmlDocument xmlDoc = this.CreateXmlDocument(ConfigFileName);
            XmlNodeList nodelist = xmlDoc.SelectNodes("config//templates//template");
            foreach (XmlElement xmlElement in nodelist)
            {
                if (xmlElement.Attributes["name"].Value == ti.Name)
                {
                    XmlNode pathNode = xmlElement.SelectSingleNode("path");
                    string path = pathNode.InnerText.Replace("%basepath%", _basePath);
                    if (path == ti.Path)
                    {
                        XmlNode oldNode = xmlElement.SelectSingleNode(e.PropertyName.ToLower());
                        XmlElement newNode = xmlDoc.CreateElement(e.PropertyName.ToLower());
                        // Names and paths keep their case; true and false are written in lower case.
                        object value = ti.GetType().GetProperty(e.PropertyName).GetValue(ti, null);
                        newNode.InnerText = value is bool ? value.ToString().ToLower() : value.ToString();
                        // A setting that the file leaves out is added.
                        if (oldNode == null)
                            xmlElement.AppendChild(newNode);
                        else
                            xmlElement.ReplaceChild(newNode, oldNode);
                        // Saved inside the loop, so each matching element causes its own save and
                        // reload.
                        xmlDoc.Save(_basePath + ConfigFileName);
                        this.InitilizeConfigItem();
                    }
                }
            }
        }

        /// <summary>
        /// 分配 ImageList
        /// </summary>
        /// <returns></returns>
        private ImageList AllocImageList()
        {
            // Images get indexes in the order they are added, 0 for cf00 through 26 for cf16, so
            // inserting one shifts every later index.
            _imageList = new ImageList();
            _imageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.Images.Add(ImageResources.cf00);//0
            _imageList.Images.Add(ImageResources.cf00_0);//1
            _imageList.Images.Add(ImageResources.cf00_1);//2
            _imageList.Images.Add(ImageResources.cf00_2);//3
            _imageList.Images.Add(ImageResources.cf00_3);//4
            _imageList.Images.Add(ImageResources.cf00_4);//5
            _imageList.Images.Add(ImageResources.cf00_5);//6
            _imageList.Images.Add(ImageResources.cf00_6);//7
            _imageList.Images.Add(ImageResources.cf00_7);//8
            _imageList.Images.Add(ImageResources.cf00_8);//9
            _imageList.Images.Add(ImageResources.cf00_9);//10
            _imageList.Images.Add(ImageResources.cf01);//11
            _imageList.Images.Add(ImageResources.cf02);//12
            _imageList.Images.Add(ImageResources.cf03);//13
            _imageList.Images.Add(ImageResources.cf04);//14
            _imageList.Images.Add(ImageResources.cf05);//15
            _imageList.Images.Add(ImageResources.cf06);//16
            _imageList.Images.Add(ImageResources.cf07);//17
            _imageList.Images.Add(ImageResources.cf08);//18
            _imageList.Images.Add(ImageResources.cf09);//19
            _imageList.Images.Add(ImageResources.cf10);//20
            _imageList.Images.Add(ImageResources.cf11);//21
            _imageList.Images.Add(ImageResources.cf12);//22
            _imageList.Images.Add(ImageResources.cf13);//23
            _imageList.Images.Add(ImageResources.cf14);//24
            _imageList.Images.Add(ImageResources.cf15);//25
            _imageList.Images.Add(ImageResources.cf16);//26
            return _imageList;
        }

        /// <summary>
        /// GlobalSetting
        /// </summary>
        /// <returns></returns>
        public GlobalSetting GlobalSetting()
        {
            // Callers get a clone rather than the cached setting; the as cast yields null if Clone
            // returns another type.
            return _GlobalSetting.Clone() as GlobalSetting;
        }



    }

}
