/*
 * Turns a template's picture tag plus a bitmap into the XML of a one-paragraph Word document that
 * holds the picture, and later edits such XML. A PictHandler reads the tag's wrap, alignment,
 * position and size attributes once in its constructor. The static CreatePict sizes the picture in
 * EMUs and passes it to an inline or an anchored generator, and both embed the image under the
 * fixed relationship id rId4. The tag's own text is stored in the drawing's description, which
 * CreatePict(Drawing) parses back into a tag. UpdatePicture uses an instance's settings to swap
 * the image, resize and reposition an existing drawing, ConvertToPositioned turns an inline
 * drawing into an anchored one, and the EMU/twip helpers do the unit conversions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.data_objects;
using Anchor = DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor;

namespace ElraNo.net.obteren.arrow.utils
{
    /// <summary>
    /// Holds one tag's parsed picture settings. Every instance field is assigned only in the
    /// constructor, so a handler's settings never change after it is built.
    /// </summary>
    public class PictHandler
    {
        /// <summary>
        /// The tag whose attributes were parsed; UpdatePicture writes its current text back into
        /// the drawing's description.
        /// </summary>
        private BaseTag tag;
        private WRAP wrap;
        /// <summary>
        /// Keys are matched case-sensitively with the default comparer, so wrap values must be
        /// upper case while the alignment and position maps below expect lower case; any other
        /// spelling falls back to the constructor's default.
        /// </summary>
        private static readonly Dictionary<string, WRAP> mapPropToWrap;
        private ALIGN_HORZ alignHorz;
        private static readonly Dictionary<string, ALIGN_HORZ> mapPropToHorzAlign;
        private POS_HORZ posHorz;
        private static readonly Dictionary<string, POS_HORZ> mapPropToHorzPos;
        /// <summary>
        /// Horizontal offset in twips, used only when horz-align is absent or unrecognised, which
        /// leaves alignHorz at OFFSET.
        /// </summary>
        private int left;
        private ALIGN_VERT alignVert;
        private static readonly Dictionary<string, ALIGN_VERT> mapPropToVertAlign;
        private POS_VERT posVert;
        private static readonly Dictionary<string, POS_VERT> mapPropToVertPos;
        /// <summary>
        /// Vertical offset in twips, used only when vert-align leaves alignVert at OFFSET.
        /// </summary>
        private int top;
        private SIZE size;
        /// <summary>
        /// Requested width in twips, as the conversions treat it; stays 0 when the attribute is
        /// missing or not an integer, and is replaced by fillWidth for fill-width tags.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// Maximum drawing width in twips supplied by the caller, used when image-size is
        /// fill-width.
        /// </summary>
        private int fillWidth;

        /// <summary>
        /// Fills the string-to-enum lookups used when parsing tags and the enum-to-Open XML lookups
        /// used by UpdatePicture and ConvertToPositioned. Every position member has an entry, and
        /// the alignment maps are consulted only for non-OFFSET values, so lookups with parsed
        /// values cannot miss.
        /// </summary>
        static PictHandler()
        {
            mapPropToWrap = new Dictionary<string, WRAP>();
            mapPropToWrap.Add("BEHIND", WRAP.BEHIND);
            mapPropToWrap.Add("FRONT", WRAP.FRONT);
            mapPropToWrap.Add("SQUARE", WRAP.SQUARE);
            mapPropToWrap.Add("INLINE", WRAP.INLINE);

            mapPropToHorzAlign = new Dictionary<string, ALIGN_HORZ>();
            mapPropToHorzAlign.Add("left", ALIGN_HORZ.LEFT);
            mapPropToHorzAlign.Add("center", ALIGN_HORZ.CENTER);
            mapPropToHorzAlign.Add("right", ALIGN_HORZ.RIGHT);
            mapPropToHorzPos = new Dictionary<string, POS_HORZ>();
            mapPropToHorzPos.Add("column", POS_HORZ.COLUMN);
            mapPropToHorzPos.Add("inline", POS_HORZ.INLINE);
            mapPropToHorzPos.Add("margin", POS_HORZ.MARGIN);
            mapPropToHorzPos.Add("page", POS_HORZ.PAGE);

            mapPropToVertAlign = new Dictionary<string, ALIGN_VERT>();
            mapPropToVertAlign.Add("top", ALIGN_VERT.TOP);
            mapPropToVertAlign.Add("center", ALIGN_VERT.CENTER);
            mapPropToVertAlign.Add("bottom", ALIGN_VERT.BOTTOM);
            mapPropToVertPos = new Dictionary<string, POS_VERT>();
            mapPropToVertPos.Add("inline", POS_VERT.INLINE);
            mapPropToVertPos.Add("margin", POS_VERT.MARGIN);
            mapPropToVertPos.Add("page", POS_VERT.PAGE);
            mapPropToVertPos.Add("para", POS_VERT.PARA);

            // Horizontal INLINE maps to the character reference, while vertical INLINE below maps
            // to the line reference.
            mapHorzPosToOpenXml = new Dictionary<POS_HORZ, HorizontalRelativePositionValues>();
            mapHorzPosToOpenXml.Add(POS_HORZ.COLUMN, HorizontalRelativePositionValues.Column);
            mapHorzPosToOpenXml.Add(POS_HORZ.INLINE, HorizontalRelativePositionValues.Character);
            mapHorzPosToOpenXml.Add(POS_HORZ.MARGIN, HorizontalRelativePositionValues.Margin);
            mapHorzPosToOpenXml.Add(POS_HORZ.PAGE, HorizontalRelativePositionValues.Page);
            mapVertPosToOpenXml = new Dictionary<POS_VERT, VerticalRelativePositionValues>();
            mapVertPosToOpenXml.Add(POS_VERT.INLINE, VerticalRelativePositionValues.Line);
            mapVertPosToOpenXml.Add(POS_VERT.MARGIN, VerticalRelativePositionValues.Margin);
            mapVertPosToOpenXml.Add(POS_VERT.PAGE, VerticalRelativePositionValues.Page);
            mapVertPosToOpenXml.Add(POS_VERT.PARA, VerticalRelativePositionValues.Paragraph);

            mapAlignHorzToOpenXml = new Dictionary<ALIGN_HORZ, string>();
            mapAlignHorzToOpenXml.Add(ALIGN_HORZ.LEFT, "left");
            mapAlignHorzToOpenXml.Add(ALIGN_HORZ.CENTER, "center");
            mapAlignHorzToOpenXml.Add(ALIGN_HORZ.RIGHT, "right");
            mapAlignVertToOpenXml = new Dictionary<ALIGN_VERT, string>();
            mapAlignVertToOpenXml.Add(ALIGN_VERT.TOP, "top");
            mapAlignVertToOpenXml.Add(ALIGN_VERT.CENTER, "center");
            mapAlignVertToOpenXml.Add(ALIGN_VERT.BOTTOM, "bottom");
        }

        /// <summary>
        /// Parses the tag once. Missing or unknown attribute values fall back to INLINE wrap and
        /// position and to OFFSET alignment, so a bare tag yields an inline picture sized from the
        /// bitmap.
        /// </summary>
        public PictHandler(BaseTag tag, int fillWidth)
        {
            this.tag = tag;
            this.fillWidth = fillWidth;

            // Example: wrap=SQUARE gives SQUARE, while wrap=square or no wrap attribute gives
            // INLINE because the key must match exactly.
            wrap = mapPropToWrap.ContainsKey(tag.getAttribute("wrap") ?? "") ? mapPropToWrap[tag.getAttribute("wrap")] : WRAP.INLINE;
            // Alignment defaults to OFFSET, meaning the picture is placed by its left or top
            // offset; position references default to INLINE.
            alignHorz = mapPropToHorzAlign.ContainsKey(tag.getAttribute("horz-align") ?? "") ? mapPropToHorzAlign[tag.getAttribute("horz-align")] : ALIGN_HORZ.OFFSET;
            posHorz = mapPropToHorzPos.ContainsKey(tag.getAttribute("horz-position") ?? "") ? mapPropToHorzPos[tag.getAttribute("horz-position")] : POS_HORZ.INLINE;
            alignVert = mapPropToVertAlign.ContainsKey(tag.getAttribute("vert-align") ?? "") ? mapPropToVertAlign[tag.getAttribute("vert-align")] : ALIGN_VERT.OFFSET;
            posVert = mapPropToVertPos.ContainsKey(tag.getAttribute("vert-position") ?? "") ? mapPropToVertPos[tag.getAttribute("vert-position")] : POS_VERT.INLINE;
            // TryParse writes 0 on failure, so a non-numeric value behaves like a missing one.
            if (tag.containsAttribute("width"))
                int.TryParse(tag.getAttribute("width"), out width);
            if (tag.containsAttribute("height"))
                int.TryParse(tag.getAttribute("height"), out height);
            if (tag.containsAttribute("left"))
                int.TryParse(tag.getAttribute("left"), out left);
            if (tag.containsAttribute("top"))
                int.TryParse(tag.getAttribute("top"), out top);
            // Example: image-size absent with width=2880 and height=1440 picks SPECIFIED; with
            // only width=2880 it picks BITMAP, and that width is then ignored for sizing.
            switch (tag.getAttribute("image-size"))
            {
                case "bitmap":
                    size = SIZE.BITMAP;
                    break;
                case "specified":
                    size = SIZE.SPECIFIED;
                    break;
                case "specified-height":
                    size = SIZE.HEIGHT;
                    break;
                case "specified-width":
                    size = SIZE.WIDTH;
                    break;
                case "fill-width":
                    size = SIZE.FILL;
                    // Overwrites any width attribute, so Width reports fillWidth and UpdatePicture
                    // can scale the height from it.
                    width = fillWidth;
                    break;
                default:
                    if ((width > 0) && (height > 0))
                        size = SIZE.SPECIFIED;
                    else
                        size = SIZE.BITMAP;
                    break;
            }
        }

        /// <summary>
        /// Read-only views of the parsed settings; GeneratePositionedImageMainDocument reads them
        /// from the handler that CreatePict builds.
        /// </summary>
        public WRAP Wrap
        {
            get
            {
                return wrap;
            }
        }

        public ALIGN_HORZ AlignHorz
        {
            get { return alignHorz; }
        }

        public POS_HORZ PosHorz
        {
            get { return posHorz; }
        }
        public ALIGN_VERT AlignVert
        {
            get { return alignVert; }
        }

        public POS_VERT PosVert
        {
            get { return posVert; }
        }


        public SIZE Size
        {
            get
            {
                return size;
            }
        }

        public int Left
        {
            get { return left; }
        }

        public int Top
        {
            get { return top; }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Reads back the tag that the generators store in the first DocProperties description. It
        /// returns null when the description is empty, or when the trimmed text does not begin with
        /// &lt;wr: or &lt;/wr: and end with &gt;, so only tag-shaped text ever reaches
        /// BaseTag.factory.
        /// </summary>
        public static BaseTag CreatePict(Drawing drawing)
        {
            DocProperties docProps = drawing.Descendants<DocProperties>().First();
            string desc = docProps.Description == null ? null : docProps.Description.Value;
            if (string.IsNullOrEmpty(desc))
                return null;
            desc = desc.Trim();
            if ((!desc.StartsWith("<wr:") && !desc.StartsWith("</wr:")) || !desc.EndsWith(">"))
                return null;
            return BaseTag.factory(desc, 0, true, false);
        }

        /// <summary>
        /// OFFSET is the default when horz-align is absent or unknown; the picture is then placed
        /// Left twips from its reference instead of being aligned.
        /// </summary>
        public enum ALIGN_HORZ
        {
            LEFT,
            CENTER,
            RIGHT,
            OFFSET
        };

        public enum ALIGN_VERT
        {
            TOP,
            CENTER,
            BOTTOM,
            OFFSET
        };

        /// <summary>
        /// Reference that the horizontal position is measured from.
        /// </summary>
        public enum POS_HORZ
        {
            COLUMN,
            INLINE,
            MARGIN,
            PAGE
        };
        private static readonly Dictionary<POS_HORZ, HorizontalRelativePositionValues> mapHorzPosToOpenXml;

        /// <summary>
        /// Reference that the vertical position is measured from; PARA becomes Open XML's paragraph
        /// reference.
        /// </summary>
        public enum POS_VERT
        {
            INLINE,
            MARGIN,
            PAGE,
            PARA
        };
        private static readonly Dictionary<POS_VERT, VerticalRelativePositionValues> mapVertPosToOpenXml;

        /// <summary>
        /// Alignment keywords written into the align elements; OFFSET has no entry, so these are
        /// looked up only for the other members.
        /// </summary>
        private static readonly Dictionary<ALIGN_HORZ, string> mapAlignHorzToOpenXml;
        private static readonly Dictionary<ALIGN_VERT, string> mapAlignVertToOpenXml;

        /// <summary>
        /// How the extent is derived: BITMAP from pixel size and DPI, SPECIFIED from both given
        /// sides, HEIGHT and WIDTH from one given side scaled by the image's aspect ratio, FILL
        /// from fillWidth with a scaled height.
        /// </summary>
        public enum SIZE
        {
            BITMAP,
            SPECIFIED,
            HEIGHT,
            WIDTH,
            FILL
        }

        /// <summary>
        /// INLINE yields a wp:inline drawing; the other values yield a wp:anchor with the matching
        /// wrap element, and BEHIND also sets behindDoc.
        /// </summary>
        public enum WRAP
        {
            INLINE,
            SQUARE,
            FRONT,
            BEHIND
        }

        /// <summary>
        /// Shared source of the numeric suffix appended to picture names in CreatePict.
        /// </summary>
        private static readonly Random rand = new Random();

        /// <summary>
        /// Creates an OpenXML Drawing for this bitmap so it can be put in an OpenXML document.  This Drawing will be
        /// wider (no larger than fillWidth) than the bitmap.
        /// </summary>
        /// <param name="tag">image tag</param>
        /// <param name="bmp">picture to insert (or null)</param>
        /// <param name="fillWidth">if map-size = fill-width, max drawing width</param>
        /// <returns></returns>
        public static string CreatePict(BaseTag tag, System.Drawing.Bitmap bmp, int fillWidth)
        {
            // Set only when the built-in placeholder replaces a null bitmap, so the finally block
            // disposes that placeholder and never the caller's bitmap; the caller keeps ownership
            // of any bitmap it passes.
            bool disposeBmp = false;
            try
            {
                if (bmp == null)
                {
                    // A null bitmap is replaced by the built-in placeholder picture so a drawing
                    // can still be produced.
                    bmp = global::ElraNo.Resources.CommonBitmaps.photo_scenery;
                    disposeBmp = true;
                }

                int height = bmp.Height;
                int width = bmp.Width;
                // GetExtension throws for formats it does not list, so an unsupported image fails
                // here before any document is built.
                string extension = GetExtension(bmp);
                // The name is the tag's display text made file-safe plus a random number from 0 to
                // 9998; the suffix only varies the name and its uniqueness is not checked.
                string name = string.Format("{0}{1}", FileUtils.MakeValidFileName(tag.toDisplay(OptionsServer.IntDisplaySelect), true), rand.Next(9999));
                string filename = name + "." + extension;

                // The full tag text is stored as the drawing description so that
                // CreatePict(Drawing) can recover the tag later.
                string fulltag = tag.toText();

                // Parses size and placement from the same tag; fillWidth is passed through so
                // fill-width uses the same maximum.
                PictHandler pict = new PictHandler(tag, fillWidth);
                long lwidth, lheight;
                // All sizes here are EMUs: 12700 per point, with 20 twips per point, so twip
                // values are divided by 20 before being multiplied.
                switch (pict.Size)
                {
                    // Example: a 300-pixel-wide bitmap at 96 DPI gives 300*72/96 = 225 points,
                    // times 12700 = 2,857,500 EMU.
                    case SIZE.BITMAP:
                        lwidth = (long)(width * 72 / bmp.HorizontalResolution * 12700);
                        lheight = (long)(height * 72 / bmp.VerticalResolution * 12700);
                        break;
                    // Example: fillWidth 9360 twips is 468 points, or 5,943,600 EMU; an 800x600
                    // bitmap then gets a height of 5,943,600*600/800 = 4,457,700 EMU.
                    case SIZE.FILL:
                        lwidth = (long)(fillWidth / 20f * 12700);
                        lheight = (long)((float)(lwidth * height) / width);
                        break;
                    // Example: width 2880 twips is 144 points, or 1,828,800 EMU; the bitmap's
                    // shape is ignored, so the picture may be stretched.
                    case SIZE.SPECIFIED:
                        lwidth = (long)(pict.Width / 20f * 12700);
                        lheight = (long)(pict.Height / 20f * 12700);
                        break;
                    // Example: height 1440 twips on a 400x200 bitmap gives a height of 914,400 EMU
                    // and a width of 1440*400/200 = 2880 twips, or 1,828,800 EMU.
                    case SIZE.HEIGHT:
                        lheight = (long)(pict.Height / 20f * 12700);
                        lwidth = (long)((float)(pict.Height * width) / height / 20f * 12700);
                        break;
                    // The width is fixed and the height follows the bitmap's aspect ratio,
                    // mirroring the height case.
                    case SIZE.WIDTH:
                        lwidth = (long)(pict.Width / 20f * 12700);
                        lheight = (long)((float)(pict.Width * height) / width / 20f * 12700);
                        break;
                    // Every SIZE member is handled above, so this is reached only for a value
                    // outside the enum.
                    default:
                        throw new ApplicationException("Unknown bitmap size setting: " + pict.Size);
                }

                // A zero or negative result, such as specified-width with a missing width
                // attribute, falls back to the bitmap's own size computed as in the BITMAP case.
                if ((lwidth <= 0) || (lheight <= 0))
                {
                    Trap.trap();
                    lwidth = (long)(width * 72 / bmp.HorizontalResolution * 12700);
                    lheight = (long)(height * 72 / bmp.VerticalResolution * 12700);
                }

                // Hands the EMU extent to the private builder, which returns the finished XML
                // text.
                return CreatePict(bmp, pict, fulltag, name, filename, lwidth, lheight);
            }
            finally
            {
                if (disposeBmp)
                    bmp.Dispose();
            }
        }

        /// <summary>
        /// Builds a temporary DOCX in memory that holds one paragraph with the picture, then
        /// returns the package converted to XML text by OpenXmlUtils. The width and height
        /// arguments are EMUs.
        /// </summary>
        private static string CreatePict(System.Drawing.Image bmp, PictHandler pict, string fulltag, string name, string filename, long width, long height)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Create(memoryStream, WordprocessingDocumentType.Document))
                {
                    // Add a main document part. 
                    MainDocumentPart mainDocumentPart1 = wordprocessingDocument.AddMainDocumentPart();

                    // Create the document structure.
                    if (pict.Wrap == WRAP.INLINE)
                        GenerateInlineImageMainDocument(mainDocumentPart1, fulltag, name, filename, width, height);
                    else
                        GeneratePositionedImageMainDocument(mainDocumentPart1, pict, fulltag, name, filename, width, height);

                    // The relationship id rId4 must match the Blip Embed value hard-coded in both
                    // generators; otherwise the picture would point at no image part.
                    WriteImagePart(mainDocumentPart1, bmp, "rId4");

                    // Validation runs on the finished document, after the image part has been
                    // added.
                    OpenXmlUtils.Validate(wordprocessingDocument);

                    // Closing writes the package into memoryStream, and only after that is the
                    // stream complete; it is then rewound so the conversion reads it from the
                    // start.
                    wordprocessingDocument.Close();
                    memoryStream.Position = 0;
                    return OpenXmlUtils.ToOpenXml(memoryStream, CombinedDocument.FILE_TYPE.DOCX).ToString();
                }
            }
        }

        /// <summary>
        /// Adds an image part under the given relationship id and copies the image into it,
        /// choosing the declared content type from the image's raw format.
        /// </summary>
        private static void WriteImagePart(OpenXmlPartContainer mainDocumentPart1, System.Drawing.Image bmp, string id)
        {
            ImagePart imagePart1;
            // fmt is the format the bytes are saved in; it differs from the raw format only for
            // metafiles.
            System.Drawing.Imaging.ImageFormat fmt = bmp.RawFormat;
            if (bmp.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Bmp.Guid)
            {
                imagePart1 = mainDocumentPart1.AddNewPart<ImagePart>("image/bmp", id);
            }
            else if (bmp.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Gif.Guid)
            {
                imagePart1 = mainDocumentPart1.AddNewPart<ImagePart>("image/gif", id);
            }
            else if (bmp.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
            {
                imagePart1 = mainDocumentPart1.AddNewPart<ImagePart>("image/jpeg", id);
            }
            else if (bmp.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Tiff.Guid)
            {
                imagePart1 = mainDocumentPart1.AddNewPart<ImagePart>("image/tiff", id);
            }
            else if ((bmp.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Emf.Guid) || (bmp.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Wmf.Guid))
            {
                // EMF and WMF images are re-encoded as PNG and declared as image/png.
                imagePart1 = mainDocumentPart1.AddNewPart<ImagePart>("image/png", id);
                fmt = System.Drawing.Imaging.ImageFormat.Png;
            }
            else
            {
                Trap.trap(bmp.RawFormat.Guid != System.Drawing.Imaging.ImageFormat.Png.Guid);
                // Any other format, PNG included, is declared as image/png.
                imagePart1 = mainDocumentPart1.AddNewPart<ImagePart>("image/png", id);
            }

            using (MemoryStream strm = new MemoryStream())
            {
                // Save leaves the stream at its end, so it is rewound before FeedData copies it
                // into the part; without the rewind nothing would be copied.
                bmp.Save(strm, fmt);
                strm.Position = 0;
                imagePart1.FeedData(strm);
            }
        }

        // Generate the inline document.
        private static void GenerateInlineImageMainDocument(MainDocumentPart mainDocumentPart1, string fulltag, string name, string filename, long width, long height)
        {
            // Builds the document, body, paragraph, run and drawing around a wp:inline with zero
            // text distances; every element is created first, and the tree is then assembled from
            // the innermost element outward.
            var document = new Document();
            var body = new Body();
            var paragraph = new DocumentFormat.OpenXml.Wordprocessing.Paragraph();
            var run = new DocumentFormat.OpenXml.Wordprocessing.Run();
            var drawing = new DocumentFormat.OpenXml.Wordprocessing.Drawing();
            var inline = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline()
            {
                DistanceFromTop = ((UInt32Value)0U),
                DistanceFromBottom = ((UInt32Value)0U),
                DistanceFromLeft = ((UInt32Value)0U),
                DistanceFromRight = ((UInt32Value)0U)
            };

            var extent = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent()
            {
                Cx = width,
                Cy = height
            };

            var effectExtent = new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent()
            {
                LeftEdge = 0L,
                TopEdge = 0L,
                RightEdge = 0L,
                BottomEdge = 0L
            };
            // Id 1 is the only drawing id in this one-picture document, and the description
            // carries the tag text for later recovery.
            var docProperties = new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties()
            {
                Id = ((UInt32Value)1U),
                Name = name,
                Description = fulltag
            };

            var nonVisualGraphicFrameDrawingProperties = new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties();
            // Locks the aspect ratio so that resizing the picture in Word keeps its shape.
            GraphicFrameLocks graphicFrameLocks = new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks()
            {
                NoChangeAspect = true
            };

            nonVisualGraphicFrameDrawingProperties.Append(graphicFrameLocks);

            var graphic = new DocumentFormat.OpenXml.Drawing.Graphic();
            // The picture URI marks the graphicData as holding a pic:pic element.
            var graphicData = new DocumentFormat.OpenXml.Drawing.GraphicData()
            {
                Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture"
            };

            var picture = new DocumentFormat.OpenXml.Drawing.Pictures.Picture();

            var nonVisualPictureProperties = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties();
            // The non-visual name is the generated file name with its extension, while
            // DocProperties gets the name without one.
            var nonVisualDrawingProperties = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties()
            {
                Id = ((UInt32Value)0U),
                Name = filename
            };

            var nonVisualPictureDrawingProperties = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties();

            nonVisualPictureProperties.Append(nonVisualDrawingProperties);
            nonVisualPictureProperties.Append(nonVisualPictureDrawingProperties);

            var blipFill = new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill();
            // Embed rId4 is the relationship id that CreatePict gives to WriteImagePart.
            var blip1 = new DocumentFormat.OpenXml.Drawing.Blip()
            {
                Embed = "rId4",
                CompressionState = BlipCompressionValues.Print
            };
            // Stretch with an empty fill rectangle scales the image to fill the whole extent.
            var stretch = new DocumentFormat.OpenXml.Drawing.Stretch();
            var fillRectangle1 = new DocumentFormat.OpenXml.Drawing.FillRectangle();

            stretch.Append(fillRectangle1);

            blipFill.Append(blip1);
            blipFill.Append(stretch);

            var shapeProperties = new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties();

            var transform2D = new DocumentFormat.OpenXml.Drawing.Transform2D();
            var offset = new DocumentFormat.OpenXml.Drawing.Offset()
            {
                X = 0L,
                Y = 0L
            };
            // The shape extents repeat the wp:extent size; UpdatePicture later writes both of them
            // together so they stay equal.
            var extents = new DocumentFormat.OpenXml.Drawing.Extents()
            {
                Cx = width,
                Cy = height
            };

            transform2D.Append(offset);
            transform2D.Append(extents);

            var presetGeometry = new DocumentFormat.OpenXml.Drawing.PresetGeometry()
            {
                Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle
            };
            var adjustValueList = new DocumentFormat.OpenXml.Drawing.AdjustValueList();

            presetGeometry.Append(adjustValueList);

            shapeProperties.Append(transform2D);
            shapeProperties.Append(presetGeometry);

            picture.Append(nonVisualPictureProperties);
            picture.Append(blipFill);
            picture.Append(shapeProperties);

            graphicData.Append(picture);

            graphic.Append(graphicData);

            // Children are appended in the order the schema requires for wp:inline (extent,
            // effectExtent, docPr, cNvGraphicFramePr, graphic); validation depends on this order.
            inline.Append(extent);
            inline.Append(effectExtent);
            inline.Append(docProperties);
            inline.Append(nonVisualGraphicFrameDrawingProperties);
            inline.Append(graphic);

            drawing.Append(inline);
            run.Append(drawing);
            paragraph.Append(run);

            body.Append(paragraph);
            document.Append(body);
            mainDocumentPart1.Document = document;
        }

        // Generate the Document.
        private static void GeneratePositionedImageMainDocument(MainDocumentPart mainDocumentPart1, PictHandler pict, string fulltag,
            string name, string filename, long width, long height)
        {
            // Builds the same picture tree as the inline version, wrapped in a wp:anchor whose
            // position and wrap come from pict.
            var document = new Document();
            var body = new Body();
            var paragraph = new DocumentFormat.OpenXml.Wordprocessing.Paragraph();
            var run = new DocumentFormat.OpenXml.Wordprocessing.Run();
            var drawing = new DocumentFormat.OpenXml.Wordprocessing.Drawing();

            // RelativeHeight is fixed at 1234 for every picture made here, and BehindDoc is true
            // only for BEHIND wrap.
            Anchor anchor = new Anchor() { DistanceFromTop = (UInt32Value)0U, DistanceFromBottom = (UInt32Value)0U, DistanceFromLeft = (UInt32Value)0U, DistanceFromRight = (UInt32Value)0U, SimplePos = false, RelativeHeight = (UInt32Value)1234U, BehindDoc = (pict.Wrap == WRAP.BEHIND), Locked = false, LayoutInCell = true, AllowOverlap = true };

            // SimplePos is false, so this point is not used and the positionH and positionV
            // elements place the picture.
            SimplePosition simplePosition1 = new SimplePosition() { X = 0L, Y = 0L };
            var horizontalPosition1 = new global::DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalPosition();
            // Writes out the same mapping as mapHorzPosToOpenXml.
            switch (pict.PosHorz)
            {
                case POS_HORZ.COLUMN:
                    horizontalPosition1.RelativeFrom = HorizontalRelativePositionValues.Column;
                    break;
                case POS_HORZ.INLINE:
                    horizontalPosition1.RelativeFrom = HorizontalRelativePositionValues.Character;
                    break;
                case POS_HORZ.MARGIN:
                    horizontalPosition1.RelativeFrom = HorizontalRelativePositionValues.Margin;
                    break;
                case POS_HORZ.PAGE:
                    horizontalPosition1.RelativeFrom = HorizontalRelativePositionValues.Page;
                    break;
            }
            // An alignment keyword is written instead of an offset; only OFFSET uses Left,
            // converted from twips to EMUs, so Left 720 becomes 457,200.
            switch (pict.AlignHorz)
            {
                case ALIGN_HORZ.LEFT:
                    horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment("left"));
                    break;
                case ALIGN_HORZ.CENTER:
                    horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment("center"));
                    break;
                case ALIGN_HORZ.RIGHT:
                    horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment("right"));
                    break;
                default:
                    horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset(Convert.ToString(TwipsToEmu(pict.Left))));
                    break;
            }
            var verticalPosition1 = new global::DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalPosition();
            switch (pict.PosVert)
            {
                case POS_VERT.INLINE:
                    verticalPosition1.RelativeFrom = VerticalRelativePositionValues.Line;
                    break;
                case POS_VERT.MARGIN:
                    verticalPosition1.RelativeFrom = VerticalRelativePositionValues.Margin;
                    break;
                case POS_VERT.PAGE:
                    verticalPosition1.RelativeFrom = VerticalRelativePositionValues.Page;
                    break;
                case POS_VERT.PARA:
                    verticalPosition1.RelativeFrom = VerticalRelativePositionValues.Paragraph;
                    break;
            }
            // Vertical placement follows the same rule: OFFSET places the picture Top twips from
            // the chosen reference.
            switch (pict.AlignVert)
            {
                case ALIGN_VERT.TOP:
                    verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment("top"));
                    break;
                case ALIGN_VERT.CENTER:
                    verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment("center"));
                    break;
                case ALIGN_VERT.BOTTOM:
                    verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment("bottom"));
                    break;
                default:
                    verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset(Convert.ToString(TwipsToEmu(pict.Top))));
                    break;
            }
            Extent extent1 = new Extent() { Cx = width, Cy = height };
            EffectExtent effectExtent1 = new EffectExtent() { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L };
            DocProperties docProperties1 = new DocProperties() { Id = (UInt32Value)1U, Name = name, Description = fulltag };
            var nonVisualGraphicFrameDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties();
            GraphicFrameLocks graphicFrameLocks1 = new GraphicFrameLocks() { NoChangeAspect = true };
            graphicFrameLocks1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
            nonVisualGraphicFrameDrawingProperties1.Append(graphicFrameLocks1);
            var graphic1 = new DocumentFormat.OpenXml.Drawing.Graphic();
            graphic1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
            var graphicData1 = new DocumentFormat.OpenXml.Drawing.GraphicData() { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" };
            var picture1 = new DocumentFormat.OpenXml.Drawing.Pictures.Picture();
            picture1.AddNamespaceDeclaration("pic", "http://schemas.openxmlformats.org/drawingml/2006/picture");
            var nonVisualPictureProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties();
            var nonVisualDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties() { Id = (UInt32Value)0U, Name = filename };
            var nonVisualPictureDrawingProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties();
            nonVisualPictureProperties1.Append(nonVisualDrawingProperties1);
            nonVisualPictureProperties1.Append(nonVisualPictureDrawingProperties1);
            var blipFill1 = new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill();
            DocumentFormat.OpenXml.Drawing.Blip blip1 = new DocumentFormat.OpenXml.Drawing.Blip() { Embed = "rId4", CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print };
            DocumentFormat.OpenXml.Drawing.Stretch stretch1 = new DocumentFormat.OpenXml.Drawing.Stretch();
            DocumentFormat.OpenXml.Drawing.FillRectangle fillRectangle1 = new DocumentFormat.OpenXml.Drawing.FillRectangle();
            stretch1.Append(fillRectangle1);
            blipFill1.Append(blip1);
            blipFill1.Append(stretch1);
            var shapeProperties1 = new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties();
            var transform2D1 = new DocumentFormat.OpenXml.Drawing.Transform2D();
            DocumentFormat.OpenXml.Drawing.Offset offset1 = new DocumentFormat.OpenXml.Drawing.Offset() { X = 0L, Y = 0L };
            DocumentFormat.OpenXml.Drawing.Extents extents1 = new DocumentFormat.OpenXml.Drawing.Extents() { Cx = width, Cy = height };
            transform2D1.Append(offset1);
            transform2D1.Append(extents1);
            DocumentFormat.OpenXml.Drawing.PresetGeometry presetGeometry1 = new DocumentFormat.OpenXml.Drawing.PresetGeometry() { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle };
            DocumentFormat.OpenXml.Drawing.AdjustValueList adjustValueList1 = new DocumentFormat.OpenXml.Drawing.AdjustValueList();
            presetGeometry1.Append(adjustValueList1);
            shapeProperties1.Append(transform2D1);
            shapeProperties1.Append(presetGeometry1);
            picture1.Append(nonVisualPictureProperties1);
            picture1.Append(blipFill1);
            picture1.Append(shapeProperties1);
            graphicData1.Append(picture1);
            graphic1.Append(graphicData1);
            // Anchor children follow schema order: simplePos, positionH, positionV, extent,
            // effectExtent, one wrap element, docPr, cNvGraphicFramePr, graphic.
            anchor.Append(simplePosition1);
            anchor.Append(horizontalPosition1);
            anchor.Append(verticalPosition1);
            anchor.Append(extent1);
            anchor.Append(effectExtent1);
            // Exactly one wrap element is added for every WRAP value. CreatePict sends INLINE to
            // the inline generator, but INLINE still gets a through-wrap here.
            switch (pict.Wrap)
            {
                case WRAP.INLINE:
                    Trap.trap();
                    // drop through to inline object
                    anchor.Append(new WrapThrough() { WrapText = WrapTextValues.BothSides });
                    break;
                case WRAP.SQUARE:
                    anchor.Append(new WrapSquare() { WrapText = WrapTextValues.BothSides });
                    break;
                case WRAP.FRONT:
                // Front and behind both use wrapNone; the BehindDoc flag set above decides which
                // side of the text the picture lands on.
                case WRAP.BEHIND:
                    anchor.Append(new WrapNone());
                    break;
            }
            anchor.Append(docProperties1);
            anchor.Append(nonVisualGraphicFrameDrawingProperties1);
            anchor.Append(graphic1);
            drawing.Append(anchor);
            run.Append(drawing);
            paragraph.Append(run);
            body.Append(paragraph);
            document.Append(body);
            mainDocumentPart1.Document = document;
        }

        /// <summary>
        /// Given the openXml for a Drawing, replace the image with a new one. If there is no image it won't update it
        /// so the image MUST be supplied.
        /// </summary>
        /// <param name="openXmlDrawing">current OpenXml for the drawing</param>
        /// <param name="picture">new image for the Drawing</param>
        /// <param name="fullTag">if true, alignment tags updated too</param>
        /// <returns>OpenXml for new Drawing</returns>
        public string UpdatePicture(string openXmlDrawing, System.Drawing.Image picture, bool fullTag)
        {
            // Loads the drawing XML into an in-memory package so it can be edited through the SDK.
            using (CombinedDocument cd = OpenXmlUtils.ToOpenXml(openXmlDrawing, CombinedDocument.FILE_TYPE.DOCX, true))
            {
                // Only the first drawing is edited, and with no drawing the input comes back
                // unchanged.
                Drawing drawing = cd.Docx.MainDocumentPart.Document.Descendants<Drawing>().FirstOrDefault();

                if (drawing == null)
                {
                    Trap.trap();
                    return openXmlDrawing;
                }

                // first, update the settings (tag)
                DocProperties docProperties1 = drawing.Descendants<DocProperties>().First();
                // Writes the current tag text into the description so the drawing carries its
                // latest settings.
                docProperties1.Description = tag.toText();

                int width, height;
                Stream imageStream = null;

                // if there's no image supplied (we shouldn't ever be called this way, but just in case)...
                if (picture != null)
                {
                    // write the new image to this file
                    Blip blip1 = drawing.Descendants<Blip>().First();
                    // All image parts are removed, and the new image is added under the Blip's
                    // existing relationship id, so the Blip still resolves without being changed.
                    cd.Docx.MainDocumentPart.DeleteParts(cd.Docx.MainDocumentPart.ImageParts);
                    WriteImagePart(cd.Docx.MainDocumentPart, picture, blip1.Embed.Value);
                }
                else
                {
                    // get the image that exists
                    imageStream = cd.Docx.MainDocumentPart.ImageParts.First().GetStream();
                    picture = System.Drawing.Image.FromStream(imageStream);
                }

                // Sizes here are computed in twips and converted to EMUs below, whereas CreatePict
                // works in EMUs directly.
                switch (size)
                {
                    // Example: 300 pixels at 96 DPI gives 300*1440/96 = 4500 twips.
                    case SIZE.BITMAP:
                        width = (int)(picture.Width * 1440 / picture.HorizontalResolution);
                        height = (int)(picture.Height * 1440 / picture.VerticalResolution);
                        break;
                    case SIZE.SPECIFIED:
                        width = this.width;
                        height = this.height;
                        break;
                    // Integer arithmetic: height 1440 on a 400x200 picture gives a width of
                    // 1440*400/200 = 2880 twips.
                    case SIZE.HEIGHT:
                        height = this.height;
                        width = this.height * picture.Width / picture.Height;
                        break;
                    case SIZE.WIDTH:
                        width = this.width;
                        height = this.width * picture.Height / picture.Width;
                        break;
                    // The constructor set width to fillWidth for fill-width tags, so the height
                    // here is scaled from that same width.
                    case SIZE.FILL:
                        width = this.fillWidth;
                        height = this.width * picture.Height / picture.Width;
                        break;
                    default:
                        throw new ApplicationException("Unknown bitmap size setting: " + size);
                }

                if (imageStream != null)
                {
                    picture.Dispose();
                    imageStream.Dispose();
                }

                // update the Drawing
                Extent extent1 = drawing.Descendants<Extent>().First();
                Extents extents1 = drawing.Descendants<Extents>().First();
                extent1.Cx = extents1.Cx = TwipsToEmu(width);
                extent1.Cy = extents1.Cy = TwipsToEmu(height);

                // if a full tag, the Drawing may be an Anchored drawing with positioning.
                if (fullTag && (drawing.Descendants<Anchor>().Count() == 1))
                {
                    Anchor anchor1 = drawing.Descendants<Anchor>().First();

                    // INLINE has no case, so an anchor keeps its current wrap when the tag asks
                    // for inline.
                    switch (wrap)
                    {
                        case WRAP.SQUARE:
                            // no change?
                            if (anchor1.Descendants<WrapSquare>().Any())
                                break;
                            // Every other wrap kind is removed first so the anchor ends up with a
                            // single wrap element, inserted right after effectExtent as the schema
                            // orders it.
                            anchor1.RemoveAllChildren<WrapNone>();
                            anchor1.RemoveAllChildren<WrapPolygon>();
                            anchor1.RemoveAllChildren<WrapThrough>();
                            anchor1.RemoveAllChildren<WrapTight>();
                            anchor1.RemoveAllChildren<WrapTopBottom>();
                            anchor1.InsertAfter(new WrapSquare() { WrapText = WrapTextValues.BothSides }, anchor1.EffectExtent);
                            break;
                        case WRAP.FRONT:
                        case WRAP.BEHIND:
                            // no change?
                            if (anchor1.Descendants<WrapNone>().Any())
                                break;
                            // Front and behind get the same replacement, leaving a single
                            // wrapNone.
                            anchor1.RemoveAllChildren<WrapSquare>();
                            anchor1.RemoveAllChildren<WrapPolygon>();
                            anchor1.RemoveAllChildren<WrapThrough>();
                            anchor1.RemoveAllChildren<WrapTight>();
                            anchor1.RemoveAllChildren<WrapTopBottom>();
                            anchor1.InsertAfter(new WrapNone(), anchor1.EffectExtent);
                            break;
                    }

                    DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalPosition horizontalPosition1 = anchor1.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalPosition>().First();
                    // The reference is always reset from the tag, whether or not the alignment
                    // changes.
                    horizontalPosition1.RelativeFrom = mapHorzPosToOpenXml[posHorz];
                    if (alignHorz != ALIGN_HORZ.OFFSET)
                    {
                        // we horizontal relative align
                        DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment he = horizontalPosition1.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment>().FirstOrDefault();
                        // When the anchor held an offset instead, the offset is removed and an
                        // empty align element is appended to receive the keyword.
                        if (he == null)
                        {
                            Trap.trap();
                            horizontalPosition1.RemoveAllChildren<DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset>();
                            he = new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment();
                            horizontalPosition1.Append(he);
                        }

                        he.Text = mapAlignHorzToOpenXml[alignHorz];
                    }
                    else
                    {
                        // we absolutely offset
                        DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset ho = horizontalPosition1.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset>().FirstOrDefault();
                        // When the anchor was aligned, that alignment is dropped and a new offset
                        // element takes its place.
                        if (ho == null)
                        {
                            Trap.trap();
                            horizontalPosition1.RemoveAllChildren<DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment>();
                            ho = new DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset();
                            horizontalPosition1.Append(ho);
                        }

                        // Left values at or below -999990 are written as offset 0; other values
                        // are converted from twips, so 1440 becomes 914,400 EMU.
                        ho.Text = Convert.ToString(TwipsToEmu(left <= -999990 ? 0 : left));
                    }

                    var verticalPosition1 = anchor1.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalPosition>().First();
                    // The vertical reference, alignment and offset follow the same rules as the
                    // horizontal ones above.
                    verticalPosition1.RelativeFrom = mapVertPosToOpenXml[posVert];
                    if (alignVert != ALIGN_VERT.OFFSET)
                    {
                        // we vertically relative align
                        DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment va = verticalPosition1.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment>().FirstOrDefault();
                        if (va == null)
                        {
                            Trap.trap();
                            verticalPosition1.RemoveAllChildren<DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset>();
                            va = new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment();
                            verticalPosition1.Append(va);
                        }

                        va.Text = mapAlignVertToOpenXml[alignVert];
                    }
                    else
                    {
                        // we absolutely offset
                        DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset vo = verticalPosition1.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset>().FirstOrDefault();
                        if (vo == null)
                        {
                            Trap.trap();
                            verticalPosition1.RemoveAllChildren<DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment>();
                            vo = new DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset();
                            verticalPosition1.Append(vo);
                        }

                        // Top values at or below -999990 become 0, as for left.
                        vo.Text = Convert.ToString(TwipsToEmu(top <= -999990 ? 0 : top));
                    }
                }
                // Validation runs before Close, which writes the edits into cd.Stream so they can
                // be converted back to XML.
                cd.Validate();

                cd.Docx.Close();
                XDocument xd = OpenXmlUtils.ToOpenXml(cd.Stream, CombinedDocument.FILE_TYPE.DOCX);
                return xd.ToString();
            }
        }

        /// <summary>
        /// Converts a Drawing to a Positioned Drawiung.
        /// </summary>
        /// <param name="openXmlDrawing">Drawing to convert</param>
        /// <param name="relativeHeight">If multiple Drawings overlap, higher number ones on top. Really not necessary since Word allows you to re-order itme.</param>
        /// <param name="behindDoc">Whether to put Drawing behind document (might as well use wrap = behind in same case)</param>
        /// <param name="posHorz">The reference for the requested horizontal location</param>
        /// <param name="alignHorz">How to align the horizontal position</param>
        /// <param name="posVert">The reference for the requested vertical location</param>
        /// <param name="alignVert">How to align the vertical position</param>
        /// <param name="wrap">How text will wrap around the image</param>
        /// <returns></returns>
        public static string ConvertToPositioned(string openXmlDrawing, int relativeHeight, bool behindDoc,
            POS_HORZ posHorz, int alignHorz, POS_VERT posVert, int alignVert, WRAP wrap)
        {
            // Takes the first drawing, which must hold a wp:inline, and rebuilds it as a wp:anchor
            // that reuses the inline's extent, effect extent, properties and graphic.
            using (CombinedDocument cd = OpenXmlUtils.ToOpenXml(openXmlDrawing, CombinedDocument.FILE_TYPE.DOCX, true))
            {
                var drawing = cd.Docx.MainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Wordprocessing.Drawing>().First();
                var inline = drawing.Inline;
                // The inline is detached first; its children stay attached to it and are moved
                // into the anchor below.
                inline.Remove();
                // Text distances are copied from the inline, while relativeHeight and behindDoc
                // come from the caller.
                DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor anchor = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor() { DistanceFromTop = inline.DistanceFromTop, DistanceFromBottom = inline.DistanceFromBottom, DistanceFromLeft = inline.DistanceFromLeft, DistanceFromRight = inline.DistanceFromRight, SimplePos = false, RelativeHeight = (UInt32Value)(uint)relativeHeight, BehindDoc = behindDoc, Locked = false, LayoutInCell = true, AllowOverlap = true };

                DocumentFormat.OpenXml.Drawing.Wordprocessing.SimplePosition simplePosition1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.SimplePosition() { X = 0L, Y = 0L };

                DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalPosition horizontalPosition1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalPosition() { RelativeFrom = mapHorzPosToOpenXml[posHorz] };
                // Three specific values select an alignment keyword; any other value at or below
                // -999990 becomes offset 0, and every remaining value is a twip offset, so 720
                // becomes 457,200 EMU.
                switch (alignHorz)
                {
                    case -999998:
                        horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment("left"));
                        break;
                    case -999995:
                        horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment("center"));
                        break;
                    case -999996:
                        horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.HorizontalAlignment("right"));
                        break;
                    default:
                        horizontalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset(Convert.ToString(TwipsToEmu(alignHorz <= -999990 ? 0 : alignHorz))));
                        break;
                }

                DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalPosition verticalPosition1 = new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalPosition() { RelativeFrom = mapVertPosToOpenXml[posVert] };
                // Vertical placement follows the same scheme with its own three keyword values.
                switch (alignVert)
                {
                    case -999999:
                        verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment("top"));
                        break;
                    case -999995:
                        verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment("center"));
                        break;
                    case -999997:
                        verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.VerticalAlignment("bottom"));
                        break;
                    default:
                        verticalPosition1.Append(new DocumentFormat.OpenXml.Drawing.Wordprocessing.PositionOffset(Convert.ToString(TwipsToEmu(alignVert <= -999990 ? 0 : alignVert))));
                        break;
                }

                anchor.Append(simplePosition1);
                anchor.Append(horizontalPosition1);
                anchor.Append(verticalPosition1);
                // Each child is moved rather than copied, in schema order, with the wrap element
                // placed between effectExtent and docPr.
                MoveElement(anchor, inline.Extent);
                MoveElement(anchor, inline.EffectExtent);
                // Wrap handling matches GeneratePositionedImageMainDocument.
                switch (wrap)
                {
                    case WRAP.INLINE:
                        Trap.trap();
                        // drop through to inline object
                        anchor.Append(new WrapThrough() { WrapText = WrapTextValues.BothSides });
                        break;
                    case WRAP.SQUARE:
                        anchor.Append(new WrapSquare() { WrapText = WrapTextValues.BothSides });
                        break;
                    case WRAP.FRONT:
                    case WRAP.BEHIND:
                        anchor.Append(new WrapNone());
                        break;
                }
                MoveElement(anchor, inline.DocProperties);
                MoveElement(anchor, inline.NonVisualGraphicFrameDrawingProperties);
                MoveElement(anchor, inline.Graphic);

                // The emptied drawing now holds only the anchor.
                drawing.Append(anchor);

                cd.Validate();

                cd.Docx.Close();
                XDocument xd = OpenXmlUtils.ToOpenXml(cd.Stream, CombinedDocument.FILE_TYPE.DOCX);
                return xd.ToString();
            }
        }

        /// <summary>
        /// Detaches the element before appending it, because the SDK will not append an element
        /// that still has a parent.
        /// </summary>
        private static void MoveElement(DocumentFormat.OpenXml.OpenXmlElement parent, DocumentFormat.OpenXml.OpenXmlElement element)
        {
            element.Remove();
            parent.Append(element);
        }


        /// <summary>
        /// Maps the image's raw format to a file extension for generated names; any format not
        /// listed throws ApplicationException.
        /// </summary>
        public static string GetExtension(System.Drawing.Image image)
        {
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Bmp.Guid)
                return "bmp";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Emf.Guid)
                return "emf";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Exif.Guid)
                return "exif";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Gif.Guid)
                return "gif";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Icon.Guid)
                return "ico";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                return "jpg";
            // In-memory bitmaps report MemoryBmp and get the dib extension.
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.MemoryBmp.Guid)
                return "dib";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Png.Guid)
                return "png";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Tiff.Guid)
                return "tif";
            if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Wmf.Guid)
                return "wmf";

            throw new ApplicationException("unknown format " + image.RawFormat);
        }

        /// <summary>
        /// Gets whether this OpenXml part has a IO image in it.
        /// </summary>
        /// <param name="openXml"></param>
        /// <returns></returns>
        public static bool OpenXmlPartHasDrawing(string openXml)
        {
            // Parses the XML and reports whether any Drawing element exists anywhere in the main
            // document.
            using (CombinedDocument cd = OpenXmlUtils.ToOpenXml(openXml, CombinedDocument.FILE_TYPE.DOCX, true))
            {
                var drawing = cd.Docx.MainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Wordprocessing.Drawing>().FirstOrDefault();
                return (drawing != null);
            }
        }

        /// <summary>
        /// Convert OpenXml EMUs to windward TWIPS (converting from a string)
        /// </summary>
        /// <param name="value">EMU value (from OpenXml)</param>
        /// <returns>TWIP value</returns>
        public static int EmuToTwips(string value)
        {
            // float.Parse throws on text that is not a number.
            return EmuToTwips(float.Parse(value));
        }

        /// <summary>
        /// 914400 EMU and 1440 twips each make an inch, so one twip is 635 EMU; adding .5 before
        /// truncating rounds positive values to the nearest twip, so 914,400 gives 1440 and 1000
        /// EMU (about 1.57 twips) gives 2.
        /// </summary>
        public static int EmuToTwips(float emu)
        {
            return (int)(emu * 1440f / 914400f + .5f);
        }
        /// <summary>
        /// Uses float arithmetic and then truncates: one twip gives 635.5, which becomes 635, and
        /// 1440 twips gives 914,400.
        /// </summary>
        public static long TwipsToEmu(int twips)
        {
            float l = twips * 914400f / 1440f + .5f;
            return (long)l;
        }
    }
}
