/*
 * Writes the source text that opens an OData data source for C#, Visual Basic or Java. It follows
 * the JSON generator, but the constructor takes only the connection string. Each method returns
 * two strings. The first creates the data source, assigns mapVariables to its Map and registers it
 * in dataSources by profile name; the second is the closing code.
 */
using System;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.odata;
using org.apache.commons.lang;

namespace ElraNo.net.obteren.arrow.generatecode.datasource
{
    public class ODataDatasourceCodeGenerator : IDatasourceCodeGenerator
   {
        public ODataDatasourceCodeGenerator(ODataSourceInfo datasource){
        }
        /// <summary>
        /// The cast throws if the profile's info is not an ODataSourceInfo. "{{" formats as a
        /// single "{", which the second element "}" matches.
        /// </summary>
        public string[] CSharpGenerate(DataSourceProfile profile, String name){
           ODataSourceInfo info = (ODataSourceInfo)profile.DataSourceInfo;
        String[] code = {
              String.Format("using (ODataDataSourceImpl {0} = new ODataDataSourceImpl(@\"{1}\")) {{\n", name, info.ConnectionString) +
              String.Format ("{0}.Map = mapVariables;\n", name) +
              String.Format ("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
              "}" };
        return code;
     }
     public string[] VBGenerate(DataSourceProfile profile, String name){
        ODataSourceInfo info = (ODataSourceInfo)profile.DataSourceInfo;
        String[] code = {
              String.Format("Using {0} = new ODataDataSourceImpl(\"{1}\")\n", name, info.ConnectionString) +
              String.Format ("{0}.Map = mapVariables\n", name) +
              String.Format ("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
              "End Using" };
        return code;
     }
        /// <summary>
        /// The second element, name.close(), does the work that ending a using block does in the
        /// other two languages.
        /// </summary>
        public string[] JavaGenerate(DataSourceProfile profile, String name) {
            ODataSourceInfo info = (ODataSourceInfo)profile.DataSourceInfo;
            String[] code = {
                             String.Format("DataSourceProvider {0} = new ODataDataSource(\"{1}\");\n", name, StringEscapeUtils.escapeJava(info.ConnectionString)) +
                             String.Format ("{0}.setMap(mapVariables);\n", name) +
                             String.Format ("dataSources.put(\"{0}\", {1});\n", profile.Name, name),
                             String.Format ("{0}.close();", name) };
            return code;
        }
   }
}
