/*
 * Word (DOCX) form of OpenXmlBody. Both constructors fix the file type to DOCX, and AddWordFile
 * forwards to AddOpenXmlFile with that type, so content is classified by scanning the document.
 */
using System;
using System.Xml;
using ElraNo.net.obteren.arrow.data_objects;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public class DocxBody : OpenXmlBody, IDisposable
  {
    public DocxBody() : base(CombinedDocument.FILE_TYPE.DOCX)
    {
    }

    public DocxBody(XmlNode node) : base(node, CombinedDocument.FILE_TYPE.DOCX)
    {
    }

    public static void AddWordFile(string rdlxFilename, string openXmlFilename, string bodyName, string bodyDescription,
      DataSourceProfileCollection datasourceList)
    {
      AddOpenXmlFile(rdlxFilename, openXmlFilename, CombinedDocument.FILE_TYPE.DOCX, bodyName, bodyDescription, datasourceList);
    }
  }
}
