// Stand-in for the reporting engine's SQL layer, as this library calls it: a server, a database and its catalogue.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Kailua.net.obteren.utils;

namespace net.obteren.utils.ado
{
    public partial interface IWrServer
    {
        string Name { get; }

        IWrDatabase CreateDatabase(string name, WrCredentials credentials);
    }

    public partial interface IWrDatabase
    {
        string Name { get; }

        /// <summary>The schema a user's names resolve to (dbo, public); null if none.</summary>
        string DefaultSchema { get; }

        WrTable[] Tables { get; }

        WrView[] Views { get; }

        WrStoredProcedure[] StoredProcedures { get; }

        void LoadMetadata(WrCredentials credentials, WrVendor.ELEM_OWNER owner, WrDatabase.LoadStatus status);

        void LoadMetadata(string connectionString, WrVendor.ELEM_OWNER owner, WrDatabase.LoadStatus status);
    }

    public partial class WrServer : IWrServer
    {
        private readonly WrVendor vendor;

        public WrServer(WrVendor vendor, string name)
        {
            this.vendor = vendor;
            Name = name;
        }

        public string Name { get; }

        public IWrDatabase CreateDatabase(string name, WrCredentials credentials) => new WrDatabase(vendor, this, name, credentials);
    }

    /// <summary>A database; LoadMetadata reads its tables, views, columns, keys and procedures from information_schema.</summary>
    public partial class WrDatabase : IWrDatabase
    {
        /// <summary>Reports the progress of reading the catalogue.</summary>
        public delegate void LoadStatus(TYPE type, string name);

        public enum TYPE { BUILD, TABLE, VIEW, STORED_PROCEDURE, SCHEMA_ADD, WriteLine }

        private readonly WrVendor vendor;
        private readonly IWrServer server;
        private readonly WrCredentials credentials;

        public WrDatabase(WrVendor vendor, IWrServer server, string name, WrCredentials credentials)
        {
            this.vendor = vendor;
            this.server = server;
            this.credentials = credentials;
            Name = name;
        }

        public string Name { get; }

        public string DefaultSchema { get; private set; }

        public WrTable[] Tables { get; private set; } = new WrTable[0];

        public WrView[] Views { get; private set; } = new WrView[0];

        public WrStoredProcedure[] StoredProcedures { get; private set; } = new WrStoredProcedure[0];

        public void LoadMetadata(WrCredentials creds, WrVendor.ELEM_OWNER owner, LoadStatus status)
        {
            LoadMetadata(vendor.ConnectionString(server?.Name, Name, creds ?? credentials, true), owner, status);
        }

