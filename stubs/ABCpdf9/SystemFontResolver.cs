// Part of the stand-in for WebSupergoo ABCpdf 9: away from Windows, PDFsharp is told which font
// file to embed for a family by fontconfig (fc-match), which names the nearest installed font.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PdfSharp.Fonts;

namespace WebSupergoo.ABCpdf9
{
    internal class SystemFontResolver : IFontResolver
    {
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>();

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var pattern = familyName + (isBold ? ":bold" : string.Empty) + (isItalic ? ":italic" : string.Empty);
            lock (_files)
            {
                if (!_files.TryGetValue(pattern, out var file))
                {
                    var info = new ProcessStartInfo("fc-match", "-f \"%{file}\" \"" + pattern + "\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    };
                    using (var process = Process.Start(info))
                    {
                        file = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit();
                    }
                    _files[pattern] = file;
                }
                return File.Exists(file) ? new FontResolverInfo(file) : null;
            }
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
    }
}
