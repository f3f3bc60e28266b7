/*
 * Holds a tree of tagged, named nodes with free-form attributes, read from an XML document whose
 * top element is schema. Create turns each XML element into a node with a fresh GUID Id, and ToXml
 * writes the tree back out, dropping nodes whose IsInclude is false. Clone makes a deep copy,
 * while FindById and Root walk the tree. Create, ToXml and Clone run their work under one static
 * lock shared by every instance, so those sections never overlap anywhere in the program.
 */
using System.Text;
using System.Collections;
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace LatticeFrameworkStudio
{
    internal class SchemaNode
    {
        #region =====[ Private fields and construction ]====================================

        private string _alias;
        private string _name;
        private string _text;
        private string _tag;
        private string _id;
        private string _column;
        private string _qualifier;

        int _depth = 0;
        private string _dataSource;
        private bool _isInclude = true;
        private bool _isEnabled = true;
        private SchemaNode _parent;
        private NameValueCollection _attributes;
        /// <summary>
        /// Replaced by each ToXml call and used by GetXmlTree; keeping it in a field lets the
        /// recursion share one writer without passing it down.
        /// </summary>
        private XmlWriter _xmlWriter;
        /// <summary>
        /// Starts as an empty list, so a new node can take children at once; the Children setter
        /// can swap in another list wholesale, as TemplateGenerator does with fetched columns.
        /// </summary>
        private IList<SchemaNode> _children = new List<SchemaNode>();

        public SchemaNode()
        {
            _attributes = new NameValueCollection();
        }
        public SchemaNode(string text, string tag, int depth)
        {
            _text = text;
            _tag = tag;
            _depth = depth;
            _attributes = new NameValueCollection();
        }
        public SchemaNode(string text)
        {
            _text = text;

            _attributes = new NameValueCollection();
        }

        #endregion

        #region =====[ Proterites ]=========================================================

        public SchemaNode Parent
        {
            get { return this._parent; }
            set { this._parent = value; }
        }
        public IList<SchemaNode> Children
        {
            get { return this._children; }
            set { this._children = value; }
        }
        public string Alias
        {
            get { return this._alias; }
            set { this._alias = value; }
        }
        public string Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public string Tag
        {
            get { return this._tag; }
            set { this._tag = value; }
        }

        public string Text
        {
            get { return this._text; }
            set { this._text = value; }
        }
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }
        public string Column
        {
            get { return this._column; }
            set { this._column = value; }
        }
        public string Qualifier
        {
            get { return this._qualifier; }
            set { this._qualifier = value; }
        }
        public string DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }
        public bool IsInclude
        {
            get { return this._isInclude; }
            set { this._isInclude = value; }
        }
        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set { this._isEnabled = value; }
        }
        public int Depth
        {
            get { return this._depth; }
            set { this._depth = value; }
        }
        public NameValueCollection Attributes
        {
            get { return this._attributes; }
            set { this._attributes = value; }
        }
        /// <summary>
        /// Follows Parent links up to the first node that has none, so a node whose Parent was
        /// never set is its own root. ConstructTree never sets Parent, so on a tree built by Create
        /// every node is its own root.
        /// </summary>
        public SchemaNode Root
        {
            get
            {
                SchemaNode _localRoot = null;
                FindRoot(this, ref _localRoot);
                return _localRoot;
            }
        }

        #endregion

        #region =====[ Private methods helper methods ]=====================================

        /// <summary>
        /// Recurses once per ancestor: for a column whose parent is a table whose parent is the top
        /// node, it recurses twice and stores the top node in outMeta.
        /// </summary>
        private void FindRoot(SchemaNode inMeta, ref SchemaNode outMeta)
        {
            if (inMeta._parent != null)
            {
                FindRoot(inMeta._parent, ref outMeta);
                return;
            }
            else
            {
                outMeta = inMeta;
                return;
            }
        }
        /// <summary>
        /// Depth-first search that writes item only on a match, so item keeps its incoming value
        /// when nothing matches. The break ends only the current child list; the enclosing loops go
        /// on, so if two nodes shared an Id the one visited last would win.
        /// </summary>
        private void GetByID(string id, SchemaNode root, ref SchemaNode item)
        {
            foreach (SchemaNode i in root.Children)
            {
                if (i.Id == id)
                {
                    item = i;
                    break;
                }
                else
                {
                    GetByID(id, i, ref item);
                }
            }
        }
        /// <summary>
        /// Writes an element named by the trimmed Tag, then a name attribute, then the other
        /// attributes, then the included children in order; Text is not written. Tag must be set on
        /// every node written.
        /// </summary>
        private void GetXmlTree(StringBuilder s, SchemaNode item)
        {
            string tagName = item.Tag.Trim();
            _xmlWriter.WriteStartElement(tagName);

            if (item.Name != null)
                _xmlWriter.WriteAttributeString("name", item.Name.Trim());

            foreach (string attrName in item.Attributes)
            {
                _xmlWriter.WriteAttributeString(attrName, item.Attributes[attrName]);
            }

            foreach (SchemaNode child in item.Children)
            {
                if (child.IsInclude)
                    GetXmlTree(s, child);
            }

            _xmlWriter.WriteEndElement();
            // Flushing after each element pushes buffered output into the StringBuilder, so when
            // the outermost call returns, ToXml can read the complete text without closing the
            // writer.
            _xmlWriter.Flush();
        }
        /// <summary>
        /// Children are copied as new nodes with their own attributes; a copied child whose source
        /// points to its source parent points to the copied parent.
        /// </summary>
        private void CopyToDepth(SchemaNode schemaFrom, SchemaNode schemaTo)
        {
            // Text is left to the caller, which passes it to the new node's constructor; Alias,
            // Column, Qualifier, Depth and IsEnabled are not copied, so a copy has their defaults.
            schemaTo.Id = schemaFrom.Id;
            schemaTo.Tag = schemaFrom.Tag;
            schemaTo.Name = schemaFrom.Name;
            schemaTo.DataSource = schemaFrom.DataSource;
            schemaTo.IsInclude = schemaFrom.IsInclude;
            schemaTo._attributes = new NameValueCollection(schemaFrom._attributes);
            // For the top node of a Clone this Parent stays the original's parent, so the copy's
            // Root and its FindById work on the original tree.
            schemaTo._parent = schemaFrom._parent;

            SchemaNode metadata;
            foreach (SchemaNode d in schemaFrom.Children)
            {
                metadata = new SchemaNode(d.Text);
                schemaTo.Children.Add(metadata);

                CopyToDepth(d, metadata);
                if (d._parent == schemaFrom)
                    metadata._parent = schemaTo;
            }
        }

        /// <summary>
        /// Each call gives its node a new GUID, so loading the same XML twice yields different Ids.
        /// The tag is lowercased, the name attribute goes to Name and every other attribute to
        /// Attributes.
        /// </summary>
        private void ConstructTree(ref SchemaNode root, XmlNode parent)
        {
            root.Id = Guid.NewGuid().ToString();
            root.Tag = parent.Name.ToLower();

            if (parent.Attributes["name"] != null)
                root.Name = parent.Attributes["name"].Value;


            //read attributes..
            foreach (XmlAttribute att in parent.Attributes)
            {
                if (att.Name != "name")
                    root._attributes.Add(att.Name, att.Value);
            }

            SchemaNode child;
            // Every child element becomes a SchemaNode; text and comments are skipped.
            foreach (XmlNode n in parent.ChildNodes)
            {
                if (n.NodeType != XmlNodeType.Element)
                    continue;
                child = new SchemaNode();
                ConstructTree(ref child, n);

                root._children.Add(child);
            }
        }
        #endregion

        #region =====[ Public methods ]=====================================================

        /// <summary>
        /// clone function - deeps the copy
        /// </summary>
        /// <returns></returns>
        public SchemaNode Clone()
        {
            SchemaNode metadata = new SchemaNode(this.Text);
            // This is the static lock, so a Clone waits while any node in the program runs ToXml
            // or Create.
            lock (m_Lock)
            {
                //deep copy
                CopyToDepth(this, metadata);
            }
            return metadata;
        }

        /// <summary>
        /// Retrieves the metaschema object using specified id..
        /// </summary>
        /// <param name="id">the id of the schema</param>
        /// <returns></returns>
        public SchemaNode FindById(string id)
        {
            // Searches from the root, not from this node, so any node of a tree can find any
            // other. Seeding metadata with the root when its Id matches keeps that result, since
            // GetByID only overwrites on a match; with no match anywhere the result is null.
            SchemaNode root = this.Root;
            SchemaNode metadata = root.Id == id ? root : null;

            //find it in the tree first..
            GetByID(id, root, ref metadata);
            return metadata;
        }

        /// <summary>
        /// Method to return xmldata in a string
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();

            //build xml settings
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.IndentChars = "\t";
            writerSettings.OmitXmlDeclaration = true;
            // OmitXmlDeclaration makes the string start directly with the top element, indented
            // with tabs.
            _xmlWriter = XmlWriter.Create(sb, writerSettings);

            lock (m_Lock)
            {
                GetXmlTree(sb, this);
            }
            return sb.ToString();
        }

        public SchemaNode Create(XmlDocument doc)
        {
            // The relative path schema, taken from the document node, matches only a top-level
            // element named exactly schema; any other top element makes Create return null.
            XmlNode rootNode = doc.SelectSingleNode("schema");
            if (rootNode == null)
                return null;

            // Builds a new tree and leaves this node untouched, so any throwaway instance can call
            // it.
            SchemaNode schema = new SchemaNode();
            lock (m_Lock)
            {
                ConstructTree(ref schema, rootNode);
            }
            return schema;
        }
        #endregion

        #region =====[ Private object used for locks ]======================================

        private static object m_Lock = new object();

        #endregion
    }
}
