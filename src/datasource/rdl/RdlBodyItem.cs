/*
 * Turns the text boxes in a report definition's body into small in-memory Word documents, one per
 * visible text box. Factory walks the body's report items, skips any text box marked hidden, and
 * builds an RdlBodyTextbox for each of the others. The constructor maps each report paragraph to a
 * Word paragraph and each text run to a Word run, copying indentation, keep-together, font, size,
 * weight and colour. Literal values become plain text. A parameter value reference becomes a
 * content control carrying a template tag, and a parameter label reference becomes that
 * parameter's description. Text boxes whose Word body ends up empty are disposed rather than
 * returned.
 */
using System.Globalization;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElraNo.net.obteren.arrow.data_objects;
using DocOpen = DocumentFormat.OpenXml.Wordprocessing;
using ElraNo.net.obteren.arrow.datasource.udt;
using net.obteren.tags;
using java.util;
using ElraNo.net.obteren.arrow.utils;
using Kailua.net.obteren.utils;
using System.Drawing;

namespace ElraNo.net.obteren.arrow.datasource.rdl
{
	public abstract class RdlBodyItem : UdtBodyItem
	{
        /// <summary>
        /// Only direct children of the report body's ReportItems are read, and only elements named
        /// Textbox produce items. Every other kind of report item is passed over by the switch. The
        /// result keeps document order and is an empty array, never null, when nothing qualifies.
        /// </summary>
        public static RdlBodyItem[] Factory(RdlFile rdlFile, XmlDocument doc, XmlNamespaceManager manager)
        {
            XmlNodeList nodes = doc.SelectNodes("/def:Report/def:Body/def:ReportItems/*", manager);
            if (nodes == null)
                return new RdlBodyItem[0];
            List<RdlBodyItem> litems = new List<RdlBodyItem>();
            foreach (XmlNode node in nodes)
            {
                switch (node.Name)
                {
                    case "Textbox":
                        XmlNode vis = node.SelectSingleNode("./def:Visibility", manager);
                        if (vis != null)
                        {
                            XmlNode hd = vis.SelectSingleNode("./def:Hidden", manager);
                            // The Hidden flag is compared case-insensitively, so "True" and "TRUE"
                            // also hide the box. A Visibility element without Hidden, or with any
                            // other text, leaves the box visible.
                            bool ishidden = hd != null && hd.InnerXml.ToLower() == "true";
                            if (ishidden)
                                continue;
                            Trap.trap();
                        }
                        RdlBodyTextbox tb = new RdlBodyTextbox(rdlFile, node, manager);
                        // The constructor appends a Word paragraph to the body for each report
                        // Paragraph node it reaches. A box with no paragraphs therefore has an
                        // empty body and is disposed here so its in-memory package is released.
                        if (tb.OpenXmlDoc.Docx.MainDocumentPart.Document.Body.HasChildren)
                            litems.Add(tb);
                        else
                            tb.Dispose();
                        break;
                }
            }
            return litems.ToArray();
        }
	}

	/// <summary>
	/// Owns one in-memory Word package for a single text box, filled completely in the constructor.
	/// The caller must call Dispose when the item is dropped.
	/// </summary>
	public class RdlBodyTextbox : RdlBodyItem, IDisposable
	{
        private CombinedDocument docxDoc;

