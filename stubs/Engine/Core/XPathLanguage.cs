// Stand-in for the reporting engine's XPath 1.0 query language, as this library calls it.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Obteren.Core.Data.parser.antlr.xpathv1;

namespace Obteren.Core.Data.parser.antlrwrappers
{
    /// <summary>The XPath 1.0 query language.</summary>
    public partial class XPathV1Language : IQueryLanguage
    {
        private readonly QueryParser parser = new QueryParser();

        public QueryParser GetParser() { return parser; }

        // literals, ${template var}, numbers, names (with prefix, or prefix:*), "::", two-character operators, any other character
        private static readonly Regex tokens = new Regex(
            @"\s*(""[^""]*""|'[^']*'|\$\{[^}]*\}|\d+(\.\d*)?|\.\d+|[\p{L}_][\p{L}\p{N}_.\-]*(:(\*|[\p{L}_][\p{L}\p{N}_.\-]*))?|::|//|\.\.|!=|<=|>=|\S)");

        /// <summary>Parse the query into the element and attribute names its steps name, then run the parser's validators over it.</summary>
        public XPathQuery Parse(string query)
        {
            var ret = new XPathQuery { Query = query };
            var toks = new List<string>();
            foreach (Match m in tokens.Matches(query ?? ""))
                toks.Add(m.Groups[1].Value);
            var isOperator = new bool[toks.Count];
            for (int i = 0; i < toks.Count; i++)
            {
                string tok = toks[i], prev = i > 0 ? toks[i - 1] : null, next = i + 1 < toks.Count ? toks[i + 1] : null;
                bool name = char.IsLetter(tok[0]) || tok[0] == '_';
                if (operators.Contains(tok))
                    isOperator[i] = true;
                // after a value, a name or '*' is an operator (XPath 1.0, 3.7)
                if (!name && tok != "*" || operators.Contains(tok))
                    continue;
                if (prev != null && !(prev == "@" || prev == "::" || prev == "(" || prev == "[" || prev == "," || isOperator[i - 1]))
                {
                    isOperator[i] = true;
                    continue;
                }
                // function names, axis names, node type tests, wildcards
                if (!name || next == "(" || next == "::" || tok.EndsWith(":*"))
                    continue;
                string axis = prev == "::" ? toks[i - 2] : prev == "@" ? "attribute" : "child";
                if (axis == "attribute")
                    ret.Attributes.Add(new XPathQueryElement(tok));
                else if (axis != "namespace")
                    ret.ElementNodes.Add(new XPathQueryElement(tok));
            }
            return (XPathQuery)parser.Validate(ret);
        }

        private static readonly HashSet<string> operators = new HashSet<string> { "/", "//", "|", "+", "-", "=", "!=", "<", "<=", ">", ">=" };
    }
}

namespace Obteren.Core.Data.parser.antlr.xpathv1
{
    /// <summary>A parsed XPath: the attributes and elements it names.</summary>
    public partial class XPathQuery : BaseQuery
    {
        /// <summary>The text of the query.</summary>
        public string Query { get; set; }

        public List<XPathQueryElement> Attributes { get; } = new List<XPathQueryElement>();

        public List<XPathQueryElement> ElementNodes { get; } = new List<XPathQueryElement>();
    }

    /// <summary>An attribute or element named in an XPath.</summary>
    public partial class XPathQueryElement
    {
        public XPathQueryElement(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString() => Name;
    }
}
