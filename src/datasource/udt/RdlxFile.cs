/*
 * Loads an rdlx file (root user-defined-tags with variables, datasources and items sections) into
 * arrays of variables, datasources and body items. It also provides helpers that the write paths
 * share: GetRdlxFile loads the file or creates a skeleton, and SelectByName finds an entry by its
 * name attribute. XML parse errors are rethrown as DataConnectionException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Kailua.net.obteren.utils;
using Kailua.net.obteren.utils.xml;
using net.obteren.env;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public class RdlxFile : UdtFile
  {
    public RdlxFile(FileUtils.ConnectInfo rdlxFilename)
    {
      try
      {
        XmlDocument xml;
        // Mode NONE loads the URL directly. Other modes go through XmlFileOpen with the stored
        // credentials. A null XmlResolver stops Load from fetching external DTDs or entities.
        if (rdlxFilename.Mode == FileUtils.CONNECT_MODE.NONE)
        {
          xml = new XmlDocument();
          xml.XmlResolver = null;
          xml.Load(rdlxFilename.Url);
        }
        else
        {
          xml = XmlFileOpen.XmlDocumentOpen(rdlxFilename.Url, null, rdlxFilename.Mode, rdlxFilename.Username,
            rdlxFilename.Password);
        }
        XmlNodeList xmlParameters = xml.SelectNodes("/user-defined-tags/variables/variable");
        if (xmlParameters == null)
          parameters = new UdtVariable[0];
        else
        {
          List<UdtVariable> rrps = new List<UdtVariable>();
          foreach (XmlNode xmlParameter in xmlParameters)
            rrps.Add(new RdlxVariable(xmlParameter));
          parameters = rrps.ToArray();
        }
        XmlNodeList xmlDatasources = xml.SelectNodes("/user-defined-tags/datasources/datasource");
        if (xmlDatasources == null)
          dataSources = new UdtDataSource[0];
        else
        {
          List<UdtDataSource> rdses = new List<UdtDataSource>();
          // Each datasource receives the file's URL, from which the datasource takes its base
          // directory. Errors here are not caught per entry, so an unknown type aborts the whole
          // load.
          foreach (XmlElement xmlDatasource in xmlDatasources)
            rdses.Add(new RdlxDatasource(xmlDatasource, rdlxFilename.Url));
          dataSources = rdses.ToArray();
        }
        XmlNodeList xmlItems = xml.SelectNodes("/user-defined-tags/items/item");
        if (xmlItems == null)
          bodyItems = new UdtBodyItem[0];
        else
        {
          List<UdtBodyItem> rbis = new List<UdtBodyItem>();
          foreach (XmlNode xmlItem in xmlItems)
          {
            try
            {
              // Only DOCX and XLSX items are built. Any other type, or any failure while building
              // an item, is caught here, so that item is skipped and the rest still load.
              switch (xmlItem.Attributes["type"].Value)
              {
                case "DOCX":
                  rbis.Add(new DocxBody(xmlItem));
                  break;
                case "XLSX":
                  rbis.Add(new XlsxBody(xmlItem));
                  break;
                default:
                  throw new ApplicationException("unknown type: " + xmlItem.Attributes["type"].Value);
              }
            }
            catch (Exception)
            {
              Trap.trap();
            }
          }
          bodyItems = rbis.ToArray();
        }
      }
      catch (XmlException xse)
      {
        throw new DataConnectionException(string.Format("Error opening {0}", rdlxFilename), xse);
      }
    }

    /// <summary>
    /// Returns true only when all three sections exist under the root. A missing file, unreadable
    /// XML or any other exception returns false.
    /// </summary>
    public static bool IsRdlxFile(string rdlxFilename)
    {
      try
      {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load(rdlxFilename);

        return (xml.SelectSingleNode("/user-defined-tags/variables") != null) &&
               (xml.SelectSingleNode("/user-defined-tags/datasources") != null) &&
               (xml.SelectSingleNode("/user-defined-tags/items") != null);
      }
      catch (Exception)
      {
        Trap.trap();
        return false;
      }

    }

    public static XmlDocument GetRdlxFile(string rdlxFilename)
    {
      try
      {
        // A missing file is first written as an empty skeleton with the three sections, so the
        // load below always has a file to read.
        if (!File.Exists(rdlxFilename))
        {
          using (XmlWriter writer = XmlWriter.Create(rdlxFilename))
          {
            writer.WriteStartElement("user-defined-tags");
            writer.WriteAttributeString("version", "9.0");
            writer.WriteAttributeString("vendor", "windward");
            
            writer.WriteStartElement("variables");
            writer.WriteEndElement();
            writer.WriteStartElement("datasources");
            writer.WriteEndElement();
            writer.WriteStartElement("items");
            writer.WriteEndElement();
            
            writer.WriteEndElement();
          } 
        }

        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load(rdlxFilename);
        // If the document has no root element, a user-defined-tags root is created.
        XmlElement xmlRoot = xml.DocumentElement;
        if (xmlRoot == null)
        {
          Trap.trap();
          xmlRoot = xml.CreateElement("user-defined-tags");
          xmlRoot.SetAttribute("version", "9.0");
          xmlRoot.SetAttribute("vendor", "windward");
          xml.AppendChild(xmlRoot);
        }
        // Missing sections are added only to the in-memory document. The caller must save for them
        // to reach disk.
        if (xmlRoot.SelectSingleNode("./variables") == null)
          xmlRoot.AppendChild(xml.CreateElement("variables"));
        if (xmlRoot.SelectSingleNode("./datasources") == null)
          xmlRoot.AppendChild(xml.CreateElement("datasources"));
        if (xmlRoot.SelectSingleNode("./items") == null)
          xmlRoot.AppendChild(xml.CreateElement("items"));

        return xml;
      }
      catch (XmlException xse)
      {
        throw new DataConnectionException(string.Format("Error opening {0}", rdlxFilename), xse);
      }
    }

    /// <summary>
    /// Returns the first node under the path whose name attribute equals name, with a null name
    /// matched as the empty string. Returns null if none matches.
    /// </summary>
    internal static XmlNode SelectByName(XmlNode root, string path, string name)
    {
      XmlNodeList nodes = root.SelectNodes(path);
      if (nodes == null)
        return null;
      foreach (XmlNode node in nodes)
      {
        XmlAttribute attr = node.Attributes == null ? null : node.Attributes["name"];
        if ((attr != null) && (attr.Value == (name ?? string.Empty)))
          return node;
      }
      return null;
    }
  }
}
