// Stand-in for the table that 017's report lays its results out in, which comes with WebSupergoo
// ABCpdf 9 (not served): rows of cells across the document's Rect, from its top down, each cell's
// text given as HTML (<font color="#RRGGBB">, <u>) in the document's font. Rows are measured as
// they are added, so the document's Pos follows the table's bottom; fills, text and frame are drawn
// by FrameColumns, fills first, on the page that the table began on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfColor = PdfSharp.Drawing.XColor;

namespace WebSupergoo.ABCpdf9
{
    public class PDFTable
    {
        private class TableRow
        {
            public double Top, Height;
            public PdfColor? Fill;
            public readonly List<(string Text, XFont Font, PdfColor Color, double X, double Y)> Texts = new List<(string, XFont, PdfColor, double, double)>();
        }

        private readonly Doc _doc;
        private readonly PdfPage _page;
        private readonly double _left, _right;
        private readonly List<TableRow> _rows = new List<TableRow>();
        private double[] _widths;
        private double _next;

        public PDFTable(Doc doc, int columns)
        {
            _doc = doc;
            _page = doc.Page ?? doc.AddPage();
            _left = doc.Rect.RawLeft;
            _right = doc.Rect.RawRight;
            _next = doc.Rect.RawTop;
            SetColumnWidths(Enumerable.Repeat(1.0, columns).ToArray());
        }

        /// <summary> The index of the current row. </summary>
        public int Row => _rows.Count - 1;

        public bool FrameHeader { get; set; }

        /// <summary> Held as set: the table starts no pages of its own. </summary>
        public bool RepeatHeader { get; set; }

        public double CellPadding { get; set; }

        /// <summary> Where text lies in its cell: 0 at the left, 0.5 in the middle, 1 at the right. </summary>
        public double HorizontalAlignment { get; set; }

        /// <summary> The columns' widths in proportion to each other. </summary>
        public void SetColumnWidths(double[] widths)
        {
            var total = widths.Sum();
            _widths = widths.Select(w => w / total * (_right - _left)).ToArray();
        }

        /// <summary> Moves the place of the next row down. </summary>
        public void Advance(double y) => _next -= y;

        public void NextRow() => _rows.Add(new TableRow { Top = _next });

        public void AddHtml(string html) => AddHtml(new[] { html });

        /// <summary> Writes the cells of the current row (the first, if none is) from its first column on. </summary>
        public void AddHtml(string[] cells)
        {
            if (_rows.Count == 0)
                NextRow();
            var row = _rows[Row];
            var graphics = _doc.Graphics(_page);
            var x = _left;
            for (var i = 0; i < cells.Length && i < _widths.Length; x += _widths[i++])
            {
                var html = cells[i] ?? string.Empty;
                var colour = Regex.Match(html, "color=\"#([0-9A-Fa-f]{6})\"");
                var color = colour.Success ? FromHex(colour.Groups[1].Value) : _doc.Color.Value;
                var font = _doc.CurrentFont(html.Contains("<u>"));
                var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
                var inner = _widths[i] - 2 * CellPadding;
                var y = row.Top - CellPadding;
                foreach (var line in Doc.BreakLines(graphics, font, text, inner, inner))
                {
                    var indent = Math.Max(0, inner - graphics.MeasureString(line, font).Width) * HorizontalAlignment;
                    row.Texts.Add((line, font, color, x + CellPadding + indent, y));
                    y -= font.GetHeight();
                }
                row.Height = Math.Max(row.Height, row.Top - y + CellPadding);
            }
            _next = row.Top - row.Height;
            _doc.Pos.SetRaw(_left, _next);
        }

        public void FillRow(string color, int row) => _rows[row].Fill = new XColor(color).Value;

        /// <summary> Draws the table: row fills, text, then a frame round it and between its columns (and under its first row when FrameHeader). </summary>
        public void FrameColumns()
        {
            if (_rows.Count == 0)
                return;
            var graphics = _doc.Graphics(_page);
            var height = _page.Height.Point;
            foreach (var row in _rows.Where(r => r.Fill.HasValue))
                graphics.DrawRectangle(new XSolidBrush(row.Fill.Value), _left, height - row.Top, _right - _left, row.Height);
            foreach (var (text, font, color, x, y) in _rows.SelectMany(r => r.Texts))
                graphics.DrawString(text, font, new XSolidBrush(color), x, height - y, XStringFormats.TopLeft);

            var pen = new XPen(_doc.Color.Value, _doc.Width);
            var top = height - _rows[0].Top;
            var bottom = height - _next;
            graphics.DrawRectangle(pen, _left, top, _right - _left, bottom - top);
            var x0 = _left;
            foreach (var width in _widths.Take(_widths.Length - 1))
            {
                x0 += width;
                graphics.DrawLine(pen, x0, top, x0, bottom);
            }
            if (FrameHeader)
                graphics.DrawLine(pen, _left, top + _rows[0].Height, _right, top + _rows[0].Height);
        }

        private static PdfColor FromHex(string hex)
        {
            var rgb = int.Parse(hex, NumberStyles.HexNumber);
            return PdfColor.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }
    }
}
