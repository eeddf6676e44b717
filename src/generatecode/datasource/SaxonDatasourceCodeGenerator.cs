/*
 * Writes the source text that opens a Saxon XML data source for C#, Visual Basic or Java. Each
 * method picks one of two forms, depending on whether the profile has a schema connection string.
 * Without one, the constructor gets the connection string and a null schema; with one, it gets
 * both. Either way the opening string also sets Map to mapVariables and adds the source to
 * dataSources under the profile's name, and the second string closes it.
 */
using System;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using org.apache.commons.lang;

namespace ElraNo.net.obteren.arrow.generatecode.datasource {
   public class SaxonDatasourceCodeGenerator : IDatasourceCodeGenerator {
      public SaxonDatasourceCodeGenerator(SaxonDataSourceInfo datasource) {
      }

      public string[] CSharpGenerate(DataSourceProfile profile, String name) {
         SaxonDataSourceInfo info = (SaxonDataSourceInfo)profile.DataSourceInfo;
         // A null or empty SchemaConnectionString counts as no schema, so the generated
         // constructor call receives C# null as its second argument.
         if (string.IsNullOrEmpty (info.SchemaConnectionString)) {
            String[] code = {
                                String.Format("using (SaxonDataSourceImpl {0} = new SaxonDataSourceImpl(@\"{1}\", null)) {{\n", name, info.ConnectionString) +
                                String.Format ("{0}.Map = mapVariables;\n", name) +
                                String.Format ("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
                                "}" };
            return code;
         }
         Trap.trap();
         // With a schema, both connection strings go into verbatim @"..." literals, data first,
         // then schema.
         String[] code2 = {
                             String.Format("using (SaxonDataSourceImpl {0} = new SaxonDataSourceImpl(@\"{1}\", @\"{2}\")) {{\n", name, info.ConnectionString, info.SchemaConnectionString) +
                             String.Format ("{0}.Map = mapVariables;\n", name) +
                             String.Format ("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
                             "}" };
         return code2;
      }
      public string[] VBGenerate(DataSourceProfile profile, String name) {
         SaxonDataSourceInfo info = (SaxonDataSourceInfo)profile.DataSourceInfo;
         if (string.IsNullOrEmpty (info.SchemaConnectionString)) {
            String[] code = {
                                String.Format("Using {0} = New SaxonDataSourceImpl(\"{1}\", DirectCast(Nothing, String))\n", name, info.ConnectionString) +
                                String.Format ("{0}.Map = mapVariables\n", name) +
                                String.Format ("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
                                "End Using" };
            return code;
         }
         String[] code2 = {
                             String.Format("Using {0} = New SaxonDataSourceImpl(\"{1}\", \"{2}\")\n", name, info.ConnectionString, info.SchemaConnectionString) +
                             String.Format ("{0}.Map = mapVariables\n", name) +
                             String.Format ("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
                             "End Using" };
         return code2;
      }

      /// <summary>
      /// Both connection strings pass through escapeJava before they are quoted, and the close()
      /// call in the second element ends the data source's use.
      /// </summary>
      public string[] JavaGenerate(DataSourceProfile profile, String name) {
         SaxonDataSourceInfo info = (SaxonDataSourceInfo)profile.DataSourceInfo;
         if (string.IsNullOrEmpty (info.SchemaConnectionString)) {
            String[] code = {
                                String.Format("DataSourceProvider {0} = new SaxonDataSource(\"{1}\", null);\n", name, StringEscapeUtils.escapeJava(info.ConnectionString)) +
                                String.Format ("{0}.setMap(mapVariables);\n", name) +
                                String.Format ("dataSources.put(\"{0}\", {1});\n", profile.Name, name),
                                String.Format ("{0}.close();", name) };
            return code;
         }
         String[] code2 = {
                             String.Format("DataSourceProvider {0} = new SaxonDataSource(\"{1}\", ", name, StringEscapeUtils.escapeJava(info.ConnectionString)) +
                             String.Format ("\"{0}\");\n", StringEscapeUtils.escapeJava(info.SchemaConnectionString)) +
                             String.Format ("{0}.setMap(mapVariables);\n", name) +
                             String.Format ("dataSources.put(\"{0}\", {1});\n", profile.Name, name),
                             String.Format ("{0}.close();", name) };
         return code2;
      }
   }
}
