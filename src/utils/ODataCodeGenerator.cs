using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.utils.generatecode;

namespace ElraNo.net.obteren.arrow.utils
{
	class ODataCodeGenerator : DatasourceCodeGenerator
	{
		public ODataCodeGenerator(IDataSourceInfo Info) : base(Info) { }

		//If you actually want your datasource to function properly you may need to add some additional code to your connection
		//string, for now it is built so that it will generate, however due to the number of datasources supported and the differing implementation
		//We cannot guarantee that your code will work out of the box, please read the documentation surrounding this.

		public override string CSharpGenerate(string name)
		{
			var data = Info as ODataSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			retval += "IReportDataSource " + name + "Data = new ODataDataSourceImpl(\"" + data.Url.Replace(";", "%SC%") + "\", \"VERSION_NUMBER\");";
			return retval;
		}
		public override string JavaGenerate(string name)
		{
			var data = Info as ODataSourceInfo;
			string retval = BaseCodeGenerator.MakeComment("Datasource connection code for  " + name);
			retval += "DataSourceProvider " + name + "Data = new OData4jDataSource(\"" + data.Url.Replace(";", "%SC%") + "\");";
			return retval;
		}
	}
}