        public RdlBodyTextbox(UdtFile rdlFile, XmlNode root, XmlNamespaceManager manager)
		{
			// The package needs a main part holding a Document with a Body before any paragraphs
			// can be added. Paragraphs are appended to this body object as they are built.
			docxDoc = new CombinedDocument(CombinedDocument.FILE_TYPE.DOCX);
			MainDocumentPart docxMain = docxDoc.Docx.AddMainDocumentPart();
			Document docxDocument = new Document();
			DocOpen.Body body = new DocOpen.Body();
			docxDocument.Append(body);
			docxMain.Document = docxDocument;

			if (root.Attributes != null)
				name = root.Attributes["Name"].Value;
			Trap.trap(null != root.SelectSingleNode("./def:RepeatWith", manager));
			Trap.trap(null != root.SelectSingleNode("./def:DataElementName", manager));
			XmlNode node = root.SelectSingleNode("./def:Left", manager);
			// int.MinValue marks a missing Left or Width so the indentation code below can tell
			// "absent" from a real zero.
			int left = node == null ? int.MinValue : RdlFile.ToTwips(node.InnerText);
			node = root.SelectSingleNode("./def:Width", manager);
			int width = node == null ? int.MinValue : RdlFile.ToTwips(node.InnerText);
			node = root.SelectSingleNode("./def:KeepTogether", manager);
			bool keepset = node != null;
			bool keep = node != null && bool.Parse(node.InnerText);
			XmlNodeList pnodes = root.SelectNodes("./def:Paragraphs/def:Paragraph", manager);
			if (pnodes == null)
				return;
            foreach (XmlNode prn in pnodes)
            {
                Paragraph paragraph = new Paragraph();
                ParagraphProperties pProp = new ParagraphProperties();
                // An Indentation element is added only when Left or Width is present. A missing
                // Left adds no left indent and counts as zero in the right-indent sum.
                if (left != int.MinValue || width != int.MinValue)
                {
                    pProp.Indentation = new DocOpen.Indentation();
                    if (left != int.MinValue)
                        pProp.Indentation.Left = Convert.ToString(left);
                    if (width != int.MinValue)
                    {
                        int pgw = 12240;
                        // The right indent is what is left of the fixed 12240-twip width after the
                        // box's width and left offset. For example, left 1440 and width 7200 give
                        // 12240 - 7200 - 1440 = 3600. A box wider than the remainder gives a
                        // negative right indent.
                        pProp.Indentation.Right = Convert.ToString(pgw - width - (left == int.MinValue ? 0 : left));
                    }
                }
                // KeepLines is written whenever KeepTogether is present, including an explicit
                // false. This keeps the report's choice instead of falling back to Word's default.
                if (keepset)
                {
                    pProp.KeepLines = new DocOpen.KeepLines();
                    pProp.KeepLines.Val = DocumentFormat.OpenXml.OnOffValue.FromBoolean(keep);
                }
                Trap.trap(null != prn.SelectSingleNode("./def:LeftIndent", manager));
                Trap.trap(null != prn.SelectSingleNode("./def:RightIndent", manager));
                Trap.trap(null != prn.SelectSingleNode("./def:HangingIndent", manager));
                Trap.trap(null != prn.SelectSingleNode("./def:SpaceBefore", manager));
                Trap.trap(null != prn.SelectSingleNode("./def:SpaceAfter", manager));
                paragraph.Append(pProp);

                XmlNodeList tnodes = prn.SelectNodes("./def:TextRuns/def:TextRun", manager);
                if (tnodes == null)
                    continue;
                foreach (XmlNode trn in tnodes)
                {
                    Run onerun = new Run();
                    node = trn.SelectSingleNode("./def:Style", manager);
                    // Run properties are attached only when the Style element has children. A bare
                    // or missing Style leaves the run with Word's default formatting.
                    if (node != null && node.HasChildNodes)
                    {
                        RunProperties rProp = new RunProperties();
                        XmlNode sn = node.SelectSingleNode("./def:FontFamily", manager);
                        if (sn != null && !string.IsNullOrEmpty(sn.InnerText))
                        {
                            rProp.RunFonts = new DocOpen.RunFonts();
                            // The one family name is applied to all four font slots, so East
                            // Asian, complex-script and Latin text all use it.
                            rProp.RunFonts.EastAsia = rProp.RunFonts.ComplexScript = rProp.RunFonts.HighAnsi = rProp.RunFonts.Ascii = sn.InnerText;
                        }
                        sn = node.SelectSingleNode("./def:FontSize", manager);
                        if (sn != null && !string.IsNullOrEmpty(sn.InnerText))
                        {
                            rProp.FontSize = new DocOpen.FontSize();
                            rProp.FontSizeComplexScript = new DocOpen.FontSizeComplexScript();
                            // Word font sizes are in half-points, and twips divided by 10 equals
                            // half-points. If ToTwips returns 200 for a 10-point size, both size
                            // values become "20". Integer division drops any fraction.
                            rProp.FontSize.Val = rProp.FontSizeComplexScript.Val = Convert.ToString(RdlFile.ToTwips(sn.InnerText) / 10);
                        }
                        sn = node.SelectSingleNode("./def:FontWeight", manager);
                        if (sn != null && !string.IsNullOrEmpty(sn.InnerText))
                        {
                            string wgt = sn.InnerText.ToLower();
                            // Bold starts as explicitly false, so any FontWeight that is present
                            // but unrecognised still writes a non-bold setting.
                            rProp.Bold = new DocOpen.Bold() { Val = false };
                            switch (wgt)
                            {
                                case "extrabold":  // Docx does not have extrabold
                                case "bold":
                                    rProp.Bold.Val = true;
                                    break;
                                case "normal":
                                    rProp.Bold.Val = false;
                                    break;
                                default:
                                    Trap.trap();
                                    int n;
                                    if (int.TryParse(wgt, out n))
                                    {
                                        // Numeric weights of 500 and above count as bold. For
                                        // example, "600" turns bold on and "400" leaves it off.
                                        // Non-numeric unknown weights stay non-bold.
                                        if (n >= 500)
                                            rProp.Bold.Val = true;
                                    }
                                    else
                                        Trap.trap();
                                    break;
                            }
                        }
                        sn = node.SelectSingleNode("./def:Color", manager);
                        if (sn != null && !string.IsNullOrEmpty(sn.InnerText))
                        {
                            string clr = sn.InnerText;
                            Trap.trap(clr.StartsWith("#") && clr != "#000000");
                            // A leading '#' means the rest is parsed as hexadecimal, for example
                            // "#FF0000" gives 0xFF0000. Anything else is looked up as a named
                            // colour.
                            System.Drawing.Color color = clr.StartsWith("#") ? System.Drawing.Color.FromArgb(int.Parse(clr.Substring(1), NumberStyles.HexNumber)) : System.Drawing.Color.FromName(sn.InnerText);
                            rProp.Color = new DocOpen.Color();
                            // Masking with 0xffffff drops the alpha byte, and "x6" writes six
                            // lowercase hex digits. For example, 0xFF0000 becomes "ff0000", which
                            // matches Word's RRGGBB colour value.
                            rProp.Color.Val = (color.ToArgb() & 0xffffff).ToString("x6");
                        }

                        onerun.Append(rProp);
                    }
                    node = trn.SelectSingleNode("./def:Value", manager);
                    string v = node == null ? null : node.InnerText;
                    // A run with no value text is skipped entirely, together with any properties
                    // already built for it.
                    if (string.IsNullOrEmpty(v))
                        continue;
                    Trap.trap(node.Attributes["DataType"] != null);
                    Trap.trap(node.Attributes["EvaluationMode"] != null);
                    if (!v.StartsWith("="))
                        onerun.Append(new DocOpen.Text(v));
                    else
                    {
                        if (v.StartsWith("=Parameters!") && v.EndsWith(".Value"))
                        {
                            // Both 12, the length of "=Parameters!", and 6, the length of
                            // ".Value", are removed. For example, "=Parameters!Name.Value" (22
                            // characters) gives Substring(12, 4) = "Name".
                            v = v.Substring(12, v.Length - 18);
                            //only support html in the rdl
                            node = trn.SelectSingleNode("./def:MarkupType", manager);
                            string type = node == null ? null : node.InnerText;
                            Map map = new HashMap();
                            // The parameter name is wrapped as "${Name}". MarkupType HTML also
                            // marks the tag as a template, so the value is later treated as markup
                            // rather than plain text.
                            map.put("value", "${" + v + "}");
                            if (type == "HTML")
                                map.put("type", "TEMPLATE");
                            OutTag tag = new OutTag(map, true, true);
                            SdtRun contentRun = new SdtRun();
                            SdtProperties contentProperties = new SdtProperties();
                            SdtPlaceholder placeholder = new SdtPlaceholder()
                            {
                                DocPartReference = new DocOpen.DocPartReference() { Val = "DefaultPlaceholder_22675703" }
                            };
                            ShowingPlaceholder showingHolder = new ShowingPlaceholder();
                            string text = tag.toText();
                            SdtAlias contentAlias = new SdtAlias()
                            {
                                Val = text
                            };
                            // The tag text is stored as both the alias and the tag of the content
                            // control so it can be found again in the generated document. The
                            // placeholder run shows the tag's display form in the PlaceholderText
                            // style.
                            DocOpen.Tag contentTag = new DocOpen.Tag()
                            {
                                Val = text
                            };
                            contentProperties.Append(placeholder, showingHolder, contentAlias, contentTag);

                            SdtContentRun contentRunText = new SdtContentRun();
                            DocOpen.Run contentTextRun = new DocOpen.Run();
                            RunProperties contentRunProperties = new RunProperties();
                            RunStyle style = new RunStyle()
                            {
                                Val = "PlaceholderText"
                            };
                            contentRunProperties.Append(style);
                            DocOpen.Text txt = new DocOpen.Text(tag.toDisplay(OptionsServer.IntDisplaySelect));
                            contentTextRun.Append(contentRunProperties, txt);
                            contentRunText.Append(contentTextRun);
                            contentRun.Append(contentProperties, contentRunText);

                            onerun.Append(contentRun);
						}
                        else if (v.StartsWith("=Parameters!") && v.EndsWith(".Label"))
                        {
                            // ".Label" is also six characters, so the same arithmetic isolates the
                            // parameter name. An unknown name still appends the run, but with no
                            // text.
                            v = v.Substring(12, v.Length - 18);
                            UdtVariable var = rdlFile.GetParameter(v);
							if (var != null)
								onerun.Append(new DocOpen.Text(var.Variable.Description));
                        }
                        else
                        {
							// Any other expression is copied verbatim, including its leading '=',
							// because nothing evaluates it here.
							onerun.Append(new DocOpen.Text(v));
						}
                    }
                    paragraph.Append(onerun);
                }
                body.Append(paragraph);
            }
		}

		/// <summary>
		/// Releases the in-memory Word package owned by this item.
		/// </summary>
		public void Dispose()
		{
			Trap.trap();
			docxDoc.Dispose();
		}

		/// <summary>
		/// Gives callers the Word package built in the constructor. The setter replaces the
		/// reference that Dispose will later dispose.
		/// </summary>
		public override CombinedDocument OpenXmlDoc 
		{ 
			get { return docxDoc; }
			set { docxDoc = value; }
		}

		public override String[] Datasources { get { throw new NotImplementedException(); } }

		public override String[] Variables { get { throw new NotImplementedException(); } }


	}
}
