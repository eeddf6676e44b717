// Stand-in for the reporting engine's renderer: each tag's value from its data source put in place of the tag, no layout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using net.obteren.datasource;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.api.csharp;

namespace net.obteren.api.csharp
{
    public abstract partial class Report
    {
        // a tag as text in an XML part (escaped) or in a plain file
        private static readonly Regex xmlTagRegex = new Regex(@"&lt;\s*/?\s*wr:.*?&gt;", RegexOptions.Singleline);
        private static readonly Regex plainTagRegex = new Regex(@"<\s*/?\s*wr:[^>]*>", RegexOptions.Singleline);
        // start tag type to end tag type
        private static readonly Dictionary<int, int> blockEnds = new Dictionary<int, int> { { 6, 2 }, { 8, 3 }, { 10, 4 }, { 21, 22 }, { 24, 25 } };

        /// <summary>The XML parts (or the one text, key "") of the template as the tags are applied.</summary>
        private Dictionary<string, string> content;
        private bool defaultUsed;

        /// <summary>The import tags' selects evaluated, when TrackImports is set.</summary>
        public List<string> Imports { get; } = new List<string>();

        private bool IsPackage => templateData.Length > 1 && templateData[0] == 'P' && templateData[1] == 'K';

        private Dictionary<string, string> Content
        {
            get
            {
                if (content != null)
                    return content;
                content = new Dictionary<string, string>();
                if (!IsPackage)
                    content[""] = Encoding.UTF8.GetString(templateData);
                else
                    using (Package package = Package.Open(new MemoryStream(templateData), FileMode.Open, FileAccess.Read))
                        foreach (PackagePart part in package.GetParts().Where(p => p.ContentType.EndsWith("xml")))
                            using (StreamReader reader = new StreamReader(part.GetStream()))
                                content[part.Uri.OriginalString] = reader.ReadToEnd();
                return content;
            }
        }

        private class Token
        {
            public string Text;
            public BaseTag Tag;
            public int Match = -1, Else = -1;
            public List<int> Cases = new List<int>();
        }

        /// <summary>Each part split into text and tags, with each block tag matched to its else and end.</summary>
        private List<Token> Tokenize(string text, bool xml)
        {
            List<Token> tokens = new List<Token>();
            int pos = 0;
            Stack<int> open = new Stack<int>();
            foreach (Match m in (xml ? xmlTagRegex : plainTagRegex).Matches(text))
            {
                BaseTag tag = BaseTag.factory(xml ? System.Net.WebUtility.HtmlDecode(m.Value) : m.Value, 0, true);
                if (tag == null)
                    continue;
                tokens.Add(new Token { Text = text.Substring(pos, m.Index - pos) });
                pos = m.Index + m.Length;
                Token token = new Token { Text = m.Value, Tag = tag };
                int type = tag.getXmlType();
                if ((type == 1 || type == 23) && open.Count > 0)
                {
                    // an else or case belongs to the data source of its if or switch
                    token.Match = open.Peek();
                    if (type == 1)
                        tokens[open.Peek()].Else = tokens.Count;
                    else
                        tokens[open.Peek()].Cases.Add(tokens.Count);
                }
                else if (blockEnds.ContainsValue(type) && open.Count > 0 && blockEnds[tokens[open.Peek()].Tag.getXmlType()] == type)
                {
                    token.Match = open.Peek();
                    tokens[open.Pop()].Match = tokens.Count;
                }
                if (blockEnds.ContainsKey(type))
                    open.Push(tokens.Count);
                tokens.Add(token);
            }
            tokens.Add(new Token { Text = text.Substring(pos) });
            return tokens;
        }

        /// <summary>Apply one data source: its tags (and the tags with no data source, for the first one applied) are evaluated.</summary>
        private void Apply(IReportDataSource source, string name)
        {
            bool isDefault = !defaultUsed;
            defaultUsed = true;
            DataSourceNode root = source.Datasource.getRootNode();
            foreach (string key in Content.Keys.ToList())
            {
                List<Token> tokens = Tokenize(content[key], key.Length > 0);
                StringBuilder sb = new StringBuilder();
                Render(tokens, 0, tokens.Count, new List<DataSourceNode> { root }, name ?? "", isDefault, key.Length > 0, sb);
                content[key] = sb.ToString();
            }
        }

