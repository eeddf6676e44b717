/*
 * Moves Office documents between two forms. One is the single flat-XML form, where each package
 * part is a pkg:part element holding either an embedded XML element in xmlData or base64 text in
 * binaryData. The other is a real zip package built through System.IO.Packaging. Reading the flat
 * form creates all ordinary parts first and only then replays the .rels parts as relationships,
 * because a relationship needs its source part to exist. Writing the flat form walks every package
 * part and emits it in the same two shapes. The render methods each copy the document's stream,
 * give the copy to a report engine with a tag style, run ProcessSetup then ProcessComplete, and
 * read the output back; Validate runs only in debug builds.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using ElraNo.net.obteren.arrow.data_objects;
using Kailua.net.obteren.utils;

using net.obteren.api.csharp;
using TAG_FORMAT = ElraNo.net.obteren.arrow.utils.OptionsServer.TAG_FORMAT;

namespace ElraNo.net.obteren.arrow.utils
{
    public class OpenXmlUtils
    {
        /// <summary>
        /// Assigned as the Title of every report engine before processing, so all five render paths
        /// (DOCX, XLSX, RTF, HTML, text) give the engine the same title value.
        /// </summary>
        private const string DRAG_DROP_MAGIC_STRING = "_AUTO_TAG_DRAG_DROP_";

        /// <summary>
        /// Convert the constol2007 and text tags to merge fields if such tags exist in this document.
        /// </summary>
        /// <returns>if tags were found and converted, returns the new CombinedDocument, otherwise returns new CombinedDocument(this, true).</returns>
        public static CombinedDocument ConvertTags(CombinedDocument srcDoc, OptionsServer.TAG_FORMAT tagFormat)
        {
            // Only DOCX and XLSX have tag converters; every other file type, PPTX included, comes
            // back as a new CombinedDocument wrapping the source with the flag set to true, which
            // is the fallback the summary describes.
            switch (srcDoc.FileType)
            {
                case CombinedDocument.FILE_TYPE.DOCX:
                    return DocxUtils.ConvertTags(srcDoc, tagFormat);
                case CombinedDocument.FILE_TYPE.XLSX:
                    return XlsxUtils.ConvertTags(srcDoc, tagFormat);
                default:
                    return new CombinedDocument(srcDoc, true);
            }
        }

        /// <summary>
        /// Convert Microsoft Word OpenXML file (usually found in a template with the file extension XML) into a proper OpenXML template.
        /// </summary>
        /// <param name="wordOpenXML"></param>
        /// <param name="fileType"></param>
        /// <param name="isEditable">if the file should be editable</param>
        /// <returns></returns>
        public static CombinedDocument ToOpenXml(string wordOpenXML, CombinedDocument.FILE_TYPE fileType, bool isEditable)
        {
            // Parsing throws on malformed XML before any package is created, so a bad string never
            // leaves a half-built document behind.
            XDocument doc = XDocument.Parse(wordOpenXML);
            return ToOpenXml(doc, fileType, isEditable);
        }

        /// <summary>
        /// Convert Microsoft Word OpenXML file (usually found in a template with the file extension XML) into a proper OpenXML template.
        /// </summary>
        /// <param name="wordOpenXML"></param>
        /// <param name="fileType"></param>
        /// <param name="isEditable">if the file should be editable</param>
        /// <returns></returns>
        public static CombinedDocument ToOpenXml(XmlDocument wordOpenXML, CombinedDocument.FILE_TYPE fileType, bool isEditable)
        {
            Trap.trap();
            // XmlNodeReader lets LINQ to XML load straight from the DOM tree without serialising
            // it to text first; the reader is disposed once the delegated conversion has returned.
            using (var reader = new XmlNodeReader(wordOpenXML))
            {
                return ToOpenXml(XDocument.Load(reader), fileType, isEditable);
            }
        }

		/// <summary>
		/// Convert Microsoft Word OpenXML file (usually found in a template with the file extension XML) into a proper OpenXML template.
		/// </summary>
		/// <param name="wordOpenXML"></param>
		/// <param name="fileType"></param>
		/// <param name="isEditable">if the file should be editable</param>
		/// <returns></returns>
		public static CombinedDocument ToOpenXml(XDocument wordOpenXML, CombinedDocument.FILE_TYPE fileType, bool isEditable)
        {
            // pkg is the flat-package namespace used for the part, name, contentType, xmlData and
            // binaryData items; relns is the namespace of Relationship elements inside .rels
            // parts.
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XNamespace relns = "http://schemas.openxmlformats.org/package/2006/relationships";
            Trap.trap(fileType == CombinedDocument.FILE_TYPE.PPTX);
            Trap.trap(fileType == CombinedDocument.FILE_TYPE.XLSX);
            // The working document supplies an empty package plus its backing stream and is
            // disposed when the block ends, so the returned document has to be built from it
            // before that point.
            using (CombinedDocument doc = new CombinedDocument(fileType))
            {
                Package package = (Package)typeof(OpenXmlPackage).GetProperty("Package").GetValue(doc.Package);
                // The first pass skips relationship parts: relationships are rebuilt through the
                // package API in the second pass instead of being written as raw parts.
                var parts = from p in wordOpenXML.Root.Elements()
                            where (string)p.Attribute(pkg + "contentType") != "application/vnd.openxmlformats-package.relationships+xml"
                            select p;
                foreach (var part in parts)
                {
                    string partName = (string)part.Attribute(pkg + "name");
                    string contentType = (string)part.Attribute(pkg + "contentType");
                    // The check is a case-sensitive suffix test, so types such as application/xml
                    // or ...main+xml are embedded as elements, while anything else, for example an
                    // image/png part, is decoded from base64.
                    if (contentType.EndsWith("xml"))
                    {
                        Uri u = new Uri(partName, UriKind.Relative);
                        PackagePart pp = package.CreatePart(u, contentType, CompressionOption.SuperFast);
                        using (Stream str = pp.GetStream(FileMode.Create))
                        using (XmlWriter xw = XmlWriter.Create(str))
                        {
                            // Only the first child element of xmlData is written out as the part's
                            // whole content; an xmlData with no child element makes First throw
                            // and stops the conversion.
                            part.Element(pkg + "xmlData").Elements().First().WriteTo(xw);
                        }
                    }
                    else
                    {
                        Uri u = new Uri(partName, UriKind.Relative);
                        PackagePart pp = package.CreatePart(u, contentType, CompressionOption.SuperFast);
                        using (Stream str = pp.GetStream(FileMode.Create))
                        using (BinaryWriter bw = new BinaryWriter(str))
                        {
                            // Flat files wrap base64 text over several lines, so CR and LF are
                            // filtered out before decoding; a part with no binaryData element
                            // yields null here, and the query over it then throws.
                            string base64 = (string)part.Element(pkg + "binaryData");
                            var base64Data = (
                                from c in base64
                                where c != '\r' && c != '\n'
                                select c).ToArray();
                            byte[] byteArray = Convert.FromBase64CharArray(base64Data, 0, base64Data.Length);
                            bw.Write(byteArray);
                        }
                    }
                }

                // make all the relationships after parts are made as the parts don't exist yet
                foreach (var part in wordOpenXML.Root.Elements())
                {
                    string partName = (string)part.Attribute(pkg + "name");
                    string contentType = (string)part.Attribute(pkg + "contentType");
                    if (contentType == "application/vnd.openxmlformats-package.relationships+xml")
                    {
                        // The package-level .rels holds relationships whose source is the package
                        // itself; each entry is recreated with its original Id, so r:id references
                        // inside the parts still resolve after the round trip.
                        if (partName == "/_rels/.rels")
                        {
                            foreach (var rel in part.Descendants(relns + "Relationship"))
                            {
                                string id = (string)rel.Attribute("Id");
                                string type = (string)rel.Attribute("Type");
                                string target = (string)rel.Attribute("Target");
                                string targetMode = (string)rel.Attribute("TargetMode");
                                // External targets such as hyperlinks are absolute URIs, while
                                // every other target is taken as a URI relative to its source.
                                if (targetMode == "External")
                                    package.CreateRelationship(new Uri(target, UriKind.Absolute), TargetMode.External, type, id);
                                else
                                    package.CreateRelationship(new Uri(target, UriKind.Relative), TargetMode.Internal, type, id);
                            }
                        }
                        else
                        {
                            // Example: for /word/_rels/document.xml.rels, folder is /word,
                            // relsFile is /document.xml.rels and sourceFile is /document.xml,
                            // giving the source part /word/document.xml; GetPart throws if the
                            // first pass did not create that part.
                            var folder = partName.Substring(0, partName.IndexOf("/_rels"));
                            var relsFile = partName.Substring(partName.LastIndexOf('/'));
                            var sourceFile = relsFile.Substring(0, relsFile.IndexOf(".rels"));
                            PackagePart pp = package.GetPart(new Uri(folder + sourceFile, UriKind.Relative));
                            foreach (var rel in part.Descendants(relns + "Relationship"))
                            {
                                string id = (string)rel.Attribute("Id");
                                string type = (string)rel.Attribute("Type");
                                string target = (string)rel.Attribute("Target");
                                string targetMode = (string)rel.Attribute("TargetMode");
                                if (targetMode == "External")
                                    pp.CreateRelationship(new Uri(target, UriKind.Absolute), TargetMode.External, type, id);
                                else
                                    pp.CreateRelationship(new Uri(target, UriKind.Relative), TargetMode.Internal, type, id);
                            }
                        }
                    }
                }

                // Closing the package writes all parts and relationships into doc.Stream;
                // rewinding the stream to zero lets the new CombinedDocument read it from the
                // start.
                doc.Package.Close();
                doc.Stream.Position = 0;
                // The result is built and validated while doc is still inside its using block,
                // before the working document is disposed.
                CombinedDocument ret = new CombinedDocument(doc, isEditable);
                ret.Validate();
                return ret;
            }
        }

        /// <summary>
        /// Convert proper OpenXML template into Microsoft Word OpenXML file (usually found in a template with the file extension XML).
        /// </summary>
        /// <param name="openXmlFile"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public static XDocument ToOpenXml(Stream openXmlFile, CombinedDocument.FILE_TYPE fileType)
        {
            // The package is disposed once the XDocument is built; GetContentsAsXml has copied
            // every part's content into the tree by then, so the result does not depend on the
            // package afterwards.
            using (var package = Package.Open(openXmlFile))
            {
                return ToOpenXml(package, fileType);
            }
        }

        /// <summary>
        /// Convert proper OpenXML template into Microsoft Word OpenXML file (usually found in a template with the file extension XML).
        /// </summary>
        /// <param name="package"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public static XDocument ToOpenXml(Package package, CombinedDocument.FILE_TYPE fileType)
        {
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            // The declaration is UTF-8 and standalone, matching the header that flat Office XML
            // files carry.
            XDeclaration xd = new XDeclaration("1.0", "UTF-8", "yes");
            XProcessingInstruction xpi;
            // The mso-application processing instruction names the Office program that opens the
            // flat file; an unknown file type throws before any part is read.
            switch (fileType)
            {
                case CombinedDocument.FILE_TYPE.DOCX:
                    xpi = new XProcessingInstruction("mso-application", "progid=\"Word.Document\"");
                    break;
                case CombinedDocument.FILE_TYPE.PPTX:
                    Trap.trap();
                    xpi = new XProcessingInstruction("mso-application", "progid=\"PowerPoint.Show\"");
                    break;
                case CombinedDocument.FILE_TYPE.XLSX:
                    xpi = new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                    break;
                default:
                    throw new ApplicationException("unknown filetype " + fileType);
            }
            // The part query runs while the root element is being constructed, so every part is
            // read while the package is still open; the xmlns:pkg attribute makes every element
            // use the pkg prefix.
            XDocument doc = new XDocument(xd, xpi,
                new XElement(pkg + "package",
                new XAttribute((XNamespace)XNamespace.Xmlns + "pkg", (String)pkg.ToString()),
                from part in package.GetParts() select GetContentsAsXml(part))
                );
            return doc;
        }
        /// <summary>
        /// Builds one pkg:part element, mirroring the two branches of the reading overload: XML
        /// parts are embedded as an element and all other parts become line-wrapped base64 text.
        /// </summary>
        private static XElement GetContentsAsXml(PackagePart part)
        {
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            // Relationship parts also have a content type ending in xml, so they are written as
            // xmlData, the form the reading overload looks for; XElement.Load keeps only the root
            // element and drops any XML declaration.
            if (part.ContentType.EndsWith("xml"))
            {
                using (Stream str = part.GetStream())
                using (StreamReader streamReader = new StreamReader(str))
                using (XmlReader xmlReader = XmlReader.Create(streamReader))
                {
                    return new XElement(pkg + "part",
                        new XAttribute(pkg + "name", part.Uri),
                        new XAttribute(pkg + "contentType", part.ContentType),
                        new XElement(pkg + "xmlData", XElement.Load(xmlReader)));
                }
            }
            else
            {

                // Base64 output is split into 76-character lines, each followed by
                // Environment.NewLine. Example: 200 characters give chunks 0, 1 and 2 of 76, 76
                // and 48 characters, so the text ends with a line break, which the reader strips
                // again.
                const int chunkSize = 76;
                using (Stream str = part.GetStream())
                using (BinaryReader binaryReader = new BinaryReader(str))
                {
                    // The stream length is cast to int and read in one call, which caps a binary
                    // part at int.MaxValue bytes.
                    int len = (int)binaryReader.BaseStream.Length;
                    byte[] byteArray = binaryReader.ReadBytes(len);
                    string base64String = Convert.ToBase64String(byteArray);
                    string base64String2 = base64String
                        .Select((c, i) => new { Character = c, Chunk = (i / chunkSize) })
                        .GroupBy(c => c.Chunk)
                        .Aggregate(new StringBuilder(), (s, i) => s.Append(i.Aggregate(new StringBuilder(), (seed, it) => seed.Append(it.Character), sb => sb.ToString())).Append(Environment.NewLine), s => s.ToString());
                    // Binary parts carry an extra compression attribute set to store; XML parts do
                    // not get it.
                    return new XElement(pkg + "part",
                        new XAttribute(pkg + "name", part.Uri),
                        new XAttribute(pkg + "contentType", part.ContentType),
                        new XAttribute(pkg + "compression", "store"),
                        new XElement(pkg + "binaryData", base64String2)
                        );
                }
            }
        }

        /// <summary>
        /// Convert the OpenXML based file to a Word 2007 docx format.
        /// </summary>
        /// <param name="openXmlFile">a stream to the OpenXML file to convert to Word 2007 DOCX format.</param>
        /// <param name="format">if the TEXT tags should be converted to controls or not.</param>
        /// <returns></returns>
        public static CombinedDocument ToDOCX(CombinedDocument openXmlFile, TAG_FORMAT format)
        {
            // The source is copied into a private memory stream that the report engine reads, so
            // the engine never reads the caller's stream directly.
            using (MemoryStream ms = new MemoryStream())
            {
                openXmlFile.Stream.WriteTo(ms);
                ms.Position = 0;
                using (ReportDocx report = new ReportDocx((System.IO.Stream)ms))
                {
                    report.Title = DRAG_DROP_MAGIC_STRING;
                    // Each tag format maps to the report tag style of the same name; a format with
                    // no case leaves TagStyle at the engine's default.
                    switch (format)
                    {
                        case TAG_FORMAT.CONTROL_2007:
                            report.TagStyle = Report.TAG_STYLE.CONTROL_2007;
                            break;
                        case TAG_FORMAT.FIELD_2007:
                            report.TagStyle = Report.TAG_STYLE.FIELD_2007;
                            break;
                        case TAG_FORMAT.FIELDS:
                            report.TagStyle = Report.TAG_STYLE.FIELDS;
                            break;
                        case TAG_FORMAT.TEXT:
                            report.TagStyle = Report.TAG_STYLE.TEXT;
                            break;
                    }
                    // ProcessSetup has to run before ProcessComplete; only after both does
                    // GetReport return the finished output.
                    report.ProcessSetup();
                    report.ProcessComplete();
                    // The result is copied into msOut before the using blocks end, so the returned
                    // document does not depend on anything the report or ms owns.
                    MemoryStream msRet = (MemoryStream)report.GetReport();
                    msRet.Position = 0;
                    MemoryStream msOut = new MemoryStream();
                    msRet.WriteTo(msOut);
                    msOut.Flush();
                    msOut.Position = 0;
                    return new CombinedDocument(CombinedDocument.FILE_TYPE.DOCX, msOut, false);
                }
            }
        }

        /// <summary>
        /// Convert the OpenXML based file to a Excel 2007 xlsx format.
        /// </summary>
        /// <param name="openXmlFile">a stream to the OpenXML file to convert to Excel 2007 XLSX format.</param>
        /// <param name="format">if the TEXT tags should be converted to controls or not.</param>
        /// <returns></returns>
        public static CombinedDocument ToXLSX(CombinedDocument openXmlFile, TAG_FORMAT format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                openXmlFile.Stream.WriteTo(ms);
                ms.Position = 0;
                using (ReportXlsx report = new ReportXlsx(ms))
                {
                    report.Title = DRAG_DROP_MAGIC_STRING;
                    // For spreadsheets, CONTROL_2007 is rendered exactly the same as FIELD_2007.
                    switch (format)
                    {
                        case TAG_FORMAT.FIELD_2007:
                        case TAG_FORMAT.CONTROL_2007:
                            report.TagStyle = Report.TAG_STYLE.FIELD_2007;
                            break;
                        case TAG_FORMAT.FIELDS:
                            report.TagStyle = Report.TAG_STYLE.FIELDS;
                            break;
                        case TAG_FORMAT.TEXT:
                            report.TagStyle = Report.TAG_STYLE.TEXT;
                            break;
                    }
                    report.ProcessSetup();
                    report.ProcessComplete();
                    MemoryStream msRet = (MemoryStream)report.GetReport();
                    msRet.Position = 0;
                    MemoryStream msOut = new MemoryStream();
                    msRet.WriteTo(msOut);
                    msOut.Flush();
                    msOut.Position = 0;
                    return new CombinedDocument(CombinedDocument.FILE_TYPE.XLSX, msOut, false);
                }
            }
        }

        /// <summary>
        /// Convert the OpenXML based file to a marked up RTF version.
        /// </summary>
        /// <param name="openXmlFile">a stream to the OpenXML file to convert to RTF format.</param>
        /// <param name="format">if the tags are in FIELDS or TEXT format.</param>
        /// <returns></returns>
        public static string ToRTF(CombinedDocument openXmlFile, TAG_FORMAT format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                openXmlFile.Stream.WriteTo(ms);
                ms.Position = 0;
                using (ReportRtf report = new ReportRtf(ms))
                {
                    report.Title = DRAG_DROP_MAGIC_STRING;
                    // TEXT keeps text tags; every other format, including CONTROL_2007 and
                    // FIELD_2007, is rendered as FIELDS.
                    report.TagStyle = (format == TAG_FORMAT.TEXT ? Report.TAG_STYLE.TEXT : Report.TAG_STYLE.FIELDS);
                    report.ProcessSetup();
                    report.ProcessComplete();
                    Stream strm = report.GetReport();
                    strm.Position = 0;
                    // StreamReader detects the encoding from a byte-order mark and otherwise reads
                    // UTF-8; disposing it also closes the report stream.
                    using (StreamReader reader = new StreamReader(strm))
                        return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Convert the OpenXML based file to a marked up HTML version with a CSS file.
        /// </summary>
        /// <param name="openXmlFile">a stream to the OpenXML file to convert to HTML format.</param>
        /// <param name="autotagMacro">if the tags are in FIELDS or TEXT format.</param>
        /// <returns></returns>
        public static string ToHTML(CombinedDocument openXmlFile, bool autotagMacro)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                openXmlFile.Stream.WriteTo(ms);
                ms.Position = 0;
                using (ReportHtml report = new ReportHtml(ms))
                {
                    report.Title = DRAG_DROP_MAGIC_STRING;
                    // autotagMacro true gives FIELDS tags and false gives TEXT tags.
                    report.TagStyle = (autotagMacro ? Report.TAG_STYLE.FIELDS : Report.TAG_STYLE.TEXT);
                    // INLINE places the styling inside the HTML string itself, so the single
                    // string returned carries the whole result.
                    report.CssType = ReportHtml.CSS.INLINE;

                    report.ProcessSetup();
                    report.ProcessComplete();
                    Stream strm = report.GetReport();
                    strm.Position = 0;
                    using (StreamReader reader = new StreamReader(strm))
                        return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Convert the OpenXML based file to a plain text format.
        /// </summary>
        /// <param name="openXmlFile">a stream to the OpenXML file to convert to text format.</param>
        /// <param name="autotagMacro">not used, the tags are always in TEXT format.</param>
        /// <returns></returns>
        public static string ToTXT(CombinedDocument openXmlFile, bool autotagMacro)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                openXmlFile.Stream.WriteTo(ms);
                ms.Position = 0;
                using (ReportText report = new ReportText(ms))
                {
                    report.Title = DRAG_DROP_MAGIC_STRING;
                    // autotagMacro is never read; plain text output always uses TEXT tags.
                    report.TagStyle = Report.TAG_STYLE.TEXT;

                    report.ProcessSetup();
                    report.ProcessComplete();
                    Stream strm = report.GetReport();
                    strm.Position = 0;
                    using (StreamReader reader = new StreamReader(strm))
                        return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Checks a package against the Office 2010 schemas with the Open XML SDK validator; in
        /// release builds it returns at once and does nothing.
        /// </summary>
        public static void Validate(OpenXmlPackage package)
        {
            if (!MiscUtils.IsDebug())
                return;

            // Any exception thrown during validation is caught and discarded, so calling this
            // never fails the caller.
            try
            {
                OpenXmlValidator validator = new OpenXmlValidator(FileFormatVersions.Office2010);
                bool first = true;
                var errors = validator.Validate(package).ToArray();
                foreach (var ee in errors)
                {
                    // All four null checks must pass before the comparison, because a validation
                    // error may come with no part, no URI or no path.
                    if (ee.Part != null && ee.Part.Uri != null && ee.Path != null &&
                        ee.Part.Uri.OriginalString == "/word/settings.xml" &&
                        ee.Path.XPath == "/w:settings[1]")
                    {
                        // there is an exception to the documentProtection node in word settings (which does exist)
                        // so don't count it as an error
                        continue;
                    }
                    string s = string.Format("Path: {0}\nPart: {1}\nDesc: {2}", ee.Path == null ? "null" : ee.Path.XPath,
                        ee.Part == null ? "null" : (object)ee.Part.Uri, ee.Description);
                    if (first)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
