/*
 * Reads a whole table forward-only through a data reader and connection that stay open between
 * calls. Init picks the provider, Open sets the data source, starts a SELECT * reader and stores
 * the row count, and Close releases both the reader and the connection. The reader begins before
 * the first row, so MoveFirst or MoveNext must run before a GetFieldValue overload reads a column
 * of the current row by zero-based index.
 */
using System;
using System.Text;
using System.Data.OleDb;

namespace K3IOleDb
{
    public class IOleDbRecordSet
    {
        protected OleDbConnectionStringBuilder m_ConnBuilder;
        protected OleDbDataReader m_Reader;
        protected OleDbConnection m_connection;
        protected int m_RecordCount = -1;

        public IOleDbRecordSet()
        {
        }

        public bool Init(bool bX64)
        {
            m_ConnBuilder = new OleDbConnectionStringBuilder();
            if (bX64)
                m_ConnBuilder.Add("Provider", "Microsoft.ACE.OLEDB.12.0");
            else
                m_ConnBuilder.Add("Provider", "Microsoft.Jet.OLEDB.4.0");
            return true;      
     
        }

        private static string QuoteName(string name)
        {
            // Square brackets keep a name with spaces as one identifier. A closing bracket is
            // doubled and null becomes [], so a]b turns into [a]]b].
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        public bool Open(string PathToBase, string TableName)
        {            
            if (m_connection != null)
            {
                Close();
            }
            m_ConnBuilder.Add("Data Source", PathToBase);
            m_connection = new OleDbConnection(m_ConnBuilder.ConnectionString);            
            OleDbCommand cmd = new OleDbCommand("SELECT * From " + QuoteName(TableName));                       
            cmd.Connection = m_connection;                  
            try
            {
                m_connection.Open();
                m_Reader = cmd.ExecuteReader();
                OleDbCommand cmd1 = new OleDbCommand("SELECT count(*) FROM " + QuoteName(TableName));
                cmd1.Connection = m_connection;
                // The count runs as a second command on the same connection while the reader is
                // still open. A failure in the open, the reader or the count makes Open return
                // false.
                m_RecordCount = (Int32)cmd1.ExecuteScalar();
            }
            catch(Exception ex)
            { 
                Close();
                return false;
            }
            return true;
        }

        public int GetRecordCount()
        {
            // This stays -1 until an Open reaches the count query.
            return m_RecordCount;
        }

        public void MoveFirst()
        {
            m_Reader.Read();
        }

        public bool MoveNext()
        {
            if (m_Reader == null)
            {
                return false;
            }
            return m_Reader.Read();
        }

        public bool GetFieldValue(int FieldID, ref int Value)
        {
            if (m_Reader == null)
            {
                return false;
            }
            // HasRows only shows that the table is not empty, not that Read has moved onto a row.
            // A bad index or an empty table returns false and leaves Value unchanged. This
            // overload also returns false when the column cannot be read as a 32-bit integer.
            if ((FieldID >= 0 && FieldID < m_Reader.FieldCount) && m_Reader.HasRows)
            {
                try
                {
                    Value = m_Reader.GetInt32(FieldID);
                }
                catch (Exception ex)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool GetFieldValue(int FieldID, ref double Value)
        {
            if (m_Reader == null)
            {
               return false;
            }
            if ((FieldID >= 0 && FieldID < m_Reader.FieldCount) && m_Reader.HasRows)
            {
                try
                {
                    Value = m_Reader.GetDouble(FieldID);
                }
                catch (Exception ex)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool GetFieldValue(int FieldID, ref string Value)
        {
            if (m_Reader == null)
            {
               return false;
            }
            if ((FieldID >= 0 && FieldID < m_Reader.FieldCount) && m_Reader.HasRows)
            {
                try
                {
                    Value = m_Reader.GetString(FieldID);
                }
                catch (Exception ex)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Close()
        {
            // The reader is closed before the connection it reads from.
            m_Reader?.Close();
            m_connection.Close();
        }
    }
}
