/*
 * Provides a command object over one SqlCommand. Text, timeout, type and parameters are set on it,
 * and ExecuteEx borrows a connection and the current transaction from the attached database for
 * each run. The run goes through RepeatAction with two steps: an operation step that executes the
 * command, and a second step that detaches the command and hands the connection back to the
 * database. The affected-row count is kept between calls for GetAffectedRecordCount, and the
 * property-list members are not supported.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace K3AdoNetImpl
{
    /// <summary>
    /// Implements Ado.Command concept, based on SqlCommand object.
    /// </summary>
    public class AdoCommandImpl : AdoBaseImpl
    {
        public enum ParameterPropertyType
        {
            eName = 0,
            eType,
            eSize,
            eDirection,
            eScale,
            ePrecision,
            eAttributes
        }

        private SqlCommand m_cmd;
        private AdoDatabaseImpl m_db;
        /// <summary>
        /// Holds the result of the last ExecuteEx: the number of rows affected, 0 for statements
        /// that affect none, or Utils.INVALID_VALUE after a failure.
        /// </summary>
        private int m_numAffectedRecords;

        public AdoCommandImpl()
        {
            m_cmd = new SqlCommand();
            m_numAffectedRecords = 0;
        }

        public void SetDatabase(AdoDatabaseImpl db)
        {
            m_db = db;
        }

        public int Timeout
        {
            get { return m_cmd.CommandTimeout; }
            set { m_cmd.CommandTimeout = value; }
        }

        public string Text
        {
            get { return m_cmd.CommandText; } 
            set { m_cmd.CommandText = value; }
        }

        /// <summary>
        /// Exposed as an integer code; Utils translates it to and from the SqlCommand CommandType.
        /// </summary>
        public int CommandType 
        { 
            get { return Utils.fromCommandType(m_cmd.CommandType); }
            set { m_cmd.CommandType = Utils.toCommandType(value); }
        }

        public int GetParameterCount()
        {
            return m_cmd.Parameters.Count;
        }

        public int GetAffectedRecordCount()
        {
            return m_numAffectedRecords;
        }

        /// <summary>
        /// These four property members throw NotSupportedException straight to the caller, and
        /// unlike the other members the exception is not logged.
        /// </summary>
        public int GetPropCount()
        {
            throw new NotSupportedException();
        }

        public string GetPropName(int idx)
        {
            throw new NotSupportedException();
        }

        public int GetPropType(int idx)
        {
            throw new NotSupportedException();
        }

        public object GetPropValue(int idx)
        {
            throw new NotSupportedException();
        }

        public bool AddParameter(string name, int nType, int nDirection, int nSize,
            int nPrecision, int nScale, object value)
        {
            try
            {
                // The type and direction codes are mapped through Utils. The byte casts keep only
                // the low eight bits, so a precision of 300 is stored as 44. Any failure is logged
                // and gives false.
                m_cmd.Parameters.Add(new SqlParameter { ParameterName = name, DbType = Utils.toDbType(nType),
                    Direction = Utils.toParameterDir(nDirection),
                    Size = nSize, Precision = (byte)nPrecision, Scale = (byte)nScale, Value = value });
                return true;
            }
            catch (Exception x)
            {
                logError(x);
            }

            return false;
        }

        public object GetParameterProperty(int paramIndex, ParameterPropertyType propType)
        {
            try
            {
                SqlParameter param = m_cmd.Parameters[paramIndex];
                switch(propType)
                {
                    case ParameterPropertyType.eName: return param.ParameterName;
                    case ParameterPropertyType.eType: return Utils.fromDbType(param.DbType);
                    case ParameterPropertyType.eSize: return param.Size;
                    case ParameterPropertyType.eDirection: return (int)param.Direction;
                    case ParameterPropertyType.eScale: return (int)param.Scale;
                    case ParameterPropertyType.ePrecision: return (int)param.Precision;
                    // Asking for attributes throws inside the try, so the error is logged and the
                    // method returns null, as it also does for an invalid index.
                    case ParameterPropertyType.eAttributes: throw new NotSupportedException();
                }
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public object GetParameterValue(int paramIndex)
        {
            try
            {
                return m_cmd.Parameters[paramIndex].Value;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return null;
        }

        public bool SetParameterValue(int paramIndex, object val)
        {
            try
            {
                m_cmd.Parameters[paramIndex].Value = val;
            }
            catch (Exception x)
            {
                logError(x);
                return false;
            }
            return true;
        }


        public bool Execute()
        {
            return ExecuteEx() != Utils.INVALID_VALUE;
        }

        public int ExecuteEx()
        {
            SqlConnection conn;

            try
            {
                // conn is declared outside the lambdas so that the release step can close the
                // connection the operation step opened.
                conn = null;
                new RepeatAction(this,
                    // --- Operation
                    new RepeatAction.OperationExecutor(me =>
                    {
                        // Inside a transaction, the database returns its transaction connection
                        // and m_db.Transaction attaches the matching SqlTransaction, so the
                        // command runs inside that transaction.
                        conn = m_db.getConnection();
                        m_cmd.Connection = conn;
                        m_cmd.Transaction = m_db.Transaction;
                        bool failed = false;
                        // Errors from the query itself are handled here: they are logged with the
                        // command text and not thrown, so they do not leave the operation step.
                        // Errors while obtaining the connection do leave it.
                        try
                        {
                            m_numAffectedRecords = m_cmd.ExecuteNonQuery();
                        }
                        catch (Exception x)
                        {
                            failed = true;
                            logError("Ошибка \n" + x.Message + "\nво время выполнения SQL-запроса\n" + m_cmd.CommandText);
                            m_numAffectedRecords = Utils.INVALID_VALUE;
                        }
                        // ExecuteNonQuery возвращает -1 для запросов, не затрагивающих записи;
                        // в этом случае возвращаем 0. Если же возникло исключение,
                        // значение -1 сохраняется.
                        if (m_numAffectedRecords == Utils.INVALID_VALUE)
                        {
                            if (!failed)
                            {
                                m_numAffectedRecords = 0;
                            }
                        }
                    }),
                    new RepeatAction.OperationExecutor(me =>
                    {
                        // Detaching the connection and transaction first keeps the command from
                        // holding a closed connection or a finished transaction; ReleaseConnection
                        // leaves the transaction connection open.
                        m_cmd.Connection = null;
                        m_cmd.Transaction = null;
                        m_db.ReleaseConnection(conn);
                    }),
                    Strings.STR_ERROR_REPEAT);
            }
            catch (Exception x)
            {
                // An exception that escapes RepeatAction, such as one from opening the connection,
                // marks the run as failed.
                m_numAffectedRecords = Utils.INVALID_VALUE;
                logError(x);
            }
            return m_numAffectedRecords;
        }

        public bool RefreshParameters()
        {
            try
            {
                // Only empties the parameter collection, so every parameter has to be added again
                // before the next run.
                m_cmd.Parameters.Clear();
                return true;
            }
            catch (Exception x)
            {
                logError(x);
            }
            return false;
        }
    }
}
