/*
 * Represents a stored procedure in the datasource tree, below a BaseTablesNode group. From the
 * procedure's parameters it builds an exec statement with placeholder argument values and a
 * display text listing those parameters. Input and input-output parameters are always used; output
 * and return-value ones are used only when the vendor's SelectParams has ADD_OUT or ADD_RETURN
 * set. ToXml and FromXml round-trip the procedure, its return type and each parameter through a
 * "stored-procedure" element with "param" children.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.ado.sql;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.datasource;
using ObterenInterfaces.net.obteren.datasource;
using Kailua.net.obteren.utils;
using net.obteren.utils.ado;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    public class StoredProcNode : BaseDbNode
    {
        /// <summary>
        /// The datasource comes from the parent group.
        /// </summary>
        public StoredProcNode(BaseTablesNode parent, WrStoredProcedure proc, BaseTag tag) : base(parent, parent.Datasource, proc)
        {
            Trap.trap(tag != null);
        }

        /// <summary>
        /// The form FromXml uses to rebuild a node.
        /// </summary>
        public StoredProcNode(BaseTablesNode parent, WrStoredProcedure proc) : base(parent, parent.Datasource, proc)
        {
            Trap.trap(tag != null);
        }


        /// <summary>
        /// Metadata-only form with no procedure element, so Select and Text fall back to the
        /// metadata.
        /// </summary>
        public StoredProcNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) : base(parent, datasource, tag, metaData,
          null)
        {
            Trap.trap();
        }

        public WrStoredProcedure ProcElement
        {
            get { return element as WrStoredProcedure; }
        }

        public override bool DisplayAutoComplete
        {
            get { return false; }
        }

        public override String Select
        {
            get
            {
                if (element == null)
                {
                    Trap.trap();
                    if (metaData != null)
                        return metaData.Select;
                    return null;
                }
                // Trace: GetOrders with inputs @id of Int32 and @name of String gives exec, the
                // quoted name, then @id = i'0', @name = S'0'; each placeholder literal is prefixed
                // with the parameter's type code.
                StringBuilder sel = new StringBuilder("exec ");
                WrVendor vendor = (((AdoDataSourceInfo)dataSourceInfo).Vendor);
                sel.Append(vendor.SafeTableName(element.FullName)).Append(' ');
                foreach (WrProcParam param in ((WrStoredProcedure)element).Parameters)
                {
                    // Parameters failing all three tests, such as output ones without the ADD_OUT
                    // flag, are left out entirely.
                    if ((param.Direction == ParameterDirection.Input) || (param.Direction == ParameterDirection.InputOutput))
                        sel.Append(string.Format("{0} = {1}'0', ", param.Name, DbTypeToChar(param.DbType)));
                    else if ((param.Direction == ParameterDirection.Output) && ((vendor.SelectParams & SqlBuilder.PARAM_HANDLING.ADD_OUT) > 0))
                        sel.Append(string.Format("{0} = {1}'OUT', ", param.Name, DbTypeToChar(param.DbType)));
                    else if ((param.Direction == ParameterDirection.ReturnValue) && ((vendor.SelectParams & SqlBuilder.PARAM_HANDLING.ADD_RETURN) > 0))
                        sel.Append(string.Format("{0} = {1}'RETURN', ", param.Name, DbTypeToChar(param.DbType)));
                }
                // Removes the separator after the last appended parameter.
                if (sel.ToString().EndsWith(", "))
                    sel.Remove(sel.Length - 2, 2);
                // Trim drops the space after the name when no parameter was appended.
                return sel.ToString().Trim();
            }
        }

        /// <summary>
        /// Maps a DbType to the one-character code that prefixes placeholder values. Codes depend
        /// on case: S for strings versus s for Int16, D for date and time kinds versus d for
        /// Double, O for unlisted types versus o for Boolean. Decimal and Currency share c, while
        /// the unsigned, SByte, VarNumeric and DateTimeOffset kinds share N.
        /// </summary>
        public static Char DbTypeToChar(DbType type)
        {
            switch (type)
            {
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    return 'S';

                case DbType.Decimal:
                case DbType.Currency:
                    return 'c';


                case DbType.Single:
                    return 'f';

                case DbType.Double:
                    return 'd';

                case DbType.Byte:
                    return 'b';

                case DbType.Int16:
                    return 's';

                case DbType.Int32:
                    return 'i';

                case DbType.Int64:
                    return 'l';

                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                case DbType.DateTime2:
                    return 'D';

                case DbType.VarNumeric:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                case DbType.DateTimeOffset:
                    return 'N';

                case DbType.Boolean:
                    return 'o';
            }
            // Types not listed above, e.g. Guid or Binary, fall through to O.
            return 'O';
        }

        public override String Text
        {
            get
            {
                // Without an element the metadata name is shown, or null when there is no metadata
                // either.
                if (element == null)
                {
                    Trap.trap();
                    return metaData != null ? metaData.Name : null;
                }
                // Uses the same parameter filter as Select: @id plus an unnamed Int32 parameter
                // gives GetOrders (@id, Int32), and a procedure with no shown parameters gives
                // GetOrders ().
                StringBuilder procName = new StringBuilder(element.FullName + " (");
                WrVendor vendor = (((AdoDataSourceInfo)dataSourceInfo).Vendor);
                foreach (WrProcParam param in ((WrStoredProcedure)element).Parameters.Where(
                  paramOn =>
              (paramOn.Direction == ParameterDirection.Input) || (paramOn.Direction == ParameterDirection.InputOutput) ||
            ((paramOn.Direction == ParameterDirection.Output) && ((vendor.SelectParams & SqlBuilder.PARAM_HANDLING.ADD_OUT) != 0)) ||
            ((paramOn.Direction == ParameterDirection.ReturnValue) && ((vendor.SelectParams & SqlBuilder.PARAM_HANDLING.ADD_RETURN) != 0))))
                    procName.Append(string.Format("{0}, ", String.IsNullOrEmpty(param.Name) ? param.DbType.ToString() : param.Name));
                if (procName.ToString().EndsWith(", "))
                    procName.Remove(procName.Length - 2, 2);
                procName.Append(')');
                return procName.ToString().Trim();
            }
        }

        /// <summary>
        /// index into the image list that this node shows.
        /// </summary>
        public override int ImageIndex
        {
            // Fixed image for stored procedures.
            get { return 7; }
        }

        // output this node (only) as XML
        public override void ToXml(XmlWriter xmlWriter)
        {
            // Writes the short Name plus an optional schema attribute rather than FullName;
            // has-return is always written, and db-type is written only when there is a return
            // value.
            xmlWriter.WriteStartElement("stored-procedure");
            xmlWriter.WriteAttributeString("name", element.Name);
            if (!string.IsNullOrEmpty(element.Schema))
                xmlWriter.WriteAttributeString("schema", element.Schema);
            xmlWriter.WriteAttributeString("description", element.Description);
            xmlWriter.WriteAttributeString("display", display.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Trap.trap(((WrStoredProcedure)element).HasReturnValue);
            xmlWriter.WriteAttributeString("has-return", Convert.ToString(((WrStoredProcedure)element).HasReturnValue));
            if (((WrStoredProcedure)element).HasReturnValue)
                xmlWriter.WriteAttributeString("db-type", ((WrStoredProcedure)element).ReturnType.ToString());
            // Each parameter becomes a param child carrying the five attributes FromXml reads.
            foreach (WrProcParam param in ((WrStoredProcedure)element).Parameters)
            {
                xmlWriter.WriteStartElement("param");
                xmlWriter.WriteAttributeString("name", param.Name);
                xmlWriter.WriteAttributeString("db-type", param.DbType.ToString());
                xmlWriter.WriteAttributeString("length", Convert.ToString(param.DataLength));
                xmlWriter.WriteAttributeString("has-default", Convert.ToString(param.HasDefault));
                xmlWriter.WriteAttributeString("direction", param.Direction.ToString());
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        // reconstruct a serialized node from XML.
        public static StoredProcNode FromXml(BaseTablesNode parent, XmlElement elem)
        {
            WrProcParam[] parms;
            // Parameters are read in document order; db-type, length, has-default and direction
            // must each parse, otherwise Enum.Parse, Int32.Parse or Boolean.Parse throws.
            XmlNodeList childList = elem.SelectNodes("./param");
            if ((childList != null) && (childList.Count > 0))
            {
                System.Collections.ArrayList alist = new System.Collections.ArrayList();
                foreach (System.Xml.XmlElement child in childList)
                {
                    WrProcParam parm = new WrProcParam(child.GetAttribute("name"), (DbType)Enum.Parse(typeof(DbType), child.GetAttribute("db-type")),
                      Int32.Parse(child.GetAttribute("length")), Boolean.Parse(child.GetAttribute("has-default")),
                      (ParameterDirection)Enum.Parse(typeof(ParameterDirection), child.GetAttribute("direction")));
                    alist.Add(parm);
                }
                parms = (WrProcParam[])alist.ToArray(typeof(WrProcParam));
            }
            else
                parms = new WrProcParam[0];

            // A missing has-return attribute means no return value, so db-type is read only when
            // has-return is true.
            bool hasRet = elem.HasAttribute("has-return") && Boolean.Parse(elem.GetAttribute("has-return"));
            // A missing schema becomes null, matching ToXml, which leaves out an empty schema.
            String schema = elem.HasAttribute("schema") ? elem.GetAttribute("schema") : null;
            WrStoredProcedure proc;
            if (!hasRet)
                proc = new WrStoredProcedure(schema, elem.GetAttribute("name"), elem.GetAttribute("description"), false, parms);
            else
            {
                Trap.trap();
                proc = new WrStoredProcedure(schema, elem.GetAttribute("name"), elem.GetAttribute("description"), (DbType)Enum.Parse(typeof(DbType),
                  elem.GetAttribute("db-type")), false, parms);
            }
            StoredProcNode procNode = new StoredProcNode(parent, proc);
            // Display is true only for the text true in any letter case; a missing attribute gives
            // false.
            procNode.display = elem.GetAttribute("display").ToLower() == "true";
            return procNode;
        }
    }
}
