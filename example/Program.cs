// The caller's part, as the add-in does it: hand in a document with its data sources,
// open one and print its tree, then write the code that runs the template.
using System;
using System.IO;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.test;
using ElraNo.net.obteren.arrow.tools;

class Program
{
    static void Main()
    {
        string xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "orders.xml");
        var source = new DotNetXmlDataSourceInfo("Url=" + xml, XmlDataSourceInfo.SCHEMA.none, null);
        var data = new DocGlobal();
        data.AddDatasource(new DataSourceProfile(source, "orders", Path.GetDirectoryName(xml)));
        var doc = new MockDocumentInfo(data);

        Print(source.BuildNodes(doc.TemplateFileName), 0);

        IGeneratorLanguage csharp = GeneratedLanguages.Languages[0];
        Console.WriteLine(csharp.EngineCodeGenerator().GenerateCode(doc));
    }

    static void Print(BaseNode node, int depth)
    {
        Console.WriteLine(new string(' ', depth * 2) + node.Text);
        foreach (BaseNode child in node.Children)
            Print(child, depth + 1);
    }
}