        public void LoadMetadata(string connectionString, WrVendor.ELEM_OWNER owner, LoadStatus status)
        {
            status?.Invoke(TYPE.BUILD, Name);
            using (WrConnection conn = vendor.CreateConnection())
            {
                conn.ConnectionString = connectionString;
                conn.Open();
                DbConnection db = conn.Connection;
                string database = db.Database;
                if (vendor.DefaultSchemaSelect != null)
                    DefaultSchema = Convert.ToString(Scalar(db, vendor.DefaultSchemaSelect));

                bool wantSystem = (owner & WrVendor.ELEM_OWNER.SYSTEM_OBJECT) != 0;
                bool wantUser = (owner & (WrVendor.ELEM_OWNER.DATABASE_OBJECT | WrVendor.ELEM_OWNER.KNOWN_OWNER)) != 0 || !wantSystem;
                bool bothKinds = (owner & (WrVendor.ELEM_OWNER.TABLE | WrVendor.ELEM_OWNER.VIEW)) == 0;
                bool wantTables = bothKinds || (owner & WrVendor.ELEM_OWNER.TABLE) != 0;
                bool wantViews = bothKinds || (owner & WrVendor.ELEM_OWNER.VIEW) != 0;

                // which schema an element is shown under, and whether it is wanted; null if not.
                string Schema(string schema, out bool isSystem)
                {
                    isSystem = vendor.IsSystemSchema(schema);
                    if (vendor.SchemaIsDatabase && !isSystem)
                    {
                        if (!string.Equals(schema, database, StringComparison.OrdinalIgnoreCase))
                            return null;
                        return (isSystem ? wantSystem : wantUser) ? "" : null;
                    }
                    return (isSystem ? wantSystem : wantUser) ? schema : null;
                }

                var columns = new Dictionary<string, List<WrColumn>>(StringComparer.OrdinalIgnoreCase);
                foreach (object[] row in Rows(db, "SELECT table_schema, table_name, column_name, data_type FROM information_schema.columns ORDER BY table_schema, table_name, ordinal_position"))
                {
                    string key = row[0] + "." + row[1];
                    if (!columns.TryGetValue(key, out List<WrColumn> list))
                        columns[key] = list = new List<WrColumn>();
                    list.Add(new WrColumn(Convert.ToString(row[2]), "", vendor.ToDbType(Convert.ToString(row[3]))));
                }

                var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    foreach (object[] row in Rows(db, vendor.ForeignKeySelect))
                    {
                        string refSchema = Schema(Convert.ToString(row[3]), out bool sys);
                        string refTable = string.IsNullOrEmpty(refSchema) ? Convert.ToString(row[4]) : refSchema + "." + row[4];
                        keys[row[0] + "." + row[1] + "." + row[2]] = refTable + "." + row[5];
                    }
                }
                catch (DbException)
                {
                    // no foreign keys in this catalogue: no join paths.
                }

                var tables = new List<WrTable>();
                var views = new List<WrView>();
                foreach (object[] row in Rows(db, "SELECT table_schema, table_name, table_type FROM information_schema.tables ORDER BY table_schema, table_name"))
                {
                    string schema = Schema(Convert.ToString(row[0]), out bool isSystem);
                    if (schema == null)
                        continue;
                    string name = Convert.ToString(row[1]);
                    bool isView = Convert.ToString(row[2]).ToUpperInvariant().Contains("VIEW");
                    if (isView ? !wantViews : !wantTables)
                        continue;
                    columns.TryGetValue(row[0] + "." + name, out List<WrColumn> cols);
                    WrColumn[] colArray = (cols ?? new List<WrColumn>()).ToArray();
                    foreach (WrColumn col in colArray)
                        if (keys.TryGetValue(row[0] + "." + name + "." + col.Name, out string target))
                            col.PrimaryKey = target;
                    if (isView)
                        views.Add(new WrView(schema == "" ? null : schema, name, "", isSystem, colArray));
                    else
                        tables.Add(new WrTable(schema == "" ? null : schema, name, "", isSystem, colArray));
                }
                Tables = tables.ToArray();
                Views = views.ToArray();

                var procs = new List<WrStoredProcedure>();
                try
                {
                    var parms = new Dictionary<string, List<WrProcParam>>(StringComparer.OrdinalIgnoreCase);
                    foreach (object[] row in Rows(db, "SELECT specific_schema, specific_name, parameter_name, parameter_mode, data_type FROM information_schema.parameters ORDER BY specific_schema, specific_name, ordinal_position"))
                    {
                        string key = row[0] + "." + row[1];
                        if (!parms.TryGetValue(key, out List<WrProcParam> list))
                            parms[key] = list = new List<WrProcParam>();
                        string mode = Convert.ToString(row[3]).ToUpperInvariant();
                        ParameterDirection dir = mode == "IN" ? ParameterDirection.Input : mode == "OUT" ? ParameterDirection.Output
                            : mode == "INOUT" ? ParameterDirection.InputOutput : ParameterDirection.ReturnValue;
                        list.Add(new WrProcParam(Convert.ToString(row[2]), vendor.ToDbType(Convert.ToString(row[4])), 0, false, dir));
                    }
                    foreach (object[] row in Rows(db, "SELECT routine_schema, specific_name, routine_name, routine_type FROM information_schema.routines ORDER BY routine_schema, routine_name"))
                    {
                        if (!vendor.IsProcedure(Convert.ToString(row[3])))
                            continue;
                        string schema = Schema(Convert.ToString(row[0]), out bool isSystem);
                        if (schema == null)
                            continue;
                        parms.TryGetValue(row[0] + "." + row[1], out List<WrProcParam> list);
                        procs.Add(new WrStoredProcedure(schema == "" ? null : schema, Convert.ToString(row[2]), "", isSystem, (list ?? new List<WrProcParam>()).ToArray()));
                    }
                }
                catch (DbException)
                {
                    // no routines in this catalogue.
                }
                StoredProcedures = procs.ToArray();
            }
        }

        private static object Scalar(DbConnection conn, string sql)
        {
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        private static List<object[]> Rows(DbConnection conn, string sql)
        {
            var rows = new List<object[]>();
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (DbDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        for (int i = 0; i < row.Length; i++)
                            if (row[i] is DBNull)
                                row[i] = null;
                        rows.Add(row);
                    }
            }
            return rows;
        }
    }
}
