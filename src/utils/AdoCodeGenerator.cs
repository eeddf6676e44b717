using net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.utils.generatecode;

namespace ElraNo.net.obteren.arrow.utils
{
	class AdoCodeGenerator : DatasourceCodeGenerator
	{
		public AdoCodeGenerator(IDataSourceInfo Info) : base(Info) { }

		//If you actually want your datasource to function properly you may need to add some additional code to your connection
		//string, for now it is built so that it will generate, however due to the number of datasources supported and the differing implementation
		//We cannot guarantee that your code will work out of the box, please read the documentation surrounding this.
		public override string CSharpGenerate(string name)
		{
			var data = Info as AdoDataSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			var connString = data.ConnectionString;
			if (OptionsServer.DatasourceCredentials != GenerateTypes.CredentialsType.FULL_CREDENTIALS
				&& Info.Credentials != null && !string.IsNullOrEmpty(Info.Credentials.Password))
			{
				connString = connString.Replace(Info.Credentials.Password, "YOUR PASSWORD HERE");
			}
			retval += "string " + name + "StrConn = \"" + connString.Replace(";", "%SC%") + "\";";
			if (IsRestFul)
			{
				retval += "var " + name + "Data = new AdoDataSource(\"" + Info.FactoryClass + "\", " + name + "StrConn);";
			}
			else
			{
				retval += "IReportDataSource " + name + "Data = new AdoDataSourceImpl(\"" + Info.FactoryClass + "\", " + name + "StrConn);";
			}
			return retval;
		}
		public override string JavaGenerate(string name)
		{
			var data = Info as AdoDataSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			var jdbc = JdbcData.GetDriverName(Info.FactoryClass);
			var passwordString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS
				? "\"" + Info.Credentials.Password + "\""
				: "\"YOUR PASSWORD HERE\"";
			var userNameString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS
				? "\"" + Info.Credentials.Username + "\""
				: "\"YOUR USERNAME HERE\"";
			var server = data.Server.Name;
			var database = data.Database.Name;
			var url = jdbc.jdbcUrl.Replace("%SERVER%", server).Replace("%DATABASE%", database);
			if (IsRestFul)
			{
				retval += "AdoDataSource " + name + "Data = new AdoDataSource(\"" + Info.FactoryClass + "\",\"" + data.ConnectionString.Replace(";", "%SC%") + "\");";
			}
			else
			{
				retval += "DataSourceProvider " + name + "Data = new JdbcDataSource(\"" + jdbc.jdbcDriverName + "\",\"" + url + "\" ," + userNameString + "," + passwordString + ");";
			}
			return retval;
		}
	}
}
