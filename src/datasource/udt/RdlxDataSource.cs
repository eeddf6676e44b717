/*
 * Reads datasource entries from an rdlx file and writes DataSourceProfile objects back into it.
 * The constructor resolves a provider factory from the element's full-type attribute and lets that
 * factory build the datasource from the element. AddDatasource serializes each profile's
 * DataSourceInfo into a matching datasource element, reusing an existing guid.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public class RdlxDatasource : UdtDataSource
  {
    public RdlxDatasource(XmlElement node, string rootPath)
    {
      name = node.GetAttribute("name");
      if (node.Attributes["description"] != null)
        description = node.GetAttribute("description");
      if (node.Attributes["guid"] != null)
        udtGuid = node.Attributes["guid"].Value;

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

      // The full-type attribute selects the factory. An unknown value throws ApplicationException,
      // and the factory receives the rdlx file's directory as its base path.
      IDataProviderFactory type = DataProviderFactory.GetFactory(node.GetAttribute("full-type"));
      if (type == null)
        throw new ApplicationException("Unknown datasource type " + node.GetAttribute("full-type"));
      datasource = type.CreateDatasourceFromXml(node, Path.GetDirectoryName(rootPath));
    }

    /// <summary>
    /// A null or empty array returns before the file is loaded, so no file is created.
    /// </summary>
    public static void AddDatasource(string filename, DataSourceProfile[] datasources)
    {
      if ((datasources == null) || (datasources.Length == 0))
        return;
      
      XmlDocument xml = RdlxFile.GetRdlxFile(filename);
      XmlNode xmlNodeDatasources = xml.SelectSingleNode("/user-defined-tags/datasources");
      foreach (DataSourceProfile datasource in datasources)
      {
        // An existing entry of the same name is cleared of attributes and children and rebuilt
        // with its old guid. Appending it afterwards moves it to the end of the datasources list.
        XmlElement xmlDatasource = (XmlElement) RdlxFile.SelectByName(xml, "/user-defined-tags/datasources/datasource", datasource.Name);
        string guid;
        if (xmlDatasource != null)
        {
          guid = xmlDatasource.Attributes["guid"] != null ? xmlDatasource.Attributes["guid"].Value : Guid.NewGuid().ToString();
          xmlDatasource.RemoveAll();
        }
        else
        {
          xmlDatasource = xml.CreateElement("datasource");
          guid = Guid.NewGuid().ToString();
        }
        xmlDatasource.SetAttribute("name", datasource.Name);
        xmlDatasource.SetAttribute("guid", guid);
        // full-type
        xmlDatasource.SetAttribute("full-type", datasource.DataSourceInfo.Factory.UniqueName);
        using (MemoryStream stream = new MemoryStream())
        {
          // Fragment conformance writes no XML declaration, so the first child of the reparsed
          // document is the wrapper element. UTF-8 without a BOM keeps the decoded string free of
          // a leading byte-order mark.
          XmlWriterSettings writerSettings = new XmlWriterSettings
          {
            ConformanceLevel = ConformanceLevel.Fragment,
            Encoding = utf8NoBOM
          };
          using (XmlWriter xmlWriter = XmlWriter.Create(stream, writerSettings))
          {
            xmlWriter.WriteStartElement("datasource-info");
            datasource.DataSourceInfo.ToXml(xmlWriter, Path.GetDirectoryName(filename), false);
            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            // GetBuffer can be larger than the written data, so only Length bytes are decoded.
            string xmlString = utf8NoBOM.GetString(stream.GetBuffer(), 0, (int)stream.Length);
            XmlDocument xmlD = new XmlDocument();
            xmlD.LoadXml(xmlString);
            XmlElement root = (XmlElement)xmlD.FirstChild;
            // Attributes written by ToXml are copied only when not already set, so the name, guid
            // and full-type set above take precedence.
            foreach (XmlAttribute attr in root.Attributes)
              if (!xmlDatasource.HasAttribute(attr.Name))
                xmlDatasource.SetAttribute(attr.Name, attr.Value);
            xmlDatasource.InnerXml = root.InnerXml;
          }
        }
        xmlNodeDatasources.AppendChild(xmlDatasource);
      }

      xml.Save(filename);
    }

    /// <summary>
    /// Shared encoder used both to write and to decode the datasource XML.
    /// </summary>
    private static readonly Encoding utf8NoBOM = new UTF8Encoding(false);
  }
}