        private static bool Owns(BaseTag tag, string name, bool isDefault)
        {
            string ds = tag.getDatasource();
            return string.IsNullOrEmpty(ds) ? isDefault : ds == name;
        }

        private void Render(List<Token> tokens, int from, int to, List<DataSourceNode> stack, string name, bool isDefault, bool xml, StringBuilder sb)
        {
            for (int i = from; i < to; i++)
            {
                Token token = tokens[i];
                if (token.Tag == null)
                {
                    sb.Append(token.Text);
                    continue;
                }
                BaseTag tag = token.Tag;
                int type = tag.getXmlType();
                bool owned = Owns(token.Match >= 0 && !blockEnds.ContainsKey(type) ? tokens[token.Match].Tag : tag, name, isDefault);
                if (!owned)
                {
                    sb.Append(token.Text);
                    continue;
                }
                DataSourceNode node = stack[stack.Count - 1];
                DataSourceNode[] nodes = stack.ToArray();
                int end = token.Match < 0 ? i : token.Match;
                switch (type)
                {
                    case 12:
                        sb.Append(Text(node.getOut((OutTag)tag, nodes, null, null), xml));
                        break;
                    case 9:
                        object import = node.getImport((ImportTag)tag, nodes, null, null);
                        if (TrackImports)
                            Imports.Add(Convert.ToString(import, CultureInfo.InvariantCulture));
                        break;
                    case 14:
                        node.addSet((SetTag)tag, nodes, null);
                        break;
                    case 11:
                        node.addQuery((QueryTag)tag, nodes);
                        break;
                    case 6:
                        DataSourceIterator rows = node.iterator(tag, nodes);
                        while (rows.hasNext())
                        {
                            stack.Add((DataSourceNode)rows.next());
                            Render(tokens, i + 1, end, stack, name, isDefault, xml, sb);
                            stack.RemoveAt(stack.Count - 1);
                        }
                        rows.close();
                        i = end;
                        break;
                    case 8:
                        bool yes = node.isIf((IfTag)tag, nodes, null);
                        if (yes)
                            Render(tokens, i + 1, token.Else < 0 ? end : token.Else, stack, name, isDefault, xml, sb);
                        else if (token.Else >= 0)
                            Render(tokens, token.Else + 1, end, stack, name, isDefault, xml, sb);
                        i = end;
                        break;
                    case 21:
                        node.addSwitch((SwitchTag)tag, nodes);
                        if (token.Match < 0)
                            break;
                        // the text up to the first case, then the case whose value is the switch's (else the one with no value) up to the next case
                        bool found;
                        string value = Text(DataSourceNode.resolveVariable(tag.getAttribute("var") ?? "switch", null, nodes, out found), false);
                        int pick = token.Cases.FindIndex(c => tokens[c].Tag.getAttribute("value") == value);
                        if (pick < 0)
                            pick = token.Cases.FindIndex(c => !tokens[c].Tag.containsAttribute("value"));
                        Render(tokens, i + 1, token.Cases.Count > 0 ? token.Cases[0] : end, stack, name, isDefault, xml, sb);
                        if (pick >= 0)
                            Render(tokens, token.Cases[pick] + 1, pick + 1 < token.Cases.Count ? token.Cases[pick + 1] : end, stack, name, isDefault, xml, sb);
                        node.endSwitch((EndSwitchTag)tokens[end].Tag, nodes);
                        i = end;
                        break;
                    case 22:
                        node.endSwitch((EndSwitchTag)tag, nodes);
                        break;
                    // link, drillDown, their ends, case, chart: nothing in place of the tag
                }
            }
        }

        private static string Text(object value, bool xml)
        {
            string text = value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
            return xml ? SecurityElement.Escape(text) : text;
        }

        /// <summary>Normalize the selects of the tags of these data sources (white space runs to one space).</summary>
        private void Clean(CleanDatasource[] datasources)
        {
            foreach (string key in Content.Keys.ToList())
                content[key] = (key.Length > 0 ? xmlTagRegex : plainTagRegex).Replace(content[key], m =>
                {
                    BaseTag tag = BaseTag.factory(key.Length > 0 ? System.Net.WebUtility.HtmlDecode(m.Value) : m.Value, 0, true);
                    if (tag == null || !datasources.Any(ds => ds.Name == (tag.getDatasource() ?? "")) || !tag.containsAttribute("select"))
                        return m.Value;
                    tag.setAttribute("select", Regex.Replace(tag.getAttribute("select"), @"\s+", " ").Trim());
                    return key.Length > 0 ? SecurityElement.Escape(tag.toText()) : tag.toText();
                });
        }

