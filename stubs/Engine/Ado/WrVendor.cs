// Stand-in for the reporting engine's SQL layer, as this library calls it: a database vendor over its ADO.NET provider.
using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kailua.net.obteren.utils;

namespace net.obteren.utils.ado
{
    /// <summary>
    /// Everything that differs between database vendors: the ADO.NET provider, the connection string's keys,
    /// how names are quoted and how a select is limited.
    /// </summary>
    public abstract partial class WrVendor
    {
        /// <summary>Which elements to read from the catalogue.</summary>
        [Flags]
        public enum ELEM_OWNER
        {
            DATABASE_OBJECT = 0x01,
            KNOWN_OWNER = 0x02,
            SYSTEM_OBJECT = 0x04,
            TABLE = 0x08,
            VIEW = 0x10,
            autoFindJoinPaths = 0x20
        }

        /// <summary>GENERIC: the server (or file/DSN) alone names the data; DATABASE: a database must be chosen on the server.</summary>
        public enum DATABASE_MODE { GENERIC, DATABASE }

        protected WrVendor(string name, string description, string providerClass)
        {
            Name = name;
            Description = description;
            ProviderClass = providerClass;
        }

        public string Name { get; }

        public string Description { get; }

        /// <summary>The ADO.NET provider's invariant name.</summary>
        public string ProviderClass { get; }

        /// <summary>Set only for user defined vendors.</summary>
        public virtual string GUID => null;

        /// <summary>The ODBC driver or OLE DB provider (only where HasProviders).</summary>
        public string OdbcProvider { get; set; }

        public virtual bool HasProviders => false;

        public virtual DATABASE_MODE DatabaseMode => DATABASE_MODE.DATABASE;

        public virtual bool CanUseTrustedConnection => false;

        public virtual SqlBuilder.PARAM_HANDLING SelectParams => SqlBuilder.PARAM_HANDLING.NONE;

        /// <summary>The provider's factory; null if it is not installed.</summary>
        public virtual DbProviderFactory Factory
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(ProviderClass) ? null : DbProviderFactories.GetFactory(ProviderClass);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public bool IsInstalled => Factory != null;

        public IWrServer CreateServer(string name) => new WrServer(this, name);

        public WrConnection CreateConnection()
        {
            DbProviderFactory factory = Factory;
            if (factory == null)
                throw new InvalidOperationException("ADO.NET provider " + ProviderClass + " is not installed");
            return new WrConnection(factory);
        }

        #region connection string

        protected virtual string ServerKey => "Server";
        protected virtual string DatabaseKey => "Database";
        protected virtual string UserKey => "User ID";
        protected virtual string PasswordKey => "Password";
        /// <summary>key=value that asks for the Windows identity.</summary>
        protected virtual string TrustedPair => "Integrated Security=SSPI";
        /// <summary>Key that names the ODBC driver / OLE DB provider.</summary>
        protected virtual string ProviderKey => null;

        /// <summary>Build the connection string from its parts.</summary>
        public virtual string ConnectionString(string server, string database, WrCredentials credentials, bool showPassword)
        {
            var sb = new StringBuilder();
            if (HasProviders && !string.IsNullOrEmpty(OdbcProvider) && ProviderKey != null)
                sb.Append(ProviderKey).Append('=').Append(ProviderKey == "Driver" ? "{" + OdbcProvider + "}" : OdbcProvider).Append(';');
            if (!string.IsNullOrEmpty(server))
                Append(sb, ServerKey, server);
            if (!string.IsNullOrEmpty(database) && DatabaseKey != null)
                Append(sb, DatabaseKey, database);
            if (credentials != null && credentials.UseWindowsIdentity && CanUseTrustedConnection)
                sb.Append(TrustedPair).Append(';');
            else if (credentials != null && !string.IsNullOrEmpty(credentials.Username))
            {
                Append(sb, UserKey, credentials.Username);
                if (!string.IsNullOrEmpty(credentials.Password))
                    Append(sb, PasswordKey, showPassword ? credentials.Password : "*****");
            }
            return sb.ToString().TrimEnd(';');
        }

