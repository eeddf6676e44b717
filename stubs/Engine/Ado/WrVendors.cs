// Stand-in for the reporting engine's SQL layer, as this library calls it: the vendors it knows.
using System.Data.Common;
using System.Linq;
using net.obteren.utils.ado;

namespace net.obteren.utils.ado.SqlServer
{
    /// <summary>Microsoft SQL Server through System.Data.SqlClient.</summary>
    public partial class WrSqlServerVendor : WrVendor
    {
        public WrSqlServerVendor() : this("Sql Server", "Microsoft SQL Server") { }

        protected WrSqlServerVendor(string name, string description) : base(name, description, "System.Data.SqlClient") { }

        public override DbProviderFactory Factory => System.Data.SqlClient.SqlClientFactory.Instance;
        public override bool CanUseTrustedConnection => true;
        public override SqlBuilder.PARAM_HANDLING SelectParams => SqlBuilder.PARAM_HANDLING.ADD_OUT | SqlBuilder.PARAM_HANDLING.ADD_RETURN;
        protected override string ServerKey => "Data Source";
        protected override string DatabaseKey => "Initial Catalog";
        protected override char QuoteOpen => '[';
        protected override char QuoteClose => ']';
        protected override string SelectTop(string select, int maxRows) => InsertTop(select, maxRows);
        protected internal override string DefaultSchemaSelect => "SELECT SCHEMA_NAME()";
        public override string CallProcedure(string name, int count) => ("EXEC " + name + " " + string.Join(", ", new string[count].Select(p => "?"))).Trim();
    }
}

namespace net.obteren.utils.ado.Azure
{
    /// <summary>Azure SQL Database: SQL Server in the cloud, name and password only.</summary>
    public partial class WrAzureVendor : SqlServer.WrSqlServerVendor
    {
        public WrAzureVendor() : base("Azure", "Microsoft Azure SQL Database") { }

        public override bool CanUseTrustedConnection => false;
    }
}

namespace net.obteren.utils.ado.MySql
{
    /// <summary>MySQL and MariaDB through MySqlConnector.</summary>
    public partial class WrMySqlVendor : WrVendor
    {
        public WrMySqlVendor() : base("MySql", "MySQL / MariaDB", "MySql.Data.MySqlClient") { }

        public override DbProviderFactory Factory => MySqlConnector.MySqlConnectorFactory.Instance;
        protected override char QuoteOpen => '`';
        protected override char QuoteClose => '`';
        protected internal override bool SchemaIsDatabase => true;
        protected internal override string ForeignKeySelect =>
            "SELECT table_schema, table_name, column_name, referenced_table_schema, referenced_table_name, referenced_column_name " +
            "FROM information_schema.key_column_usage WHERE referenced_table_name IS NOT NULL";
    }
}

namespace net.obteren.utils.ado.PostgreSql
{
    /// <summary>PostgreSQL through Npgsql.</summary>
    public partial class WrPostgreSqlVendor : WrVendor
    {
        public WrPostgreSqlVendor() : this("PostgreSql", "PostgreSQL") { }

        protected WrPostgreSqlVendor(string name, string description) : base(name, description, "Npgsql") { }

        public override DbProviderFactory Factory => Npgsql.NpgsqlFactory.Instance;
        protected override string ServerKey => "Host";
        protected override string UserKey => "Username";
        protected override bool QuoteUpperCase(string name) => name.ToLowerInvariant() != name;
        protected internal override string DefaultSchemaSelect => "SELECT current_schema()";
        /// <summary>A function that returns rows is PostgreSQL's stored procedure.</summary>
        protected internal override bool IsProcedure(string routineType) => base.IsProcedure(routineType) || "FUNCTION".Equals(routineType, System.StringComparison.OrdinalIgnoreCase);
        public override string CallProcedure(string name, int count) => "SELECT * FROM " + base.CallProcedure(name, count).Substring(5);
    }
}

namespace net.obteren.utils.ado.Redshift
{
    /// <summary>Amazon Redshift, which speaks the PostgreSQL protocol.</summary>
    public partial class WrRedshiftVendor : PostgreSql.WrPostgreSqlVendor
    {
        public WrRedshiftVendor() : base("Redshift", "Amazon Redshift") { }
    }
}

namespace net.obteren.utils.ado.Oracle
{
    /// <summary>Oracle through the managed Oracle provider (when installed).</summary>
    public partial class WrOracleVendor : WrVendor
    {
        public WrOracleVendor() : base("Oracle", "Oracle", "Oracle.ManagedDataAccess.Client") { }

        public override DATABASE_MODE DatabaseMode => DATABASE_MODE.GENERIC;
        protected override string ServerKey => "Data Source";
        protected override string DatabaseKey => null;
        protected override string TrustedPair => "User Id=/";
        public override bool CanUseTrustedConnection => true;
        protected override string SelectTop(string select, int maxRows) => "SELECT * FROM (" + select + ") WHERE ROWNUM <= " + maxRows;
    }
}

