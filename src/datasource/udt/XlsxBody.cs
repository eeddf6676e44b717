/*
 * Excel (XLSX) form of OpenXmlBody. The type is fixed to XLSX, so content stored through
 * AddExcelFile is always recorded as TABLE.
 */
using System;
using System.Xml;
using ElraNo.net.obteren.arrow.data_objects;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public class XlsxBody : OpenXmlBody, IDisposable
  {
    public XlsxBody() : base(CombinedDocument.FILE_TYPE.XLSX)
    {
      Kailua.net.obteren.utils.Trap.trap();
    }

    public XlsxBody(XmlNode node) : base(node, CombinedDocument.FILE_TYPE.XLSX)
    {
    }

    /// <summary>
    /// The cleanup step in AddOpenXmlFile applies only to DOCX, so the XLSX file is embedded
    /// unchanged.
    /// </summary>
    public static void AddExcelFile(string rdlxFilename, string openXmlFilename, string bodyName, string bodyDescription,
      DataSourceProfileCollection datasourceList)
    {
      AddOpenXmlFile(rdlxFilename, openXmlFilename, CombinedDocument.FILE_TYPE.XLSX, bodyName, bodyDescription, datasourceList);
    }
  }
}
