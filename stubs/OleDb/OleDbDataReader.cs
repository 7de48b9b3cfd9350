/*
 * Stand-in for System.Data.OleDb's data reader: it reads the rows of a SQLite reader from
 * OleDbCommand.cs through the shared reader of stubs/Sqlite.
 */
using System.Data.SqliteBridge;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : BridgeReader
    {
        internal OleDbDataReader(SqliteDataReader inner) : base(inner)
        {
        }
    }
}
