using System;
using net.obteren.api.csharp;
using net.obteren.utils.ado;

namespace ElraNo.net.obteren.arrow.utils {
	public static class ExtensionConvert {

		/// <summary>
		/// Convert a ElraNo format to a default extension for it.
		/// </summary>
		/// <param name="format">format to convert.</param>
		/// <returns>file extension for that format.</returns>
		public static string ToExtension(this Report.REPORT_TYPE format) {
			switch (format) {
				case Report.REPORT_TYPE.DOCX:
					return "docx";
				case Report.REPORT_TYPE.HTML_WORD_DIV:
					return "html";
				case Report.REPORT_TYPE.PDF:
					return "pdf";
				case Report.REPORT_TYPE.PPTX:
					return "pptx";
				case Report.REPORT_TYPE.RTF:
					return "rtf";
				case Report.REPORT_TYPE.SML:
					return "xml";
				case Report.REPORT_TYPE.TEXT:
					return "txt";
				case Report.REPORT_TYPE.WML:
					return "xml";
				case Report.REPORT_TYPE.XLS_TRY_XLSX:
					return "xls";
				case Report.REPORT_TYPE.XLSX_TRY_XLS:
					return "xlsx";
				default:
					throw new ArgumentException("unknown format " + format);
			}
		}

		/// <summary>
		/// Convert an extension to a Obteren format (note that at this point HTML_IMG_DIV and HTML_FLASH_SWF are not supported, as the file format is insufficent to detect that).
		/// </summary>
		/// <param name="extension">extension to convert.</param>
		/// <returns>format for that file extension.</returns>
		public static Report.REPORT_TYPE ToFormat(string extension) {
			switch (extension) {
				case "docx":
					return Report.REPORT_TYPE.DOCX;
				case "htm":
				case "html":
					return Report.REPORT_TYPE.HTML_WORD_DIV;
				case "pdf":
					return Report.REPORT_TYPE.PDF;
				case "pptx":
					return Report.REPORT_TYPE.PPTX;
				case "rtf":
					return Report.REPORT_TYPE.RTF;
				case "sml":
					return Report.REPORT_TYPE.SML;
				case "txt":
				case "text":
					return Report.REPORT_TYPE.TEXT;
				case "wml":
					return Report.REPORT_TYPE.WML;
				case "xls":
					return Report.REPORT_TYPE.XLS_TRY_XLSX;
				case "xlsx":
					return Report.REPORT_TYPE.XLSX_TRY_XLS;
				default:
					throw new ArgumentException("unknown format " + extension);
			}
		}

		/// <summary>
		/// Convert an Arrow format to the content type used by that file when being sent over the internet.
		/// </summary>
		/// <param name="format">format to convert.</param>
		/// <returns>content type for that format.</returns>
		public static string ToContentType(this Report.REPORT_TYPE format) {
			switch (format) {
				case Report.REPORT_TYPE.HTML_WORD_DIV:
					return "text/html";
				case Report.REPORT_TYPE.PDF:
					return "application/pdf";
				case Report.REPORT_TYPE.PPTX:
					return "application/vnd.ms-powerpoint";
				case Report.REPORT_TYPE.RTF:
					return "application/rtf";
				case Report.REPORT_TYPE.XLS_TRY_XLSX:
				case Report.REPORT_TYPE.SML:
				case Report.REPORT_TYPE.XLSX_TRY_XLS:
					return "application/vnd.ms-excel";
				case Report.REPORT_TYPE.TEXT:
					return "text/plain";
				case Report.REPORT_TYPE.WML:
				case Report.REPORT_TYPE.DOCX:
					return "application/msword";
				default:
					throw new ArgumentException("unknown format " + format);
			}
		}
	}
}
