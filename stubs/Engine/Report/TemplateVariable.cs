// Stand-in for the reporting engine's template variable types, as this library calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using ObterenInterfaces.net.obteren.datasource;

namespace net.obteren.api.csharp
{
    /// <summary>A variable (parameter) of a template: its type, its default and allowed values, and the dataset its values come from.</summary>
    public partial class TemplateVariable
    {
        public enum VAR_TYPE
        {
            VAR_STRING, VAR_TEXT, VAR_NUMBER, VAR_PERCENT, VAR_CURRENCY, VAR_DATE, VAR_SELECT, VAR_IMAGE, DATASET_FILTER
        }

        /// <summary>A fixed value, or a date computed from the day the report runs.</summary>
        public enum CAL_OFFSET
        {
            none, TODAY, START_OF_WEEK, START_OF_MONTH, START_OF_QUARTER, START_OF_YEAR
        }

        public TemplateVariable()
        {
            VarType = VAR_TYPE.VAR_STRING;
            DefaultValues = new List<TemplateVariableValue>();
            AllowedValues = new List<TemplateVariableValue>();
        }

        public TemplateVariable(string name, string description, bool required, VAR_TYPE varType,
            TemplateVariableValue[] defaultValues, TemplateVariableValue[] allowedValues, CAL_OFFSET calOffset, string prompt)
        {
            Name = name;
            Description = description;
            Required = required;
            VarType = varType;
            DefaultValues = new List<TemplateVariableValue>(defaultValues ?? new TemplateVariableValue[0]);
            AllowedValues = new List<TemplateVariableValue>(allowedValues ?? new TemplateVariableValue[0]);
            CalOffset = calOffset;
            Prompt = prompt;
        }