namespace net.obteren.utils.ado.DB2
{
    /// <summary>IBM DB2 through the IBM provider (when installed).</summary>
    public partial class WrDB2Vendor : WrVendor
    {
        public WrDB2Vendor() : base("DB2", "IBM DB2", "IBM.Data.DB2") { }

        protected override string UserKey => "UID";
        protected override string PasswordKey => "PWD";
        protected override string SelectTop(string select, int maxRows) => select + " FETCH FIRST " + maxRows + " ROWS ONLY";
    }
}

namespace net.obteren.utils.ado.ODBC
{
    /// <summary>Any ODBC driver (the driver is the OdbcProvider).</summary>
    public partial class WrOdbcVendor : WrVendor
    {
        public WrOdbcVendor() : this("ODBC", "ODBC driver") { }

        protected WrOdbcVendor(string name, string description) : base(name, description, "System.Data.Odbc") { }

        public override DbProviderFactory Factory => System.Data.Odbc.OdbcFactory.Instance;
        public override bool HasProviders => true;
        public override DATABASE_MODE DatabaseMode => DATABASE_MODE.GENERIC;
        public override bool CanUseTrustedConnection => true;
        protected override string ProviderKey => "Driver";
        protected override string UserKey => "Uid";
        protected override string PasswordKey => "Pwd";
        protected override string TrustedPair => "Trusted_Connection=Yes";
        protected override string SelectTop(string select, int maxRows) => select;
    }
}

namespace net.obteren.utils.ado.Access
{
    /// <summary>A Microsoft Access file through its ODBC driver (the server is the file).</summary>
    public partial class WrAccessVendor : ODBC.WrOdbcVendor
    {
        public WrAccessVendor() : base("Access (ODBC)", "Microsoft Access")
        {
            OdbcProvider = "Microsoft Access Driver (*.mdb, *.accdb)";
        }

        public override bool HasProviders => false;
        protected override string ServerKey => "Dbq";
        protected override string DatabaseKey => null;
        protected override char QuoteOpen => '[';
        protected override char QuoteClose => ']';
        public override string ConnectionString(string server, string database, Kailua.net.obteren.utils.WrCredentials credentials, bool showPassword)
            => "Driver={" + OdbcProvider + "};" + base.ConnectionString(server, database, credentials, showPassword);
        protected override string SelectTop(string select, int maxRows) => InsertTop(select, maxRows);
    }
}

namespace net.obteren.utils.ado.OleDb
{
    /// <summary>Any OLE DB provider (the provider is the OdbcProvider).</summary>
    public partial class WrOleDbVendor : WrVendor
    {
        public WrOleDbVendor() : this("OleDb", "OLE DB provider") { }

        protected WrOleDbVendor(string name, string description) : base(name, description, "System.Data.OleDb") { }

        public override DbProviderFactory Factory => System.Data.OleDb.OleDbFactory.Instance;
        public override bool HasProviders => true;
        public override DATABASE_MODE DatabaseMode => DATABASE_MODE.GENERIC;
        public override bool CanUseTrustedConnection => true;
        protected override string ProviderKey => "Provider";
        protected override string ServerKey => "Data Source";
        protected override string DatabaseKey => "Initial Catalog";
        protected override string SelectTop(string select, int maxRows) => select;
    }
}

namespace net.obteren.utils.ado.Excel
{
    /// <summary>An Excel workbook through the ACE OLE DB provider (the server is the file).</summary>
    public partial class WrExcelVendor : OleDb.WrOleDbVendor
    {
        public WrExcelVendor() : base("Excel (OleDb)", "Microsoft Excel workbook")
        {
            OdbcProvider = "Microsoft.ACE.OLEDB.12.0";
        }

        public override bool HasProviders => false;
        protected override string DatabaseKey => null;
        protected override char QuoteOpen => '[';
        protected override char QuoteClose => ']';
        public override string ConnectionString(string server, string database, Kailua.net.obteren.utils.WrCredentials credentials, bool showPassword)
            => "Provider=" + OdbcProvider + ";Data Source=" + server + ";Extended Properties=\"Excel 12.0;HDR=YES\"";
        protected override string SelectTop(string select, int maxRows) => InsertTop(select, maxRows);
    }
}

namespace net.obteren.utils.ado.Unknown
{
    /// <summary>A vendor known only by its ADO.NET provider's invariant name.</summary>
    public partial class WrUnknownVendor : WrVendor
    {
        public WrUnknownVendor(string name, string description, string providerClass) : base(name, description, providerClass) { }

        public override DATABASE_MODE DatabaseMode => DATABASE_MODE.GENERIC;
        protected override string SelectTop(string select, int maxRows) => select;
    }
}
