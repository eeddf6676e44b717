/*
 * Emits the statement that builds a Salesforce data source from a username, a password and a
 * security token, each either the stored value or a placeholder depending on the credentials
 * option.
 */
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.utils.generatecode;

namespace ElraNo.net.obteren.arrow.utils
{
	class SalesForceCodeGenerator : DatasourceCodeGenerator
	{
		public SalesForceCodeGenerator(IDataSourceInfo Info) : base(Info) { }

		public override string CSharpGenerate(string name)
		{
			// The C# path reads all three values from the base info's Credentials, so Credentials
			// must not be null here.
			var data = Info;
			var passwordString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS
				? "\"YOUR PASSWORD HERE\""
				: data.Credentials.Password;
			var userNameString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS
				? "\"YOUR USERNAME HERE\""
				: data.Credentials.Username;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			retval += "IReportDataSource " + name + "Data = new SFDataSourceImpl(\"" + userNameString + "\", \"" + passwordString + "\", \"" + data.Credentials.SecurityToken + "\", true);";
			return retval;
		}

		public override string JavaGenerate(string name)
		{
			// The Java path reads the username and password from the base credentials but takes
			// the security token from the Salesforce-specific info. Info must therefore be an
			// SFDataSourceInfo, or the as-cast yields null and reading securityToken throws.
			var data = Info as ElraNo.net.obteren.arrow.datasource.salesforce.SFDataSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			var passwordString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS
				? "\"YOUR PASSWORD HERE\""
				: Info.Credentials.Password;
			var userNameString = OptionsServer.DatasourceCredentials == GenerateTypes.CredentialsType.FULL_CREDENTIALS
				? "\"YOUR USERNAME HERE\""
				: Info.Credentials.Username;
			retval += "DataSourceProvider " + name + "Data = new salesforceDataSource(" + userNameString + ", " + passwordString + ", " + data.securityToken + ", true);";
			return retval;
		}
	}
}
