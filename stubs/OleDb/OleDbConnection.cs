/*
 * Stand-in for the Jet/ACE OLE DB client of System.Data.OleDb, which no Linux machine has. The
 * connection string keeps its Provider and Data Source keys; the .mdb file named by Data Source
 * is opened as a SQLite database through the shared connection of stubs/Sqlite.
 */
using System.Data.Common;
using System.Data.SqliteBridge;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
    }

    public sealed class OleDbConnection : BridgeConnection
    {
        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(AccessInt));
            SqliteFunction.RegisterFunction(typeof(AccessFirst));
        }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OleDbCommand { Connection = this };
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

        /// <summary>Access's First(x): the value of the first row.</summary>
        [SqliteFunction(Name = "first", Arguments = 1, FuncType = FunctionType.Aggregate)]
        private sealed class AccessFirst : SqliteFunction
        {
            public override void Step(object[] args, int stepNumber, ref object contextData)
            {
                if (stepNumber == 1) contextData = args[0];
            }

            public override object Final(object contextData)
            {
                return contextData;
            }
        }
    }
}
