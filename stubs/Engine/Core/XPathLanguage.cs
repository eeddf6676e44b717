// Stand-in for the reporting engine's XPath 1.0 query language, as this library calls it.
using System.Collections.Generic;

namespace Obteren.Core.Data.parser.antlrwrappers
{
    /// <summary>The XPath 1.0 query language.</summary>
    public partial class XPathV1Language : IQueryLanguage
    {
        private readonly QueryParser parser = new QueryParser();

        public QueryParser GetParser() { return parser; }
    }
}

namespace Obteren.Core.Data.parser.antlr.xpathv1
{
    /// <summary>A parsed XPath: the attributes and elements it names.</summary>
    public partial class XPathQuery : BaseQuery
    {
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
    }
}
