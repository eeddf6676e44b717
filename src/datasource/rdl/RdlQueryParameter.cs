using System;
using System.Collections.Generic;
using System.Xml;
using net.obteren.api.csharp;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.datasource.rdl
{
    /// <summary>
    /// Represents a query parameter for RDL files.
    /// </summary>
    public class RdlQueryParameter
    {
        /// <summary>
        /// Return array of TemplateVarValues from XmlNode for RDL query parameter.
        /// </summary>
        /// <param name="manager">RDL namespace manager.</param>
        /// <param name="node">Report item node containing query parameters.</param>
        /// <returns>Array of template variables for these parameters.</returns>
        public static TemplateVarValue[] Factory(XmlNamespaceManager manager, XmlNode node)
        {
            Trap.trap();
            XmlNodeList nodes = node.SelectNodes("./def:Query/def:QueryParameters/def:QueryParameter", manager);
            if (nodes == null)
                return new TemplateVarValue[0];

            List<TemplateVarValue> list = new List<TemplateVarValue>();
            foreach (XmlNode xnNode in nodes)
            {
                if (xnNode.Attributes == null)
                    continue;

                string name = xnNode.Attributes["Name"].Value;

                XmlNode value = xnNode.SelectSingleNode("./def:Value", manager);
                if (value != null)
                {
                    string val = value.InnerText;
                    list.Add(ValueFactory(name, val));
                }
            }

            return list.ToArray();
        }

        private static TemplateVarValue ValueFactory(string name, string rawValue)
        {
            if (string.IsNullOrEmpty(rawValue))
            {
                Trap.trap();
                return new TemplateVarValue(name, TemplateVariableValue.VALUE_REFERENCE.LITERAL, null, string.Empty);
            }

            rawValue = rawValue.Trim();
            if (rawValue[0] != '=')
            {
                Trap.trap();
                return new TemplateVarValue(name, TemplateVariableValue.VALUE_REFERENCE.LITERAL, null, rawValue);
            }
            if (rawValue.StartsWith("=Parameters!") && rawValue.EndsWith(".Value"))
                return new TemplateVarValue(name, TemplateVariableValue.VALUE_REFERENCE.PARAMETER, null, rawValue.Substring(12, rawValue.Length - 18));

            // calculate value (or something else we don't know)
            throw new ApplicationException("do not understand an RDL value of " + rawValue);
        }
    }
}
