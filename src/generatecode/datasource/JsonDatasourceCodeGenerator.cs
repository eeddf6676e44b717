/*
 * Builds the source text that opens a JSON data source from a connection string, for C#, Visual
 * Basic or Java output. Each method reads the profile's JsonDataSourceInfo and returns two
 * strings. The first declares the data source under the given name, sets its Map to mapVariables
 * and adds it to dataSources under the profile's name. The second closes it.
 */
using System;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.json;
using org.apache.commons.lang;

namespace ElraNo.net.obteren.arrow.generatecode.datasource {
   public class JsonDatasourceCodeGenerator : IDatasourceCodeGenerator {
      public JsonDatasourceCodeGenerator(JsonDataSourceInfo datasource) {
      }
      /// <summary>
      /// The cast requires the profile to hold a JsonDataSourceInfo. In the format string "{{"
      /// yields one literal brace, which opens the using block that the second element "}" closes.
      /// The connection string goes into a verbatim @"..." literal.
      /// </summary>
      public string[] CSharpGenerate(DataSourceProfile profile, String name) {
         JsonDataSourceInfo info = (JsonDataSourceInfo)profile.DataSourceInfo;
         String[] code = {
                             String.Format("using (JsonDataSourceImpl {0} = new JsonDataSourceImpl(@\"{1}\", JsonDataSourceImpl.MODE.CONNECTION_STRING)) {{\n", name, info.ConnectionString) +
                             String.Format ("{0}.Map = mapVariables;\n", name) +
                             String.Format ("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
                             "}" };
         return code;
      }
      public string[] VBGenerate(DataSourceProfile profile, String name) {
         JsonDataSourceInfo info = (JsonDataSourceInfo)profile.DataSourceInfo;
         String[] code = {
                             String.Format("Using {0} = new JsonDataSourceImpl(\"{1}\", JsonDataSourceImpl.MODE.CONNECTION_STRING)\n", name, info.ConnectionString) +
                             String.Format ("{0}.Map = mapVariables\n", name) +
                             String.Format ("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
                             "End Using" };
         return code;
      }

      /// <summary>
      /// Java has no using block, so the second element is an explicit close() call. The connection
      /// string is escaped with escapeJava before it is quoted.
      /// </summary>
      public string[] JavaGenerate(DataSourceProfile profile, String name) {
         JsonDataSourceInfo info = (JsonDataSourceInfo)profile.DataSourceInfo;
         String[] code = {
                             String.Format("DataSourceProvider {0} = new JsonDataSource(\"{1}\", JsonDataSource.MODE_CONNECTION_STRING);\n", name, StringEscapeUtils.escapeJava(info.ConnectionString)) +
                             String.Format ("{0}.setMap(mapVariables);\n", name) +
                             String.Format ("dataSources.put(\"{0}\", {1});\n", profile.Name, name),
                             String.Format ("{0}.close();", name) };
         return code;
      }

   }
}
