// Stand-in for WebSupergoo ABCpdf 9 (not served): the document that 017's report writes on, with
// only the members that ReportsRibbonBar calls, written from those callers and handing the drawing
// on to PDFsharp, so the report is a real PDF. Coordinates are PDF points from the page's
// bottom-left corner unless TopDown is set; Rect bounds what is added, and setting it moves Pos to
// its top-left corner, where AddText writes next.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace WebSupergoo.ABCpdf9
{
    public enum LanguageType { Unicode, Japanese, ChineseS }

    public static class XSettings
    {
        /// <summary> The stand-in holds no licence and takes no key: every key is refused. </summary>
        public static bool InstallLicense(string license) => false;
    }

    public class XRendering
    {
        /// <summary> Held as set: the stand-in renders no pages to pictures. </summary>
        public double DotsPerInch { get; set; } = 72;
    }

    public class XTextStyle
    {
        public bool Bold { get; set; }
    }

    /// <summary> A colour as text: red, green and blue from 0 to 255, apart by spaces or commas. </summary>
    public class XColor
    {
        internal XColor(string rgb = "0 0 0") => String = rgb;

        internal PdfSharp.Drawing.XColor Value { get; private set; }

        public string String
        {
            get => Value.R + " " + Value.G + " " + Value.B;
            set
            {
                var parts = value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => byte.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                Value = PdfSharp.Drawing.XColor.FromArgb(parts[0], parts[1], parts[2]);
            }
        }
    }

    /// <summary> A point on the document's current page. </summary>
    public class XPoint
    {
        private readonly Doc _doc;
        private double _x, _y;

        internal XPoint(Doc doc) => _doc = doc;

        internal double RawY => _y;

        public double X { get => _x; set => _x = value; }

        public double Y { get => _doc.FromRaw(_y); set => _y = _doc.FromRaw(value); }

        /// <summary> Where the point lies as the page's drawing surface (Page.Graphics) measures: from the top-left corner. </summary>
        public System.Drawing.PointF Point => new System.Drawing.PointF((float)_x, (float)(_doc.PageHeight - _y));

        internal void SetRaw(double x, double y)
        {
            _x = x;
            _y = y;
        }
    }

    /// <summary> A rectangle; its String is "left bottom right top". </summary>
    public class XRect
    {
        private readonly Doc _doc;
        private double _left, _bottom, _right, _top;

        public XRect(string rect) => String = rect;

        internal XRect(Doc doc) => _doc = doc;

        internal double RawLeft => _left;
        internal double RawBottom => _bottom;
        internal double RawRight => _right;
        internal double RawTop => _top;

        public double Left { get => _left; set => Set(value, _bottom, _right, _top); }
        public double Right { get => _right; set => Set(_left, _bottom, value, _top); }
        public double Width { get => _right - _left; set => Set(_left, _bottom, _left + value, _top); }
        public double Height { get => _top - _bottom; set => Set(_left, _bottom, _right, _bottom + value); }
        public double Top { get => FromRaw(_top); set => Set(_left, _bottom, _right, FromRaw(value)); }
        public double Bottom { get => FromRaw(_bottom); set => Set(_left, FromRaw(value), _right, _top); }

        public string String
        {
            get => string.Join(" ", new[] { Left, Bottom, Right, Top }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            set
            {
                var v = value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                Set(v[0], FromRaw(v[1]), v[2], FromRaw(v[3]));
            }
        }

        public void SetRect(XRect rect) => String = rect.String;

        public void Inset(double x, double y) => Set(_left + x, _bottom + y, _right - x, _top - y);

        private double FromRaw(double y) => _doc == null ? y : _doc.FromRaw(y);

        internal void Set(double left, double bottom, double right, double top)
        {
            _left = left;
            _bottom = bottom;
            _right = right;
            _top = top;
            _doc?.Pos.SetRaw(_left, _top);
        }
    }

    public class Doc
    {
        private const double PAGE_WIDTH = 612, PAGE_HEIGHT = 792;

        private readonly List<(string Family, LanguageType Language)> _fonts = new List<(string, LanguageType)>();
        private readonly Dictionary<PdfPage, XGraphics> _graphics = new Dictionary<PdfPage, XGraphics>();
        private int _nextId = 1;

        static Doc()
        {
            // On Windows PDFsharp reads the Windows fonts; elsewhere fontconfig names a file for each family.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            else if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new SystemFontResolver();
        }

        public Doc()
        {
            Pos = new XPoint(this);
            Rect = new XRect(this);
            Rect.Set(0, 0, PAGE_WIDTH, PAGE_HEIGHT);
            Font = EmbedFont("Arial", LanguageType.Unicode, false, true);
        }

        internal PdfDocument Pdf { get; } = new PdfDocument();

        internal PdfPage Page { get; private set; }

        internal double PageHeight => Page?.Height.Point ?? PAGE_HEIGHT;

        public XRendering Rendering { get; } = new XRendering();
        public XTextStyle TextStyle { get; } = new XTextStyle();
        public XColor Color { get; } = new XColor();
        public XPoint Pos { get; }
        public XRect Rect { get; }

        /// <summary> Coordinates from the page's top rather than its bottom. </summary>
        public bool TopDown { get; set; }

        /// <summary> The id of the font that AddText writes with (EmbedFont gives it). </summary>
        public int Font { get; set; }

        public double FontSize { get; set; } = 10;

        /// <summary> The width of lines. </summary>
        public double Width { get; set; } = 1;

        /// <summary> Adds a font for the language and gives its id; the font's subset of glyphs is always embedded. </summary>
        public int EmbedFont(string name, LanguageType language, bool vertical, bool subset)
        {
            var index = _fonts.IndexOf((name, language));
            if (index < 0)
            {
                _fonts.Add((name, language));
                index = _fonts.Count - 1;
            }
            return index + 1;
        }

        /// <summary> Adds a page of the document's size after the others and makes it the current one. </summary>
        internal PdfPage AddPage()
        {
            Page = Pdf.AddPage();
            Page.Width = XUnit.FromPoint(PAGE_WIDTH);
            Page.Height = XUnit.FromPoint(PAGE_HEIGHT);
            Rect.Set(0, 0, PAGE_WIDTH, PAGE_HEIGHT);
            return Page;
        }

        /// <summary> The drawing surface of a page, top-down in points. </summary>
        internal XGraphics Graphics(PdfPage page = null)
        {
            page = page ?? Page ?? AddPage();
            if (!_graphics.TryGetValue(page, out var graphics))
                _graphics[page] = graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            return graphics;
        }

        /// <summary> A y of the current coordinates from one from the bottom, and back. </summary>
        internal double FromRaw(double y) => TopDown ? PageHeight - y : y;

        internal XFont CurrentFont(bool underline = false)
        {
            var style = (TextStyle.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (underline ? XFontStyleEx.Underline : 0);
            var family = Font >= 1 && Font <= _fonts.Count ? _fonts[Font - 1].Family : _fonts[0].Family;
            return new XFont(family, FontSize, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }

        /// <summary>
        /// Writes the text at Pos within Rect, breaking lines at spaces at Rect's right edge; lines
        /// that would fall below Rect are left out. Pos is left at the start of the next line.
        /// </summary>
        public int AddText(string text)
        {
            var graphics = Graphics();
            var font = CurrentFont();
            var lineHeight = font.GetHeight();
            var x = Pos.X;
            var top = Pos.RawY;
            var drawn = false;
            foreach (var line in BreakLines(graphics, font, text, Rect.RawRight - x, Rect.RawRight - Rect.RawLeft))
            {
                if (top - lineHeight < Rect.RawBottom - 0.01)
                    break;
                graphics.DrawString(line, font, new XSolidBrush(Color.Value), x, PageHeight - top, XStringFormats.TopLeft);
                drawn = true;
                top -= lineHeight;
                x = Rect.RawLeft;
            }
            Pos.SetRaw(Rect.RawLeft, top);
            return drawn ? _nextId++ : 0;
        }

        internal static IEnumerable<string> BreakLines(XGraphics graphics, XFont font, string text, double firstWidth, double width)
        {
            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && graphics.MeasureString(longer, font).Width > firstWidth)
                    {
                        yield return line;
                        firstWidth = width;
                        longer = word;
                    }
                    line = longer;
                }
                yield return line;
                firstWidth = width;
            }
        }

        public int AddLine(double x1, double y1, double x2, double y2)
        {
            var pen = new XPen(Color.Value, Width);
            Graphics().DrawLine(pen, x1, PageHeight - FromRaw(y1), x2, PageHeight - FromRaw(y2));
            return _nextId++;
        }

        /// <summary> Draws the picture over the whole of Rect. </summary>
        public int AddImageObject(XImage image)
        {
            Graphics().DrawImage(image.Picture, Rect.RawLeft, PageHeight - Rect.RawTop, Rect.RawRight - Rect.RawLeft, Rect.RawTop - Rect.RawBottom);
            return _nextId++;
        }

        /// <summary>
        /// Adds a bookmark to the current page. A path of names apart by backslashes places it
        /// under the bookmarks that it names, which are added where they are missing.
        /// </summary>
        public int AddBookmark(string path, bool open)
        {
            var page = Page ?? AddPage();
            var outlines = Pdf.Outlines;
            var names = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < names.Length; i++)
            {
                var outline = i < names.Length - 1 ? outlines.FirstOrDefault(o => o.Title == names[i]) : null;
                outline = outline ?? outlines.Add(names[i], page, open);
                outlines = outline.Outlines;
            }
            return _nextId++;
        }

        /// <summary> Writes the document; its pages can take nothing more after that. </summary>
        internal void Save(Action<PdfDocument> save, bool compress)
        {
            foreach (var graphics in _graphics.Values)
                graphics.Dispose();
            _graphics.Clear();
            if (Pdf.PageCount == 0)
                AddPage();
            Pdf.Options.CompressContentStreams = compress;
            save(Pdf);
        }

        internal void Dispose()
        {
            foreach (var graphics in _graphics.Values)
                graphics.Dispose();
            _graphics.Clear();
            Pdf.Dispose();
        }
    }
}
