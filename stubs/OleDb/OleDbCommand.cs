/*
 * Stand-in for System.Data.OleDb's command and data adapter over the SQLite connection of
 * OleDbConnection.cs. The Access SQL that the projects send is turned into SQLite's in the least
 * code: a stored query (CREATE PROCEDURE) becomes a view, DROP TABLE of a view drops the view,
 * '+' beside a string literal joins strings, a qualified column of an unnamed derived table is found
 * by its column name, and a count comes back as Int32, as Jet gives it.
 */
using System.Data.Common;
using System.Data.SqliteBridge;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : BridgeCommand
    {
        public OleDbCommand()
        {
        }

        public OleDbCommand(string cmdText)
        {
            CommandText = cmdText;
        }

        public new OleDbConnection Connection { get; set; }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (OleDbConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return Inner.Parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameter CreateDbParameter()
        {
            return Inner.CreateParameter();
        }

        protected override SqliteCommand Ready()
        {
            string sql = Regex.Replace(CommandText, @"^\s*create\s+procedure\b", "CREATE VIEW", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\+(?=\s*')|(?<='\s*)\+", "||");
            Match derived = Regex.Match(sql, @"^(\s*(?:create\s+view\s+\w+\s+as\s+)?select\s+)((?:(?!\bselect\b).)*?)(?=\s+from\s*\()",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (derived.Success)
                sql = derived.Groups[1].Value + Regex.Replace(derived.Groups[2].Value, @"\b[A-Za-z_]\w*\.(?=[A-Za-z_])", "") + sql.Substring(derived.Length);
            Match drop = Regex.Match(sql, @"^\s*drop\s+table\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (drop.Success)
            {
                using (var kind = new SqliteCommand("select type from sqlite_master where name = @name collate nocase", Connection.Inner))
                {
                    kind.Parameters.AddWithValue("@name", drop.Groups[1].Value);
                    if ("view".Equals(kind.ExecuteScalar())) sql = "DROP VIEW " + drop.Groups[1].Value;
                }
            }
            Inner.Connection = Connection.Inner;
            Inner.CommandText = sql;
            return Inner;
        }

        public override object ExecuteScalar()
        {
            object value = base.ExecuteScalar();
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue) return (int)(long)value;
            return value;
        }

        public new OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Ready().ExecuteReader());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(Ready().ExecuteReader(behavior));
        }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText) { Connection = selectConnection };
        }
    }
}
