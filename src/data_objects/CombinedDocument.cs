/*
 * Keeps an Open XML package (Word, PowerPoint or Excel) together with the MemoryStream it lives
 * in, so that one object owns and disposes both. The constructors do one of four things: wrap an
 * existing package and stream, create an empty package of a chosen type on a new stream, copy
 * another instance's bytes into a new stream and open that, or open bytes or a stream that the
 * caller supplies. The fileType fixed at construction decides which typed Open or Create call
 * runs, both here and in Flush. Flush closes the package so its contents reach the stream, then
 * reopens it editable on that same stream. Docx, Pptx and Xlsx return the package cast to that
 * type, or null when it is another type.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.utils;

namespace ElraNo.net.obteren.arrow.data_objects
{
    /// <summary>
    /// A single DOCX/XLSX/PPTX file holder which comines all the parts into one.
    /// </summary>
    public class CombinedDocument : IDisposable
    {
        public enum FILE_TYPE
        {   DOCX
        ,   PPTX        
        ,   XLSX
        }
        private readonly MemoryStream stream;
        private readonly FILE_TYPE fileType;

        private OpenXmlPackage package;

        public CombinedDocument(OpenXmlPackage package, MemoryStream stream)
        {
            this.stream = stream;
            this.package = package;
            // Any package that is neither a presentation nor a spreadsheet is classed as DOCX.
            fileType = package is PresentationDocument ? FILE_TYPE.PPTX : package is SpreadsheetDocument ? FILE_TYPE.XLSX : FILE_TYPE.DOCX;
            Trap.trap();
        }

        public CombinedDocument(FILE_TYPE type)
        {
            fileType = type;
            stream = new MemoryStream();
            switch (fileType)
            {
                case FILE_TYPE.DOCX:
                    package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document);
                    break;
                case FILE_TYPE.PPTX:
                    Trap.trap();
                    package = PresentationDocument.Create(stream, PresentationDocumentType.Presentation);
                    break;
                case FILE_TYPE.XLSX:
                    Trap.trap();
                    package = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook);
                    break;
            }
        }

        public CombinedDocument(CombinedDocument src, bool isEditable)  // editable only if source is editable!
        {
            fileType = src.fileType;
            stream = new MemoryStream();
            // WriteTo copies the source's whole buffer whatever its Position, so the new instance
            // gets its own stream and disposing either one leaves the other's bytes alone.
            src.stream.WriteTo(stream);
            switch (fileType)
            {
                case FILE_TYPE.DOCX:
                    package = WordprocessingDocument.Open(stream, isEditable);
                    break;
                case FILE_TYPE.PPTX:
                    Trap.trap();
                    package = PresentationDocument.Open(stream, isEditable);
                    break;
                case FILE_TYPE.XLSX:
                    package = SpreadsheetDocument.Open(stream, isEditable);
                    break;
            }
        }

        public CombinedDocument(FILE_TYPE type, byte[] file, bool isEditable)
        {
            fileType = type;
            stream = new MemoryStream();
            stream.Write(file, 0, file.Length);
            // After Write the position sits at the end, so it is rewound before the package is
            // opened.
            stream.Position = 0;
            ctor(isEditable);
        }

        public CombinedDocument(FILE_TYPE type, MemoryStream stream, bool isEditable)
        {
            fileType = type;
            // The caller's stream is adopted rather than copied, so Dispose and Flush on this
            // object act on the caller's stream too.
            stream.Position = 0;
            this.stream = stream;
            ctor(isEditable);
        }

        /// <summary>
        /// Shared by the byte-array and stream constructors, and it needs fileType and stream to be
        /// set first; isEditable is passed straight through to Open.
        /// </summary>
        private void ctor(bool isEditable)
        {
            switch (fileType)
            {
                case FILE_TYPE.DOCX:
                    package = WordprocessingDocument.Open(stream, isEditable);
                    break;
                case FILE_TYPE.PPTX:
                    Trap.trap();
                    package = PresentationDocument.Open(stream, isEditable);
                    break;
                case FILE_TYPE.XLSX:
                    package = SpreadsheetDocument.Open(stream, isEditable);
                    break;
            }
        }

        public FILE_TYPE FileType { get { return fileType; }}
        
        /// <summary>
        /// Note that this may be stale if package has been edited.
        /// </summary>
        public MemoryStream Stream { get { return stream; } }

        public OpenXmlPackage Package { get { return package; } }

        public WordprocessingDocument Docx
        {
            get { return package as WordprocessingDocument; }
        }

        public PresentationDocument Pptx
        {
            get { return package as PresentationDocument; }
        }

        public SpreadsheetDocument Xlsx
        {
            get { return package as SpreadsheetDocument; }
        }

        public void Validate()
        {
            OpenXmlUtils.Validate(package);
        }

        /// <summary>
        /// The package is disposed before the stream it writes into. Each step swallows its own
        /// exception, so a failure disposing the package still lets the stream be disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (package != null)
                    package.Dispose();
            }
            catch (Exception)
            {
            }

            try
            {
                if (stream != null)
                    stream.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes and then reopens the file so it is fully flushed.
        /// </summary>
        public void Flush()
        {
            Validate();
            package.Close();
            // Rewinds so the reopen reads the package from its first byte.
            stream.Position = 0;

            switch (fileType)
            {
                case FILE_TYPE.DOCX:
                    package = WordprocessingDocument.Open(stream, true);
                    break;
                case FILE_TYPE.PPTX:
                    Trap.trap();
                    package = PresentationDocument.Open(stream, true);
                    break;
                case FILE_TYPE.XLSX:
                    package = SpreadsheetDocument.Open(stream, true);
                    break;
            }

            // Left at the start so callers that read Stream after Flush get the whole file.
            stream.Position = 0;
        }
    }
}
