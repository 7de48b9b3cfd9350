/*
 * Gives a disconnected record set. doOpen fills a DataSet through a SqlDataAdapter and shows one
 * result table at a time through a DataView, so filtering and sorting happen in memory. The row
 * index m_curRow walks that view, with negative sentinels for before-first, after-last and no
 * position. Field reads and writes go through getCurrentRow, which prefers the row held by an
 * active find. Edits stay in the DataSet until Update or Delete builds SQL with SqlCommandBuilder.
 * Every server round trip runs inside a RepeatAction, and public members log exceptions and return
 * false, null or zero.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace K3AdoNetImpl
{
    public class AdoRecordsetImpl : AdoRecordsetCommonImpl
    {
        // special row positions
        private static int POS_UNKNOWN = -1;
        /// <summary>
        /// The sentinels are negative so they never collide with a real view index, which starts at
        /// 0: POS_UNKNOWN (-1) means no position, POS_BOF lies before the first row and POS_EOF
        /// after the last.
        /// </summary>
        private static int POS_BOF = -2;
        private static int POS_EOF = -3;

        // lock types
        private static int LOCKTYPE_OPTIMISTIC = 3;

        // cursor types
        private static int CURSORTYPE_UNKNOWN = -1;

        // Cursor Location
        private static int CURSORLOC_NONE = 1;

        /// <summary>
        /// Holds every result set of the last query as a separate table; IsOpen reports whether
        /// this is non-null, and Close drops it.
        /// </summary>
        private DataSet m_ds;
        /// <summary>
        /// Kept after the fill because SqlCommandBuilder derives the insert, update and delete
        /// statements from its SelectCommand.
        /// </summary>
        private SqlDataAdapter m_da;
        /// <summary>
        /// The current table as seen through m_filter and m_sort; m_curRow indexes this view, not
        /// the underlying table, so positions shift whenever the filter or sort changes.
        /// </summary>
        private DataView m_curView;
        private DataTable m_curSchema;
        /// <summary>
        /// An index into m_curView or one of the POS_ sentinels.
        /// </summary>
        private int m_curRow;
        /// <summary>
        /// The index in m_ds.Tables of the result set shown by m_curView; doOpen sets it to 0 and
        /// NextRecordset advances it.
        /// </summary>
        private int m_curRecordset;
        /// <summary>
        /// Paging state; only the constructor, doOpen, SetFilter, SetSort and SetAbsolutePage
        /// assign these.
        /// </summary>
        private int m_curPage;
        private int m_maxPages;
        private int m_pageSize;
        /// <summary>
        /// The filter and sort expressions survive Close and are reapplied to each new view by
        /// doOpen and NextRecordset; FindFirst also ANDs m_filter into its search.
        /// </summary>
        private string m_filter;
        private string m_sort;
        /// <summary>
        /// Non-null while a find is active; getCurrentRow then reads the finder's row instead of
        /// m_curView[m_curRow].
        /// </summary>
        private FindIterator m_finder;
        
        
        public AdoRecordsetImpl()
        {
            // Until Open succeeds the cursor is unknown, so field access and MoveNext fail
            // internally and return failure values.
            m_curRow = POS_UNKNOWN;
            m_curPage = m_maxPages = 0;
            m_pageSize = 0;
        }

        public bool NewRow()
        {
            try
            {
                // AddNew adds a pending row at the end of the view, and its DataRowView is not
                // kept, so MoveLast points m_curRow at that row for the SetFieldValue calls that
                // follow.
                m_curView.AddNew();
                MoveLast();
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool Open(AdoDatabaseImpl db, string strExec, int option)
        {
            try
            {
                // A null db falls back to the database already attached, so a reopen can pass
                // null.
                if (db == null)
                {
                    db = m_db;
                }
                if (db == null)
                {
                    throw new Exception(Strings.STR_NO_DATABASE);
                }
                // Closing first resets the cursor and the properties, while the filter and sort
                // stay in place and doOpen applies them again.
                if (IsOpen())
                {
                    Close();
                }
                SetDatabase(db);
                SetQuery(strExec);
                // doOpen turns option into a CommandType; any value except Utils.INVALID_VALUE
                // replaces the stored command type.
                return doOpen(option);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool OpenSchema(int schemaType, string schemaId)
        {
            try
            {
                // Opens its own connection from the connection string instead of using
                // m_db.getConnection, and the using block disposes it afterwards.
                using (SqlConnection conn = new SqlConnection(m_db.GetConnectionString()))
                {
                    conn.Open();
                    // Utils.fromSchemaType maps the integer to a GetSchema collection name; the
                    // rows of m_curSchema are then navigated and read as a query's rows are.
                    m_curSchema = conn.GetSchema(Utils.fromSchemaType(schemaType));
                    m_curView = new DataView(m_curSchema);
                    m_curRow = (m_curView.Count > 0 ? 0 : POS_UNKNOWN);
                    m_finder = null;
                    conn.Close();
                    return (m_curSchema != null);
                }
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool IsOpen()
        {
            try
            {
                // Open only means a DataSet exists, even one with no tables after a failed fill,
                // because doOpen creates it before filling.
                return (m_ds != null);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool Close()
        {
            try
            {
                // m_props belongs to the base class; m_filter and m_sort are not reset here, so
                // they apply to the next Open.
                m_props.Clear();
                m_curRow = POS_UNKNOWN;
                m_finder = null;
                m_curView = null;
                m_curSchema = null;
                m_ds = null;
                m_da = null;
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool Edit()
        {
            // SetFieldValue edits rows in place, so there is no edit mode to enter and this always
            // reports success.
            try
            {
                // no support
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool Update()
        {
            try
            {
                return doUpdate();
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool CancelUpdate()
        {
            try
            {
                // RejectChanges reverts every table in the DataSet to its state at the last
                // AcceptChanges, which the fill and each row written by an adapter update perform,
                // so it undoes more than the current row.
                m_ds.RejectChanges();
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool Delete()
        {
            try
            {
                return doDelete();
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool SetFieldValue(object field, object val)

        {
            try
            {
                // The position check comes first, so a write at BOF, at EOF or at an unknown
                // position fails before any row is touched.
                checkCurrentPosIsValid();
                Type T = field.GetType();
                // The field must be a boxed int (a column index) or a string (a column name); any
                // other type, even long or short, is rejected, and a null field fails in GetType
                // and also returns false.
                if (!T.Equals(typeof(int)) && !T.Equals(typeof(string)))
                {
                    throw new Exception(Strings.STR_RS_INVALID_FIELD);
                }
                DataRowView curRow = getCurrentRow();
                // BeginEdit and EndEdit wrap the assignment so the value is committed to the row
                // and becomes a pending change for the next Update.
                curRow.BeginEdit();
                if (field is int)
                {
                    curRow[Convert.ToInt32(field)] = val;
                }
                else
                {
                    curRow[Convert.ToString(field)] = val;
                }
                curRow.EndEdit();
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public object GetFieldValue(object field)

        {
            try
            {
                // Values are read only at a real row position; BOF, EOF and unknown throw here and
                // the method returns null.
                checkCurrentPosIsValid();
                Type T = field.GetType();
                if (!T.Equals(typeof(int)) && !T.Equals(typeof(string)))
                {
                    throw new Exception(Strings.STR_RS_INVALID_FIELD);
                }
                DataRowView curRow = getCurrentRow();
                if (field is int)
                {
                    return curRow[Convert.ToInt32(field)];
                }
                else
                {
                    return curRow[Convert.ToString(field)];
                }
            }
            catch (IndexOutOfRangeException e)
            {
                // An out-of-range column index is logged with the field error text. Every failure
                // returns null, while a database NULL comes back as DBNull.Value.
                logError(Strings.STR_RS_INVALID_FIELD + ": " + e.Message);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return null;
        }

        // K3_Recordset
        public bool IsFieldNull(object field)
        {
            // A failed read returns null, not DBNull.Value, so an error reports false here.
            return (GetFieldValue(field) == DBNull.Value);
        }

        // K3_Recordset
        public bool IsFieldEmpty(object field)
        {
            string val = GetFieldValue(field) as string;
            // True only for a value that is an empty string: "" gives true, while DBNull,
            // non-string values and failed reads give false.
            return (val == null ? false : String.IsNullOrEmpty(val));
        }

        // K3_RecordsetCommon
        public int GetFieldCount()
        {
            try
            {
                // Counts the columns of the underlying table; on a closed recordset the view is
                // null and the exception yields 0.
                return m_curView.Table.Columns.Count;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
        }

        // K3_RecordsetCommon
        public AdoFieldInfo GetFieldInfo(object field)

        {
            try
            {
                // The schema is not cached: each call runs the query on the server again in
                // schema-only mode through getCurrentTableSchema.
                return getFieldInfo(getCurrentTableSchema(), field);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return null;
        }

        // K3_RecordsetCommon
        public int GetFieldPropCount(object field)

        {
            try
            {
                // Extended properties come from the in-memory DataColumn, not from the server
                // schema; getTableColumn resolves the index or name and may return null, which
                // counts as zero.
                DataColumn c = getTableColumn(m_curView.Table, field);
                return ((null != c) ? c.ExtendedProperties.Count : 0);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
        }

        // K3_RecordsetCommon
        public object GetFieldPropValue(object field, string propName)

        {
            try
            {
                DataColumn c = getTableColumn(m_curView.Table, field);
                // ExtendedProperties is a Hashtable-based PropertyCollection, so an unknown
                // property name yields null, not an exception.
                return ((null != c) ? c.ExtendedProperties[propName] : null);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return null;
        }

        // K3_RecordsetCommon
        public object GetFieldPropValue(object field, int propIndex)

        {
            try
            {
                // Index-based property access throws this namespace's NotSupportedException, which
                // is logged before null is returned.
                throw new NotSupportedException();
            }
            catch (Exception e)
            {
                logError(e);
            }
            return null;
        }

        // K3_RecordsetCommon
        public string GetFieldPropName(object field, int propIndex)

        {
            try
            {
                throw new NotSupportedException();
            }
            catch (Exception e)
            {
                logError(e);
            }
            return null;
        }

        // K3_RecordsetCommon
        public int GetRecordCount()
        {
            try
            {
                // Counts only the rows visible through the current filter, not every row in the
                // table.
                return m_curView.Count;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
        }

        // K3_RecordsetCommon
        public int GetLockType()
        {
            try
            {
                // A fixed value; SetLockType never changes it.
                return LOCKTYPE_OPTIMISTIC;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return Utils.INVALID_VALUE;
        }

        // K3_RecordsetCommon
        public bool SetLockType(int lockType)
        {
            try
            {
                return false;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public int GetCursorType()
        {
            try
            {
                return CURSORTYPE_UNKNOWN;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return Utils.INVALID_VALUE;
        }

        // K3_RecordsetCommon
        public bool SetCursorType(int cursorType)
        {
            try
            {
                return false;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public int GetCursorLocation()
        {
            try
            {
                return CURSORLOC_NONE;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return Utils.INVALID_VALUE;
        }

        // K3_RecordsetCommon
        public bool SetCursorLocation(int cursorLoc)
        {
            try
            {
                return false;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public int GetCacheSize()
        {
            try
            {
                return 0;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
        }

        // K3_RecordsetCommon
        public bool SetCacheSize(int nSize)
        {
            try
            {
                return false;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public int GetPageCount()
        {
            try
            {
                return m_maxPages;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
        }

        // K3_RecordsetCommon
        public int GetAbsolutePage()
        {
            try
            {
                return m_curPage;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
        }

        // K3_RecordsetCommon
        public bool SetAbsolutePage(int nPage)
        {
            try
            {
                // Accepts only 0 <= nPage < m_maxPages; storing the page does not move m_curRow.
                if (nPage >= 0 && nPage < m_maxPages)
                {
                    m_curPage = nPage;
                    return true;
                }
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public int GetPageSize()
        {
            try
            {
                return m_pageSize;
            }
            catch (Exception e)
            {
                logError(e);
            }
            // m_pageSize starts at 0 in the constructor, and 1 is only the fallback on error.
            return 1;
        }

        // K3_RecordsetCommon
        public bool SetPageSize(int nSize)
        {
            try
            {
                return false;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public int GetAbsolutePosition()
        {
            try
            {
                // Positions are one-based and bookmarks are zero-based view indexes: row index 4
                // reports position 5, and the EOF sentinel -3 reports -2.
                return GetBookmark() + 1;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
        }

        // K3_RecordsetCommon
        public bool SetAbsolutePosition(int nPosition)
        {
            try
            {
                // SetAbsolutePosition(1) stores bookmark 0, the first row of the view.
                return SetBookmark(nPosition - 1);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public int GetBookmark()
        {
            try
            {
                return m_curRow;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return Utils.INVALID_VALUE;
        }

        // K3_RecordsetCommon
        public bool SetBookmark(int bookmark)
        {
            try
            {
                // There is no range check, so any integer is stored, and a bad index fails only
                // when a later field access reaches getCurrentRow. Bookmarks are view indexes, so
                // one taken before SetFilter, SetSort or a delete may name a different row
                // afterwards.
                m_curRow = bookmark;
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public string GetAsString(string colDelim, string rowDelim, string nullRep, int numRows)
        {
            try
            {
                string output = String.Empty;
                // A closed recordset yields an empty string; null is returned only after an
                // exception.
                if (m_curView != null)
                {
                    DataTable dt = m_curView.Table;
                    // A numRows of zero or less means all rows, and a larger value is capped at
                    // the view count: numRows 10 over 3 visible rows prints 3.
                    numRows = (numRows <= 0 ? m_curView.Count : Math.Min(numRows, m_curView.Count));
                    for (int n = 0; n < numRows; n++)
                    {
                        DataRowView rowView = m_curView[n];
                        // Values follow the filter and sort order. Every value is followed by
                        // colDelim, the last one too, and every row by rowDelim, so rows (a,b) and
                        // (c,d) with "," and ";" give "a,b,;c,d,;".
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            object val = rowView[dt.Columns[i].ColumnName];
                            if (val == DBNull.Value)
                            {
                                output += nullRep;
                            }
                            else
                            {
                                output += val.ToString();
                            }
                            output += colDelim;
                        }
                        output += rowDelim;
                    }
                    // The dump leaves the cursor after the last row, so a MoveFirst or SetBookmark
                    // is needed before fields can be read again.
                    m_curRow = POS_EOF;
                }
                return output;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return null;
        }

        // K3_RecordsetCommon
        public bool IsBof()
        {
            try
            {
                return (m_curRow == POS_BOF);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool IsEof()
        {
            try
            {
                return (m_curRow == POS_EOF);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool IsUnknown()
        {
            try
            {
                return (m_curRow == POS_UNKNOWN);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool MoveFirst()
        {
            try
            {
                // An empty view leaves the cursor at EOF and returns false, so a loop that runs
                // while !IsEof() after MoveFirst never enters its body.
                if (m_curView.Count == 0)
                {
                    m_curRow = POS_EOF;
                    return false;
                }
                m_curRow = 0;
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool MoveLast()
        {
            try
            {
                // An empty view sets BOF, the counterpart of MoveFirst setting EOF.
                if (m_curView.Count == 0)
                {
                    m_curRow = POS_BOF;
                    return false;
                }
                m_curRow = m_curView.Count - 1;
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool MoveNext()
        {
            try
            {
                // Stepping from an unknown position or from EOF throws; the exception is logged
                // and false comes back.
                if (IsUnknown())
                {
                    throw new Exception(Strings.STR_RS_UNKNOWN_POS);
                }
                if (IsEof())
                {
                    throw new Exception(Strings.STR_RS_EOF_POS);
                }
                m_curRow = (IsBof() ? 0 : m_curRow + 1);
                // Passing the last index becomes the EOF sentinel: with 3 rows, index 2 steps to
                // 3, which is replaced by -3, and MoveNext returns false.
                if (m_curRow >= m_curView.Count)
                {
                    m_curRow = POS_EOF;
                }
                return (m_curRow != POS_EOF);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool MovePrevious()
        {
            try
            {
                if (IsUnknown())
                {
                    throw new Exception(Strings.STR_RS_UNKNOWN_POS);
                }
                if (IsBof())
                {
                    throw new Exception(Strings.STR_RS_BOF_POS);
                }
                m_curRow = (IsEof() ? m_curView.Count : m_curRow) - 1;
                // Stepping below index 0 becomes BOF and returns false.
                if (m_curRow < 0)
                {
                    m_curRow = POS_BOF;
                }
                return (m_curRow != POS_BOF);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool FindFirst(string s, int nDir)
        {
            try
            {
                // m_curView must exist; on a closed recordset this dereference throws and the
                // method returns false.
                if (m_curView.Table != null)
                {
                    // The search condition is ANDed with the current filter so a find sees only
                    // the rows the view shows: filter "Qty > 0" and s "Name = 'A'" give "Qty > 0
                    // AND (Name = 'A')".
                    string curFilter = m_filter;
                    if (!String.IsNullOrEmpty(curFilter))
                    {
                        curFilter += " AND ";
                    }
                    curFilter += "(" + s + ")";
                    // A separate view over the same table leaves m_curView and m_curRow untouched;
                    // this view has no sort expression, and FindIterator receives nDir to walk it.
                    DataView view = new DataView(m_curView.Table) { RowFilter = curFilter };
                    m_finder = new FindIterator(view, nDir);
                    // Until the search ends, getCurrentRow serves the finder's row, but field
                    // access still requires m_curRow to hold a valid position. A search that
                    // finds nothing ends at once.
                    bool found = m_finder.First();
                    if (!found)
                    {
                        m_finder = null;
                    }
                    return found;
                }
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool FindNext()
        {
            try
            {
                if (m_finder != null)
                {
                    bool found = m_finder.Next();
                    // Clearing the finder after the last match sends field access back to
                    // m_curView[m_curRow].
                    if (!found)
                    {
                        m_finder = null;
                    }
                    return found;
                }
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool SetFilter(string f)
        {
            try
            {
                // The expression is stored before the view is touched, so it is kept even without
                // a view and the next open applies it.
                m_filter = f;
                if (m_curView != null)
                {
                    m_curView.RowFilter = m_filter;
                    // Row indexes change under a new filter, so the cursor restarts at row 0, or
                    // becomes unknown (not EOF) when nothing matches; the page resets too.
                    m_curRow = (m_curView.Count > 0 ? 0 : POS_UNKNOWN);
                }
                m_curPage = 0;
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool SetSort(string s)
        {
            try
            {
                m_sort = s;
                if (m_curView != null)
                {
                    // Sorting reorders the view, so the cursor and page are reset the same way as
                    // in SetFilter.
                    m_curView.Sort = s;
                    m_curRow = (m_curView.Count > 0 ? 0 : POS_UNKNOWN);
                }
                m_curPage = 0;
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool Requery()
        {
            try
            {
                // Utils.INVALID_VALUE keeps the command type of the last Open; a new DataSet
                // replaces the old one, so unsaved edits are lost.
                return doOpen(Utils.INVALID_VALUE);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool Resync()
        {
            try
            {
                // Local changes are rejected before the query runs again; a null m_ds makes this
                // throw, so Resync on a closed recordset returns false.
                m_ds.RejectChanges();
                return doOpen(Utils.INVALID_VALUE);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool NextRecordset()
        {
            try
            {
                // A batch of several SELECT statements fills one DataTable per result set. This
                // moves to the next one and builds a fresh view with the stored sort and filter,
                // returning false after the last.
                if (m_curRecordset + 1 < m_ds.Tables.Count)
                {
                    m_curRecordset++;
                    m_curView = new DataView(m_ds.Tables[m_curRecordset])
                                {
                                    Sort = m_sort,
                                    RowFilter = m_filter
                                };
                    // An empty result set leaves the cursor unknown, not at EOF, and a find over
                    // the earlier result set ends.
                    m_curRow = (m_curView.Count > 0 ? 0 : POS_UNKNOWN);
                    m_finder = null;
                    return true;
                }
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_RecordsetCommon
        public bool Execute(AdoCommandImpl cmd)

        {
            try
            {
                return cmd.Execute();
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool OpenXML(string xmlPath)
        {
            try
            {
                // A DTD makes the reader throw, and the null resolver keeps it from fetching
                // external resources.
                XmlReaderSettings settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };
                using (XmlReader reader = XmlReader.Create(xmlPath, settings))
                {
                    // Reads into the existing m_ds, so the recordset must already be open;
                    // m_curView is not rebuilt here.
                    m_ds.ReadXml(reader);
                }
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        // K3_Recordset
        public bool SaveXML(string xmlPath)
        {
            try
            {
                // WriteXml with no mode writes the data of every table in the DataSet without an
                // inline schema.
                m_ds.WriteXml(xmlPath);
                return true;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return false;
        }

        private bool doOpen(int cmdType)
        {
            // The delegate captures bRet so a fill error can mark failure without throwing.
            bool bRet = true;
            SqlConnection conn = null;
            // RepeatAction receives the work delegate and a second delegate that hands conn back
            // to m_db; when the caller gives up, the exception leaves it and Open returns false.
            RepeatAction action = new RepeatAction(this, me =>
            {
                // A fresh DataSet is made each time the delegate runs, so a retry never fills into
                // a dataset left by an earlier attempt, and a find over the old rows ends.
                m_ds = new DataSet();
                m_finder = null;
                if (cmdType != Utils.INVALID_VALUE)
                {
                    // The converted type is stored in the base field m_cmdType, so Requery and
                    // Resync reuse it; internalGetQuery reads it.
                    m_cmdType = Utils.toCommandTypeFromOpenType(cmdType);
                }
                conn = m_db.getConnection();
                m_da = new SqlDataAdapter(internalGetQuery(), conn);
                // Filled rows become Unchanged, so a later Update sends only the edits made after
                // the fill.
                m_da.AcceptChangesDuringFill = true;
                // The query joins the transaction open on m_db, if there is one; SqlClient rejects
                // a command whose Transaction doesn't match one pending on its connection.
                m_da.SelectCommand.Transaction = m_db.Transaction;
                m_da.SelectCommand.CommandType = m_cmdType;
                try
                {
                    // Fill puts each result set of the batch into its own table.
                    m_da.Fill(m_ds);
                }
                catch (Exception e)
                {
                    // The error is logged with the command text and handled here without being
                    // rethrown, so RepeatAction never receives it; any tables filled before the
                    // error are still used below.
                    logError("Ошибка\n" + e.Message + "\nво время выполнения SQL-запроса\n" + m_da.SelectCommand.CommandText);
                    bRet = false;
                }
                // When there are no tables, no view is left over the previous rows.
                if (m_ds.Tables.Count > 0)
                {
                    m_curRecordset = 0;
                    m_curView = new DataView(m_ds.Tables[m_curRecordset])
                                {
                                    Sort = m_sort,
                                    RowFilter = m_filter
                                };
                    // A new fill starts at row 0, or at an unknown position when the first result
                    // set is empty.
                    m_curRow = (m_curView.Count > 0 ? 0 : POS_UNKNOWN);
                    m_curPage = m_maxPages = 0;
                }
                else
                {
                    m_curView = null;
                    m_curRow = POS_UNKNOWN;
                }
            },
            me =>
            {
                m_db.ReleaseConnection(conn);
            },
            Strings.STR_ERROR_REPEAT);
            if (action.m_stop)
            {
                bRet = false;
            }
            return bRet;
        }

        private bool doUpdate()

        {
            // SqlCommandBuilder derives its statements from m_da.SelectCommand, which needs a
            // primary key or unique column in the result.
            using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(m_da))
            {
                SqlConnection conn = null;
                new RepeatAction(this, me =>
                {
                    conn = m_db.getConnection();
                    // The insert and update commands get the same transaction and connection as
                    // this pass of the delegate.
                    m_da.InsertCommand = cmdBuilder.GetInsertCommand();
                    m_da.InsertCommand.Transaction = m_db.Transaction;
                    m_da.InsertCommand.Connection = conn;
                    m_da.UpdateCommand = cmdBuilder.GetUpdateCommand();
                    m_da.UpdateCommand.Transaction = m_db.Transaction;
                    m_da.UpdateCommand.Connection = conn;
                    // Update(DataSet) works on the table mapped to the default name "Table", which
                    // is the first result set, and accepts each row it writes back.
                    m_da.Update(m_ds);
                },
                me =>
                {
                    m_db.ReleaseConnection(conn);
                },
                Strings.STR_ERROR_REPEAT);
            }
            return true;
        }

        private bool doDelete()

        {
            // The same position rules as for field access apply before anything is deleted.
            checkCurrentPosIsValid();
            // A deleted row leaves the view's current rows, so later indexes shift down by one:
            // deleting index 2 of 5 leaves m_curRow 2 on the former index 3, and deleting the last
            // row leaves m_curRow equal to the new count.
            getCurrentRow().Delete();
            using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(m_da))
            {
                SqlConnection conn = null;
                new RepeatAction(this, me =>
                {
                    conn = m_db.getConnection();
                    m_da.DeleteCommand = cmdBuilder.GetDeleteCommand();
                    m_da.DeleteCommand.Transaction = m_db.Transaction;
                    m_da.DeleteCommand.Connection = conn;
                    // This Update sends every pending change in the first table, not only the
                    // deletion.
                    m_da.Update(m_ds);
                },
                me =>
                {
                    m_db.ReleaseConnection(conn);
                },
                Strings.STR_ERROR_REPEAT);
            }
            return true;
        }

        private void checkCurrentPosIsValid()

        {
            // Rejects only the three sentinels; an index past the end of the view passes here and
            // fails later in getCurrentRow.
            if (IsUnknown())
            {
                throw new Exception(Strings.STR_RS_UNKNOWN_POS);
            }
            if (IsBof())
            {
                throw new Exception(Strings.STR_RS_BOF_POS);
            }
            if (IsEof())
            {
                throw new Exception(Strings.STR_RS_EOF_POS);
            }
        }

        private DataTable getCurrentTableSchema()
        {
            DataTable schemaTable = null;
            // The query runs again with CommandBehavior.SchemaOnly, which returns column metadata
            // but no rows, with the command type of the last open.
            if (m_curView.Table != null)
            {
                SqlConnection conn = null;
                new RepeatAction(this, me =>
                {
                    conn = m_db.getConnection();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = GetQuery();
                        cmd.CommandType = m_cmdType;
                        cmd.Transaction = m_db.Transaction;
                        using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            // GetSchemaTable gives one row per result column, and getFieldInfo
                            // reads its input from that table.
                            schemaTable = reader.GetSchemaTable();
                        }
                    }
                },
                me =>
                {
                    m_db.ReleaseConnection(conn);
                },
                Strings.STR_ERROR_REPEAT);
            }
            // schemaTable stays null when the view has no table or the delegate never completes.
            return schemaTable;
        }

        private DataRowView getCurrentRow()
        {
            // An active find takes over the cursor: the finder's row is used instead of
            // m_curView[m_curRow].
            return (m_finder == null ? m_curView[m_curRow] : m_finder.CurrentRow);
        }

    }
}
