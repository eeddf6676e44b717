/*
 * Writes the source text that opens a Salesforce data source from the profile's credentials, for
 * C#, Visual Basic or Java. Each method puts a placeholder in place of an empty user name or
 * password and writes the user name, password and security token into the constructor call. The
 * opening string then sets Map to mapVariables and adds the source to dataSources; the second
 * returned string closes it.
 */
using System;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.salesforce;
using org.apache.commons.lang;

namespace ElraNo.net.obteren.arrow.generatecode.datasource {
   public class SalesForceDatasourceCodeGenerator : IDatasourceCodeGenerator {
      public SalesForceDatasourceCodeGenerator(SFDataSourceInfo datasource) {
      }

      public string[] CSharpGenerate(DataSourceProfile profile, String name) {
         SFDataSourceInfo info = (SFDataSourceInfo)profile.DataSourceInfo;
         // A null or empty password becomes the text "YOUR PASSWORD", and an empty user name
         // becomes "YOUR USERNAME HERE". The generated call therefore always has a non-empty user
         // name and password.
         String propassword = string.IsNullOrEmpty (info.Credentials.Password) ? "YOUR PASSWORD" : info.Credentials.Password;
         String prousername = string.IsNullOrEmpty (info.Credentials.Username) ? "YOUR USERNAME HERE" : info.Credentials.Username;
         String[] code = {
            String.Format("using (SFDataSourceImpl {0} = new SFDataSourceImpl(@\"{1}\", @\"{2}\",\"{3}\", true)) {{\n", name, prousername.Replace("\"", "\"\""),
                                                                                                                            propassword.Replace("\"", "\"\""), info.Credentials.SecurityToken) +
                             String.Format ("{0}.Map = mapVariables;\n", name) +
                             String.Format ("dataSources.Add(\"{0}\", {1});\n", profile.Name, name),
                             "}" };
         return code;
      }

      public string[] VBGenerate(DataSourceProfile profile, String name) {
         SFDataSourceInfo info = (SFDataSourceInfo)profile.DataSourceInfo;
         String propassword = string.IsNullOrEmpty (info.Credentials.Password) ? "YOUR PASSWORD" : info.Credentials.Password;
         String prousername = string.IsNullOrEmpty (info.Credentials.Username) ? "YOUR USERNAME HERE" : info.Credentials.Username;
         String[] code = {
                             String.Format("Using {0} = new SFDataSourceImpl(\"{1}\", \"{2}\", \"{3}\", True)\n", name, prousername.Replace("\"", "\"\""),
                                                                                                                            propassword.Replace("\"", "\"\""), info.Credentials.SecurityToken) +
                             String.Format ("{0}.Map = mapVariables\n", name) +
                             String.Format ("dataSources.Add(\"{0}\", {1})\n", profile.Name, name),
                             "End Using" };
         return code;
      }

      public string[] JavaGenerate(DataSourceProfile profile, String name) {
         SFDataSourceInfo info = (SFDataSourceInfo)profile.DataSourceInfo;
         String propassword = string.IsNullOrEmpty (info.Credentials.Password) ? "YOUR PASSWORD" : info.Credentials.Password;
         String prousername = string.IsNullOrEmpty (info.Credentials.Username) ? "YOUR USERNAME HERE" : info.Credentials.Username;
         // Java escapes with backslashes, so all three values pass through escapeJava instead of
         // the quote doubling.
         String[] code = {
                             String.Format("DataSourceProvider {0} = new SalesForceDataSource(\"{1}\", \"{2}\", \"{3}\", true);\n", name,
                                           StringEscapeUtils.escapeJava(prousername), StringEscapeUtils.escapeJava(propassword),
                                           StringEscapeUtils.escapeJava(info.Credentials.SecurityToken)) +
                             String.Format ("{0}.setMap(mapVariables);\n", name) +
                             String.Format ("dataSources.put(\"{0}\", {1});\n", profile.Name, name),
                             String.Format ("{0}.close();", name) };
         return code;
      }
   }
}
