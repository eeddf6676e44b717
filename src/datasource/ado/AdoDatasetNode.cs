/*
 * Represents a dataset declared in datasource.xml as a TableNode whose columns are
 * AdoDatasetFieldNode children, one per field of the dataset. setDataset stores the dataset and
 * rebuilds the column list, and each constructor calls it only when it is given a non-null
 * dataset. Select returns a ${name} reference, while RawSelect returns the declared select text.
 * Name, Text, Select, RawSelect and Properties all read the dataset, so they need setDataset to
 * have run.
 */
using System.Linq;
using ObterenInterfaces.net.obteren.datasource;
using System.Collections.Generic;
using ObterenReportsDrivers.net.obteren.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.utils.ado;
using Kailua.net.obteren.utils;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    // defines a dataset defined in the datasource.xml file, but nocolumn or filter node. 
    public class AdoDatasetNode : TableNode, IDatasetNode
    {
        /// <summary>
        /// Remains null until setDataset runs. The members listed below dereference it without a
        /// check.
        /// </summary>
        private AdoDataset dataset;

        public AdoDatasetNode(AdoDatasetNode src) : base(src, false)
        {
            Trap.trap();
            if (src.dataset != null)
                setDataset(src.dataset);
        }

        /// <summary>
        /// Loading constructor. It forwards numNodes by reference and loadStatus to the base, and
        /// passes null for the other two base arguments.
        /// </summary>
        public AdoDatasetNode(BaseTablesNode parent, AdoDataset dataset, ref int numNodes, WrDatabase.LoadStatus loadStatus) : base(parent, null, null, ref numNodes, loadStatus)
        {
            if (dataset != null)
                setDataset(dataset);
        }

        /// <summary>
        /// Designer constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="dataset"></param>
        public AdoDatasetNode(BaseTablesNode parent, AdoDataset dataset) : base(parent, null)
        {
            if (dataset != null)
                setDataset(dataset);
        }

        private void setDataset(AdoDataset adoDataset)
        {
            dataset = adoDataset;
            // Replaces any existing column list rather than appending to it. Cast<AdoDatasetField>
            // throws if any field in Fields is of another type.
            columns = new List<ColumnNode>();
            columns.AddRange(
                adoDataset.Fields.Cast<AdoDatasetField>()
                    .Select(fieldOn => new AdoDatasetFieldNode(this, fieldOn))
                    .ToArray());
        }

        public DatasetBase Dataset
        {
            get { return dataset; }
        }

        public AdoDataset AdoDataset
        {
            get { return dataset; }
        }

        public override string Select
        {
            // For example, a dataset named "Orders" gives "${Orders}"; RawSelect returns the
            // declared SQL instead.
            get { return "${" + dataset.Name + "}"; }
        }


        public override Dictionary<string, string> Properties
        {
            get
            {
                // Metadata attached to the node takes precedence over the dictionary built below.
                if (metaData != null)
                    return metaData.Properties;

                var properties = new Dictionary<string, string>();
                properties["Name"] = dataset.Name;
                // The declared select text is shown as-is. Description is added only when it is
                // non-empty.
                properties["Select"] = dataset.Select;
                if (!string.IsNullOrEmpty(dataset.Description))
                    properties["Description"] = dataset.Description;
                properties["Meta Type"] = "SQL_DATASET";

                return properties;
            }
        }

        public override string Name
        {
            get { return dataset.Name; }
        }

        public override string Text
        {
            get { return dataset.Name; }
        }

        /// <summary>
        /// Return the select as declared in the datasource.xml file.
        /// </summary>
        public string RawSelect
        {
            get { return dataset.Select; }
        }
    }
}
