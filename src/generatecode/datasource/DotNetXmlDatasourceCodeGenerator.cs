/*
 * Emits source fragments that open an XML data source in generated C#, VB or Java code, set its
 * map to mapVariables and register it in dataSources under the profile's name. Each method picks
 * one of two forms depending on whether a schema location is set. With no schema, a null schema
 * argument is emitted; otherwise the schema string becomes the second argument. Each returns the
 * opening code plus the matching close: "}" for C#, "End Using" for VB, and a close() call for
 * Java.
 */
using System;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using Environment = System.Environment;

namespace ElraNo.net.obteren.arrow.generatecode.datasource
{
    public class DotNetXmlDatasourceCodeGenerator : IDatasourceCodeGenerator
    {

        public DotNetXmlDatasourceCodeGenerator(DotNetXmlDataSourceInfo datasource)
        {

        }
        public string[] CSharpGenerate(DataSourceProfile profile, string name)
        {
            DotNetXmlDataSourceInfo ds = (DotNetXmlDataSourceInfo)profile.DataSourceInfo;
            // IsNullOrEmpty treats an empty schema string like null, so it also produces the
            // null-schema form.
            if (string.IsNullOrEmpty(ds.SchemaConnectionString))
                return new string[] {
                    string.Format("using (XmlDataSourceImpl {0} = new XmlDataSourceImpl(@\"{1}\", (string) null)) {{\n", name, ds.ConnectionString) +
                    string.Format("{0}.Map = mapVariables;\n", name) +
                    string.Format("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
                    "}" };
            // Verbatim @"..." literals keep backslashes in file paths literal in the generated C#.
            return new string[] {
                String.Format("using (XmlDataSourceImpl {0} = new XmlDataSourceImpl(@\"{1}\", @\"{2}\")) {{\n", name, ds.ConnectionString, ds.SchemaConnectionString) +
                String.Format("{0}.Map = mapVariables;\n", name) +
                String.Format("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
                "}" };
        }

        public string[] VBGenerate(DataSourceProfile profile, string name)
        {
            DotNetXmlDataSourceInfo ds = (DotNetXmlDataSourceInfo)profile.DataSourceInfo;
            // VB string literals have no backslash escapes, so paths are inserted unchanged, and
            // DirectCast(Nothing, String) gives the null schema argument the String type.
            if (string.IsNullOrEmpty(ds.SchemaConnectionString))
                return new string[] {
                    String.Format("Using {0} = New XmlDataSourceImpl(\"{1}\", DirectCast(Nothing, String))\n", name, ds.ConnectionString) +
                    String.Format("{0}.Map = mapVariables\n", name) +
                    String.Format("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
                    "End Using" };
            return new string[] {
                String.Format("Using {0} = New XmlDataSourceImpl(\"{1}\", \"{2}\")\n", name, ds.ConnectionString, ds.SchemaConnectionString) +
                String.Format("{0}.Map = mapVariables\n", name) +
                String.Format("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
                "End Using" };
        }

        /// <summary>
        /// Java output builds a Dom4jDataSource rather than XmlDataSourceImpl. Paths go through
        /// escapeJava, so a path C:\data is written in the Java source with its backslash doubled.
        /// </summary>
        public string[] JavaGenerate(DataSourceProfile profile, string name)
        {
            DotNetXmlDataSourceInfo ds = (DotNetXmlDataSourceInfo)profile.DataSourceInfo;
            // Without a schema, the second constructor argument is the Java literal null.
            if (string.IsNullOrEmpty(ds.SchemaConnectionString))
                return new string[]{
                    String.Format("DataSourceProvider {0} = new Dom4jDataSource(\"{1}\", null);\n", name, org.apache.commons.lang.StringEscapeUtils.escapeJava(ds.ConnectionString)) +
                    String.Format("{0}.setMap(mapVariables);\n", name) +
                    String.Format("dataSources.put(\"{0}\", {1});\n", profile.Name, name),
                    String.Format("{0}.close();", name) 
                };

            return new string[] {
                String.Format("DataSourceProvider {0} = new Dom4jDataSource(\"{1}\", ", name, org.apache.commons.lang.StringEscapeUtils.escapeJava(ds.ConnectionString)) +
                String.Format("\"{0}\");\n", org.apache.commons.lang.StringEscapeUtils.escapeJava(ds.SchemaConnectionString)) +
                String.Format("{0}.setMap(mapVariables);\n", name) +
                String.Format("dataSources.put(\"{0}\", {1});\n", profile.Name, name),
                String.Format("{0}.close();", name)
            };
        }

    }
}
