/*
 * Stand-in for the Jet/ACE OLE DB client of System.Data.OleDb, which no Linux machine has. The
 * connection string keeps its Provider and Data Source keys; the .mdb file named by Data Source
 * is opened as a SQLite database through Mono.Data.Sqlite, and must exist, as Jet requires.
 */
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
    }

    public sealed class OleDbConnection : DbConnection
    {
        internal SqliteConnection Inner;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(AccessInt));
        }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return ""; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }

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

        protected override DbCommand CreateDbCommand()
        {
            return new OleDbCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        /// <summary>Access's Int(x): the largest whole number not above x.</summary>
        [SqliteFunction(Name = "int", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class AccessInt : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] is DBNull ? args[0] : (long)Math.Floor(Convert.ToDouble(args[0]));
            }
        }
    }
}