        /// <summary>Point the import tags at the new pods.</summary>
        private void Update(List<PodUpdate> updates)
        {
            foreach (string key in Content.Keys.ToList())
                content[key] = (key.Length > 0 ? xmlTagRegex : plainTagRegex).Replace(content[key], m =>
                {
                    BaseTag tag = BaseTag.factory(key.Length > 0 ? System.Net.WebUtility.HtmlDecode(m.Value) : m.Value, 0, true);
                    PodUpdate update = tag is ImportTag ? updates.FirstOrDefault(u => u.OldSelect == tag.getNode()) : null;
                    if (update == null)
                        return m.Value;
                    tag.setNode(update.NewSelect);
                    return key.Length > 0 ? SecurityElement.Escape(tag.toText()) : tag.toText();
                });
        }

        /// <summary>The designer's metadata saved in a template: the document variables WR_DATA0, WR_DATA1... of a
        /// Word file in order, else the custom document property WR_DATA; null if none.</summary>
        private static string DesignerData(byte[] data)
        {
            if (data.Length < 2 || data[0] != 'P' || data[1] != 'K')
                return null;
            using (Package package = System.IO.Packaging.Package.Open(new MemoryStream(data), FileMode.Open, FileAccess.Read))
                foreach (PackagePart part in package.GetParts().Where(p => p.Uri.OriginalString.EndsWith("/settings.xml") || p.Uri.OriginalString.EndsWith("/custom.xml")))
                {
                    XmlDocument doc = new XmlDocument { XmlResolver = null };
                    using (Stream strm = part.GetStream())
                        doc.Load(strm);
                    List<string> chunks = doc.GetElementsByTagName("*").OfType<XmlElement>()
                        .Where(e => e.LocalName == "docVar" && e.GetAttribute("name", e.NamespaceURI).StartsWith("WR_DATA"))
                        .OrderBy(e => int.Parse("0" + e.GetAttribute("name", e.NamespaceURI).Substring(7)))
                        .Select(e => e.GetAttribute("val", e.NamespaceURI)).ToList();
                    chunks.AddRange(doc.GetElementsByTagName("*").OfType<XmlElement>()
                        .Where(e => e.LocalName == "property" && e.GetAttribute("name") == "WR_DATA").Select(e => e.InnerText));
                    if (chunks.Count > 0)
                        return string.Concat(chunks);
                }
            return null;
        }

        /// <summary>The package with the parts as the tags were applied.</summary>
        private byte[] Packed()
        {
            if (!IsPackage)
                return Encoding.UTF8.GetBytes(Content[""]);
            MemoryStream ms = new MemoryStream();
            ms.Write(templateData, 0, templateData.Length);
            using (Package package = System.IO.Packaging.Package.Open(ms, FileMode.Open, FileAccess.ReadWrite))
                foreach (KeyValuePair<string, string> pair in Content)
                    using (Stream strm = package.GetPart(new Uri(pair.Key, UriKind.Relative)).GetStream(FileMode.Create))
                    using (StreamWriter writer = new StreamWriter(strm, new UTF8Encoding(false)))
                        writer.Write(pair.Value);
            return ms.ToArray();
        }

