using System.IO;
using System.Xml;
using net.obteren.utils.ado;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.rdl
{
    /// <summary>
    /// This is the base class for all RDL source nodes.
    /// </summary>
    public class RdlNode : DatabaseNode
    {
        private readonly string rdsFilename;

        private readonly string rdlFilename;

        private readonly string datasourceName;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="datasource">The DataSource these nodes are on.</param>
        /// <param name="incTables">If true, include the tables datasource node, else don't.</param>
        /// <param name="rdsFilename">The RDS filename, if any.</param>
        /// <param name="rdlFilename">The RDL filename.</param>
        /// <param name="datasourceName">The name of the datasource in the RDL file.</param>
        public RdlNode(IDataSourceInfo datasource, bool incTables, string rdsFilename, string rdlFilename, string datasourceName)
            : base(datasource, (WrDatabase.LoadStatus) null)
        {
            Trap.trap();
            this.rdsFilename = rdsFilename;
            this.rdlFilename = rdlFilename;
            this.datasourceName = datasourceName;
        }

        /// <summary>
        /// Create an RDL node from an xml tag.
        /// </summary>
        /// <param name="datasource">The datasource object this node is on.</param>
        /// <param name="elem">The element that defines this node.</param>
        /// <param name="rdsFilename">The RDS filename, if any.</param>
        /// <param name="rdlFilename">The RDL filename.</param>
        /// <param name="datasourceName">The name of the datasource in the RDL file.</param>
        private RdlNode(IDataSourceInfo datasource, XmlElement elem, string rdsFilename, string rdlFilename, string datasourceName)
            : base(datasource, elem)
        {
            Trap.trap();
            this.rdsFilename = rdsFilename;
            this.rdlFilename = rdlFilename;
            this.datasourceName = datasourceName;
        }


        /// <summary>
        /// Text to display in the tree.
        /// </summary>
        public override string Text
        {
            get
            {
                return string.Format("{0} ({1})", Path.GetFileName(this.rdlFilename), this.datasourceName);
            }
        }


        /// <summary>
        /// Build an RDL node from an RDL/RDS document.
        /// </summary>
        /// <param name="elem">The Element with all the information.</param>
        /// <param name="datasource">The RDL datasource object.</param>
        /// <returns>The built node.</returns>
        public static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            RdlDataSourceInfo di = (RdlDataSourceInfo)datasource;
            elem = (XmlElement)elem.SelectSingleNode("./sql");
            return new RdlNode(datasource, elem, di.RdsFilename, di.RdlFilename, di.Name);
        }
    }
}
