/*
 * Holds the state that recordset objects share: the owning database, a query string, a command
 * type, a maximum record count, and an ordered set of named properties reachable by name or by
 * position. internalGetQuery turns the stored query and limit into the text that is actually run.
 * The protected helpers read column descriptions from a schema table, or columns from a data
 * table. The public accessors catch exceptions, log them and return false, null or 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace K3AdoNetImpl
{
    public class AdoRecordsetCommonImpl : AdoBaseImpl
    {
        protected AdoDatabaseImpl m_db;
        /// <summary>
        /// An OrderedDictionary, so each property can be found both by its name and by its
        /// insertion position.
        /// </summary>
        protected OrderedDictionary m_props;
        protected string m_query;
        protected CommandType m_cmdType;
        protected int m_maxRecords; // Реализует Top

        /// <summary>
        /// Wraps the query as a derived table. For a limit of 10 and the query select * from T, the
        /// result is select top 10 * from (select * from T) ___dummy_name___.
        /// </summary>
        private static string QUERY_WRAP_MAXRECORDS = "select top {0} * from ({1}) ___dummy_name___";

        public AdoRecordsetCommonImpl()
        {
            m_cmdType = CommandType.Text;
            m_props = new OrderedDictionary();
            m_maxRecords = 0;
        }

        public void SetDatabase(AdoDatabaseImpl db)
        {
            m_db = db;
        }

        public int GetPropCount()
        {
            try
            {
                return m_props.Count;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return 0;
        }

        public string GetPropName(int propIndex)
        {
            try
            {
                // The keys are copied into a list on each call so they can be reached by position;
                // an index outside the range is logged and gives null.
                return m_props.Keys.OfType<object>().ToList().ElementAt(propIndex).ToString();
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public object GetPropValue(string propName)
        {
            try
            {
                // A missing name yields null from the dictionary without an error, exactly as a
                // stored null value would.
                return m_props[propName];
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public object GetPropValue(int propIndex)
        {
            try
            {
                return m_props[propIndex];
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public bool SetPropValue(string propName, object val)
        {
            try
            {
                // Setting by name adds the property when it does not exist yet, whereas setting by
                // index needs an existing position.
                m_props[propName] = val;
                return true;
            }
            catch(Exception x)
            {
                logError(x);
            }
            return false;
        }

        public bool SetPropValue(int propIndex, object val)
        {
            try
            {
                m_props[propIndex] = val;
                return true;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        public bool SetQuery(string q)
        {
            try
            {
                m_query = q;
                return true;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        public string GetQuery()
        {
            try
            {
                return m_query;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public int GetMaxRecords()
        {
            try
            {
                return m_maxRecords;
            }
            catch(Exception x)
            {
                logError(x);
            }
            return 0;
        }

        public bool SetMaxRecords(int nMaxRecords)
        {
            try
            {
                m_maxRecords = nMaxRecords;
                return true;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        // Helpers

        protected AdoFieldInfo getFieldInfo(DataTable tbl, object nameOrIndex)
        {
            if (tbl == null)
            {
                return null;
            }
            // Only int and string selectors are accepted; any other type throws an exception
            // carrying the STR_RS_INVALID_FIELD text to the caller.
            Type t = nameOrIndex.GetType();
            if (!(t.Equals(typeof(int)) || t.Equals(typeof(string))))
            {
                throw new Exception(Strings.STR_RS_INVALID_FIELD);
            }
            DataRow row = null;
            if (nameOrIndex is int)
            {
                // tbl is a schema table with one row per column, so an integer picks the row at
                // that position; an out-of-range index throws here.
                row = tbl.Rows[(int)nameOrIndex];
            }
            else
            {
                // A name is compared with each row's first column, and an unknown name gives null.
                row = tbl.Rows.OfType<DataRow>().FirstOrDefault(r => r[0] as string == nameOrIndex as string);
            }
            if (row == null)
            {
                return null;
            }
            // Required is the inverse of AllowDBNull, zero-length values are always reported as
            // not allowed, and the collating order is the LCID of the table's locale.
            AdoFieldInfo fi = new AdoFieldInfo
            {
                sName = row["ColumnName"] as string,
                nOrdinalPosition = (int)row["ColumnOrdinal"],
                bAutoIncrement = (bool)row["IsAutoIncrement"],
                bRequired = !(bool)row["AllowDBNull"],
                bAllowZeroLength = false,
                lCollatingOrder = tbl.Locale.LCID,
                lSize = (int)row["ColumnSize"],
            };
            // The defined size copies the reported ColumnSize, and the type code is mapped from
            // the .NET column type through Utils.fromDataType.
            fi.lDefinedSize = fi.lSize;
            fi.nType = Utils.fromDataType(row["DataType"] as Type);
            fi.lAttributes = 0;
            return fi;
        }

        protected DataColumn getTableColumn(DataTable tbl, object nameOrIndex)
        {
            if (tbl == null)
            {
                return null;
            }
            Type t = nameOrIndex.GetType();
            if (!(t.Equals(typeof(int)) || t.Equals(typeof(string))))
            {
                throw new Exception(Strings.STR_RS_INVALID_FIELD);
            }
            if (nameOrIndex is int)
            {
                return tbl.Columns[System.Convert.ToInt32(nameOrIndex)];
            }
            // A name that is not in the table gives null rather than an exception.
            return tbl.Columns[System.Convert.ToString(nameOrIndex)];
        }

        protected string internalGetQuery()
        {
            if (m_cmdType == CommandType.Text)
            {
                // Only text commands with a positive limit are limited. A limit of 0 or below, or
                // any other command type, runs the query unchanged.
                if (m_maxRecords > 0)
                {
                    // A derived table can't hold ORDER BY, so a select with one and no TOP of its
                    // own takes the TOP itself, after any ALL or DISTINCT.
                    Match select = Regex.Match(m_query, @"^\s*select\s+((all|distinct)\s+)?(?!\s|top\b|all\b|distinct\b)",
                        RegexOptions.IgnoreCase);
                    if (select.Success && Regex.IsMatch(m_query, @"\border\s+by\b", RegexOptions.IgnoreCase))
                    {
                        return m_query.Insert(select.Length, "top " + m_maxRecords + " ");
                    }
                    return string.Format(QUERY_WRAP_MAXRECORDS, m_maxRecords, m_query);
                }
            }
            return m_query;
        }
    }
}
