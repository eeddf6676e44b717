using System;
using System.IO;
using ElraNo.net.obteren.arrow.datasource;
using System.Collections.Generic;
using net.obteren.tags;

namespace ElraNo.net.obteren.arrow.generatecode.old
{
    //code generation
    class AdoCodeGenerator : DatasourceCodeGenerator
    {
        /// <summary>
        /// Turns an ADO data source definition into a C# or Java snippet that opens the same
        /// database from a user's program.
        /// </summary>
        public AdoCodeGenerator(IDataSourceInfo Info) : base(Info) { }
        public override string CSharpGenerate(String name)
        {
            ElraNo.net.obteren.arrow.datasource.ado.AdoDataSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.ado.AdoDataSourceInfo;
            string src = MakeComment("Datasource connection code for  " + name);

            // Semicolons in the connection string become %SC%, so the generated text carries none
            // of its own; the same token appears in the SQL Server JDBC URL template.
            src += "string " + name + "StrConn = \"" + info.ConnectionString.Replace(";", "%SC%") + "\";";
            // IsRestFul picks between the plain data source class and the Impl class behind the
            // IReportDataSource interface.
            if (IsRestFul)
                src += "var " + name + "Data = new AdoDataSource(\"" + Info.FactoryClass + "\", " + name + "StrConn);";
            else
                src += "IReportDataSource " + name + "Data = new AdoDataSourceImpl(\"" + Info.FactoryClass + "\", " + name + "StrConn);";

            return src;
        }

        public override string JavaGenerate(String name)
        {
            ElraNo.net.obteren.arrow.datasource.ado.AdoDataSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.ado.AdoDataSourceInfo;
            string src = MakeComment("Datasource connection code for  " + name);

            // Outside the RESTful form this throws NotImplementedException when the factory class
            // matches no entry in the JDBC table, so an unsupported provider produces no Java code.
            JdbcData JData = IsRestFul ? null : JdbcData.GetDriverName(Info.FactoryClass);
            // Only the HARDCODED credential option copies the real password into the snippet; any
            // other setting writes a placeholder for the user to replace.
            string pwd = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? "\"" + Info.Credentials.Password + "\"" : "\"YOUR PASSWORD HERE\"";
            string uid = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? "\"" + Info.Credentials.Username + "\"" : "\"YOUR USERNAME HERE\"";
            string server = info.Server.Name;
            string database = info.Database.Name;
            // The server and database names are dropped into the %SERVER% and %DATABASE% slots of
            // the chosen URL template.
            string jdbcUrl = IsRestFul ? null : JData.jdbcUrl.Replace("%SERVER%", server).Replace("%DATABASE%", database);
            // The RESTful form keeps the .NET factory class and connection string, so the JDBC
            // driver and URL worked out above go unused there.
            if (IsRestFul)
                src += "AdoDataSource " + name + "Data = new AdoDataSource(\"" + Info.FactoryClass + "\",\"" + info.ConnectionString.Replace(";", "%SC%") + "\");";
            else
                src += "DataSourceProvider " + name + "Data = new JdbcDataSource(\"" + JData.jdbcDriverName + "\",\"" + jdbcUrl + "\" ," + uid + "," + pwd + ");";

            return src;
        }
    }
    class XMLCodeGenerator : DatasourceCodeGenerator
    {
        public XMLCodeGenerator(IDataSourceInfo Info) : base(Info) { }
        /// <summary>
        /// Returns the code for an XPath 1.0 source first, then for a Saxon source, and an empty
        /// string for any other info type.
        /// </summary>
        public override string CSharpGenerate(String name)
        {
            string src = "";
            ElraNo.net.obteren.arrow.datasource.xml.xpath1.XPath1DataSourceInfo XPathInfo = Info as ElraNo.net.obteren.arrow.datasource.xml.xpath1.XPath1DataSourceInfo;
            if (XPathInfo != null)
            {
                // The URL is pasted as a literal file path, so the snippet only works where that
                // path can be read.
                src += "FileStream " + name + "Xml = File.OpenRead(\"" + XPathInfo.Url.Replace("\\", "\\\\") + "\");";
                if (IsRestFul)
                    src += "var " + name + "Data = new XmlDataSource(" + name + "Xml);";
                else
                    src += "IReportDataSource " + name + "Data = new XmlDataSourceImpl(" + name + "Xml, false);";

                return src;
            }

            ElraNo.net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo SaxonDataSourceInfo = Info as ElraNo.net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo;
            if (SaxonDataSourceInfo != null)
            {
                src += "FileStream " + name + "Xml = File.OpenRead(\"" + SaxonDataSourceInfo.Url + "\");";
                if (IsRestFul)
                    src += "var " + name + "Data = new SaxonDataSource(" + name + "Xml);";
                else
                    src += "IReportDataSource " + name + "Data = new SaxonDataSourceImpl(" + name + "Xml, false);";

                return src;
            }

            return "";
        }

