using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.salesforce;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.generatecode.old;

namespace ElraNo.net.obteren.arrow.generatecode.datasource {
   public class DatasourceGeneratedCode {
      public string ListItemsCode { get; set; }
      public string InitalizeCode { get; set; }
      public string ClosingCode { get; set; }

      public DatasourceGeneratedCode() {
         ListItemsCode = "";
         ClosingCode = "";
         InitalizeCode = "";
      }

   }



   /// <summary>
   /// Base visitor with common functionality for all language visitors.
   /// </summary>
   public abstract class BaseDataSourceVisitor : IGenerateDataSourceVisitor {
      protected DatasourceGeneratedCode generatedCode = new DatasourceGeneratedCode();
      private int defaultNum = 0;

      protected BaseDataSourceVisitor() {
      }

      /// <summary>
      /// Visit code to make datasources.
      /// </summary>
      /// <param name="profiles">The "profiles" for geting data.</param>
      /// <returns>The generated code for the datasources.</returns>
      public abstract DatasourceGeneratedCode Visit(List<DataSourceProfile> profiles);

      /// <summary>
      /// Visit a ADO source.
      /// </summary>
      /// <param name="dataSource">The AdoDataSourceInfo we're visiting.</param>
      public abstract void VisitAdoDataSource(AdoDataSourceInfo dataSource);


      /// <summary>
      /// Visit a XPathNavigator and write the code.
      /// </summary>
      /// <param name="dataSource">The DotNetDataSource we're visiting.</param>
      public abstract void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource);

      /// <summary>
      /// Visit a Saxon variable and write the code.
      /// </summary>
      /// <param name="saxonDataSourceInfo">The SaxonDataSource we're visiting.</param>
      public abstract void VisitSaxonDataSource(SaxonDataSourceInfo saxonDataSourceInfo);

      public virtual void VisitJsonDataSource(JsonDataSourceInfo dataSource) {
         MakeDatasourceUnsupportedMessage(dataSource);
      }

      public virtual void VisitODataDataSource(ODataSourceInfo dataSource) {
         MakeDatasourceUnsupportedMessage(dataSource);
      }

      public virtual void VisitSalesForceDataSource(SFDataSourceInfo dataSource) {
         MakeDatasourceUnsupportedMessage(dataSource);
      }

      public virtual void VisitMongoDataSource(MongoDBSourceInfo dataSource) {
         MakeDatasourceUnsupportedMessage(dataSource);
      }

      /**
       * Add a message to the generated code that a data source is not supported
       * 
       * @param info the info to report it's not supported.
       */
      protected virtual void MakeDatasourceUnsupportedMessage(IDataSourceInfo info) {
         generatedCode.InitalizeCode += String.Format("\n{1} {0} is not supported", info.VendorName, CommentMark);
      }

      /// <summary>How a line comment begins in the language written.</summary>
      protected virtual string CommentMark => "//";

      /// <summary>
      /// Make a "foo", which is an item in a list, and a new line.
      /// </summary>
      /// <param name="item">Item to make into a list item.</param>
      /// <returns>The list item.</returns>
      protected string MakeListItemNewLine(string item) {
         if (string.IsNullOrEmpty (item))
            return "";
         return Environment.NewLine + MakeStringLiteral(item) + ",";
      }

      /// <summary>
      /// Make a literal item that has quotation marks.
      /// </summary>
      /// <param name="literal">Item to make literal.</param>
      /// <returns>The literal.</returns>
      protected virtual string MakeStringLiteral(String literal) {
         return "\"" + literal?.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
      }

      public string GetName(DataSourceProfile profile) {
         String name = profile.Name;
         if (String.IsNullOrEmpty(name) || !BaseCodeGenerator.isAllLegalCharacters(name)) {
            name = "MyDatasource_" + defaultNum++;
         }
         return name;
      }
   }
}
