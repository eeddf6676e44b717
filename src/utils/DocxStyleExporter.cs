using DocumentFormat.OpenXml.Packaging;
using log4net;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// Replace Styles (and Style with Effects) text content with a template.
	/// </summary>
	public class DocxStyleExporter
	{
		/// <summary>
		/// Replaces the styles parts of the document.
		/// This means: RegularStyles part and Style part with effects
		/// </summary>
		/// <param name="fromDoc">Stream the template to import styles from</param>
		/// <param name="toDoc">Stream to document to replace styles</param>
		public static void ReplaceStyles(Stream fromDoc, Stream toDoc)
		{
			List<XDocument> newStyles = DocxStyleExporter.ExtractStylesPart(fromDoc, false);
			if (newStyles != null)
			{
				foreach (XDocument doc in newStyles)
					DocxStyleExporter.ReplaceStylesPart(toDoc, doc, false);
			}

			newStyles = DocxStyleExporter.ExtractStylesPart(fromDoc, true);
			if (newStyles != null)
			{
				foreach (XDocument doc in newStyles)
					DocxStyleExporter.ReplaceStylesPart(toDoc, doc, true);
			}

		}

		/// <summary>
		/// Replaces the style part in the document file to the content of a new styles
		/// </summary>
		/// <param name="file">Stream contains document to replace styles</param>
		/// <param name="newStyles">Styles content to replace with</param>
		/// <param name="setStylesWithEffectsPart">If true the styles with effects part is replaced,
		/// if false the regular styles part is replaced</param>
		public static void ReplaceStylesPart(Stream file, XDocument newStyles, bool setStylesWithEffectsPart = true)
		{
			using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(file, true))
			{

				MainDocumentPart mainPart = wordDoc.MainDocumentPart;
				StylesPart stPart = null;
				if (setStylesWithEffectsPart)
					stPart = mainPart.StylesWithEffectsPart;
				else
					stPart = mainPart.StyleDefinitionsPart;

				if (stPart != null)
					using (var writer = new StreamWriter(stPart.GetStream(FileMode.Create, FileAccess.Write)))
						newStyles.Save(writer);

			}
		}



		/// <summary>
		/// Extracts document's styles part to a XDocument.
		/// </summary>
		/// <param name="fileName">Template file</param>
		/// <param name="getStylesWithEffectsPart">if true it will extract styles with effects part, if false - extract regular document styles</param>
		/// <returns>List of documents contain extracted styles part, empty if the requested part is missing.</returns>
		public static List<XDocument> ExtractStylesPart(Stream fileName, bool getStylesWithEffectsPart = true)
		{
			List<XDocument> res = new List<XDocument>();
			using (WordprocessingDocument wordDoc =
				WordprocessingDocument.Open(fileName, false))
			{

				MainDocumentPart mainPart = wordDoc.MainDocumentPart;
				StylesPart stPart = null;
				if (getStylesWithEffectsPart)
					stPart = mainPart.StylesWithEffectsPart;
				else
					stPart = mainPart.StyleDefinitionsPart;

				if (stPart != null)
					res.Add(StylePartToXDocument(stPart));

			}
			return res;
		}

		

		/// <summary>
		/// Extracts stylespart content to a XDocument
		/// </summary>
		/// <param name="stylesPart">StylesPart in an OpenXMLPart</param>
		/// <returns>XDocument of the styles Part, null if the part is null.</returns>
		private static XDocument StylePartToXDocument(DocumentFormat.OpenXml.Packaging.OpenXmlPart stylesPart)
		{
			XDocument doc = null;
			if (stylesPart != null)
			{
				using (var partStream = stylesPart.GetStream(FileMode.Open, FileAccess.Read))
				using (var reader = XmlReader.Create(partStream))
				{
					doc = XDocument.Load(reader);
				}
			}
			
			return doc;
		}

	}
}
