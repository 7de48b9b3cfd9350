/*
 * Stand-in for System.Data.SqlClient's command, parameters, reader, data adapter and command
 * builder over the SQLite connection of SqlConnection.cs. The T-SQL forms that the project sends
 * are turned into SQLite's in the least code: "select top N ..." takes a LIMIT, and a table opened
 * directly is read with "select *".
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqliteBridge;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : BridgeCommand
    {
        private readonly SqlParameterCollection m_Parameters = new SqlParameterCollection();

        public new SqlConnection Connection { get; set; }
        public new SqlTransaction Transaction { get; set; }
        public new SqlParameterCollection Parameters { get { return m_Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqlConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (SqlTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return m_Parameters; } }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlParameter();
        }

        protected override SqliteCommand Ready()
        {
            // TableDirect, which SqlClient rejects, reads the whole table here: CommandText
            // "Orders" runs as "select * from Orders".
            string sql = CommandType == CommandType.TableDirect ? "select * from " + CommandText : CommandText;
            // Only a leading top with a plain number is rewritten, so "select top 5 name from t"
            // runs as "select name from t limit 5"; TOP (5) or TOP 5 PERCENT reach SQLite as
            // written, though SQL Server accepts them.
            Inner.CommandText = Regex.Replace(sql, @"^\s*select\s+top\s+(\d+)\s+(.*)$", "select $2 limit $1",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Inner.Connection = Connection.Inner;
            Inner.Transaction = Transaction == null ? null : Transaction.Inner;
            Inner.Parameters.Clear();
            foreach (SqlParameter p in m_Parameters)
            {
                // Only name, type and value are passed on, so Direction and Size have no effect; a
                // null Value is sent as NULL, where SqlClient reports the parameter as not
                // supplied.
                Inner.Parameters.Add(new SqliteParameter(p.ParameterName, p.DbType) { Value = p.Value ?? DBNull.Value });
            }
            return Inner;
        }

        public override int ExecuteNonQuery()
        {
            return SqlException.Run(base.ExecuteNonQuery);
        }

        public new SqlDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            return SqlException.Run(() => new SqlDataReader(Ready().ExecuteReader(behavior)));
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }
    }

    public sealed class SqlParameter : DbParameter
    {
        /// <summary>
        /// Defaults to AnsiString and is not inferred from Value, unlike SqlClient, whose parameter
        /// starts as String and follows the value's type.
        /// </summary>
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override byte Precision { get; set; }
        public override byte Scale { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public object SqlValue { set { Value = value; } }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> m_Items = new List<DbParameter>();

        public new SqlParameter this[int index] { get { return (SqlParameter)m_Items[index]; } }
        public override int Count { get { return m_Items.Count; } }
        public override object SyncRoot { get { return m_Items; } }

        public override int Add(object value)
        {
            m_Items.Add((DbParameter)value);
            return m_Items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() { m_Items.Clear(); }
        public override bool Contains(object value) { return m_Items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)m_Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
        public override int IndexOf(object value) { return m_Items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return m_Items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { m_Items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { m_Items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { m_Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return m_Items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return m_Items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { m_Items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { m_Items[IndexOf(parameterName)] = value; }
    }

    public sealed class SqlDataReader : BridgeReader
    {
        internal SqlDataReader(SqliteDataReader inner) : base(inner)
        {
        }
    }

    public sealed class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand { CommandText = selectCommandText, Connection = selectConnection };
        }

        public new SqlCommand SelectCommand
        {
            get { return (SqlCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        public new SqlCommand InsertCommand
        {
            get { return (SqlCommand)base.InsertCommand; }
            set { base.InsertCommand = value; }
        }

        public new SqlCommand UpdateCommand
        {
            get { return (SqlCommand)base.UpdateCommand; }
            set { base.UpdateCommand = value; }
        }

        public new SqlCommand DeleteCommand
        {
            get { return (SqlCommand)base.DeleteCommand; }
            set { base.DeleteCommand = value; }
        }
    }

    /// <summary>DbCommandBuilder writes the statements; "@pN" names their parameters.</summary>
    public sealed class SqlCommandBuilder : DbCommandBuilder
    {
        public SqlCommandBuilder(SqlDataAdapter adapter)
        {
            DataAdapter = adapter;
        }

        public new SqlCommand GetInsertCommand() { return (SqlCommand)base.GetInsertCommand(); }
        public new SqlCommand GetUpdateCommand() { return (SqlCommand)base.GetUpdateCommand(); }
        public new SqlCommand GetDeleteCommand() { return (SqlCommand)base.GetDeleteCommand(); }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return GetParameterName(parameterOrdinal); }

        /// <summary>
        /// No RowUpdating handler is attached, unlike SqlClient, so DbDataAdapter.Update builds no
        /// missing insert, update or delete command by itself.
        /// </summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
        }
    }
}
