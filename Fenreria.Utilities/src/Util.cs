/*
 * Provides static helpers for two unrelated jobs: turning a bitmap into one gray byte per pixel
 * inside a raw frame's int buffer, and listing computer names found by an LDAP search of a domain.
 * A third helper fills a bitmap's palette with a gray ramp. The helpers share no state and need no
 * call order.
 */
using Fenreria.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Fenreria.Utilities
{
    public static class Util
    {
        public static unsafe void CopyBitmapDataToFrame(IRawFrame desImage, Bitmap bitmap)
        {
            var width = bitmap.Width;
            var height = bitmap.Height;

            // Locking as 24bpp RGB gives three bytes per pixel whatever the bitmap's own format,
            // so the loop reads exactly three per pixel.
            BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);

            // The int buffer is written byte by byte, one per pixel, so it must hold at least
            // width*height bytes.
            fixed (int* p = desImage.Data)
            {
                byte* des = (byte*)p;
                byte* src = (byte*)bitmapData.Scan0.ToPointer();
                // Rows are padded to the stride; width 5 uses 15 bytes, so a 16-byte stride skips
                // 1 byte per row.
                var remainBytes = bitmapData.Stride - (bitmapData.Width * 3);
                for (int y = 0; y < bitmapData.Height; ++y)
                {
                    for (int x = 0; x < bitmapData.Width; ++x)
                    {
                        var c = (*src++) + (*src++) + (*src++);
                        // The average truncates: bytes 10, 20 and 31 sum to 61 and give 20.
                        c = (int)((float)c / (float)3);
                        *des = (byte)c;
                        ++des;
                    }
                    src += remainBytes;
                }
            }

            bitmap.UnlockBits(bitmapData);
        }

        static void FillBitmapWithGrayScalePalette(Bitmap bmp)
        {
            ColorPalette cmp = bmp.Palette;
            for (int i = 0; i < cmp.Entries.Length; i++)
            {
                // Entry i becomes gray level i, so a pixel's index equals its brightness.
                cmp.Entries[i] = Color.FromArgb(i, i, i);
            }
            bmp.Palette = cmp;
        }

        public static List<string> GetComputersOnDomain(string domain)
        {
            List<string> results = new List<string>();
            String ldapPath = "LDAP://" + domain;
            DirectoryEntry entry = new DirectoryEntry(ldapPath);
            DirectorySearcher searcher = new DirectorySearcher(entry)
            {
                Filter = "(objectClass=computer)"
            };
            SearchResultCollection rt = null;
            // Any exception stops the search and returns the names gathered so far, possibly none.
            try
            {
                rt = searcher.FindAll();
                foreach (SearchResult result in rt)
                {
                    // For an entry named "CN=HOST1", this keeps "HOST1".
                    string[] splits = result.GetDirectoryEntry().Name.ToString().Split('=');
                    results.Add(splits[1]);
                }
            }
            catch
            {
            }

            return results;
        }
    }
}
