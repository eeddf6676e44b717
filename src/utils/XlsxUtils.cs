using ElraNo.net.obteren.arrow.data_objects;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// The spreadsheet twin of DocxUtils.
	/// </summary>
	public static class XlsxUtils
	{
		/// <summary>
		/// Convert a COM ready workbook into a server ready workbook. A workbook holds its tags as
		/// cell text in every tag format (it has no fields or content controls to turn them into),
		/// so the result is an editable copy with the tags as they are.
		/// </summary>
		/// <param name="srcDoc">The workbook.</param>
		/// <param name="tagFormat">Format to convert tags to.</param>
		/// <returns>A new document with the tags.</returns>
		public static CombinedDocument ConvertTags(CombinedDocument srcDoc, OptionsServer.TAG_FORMAT tagFormat)
		{
			return new CombinedDocument(srcDoc, true);
		}
	}
}