        /// <summary>The lines of the report: each paragraph of the main part (or every part) of a package, else the text.</summary>
        protected List<string> Lines()
        {
            if (!IsPackage)
                return Content[""].Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Content.OrderBy(p => p.Key.Contains("/document.xml") || p.Key.Contains("/slides/") || p.Key.Contains("sharedStrings") ? 0 : 1))
            {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(pair.Value);
                foreach (XmlElement para in doc.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "p" || e.LocalName == "si"))
                    lines.Add(string.Concat(para.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "t").Select(e => e.InnerText)));
                if (lines.Count > 0)
                    break;
            }
            return lines;
        }

        /// <summary>The images of a package template: file name and data.</summary>
        protected List<KeyValuePair<string, byte[]>> Images()
        {
            List<KeyValuePair<string, byte[]>> images = new List<KeyValuePair<string, byte[]>>();
            if (IsPackage)
                using (Package package = System.IO.Packaging.Package.Open(new MemoryStream(templateData), FileMode.Open, FileAccess.Read))
                    foreach (PackagePart part in package.GetParts().Where(p => p.ContentType.StartsWith("image/")))
                        using (Stream strm = part.GetStream())
                        using (MemoryStream ms = new MemoryStream())
                        {
                            strm.CopyTo(ms);
                            images.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(part.Uri.OriginalString), ms.ToArray()));
                        }
            return images;
        }

        /// <summary>The report in the output's own form.</summary>
        protected virtual byte[] Render()
        {
            return Packed();
        }
    }

    public partial class ReportText
    {
        protected override byte[] Render() => Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, Lines()));
    }

    public partial class ReportHtml
    {
        /// <summary>The lines as paragraphs, then the template's images: written to the image disk path when one is
        /// set, and kept in Bitmaps.</summary>
        protected override byte[] Render()
        {
            Bitmaps = Images().Select(img => new HtmlBitmap((ImageFilenamePrefix ?? "") + img.Key, img.Value)).ToArray();
            if (!string.IsNullOrEmpty(ImageDiskPath))
                foreach (HtmlBitmap bmp in Bitmaps)
                    File.WriteAllBytes(Path.Combine(ImageDiskPath, bmp.Filename), bmp.Filedata);
            string src = string.IsNullOrEmpty(ImageHtmlPath) ? "" : ImageHtmlPath.TrimEnd('/') + "/";
            return Encoding.UTF8.GetBytes("<html><head><title>" + SecurityElement.Escape(Title ?? Description ?? "") + "</title></head><body>\n"
                + string.Concat(Lines().Select(l => "<p>" + SecurityElement.Escape(l) + "</p>\n"))
                + string.Concat(Bitmaps.Select(b => "<img src=\"" + SecurityElement.Escape(src + b.Filename) + "\"/>\n")) + "</body></html>\n");
        }
    }

    public partial class ReportRtf
    {
        protected override byte[] Render() => Encoding.ASCII.GetBytes(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Calibri;}}" + "\n"
            + string.Concat(Lines().Select(l => string.Concat(l.Select(c => c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString())) + "\\par\n")) + "}");
    }

    public partial class ReportPdf
    {
        /// <summary>A PDF of one page per 50 lines, in Helvetica.</summary>
        protected override byte[] Render()
        {
            List<string> lines = Lines();
            List<List<string>> pages = Enumerable.Range(0, Math.Max(1, (lines.Count + 49) / 50)).Select(p => lines.Skip(p * 50).Take(50).ToList()).ToList();
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            List<string> kids = new List<string>();
            foreach (List<string> page in pages)
            {
                string stream = "BT /F1 11 Tf 50 800 Td 14 TL\n" + string.Concat(page.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n")) + "ET";
                objects.Add("<< /Length " + Encoding.GetEncoding(1252).GetByteCount(stream) + " >>\nstream\n" + stream + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count) + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            Encoding ansi = Encoding.GetEncoding(1252);
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(ansi.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = ansi.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return ansi.GetBytes(pdf.ToString());
        }
    }

    public partial class ReportPrinter
    {
        /// <summary>The report is printed on the named printer (or the default one): its lines, one page.</summary>
        protected override byte[] Render()
        {
            List<string> lines = Lines();
            List<string> installed = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            if (installed.Count == 0 || (!string.IsNullOrEmpty(PrinterName) && !installed.Contains(PrinterName)))
                throw new System.Drawing.Printing.InvalidPrinterException(new System.Drawing.Printing.PrinterSettings());
            using (System.Drawing.Printing.PrintDocument doc = new System.Drawing.Printing.PrintDocument())
            {
                if (!string.IsNullOrEmpty(PrinterName))
                    doc.PrinterSettings.PrinterName = PrinterName;
                doc.DocumentName = Description ?? "";
                doc.PrintPage += (sender, e) =>
                {
                    using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 11))
                        e.Graphics.DrawString(string.Join("\n", lines), font, System.Drawing.Brushes.Black, e.MarginBounds);
                };
                doc.Print();
            }
            return new byte[0];
        }
    }
}
