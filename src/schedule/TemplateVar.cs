using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource;
using ObterenInterfaces.net.obteren.datasource;
using TemplateVariable = net.obteren.api.csharp.TemplateVariable;
using TemplateVariableValue = net.obteren.api.csharp.TemplateVariableValue;

namespace ElraNo.net.obteren.arrow.schedule
{
    /// <summary>
    /// A template variable as the designer keeps it: the engine's definition plus the value (or filter) the user
    /// has chosen for the current run and the allowed values read from its dataset.
    /// </summary>
    public class TemplateVar : TemplateVariable
    {
        public TemplateVar()
        {
            ActiveSort = FilterBase.SORT_ORDER.SORT_ORDER_NONE;
        }

        public TemplateVar(TemplateVariable src) : base(src)
        {
            TemplateVar srcVar = src as TemplateVar;
            if (srcVar == null)
                return;
            ActiveValue = srcVar.ActiveValue;
            ActiveFilter = srcVar.ActiveFilter;
            ActiveSort = srcVar.ActiveSort;
            ActiveAllowedValues = srcVar.ActiveAllowedValues;
            ActiveAllowedHoldsAll = srcVar.ActiveAllowedHoldsAll;
            ActiveSearchResultsHasAll = srcVar.ActiveSearchResultsHasAll;
            AutoMetadata = srcVar.AutoMetadata;
        }

        public TemplateVar(string name, string description, bool required, VAR_TYPE varType, TemplateVarValue[] defaultValues,
            TemplateVarValue[] allowedValues, CAL_OFFSET calOffset, string prompt)
            : base(name, description, required, varType, defaultValues, allowedValues, calOffset, prompt)
        {
            ActiveSort = FilterBase.SORT_ORDER.SORT_ORDER_NONE;
        }

        /// <summary>the value chosen for this run; null to use the default.</summary>
        public object ActiveValue { get; set; }

        /// <summary>the filter chosen for this run (DATASET_FILTER variables); null if none.</summary>
        public Filter ActiveFilter { get; set; }

        /// <summary>how the chosen values are sorted.</summary>
        public FilterBase.SORT_ORDER ActiveSort { get; set; }

        /// <summary>the allowed values last read from the dataset.</summary>
        public List<VariableValuePair> ActiveAllowedValues { get; set; }

        /// <summary>true if ActiveAllowedValues holds every value of the dataset.</summary>
        public bool ActiveAllowedHoldsAll { get; set; }

        /// <summary>true if the last search returned every matching value.</summary>
        public bool ActiveSearchResultsHasAll { get; set; }

        /// <summary>the metadata of the dataset a DATASET_FILTER variable filters; null if none.</summary>
        public object AutoMetadata { get; set; }

        /// <summary>Read the variables saved under parent.</summary>
        public static new IEnumerable<TemplateVar> FromXml(XmlElement parent)
        {
            return TemplateVariable.FromXml(parent).Select(varOn => new TemplateVar(varOn));
        }
    }

    /// <summary>A value (default or allowed) of a template variable.</summary>
    public class TemplateVarValue : TemplateVariableValue
    {
        public TemplateVarValue(VALUE_REFERENCE reference, object value) : base(reference, value)
        {
        }

        public TemplateVarValue(VALUE_REFERENCE reference, object value, string label) : base(reference, value, label)
        {
        }

        public TemplateVarValue(string name, VALUE_REFERENCE reference, string label, object value)
            : base(name, reference, label, value)
        {
        }
    }
}
