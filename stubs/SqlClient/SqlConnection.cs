/*
 * Stand-in for the SQL Server client of System.Data.SqlClient: no server runs on these machines.
 * Data Source names a SQLite database file that the shared connection of stubs/Sqlite opens; the
 * user, password and timeout keys are kept in the string and not used. SQLite's errors come out as
 * SqlException, with the SQLite result code as Number.
 */
using System.Data.Common;
using System.Data.SqliteBridge;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string UserID { set { this["User ID"] = value; } }
        public string Password { set { this["Password"] = value; } }
        public int ConnectTimeout { set { this["Connect Timeout"] = value; } }
    }

    public sealed class SqlConnection : BridgeConnection
    {
        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override void Open()
        {
            SqlException.Run(() => { base.Open(); return 0; });
        }

        /// <summary>SQLite's own locking is serializable whatever level is asked for.</summary>
        public new SqlTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new SqlTransaction(this, Inner.BeginTransaction());
        }

        public new SqlCommand CreateCommand()
        {
            return new SqlCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        public override DataTable GetSchema(string collectionName)
        {
            return Inner.GetSchema(collectionName == "Databases" ? "Catalogs" : collectionName);
        }
    }

    public sealed class SqlTransaction : DbTransaction
    {
        private readonly SqlConnection m_Connection;
        internal readonly SqliteTransaction Inner;

        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner)
        {
            m_Connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return m_Connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }
    }

    public sealed class SqlException : DbException
    {
        private SqlException(SqliteException inner) : base(inner.Message, inner)
        {
            Number = (int)inner.ErrorCode;
        }

        public int Number { get; private set; }
        public int LineNumber { get { return 0; } }
        public string Procedure { get { return ""; } }

        internal static T Run<T>(Func<T> work)
        {
            try
            {
                return work();
            }
            catch (SqliteException x)
            {
                throw new SqlException(x);
            }
        }
    }
}
