using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.data_objects;
using net.obteren.datasource;
using net.obteren.document;
using net.obteren.tags;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// Misc utilities for processing DOCX documents (especially involving OpenXml format.) Also see OpenXmlUtils.cs
	/// </summary>
	public static class DocxUtils
	{
		/// <summary>
		/// Options for cleaning up word docs with CleanUp.
		/// </summary>
		[Flags]
		public enum CleanOptions
		{
			/// <summary>
			/// merge deleted/new info
			/// </summary>
			CHANGES=1,
			/// <summary>
			/// remove unused fonts
			/// </summary>
			FONTS=2,
			/// <summary>
			/// remove latent styles.
			/// </summary>
			LATENT_STYLES=4, 
			/// <summary>
			/// remove unknown RSIDs
			/// </summary>
			RSIDS=8,
			/// <summary>
			/// remove unused styles
			/// </summary>
			STYLES=16,	// remove unused styles
			/// <summary>
			/// remove product specific info as much as possible
			/// </summary>
			WINDWARD=32,   
			/// <summary>
			/// do all - non-delta doc
			/// </summary>
			ALL=63,
		};

		/// <summary>
		/// Cleanup (seriously rearrange pieces) a docx.
		/// </summary>
		/// <param name="docxFile">Word document to clean.</param>
		/// <param name="options">Various clean ups to perform.</param>
		public static void CleanUp(Stream docxFile, CleanOptions options)
		{
			using (var wpDoc = WordprocessingDocument.Open(docxFile, true))
				CleanUp(wpDoc, options);
		}

		/// <summary>
		/// Cleanup (seriously rearrange pieces) a docx or docm.
		/// </summary>
		/// <param name="wpDoc">Word document to clean.</param>
		/// <param name="options">Various clean ups to perform.</param>
		public static void CleanUp(WordprocessingDocument wpDoc, CleanOptions options)
		{
			const string w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
			MainDocumentPart main = wpDoc.MainDocumentPart;
			Styles styles = main.StyleDefinitionsPart == null ? null : main.StyleDefinitionsPart.Styles;
			Settings settings = main.DocumentSettingsPart == null ? null : main.DocumentSettingsPart.Settings;
			// the parts holding text (where styles are used), then those that also name fonts, RSIDs and changes
			var content = new List<OpenXmlElement> { main.Document };
			content.AddRange(main.HeaderParts.Select(p => (OpenXmlElement)p.Header).Concat(main.FooterParts.Select(p => p.Footer)));
			if (main.FootnotesPart != null) content.Add(main.FootnotesPart.Footnotes);
			if (main.EndnotesPart != null) content.Add(main.EndnotesPart.Endnotes);
			if (main.NumberingDefinitionsPart != null) content.Add(main.NumberingDefinitionsPart.Numbering);
			var all = styles == null ? content : content.Concat(new[] { styles }).ToList();
			Func<OpenXmlElement, string> val = e => e.GetAttribute("val", w).Value;

			if ((options & CleanOptions.CHANGES) != 0)
			{
				// accept them: inserted (moved to) content stays, deleted (moved from) content goes, the records of the changes go
				var changes = new HashSet<string> { "ins", "del", "moveTo", "moveFrom", "rPrChange", "pPrChange", "sectPrChange", "tblPrChange", "trPrChange", "tcPrChange",
					"tblGridChange", "tblPrExChange", "numberingChange", "moveFromRangeStart", "moveFromRangeEnd", "moveToRangeStart", "moveToRangeEnd", "cellIns", "cellDel" };
				foreach (OpenXmlElement change in all.SelectMany(r => r.Descendants()).Where(e => e.NamespaceUri == w && changes.Contains(e.LocalName)).ToList())
				{
					bool mark = change.Parent is RunProperties || change.Parent is ParagraphMarkRunProperties || change.Parent is TableRowProperties;
					if (!mark && (change.LocalName == "ins" || change.LocalName == "moveTo"))
						foreach (OpenXmlElement child in change.ChildElements.ToList())
							change.InsertBeforeSelf(change.RemoveChild(child));
					if (change.LocalName == "del" && change.Parent is TableRowProperties)
						change.Parent.Parent.Remove();
					else
						change.Remove();
				}
				if (settings != null && settings.GetFirstChild<TrackRevisions>() != null)
					settings.GetFirstChild<TrackRevisions>().Remove();
			}

			if ((options & CleanOptions.STYLES) != 0 && styles != null)
			{
				// used: the defaults, those the text names, and those they are based on, followed by or linked to
				var byId = styles.Elements<Style>().Where(st => st.StyleId != null).GroupBy(st => st.StyleId.Value).ToDictionary(g => g.Key, g => g.First());
				var refs = new HashSet<string> { "pStyle", "rStyle", "tblStyle", "numStyleLink", "styleLink" };
				var todo = new Stack<string>(content.SelectMany(r => r.Descendants()).Where(e => e.NamespaceUri == w && refs.Contains(e.LocalName)).Select(val)
					.Concat(byId.Values.Where(st => st.Default != null && st.Default.Value).Select(st => st.StyleId.Value)));
				var used = new HashSet<string>();
				Style style;
				while (todo.Count > 0)
				{
					string id = todo.Pop();
					if (id != null && used.Add(id) && byId.TryGetValue(id, out style))
						foreach (OpenXmlElement link in new OpenXmlElement[] { style.BasedOn, style.NextParagraphStyle, style.LinkedStyle }.Where(l => l != null))
							todo.Push(val(link));
				}
				foreach (Style unused in byId.Values.Where(st => !used.Contains(st.StyleId.Value)))
					unused.Remove();
			}

			if ((options & CleanOptions.LATENT_STYLES) != 0)
				foreach (Styles st in new[] { styles, main.StylesWithEffectsPart == null ? null : main.StylesWithEffectsPart.Styles })
					if (st != null && st.LatentStyles != null)
						st.LatentStyles.Remove();

			if ((options & CleanOptions.FONTS) != 0 && main.FontTablePart != null && main.FontTablePart.Fonts != null)
			{
				// used: those the runs, styles and numbering name, and the theme's
				var fonts = new HashSet<string>(all.SelectMany(r => r.Descendants<RunFonts>())
					.SelectMany(f => new StringValue[] { f.Ascii, f.HighAnsi, f.EastAsia, f.ComplexScript }).Concat(all.SelectMany(r => r.Descendants<SymbolChar>()).Select(s => s.Font)).Where(v => v != null && v.HasValue).Select(v => v.Value));
				if (main.ThemePart != null)
					fonts.UnionWith(main.ThemePart.Theme.Descendants().SelectMany(e => e.GetAttributes()).Where(a => a.LocalName == "typeface").Select(a => a.Value));
				foreach (Font font in main.FontTablePart.Fonts.Elements<Font>().Where(f => f.Name == null || !fonts.Contains(f.Name.Value)).ToList())
					font.Remove();
			}

			if ((options & CleanOptions.RSIDS) != 0)
			{
				// known: those the settings list
				var known = new HashSet<string>(settings == null ? new string[0] : settings.Descendants().Where(e => e.LocalName == "rsid" || e.LocalName == "rsidRoot").Select(val));
				foreach (OpenXmlElement elem in all.SelectMany(r => r.Descendants()))
					foreach (OpenXmlAttribute attr in elem.GetAttributes().Where(a => a.NamespaceUri == w && a.LocalName.StartsWith("rsid") && !known.Contains(a.Value)))
						elem.RemoveAttribute(attr.LocalName, attr.NamespaceUri);
			}

			if ((options & (CleanOptions)32) != 0 && settings != null)		// product-specific info
			{
				// the designer's own document variables; the tag table (WR_TAGS*) stays as the tags need it
				foreach (DocumentVariable var in settings.Descendants<DocumentVariable>().Where(v => v.Name != null && v.Name.Value.StartsWith("WR_") && !v.Name.Value.StartsWith("WR_TAGS")).ToList())
					var.Remove();
				foreach (DocumentVariables vars in settings.Elements<DocumentVariables>().Where(v => !v.HasChildren).ToList())
					vars.Remove();
			}
		}


		private static readonly UTF8Encoding utf = new UTF8Encoding();

		private static readonly Random rand = new Random();

		/// <summary>
		/// Add commonly used fonts to the docx.
		/// </summary>
		/// <remarks>
		/// Other apps get confused as to which fonts are available, this will add the common fonts.
		/// Should be called after all modifications to other parts of the docx are made.
		/// Note that it looks in the string fields of the FontTable - if any runs use direct
		/// ascii fonts, that should be added.
		/// </remarks>
		/// <param name="document">Word document to clean.</param>
		public static void AddFonts(WordprocessingDocument document)
		{
			var fontTable = document.MainDocumentPart.FontTablePart ?? document.MainDocumentPart.AddNewPart<FontTablePart>();
			if (fontTable.Fonts == null)
				fontTable.Fonts = new Fonts();

			AddDefaultFont(fontTable, "Calibri", "020F0502020204030204", FontFamilyValues.Swiss, FontPitchValues.Variable, "A00002EF", "4000207B", "00000000", "00000000", "0000009F", "00000000");
			AddDefaultFont(fontTable, "Times New Roman", "02020603050405020304", FontFamilyValues.Roman, FontPitchValues.Variable, "20002A87", "80000000", "00000008", "00000000", "000001FF", "00000000");
			AddDefaultFont(fontTable, "Tahoma", "020B0604030504040204", FontFamilyValues.Swiss, FontPitchValues.Variable, "61002A87", "80000000", "00000008", "00000000", "000101FF", "00000000");
			AddDefaultFont(fontTable, "Arial", "020B0604020202020204", FontFamilyValues.Swiss, FontPitchValues.Variable, "20002A87", "80000000", "00000008", "00000000", "000001FF", "00000000");
			AddDefaultFont(fontTable, "Courier New", "02070309020205020404", FontFamilyValues.Modern, FontPitchValues.Fixed, "20002A87", "80000000", "00000008", "00000000", "000001FF", "00000000");
			AddDefaultFont(fontTable, "Cambria", "02040503050406030204", FontFamilyValues.Roman, FontPitchValues.Variable, "A00002EF", "4000004B", "00000000", "00000000", "0000009F", "00000000");

			foreach (RunFonts runFonts in document.MainDocumentPart.Document.Descendants<RunFonts>())
			{
				Trap.trap();
				AddFont(fontTable, runFonts.Ascii?.Value);
				AddFont(fontTable, runFonts.HighAnsi?.Value);
				AddFont(fontTable, runFonts.ComplexScript?.Value);
				AddFont(fontTable, runFonts.EastAsia?.Value);
			}
		}

		static private void AddFont(FontTablePart fontTable, string fontName)
		{
			if (fontName == null)
				return;		// that attribute is not set
			if (fontTable.Fonts.Elements<Font>().Any(fontOn=>fontOn.Name == fontName))
				return;		// found it - no need to add
			var font = new Font {Name = fontName};
			var fontCharSet = new FontCharSet {Val = "CC"};
			font.Append(fontCharSet);
			fontTable.Fonts.Append(font);
		}

		static private void AddDefaultFont(FontTablePart fontTable, string name, string panose, FontFamilyValues family, 
			FontPitchValues pitch, string sig1, string sig2, string sig3, string sig4, string sig5, string sig6)
		{
			if (fontTable.Fonts.Elements<Font>().Any(fontOn => fontOn.Name == name))
				return;		// already there - do not replace anything already there
			var font = new Font {Name = name};
			var panose1Number = new Panose1Number {Val = panose};
			var fontCharSet = new FontCharSet {Val = "CC"};
			var fontFamily = new FontFamily {Val = family};
			var doofusPitch = new Pitch {Val = pitch};
			var fontSignature = new FontSignature
			                    	{
			                    		UnicodeSignature0 = sig1,
			                    		UnicodeSignature1 = sig2,
			                    		UnicodeSignature2 = sig3,
			                    		UnicodeSignature3 = sig4,
			                    		CodePageSignature0 = sig5,
			                    		CodePageSignature1 = sig6,
			                    	};
			font.Append(panose1Number);
			font.Append(fontCharSet);
			font.Append(fontFamily);
			font.Append(doofusPitch);
			font.Append(fontSignature);

			fontTable.Fonts.Append(font);
		}

		/// <summary>
		/// Add a DataSourceTags.GetTagTable() table to the settings part of the document.
		/// </summary>
		/// <param name="docxFilename">name of docx</param>
		/// <param name="tagTable">the nice uue tag table in .net</param>
		public static void AddTagTable(string docxFilename, Dictionary<string, string> tagTable)
		{
			using (var wdDoc = WordprocessingDocument.Open(docxFilename, true))
			{
				var destTags = GetTagTable(wdDoc);
				var changed = false;
				foreach (SdtProperties sdtOn in wdDoc.MainDocumentPart.Document.Body.Descendants<SdtProperties>().Where(sdt => sdt.Descendants<Tag>().Any()))
				{
					Tag tag = sdtOn.Descendants<Tag>().First();
					string id = tag.Val.Value;
					if (string.IsNullOrEmpty(id) || !tagTable.ContainsKey(id))
						continue;			// not in our dictionary
					string val = tagTable[id].Trim();
					if (!val.StartsWith("<wr:") && !val.StartsWith("</wr:") || !val.EndsWith(">"))
						continue;			// not a tag
					string guid = Guid.NewGuid().ToString();
					tag.Val.Value = guid;
					destTags[guid] = val;
					changed = true;
				}
				if (!changed)
					return;
				UpdateWrTags(wdDoc, destTags);
				OpenXmlUtils.Validate(wdDoc);
			}
		}


		/// <summary>
		/// The maximum size of each chunk of the tag table stored in the document variables.
		/// </summary>
		public const int VAR_BLK_SIZE = 64000;


		/// <summary>
		/// Given the uue xml, put the tags into a Dictionary where the key is the tag id and the value is the tag itself.
		/// </summary>
		/// <param name="uueXml">From doc's DocumentSettingsPart.DocumentSettings all WR_TAGS Descendants.</param>
		/// <returns>Dictionary&lt;string, string&gt; of tag ids to tags.</returns>
		/// <remarks>You can insert this into a docx and use ConvertTags to convert in</remarks>
		public static Dictionary<string, string> GetTagTable(string uueXml)
		{
			if (string.IsNullOrEmpty(uueXml))
				return new Dictionary<string, string>();
			int offset = uueXml.IndexOf('>');
			int offset2 = uueXml.IndexOf(':');
			if (uueXml[0] != '<' || offset == -1 || offset > 18 || offset2 == -1 || offset2 > offset)
				throw new ApplicationException("unknown data format");
			int sizeUncompressed = Convert.ToInt32(uueXml.Substring(offset2+1, offset - offset2- 1));
			if (sizeUncompressed < 0)
				throw new ApplicationException("unknown data format");
			byte[] data = Convert.FromBase64String(uueXml.Substring(offset + 1));
			Inflater inflater = new Inflater();
			inflater.SetInput(data);
			// grow the output as data is actually inflated, never past the size stated in the header
			var output = new MemoryStream();
			byte[] buffer = new byte[Math.Min(sizeUncompressed, 4096)];
			int total = 0;
			while (true)
			{
				var amt = inflater.Inflate(buffer, 0, Math.Min(buffer.Length, sizeUncompressed - total));
				Trap.trap(total != 0 && amt != 0);
				if (0 == amt)
					break;
				output.Write(buffer, 0, amt);
				total += amt;
			}
			data = output.GetBuffer();
			string xml = utf.GetString(data, 0, total);
			if (xml.Length > 0 && (xml[0] != '<' || xml[xml.Length - 1] != '>'))
			{
				StringBuilder sbTemp = new StringBuilder(xml);
				while (sbTemp.Length > 0 && sbTemp[0] != '<')
					sbTemp.Remove(0, 1);
				while (sbTemp.Length > 0 && sbTemp[sbTemp.Length - 1] != '>')
					sbTemp.Remove(sbTemp.Length - 1, 1);
				xml = sbTemp.ToString();
			}
			var rc = new Dictionary<string, string>();
			var tags = XDocument.Parse(xml);
			foreach (var element in tags.Descendants("tag")) {
				XAttribute guid = element.Attribute("guid");
				if (guid != null)
					rc[guid.Value] = element.Value;
			}
			return rc;
		}


		/// <summary>
		/// Given the document, generate a Dictionary where the key is the unique tag (WD_TAG) id and the value is the name of the tag (wr:...) itself.
		/// </summary>
		/// <param name="wdDoc">Word document (Open XML) to work on.</param>
		/// <returns>Dictionary&lt;string, string&gt; of tag ids to tags.</returns>
		public static Dictionary<string, string> GetTagTable(WordprocessingDocument wdDoc)
		{
			if (wdDoc.MainDocumentPart.DocumentSettingsPart == null)
				return GetTagTable(string.Empty);		// no tag table
			// pull tag table out of settings part
			SortedList vars = new SortedList();
			foreach (DocumentVariable var in wdDoc.MainDocumentPart.DocumentSettingsPart.Settings.Descendants<DocumentVariable>())
			{
				if (var.Name.Value.StartsWith("WR_TAGS"))
				{
					int offset = Convert.ToInt32(var.Name.Value.Substring(7));
					vars.Add(offset, var.Val.Value);
				}
			}
			var sb = new StringBuilder();
			for (int i = 0; i < vars.Count; i++)
				sb.Append(vars[i]);
			return GetTagTable(sb.ToString());
		}


		/// <summary>
		/// Store the tag table in the document variables of the settings part of the document, in chunks of VAR_BLK_SIZE chars.
		/// </summary>
		/// <param name="wdDoc">Word document (Open XML) to work on.</param>
		/// <param name="destTagTable">key is tag id, value is tag value. Uses tags which start with (WR_TAGS + index) as the name.</param>
		public static void UpdateWrTags(WordprocessingDocument wdDoc, Dictionary<string, string> destTagTable)
		{
			string xml = ConvertToUue(destTagTable);
			if (wdDoc.MainDocumentPart.DocumentSettingsPart == null)
				wdDoc.MainDocumentPart.AddNewPart<DocumentSettingsPart>();
			if (wdDoc.MainDocumentPart.DocumentSettingsPart.Settings == null)
				wdDoc.MainDocumentPart.DocumentSettingsPart.Settings = new Settings();

			DocumentVariables vars;
			if (wdDoc.MainDocumentPart.DocumentSettingsPart.Settings.Elements<DocumentVariables>().Any())
			{
				vars = wdDoc.MainDocumentPart.DocumentSettingsPart.Settings.Elements<DocumentVariables>().First();
				// remove existing tags - they will be replaced next
				foreach (DocumentVariable var in vars.Elements<DocumentVariable>().ToList())
					if (var.Name.Value.StartsWith("WR_TAGS"))
						var.Remove();
			}
			else
			{
				vars = new DocumentVariables();
				wdDoc.MainDocumentPart.DocumentSettingsPart.Settings.Append(vars);
			}

			// split our string into chunks of 64k and store them as the value of the DocumentVariables
			int grouping = 0;
			for (int offset = 0; offset < xml.Length; grouping++)
			{
				Trap.trap(grouping > 0);
				int size = Math.Min(VAR_BLK_SIZE, xml.Length - offset);
				DocumentVariable dv = new DocumentVariable {Name = "WR_TAGS" + grouping, Val = xml.Substring(offset, size)};
				vars.Append(dv);
				offset += size;
			}
		}

		/// <summary>
		/// Create, in a format that word understands easily, a table mapping the tag id (of the WD_TAG type) to the tag (wr:...).
		/// </summary>
		/// <param name="dictionary">key is tag id, value is tag value. Uses tags which start with (WR_TAGS + index) as the name.</param>
		/// <returns>A string with the compressed, base64 encoded table.</returns>
		public static string ConvertToUue(Dictionary<string, string> dictionary)
		{
			var tags = new XDocument(new XElement("tags", new XAttribute("version", "9.0"),
				from element in dictionary select new XElement("tag", element.Value, new XAttribute("guid", element.Key))));
			string xml = tags.ToString(SaveOptions.DisableFormatting);

			var data = utf.GetBytes(xml);
			int sizeUncompressed = data.Length;

			Deflater compresser = new Deflater();
			compresser.SetInput(data);
			compresser.Finish();
			data = new byte[data.Length + 4];
			int total = 0;
			while (true)
			{          
				var amt = compresser.Deflate(data, total, data.Length - total);
				Trap.trap(total != 0 && amt != 0);
				if (0 == amt)
					break;
				total += amt;
			}

                return "<" + OptionsServer.AssmVersion + ":" + sizeUncompressed + ">" + Convert.ToBase64String(data, 0, total);
		}

		/// <summary>
		/// Convert a COM ready document into a server ready document.
		/// </summary>
		/// <param name="docxFile">Word document (Open XML) to work on.</param>
		/// <param name="tagFormat">Format to convert tags to.</param>
		public static void ConvertTags(Stream docxFile, OptionsServer.TAG_FORMAT tagFormat)
		{
			using (var wdDoc = WordprocessingDocument.Open(docxFile, true))
			{
				ConvertTags(wdDoc, tagFormat);
			}
		}

		/// <summary>
		/// Convert a COM ready document into a server ready document.
		/// </summary>
		/// <param name="srcDoc">The doc.</param>
		/// <param name="tagFormat">Format to convert tags to.</param>
		/// <returns>A new document with the new tags.</returns>
		public static CombinedDocument ConvertTags(CombinedDocument srcDoc, OptionsServer.TAG_FORMAT tagFormat)
		{
			CombinedDocument docx = new CombinedDocument(srcDoc, true);
			ConvertTags(docx.Docx, tagFormat);
			docx.Flush();
			return docx;
		}


		/// <summary>
		/// Convert a COM ready document into a server ready document.
		/// </summary>
		/// <param name="wdDoc">Word document (Open XML) to work on.</param>
		/// <param name="tagFormat">Format to convert tags to.</param>
		public static void ConvertTags(WordprocessingDocument wdDoc, OptionsServer.TAG_FORMAT tagFormat)
		{
			bool changed = false;
			bool tagTableChanged = false;
			Dictionary<string, string> tagTable = GetTagTable(wdDoc);

			// convert fields to tags
			if (tagFormat != OptionsServer.TAG_FORMAT.FIELDS && tagFormat != OptionsServer.TAG_FORMAT.FIELD_2007)
			{
				var elements = new List<FieldTags>();
				foreach (var field in wdDoc.MainDocumentPart.Document.Body.Descendants<SimpleField>().Where(field => field.Instruction.Value.Contains("<wr:") ||
					field.Instruction.Value.Contains("</wr:")))
				{
					string tag = field.Instruction.Value;
					if (string.IsNullOrEmpty(tag) || tag.IndexOf("AUTOTEXTLIST") == -1)
						continue;
					tag = ExtractTooltip(tag);
					if (tag == null)
						continue;		// no tag
					changed = true;
					tagTableChanged = FieldToOther(tagFormat, field, tag, elements, tagTable, tagTableChanged);
				}
				Trap.trap(elements.Count > 0);
				foreach (var field in wdDoc.MainDocumentPart.Document.Body.Descendants<FieldCode>().Where(field => field.Text.ToUpper().Trim().StartsWith("AUTOTEXTLIST ")).ToList())
				{
					string tag = ExtractTooltip(field.Text);
					if (tag == null)
						continue;		// no tag
					try
					{
						// %%%
						// Note: This code assumes that the document fields are well formed.
						// %%%
						Run runOn = (Run) field.Parent;
						// check the first is a run and that the previous sibling is too
						var runPrev = (Run) runOn.PreviousSibling();
						if (runPrev.Descendants<FieldChar>().Count(fc => fc.FieldCharType == FieldCharValues.Begin) == 0)
							continue;
					    Run runNext = (Run) runOn.NextSibling();
						if (runNext.Descendants<FieldChar>().Count(fc => fc.FieldCharType == FieldCharValues.Separate) == 0)
							continue;
						Run runNext2 = (Run) runNext.NextSibling();			// the AUTOTEXTLIST
						Run runNext3 = (Run) runNext2.NextSibling();		// the end char
						if (runNext3.Descendants<FieldChar>().Count(fc => fc.FieldCharType == FieldCharValues.End) == 0)
							continue;

						// ok - we want to convert
						runPrev.Remove();
						runOn.Remove();
						runNext.Remove();
						runNext2.Remove();
						changed = true;
						tagTableChanged = FieldToOther(tagFormat, runNext3, tag, elements, tagTable, tagTableChanged);
					    }
					catch (Exception)
					{
						Trap.trap();
					}
				}
				// do after enumeration - cannot add while enumerating
				foreach (var element in elements)
					element.parent.ReplaceChild(element.tag, element.sdtOn);
			}

			// convert content controls to tags
			if (tagFormat != OptionsServer.TAG_FORMAT.CONTROL_2007)
			{
				var elements = new List<FieldTags>();
				foreach (SdtRun sdtOn in wdDoc.MainDocumentPart.Document.Body.Descendants<SdtRun>().Where(sdt => sdt.Descendants<Tag>().Any()))
				{
					Tag tag = sdtOn.Descendants<Tag>().First();
					string id = tag.Val.Value;
					if (string.IsNullOrEmpty(id) || !tagTable.ContainsKey(id))
						continue;
					string val = tagTable[id].Trim();
					if (!val.StartsWith("<wr:") && !val.StartsWith("</wr:") || !val.EndsWith(">"))
						continue;
					tagTable.Remove(id);
					tagTableChanged = true;
					changed = true;

					switch (tagFormat)
					{
					case OptionsServer.TAG_FORMAT.TEXT:
						Run run = MakeTagText(val);
						elements.Add(new FieldTags(sdtOn.Parent, sdtOn, run));
						break;

					case OptionsServer.TAG_FORMAT.FIELDS:
						case OptionsServer.TAG_FORMAT.FIELD_2007:
						var tag1 = BaseTag.factory(val, 0, true);
						SimpleField field = MakeTagField(tag1);
						elements.Add(new FieldTags(sdtOn.Parent, sdtOn, field));
						break;
					}
				}
				foreach (var sdtOn in wdDoc.MainDocumentPart.Document.Body.Descendants<SdtBlock>().Where(sdt => sdt.Descendants<Tag>().Any()))
				{
					Tag tag = sdtOn.Descendants<Tag>().First();
					string id = tag.Val.Value;
					if (string.IsNullOrEmpty(id) || !tagTable.ContainsKey(id))
						continue;
					string val = tagTable[id].Trim();
					if (!val.StartsWith("<wr:") && !val.StartsWith("</wr:") || !val.EndsWith(">"))
						continue;
					tagTable.Remove(id);
					tagTableChanged = true;
					changed = true;

					Paragraph para = sdtOn.SdtContentBlock.Descendants<Paragraph>().First();
					para.Parent.RemoveChild(para);
					foreach (var run in para.Descendants<Run>().ToList())
						run.Remove();

					switch (tagFormat)
					{
					case OptionsServer.TAG_FORMAT.TEXT:
						Run run = MakeTagText(val);
						para.Append(run);
						break;

					case OptionsServer.TAG_FORMAT.FIELDS:
					case OptionsServer.TAG_FORMAT.FIELD_2007:
						var tag1 = BaseTag.factory(val, 0, true);
						SimpleField field = MakeTagField(tag1);
						para.Append(field);
						break;
					}
					elements.Add(new FieldTags(sdtOn.Parent, sdtOn, para));
				}
				// do after enumeration - cannot add while enumerating
				foreach (var element in elements)
					element.parent.ReplaceChild(element.tag, element.sdtOn);
			}

			changed |= ConvertBitmapsAndCharts(wdDoc, tagFormat);

			if (tagTableChanged)
				UpdateWrTags(wdDoc, tagTable);
			if (changed)
				OpenXmlUtils.Validate(wdDoc);
		}


		private static bool ConvertBitmapsAndCharts(WordprocessingDocument wdDoc, OptionsServer.TAG_FORMAT tagFormat)
		{
			var changed = false;
			if (tagFormat != OptionsServer.TAG_FORMAT.FIELD_2007 && tagFormat != OptionsServer.TAG_FORMAT.CONTROL_2007)
			{
				var elements = new List<FieldTags>();
				var drawings = wdDoc.MainDocumentPart.Document.Body.Descendants<Drawing>()
					.Where(img => img.Parent is Run && img.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().Any());
				foreach (var img in drawings)
				{
					DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties desc = img.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().FirstOrDefault();
					if (desc == null || desc.Description == null)
						continue;
					string tag = desc.Description.Value;
					if (string.IsNullOrEmpty(tag))
						continue;
					tag = tag.Trim();
					if (!tag.StartsWith("<wr:") && !tag.StartsWith("</wr:") || !tag.EndsWith(">"))
						continue;
					BaseTag btag = PictHandler.CreatePict(img);
					changed = true;
					var run = (Run)img.Parent;
					switch (tagFormat)
					{
					case OptionsServer.TAG_FORMAT.TEXT:
						Run runTag = MakeTagText(btag.toText());
						elements.Add(new FieldTags(run.Parent, run, runTag));
						break;

					case OptionsServer.TAG_FORMAT.FIELDS:
						SimpleField runField = MakeTagField(btag);
						elements.Add(new FieldTags(run.Parent, run, runField));
						break;
					}
				}
				foreach (var element in elements)
					element.parent.ReplaceChild(element.tag, element.sdtOn);
			}
			return changed;
		}


		private class FieldTags
		{
			internal readonly OpenXmlElement parent;
			internal readonly OpenXmlElement sdtOn;
			internal readonly OpenXmlElement tag;

			public FieldTags(OpenXmlElement parent, OpenXmlElement sdtOn, OpenXmlElement tag)
			{
				this.parent = parent;
				this.sdtOn = sdtOn;
				this.tag = tag;
			}
		}


		private static bool FieldToOther(OptionsServer.TAG_FORMAT tagFormat, OpenXmlElement fieldOn, string textTag, List<FieldTags> elements, Dictionary<string, string> tagTable, bool tagTableChanged)
		{
			switch (tagFormat)
			{
			case OptionsServer.TAG_FORMAT.TEXT:
				Run run = MakeTagText(textTag);
				elements.Add(new FieldTags(fieldOn.Parent, fieldOn, run));
				break;

			case OptionsServer.TAG_FORMAT.CONTROL_2007:
				BaseTag btag = BaseTag.factory(textTag, 0, true);
				SdtRun sdt = MakeTagControl(btag, tagTable);
				elements.Add(new FieldTags(fieldOn.Parent, fieldOn, sdt));
				tagTableChanged = true;
				break;
			}
			return tagTableChanged;
		}


		private static string ExtractTooltip(string textTag)
		{
			int pos = textTag.IndexOf(" \\t ");
			if (pos == -1)
				return null;		// no tooltip
			textTag = textTag.Substring(pos + 4).Trim().Trim('"').Trim();
			if (!textTag.StartsWith("<wr:") && !textTag.StartsWith("</wr:") || !textTag.EndsWith(">"))
				return null;		// not a tag
			return textTag.Replace(@"\""", "\"").Replace(@"\\", @"\");
		}



		// Convert some chars (\ and ") into word \ escape values.
		private static string StringToFieldTooltip(string str)
		{
			// Somewhat inefficient.
			return str.Replace(@"\", @"\\").Replace("\"", @"\""");
		}

		/// <summary>
		/// Create a simple field holding the tag.
		/// </summary>
		/// <param name="tag">Tag to make the field for.</param>
		/// <returns>A SimpleField with the tag.</returns>
		public static SimpleField MakeTagField(BaseTag tag)
		{
			var field = new SimpleField {Instruction = " AUTOTEXTLIST  \\t \"" + StringToFieldTooltip(tag.toText()) + "\" "};
			var run1 = new Run();
			var text = new Text {Text = GetNickname(tag).Replace("]", "").Replace("[", "")};
			if (!OptionsServer.IgnoreTagColors)
			{
				var attrs = DataSourceTags.getTagAttr(DataSourceTags.tagAttrs, tag.getXmlType());
				if (!attrs.getColor().equals(RgbColor.black))
				{
					RunProperties prop = new RunProperties();
					prop.Color = new Color() {Val = attrs.getColor().getValue()};
					run1.RunProperties = prop;
				}
			}
			run1.Append(text);
			field.Append(new Run(new Text {Text = "["}));
			field.Append(run1);
			field.Append(new Run(new Text {Text = "]"}));
			return field;
		}


		private static string GetNickname(BaseTag tag)
		{
			try
			{
				string nickname = tag.toDisplay(OptionsServer.IntDisplaySelect);
				if (!string.IsNullOrEmpty(nickname))
					return nickname;
			}
			catch (Exception)
			{
				Trap.trap();
			}
			return "<TAG>";
		}
		/// <summary>
		/// Create a run holding the text of the tag.
		/// </summary>
		/// <param name="tag">Tag to make run for.</param>
		/// <returns>A Run with the tag.</returns>
		public static Run MakeTagText(BaseTag tag)
		{
			Run run = new Run();
			var text = new Text(tag.toText());
			run.Append(text);
			return run;
		}


		/// <summary>
		/// Create a run holding the text of the tag.
		/// </summary>
		/// <param name="tag">Tag value to make run for.</param>
		/// <returns>A Run with the tag.</returns>
		public static Run MakeTagText(String tag)
		{
		    var run = new Run();
		    var text = new Text(tag);
		    run.Append(text);
		    return run;
		}

		/// <summary>
		/// Create a content control for the tag and add the tag to the tag map.
		/// </summary>
		/// <param name="tag">Tag to make run for.</param>
		/// <param name="tagMap">Map of tag guids to tags (be sure the Design version of the tag table is passed in.)</param>
		/// <returns>A SdtRun with the tag</returns>
		public static SdtRun MakeTagControl(BaseTag tag, Dictionary<string, string> tagMap)
		{
			var run = new SdtRun();

			var props = new SdtProperties();
			var nickname = tag.toText();		// use actual tag as nickname - wasn't noticeably worse than converting from wr:...
			// max alias length is 64
			if (nickname.Length >= 64)
				nickname = nickname.Substring(0, 60) + "...";
			string id = Guid.NewGuid().ToString();
			tagMap[id] = tag.toText();

			var alias = new SdtAlias {Val = nickname};
			var tagname = new Tag {Val = id};
			var placeholder = new SdtPlaceholder(new DocPartReference() {Val = "DefaultPlaceholder_22675703"});
			var context = new SdtContentText();
			props.Append(
				alias,
				tagname,
				placeholder,
				new ShowingPlaceholder(),
				context
			);

			var content = new SdtContentRun(new Run(new RunProperties(), new Text(GetNickname(tag))));

			run.Append(props);
			run.Append(content);

			return run;
		}

		    /// <summary>
		    /// This method puts a frame (bookmark or content control) around a POD.
		    /// </summary>
		    /// <param name="docx"></param>
		    /// <param name="name"></param>
		    /// <param name="podGuid"></param>
		    /// <param name="frameMode"></param>
		    /// <returns></returns>
		public static CombinedDocument FramePod(CombinedDocument docx, string name, string podGuid, OptionsServer.UDT_FRAMING frameMode)
		{
			if (string.IsNullOrEmpty(podGuid) || OptionsServer.UdtFraming == OptionsServer.UDT_FRAMING.NONE)
				return docx;

			CombinedDocument rc = new CombinedDocument(docx, true);
			_FramePod(rc.Docx, name, podGuid, frameMode);
			rc.Flush();
			return rc;
		}


		private static void _FramePod(WordprocessingDocument docx, string name, string podGuid, OptionsServer.UDT_FRAMING frameMode)
		{
			Body body = docx.MainDocumentPart.Document.Body;
			if (frameMode == OptionsServer.UDT_FRAMING.BOOKMARK)
			{
				var bmrkStart = new BookmarkStart
							{
								// should be unique even in combined docs
								Name = ("_UDT" + rand.Next(9999) + podGuid.Replace("-", "")),
								Id = "" + rand.Next(100, 9999),
							};
				body.InsertAt(bmrkStart, 0);

				BookmarkEnd bmrkEnd = new BookmarkEnd() { Id = bmrkStart.Id };
				SectionProperties sectProp = body.Descendants<SectionProperties>().FirstOrDefault();
				if (sectProp == null)
				{
					Trap.trap();
					body.Append(bmrkEnd);
				}
				else
					body.InsertBefore(bmrkEnd, sectProp);
				OpenXmlUtils.Validate(docx);
			}
			else
			{
				// make sure only one paragraph in body
				bool simple = (body.Elements().Count(elem => !(elem is SectionProperties)) == 1) &&
				              (body.Elements().FirstOrDefault() is Paragraph);
				if (simple)
				{
					// simple - all-in-one block
					Paragraph para = body.Elements<Paragraph>().First();
					SdtRun sdt = new SdtRun();
					SdtProperties sdtProp = GetSdtProperties(frameMode, podGuid, name);
					sdt.Append(sdtProp);

					SdtContentRun sdtCont = new SdtContentRun();
					// the paragraph properties stay first in the paragraph
					int first = para.ParagraphProperties == null ? 0 : 1;
					while (para.ChildElements.Count > first)
					{
						OpenXmlElement elem = para.ChildElements[first];
						if (elem is SectionProperties)
							break;
						elem.Remove();
						sdtCont.Append(elem);
					}
					sdt.Append(sdtCont);
					para.Append(sdt);
				}
				else
				{
					// multi-paragraph - all-in-one block
					SdtBlock sdt = new SdtBlock();
					SdtProperties sdtProp = GetSdtProperties(frameMode, podGuid, name);
					sdt.Append(sdtProp);

					SdtContentBlock sdtCont = new SdtContentBlock();
					while (body.ChildElements.Count>0)
					{
						OpenXmlElement elem = body.ChildElements[0];
						if (elem is SectionProperties)
							break;
						elem.Remove();
						sdtCont.Append(elem);
					}
					sdt.Append(sdtCont);

					body.InsertAt(new Paragraph(), 0);
					body.InsertAt(sdt, 1);
					body.InsertAt(new Paragraph(), 2);
				}
			}
		}



		private static SdtProperties GetSdtProperties(OptionsServer.UDT_FRAMING frameMode, string podGuid, string name)
		{
			var sdtProp = new SdtProperties();

			string alias = string.Format("UDT: {0}", name);
			sdtProp.Append(new SdtAlias { Val = alias.Length < 64 ? alias : alias.Substring(0, 60) + "..." });
			sdtProp.Append(new Tag { Val = "UDT:" + podGuid });
			sdtProp.Append(new SdtId { Val = -855493145 });
			if (frameMode == OptionsServer.UDT_FRAMING.LOCKED_CONTENT_CONTROL)
				sdtProp.Append(new Lock { Val = LockingValues.ContentLocked });
			sdtProp.Append(new SdtPlaceholder(new DocPartReference() { Val = "DefaultPlaceholder_1082065161" }));
			sdtProp.Append(new SdtContentDocPartList(new DocPartGallery() { Val = "Quick Parts" }));

			return sdtProp;
		}


		/// <summary>
		/// Make the document safe for pasting over the GoBack bookmark.
		///  - Remove final bookmark if it wasn't there before.
		///  - Remove ending paragraph if POD was inserted without it (must have been inline).
		///  - Remove final SectionProperty - causes problems - added before splicing.
		/// </summary>
		/// <param name="docx">Doc to make safe.</param>
		/// <returns>a new document</returns>
		public static CombinedDocument MakeSafeForPaste(CombinedDocument docx)
		{
			CombinedDocument rc = new CombinedDocument(docx, true);
			_MakeSafeForPaste(rc.Docx);
			rc.Flush();
			return rc;
		}

		private static void _MakeSafeForPaste(WordprocessingDocument docx)
		{
			// remove bookmark only used for paste
			var bmrkStart = docx.MainDocumentPart.Document.Body.Descendants<BookmarkStart>().FirstOrDefault(bm => bm.Name.Value == "_GoBack");
			if (bmrkStart != null)
			{
				var bmrkEnd = docx.MainDocumentPart.Document.Body.Descendants<BookmarkEnd>().FirstOrDefault(bm => bm.Id.Value == bmrkStart.Id.Value);
				if (bmrkEnd != null)
				{
					bmrkStart.Remove();
					bmrkEnd.Remove();
				}
			}

			// if "inline" mode, removes the empty para in this block
			var sdts = (from sdt in docx.MainDocumentPart.Document.Body.Descendants<SdtBlock>()
						select new { sdtOn = sdt, scb = sdt.Elements<SdtContentBlock>().FirstOrDefault() })
							.Where(a => a.scb != null)
							.Select(a => new { dz = a, para = a.scb.FirstChild as Paragraph })
							.Where(a => a.para != null && a.para.FirstChild is Run && a.para.ChildElements.Count==1)
							.Select(a => a.dz.sdtOn)
							.ToList();
			if (sdts.Count == 0)
				return;
			foreach (var sdt in sdts)
			{
				Paragraph para = sdt.SdtContentBlock.Descendants<Paragraph>().First();
				SdtContentBlock scb = (SdtContentBlock)(para.Parent);
				Run run = (Run) para.FirstChild;
				para.RemoveAllChildren();
				scb.RemoveChild(para);
				sdt.RemoveChild(scb);
				sdt.Parent.ReplaceChild(para, sdt);
				// run into paragraph - move to sdt
				SdtRun sdtr = new SdtRun();
				// sdtr contains props and run as content
				while (sdt.ChildElements.Count > 0)
				{
					OpenXmlElement element = sdt.ChildElements[0];
					element.Remove();
					sdtr.Append(element);
				}
				// run goes in a special sdt in the sdt to keep spaces
				while (sdt.ChildElements.Count > 0)
				{
					OpenXmlElement element = sdt.ChildElements[0];
					element.Remove();
					sdt.Append(element);
				}
				SdtContentRun sdc = new SdtContentRun(run);
				sdtr.AppendChild(sdc);
				// whole is inside the paragraph
				para.AppendChild(sdtr);
			}
			OpenXmlUtils.Validate(docx);
		    }
	}
}
