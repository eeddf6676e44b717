/*
 * Tree node that stands in for a failure. Its text is the exception message and its description is
 * the stack trace. Only the message survives serialisation, because FromXml rebuilds the node
 * around a new ApplicationException carrying that message, with no data source.
 */
using System;
using System.Xml;

namespace ElraNo.net.obteren.arrow.datasource.nodes
{
    public class ErrorNode : BaseNode
    {
        private readonly Exception ex;

        public ErrorNode(BaseNode parent, IDataSourceInfo datasource, Exception ex)
            : base(parent, datasource)
        {
            this.ex = ex;
        }

        public ErrorNode(ErrorNode src) : base(src)
        {
            this.ex = src.ex;
        }

        public ErrorNode Duplicate(BaseNode par)
        {
            // The copy shares the same exception object and only changes the parent.
            var ret = new ErrorNode(this) { parent = par };
            return ret;
        }

        public override string Text
        {
            get { return this.ex.Message; }
        }

        public override string Description
        {
            get { return ex.StackTrace; }
        }

        public override string Select
        {
            get { return ""; }
        }

        public override int ImageIndex
        {
            get { return 12; }
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("error");
            xmlWriter.WriteAttributeString("message", this.ex.Message);
            xmlWriter.WriteEndElement();
        }

        public static ErrorNode FromXml(BaseNode parent, XmlElement elem)
        {
            var message = elem.GetAttribute("message");
            var ret = new ErrorNode(parent, null, new ApplicationException(message));
            return ret;
        }
    }
}
