/*
 * Represents a database as a stored SQL Server connection string rather than a live connection.
 * Open checks the string by opening and closing a test connection, and a non-null builder then
 * means the database is open. Commands ask getConnection for a connection and give it back through
 * ReleaseConnection, which closes per-call connections but leaves the transaction connection open.
 * BeginTransaction opens one dedicated connection that commands share until CommitTransaction or
 * RollbackTransaction closes it. Connection-string keys and values can also be read and written by
 * name or by index.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace K3AdoNetImpl
{
    public class AdoDatabaseImpl : AdoBaseImpl
    {
        /// <summary>
        /// Null when the database is closed. IsOpen, getConnection and the connection-string
        /// members all depend on it.
        /// </summary>
        private SqlConnectionStringBuilder m_connBuilder;
        private SqlTransaction m_trans;
        /// <summary>
        /// Set only while a transaction is running; getConnection hands it to every command so that
        /// they all join the transaction.
        /// </summary>
        private SqlConnection m_transConn;
        private int m_numAffectedRecords;

        public AdoDatabaseImpl()
        {
        }

        public bool Open(string connString, string userId, string userPwd)
        {
            try
            {
                m_connBuilder = new SqlConnectionStringBuilder(connString);
                // A null user id or password keeps whatever the connection string already
                // contains, while a non-null one replaces it.
                if (userId != null)
                {
                    m_connBuilder.UserID = userId;
                }
                if (userPwd != null)
                {
                    m_connBuilder.Password = userPwd;
                }
                return validateConnection();
            }
            catch (Exception x)
            {
                // Clearing the builder after a failed check leaves the object closed, so IsOpen
                // reports false.
                m_connBuilder = null;
                logError(x);
            }
            return false;
        }

        public void Close()
        {
            try
            {
                // A pending transaction is committed, not rolled back, when the database is
                // closed.
                if(m_trans != null)
                {
                    CommitTransaction();
                }
                m_connBuilder = null;
            }
            catch (Exception x)
            {
                m_connBuilder = null;
                logError(x);
            }
        }

        public bool IsOpen()
        {
            try
            {
                return m_connBuilder != null;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        public void ReleaseConnection(SqlConnection conn)
        {
            try
            {
                // The transaction connection is skipped because later commands in the same
                // transaction still need it.
                if (conn != null && conn != m_transConn)
                {
                    conn.Close();
                }
            }
            catch (Exception x)
            {
                logError(x);
            }
        }

        public int BeginTransaction(int isolationLevel)
        {
            try
            {
                m_transConn = new SqlConnection(m_connBuilder.ConnectionString);
                m_transConn.Open();
                // The transaction is started only on an open connection; otherwise the connection
                // is dropped and eFailure is returned.
                if(m_transConn.State == ConnectionState.Open)
                {
                    m_trans = m_transConn.BeginTransaction(Utils.toIsolationLevel(isolationLevel));
                    return (int)ErrorCode.eOk;
                }
                m_transConn.Close();
                m_transConn = null;
            }
            catch(Exception x)
            {
                if (m_transConn != null)
                {
                    m_transConn.Close();
                }
                m_transConn = null;
                m_trans = null;
                logError(x);
            }
            return (int)ErrorCode.eFailure;
        }

        public int CommitTransaction()
        {
            try
            {
                // With no transaction running, the method returns eFailure.
                if (m_trans != null)
                {
                    m_trans.Commit();
                    return (int)ErrorCode.eOk;
                }
            }
            catch(Exception x)
            {
                logError(x);
            }
            finally
            {
                // Runs after both success and failure, so the transaction connection is closed and
                // the transaction state cleared even when Commit throws.
                if(m_transConn != null)
                {
                    m_transConn.Close();
                }
                m_transConn = null;
                m_trans = null;
            }
            return (int)ErrorCode.eFailure;
        }

        public int RollbackTransaction()
        {
            try
            {
                // Mirrors CommitTransaction: with no transaction it gives eFailure, and the
                // finally block clears the transaction state whatever the outcome.
                if (m_trans != null)
                {
                    m_trans.Rollback();
                    return (int)ErrorCode.eOk;
                }
            }
            catch (Exception x)
            {
                logError(x);
            }
            finally
            {
                if (m_transConn != null)
                {
                    m_transConn.Close();
                }
                m_transConn = null;
                m_trans = null;
            }
            return (int)ErrorCode.eFailure;
        }

        public void SetConnectionString(string s)
        {
            try
            {
                m_connBuilder.ConnectionString = s;
            }
            catch (Exception x)
            {
                logError(x);
            }
        }

        public string GetConnectionString()
        {
            try
            {
                return m_connBuilder.ConnectionString;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return string.Empty;
        }

        public void SetConnectionTimeout(int timeout)
        {
            try
            {
                m_connBuilder.ConnectTimeout = timeout;
            }
            catch (Exception x)
            {
                logError(x);
            }
        }

        public int GetCountConnProp()
        {
            try
            {
                return m_connBuilder.Keys.Count;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return 0;
        }

        public string GetConnNameProp(int idx)
        {
            try
            {
                // The index is a position in the builder's key enumeration, while
                // GetConnValueProp(int) uses a position in its value enumeration.
                return m_connBuilder.Keys.OfType<string>().ToList()[idx];
            }
            catch (Exception x)
            {
                logError(x);
            }
            return string.Empty;
        }

        public object GetConnValueProp(int idx)
        {
            try
            {
                return m_connBuilder.Values.OfType<object>().ToList()[idx];
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public object GetConnValueProp(string name)
        {
            try
            {
                return m_connBuilder[name];
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public bool SetConnValueProp(string name, object val)
        {
            try
            {
                m_connBuilder[name] = val;
                return true;
            }
            catch(Exception x)
            {
                logError(x);
            }
            return false;
        }

        public bool SetConnValueProp(int idx, object val)
        {
            try
            {
                // An out-of-range index is logged and yields an empty name, which is then passed
                // on to the name-based setter.
                string name = GetConnNameProp(idx);
                return SetConnValueProp(name, val);
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }

        public bool Execute(string strExec)
        {
            return ExecuteEx(strExec) != Utils.INVALID_VALUE;
        }

        public int GetRecordsAffected()
        {
            return m_numAffectedRecords;
        }

        public int ExecuteEx(string strExec)
        {
            try
            {
                // A fresh command bound to this database runs the text, so it uses the transaction
                // connection when one is open. Its errors are logged through that command's own
                // events and last error, not this object's.
                AdoCommandImpl cmdex = new AdoCommandImpl();
                cmdex.SetDatabase(this);
                cmdex.Text = strExec;
                m_numAffectedRecords = cmdex.ExecuteEx();
            }
            catch (Exception x)
            {
                m_numAffectedRecords = Utils.INVALID_VALUE;
                logError(x);
            }
            return m_numAffectedRecords;
        }

        #region For friend classes
        public SqlTransaction Transaction
        {
            get
            {
                return m_trans;
            }
        }

        internal SqlConnection getConnection()
        {
            // During a transaction, every caller gets the same shared connection.
            if (m_transConn != null)
            {
                return m_transConn;
            }
            if (m_connBuilder != null)
            {
                // Outside a transaction, each call opens a new connection, which the caller must
                // return through ReleaseConnection.
                SqlConnection conn = new SqlConnection(m_connBuilder.ConnectionString);
                conn.Open();
                if(conn.State == ConnectionState.Open)
                {
                    return conn;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Any failure to connect throws out to Open, which logs it; reaching the end means the
        /// connection succeeded.
        /// </summary>
        private bool validateConnection()
        {
            using (SqlConnection conn = new SqlConnection(m_connBuilder.ConnectionString))
            {
                conn.Open();
                conn.Close();
            }
            return true;
        }

    }
}
