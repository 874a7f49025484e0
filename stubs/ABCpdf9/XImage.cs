// Stand-in for WebSupergoo ABCpdf 9 (not served): pictures read from a stream (BMP, PNG, JPEG), as
// 017's report hands them over, for Doc.AddImageObject; PDFsharp reads them.
using System;
using System.IO;

namespace WebSupergoo.ABCpdf9
{
    public class XReadOptions
    {
    }

    public class XImage : IDisposable
    {
        private XImage(PdfSharp.Drawing.XImage picture) => Picture = picture;

        internal PdfSharp.Drawing.XImage Picture { get; }

        /// <summary> Reads the whole stream, from its start where it can seek (a stream just written is at its end). </summary>
        public static XImage FromStream(Stream stream, XReadOptions options) => new XImage(Read(stream));

        internal static PdfSharp.Drawing.XImage Read(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return PdfSharp.Drawing.XImage.FromStream(copy);
        }

        public void Dispose() => Picture.Dispose();
    }
}
