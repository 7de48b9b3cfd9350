/*
 * Shared ground of the client stand-ins in stubs/OleDb and stubs/SqlClient: a connection, a
 * command and a data reader that hand their work on to Mono.Data.Sqlite. The connection string's
 * Data Source names the database file, which must exist, as the real servers require.
 */
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqliteBridge
{
    public abstract class BridgeConnection : DbConnection
    {
        internal SqliteConnection Inner;

        public override string ConnectionString { get; set; }
        /// <summary>
        /// Always "" in this stub; SqlConnection.Database gives the name of the current database,
        /// or of the one to be used once the connection opens.
        /// </summary>
        public override string Database { get { return ""; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }

        /// <summary>
        /// Gives the Data Source value with backslashes turned into the platform's separator, read
        /// as a file path; SqlConnection.DataSource gives the server instance name as written.
        /// </summary>
        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
                object source;
                builder.TryGetValue("Data Source", out source);
                return Convert.ToString(source).Replace('\\', IO.Path.DirectorySeparatorChar);
            }
        }

        public override ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        public override void Open()
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = DataSource, FailIfMissing = true };
            Inner = new SqliteConnection(builder.ConnectionString);
            Inner.Open();
        }

        public override void Close()
        {
            if (Inner != null) Inner.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public abstract class BridgeCommand : DbCommand
    {
        protected readonly SqliteCommand Inner = new SqliteCommand();

        public override string CommandText { get; set; }
        /// <summary>
        /// Starts at 0 here; SqlCommand.CommandTimeout defaults to 30 seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public override void Cancel()
        {
            Inner.Cancel();
        }

        /// <summary>
        /// Does nothing in this stub; SqlCommand.Prepare makes a prepared version of the command on
        /// the server.
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>The SQLite command, set up with this command's connection and translated text.</summary>
        protected abstract SqliteCommand Ready();

        public override int ExecuteNonQuery()
        {
            return Ready().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Ready().ExecuteScalar();
        }
    }

    public class BridgeReader : DbDataReader
    {
        private readonly SqliteDataReader m_Inner;

        protected BridgeReader(SqliteDataReader inner)
        {
            m_Inner = inner;
        }

        public override int Depth { get { return m_Inner.Depth; } }
        public override int FieldCount { get { return m_Inner.FieldCount; } }
        public override bool HasRows { get { return m_Inner.HasRows; } }
        public override bool IsClosed { get { return m_Inner.IsClosed; } }
        public override int RecordsAffected { get { return m_Inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return m_Inner[ordinal]; } }
        public override object this[string name] { get { return m_Inner[name]; } }

        public override void Close() { m_Inner.Close(); }
        public override bool Read() { return m_Inner.Read(); }
        public override bool NextResult() { return m_Inner.NextResult(); }
        public override DataTable GetSchemaTable() { return m_Inner.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return m_Inner.GetEnumerator(); }
        public override bool GetBoolean(int ordinal) { return m_Inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return m_Inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return m_Inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return m_Inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return m_Inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return m_Inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return m_Inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return m_Inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return m_Inner.GetDouble(ordinal); }
        public override Type GetFieldType(int ordinal) { return m_Inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return m_Inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return m_Inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return m_Inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return m_Inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return m_Inner.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return m_Inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return m_Inner.GetOrdinal(name); }
        public override string GetString(int ordinal) { return m_Inner.GetString(ordinal); }
        public override object GetValue(int ordinal) { return m_Inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return m_Inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return m_Inner.IsDBNull(ordinal); }
    }
}