        private static void Append(StringBuilder sb, string key, string value)
        {
            DbConnectionStringBuilder.AppendKeyValuePair(sb, key, value);
            sb.Append(';');
        }

        /// <summary>Split a connection string into its parts.</summary>
        public WrConnectionParams ConnectionParams(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            string Get(params string[] keys)
            {
                foreach (string key in keys)
                    if (builder.TryGetValue(key, out object value) && value != null)
                        return value.ToString();
                return null;
            }

            var parms = new WrConnectionParams
            {
                Provider = Get("Driver", "Provider"),
                Server = Get("Server", "Data Source", "Host", "DSN", "Dbq", "Address"),
                Database = Get("Database", "Initial Catalog")
            };
            if (parms.Provider != null && parms.Provider.StartsWith("{") && parms.Provider.EndsWith("}"))
                parms.Provider = parms.Provider.Substring(1, parms.Provider.Length - 2);
            string trusted = Get("Integrated Security", "Trusted_Connection");
            string user = Get("User ID", "UID", "Username", "User Name", "User");
            if (trusted != null && (trusted.Equals("SSPI", StringComparison.OrdinalIgnoreCase) || trusted.Equals("true", StringComparison.OrdinalIgnoreCase) || trusted.Equals("yes", StringComparison.OrdinalIgnoreCase)))
                parms.Credentials = new WrCredentials();
            else if (user != null)
                parms.Credentials = new WrCredentials(user, Get("Password", "PWD") ?? "");
            return parms;
        }

        #endregion

        #region names and selects

        protected virtual char QuoteOpen => '"';
        protected virtual char QuoteClose => '"';

