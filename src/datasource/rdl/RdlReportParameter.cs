/*
 * Turns the ReportParameters section of an RDL report document into template variables. Factory
 * walks each ReportParameter element and maps its RDL data type to a variable type. Literal
 * default and valid values are converted through ConvertObject and Evaluate. Dataset-backed valid
 * values become ${set.field} expressions. Each result wraps a TemplateVar whose required flag is
 * the inverse of AllowBlank.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Kailua.net.obteren.utils;
using net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.datasource.rdl
{
    public class RdlReportParameter : UdtVariable
    {
        private readonly TemplateVariable.VAR_TYPE _paramType;
        private readonly TemplateVar templateVariable;

        /// <summary>
        /// Passing !allowBlank makes a parameter required unless the report explicitly allows
        /// blanks.
        /// </summary>
        private RdlReportParameter(string name, TemplateVariable.VAR_TYPE paramType, string prompt, bool allowBlank,
            TemplateVarValue[] defaultValues, TemplateVarValue[] validValues)
        {
            _paramType = paramType;
            templateVariable = new TemplateVar(name, null, !allowBlank, paramType,
                defaultValues, validValues, TemplateVariable.CAL_OFFSET.none, prompt);
        }

        public override TemplateVar Variable { get { return templateVariable; } }

        /// <summary>
        /// The namespace manager must bind the def prefix to the report's namespace, or no XPath
        /// here will match.
        /// </summary>
        public static RdlReportParameter[] Factory(XmlNamespaceManager manager, XmlDocument doc)
        {
            var parameterNodes = doc.SelectNodes("/def:Report/def:ReportParameters/def:ReportParameter", manager);
            if (parameterNodes == null)
            {
                //no parameters - no problem
                return new RdlReportParameter[0];
            }

            var parameterList = new List<RdlReportParameter>();
            foreach (XmlNode parameter in parameterNodes)
            {
                // The parameter name comes from the Name attribute, and an element with no
                // attributes gets an empty name.
                var name = parameter.Attributes == null ? "" : parameter.Attributes["Name"].Value;
                var dataTypeVar = parameter.SelectSingleNode("./def:DataType", manager);
                // A missing DataType element defaults to String, which also decides how values are
                // converted below.
                var typeName = dataTypeVar == null ? "String" : dataTypeVar.InnerText;
                var promptVar = parameter.SelectSingleNode("./def:Prompt", manager);
                var prompt = promptVar == null ? string.Empty : promptVar.InnerText;
                var allowBlankVar = parameter.SelectSingleNode("./def:AllowBlank", manager);
                // Blanks are allowed only when AllowBlank reads true, compared case-insensitively.
                // A missing element means blanks are not allowed.
                var allowBlank = allowBlankVar != null && allowBlankVar.InnerText.ToLower() == "true";
                // The match ignores case. Boolean becomes a select, DateTime a date, and both
                // Integer and Float a number. Any other type name falls back to a string variable.
                TemplateVariable.VAR_TYPE type;
                // ReSharper disable StringLiteralTypo
                switch (typeName.ToLower())
                {
                    case "boolean":
                        type = TemplateVariable.VAR_TYPE.VAR_SELECT;
                        break;
                    case "datetime":
                        type = TemplateVariable.VAR_TYPE.VAR_DATE;
                        break;
                    case "integer":
                        type = TemplateVariable.VAR_TYPE.VAR_NUMBER;
                        break;
                    case "float":
                        type = TemplateVariable.VAR_TYPE.VAR_NUMBER;
                        break;
                    case "string":
                        type = TemplateVariable.VAR_TYPE.VAR_STRING;
                        break;
                    default:
                        Trap.trap();
                        type = TemplateVariable.VAR_TYPE.VAR_STRING;
                        break;
                }
                // ReSharper restore StringLiteralTypo

                var defaultValList = new List<TemplateVarValue>();
                // Default values are always stored as literals, each converted to the parameter's
                // data type.
                var defaultValues = parameter.SelectNodes("./def:DefaultValue/def:Values/def:Value", manager);
                if (defaultValues != null)
                {
                    foreach (XmlNode node in defaultValues)
                        defaultValList.Add(new TemplateVarValue(global::net.obteren.api.csharp.TemplateVariableValue.VALUE_REFERENCE.LITERAL, ConvertObject(typeName, node)));
                }

                var validValList = new List<TemplateVarValue>();
                var validValues = parameter.SelectNodes("./def:ValidValues/def:ParameterValues/def:ParameterValue", manager);
                if (validValues != null)
                {
                    foreach (XmlNode validValue in validValues)
                    {
                        // A ParameterValue with no Value child is skipped. A Label child, when
                        // present, becomes the display text.
                        var value = validValue.SelectSingleNode("./def:Value", manager);
                        if (value == null)
                            continue;
                        var val = ConvertObject(typeName, value);
                        var labelNode = validValue.SelectSingleNode("./def:Label", manager);
                        if (labelNode == null)
                            validValList.Add(new TemplateVarValue(global::net.obteren.api.csharp.TemplateVariableValue.VALUE_REFERENCE.LITERAL, val));
                        else
                            validValList.Add(new TemplateVarValue(global::net.obteren.api.csharp.TemplateVariableValue.VALUE_REFERENCE.LITERAL, val, labelNode.InnerText));
                    }
                }
                // Dataset-backed values are added after any literal valid values in the same list.
                validValues = parameter.SelectNodes("./def:ValidValues/def:DataSetReference", manager);
                if (validValues != null)
                {
                    foreach (XmlNode dataSetRef in validValues)
                    {
                        Trap.trap(validValList.Count != 0);
                        var setNameVar = dataSetRef.SelectSingleNode("./def:DataSetName", manager);
                        var valueVar = dataSetRef.SelectSingleNode("./def:ValueField", manager);
                        // A reference without both a DataSetName and a ValueField is skipped.
                        if (setNameVar == null || valueVar == null)
                            continue;
                        var setName = setNameVar.InnerText;
                        // For DataSetName Regions and ValueField Id, the value expression is
                        // ${Regions.Id}. A LabelField Name would give the label ${Regions.Name}.
                        var valExpression = "${" + setName + "." + valueVar.InnerText + "}";
                        var labelVar = dataSetRef.SelectSingleNode("./def:LabelField", manager);
                        if (labelVar == null)
                            validValList.Add(new TemplateVarValue(global::net.obteren.api.csharp.TemplateVariableValue.VALUE_REFERENCE.EXPRESSION, valExpression));
                        else
                            validValList.Add(new TemplateVarValue(global::net.obteren.api.csharp.TemplateVariableValue.VALUE_REFERENCE.EXPRESSION, valExpression, "${" + setName + "." + labelVar.InnerText + "}"));
                    }
                }
                parameterList.Add(new RdlReportParameter(name, type, prompt, allowBlank, defaultValList.ToArray(), validValList.ToArray()));
            }

            return parameterList.ToArray();
        }

        /// <summary>
        /// Parses the cleaned text into the CLR type that matches the RDL type, using the current
        /// culture. When parsing fails, or the type name is not one of the five known ones, the
        /// cleaned string itself is returned.
        /// </summary>
        private static object ConvertObject(string typeName, XmlNode node)
        {
            var sVal = Evaluate(node.InnerText);
            // ReSharper disable StringLiteralTypo
            switch (typeName.ToLower())
            {
                case "boolean":
                    bool b;
                    if (Boolean.TryParse(sVal, out b))
                        return b;
                    break;
                case "datetime":
                    DateTime dateTime;
                    if (DateTime.TryParse(sVal, out dateTime))
                        return dateTime;
                    break;
                case "integer":
                    int i;
                    if (Int32.TryParse(sVal, out i))
                        return i;
                    break;
                case "float":
                    float f;
                    if (Single.TryParse(sVal, out f))
                        return f;
                    break;
                case "string":
                    return sVal;
            }
            // ReSharper restore StringLiteralTypo
            Trap.trap();
            return sVal;
        }
        /// <summary>
        /// Strips a leading = and then a CDate("...") wrapper, in that order, so =CDate("abc") also
        /// reduces to abc. The 7 is the length of the CDate(" prefix, and 9 is that plus the
        /// two-character ") suffix, so CDate("abc"), which has length 12, gives Substring(7, 3),
        /// which is abc.
        /// </summary>
        private static string Evaluate(string text)
        {
            if (text.StartsWith("="))
                text = text.Substring(1);
            if (text.StartsWith("CDate(\"") && text.EndsWith("\")"))
                text = text.Substring(7, text.Length - 9);
            return text;
        }
    }
}
