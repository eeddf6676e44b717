using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.datasource;
using net.obteren.tags;
using net.obteren.utils.ado;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using net.obteren.api.csharp;
using net.obteren.env;
using log4net;
using Trap = Kailua.net.obteren.utils.Trap;


namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary>
	/// A database represented in the XML tree.
	/// </summary>
	public class XmlDatabase : BaseNode, IDatasourceNode<ComplexElementNode>
	{
		/// <summary>
		/// The root DOM for the database.
		/// </summary>
		private readonly DomNode root;

		/// <summary>
		/// If there are any Datasets, this is the IncomingDataNode that lists them. If there are none,
		/// this will be null.
		/// </summary>
		private XmlDatasetsNode datasets;

		/// <summary>
		/// Load an XML DOM from a file or URL, or create a new blank one. Used when reading a document from Word.
		/// </summary>
		/// <param name="datasource">The datasource used for the DOM.</param>
        /// <param name="filename">If non-null, the filename or URL of the database. 
        /// If null, this is a new, empty database.</param>
        /// <param name="loadStatus">How to handle new or modified files.</param>
		internal XmlDatabase(XmlDataSourceInfo datasource, string filename, global::net.obteren.utils.ado.WrDatabase.LoadStatus loadStatus)
			: base(null, datasource)
		{
			root = new DomNode(datasource, filename, loadStatus);
		}

		/// <summary>
		/// Called when loaded from XML.
		/// </summary>
		/// <param name="datasource">The datasource used for the DOM.</param>
		/// <param name="elem">Node in XML file used to initialize this database. If null, create empty database.</param>
		/// <param name="ver">Version of the XmlData in elem.</param>
		internal XmlDatabase(XmlDataSourceInfo datasource, XmlElement elem, int ver)
			: base(null, datasource)
		{
			this.dataSourceInfo = datasource;
			this.parent = null;
			this.display = true;
			if (elem == null)
				root = new DomNode(datasource);
			else
			{
				if (ver < 5)
					elem = (XmlElement)elem.SelectSingleNode("./element");
				root = (DomNode)DomNode.FromXml(elem, datasource);
			}
		}

		/// <summary>
		/// List of all user-defined complex element names in the database.
		/// </summary>
		public IList<ComplexElementNode> ComplexTypes
		{
			get { return root.ComplexTypes; }
		}

		/// <summary>
		/// Has this been given a schema?
		/// </summary>
		public bool Populated
		{
			get { return root != null && root.Populated; }
		}

		/// <summary>
		/// Strongly typed version of dataSourceInfo.
		/// </summary>
		public XmlDataSourceInfo XmlDataSource
		{
			get { return dataSourceInfo as XmlDataSourceInfo; }
		}

		/// <summary>
		/// Text to display under node. URL in XMLSource tag.
		/// </summary>
		public override string Text
		{
			get
			{
				// our display text is the file name from the url
				string txt = XmlDataSource.Url ?? "";
				txt = System.Web.HttpUtility.UrlDecode(txt);
				txt = txt.Substring(txt.LastIndexOf('\\') + 1);
				txt = txt.Substring(txt.LastIndexOf('/') + 1);
				// if it is too long, trim it.
				if (txt.Length > 40)
					txt = "..." + txt.Substring(txt.Length - 37);
				return "XML : " + txt;
			}
		}

		/// <summary>
		/// Returns a description that can be shown in a tool tip.
		/// </summary>
		/// <value>The text to be displayed.</value>
		public override string Description
		{
			get
			{
				return XmlDataSource.Url;
			}
		}

		/// <summary>
		/// Given a node, initialize Select to the value for it. Schemaless db's should always override this.
		/// </summary>
		public override string Select
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Returns the image index for this node.
		/// </summary>
		public override int ImageIndex
		{
			get
			{
				return 9;
			}
		}

		/// <summary>
		/// The list of child nodes.
		/// </summary>
		public override IEnumerable<BaseNode> Children
		{
			get
			{
				BuildDatasets();
				if (datasets == null || !datasets.Children.Any())
					return root == null ? new BaseNode[0] : new[] { root };
				Trap.trap(root == null);
				return root == null ? new[] { datasets } : new BaseNode[] { datasets, root };
			}
		}

		/// <summary>
		/// Populates the datasets member with a list of the user-defined datasets (if any) filling its Children
		/// property as needed.
		/// </summary>
		private void BuildDatasets()
		{
			if (dataSourceInfo.Datasets == null || dataSourceInfo.Datasets.Length == 0)
			{
				datasets = null;
				return;
			}
			var xmlds = (XmlDataSourceInfo)dataSourceInfo;
			datasets = new XmlDatasetsNode(this, xmlds);
			// copy over the document so we can create a dataset
			foreach (XPathDataset dataset in dataSourceInfo.Datasets)
			{
				var meta = ((IDataSourceProviderMetaData)xmlds.EngineDataSource.Datasource).RootNode.GetMetaData(MakeTag(dataset), 0, new DataSourceNode[0]);
				var ds = new XmlDatasetNode(datasets, dataSourceInfo, meta[0], dataset);
				datasets.Add(ds);
			}
		}

		/// <summary>
		/// Creates a tag to use in creating the document for the sample data.
		/// </summary>
		/// <param name="datasetOn">Which dataset we are looking at.</param>
		/// <returns>The tag to use for this dataset.</returns>
		private static global::net.obteren.tags.BaseTag MakeTag(XPathDataset datasetOn)
		{
			java.util.Map props = new java.util.Hashtable();
			props.put("select", datasetOn.Select);
			props.put("var", datasetOn.Name);
			return global::net.obteren.tags.BaseTag.factory(6, props, 0, true);
		}

		/// <summary>
		/// Puts this node and all children to XML (whatever is needed to recreate it later).
		/// </summary>
		/// <param name="xmlWriter">XML to write to.</param>
		public override void ToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("xml");
			root.ToXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Create one of these from an XML node.
		/// </summary>
		/// <param name="elem">Node in XML file used to initialize this datasource.</param>
		/// <param name="datasource">Information about the datasource being</param>
		internal static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource, int ver)
		{
			if (ver >= 5)
				elem = (XmlElement)elem.SelectSingleNode("./xml");
			var db = new XmlDatabase((XmlDataSourceInfo)datasource, elem, ver);
			return db;
		}

	}
}
