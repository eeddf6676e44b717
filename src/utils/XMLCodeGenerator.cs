/*
 * Emits code that opens the XML file as a stream named after the data source and wraps that stream
 * in an XML data source. It also emits matching end code that closes the stream. The IsRestFul
 * flag, which the RESTful generator sets, decides which data source type the generated code
 * creates.
 */
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.utils.generatecode;

namespace ElraNo.net.obteren.arrow.utils
{
	class XMLCodeGenerator : DatasourceCodeGenerator
	{
		public XMLCodeGenerator(IDataSourceInfo Info) : base(Info) { }

		public override string CSharpGenerate(string name)
		{
			string retval = "";
			var data = Info as XmlDataSourceInfo;
			// Backslashes are doubled for the string literal, so C:\x\a.xml becomes C:\\x\\a.xml.
			retval += "FileStream " + name + "Xml = File.OpenRead(\"" + data.Url.Replace("\\", "\\\\") + "\");";
			if (IsRestFul)
			{
				retval += "var " + name + "Data = new XmlDataSource(" + name + "Xml);";
			}
			else
			{
				retval += "IReportDataSource " + name + "Data = new XmlDataSourceImpl(" + name + "Xml, false);";
			}
			return retval;
		}
		public override string CSharpGenerateEnd(string name)
		{
			// Closes the stream variable opened above, e.g. orders gives ordersXml.Close();. It
			// must come after the report has read the data.
			return name + "Xml.Close();";
		}
		public override string JavaGenerate(string name)
		{
			string retval = "";
			var data = Info as XmlDataSourceInfo;
			retval += BaseCodeGenerator.MakeComment("Open an inputfilestream for our data file");
			retval += "FileInputStream " + name + "Xml = new FileInputStream(\"" + data.Url.Replace("\\", "\\\\") + "\");";
			retval += BaseCodeGenerator.MakeComment("Open a data object to connect to our xml file");
			if (IsRestFul)
			{
				retval += "XmlDataSource " + name + "Data = new XmlDataSource(" + name + "Xml);";
			}
			else
			{
				retval += "DataSourceProvider " + name + "Data = new Dom4jDataSource(" + name + "Xml);";
			}
			return retval;
		}
		public override string JavaGenerateEnd(string name)
		{
			return name + "Xml.close();";
		}
	}
}
