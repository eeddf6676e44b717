using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;
using System.Xml;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Microsoft.Data.Edm;
using Microsoft.OData.Edm;
using Kailua.net.obteren.utils;
using ObterenReportsDrivers.net.obteren.datasource.odata.odatav123;
using net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
	/// <summary>
	/// The base node defining an OData data source.
	/// </summary>
	public abstract class ODataServiceNode : ODataBaseNode
	{
        public object Model { get; private set; }
        protected readonly List<ODataEntityContainerNodeBase> entityContainers = new List<ODataEntityContainerNodeBase>();

		/// <summary>
		/// Opens a (currently blank) data source. Use DataSource.ConnectionString to control which database.
		/// </summary>
		internal ODataServiceNode(ODataSourceInfo datasource, object model) : base(null, datasource) 
		{
		    Model = model;
		}

		/// <summary>
		/// Opens a (currently blank) data source. Use DataSource.ConnectionString to control which database.
		/// </summary>
		internal ODataServiceNode(ODataSourceInfo datasource, XmlElement elem, int ver) : base(null, datasource) 
		{
            Trap.trap();
            dataSourceInfo = datasource;
			parent = null;
            display = true;
		}

	    internal static ODataServiceNode ODataServiceNodeFactory(ODataSourceInfo datasource, object model)
	    {
            if (datasource.EngineDataSource.Datasource is ODataDataSource)
	            return new ODataServiceNod123(datasource, (Microsoft.Data.Edm.IEdmModel)model);
            return new ODataServiceNode4(datasource, (Microsoft.OData.Edm.IEdmModel)model);
	    }

        public ODataSourceInfo ODataSource { get { return dataSourceInfo as ODataSourceInfo; } }

		/// <summary>
		/// The name of this node (in most applications, the text displayed) - this is NOT descriptive but instead something that references
        /// an object in the data source (database name, table name, column name, etc.).
		/// </summary>
		public override string Text
		{
			get
			{
                string url = ODataSource.Url ?? "";
                url = System.Web.HttpUtility.UrlDecode(url);
                int nameStart = url.LastIndexOf('\\');
                url = url.Substring(nameStart + 1);
				nameStart = url.LastIndexOf('/');
				url = url.Substring(nameStart + 1);
				if (url.Length > 38)
					url = "..." + url.Substring(url.Length - 37);
                return "ODATA : " + url;
            }
		}

		/// <summary>
		/// Get a description of this node and what it represents.
		/// </summary>
		public override string Description { get { return ODataSource.Url; } }
		
		public override string Select { get { return ""; } }

		// in general we do NOT save our information because we will just get it again later from the data source. That increases
		// save/restore time and memory requirements and reduces database traffic. We can afford to do the trade off here because
		// connections are relatively local and fast and the lookups are very fast as well.
		/// <summary>
		/// Takes this object and writes it into a format readable by SetState.
		/// </summary>
		/// <param name="xmlWriter"></param>
		public override void ToXml(XmlWriter xmlWriter)
		{
		}

		/// <summary>
		/// Takes an object encoded by GetState and reinterprets it into the state of this object. This will be called
		/// after the object is created and before the rest of the flow is initalized and executed.
		/// </summary>
		/// <param name="elem"></param>
		/// <param name="datasource"></param>
		/// <returns></returns>
		internal static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource)
		{
			return null;
		}

        /// <summary>
		/// Get the image index. Each subclass (override) automatically returns their own images.
		/// </summary>
		public override int ImageIndex
		{
			get { return 73; }
		}

        public override IEnumerable<BaseNode> Children { get { return entityContainers.ToArray(); } }
	}
}
