/*
 * Holds a user-defined-tag body item backed by an Office Open XML package (DOCX, PPTX or XLSX) and
 * writes new items into the rdlx file. One constructor builds an empty package with its root part.
 * The other rebuilds an item from its rdlx element: name, description, guid, content kind,
 * variable and datasource names, a base64 icon and a base64 package body. AddOpenXmlFile is the
 * write path: it reads the template's metrics, embeds the file as base64 in an item element, saves
 * the rdlx, and then registers the datasource profiles the template names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using net.obteren.api.csharp;
using net.obteren.env;
using Kailua.net.obteren.utils;
using Kailua.net.obteren.utils.xml;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.utils;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public class OpenXmlBody : UdtBodyItem
  {
    private readonly CombinedDocument.FILE_TYPE fileType;
    /// <summary>
    /// Owned by this item; Dispose releases it.
    /// </summary>
    private CombinedDocument openXmlDoc;
    /// <summary>
    /// Names read from the item's datasources and variables elements. Both constructors assign an
    /// empty array rather than null when none are present.
    /// </summary>
    private readonly string[] datasources;
    private readonly string[] variables;

    public OpenXmlBody(CombinedDocument.FILE_TYPE fileType)
    {
      openXmlDoc = new CombinedDocument(fileType);
      // Each package kind needs its own root part (main document, presentation or workbook) before
      // anything can be added to it.
      switch (fileType)
      {
        case CombinedDocument.FILE_TYPE.DOCX:
          openXmlDoc.Docx.AddMainDocumentPart();
          break;
        case CombinedDocument.FILE_TYPE.PPTX:
          openXmlDoc.Pptx.AddPresentationPart();
          break;
        case CombinedDocument.FILE_TYPE.XLSX:
          openXmlDoc.Xlsx.AddWorkbookPart();
          break;
      }
      datasources = new string[0];
      variables = new string[0];
    }

    public OpenXmlBody(XmlNode node, CombinedDocument.FILE_TYPE fileType)
    {
      this.fileType = fileType;
      // Once attributes exist, name and content are required: a missing one throws
      // NullReferenceException, and a content value that is not a CONTENT member makes Enum.Parse
      // throw. Description and guid are optional.
      if (node.Attributes != null)
      {
        name = node.Attributes["name"].Value;
        if (node.Attributes["description"] != null)
          description = node.Attributes["description"].Value;
        if (node.Attributes["guid"] != null)
          udtGuid = node.Attributes["guid"].Value;
        content = (CONTENT) Enum.Parse(typeof (CONTENT), node.Attributes["content"].Value);
      }

      // Names are collected in document order from each variable's name attribute. An element
      // without one contributes an empty string.
      XmlNodeList xmlVars = node.SelectNodes("./variables/variable");
      if ((xmlVars != null) && (xmlVars.Count > 0))
      {
        List<string> vars = new List<string>();
        foreach (XmlElement xmlVar in xmlVars)
          vars.Add(xmlVar.GetAttribute("name"));
        variables = vars.ToArray();
      }
      else
        variables = new string[0];

      XmlNodeList xmlDatasources = node.SelectNodes("./datasources/datasource");
      if ((xmlDatasources != null) && (xmlDatasources.Count > 0))
      {
        List<string> vars = new List<string>();
        foreach (XmlElement datasource in xmlDatasources)
          vars.Add(datasource.GetAttribute("name"));
        datasources = vars.ToArray();
      }
      else
        datasources = new string[0];

      // The icon is stored base64-encoded. Text that is not valid base64 throws FormatException
      // here.
      XmlNode xmlIcon = node.SelectSingleNode("./icon");
      if (xmlIcon == null)
        icon = null;
      else
      {
        byte[] iconData = Convert.FromBase64String(xmlIcon.InnerText);
        using (Stream iconStream = new MemoryStream(iconData))
        {
          icon = new Icon(iconStream);
        }
      }
      // The body holds the whole package as written by AddOpenXmlFile, decoded back to bytes and
      // opened with this item's file type.
      XmlNode xmlBody = node.SelectSingleNode("./body");
      if (xmlBody != null)
      {
        byte[] bodyData = Convert.FromBase64String(xmlBody.InnerText);
        openXmlDoc = new CombinedDocument(fileType, bodyData, false);
      }
    }

    /// <summary>
    /// When an item with the same name already exists, it is rebuilt in place and keeps its guid;
    /// otherwise a new item with a fresh guid is created. The rdlx is written twice: once here for
    /// the item, then by AddDatasource.
    /// </summary>
    protected static void AddOpenXmlFile(string rdlxFilename, string openXmlFilename, CombinedDocument.FILE_TYPE fileType, 
      string bodyName, string bodyDescription, DataSourceProfileCollection allDatasourceProfiles)
    {
      // GetRdlxFile creates the file if it is missing and adds any missing items section, so the
      // later lookup of /user-defined-tags/items finds a node.
      XmlDocument xml = RdlxFile.GetRdlxFile(rdlxFilename);
      XmlNode xmlItem = RdlxFile.SelectByName(xml, "/user-defined-tags/items/item", bodyName);
      bool replace = xmlItem != null;

      TemplateMetrics metrics;
      // Metrics (variable and datasource names) are read from the file as it is before any
      // cleanup.
      using (Stream stream = new FileStream(openXmlFilename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
      {
        metrics = global::net.obteren.api.csharp.Report.GetMetrics(stream);
      }

      // Only DOCX files are passed to DocxUtils.CleanUp with every option. PPTX and XLSX files are
      // left as they are.
      using (Stream stream = new FileStream(openXmlFilename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
      {
        switch (fileType)
        {
          case CombinedDocument.FILE_TYPE.DOCX:
            DocxUtils.CleanUp(stream, DocxUtils.CleanOptions.ALL);
            break;
        }
      }

      string guid;
      // RemoveAll strips both the attributes and the children of the old item so it can be rebuilt
      // from scratch. Its guid is kept, or a new one is made if it had none.
      if (replace)
      {
        guid = xmlItem.Attributes["guid"] != null ? xmlItem.Attributes["guid"].Value : Guid.NewGuid().ToString();
        xmlItem.RemoveAll();
      }
      else
      {
        xmlItem = xml.CreateElement("item");
        guid = Guid.NewGuid().ToString();
      }
      XmlAttribute attr = xml.CreateAttribute("name");
      attr.Value = bodyName;
      xmlItem.Attributes.Append(attr);
      attr = xml.CreateAttribute("guid");
      attr.Value = guid;
      xmlItem.Attributes.Append(attr);
      attr = xml.CreateAttribute("type");
      switch (fileType)
      {
        case CombinedDocument.FILE_TYPE.DOCX:
          attr.Value = "DOCX";
          break;
        case CombinedDocument.FILE_TYPE.PPTX:
          attr.Value = "PPTX";
          break;
        case CombinedDocument.FILE_TYPE.XLSX:
          attr.Value = "XLSX";
          break;
      }
      xmlItem.Attributes.Append(attr);
      // The description attribute is written only when the text is non-empty, matching the
      // constructor's optional read.
      if (!String.IsNullOrEmpty(bodyDescription))
      {
        attr = xml.CreateAttribute("description");
        attr.Value = bodyDescription;
        xmlItem.Attributes.Append(attr);
      }
      attr = xml.CreateAttribute("content");
      // DOCX content is computed from the document itself, PPTX is always MIXED and XLSX is always
      // TABLE.
      switch (fileType)
      {
        case CombinedDocument.FILE_TYPE.DOCX:
          attr.Value = GetContentType(openXmlFilename);
          break;
        case CombinedDocument.FILE_TYPE.PPTX:
          attr.Value = CONTENT.MIXED.ToString();
          break;
        case CombinedDocument.FILE_TYPE.XLSX:
          attr.Value = CONTENT.TABLE.ToString();
          break;
      }
      xmlItem.Attributes.Append(attr);
      // The variables and datasources elements are written only when non-empty; the constructor
      // treats their absence as an empty array.
      if (metrics.Vars.Count > 0)
      {
        XmlElement vars = xml.CreateElement("variables");
        foreach (string varName in metrics.Vars)
        {
          XmlElement var = xml.CreateElement("variable");
          var.SetAttribute("name", varName);
          vars.AppendChild(var);
        }
        xmlItem.AppendChild(vars);
      }
      if (metrics.Datasources.Count > 0)
      {
        XmlElement ds = xml.CreateElement("datasources");
        foreach (string dsName in metrics.Datasources)
        {
          XmlElement var = xml.CreateElement("datasource");
          var.SetAttribute("name", dsName);
          ds.AppendChild(var);
        }
        xmlItem.AppendChild(ds);
      }

      // Keeps only the profiles whose Name matches a datasource named in the metrics. For example,
      // metrics naming Sales with profiles Sales and HR keeps only Sales. A null collection keeps
      // none.
      List<DataSourceProfile> neededDatasources = new List<DataSourceProfile>();
      if (allDatasourceProfiles != null)
        foreach (DataSourceProfile datasourceProfile in allDatasourceProfiles)
        {
          if (metrics.Datasources.Any(dsName => dsName == datasourceProfile.Name))
            neededDatasources.Add(datasourceProfile);
        }

      XmlElement body = xml.CreateElement("body");
      // The bytes are read after the cleanup stream is closed, so the stored body is the file as
      // CleanUp left it.
      byte[] openXmlFile = File.ReadAllBytes(openXmlFilename);
      body.InnerText = Convert.ToBase64String(openXmlFile);
      xmlItem.AppendChild(body);
      // A replaced item is already in the tree, so AppendChild moves it to the end of the items
      // list.
      XmlNode items = xml.SelectSingleNode("/user-defined-tags/items");
      items.AppendChild(xmlItem);
      // The item is saved first because AddDatasource reloads the file from disk. Saving this
      // in-memory document afterwards would overwrite the datasource entries that AddDatasource
      // writes.
      xml.Save(rdlxFilename);
      RdlxDatasource.AddDatasource(rdlxFilename, neededDatasources.ToArray());
    }

    /// <summary>
    /// Returns a CONTENT name for a DOCX file. The choice depends on whether &lt;wr:...&gt; content
    /// controls mark charts, gauges or other tags, on whether any table exists, and on how many
    /// top-level paragraphs the body has.
    /// </summary>
    private static string GetContentType(string openXmlFilename)
    {
      using (WordprocessingDocument wpd = WordprocessingDocument.Open(openXmlFilename, false))
      {
        bool charts = false, gauges = false, list = false;
        foreach (SdtProperties sdtProperties in wpd.MainDocumentPart.Document.Descendants<SdtProperties>())
        {
          Tag tag = sdtProperties.GetFirstChild<Tag>();
          // Only tag values starting with <wr: or </wr: count. A chart or gauge opening tag sets
          // its own flag, and every other tag, including closings such as </wr:chart>, sets list.
          if ((tag == null) || (String.IsNullOrEmpty(tag.Val.Value)) || !tag.Val.Value.StartsWith("<wr:") && !tag.Val.Value.StartsWith("</wr:"))
            continue;
          if (tag.Val.Value.StartsWith("<wr:chart"))
            charts = true;
          else if (tag.Val.Value.StartsWith("<wr:gauge"))
            gauges = true;
          else
            list = true;
        }
        // Tables are found at any depth, but paragraphs are counted only as direct body children,
        // so paragraphs inside tables are not counted. For example, one table plus one trailing
        // paragraph gives TABLE, while two paragraphs give MIXED.
        bool hasTable = wpd.MainDocumentPart.Document.Descendants<Table>().Any();
        int paragraphs = wpd.MainDocumentPart.Document.Body.Elements<Paragraph>().Count();

        Trap.trap(charts);
        Trap.trap(gauges);

        // no tables and at most one paragraph.
        if (!hasTable && (paragraphs <= 1))
        {
          // With no table and at most one paragraph: no tags gives TEXT, only other tags gives
          // TAG, a chart alone gives CHART, a gauge alone gives GAUGE, and both a chart and a
          // gauge give TAG.
          if (!charts && !gauges)
            return list ? CONTENT.TAG.ToString() : CONTENT.TEXT.ToString();
          if (charts && gauges)
            return CONTENT.TAG.ToString();
          return charts ? CONTENT.CHART.ToString() : CONTENT.GAUGE.ToString();
        }

        // 1 or more tables
        if (hasTable)
        {
          // a single table only is a table, otherwise it is mixed.
          return paragraphs <= 1 ? CONTENT.TABLE.ToString() : CONTENT.MIXED.ToString();
        }
        // just text (possibly w/ chart or gauge) that is stretched across many lines.
        return (charts || gauges || list) ? CONTENT.MIXED.ToString() : CONTENT.TEXT.ToString();
      }
    }

    public void Dispose()
    {
      openXmlDoc.Dispose();
    }

    #region Properties

    /// <summary>
    /// The setter replaces the document that Dispose will later release.
    /// </summary>
    public override CombinedDocument OpenXmlDoc
    {
      get { return openXmlDoc; }
      set { openXmlDoc = value; }
    }
    
    public override string[] Datasources
    {
      get { return datasources; }
    }
    
    public override string[] Variables
    {
      get { return variables; }
    }

    #endregion // Properties
  }
}
