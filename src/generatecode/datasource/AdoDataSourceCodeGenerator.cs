/*
 * Emits source fragments that open an ADO data source inside generated C#, VB or Java report code.
 * Each fragment binds mapVariables to the source and registers it in a dataSources map under the
 * profile's name. Every method returns two strings: the opening code, and the code that closes the
 * source, which goes after the report has processed its data. C# and VB output build an
 * AdoDataSourceImpl directly from the factory class and connection string. Java output looks up a
 * JDBC driver and URL pattern for the factory class in a fixed table, and falls back to commented
 * instructions when no entry matches.
 */
using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using Environment = System.Environment;

namespace ElraNo.net.obteren.arrow.generatecode.datasource
{
    public class AdoDatasourceCodeGenerator : IDatasourceCodeGenerator
    {
        public AdoDatasourceCodeGenerator(AdoDataSourceInfo profile)
        {

        }

        /// <summary>
        /// The first string ends by opening a using block, which the second string "}" closes. The
        /// verbatim @"..." literal leaves backslashes in the connection string as they are.
        /// </summary>
        public string[] CSharpGenerate(DataSourceProfile profile, String name)
        {
            AdoDataSourceInfo ds = (AdoDataSourceInfo)profile.DataSourceInfo;
            return new string[] {
                String.Format("using (AdoDataSourceImpl {0} = new AdoDataSourceImpl(\"{1}\", @\"{2}\")) {{\n", name, ds.FactoryClass, ds.ConnectionString) +
                String.Format("{0}.Map = mapVariables;\n", name) +
                String.Format("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
                "}" };
        }

        public string[] VBGenerate(DataSourceProfile profile, String name)
        {
            AdoDataSourceInfo ds = (AdoDataSourceInfo)profile.DataSourceInfo;
            return new string[] {
                String.Format("Using {0} = New AdoDataSourceImpl(\"{1}\", \"{2}\")\n", name, ds.FactoryClass, ds.ConnectionString) +
                String.Format("{0}.Map = mapVariables\n", name) +
                String.Format("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
                "End Using" };
        }

        /// <summary>
        /// Turns the ADO settings into a JdbcDataSource construction. The driver class and URL come
        /// from the JdbcData table, and the URL is filled from the server and database names. Empty
        /// credentials become placeholder text for the user to replace. Each value goes through
        /// escapeJava so it can sit inside a Java string literal.
        /// </summary>
        public string[] JavaGenerate(DataSourceProfile profile, String name)
        {
            AdoDataSourceInfo ds = (AdoDataSourceInfo)profile.DataSourceInfo;
            JdbcData jdbcData = JdbcData.GetDriverName(ds.FactoryClass);

            // No table entry matched, so only commented guidance and a template line are emitted,
            // and the empty second string means there is no close call to emit.
            if (jdbcData == null)
            {
                Kailua.net.obteren.utils.Trap.trap();
                return new string[] {
                    String.Format("// We don't have a JDBC mapping for the ADO connector {0}\n", ds.FactoryClass) +
                    "// Determine what JDBC connector and url syntax you need and then add something in the form of:\n" +
                    String.Format("DataSourceProvider {0} = new JdbcDataSource(\"connector.classpath\", \"connection_url\");\n", name),
                    "" };
            }

            String ret = String.Format("// Mapping ADO ({0}, {1}) to JDBC - you may need to edit this.\n", ds.FactoryClass, ds.ConnectionString);
            String username = String.IsNullOrEmpty(ds.Credentials.Username) ? "YOUR USERNAME HERE" : ds.Credentials.Username;
            String password = String.IsNullOrEmpty(ds.Credentials.Password) ? "YOUR PASSWORD HERE" : ds.Credentials.Password;
            String url = String.Format(jdbcData.jdbcUrl, ds.Server.Name, ds.Database.Name);
            ret += String.Format("DataSourceProvider {0} = new JdbcDataSource(", name) +
                String.Format("\"{0}\", ", org.apache.commons.lang.StringEscapeUtils.escapeJava(jdbcData.jdbcDriverName)) +
                String.Format("\"{0}\", ", org.apache.commons.lang.StringEscapeUtils.escapeJava(url)) +
                String.Format("\"{0}\", ", org.apache.commons.lang.StringEscapeUtils.escapeJava(username)) +
                String.Format("\"{0}\");\n", org.apache.commons.lang.StringEscapeUtils.escapeJava(password));
            ret += String.Format("{0}.setMap(mapVariables);\n", name) +
                String.Format("dataSources.put(\"{0}\", {1});\n", profile.Name, name);
            return new string[] { ret, String.Format("{0}.close();", name) };
        }

        private class JdbcData
        {
            private static List<JdbcData> jdbcMap;

            /// <summary>
            /// Filled once, before the first lookup. Order matters because GetDriverName returns
            /// the first entry that matches.
            /// </summary>
            static JdbcData()
            {
                jdbcMap = new List<JdbcData>();
                jdbcMap.Add(new JdbcData("System.Data.SqlClient", "com.microsoft.sqlserver.jdbc.SQLServerDriver", "jdbc:sqlserver://{0};DatabaseName={1}"));
                jdbcMap.Add(new JdbcData("IBM.Data.DB2", "COM.ibm.db2.jdbc.app.DB2Driver", "jdbc:db2://{0}/{1}"));
                jdbcMap.Add(new JdbcData("Oracle.DataAccess.Client", "oracle.jdbc.driver.OracleDriver", "jdbc:oracle:thin:@//{0}:1521/{1}"));
                jdbcMap.Add(new JdbcData("MySql.Data.MySqlClient", "com.mysql.jdbc.Driver", "jdbc:mysql://{0}/{1}"));
                jdbcMap.Add(new JdbcData("Npgsql", "com.amazon.redshift.jdbc41.Driver", "jdbc:redshift://{0}/{1}"));
            }
            internal String jdbcDriverName;
            /// <summary>
            /// A composite format string in which JavaGenerate puts the server name at {0} and the
            /// database name at {1}.
            /// </summary>
            internal String jdbcUrl;
            internal String netDriverName;

            public JdbcData(String netDriverName, String jdbcDriverName, String jdbcUrl)
            {
                this.netDriverName = netDriverName;
                this.jdbcDriverName = jdbcDriverName;
                this.jdbcUrl = jdbcUrl;
            }

            /// <summary>
            /// A prefix match in either direction: both names are cut to the shorter length, and
            /// because the two pieces are then equally long, Contains is true only when they are
            /// equal. So "System.Data.SqlClient.X" matches "System.Data.SqlClient", and "Npg"
            /// matches "Npgsql". An empty factoryClass cuts both names to "" and matches the first
            /// entry, and a null one throws at .Length. Returns null when no entry matches.
            /// </summary>
            public static JdbcData GetDriverName(String factoryClass)
            {
                foreach (JdbcData data in jdbcMap)
                {
                    if (data.netDriverName.Substring(0, Math.Min(factoryClass.Length, data.netDriverName.Length)).Contains(
                        factoryClass.Substring(0, Math.Min(factoryClass.Length, data.netDriverName.Length))))
                        return data;
                }

                return null;
            }

        };

    }
}
