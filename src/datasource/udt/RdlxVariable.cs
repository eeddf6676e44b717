/*
 * Represents a template variable stored in an rdlx file and writes TemplateVar definitions back
 * into it. The constructor decodes an optional base64 icon and parses the element into a
 * TemplateVar. AddParameter serializes each variable, reattaches a guid and puts the result into
 * the variables section.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.datasource.udt
{
  public class RdlxVariable : UdtVariable
  {
    private readonly TemplateVar templateVar;

    public RdlxVariable(XmlNode node)
    {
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

      // The node must be an XmlElement; the cast throws otherwise.
      templateVar = new TemplateVar(TemplateVariable.SingleFromXml((XmlElement)node));
    }
        
    public override TemplateVar Variable
    {
      get { return templateVar; }
    }

    /// <summary>
    /// A null or empty array returns without loading or creating the file.
    /// </summary>
    public static void AddParameter(string rdlxFilename, TemplateVar[] vars)
    {
      if ((vars == null) || (vars.Length == 0))
        return;
      
      XmlDocument xml = RdlxFile.GetRdlxFile(rdlxFilename);
      XmlNode xmlNodeVariables = xml.SelectSingleNode("/user-defined-tags/variables");
      foreach (TemplateVar var in vars)
      {
        XmlNode xmlVariable = RdlxFile.SelectByName(xml, "/user-defined-tags/variables/variable", var.Name);
        string guid;
        // An existing variable of the same name keeps its guid; otherwise a new guid is generated.
        guid = xmlVariable != null && xmlVariable.Attributes["guid"] != null ? xmlVariable.Attributes["guid"].Value : Guid.NewGuid().ToString();
        StringBuilder sbOut = new StringBuilder();
        using (XmlWriter xmlWriter = XmlWriter.Create(sbOut))
        {
          var.ToXml(xmlWriter, "variable");
          xmlWriter.Flush();

          // remove first node as it will have \n, tabs, and/or spaces
          using (XmlTextReader tempReader = new XmlTextReader(new StringReader(sbOut.ToString())))
          {
            // XmlWriter on a StringBuilder emits an XML declaration, and MoveToContent skips it
            // and any whitespace so that ReadNode returns the variable element itself.
            tempReader.MoveToContent(); 
            XmlNode tempNode = xml.ReadNode(tempReader);
            XmlAttribute tempAttr = xml.CreateAttribute("guid");
            tempAttr.Value = guid;
            tempNode.Attributes.Append(tempAttr);
            // Unlike items and datasources, an existing variable is replaced at its current
            // position rather than moved to the end.
            if (xmlVariable == null)
              xmlNodeVariables.AppendChild(tempNode);
            else
              xmlNodeVariables.ReplaceChild(tempNode, xmlVariable);
          }
        }
      }

      xml.Save(rdlxFilename);
    }
  }
}
