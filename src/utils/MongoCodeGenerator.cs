/*
 * Emits the statement that builds a MongoDB data source in C# or Java, choosing which connection
 * string to embed from the credentials option.
 */
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.utils.generatecode;

namespace ElraNo.net.obteren.arrow.utils
{
	class MongoCodeGenerator : DatasourceCodeGenerator
	{
		public MongoCodeGenerator(IDataSourceInfo Info) : base(Info) { }

		public override string CSharpGenerate(string name)
		{
			
			var data = Info as MongoDBSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			// Only the FULL_CREDENTIALS setting embeds the connection string that carries
			// credentials, and every other setting embeds the safe variant. The Java method makes
			// the same choice.
			var connString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS ? data.ConnectionStringWithCreds : data.ConnectionStringSafe;
			// The chosen string goes between quotes unchanged.
			retval += "IReportDataSource " + name + "Data = new MongoDBDataSourceImpl(\"" + connString + "\");";
			return retval;
		}
		public override string JavaGenerate(string name)
		{
			var data = Info as MongoDBSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			var connString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS ? data.ConnectionStringWithCreds : data.ConnectionStringSafe;
			retval += "DataSourceProvider " + name + "Data = new MongoDBDataSource(\"" + connString + "\");";
			return retval;
		}
	}
}
