/*
 * Holds one static, case-insensitive lookup table from catalog type names to portable type names.
 * SqlServerProvider's GetColumnsForTable looks up each column's DATA_TYPE here and stores the
 * result as the column's "type" attribute. It then chooses the form control from that attribute:
 * "text" gives TextArea, "integer", "decimal", "float" and "double" give NumberField, "datetime"
 * gives DateField, "timestamp" gives TimeField, "boolean" gives Checkbox, and anything else,
 * including an unmapped type, gives TextField.
 */
using System;
using System.Collections.Generic;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Maps a column's SQL type, as the server's catalog names it (MySQL/MariaDB, PostgreSQL,
    /// SQL Server, Oracle), to the portable type that the providers turn into a form field.
    /// </summary>
    internal static class SqlTypeMap
    {
        /// <summary>
        /// Keys match whole strings, ignoring case only. Oracle's upper-case "NUMBER" therefore
        /// finds "decimal", but "timestamp(3)" finds nothing and gets no "type" attribute, because
        /// only the (6) precision forms are listed. SQL Server's timestamp reaches this table
        /// already renamed to "rowversion", which maps to "binary" and so gets a TextField. For
        /// "int", the result is "integer", which gives a NumberField, and the provider records no
        /// precision for it. The collection initializer calls Add for each pair, so a duplicate key
        /// (duplicates are checked without regard to case) throws the first time the class is used.
        /// </summary>
        public static readonly Dictionary<string, string> SqlType2LSType =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // MySQL and MariaDB
                { "tinyint", "integer" }, { "smallint", "integer" }, { "mediumint", "integer" },
                { "int", "integer" }, { "integer", "integer" }, { "bigint", "integer" }, { "year", "integer" },
                { "decimal", "decimal" }, { "numeric", "decimal" }, { "float", "float" }, { "double", "double" },
                { "bit", "boolean" }, { "bool", "boolean" }, { "boolean", "boolean" },
                { "date", "date" }, { "datetime", "datetime" }, { "timestamp", "timestamp" }, { "time", "time" },
                { "char", "string" }, { "varchar", "string" }, { "enum", "string" }, { "set", "string" },
                { "tinytext", "text" }, { "text", "text" }, { "mediumtext", "text" }, { "longtext", "text" },
                { "json", "text" },
                { "binary", "binary" }, { "varbinary", "binary" }, { "tinyblob", "binary" }, { "blob", "binary" },
                { "mediumblob", "binary" }, { "longblob", "binary" }, { "vector", "binary" },
                { "geometry", "geometry" }, { "point", "geometry" }, { "linestring", "geometry" },
                { "polygon", "geometry" }, { "multipoint", "geometry" }, { "multilinestring", "geometry" },
                { "multipolygon", "geometry" }, { "geometrycollection", "geometry" }, { "geomcollection", "geometry" },
                { "uuid", "string" }, { "inet4", "string" }, { "inet6", "string" },
                // PostgreSQL
                { "real", "float" }, { "double precision", "double" }, { "money", "decimal" },
                { "character", "string" }, { "character varying", "string" }, { "\"char\"", "string" },
                { "name", "string" }, { "citext", "text" }, { "xml", "text" }, { "jsonb", "text" },
                { "bytea", "binary" }, { "bit varying", "string" }, { "oid", "integer" },
                { "timestamp without time zone", "timestamp" }, { "timestamp with time zone", "timestamp" },
                { "time without time zone", "time" }, { "time with time zone", "time" }, { "interval", "string" },
                { "inet", "string" }, { "cidr", "string" }, { "macaddr", "string" }, { "macaddr8", "string" },
                { "tsvector", "text" }, { "tsquery", "text" }, { "ARRAY", "string" }, { "USER-DEFINED", "string" },
                // SQL Server
                { "smallmoney", "decimal" }, { "datetime2", "datetime" }, { "smalldatetime", "datetime" },
                { "datetimeoffset", "datetime" }, { "nchar", "string" }, { "nvarchar", "string" },
                { "ntext", "text" }, { "image", "binary" }, { "rowversion", "binary" },
                { "uniqueidentifier", "string" }, { "sql_variant", "string" }, { "sysname", "string" },
                { "hierarchyid", "string" }, { "geography", "geometry" },
                // Oracle
                { "number", "decimal" }, { "binary_float", "float" }, { "binary_double", "double" },
                { "varchar2", "string" }, { "nvarchar2", "string" }, { "clob", "text" }, { "nclob", "text" },
                { "long", "text" }, { "raw", "binary" }, { "long raw", "binary" }, { "bfile", "binary" },
                { "rowid", "string" }, { "urowid", "string" }, { "xmltype", "text" },
                { "timestamp(6)", "timestamp" }, { "timestamp(6) with time zone", "timestamp" },
                { "timestamp(6) with local time zone", "timestamp" },
                { "interval year(2) to month", "string" }, { "interval day(2) to second(6)", "string" }
            };
    }
}
