/*
 * Reads query results forward only through a live SqlDataReader, which keeps its connection from
 * m_db until Close. m_curReaderStatus is POS_UNKNOWN before an open, POS_BOF right after a query
 * that returned rows, and POS_EOF when Read runs out or the result is empty. doOpen runs the query
 * and takes the connection, resetReader reruns it on that same connection, and moveReader advances
 * with Read. Field reads go straight to the reader's current row, and failures are logged and
 * reported as false, null or zero.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace K3AdoNetImpl
{
    public class AdoRecordsetROImpl : AdoRecordsetCommonImpl
    {

        // special row positions
        private static int POS_UNKNOWN = -1;
        /// <summary>
        /// These are the same negative sentinels as in the buffered recordset, applied to the
        /// reader's state instead of a row index.
        /// </summary>
        private static int POS_BOF = -2;
        private static int POS_EOF = -3;

        /// <summary>
        /// The open reader; by default SqlClient allows one per connection, so it is closed before
        /// the next query runs on m_conn. After OpenSchema it reads the rows of m_curSchema.
        /// </summary>
        private DbDataReader m_dr;
        /// <summary>
        /// The connection is taken from m_db by doOpen and handed back in Close.
        /// </summary>
        private SqlConnection m_conn;
        private string m_filter;
        private string m_sort;
        private int m_curReaderStatus;
        private DataTable m_curSchema;

        public AdoRecordsetROImpl()
        {
            m_dr = null;
            m_conn = null;
            m_curReaderStatus = POS_UNKNOWN;
        }

        // K3_Recordset
        public bool Open(AdoDatabaseImpl db, string strExec, int options)
        {
            try
            {
                // A null db falls back to the database already attached.
                if (db == null)
                {
                    db = m_db;
                }
                if (db == null)
                {
                    throw new Exception(Strings.STR_NO_DATABASE);
                }
                if (IsOpen())
                {
                    Close();
                }
                SetDatabase(db);
                SetQuery(strExec);
                return doOpen(options);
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
                // The schema lookup uses its own connection, so it works even while a reader is
                // open on m_conn.
                using (SqlConnection conn = new SqlConnection(m_db.GetConnectionString()))
                {
                    conn.Open();
                    m_curSchema = conn.GetSchema(Utils.fromSchemaType(schemaType));
                    conn.Close();
                    Close();
                    m_dr = m_curSchema.CreateDataReader();
                    m_curReaderStatus = (m_dr.HasRows ? POS_BOF : POS_EOF);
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
                // Open means a reader exists and hasn't been closed, whether or not rows remain.
                return (m_dr != null && !m_dr.IsClosed);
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
                if (m_dr != null)
                {
                    // The reader is closed before its connection goes back to m_db, because the
                    // connection stays busy while a reader is open on it; with no reader, Close
                    // returns false.
                    m_dr.Close();
                    m_dr = null;
                    m_db.ReleaseConnection(m_conn);
                    m_conn = null;
                    m_curReaderStatus = POS_UNKNOWN;
                    return true;
                }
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
                // Only unknown and EOF are rejected; at BOF no Read has happened yet, so
                // SqlDataReader throws on access and the method returns null.
                if (IsUnknown())
                {
                    throw new Exception(Strings.STR_RS_UNKNOWN_POS);
                }
                if (IsEof())
                {
                    throw new Exception(Strings.STR_RS_EOF_POS);
                }
                Type T = field.GetType();
                if (!T.Equals(typeof(int)) && !T.Equals(typeof(string)))
                {
                    throw new Exception(Strings.STR_RS_INVALID_FIELD);
                }
                if (field is int)
                {
                    // Values come from the reader's current row; a database NULL is DBNull.Value,
                    // while null means failure.
                    return m_dr[Convert.ToInt32(field)];
                }
                else
                {
                    return m_dr[Convert.ToString(field)];
                }
            }
            catch (IndexOutOfRangeException e)
            {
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
            // A failed read returns null, so errors report false.
            return (GetFieldValue(field) == DBNull.Value);
        }

        // K3_Recordset
        public bool IsFieldEmpty(object field)
        {
            string val = GetFieldValue(field) as string;
            // True only for a value that is an empty string.
            return (val == null ? false : String.IsNullOrEmpty(val));
        }

        // K3_RecordsetCommon
        public int GetFieldCount()
        {
            try
            {
                return m_dr.FieldCount;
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
                // GetSchemaTable describes the columns of the current result set, one row per
                // column.
                return getFieldInfo(m_dr.GetSchemaTable(), field);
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
                DataColumn c = getTableColumn(m_dr.GetSchemaTable(), field);
                return ((null != c) ? c.ExtendedProperties.Count : 0);
            }
            catch (Exception e)
            {
                logError(e);
            }
            return 0;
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
        public object GetFieldPropValue(object field, string propName)

        {
            try
            {
                DataColumn c = getTableColumn(m_dr.GetSchemaTable(), field);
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
                throw new NotSupportedException();
            }
            catch (Exception e)
            {
                logError(e);
            }
            return null;
        }

        // K3_RecordsetCommon
        public int GetLockType()
        {
            try
            {
                // The lock type, cursor type and cursor location are constants, and this class has
                // no setters for them.
                return 1;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return Utils.INVALID_VALUE;
        }

        // K3_RecordsetCommon
        public int GetCursorType()
        {
            try
            {
                return 0;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return Utils.INVALID_VALUE;
        }

        // K3_RecordsetCommon
        public int GetCursorLocation()
        {
            try
            {
                return 1;
            }
            catch (Exception e)
            {
                logError(e);
            }
            return Utils.INVALID_VALUE;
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
        public bool SetFilter(string f)
        {
            try
            {
                m_filter = f;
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
                // The query runs again first, so the dump always begins at the first row, whatever
                // the cursor did before, and it uses up the new reader.
                doOpen(Utils.INVALID_VALUE);
                string output = String.Empty;
                int row = 0;
                while (m_dr.Read())
                {
                    // The limit is checked after Read, so with numRows 2 a third row is read and
                    // dropped before the loop stops; zero or less prints every row.
                    if (numRows > 0 && row >= numRows)
                    {
                        break;
                    }
                    // Each value is followed by colDelim and each row by rowDelim, the last ones
                    // included.
                    for (int i = 0; i < m_dr.FieldCount; i++)
                    {
                        object val = m_dr[i];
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
                    row++;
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
                // A reader that hasn't been opened also counts as BOF.
                return (m_curReaderStatus == POS_BOF || IsUnknown());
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
                return (m_curReaderStatus == POS_EOF);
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
                return (m_curReaderStatus == POS_UNKNOWN);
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
                // A forward-only reader can't go back, so MoveFirst reruns the query and reads
                // once. With no rows, the reset sets EOF, moveReader throws, and false comes back.
                return (resetReader() ? moveReader() : false);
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
                // The first MoveNext after Open or NextRecordset lands on the first row, because
                // the reader starts before it.
                return moveReader();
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
                // Passing Utils.INVALID_VALUE keeps the command type of the last Open.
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
                // Nothing is buffered to reject, so this reruns the query just as Requery does.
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
                // NextResult moves to the next result set of the batch, and the reader again sits
                // before its first row, so MoveNext is needed before fields can be read.
                bool ret = m_dr.NextResult();
                if (ret)
                {
                    m_curReaderStatus = (m_dr.HasRows ? POS_BOF : POS_EOF);

                }
                return ret;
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

        private bool doOpen(int cmdType)
        {
            // Every call takes a connection from m_db and stores it in m_conn, which Close later
            // releases; the one taken before goes back to m_db once its reader is closed.
            SqlConnection prevConn = m_conn;
            m_conn = m_db.getConnection();
            // The earlier reader has to be closed before a new command can run.
            if (m_dr != null)
            {
                m_dr.Close();
            }
            m_db.ReleaseConnection(prevConn);
            if (cmdType != Utils.INVALID_VALUE)
            {
                // The converted command type is stored in the base field for later reruns.
                m_cmdType = Utils.toCommandTypeFromOpenType(cmdType);
            }
            SqlCommand cmd = new SqlCommand
            {
                Connection = m_conn,
                Transaction = m_db.Transaction,
                CommandText = internalGetQuery(),
                CommandType = m_cmdType
            };
            m_dr = cmd.ExecuteReader();
            // HasRows tells an empty result apart without reading: rows give BOF and none give
            // EOF.
            m_curReaderStatus = (m_dr.HasRows ? POS_BOF : POS_EOF);
            return (m_dr != null);
        }

        private bool resetReader()
        {
            if (m_dr != null)
            {
                m_dr.Close();
            }
            // Runs the query again on the connection doOpen took, so it works only after Open, with
            // the command type of that open; after OpenSchema the schema rows are read again.
            SqlCommand cmd = new SqlCommand
            {
                Connection = m_conn,
                Transaction = m_db.Transaction,
                CommandText = internalGetQuery(),
                CommandType = m_cmdType
            };
            m_dr = (m_dr is DataTableReader ? m_curSchema.CreateDataReader() : (DbDataReader)cmd.ExecuteReader());
            m_curReaderStatus = (m_dr.HasRows ? POS_BOF : POS_EOF);
            return (m_dr != null);
        }

        private bool moveReader()
        {
            // Reading past the last row sets EOF; moving again from there throws, and the callers
            // log the exception.
            if (IsUnknown())
            {
                throw new Exception(Strings.STR_RS_UNKNOWN_POS);
            }
            if (IsEof())
            {
                throw new Exception(Strings.STR_RS_EOF_POS);
            }
            if (!m_dr.Read())
            {
                m_curReaderStatus = POS_EOF;
                return false;
            }
            // On a row the status is 0, none of the sentinels.
            m_curReaderStatus = 0;
            return true;
        }

    }
}
