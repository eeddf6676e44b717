/*
 * Wraps one AdoDatasetField as a ColumnNode under an AdoDatasetNode, so dataset fields appear in
 * the metadata tree the way table columns do. Name and Text both come from the field name. Select
 * builds a ${dataset.field} variable reference from the parent dataset's name. Properties reports
 * the field's own metadata unless the node already holds metaData.
 */
using System.Collections.Generic;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    // defines a dataset field defined in the datasource.xml file, but nocolumn or filter node. 
    public class AdoDatasetFieldNode : ColumnNode, IDatasetFieldNode
    {
        private readonly AdoDatasetField field;

        /// <summary>
        /// Passes null to the base constructor; the members that describe this node read the
        /// wrapped field instead.
        /// </summary>
        public AdoDatasetFieldNode(AdoDatasetNode parent, AdoDatasetField field) : base(parent, null)
        {
            this.field = field;
        }

        /// <summary>
        /// Copy constructor; the new node takes the same field reference that src holds.
        /// </summary>
        public AdoDatasetFieldNode(AdoDatasetFieldNode src) : base(src)
        {
            field = src.field;
        }


        public DatasetField Field
        {
            get { return this.field; }
        }

        public AdoDatasetField AdoField
        {
            get { return this.field; }
        }


        /// <summary>
        /// Gets the description for the column.
        /// </summary>
        public override string Name
        {
            get { return this.field.FieldName; }
        }

        public override string Select
        {
            get
            {
                // The parent must be an AdoDatasetNode or the cast throws. For example, dataset
                // "Orders" and field "Total" give "${Orders.Total}".
                return "${" + ((AdoDatasetNode) parent).Dataset.Name + "." + this.field.FieldName + "}";
            }
        }

        public override Dictionary<string, string> Properties
        {
            get
            {
                // Metadata attached to the node takes precedence over the dictionary built below.
                if (metaData != null)
                    return metaData.Properties;

                // A new dictionary is built on every call. Description is added only when it is
                // non-empty.
                var properties = new Dictionary<string, string>();
                properties["Name"] = this.field.FieldName;
                properties["Db Type"] = "" + this.field.FieldType;
                if (!string.IsNullOrEmpty(this.field.Description))
                    properties["Description"] = this.field.Description;
                properties["Meta Type"] = "SQL_DATASET_FIELD";

                return properties;
            }
        }

        public override string Text
        {
            get { return this.field.FieldName; }
        }
    }
}