        /// <summary>A copy of src.</summary>
        public TemplateVariable(TemplateVariable src)
            : this(src.Name, src.Description, src.Required, src.VarType, src.DefaultValues.ToArray(), src.AllowedValues.ToArray(), src.CalOffset, src.Prompt)
        {
            Datasource = src.Datasource;
            Dataset = src.Dataset;
            UdtGuid = src.UdtGuid;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Prompt { get; set; }
        public bool Required { get; set; }
        public VAR_TYPE VarType { get; set; }
        public CAL_OFFSET CalOffset { get; set; }
        public List<TemplateVariableValue> DefaultValues { get; private set; }
        public List<TemplateVariableValue> AllowedValues { get; private set; }

        /// <summary>The data source the values are selected from; null if none.</summary>
        public string Datasource { get; set; }

        /// <summary>The dataset the values are selected from; null if none.</summary>
        public DatasetBase Dataset { get; set; }

        /// <summary>The id of the user defined tag this variable comes from; null if none.</summary>
        public string UdtGuid { get; set; }

        /// <summary>Write this variable as the element elementName.</summary>
        public virtual void ToXml(XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("name", Name ?? "");
            writer.WriteAttributeString("type", VarType.ToString());
            writer.WriteAttributeString("required", Required ? "true" : "false");
            writer.WriteAttributeString("cal-offset", CalOffset.ToString());
            if (Datasource != null)
                writer.WriteAttributeString("datasource", Datasource);
            if (UdtGuid != null)
                writer.WriteAttributeString("udt-guid", UdtGuid);
            if (Description != null)
                writer.WriteElementString("description", Description);
            if (Prompt != null)
                writer.WriteElementString("prompt", Prompt);
            TemplateVariableValue.ToXml(writer, "default-values", DefaultValues);
            TemplateVariableValue.ToXml(writer, "allowed-values", AllowedValues);
            if (Dataset != null)
                Dataset.ToXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>Write the variables as a "variables" element.</summary>
        public static void ToXml(XmlWriter writer, TemplateVariable[] variables)
        {
            writer.WriteStartElement("variables");
            foreach (TemplateVariable varOn in variables)
                varOn.ToXml(writer, "variable");
            writer.WriteEndElement();
        }

        /// <summary>Read the variables of the "variables" element under parent.</summary>
        public static List<TemplateVariable> FromXml(XmlElement parent)
        {
            XmlNodeList nodes = parent == null ? null : parent.SelectNodes("./variables/variable");
            return nodes == null ? new List<TemplateVariable>() : nodes.Cast<XmlElement>().Select(SingleFromXml).ToList();
        }

        /// <summary>Read one variable written by ToXml.</summary>
        public static TemplateVariable SingleFromXml(XmlElement element)
        {
            TemplateVariable ret = new TemplateVariable();
            ret.Name = element.GetAttribute("name");
            if (element.HasAttribute("type"))
                ret.VarType = (VAR_TYPE)Enum.Parse(typeof(VAR_TYPE), element.GetAttribute("type"));
            ret.Required = element.GetAttribute("required") == "true";
            if (element.HasAttribute("cal-offset"))
                ret.CalOffset = (CAL_OFFSET)Enum.Parse(typeof(CAL_OFFSET), element.GetAttribute("cal-offset"));
            if (element.HasAttribute("datasource"))
                ret.Datasource = element.GetAttribute("datasource");
            if (element.HasAttribute("udt-guid"))
                ret.UdtGuid = element.GetAttribute("udt-guid");
            XmlNode node = element.SelectSingleNode("./description");
            ret.Description = node == null ? null : node.InnerText;
            node = element.SelectSingleNode("./prompt");
            ret.Prompt = node == null ? null : node.InnerText;
            ret.DefaultValues.AddRange(TemplateVariableValue.FromXml(element, "default-values"));
            ret.AllowedValues.AddRange(TemplateVariableValue.FromXml(element, "allowed-values"));
            XmlElement ds = (XmlElement)element.SelectSingleNode("./dataset");
            if (ds != null)
            {
                ret.Dataset = new DatasetBase
                {
                    Name = ds.GetAttribute("name"),
                    Description = ds.HasAttribute("description") ? ds.GetAttribute("description") : null,
                    Select = ChildText(ds, "select"),
                    SelectCount = ChildText(ds, "select-count"),
                    SelectCheck = ChildText(ds, "select-check"),
                    SelectAllFormat = ChildText(ds, "select-all-format")
                };
            }
            return ret;
        }

        private static string ChildText(XmlElement element, string name)
        {
            XmlNode node = element.SelectSingleNode("./" + name);
            return node == null ? null : node.InnerText;
        }
    }

    /// <summary>One value (default or allowed) of a template variable.</summary>
    public partial class TemplateVariableValue
    {
        /// <summary>What the value is: the value itself, an expression that selects it, or the name of a parameter that holds it.</summary>
        public enum VALUE_REFERENCE
        {
            LITERAL, EXPRESSION, PARAMETER
        }

        public TemplateVariableValue(VALUE_REFERENCE reference, object value)
            : this(null, reference, null, value)
        {
        }

        public TemplateVariableValue(VALUE_REFERENCE reference, object value, string label)
            : this(null, reference, label, value)
        {
        }

        public TemplateVariableValue(string name, VALUE_REFERENCE reference, string label, object value)
        {
            Name = name;
            Reference = reference;
            Label = label;
            Value = value;
        }

        /// <summary>The name of the parameter this value is for; null if it is the variable's own.</summary>
        public string Name { get; private set; }

        public VALUE_REFERENCE Reference { get; private set; }

        /// <summary>What the user sees for this value; null to show the value.</summary>
        public string Label { get; private set; }

        public object Value { get; private set; }

        internal static void ToXml(XmlWriter writer, string elementName, List<TemplateVariableValue> values)
        {
            if (values.Count == 0)
                return;
            writer.WriteStartElement(elementName);
            foreach (TemplateVariableValue valOn in values)
            {
                writer.WriteStartElement("value");
                writer.WriteAttributeString("reference", valOn.Reference.ToString());
                if (valOn.Name != null)
                    writer.WriteAttributeString("name", valOn.Name);
                if (valOn.Label != null)
                    writer.WriteAttributeString("label", valOn.Label);
                if (valOn.Value != null)
                {
                    writer.WriteAttributeString("type", valOn.Value.GetType().FullName);
                    writer.WriteString(Convert.ToString(valOn.Value, CultureInfo.InvariantCulture));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        internal static IEnumerable<TemplateVariableValue> FromXml(XmlElement parent, string elementName)
        {
            XmlNodeList nodes = parent.SelectNodes("./" + elementName + "/value");
            if (nodes == null)
                yield break;
            foreach (XmlElement elemOn in nodes)
            {
                object value = null;
                if (elemOn.HasAttribute("type"))
                {
                    Type type = Type.GetType(elemOn.GetAttribute("type")) ?? typeof(string);
                    value = Convert.ChangeType(elemOn.InnerText, type, CultureInfo.InvariantCulture);
                }
                yield return new TemplateVariableValue(elemOn.HasAttribute("name") ? elemOn.GetAttribute("name") : null,
                    (VALUE_REFERENCE)Enum.Parse(typeof(VALUE_REFERENCE), elemOn.GetAttribute("reference")),
                    elemOn.HasAttribute("label") ? elemOn.GetAttribute("label") : null, value);
            }
        }
    }
}
