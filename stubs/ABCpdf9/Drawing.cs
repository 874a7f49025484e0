// Stand-in for WebSupergoo ABCpdf 9's Drawing namespace (not served): a PDF document of pages, each
// with a drawing surface that measures in points from its top-left corner, as 017's report draws
// its pictures; it shares its pages with the document's Doc, and PDFsharp writes the file.
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfColor = PdfSharp.Drawing.XColor;
using PdfImage = PdfSharp.Drawing.XImage;
using PdfSharp.Pdf;

namespace WebSupergoo.ABCpdf9.Drawing
{
    public class PDFDocument : IDisposable
    {
        public Doc Doc { get; } = new Doc();

        /// <summary> Adds a page after the others; the Doc writes on it from then on. </summary>
        public Page AddPage() => new Page(Doc, Doc.AddPage());

        /// <summary> Writes the PDF, its page contents compressed when asked. </summary>
        public void Save(string path, bool compress) => Doc.Save(pdf => pdf.Save(path), compress);

        /// <summary> Writes the PDF to the stream, which stays open. </summary>
        public void Save(Stream stream, bool compress) => Doc.Save(pdf => pdf.Save(stream, false), compress);

        public void Dispose() => Doc.Dispose();
    }

    public class Page
    {
        internal Page(Doc doc, PdfPage page) => Graphics = new Graphics(doc, page);

        public int Width => (int)Graphics.PdfPage.Width.Point;

        public int Height => (int)Graphics.PdfPage.Height.Point;

        public Graphics Graphics { get; }
    }

    /// <summary>
    /// Draws through the page's document, which it leaves with Pos at its Rect's top-left corner,
    /// where 017's report takes it to be when it places the next section's title.
    /// </summary>
    public class Graphics
    {
        private readonly Doc _doc;

        internal Graphics(Doc doc, PdfPage page)
        {
            _doc = doc;
            PdfPage = page;
        }

        internal PdfPage PdfPage { get; }

        public void DrawImage(Image image, System.Drawing.Rectangle rect)
        {
            _doc.Graphics(PdfPage).DrawImage(image.Picture, rect.X, rect.Y, rect.Width, rect.Height);
            _doc.Pos.SetRaw(_doc.Rect.RawLeft, _doc.Rect.RawTop);
        }

        public void DrawRectangle(Pen pen, System.Drawing.Rectangle rect)
        {
            _doc.Graphics(PdfPage).DrawRectangle(new XPen(pen.Color.Value, pen.Width), rect.X, rect.Y, rect.Width, rect.Height);
            _doc.Pos.SetRaw(_doc.Rect.RawLeft, _doc.Rect.RawTop);
        }
    }

    /// <summary> A picture read from a stream, its size in pixels. </summary>
    public class Image : IDisposable
    {
        private Image(PdfImage picture) => Picture = picture;

        internal PdfImage Picture { get; }

        public int Width => Picture.PixelWidth;

        public int Height => Picture.PixelHeight;

        public static Image FromStream(Stream stream) => new Image(ABCpdf9.XImage.Read(stream));

        public void Dispose() => Picture.Dispose();
    }

    public class Pen
    {
        public Pen(Color color, double width)
        {
            Color = color;
            Width = width;
        }

        internal Color Color { get; }

        internal double Width { get; }
    }

    public struct Color
    {
        private Color(byte red, byte green, byte blue) => Value = PdfColor.FromArgb(red, green, blue);

        internal PdfColor Value { get; }

        public static Color LightGray => new Color(211, 211, 211);
    }
}