        /// <summary>
        /// Closes the stream opened by the matching CSharpGenerate, so it has to be emitted after
        /// all code that reads the data.
        /// </summary>
        public override string CSharpGenerateEnd(String name)
        {
            string src = name + "Xml.Close();";
            return src;
        }

        public override string JavaGenerate(String name)
        {
            string src = "";
            ElraNo.net.obteren.arrow.datasource.xml.xpath1.XPath1DataSourceInfo XPathInfo = Info as ElraNo.net.obteren.arrow.datasource.xml.xpath1.XPath1DataSourceInfo;
            if (XPathInfo != null)
            {
                // MakeComment's return value is dropped here, so this text never reaches the
                // generated source.
                MakeComment("Open an inputfilestream for our data file");
                src += "FileInputStream " + name + "Xml = new FileInputStream(\"" + XPathInfo.Url + "\");";

                MakeComment("Open a data object to connect to our xml file");
                if (IsRestFul)
                    src += "XmlDataSource " + name + "Data = new XmlDataSource(" + name + "Xml);";
                else
                    src += "DataSourceProvider " + name + "Data = new Dom4jDataSource(" + name + "Xml);";

                return src;
            }

            ElraNo.net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo SaxonDataSourceInfo = Info as ElraNo.net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo;
            if (SaxonDataSourceInfo != null)
            {
                MakeComment("Open an inputfilestream for our data file");
                src += "FileInputStream " + name + "Xml = new FileInputStream(\"" + SaxonDataSourceInfo.Url + "\");";

                MakeComment("Open a data object to connect to our xml file");
                if (IsRestFul)
                    src += "XmlDataSource " + name + "Data = new SaxonDataSource(" + name + "Xml);";
                else
                    src += "DataSourceProvider " + name + "Data = new SaxonDataSource(" + name + "Xml);";

                return src;
            }

            return "";
        }

        /// <summary>
        /// Counterpart of JavaGenerate; closes the FileInputStream it opened.
        /// </summary>
        public override string JavaGenerateEnd(String name)
        {
            string src = name + "Xml.close();";
            return src;
        }
    }
    class JSONCodeGenerator : DatasourceCodeGenerator
    {
        public JSONCodeGenerator(IDataSourceInfo Info) : base(Info) { }
        public override string CSharpGenerate(String name)
        {
            ElraNo.net.obteren.arrow.datasource.json.JsonDataSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.json.JsonDataSourceInfo;
            string src = MakeComment("Datasource code for " + name);
            string fileLocation = info.FileLocation;
            // USERNAME and PASSWORD are written as bare identifiers that the user's program has to
            // define.
            src += "IReportDataSource " + name + "Data = new JsonDataSourceImpl(\"" + fileLocation + "\", USERNAME, PASSWORD);";
            return src;
        }

        public override string JavaGenerate(String name)
        {
            ElraNo.net.obteren.arrow.datasource.json.JsonDataSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.json.JsonDataSourceInfo;
            string src = MakeComment("Datasource code for " + name);
            string fileLocation = info.FileLocation;
            src += "DataSourceProvider " + name + "Data = new JsonDataSource(\"" + fileLocation + "\", USERNAME, PASSWORD);";
            return src;
        }
    }
    class ODataCodeGenerator : DatasourceCodeGenerator
    {
        public ODataCodeGenerator(IDataSourceInfo Info) : base(Info) { }
        public override string CSharpGenerate(string name)
        {
            ElraNo.net.obteren.arrow.datasource.odata.ODataSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.odata.ODataSourceInfo;
            string src = MakeComment("Datasource connection code for  " + name);
            // The "VERSION_NUMBER" literal is a placeholder for the user to fill in.
            src += "IReportDataSource " + name + "Data = new ODataDataSourceImpl(\"" + info.Url.Replace(";", "%SC%") + "\", \"VERSION_NUMBER\");";
            return src;
        }

        public override string JavaGenerate(string name)
        {
            ElraNo.net.obteren.arrow.datasource.odata.ODataSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.odata.ODataSourceInfo;
            string src = MakeComment("Datasource connection code for  " + name);
            src += "DataSourceProvider " + name + "Data = new OData4jDataSource(\"" + info.Url.Replace(";", "%SC%") + "\");";
            return src;
        }
    }
    class MongoCodeGenerator : DatasourceCodeGenerator
    {
        public MongoCodeGenerator(IDataSourceInfo Info) : base(Info) { }
        public override string CSharpGenerate(string name)
        {
            ElraNo.net.obteren.arrow.datasource.mongodb.MongoDBSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.mongodb.MongoDBSourceInfo;
            string src = MakeComment("Datasource connection code for  " + name);
            // Only the HARDCODED credential option writes the connection string with its password;
            // any other setting writes it with the password starred.
            string connStr = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? info.ConnectionStringWithCreds : info.ConnectionStringSafe;
            src += "IReportDataSource " + name + "Data = new MongoDBDataSourceImpl(\"" + connStr + "\");";
            return src;
        }

