// Stand-in for the reporting engine's data source interfaces, as this library calls them.
using System;
using System.Collections.Generic;
using System.Xml;
using net.obteren.datasource;
using net.obteren.tags;

namespace ObterenInterfaces.net.obteren.datasource
{
    /// <summary>A named query (dataset) over a data source.</summary>
    public partial class DatasetBase
    {
        public DatasetBase()
        {
            Fields = new List<DatasetField>();
        }

        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>The select of the dataset.</summary>
        public string Select { get; set; }

        /// <summary>The select that counts the rows; null for the default.</summary>
        public string SelectCount { get; set; }

        /// <summary>The select that checks a row exists; null for the default.</summary>
        public string SelectCheck { get; set; }

        /// <summary>The format of the "select all" entry; null for the default.</summary>
        public string SelectAllFormat { get; set; }

        public List<DatasetField> Fields { get; private set; }

        /// <summary>Write the dataset as it is saved with its data source.</summary>
        public virtual void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("dataset");
            writer.WriteAttributeString("name", Name ?? "");
            if (!string.IsNullOrEmpty(Description))
                writer.WriteAttributeString("description", Description);
            writer.WriteElementString("select", Select ?? "");
            if (!string.IsNullOrEmpty(SelectCount))
                writer.WriteElementString("select-count", SelectCount);
            if (!string.IsNullOrEmpty(SelectCheck))
                writer.WriteElementString("select-check", SelectCheck);
            if (!string.IsNullOrEmpty(SelectAllFormat))
                writer.WriteElementString("select-all-format", SelectAllFormat);
            writer.WriteEndElement();
        }
    }

    /// <summary>A field of a dataset.</summary>
    public partial class DatasetField
    {
        public DatasetField(DatasetBase parent, MetaDataElement metadata, bool primaryKey)
        {
            Parent = parent;
            Metadata = metadata;
            PrimaryKey = primaryKey;
        }

        public DatasetBase Parent { get; private set; }

        /// <summary>The metadata of the field; null if not known.</summary>
        public MetaDataElement Metadata { get; set; }

        public bool PrimaryKey { get; set; }
    }

    /// <summary>Metadata of a data source node: the elements a tag can select, and the data of a select.</summary>
    public partial interface IDataSourceMetaData
    {
        IList<MetaDataElement> GetMetaData(BaseTag tag, int graph, IList<DataSourceNode> stack);
        object GetForEach(ForEachTag tag, IList<DataSourceNode> stack);
        object GetQuery(BaseTag tag, IList<DataSourceNode> stack);
        object GetSet(SetTag tag, IList<DataSourceNode> stack);
        string AdjustSelect(string select, IList<DataSourceNode> stack);
    }

    /// <summary>A data source provider that can describe its metadata.</summary>
    public partial interface IDataSourceProviderMetaData
    {
        IDataSourceMetaData RootNode { get; }
    }

    /// <summary>Sorting and filtering of a dataset, as a template variable's value.</summary>
    public partial class FilterBase
    {
        public enum SORT_ORDER { SORT_ORDER_NONE, SORT_ORDER_ALPHABETIC, SORT_ORDER_INV_ALPHABETIC }

        public FilterBase(SORT_ORDER sortOrder, string name)
        {
            SortOrder = sortOrder;
            Name = name;
        }

        public SORT_ORDER SortOrder { get; private set; }

        /// <summary>The name of the variable.</summary>
        public string Name { get; private set; }

        /// <summary>The dataset metadata the filter applies to wherever the dataset is used; null if only where the variable is used.</summary>
        public object Global { get; private set; }

        public void setGlobal(object metadata)
        {
            Global = metadata;
        }
    }

    /// <summary>A set of conditions on a dataset.</summary>
    public partial class FilterCondition : FilterBase
    {
        public FilterCondition(SORT_ORDER sortOrder, string name, List<Condition> conditions, bool isAnd) : base(sortOrder, name)
        {
            Conditions = conditions;
            IsAnd = isAnd;
        }

        public List<Condition> Conditions { get; private set; }

        /// <summary>True if all conditions must hold, false if any.</summary>
        public bool IsAnd { get; private set; }

        /// <summary>One condition: field, comparison, value.</summary>
        public partial class Condition
        {
            /// <summary>The comparison of a condition.</summary>
            public enum OPERATION
            {
                CP_NONE, CP_EQUAL, CP_NOTEQUAL, CP_GREATERTHAN, CP_GREATERTHANEQUAL, CP_LESSTHAN, CP_LESSTHANEQUAL,
                CP_STARTSWITH, CP_NOTSTARTSWITH, CP_ENDSWITH, CP_NOTENDSWITH, CP_CONTAINS, CP_NOTCONTAINS, CP_LIKE, CP_NOTLIKE
            }

            /// <summary>The type of the value compared against.</summary>
            public enum DATA_TYPE { TEXT, NUMERIC, DATE }

            public Condition(string fieldName, OPERATION operation, object value)
            {
                FieldName = fieldName;
                Operation = operation;
                Value = value;
            }

            /// <summary>The full name of the field.</summary>
            public string FieldName { get; private set; }
            public OPERATION Operation { get; private set; }
            public object Value { get; private set; }
        }
    }

    /// <summary>Wraps a data source handed to the engine.</summary>
    public partial class DataSourceWrapper
    {
        /// <summary>How template variables reach a query.</summary>
        public enum PARAM_MODE { SUBSTITUTION, PARAMETERS, PARAMETERS_ALWAYS, PASSTHROUGH }
    }

    /// <summary>A list of the values (rows) selected, as a template variable's value.</summary>
    public partial class FilterList : FilterBase
    {
        public FilterList(SORT_ORDER sortOrder, string name, List<object> values) : base(sortOrder, name)
        {
            Values = values;
        }

        public List<object> Values { get; private set; }
    }
}

namespace ObterenInterfaces.net.obteren.api.csharp
{
    /// <summary>A data source handed to the engine.</summary>
    public partial interface IReportDataSource
    {
        /// <summary>The engine's provider of the data.</summary>
        DataSourceProvider Datasource { get; }

        /// <summary>Values handed to the data source (variables).</summary>
        IDictionary<string, object> Map { get; set; }

        void Close();
    }
}

namespace Obteren.Core.Data.parser
{
    /// <summary>A query language the editor can parse.</summary>
    public partial interface IQueryLanguage
    {
    }

    /// <summary>A parsed query.</summary>
    public partial class BaseQuery
    {
        /// <summary>The elements of the query that a validator found no match for in the data.</summary>
        public List<object> ValidationErrors { get; } = new List<object>();
    }

    /// <summary>Parses queries of a language; its validators check each parsed query against the data.</summary>
    public partial class QueryParser
    {
        private readonly List<Obteren.Core.Data.src.parser.validator.IQueryValidator> validators =
            new List<Obteren.Core.Data.src.parser.validator.IQueryValidator>();

        public void AddQueryValidator(Obteren.Core.Data.src.parser.validator.IQueryValidator validator)
        {
            validators.Add(validator);
        }

        /// <summary>Run the validators over a parsed query.</summary>
        public BaseQuery Validate(BaseQuery query)
        {
            foreach (var validator in validators)
                if (query != null)
                    query = validator.ValidateQuery(query);
            return query;
        }
    }
}

namespace Obteren.Core.Data.src.parser.validator
{
    /// <summary>Checks a parsed query against the data.</summary>
    public partial interface IQueryValidator
    {
        Obteren.Core.Data.parser.BaseQuery ValidateQuery(Obteren.Core.Data.parser.BaseQuery validateQuery);
    }
}
