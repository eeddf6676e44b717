using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.udt;

namespace ElraNo.net.obteren.arrow.datasource.rdl
{
    /// <summary>
    /// Represents a opened Rdl file that we can report off.
    /// </summary>
    public class RdlFile : UdtFile
    {
        private readonly String[] rdsFiles;
        private readonly String rdlFilename;
        private readonly Rectangle bounds;

        /// <summary>
        /// Constructor text
        /// </summary>
        /// <param name="_rdsFiles">
        /// The Rds filenames that are referenced as datasources by the given Rdl file.</param>
        /// <param name="_rdlFilename">
        /// The Rdl file name.</param>
        public RdlFile(String[] _rdsFiles, String _rdlFilename)
        {
            rdsFiles = _rdsFiles ?? new String[0];
            rdlFilename = _rdlFilename;

            var doc = new XmlDocument();
            doc.Load(rdlFilename);
            var namespaceManager = GetRdlNamespaceManager(doc);
            var rdsDocs = new XmlDocument[rdsFiles.Length];
            var rdsNsMgrs = new XmlNamespaceManager[rdsFiles.Length];
            for (int i = 0; i < rdsDocs.Length; i++)
            {
                rdsDocs[i] = new XmlDocument();
                rdsDocs[i].Load(rdsFiles[i]);
                rdsNsMgrs[i] = GetRdsNamespaceManager(rdsDocs[i]);
            }

            bounds = new Rectangle(0, 0, 12240, 15840);

            XmlNode node = doc.SelectSingleNode("def:Report/def:LeftMargin", namespaceManager);
            if (node != null)
                bounds.X = ToTwips(node.InnerText);
            node = doc.SelectSingleNode("def:Report/def:TopMargin", namespaceManager);
            if (node != null)
                bounds.Y = ToTwips(node.InnerText);
            node = doc.SelectSingleNode("def:Report/def:RightMargin", namespaceManager);
            if (node != null)
                bounds.Width = 12240 - ToTwips(node.InnerText) - bounds.X;
            node = doc.SelectSingleNode("def:Report/def:BottomMargin", namespaceManager);
            if (node != null)
                bounds.Height = 15840 - ToTwips(node.InnerText) - bounds.Y;

            parameters = RdlReportParameter.Factory(namespaceManager, doc);

            dataSources =  RdlDataSource.Factory(_rdsFiles, _rdlFilename, namespaceManager, doc, rdsNsMgrs, rdsDocs, (RdlReportParameter[]) parameters);
            bodyItems = RdlBodyItem.Factory(this, doc, namespaceManager);
        }

        /// <summary>
        /// Return namespace manage for the given RDS file.
        /// </summary>
        /// <param name="doc">RDS file document.</param>
        /// <returns>The namespace manager to use to interpret the given document.</returns>
        public static XmlNamespaceManager GetRdsNamespaceManager(XmlDocument doc)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            XPathNavigator navigator = doc.CreateNavigator();
            if (navigator == null)
                return namespaceManager;
            XPathNodeIterator iterator = navigator.Select("//namespace::*[name() != 'xml'][not(../../namespace::*=.)]");
            while (iterator.MoveNext())
            {
                XPathNavigator attr = iterator.Current;
                if (attr.NodeType != XPathNodeType.Namespace)
                    continue;
                if (attr.LocalName == "")
                    namespaceManager.AddNamespace("def", attr.Value);
                else
                    namespaceManager.AddNamespace(attr.LocalName, attr.Value);
            }

            return namespaceManager;
        }

        /// <summary>
        /// Return namespace manage for the given RDL file.
        /// </summary>
        /// <param name="doc">RDL file document.</param>
        /// <returns>The namespace manager to use to interpret the given document.</returns>
        public static XmlNamespaceManager GetRdlNamespaceManager(XmlDocument doc)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            XPathNavigator navigator = doc.CreateNavigator();
            if (navigator != null)
            {
                XPathNodeIterator iterator = navigator.Select("//namespace::*[name() != 'xml'][not(../../namespace::*=.)]");
                while (iterator.MoveNext())
                {
                    XPathNavigator attr = iterator.Current;
                    if (attr.NodeType != XPathNodeType.Namespace)
                        continue;
                    if (attr.LocalName == "")
                        namespaceManager.AddNamespace("def", attr.Value);
                    else
                        namespaceManager.AddNamespace(attr.LocalName, attr.Value);
                }
            }
            else
            {
                Trap.trap();
                namespaceManager.AddNamespace("def", "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition");
                namespaceManager.AddNamespace("rd","http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");
            }

            return namespaceManager;
        }

 
        /// <summary>
        /// Take a string and return a number in twips.
        /// </summary>
        /// <param name="text">
        /// String ending in "in" for inches or "pt" for points.</param>
        /// <returns>
        /// Received string as twips.
        /// </returns>
        public static int ToTwips(string text)
        {
            text = text.Trim();
            if (text.EndsWith("in"))
            {
                float size;
                if (float.TryParse(text.Substring(0, text.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                    return (int)(size * 1440f);
            }
            if (text.EndsWith("pt"))
            {
                float size;
                if (float.TryParse(text.Substring(0, text.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                    return (int)(size * 20f);
            }

            // unknown unit.
            Trap.trap();
            return 0;
        }

        /// <summary>
        /// The Rdl file name.
        /// </summary>
        public string RdlFilename
        {
            get { return rdlFilename; }
        }

        /// <summary>
        /// The page bounds in twips.
        /// </summary>
        public Rectangle Bounds
        {
            get { return bounds; }
        }
    }

}