        private string Quote(string name)
        {
            if (string.IsNullOrEmpty(name) || name[0] == QuoteOpen || name.StartsWith("${") || (Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$") && !QuoteUpperCase(name)))
                return name;
            return QuoteOpen + name + QuoteClose;
        }

        /// <summary>True if this (plain) name still needs quoting, as PostgreSQL folds unquoted names to lower case.</summary>
        protected virtual bool QuoteUpperCase(string name) => false;

        public string SafeColumnName(string column) => Quote(column);

        /// <summary>Quote each part of [schema.]table.</summary>
        public string SafeTableName(string table)
        {
            if (string.IsNullOrEmpty(table) || table.IndexOf(QuoteOpen) != -1)
                return table;
            string[] parts = table.Split('.');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = Quote(parts[i]);
            return string.Join(".", parts);
        }

        public string SafeTableColumnName(string table, string column)
        {
            return string.IsNullOrEmpty(table) ? SafeColumnName(column) : SafeTableName(table) + "." + SafeColumnName(column);
        }

        /// <summary>
        /// Turn a select with a trailing modifier into this vendor's SQL: "... count" counts the rows of the select,
        /// "... top N" returns its first N rows. A select without a modifier is returned as is.
        /// </summary>
        public string ConvertSelect(string select)
        {
            Match match = Regex.Match(select, @"^(.*)\s+top\s+(\d+)\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (match.Success)
                return SelectTop(match.Groups[1].Value.Trim(), int.Parse(match.Groups[2].Value));
            match = Regex.Match(select, @"^(.*)\s+count\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (match.Success)
                return "SELECT COUNT(*) FROM (" + match.Groups[1].Value.Trim() + ") wr_count";
            return select;
        }

        /// <summary>The first maxRows rows of select.</summary>
        protected virtual string SelectTop(string select, int maxRows) => select + " LIMIT " + maxRows;

        /// <summary>Insert TOP n after SELECT [DISTINCT] (SQL Server, Access).</summary>
        protected static string InsertTop(string select, int maxRows)
        {
            return Regex.Replace(select, @"^\s*select(\s+distinct)?\s", m => m.Value + "TOP " + maxRows + " ", RegexOptions.IgnoreCase);
        }

        #endregion

        #region catalogue

        /// <summary>True where a schema is a database (MySQL): the user's elements are those of the connected database and carry no schema.</summary>
        protected internal virtual bool SchemaIsDatabase => false;

        /// <summary>The select giving the default schema; null if there is none.</summary>
        protected internal virtual string DefaultSchemaSelect => null;

        protected internal virtual bool IsSystemSchema(string schema)
        {
            string s = (schema ?? "").ToLowerInvariant();
            return s == "information_schema" || s == "sys" || s == "mysql" || s == "performance_schema" || s == "pg_catalog" || s.StartsWith("pg_toast") || s.StartsWith("pg_temp");
        }

        /// <summary>True if a routine of this type (information_schema.routines.routine_type) is listed as a stored procedure.</summary>
        protected internal virtual bool IsProcedure(string routineType) => "PROCEDURE".Equals(routineType, StringComparison.OrdinalIgnoreCase);

        /// <summary>The call of a stored procedure with count positional '?' parameters.</summary>
        public virtual string CallProcedure(string name, int count) => "CALL " + name + "(" + string.Join(", ", new string[count].Select(p => "?")) + ")";

        /// <summary>Foreign keys as (schema, table, column, referenced schema, referenced table, referenced column).</summary>
        protected internal virtual string ForeignKeySelect =>
            "SELECT kcu.table_schema, kcu.table_name, kcu.column_name, ref.table_schema, ref.table_name, ref.column_name " +
            "FROM information_schema.referential_constraints rc " +
            "JOIN information_schema.key_column_usage kcu ON kcu.constraint_schema = rc.constraint_schema AND kcu.constraint_name = rc.constraint_name " +
            "JOIN information_schema.key_column_usage ref ON ref.constraint_schema = rc.unique_constraint_schema AND ref.constraint_name = rc.unique_constraint_name " +
            "AND ref.ordinal_position = kcu.position_in_unique_constraint";

        /// <summary>The DbType of a catalogue's data_type.</summary>
        protected internal virtual System.Data.DbType ToDbType(string dataType)
        {
            string t = (dataType ?? "").ToLowerInvariant();
            if (t.Contains("bool") || t == "bit")
                return System.Data.DbType.Boolean;
            if (t == "tinyint")
                return System.Data.DbType.Byte;
            if (t == "smallint" || t == "int2" || t == "year")
                return System.Data.DbType.Int16;
            if (t == "int" || t == "integer" || t == "int4" || t == "mediumint" || t == "serial")
                return System.Data.DbType.Int32;
            if (t == "bigint" || t == "int8" || t == "bigserial")
                return System.Data.DbType.Int64;
            if (t.Contains("money"))
                return System.Data.DbType.Currency;
            if (t == "decimal" || t == "numeric" || t == "number")
                return System.Data.DbType.Decimal;
            if (t == "real" || t == "float4")
                return System.Data.DbType.Single;
            if (t.StartsWith("float") || t.StartsWith("double"))
                return System.Data.DbType.Double;
            if (t.Contains("timestamp") || t.StartsWith("datetime") || t == "smalldatetime")
                return t.Contains("time zone") && !t.Contains("without") || t == "datetimeoffset" ? System.Data.DbType.DateTimeOffset : System.Data.DbType.DateTime;
            if (t == "date")
                return System.Data.DbType.Date;
            if (t.StartsWith("time"))
                return System.Data.DbType.Time;
            if (t == "uuid" || t == "uniqueidentifier")
                return System.Data.DbType.Guid;
            if (t.Contains("blob") || t.Contains("binary") || t == "bytea" || t == "image")
                return System.Data.DbType.Binary;
            if (t.Contains("char") || t.Contains("text") || t == "enum" || t == "set" || t == "json" || t == "jsonb" || t == "xml" || t == "citext")
                return System.Data.DbType.String;
            return System.Data.DbType.Object;
        }

        #endregion

        public override string ToString() => Name;
    }

    /// <summary>The parts of a connection string.</summary>
    public partial class WrConnectionParams
    {
        public string Provider { get; set; }

        public string Server { get; set; }

        public string Database { get; set; }

        /// <summary>null if the connection string holds none.</summary>
        public WrCredentials Credentials { get; set; }
    }
}
