/*
 * Holds the mapping settings for one database: its name, a string-to-string dictionary of column
 * types, and a list of EntityMap entries. Both collections start empty rather than null, but their
 * setters store whatever they are given, null included, and the getters hand out the live
 * collections.
 */
#region

using System.Collections.Generic;

#endregion

namespace LatticeFrameworkStudio
{
    internal class MappingContext
    {
        private string name;
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 类型映射
        /// 存储了数据库column 与 对象属性的类型映射
        /// </summary>
        private Dictionary<string, string> typeMapping = new Dictionary<string, string>();
        /// <summary>
        /// 类型映射
        /// 存储了数据库column 与 对象属性的类型映射
        /// </summary>
        public Dictionary<string, string> ColumnTypeMap
        {
            get { return typeMapping; }
            set { typeMapping = value; }
        }

        private List<EntityMap> entityMap = new List<EntityMap>();

        public List<EntityMap> EntityMaps
        {
            get { return entityMap; }
            set { entityMap = value; }
        }

    }
}