        public override string JavaGenerate(string name)
        {
            ElraNo.net.obteren.arrow.datasource.mongodb.MongoDBSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.mongodb.MongoDBSourceInfo;
            string src = MakeComment("Datasource connection code for  " + name);
            string connStr = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? info.ConnectionStringWithCreds : info.ConnectionStringSafe;
            src += "DataSourceProvider " + name + "Data = new MongoDBDataSource(\"" + connStr + "\");";
            return src;
        }
    }
    class SalesForceCodeGenerator : DatasourceCodeGenerator
    {
        public SalesForceCodeGenerator(IDataSourceInfo Info) : base(Info) { }
        public override string CSharpGenerate(string name)
        {
            var info = Info;
            // As in the ADO generator: HARDCODED writes the stored values and any other option
            // writes placeholders.
            string pwd = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? "\"" + info.Credentials.Password + "\"" : "\"YOUR PASSWORD HERE\"";
            string uid = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? "\"" + info.Credentials.Username + "\"" : "\"YOUR USERNAME HERE\"";
            string src = MakeComment("Datasource connection code for  " + name);
            // The username and password strings already carry their quotes, so only the token
            // is quoted here.
            src += "IReportDataSource " + name + "Data = new SFDataSourceImpl(" + uid + ", " + pwd + ", \"" + info.Credentials.SecurityToken + "\", true);";
            return src;
        }

        public override string JavaGenerate(string name)
        {
            ElraNo.net.obteren.arrow.datasource.salesforce.SFDataSourceInfo info = Info as ElraNo.net.obteren.arrow.datasource.salesforce.SFDataSourceInfo;
            string src = MakeComment("Datasource connection code for  " + name);
            string pwd = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? "\"" + Info.Credentials.Password + "\"" : "\"YOUR PASSWORD HERE\"";
            string uid = ElraNo.net.obteren.arrow.utils.OptionsServer.DatasourceCredentials == Robot.Robot.DatasourceCredential.HARDCODED ? "\"" + Info.Credentials.Username + "\"" : "\"YOUR USERNAME HERE\"";
            src += "DataSourceProvider " + name + "Data = new salesforceDataSource(" + uid + ", " + pwd + ", \"" + info.securityToken + "\", true);";
            return src;
        }
    }
    /// <summary>
    /// Maps a .NET ADO provider name to a JDBC driver class and a URL template with %SERVER%,
    /// %DATABASE% and %SC% slots.
    /// </summary>
    class JdbcData
    {
        public static List<JdbcData> jdbcMap;

        static JdbcData()
        {

            // List order decides which entry wins when more than one matches in GetDriverName.
            jdbcMap = new List<JdbcData>();

            jdbcMap.Add(new JdbcData("System.Data.SqlClient",
                "com.microsoft.sqlserver.jdbc.SQLServerDriver",
                "jdbc:sqlserver://%SERVER%%SC%DatabaseName=%DATABASE%"));
            jdbcMap.Add(new JdbcData("IBM.Data.DB2",
                "COM.ibm.db2.jdbc.app.DB2Driver",
                "jdbc:db2://%SERVER%/%DATABASE%"));
            jdbcMap.Add(new JdbcData("Oracle.DataAccess.Client",
                "oracle.jdbc.driver.OracleDriver",
                "jdbc:oracle:thin:@//%SERVER%:1521/%DATABASE%"));
            jdbcMap.Add(new JdbcData("MySql.Data.MySqlClient",
                "com.mysql.jdbc.Driver",
                "jdbc:mysql://%SERVER%/%DATABASE%"));
            // Npgsql is mapped to the Redshift JDBC driver.
            jdbcMap.Add(new JdbcData("Npgsql",
                "com.amazon.redshift.jdbc41.Driver",
 
 "jdbc:redshift://%SERVER%/%DATABASE%"));
        }
        public JdbcData(String netDriverName, String jdbcDriverName, string jdbcUrl)
        {
            this.netDriverName = netDriverName;
            this.jdbcDriverName = jdbcDriverName;
            this.jdbcUrl = jdbcUrl;
        }

        internal String jdbcDriverName;
        internal string jdbcUrl;
        internal String netDriverName;

        /// <summary>
        /// Compares only as many leading characters as the shorter of the two names has. For
        /// example "System.Data" matches "System.Data.SqlClient", so a short or empty factory class
        /// matches the first entry.
        /// </summary>
        public static JdbcData GetDriverName(string factoryClass)
        {
            foreach (var jd in jdbcMap)
            {
                if (jd.netDriverName.Substring(0, Math.Min(factoryClass.Length, jd.netDriverName.Length)).Contains(factoryClass.Substring(0, Math.Min(factoryClass.Length, jd.netDriverName.Length))))
                    return jd;
            }

            throw new System.NotImplementedException("User is attempting to generate code on a template that is not a supported jdbc type, driver: " + factoryClass);
        }
    }
}
