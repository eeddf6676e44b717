/*
 * Emits one statement, after a comment line, that builds a JSON data source from the stored file
 * location, in either C# or Java form.
 */
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.utils.generatecode;

namespace ElraNo.net.obteren.arrow.utils
{
	class JSONCodeGenerator : DatasourceCodeGenerator
	{
		public JSONCodeGenerator(IDataSourceInfo Info) : base(Info) { }

		public override string CSharpGenerate(string name)
		{
			var data = Info as JsonDataSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource code for " + name);
			// Doubles backslashes and escapes quotes so the path survives as a C# string literal,
			// e.g. C:\data\a.json becomes C:\\data\\a.json.
			string location = data.FileLocation.Replace("\\", "\\\\").Replace("\"", "\\\"");
			retval += "IReportDataSource " + name + "Data = new JsonDataSourceImpl(\"" + location + "\", USERNAME, PASSWORD);";
			return retval;
		}
		public override string JavaGenerate(string name)
		{
			var data = Info as JsonDataSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource code for " + name);
			string location = data.FileLocation;
			retval += "DataSourceProvider " + name + "Data = new JsonDataSource(\"" + location + "\", USERNAME, PASSWORD);";
			return retval;
		}
	}
}
