using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ElraNo.net.obteren.arrow.data_objects;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// The spreadsheet twin of DocxUtils.
	/// </summary>
	public static class XlsxUtils
	{
		/// <summary>
		/// Convert a COM ready workbook into a server ready workbook. A workbook has no fields or content controls:
		/// its field form of a tag is a cell hyperlink whose tooltip holds the tag (as a Word field's \t switch does),
		/// and spreadsheets treat CONTROL_2007 as FIELD_2007. So only TEXT converts: each such cell gets the tag as
		/// its text and loses the hyperlink.
		/// </summary>
		/// <param name="srcDoc">The workbook.</param>
		/// <param name="tagFormat">Format to convert tags to.</param>
		/// <returns>A new document with the new tags.</returns>
		public static CombinedDocument ConvertTags(CombinedDocument srcDoc, OptionsServer.TAG_FORMAT tagFormat)
		{
			CombinedDocument xlsx = new CombinedDocument(srcDoc, true);
			if (tagFormat != OptionsServer.TAG_FORMAT.TEXT)
				return xlsx;
			bool changed = false;
			foreach (WorksheetPart sheet in xlsx.Xlsx.WorkbookPart.WorksheetParts)
			{
				Hyperlinks links = sheet.Worksheet.GetFirstChild<Hyperlinks>();
				if (links == null)
					continue;
				foreach (Hyperlink link in links.Elements<Hyperlink>().ToList())
				{
					string tag = link.Tooltip == null ? "" : link.Tooltip.Value.Trim();
					if (!tag.StartsWith("<wr:") && !tag.StartsWith("</wr:") || !tag.EndsWith(">"))
						continue;
					Cell cell = sheet.Worksheet.Descendants<Cell>().FirstOrDefault(c => c.CellReference != null && c.CellReference.Value == link.Reference.Value);
					if (cell == null)
						continue;
					cell.CellFormula = null;
					cell.CellValue = null;
					cell.DataType = CellValues.InlineString;
					cell.InlineString = new InlineString(new Text(tag));
					HyperlinkRelationship rel = link.Id == null ? null : sheet.HyperlinkRelationships.FirstOrDefault(r => r.Id == link.Id.Value);
					if (rel != null)
						sheet.DeleteReferenceRelationship(rel);
					link.Remove();
					changed = true;
				}
				if (!links.HasChildren)
					links.Remove();
			}
			if (changed)
				xlsx.Flush();
			return xlsx;
		}
	}
}
