// Stand-in for the reporting engine's SQL layer, as this library calls it: connection, command and reader over any ADO.NET provider.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;

namespace net.obteren.utils.ado
{
    /// <summary>A connection of any ADO.NET provider; its commands take positional '?' parameters.</summary>
    public partial class WrConnection : IDbConnection
    {
        /// <summary>The connection named in the application's configuration (connectionStrings).</summary>
        public WrConnection(string connectionName)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionName];
            if (settings == null)
                throw new ArgumentException("No connection string named " + connectionName);
            WrVendor vendor = WrProviderFactories.CreateProvider(settings.ProviderName);
            Connection = (vendor.Factory ?? DbProviderFactories.GetFactory(settings.ProviderName)).CreateConnection();
            Connection.ConnectionString = settings.ConnectionString;
        }

        public WrConnection(DbProviderFactory factory)
        {
            Connection = factory.CreateConnection();
        }

        /// <summary>The provider's own connection.</summary>
        public DbConnection Connection { get; }

        public string ConnectionString
        {
            get => Connection.ConnectionString;
            set => Connection.ConnectionString = value;
        }

        public int ConnectionTimeout => Connection.ConnectionTimeout;

        public string Database => Connection.Database;

        public ConnectionState State => Connection.State;

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();

        public void ChangeDatabase(string databaseName) => Connection.ChangeDatabase(databaseName);

        public IDbTransaction BeginTransaction() => Connection.BeginTransaction();

        public IDbTransaction BeginTransaction(IsolationLevel il) => Connection.BeginTransaction(il);

        public WrCommand CreateCommand() => new WrCommand(this, Connection.CreateCommand());

        IDbCommand IDbConnection.CreateCommand() => CreateCommand();

        public void Dispose() => Connection.Dispose();

        /// <summary>The marker of a named parameter; none (positional '?') for ODBC and OLE DB.</summary>
        internal string ParameterPrefix
        {
            get
            {
                string type = Connection.GetType().FullName ?? "";
                if (type.StartsWith("System.Data.Odbc") || type.StartsWith("System.Data.OleDb"))
                    return null;
                return type.StartsWith("Oracle") ? ":" : "@";
            }
        }
    }

    /// <summary>A command whose text takes positional '?' parameters, set with Set(index, value).</summary>
    public partial class WrCommand : IDbCommand
    {
        private readonly WrConnection connection;
        private readonly DbCommand command;
        private string text;

        public WrCommand(WrConnection connection, DbCommand command)
        {
            this.connection = connection;
            this.command = command;
        }

        public DbCommand Command => command;

        /// <summary>The SQL with '?' for each parameter (outside quotes).</summary>
        public string CommandText
        {
            get => text;
            set
            {
                text = value;
                string prefix = connection.ParameterPrefix;
                if (prefix == null || value == null)
                {
                    command.CommandText = value;
                    return;
                }
                var sb = new StringBuilder();
                char quote = '\0';
                int num = 0;
                foreach (char ch in value)
                {
                    if (quote != '\0')
                    {
                        if (ch == quote)
                            quote = '\0';
                    }
                    else if (ch == '\'' || ch == '"' || ch == '`')
                        quote = ch;
                    else if (ch == '?')
                    {
                        sb.Append(prefix).Append('p').Append(num++);
                        continue;
                    }
                    sb.Append(ch);
                }
                command.CommandText = sb.ToString();
            }
        }

        /// <summary>Set the value of the index'th '?' (from 0); null is SQL NULL.</summary>
        public void Set(int index, object value)
        {
            while (command.Parameters.Count <= index)
            {
                DbParameter parm = command.CreateParameter();
                parm.ParameterName = (connection.ParameterPrefix ?? "@") + "p" + command.Parameters.Count;
                command.Parameters.Add(parm);
            }
            command.Parameters[index].Value = value ?? DBNull.Value;
        }

        public WrDataReader WrExecuteReader() => new WrDataReader(command.ExecuteReader());

        /// <summary>Run an insert and return the value the database gave its identity column idColumn.</summary>
        public long ExecuteInsert(string idColumn)
        {
            string type = command.Connection.GetType().FullName ?? "";
            if (type.StartsWith("Npgsql"))
            {
                command.CommandText += " RETURNING " + idColumn;
                return Convert.ToInt64(command.ExecuteScalar());
            }
            if (type.StartsWith("System.Data.SqlClient"))
            {
                command.CommandText += "; SELECT CAST(SCOPE_IDENTITY() AS BIGINT)";
                return Convert.ToInt64(command.ExecuteScalar());
            }
            command.ExecuteNonQuery();
            using (DbCommand last = command.Connection.CreateCommand())
            {
                last.Transaction = command.Transaction;
                last.CommandText = type.StartsWith("MySql") ? "SELECT LAST_INSERT_ID()" : "SELECT @@IDENTITY";
                return Convert.ToInt64(last.ExecuteScalar());
            }
        }

        public IDbConnection Connection
        {
            get => connection;
            set => throw new NotSupportedException("a command stays on its connection");
        }

        public IDbTransaction Transaction
        {
            get => command.Transaction;
            set => command.Transaction = (DbTransaction) value;
        }

        public int CommandTimeout
        {
            get => command.CommandTimeout;
            set => command.CommandTimeout = value;
        }

        public CommandType CommandType
        {
            get => command.CommandType;
            set => command.CommandType = value;
        }

        public IDataParameterCollection Parameters => command.Parameters;

        public UpdateRowSource UpdatedRowSource
        {
            get => command.UpdatedRowSource;
            set => command.UpdatedRowSource = value;
        }

        public void Cancel() => command.Cancel();

        public IDbDataParameter CreateParameter() => command.CreateParameter();

        public int ExecuteNonQuery() => command.ExecuteNonQuery();

        public IDataReader ExecuteReader() => WrExecuteReader();

        public IDataReader ExecuteReader(CommandBehavior behavior) => new WrDataReader(command.ExecuteReader(behavior));

        public object ExecuteScalar() => command.ExecuteScalar();

        public void Prepare() => command.Prepare();

        public void Dispose() => command.Dispose();
    }

    /// <summary>A provider's reader, plus GetTimestamp for row version columns.</summary>
    public partial class WrDataReader : IDataReader
    {
        private readonly DbDataReader reader;

        public WrDataReader(DbDataReader reader)
        {
            this.reader = reader;
        }

        /// <summary>A row version (timestamp, rowversion or number) as a long.</summary>
        public long GetTimestamp(int i)
        {
            object value = reader.GetValue(i);
            if (value is DateTime time)
                return time.Ticks;
            if (value is byte[] bytes)
            {
                long result = 0;
                foreach (byte b in bytes)
                    result = (result << 8) | b;
                return result;
            }
            return Convert.ToInt64(value);
        }

        public object this[int i] => reader[i];
        public object this[string name] => reader[name];
        public int Depth => reader.Depth;
        public bool IsClosed => reader.IsClosed;
        public int RecordsAffected => reader.RecordsAffected;
        public int FieldCount => reader.FieldCount;
        public void Close() => reader.Close();
        public void Dispose() => reader.Dispose();
        public DataTable GetSchemaTable() => reader.GetSchemaTable();
        public bool NextResult() => reader.NextResult();
        public bool Read() => reader.Read();
        public bool GetBoolean(int i) => Convert.ToBoolean(reader.GetValue(i));
        public byte GetByte(int i) => Convert.ToByte(reader.GetValue(i));
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        public char GetChar(int i) => reader.GetChar(i);
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        public IDataReader GetData(int i) => ((IDataReader) reader).GetData(i);
        public string GetDataTypeName(int i) => reader.GetDataTypeName(i);
        public DateTime GetDateTime(int i) => reader.GetDateTime(i);
        public decimal GetDecimal(int i) => Convert.ToDecimal(reader.GetValue(i));
        public double GetDouble(int i) => Convert.ToDouble(reader.GetValue(i));
        public Type GetFieldType(int i) => reader.GetFieldType(i);
        public float GetFloat(int i) => Convert.ToSingle(reader.GetValue(i));
        public Guid GetGuid(int i) => reader.GetGuid(i);
        public short GetInt16(int i) => Convert.ToInt16(reader.GetValue(i));
        public int GetInt32(int i) => Convert.ToInt32(reader.GetValue(i));
        public long GetInt64(int i) => Convert.ToInt64(reader.GetValue(i));
        public string GetName(int i) => reader.GetName(i);
        public int GetOrdinal(string name) => reader.GetOrdinal(name);
        public string GetString(int i) => reader.GetString(i);
        public object GetValue(int i) => reader.GetValue(i);
        public int GetValues(object[] values) => reader.GetValues(values);
        public bool IsDBNull(int i) => reader.IsDBNull(i);
    }
}
