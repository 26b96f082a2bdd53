// Stand-in for the export part of DevExpress.XtraPrinting's PrintingSystem (DevExpress WinForms is
// not available here): writes the laid out pages as a .pdf (drawn with PDFsharp, fonts from the
// system's font folders), an .rtf (the texts row by row, page by page, header and footer with page
// fields) and an .xls (NPOI: each text in a cell, rows by vertical position, columns by left edge).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.XtraPrinting.Preview;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.XtraPrinting
{
    internal static class PrintingExport
    {
        #region PDF
        static readonly object fontLock = new object();

        public static void ToPdf(PrintingSystem ps, string path)
        {
            lock (fontLock)
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new FontFileResolver();
            using (PdfDocument doc = new PdfDocument())
            {
                List<DocumentPage> pages = ps.Pages.Items;
                if (pages.Count == 0)
                    doc.AddPage();
                var fonts = new Dictionary<string, XFont>();
                foreach (DocumentPage page in pages)
                {
                    PdfPage p = doc.AddPage();
                    p.Width = XUnit.FromPoint(page.Size.Width * 0.75);
                    p.Height = XUnit.FromPoint(page.Size.Height * 0.75);
                    int number, total;
                    ps.Numbering(page, out number, out total);
                    using (XGraphics gfx = XGraphics.FromPdfPage(p))
                    {
                        // Pages are laid out in 1/96 inch; a PDF point is 1/72 inch.
                        gfx.ScaleTransform(0.75);
                        DrawPdfPage(gfx, page, number, total, fonts);
                    }
                }
                doc.Save(path);
            }
        }

        static void DrawPdfPage(XGraphics gfx, DocumentPage page, int number, int total, Dictionary<string, XFont> fonts)
        {
            DrawPdfArea(gfx, page.Header, number, total, page.HeaderRect, fonts);
            DrawPdfArea(gfx, page.Footer, number, total, page.FooterRect, fonts);
            foreach (TextBrick b in page.Bricks)
            {
                RectangleF r = page.Place(b);
                if (b.BackColor.A > 0)
                    gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(b.BackColor.ToArgb())), r.X, r.Y, r.Width, r.Height);
                if (b.Text.Length > 0)
                    DrawPdfText(gfx, b.Text, GetXFont(b.Font, fonts), XColor.FromArgb(b.ForeColor.ToArgb()), r, b.Format.Alignment, b.Format.LineAlignment);
                if (b.HasBorders)
                {
                    XPen pen = new XPen(XColor.FromArgb(b.BorderColor.ToArgb()), b.BorderWidth);
                    foreach (float[] l in b.BorderLines(r))
                        gfx.DrawLine(pen, l[0], l[1], l[2], l[3]);
                }
            }
        }

        static void DrawPdfArea(XGraphics gfx, PageArea area, int number, int total, RectangleF r, Dictionary<string, XFont> fonts)
        {
            for (int i = 0; i < area.Content.Count && i < PageRenderer.Places.Length; i++)
                DrawPdfText(gfx, TextLayout.PageInfo(area.Content[i], number.ToString(), total.ToString()), GetXFont(PageRenderer.HeaderFont, fonts),
                    XColors.Black, r, PageRenderer.Places[i], PageRenderer.LineAlignment(area.LineAlignment));
        }

        // The text wrapped to the rectangle's width and placed in it as the string format says.
        static void DrawPdfText(XGraphics gfx, string text, XFont font, XColor color, RectangleF r, StringAlignment alignment, StringAlignment lineAlignment)
        {
            List<string> lines = TextLayout.Wrap(text, s => gfx.MeasureString(s, font).Width, r.Width);
            double lineHeight = font.GetHeight();
            double height = lines.Count * lineHeight;
            double y = lineAlignment == StringAlignment.Center ? r.Y + (r.Height - height) / 2
                : lineAlignment == StringAlignment.Far ? r.Bottom - height : r.Y;
            XBrush brush = new XSolidBrush(color);
            foreach (string line in lines)
            {
                if (line.Length > 0)
                {
                    double width = gfx.MeasureString(line, font).Width;
                    double x = alignment == StringAlignment.Center ? r.X + (r.Width - width) / 2
                        : alignment == StringAlignment.Far ? r.Right - width : r.X;
                    gfx.DrawString(line, font, brush, x, y, XStringFormats.TopLeft);
                }
                y += lineHeight;
            }
        }

        // The font at its size in 1/96 inch, as the page is drawn in those units.
        static XFont GetXFont(Font font, Dictionary<string, XFont> fonts)
        {
            XFontStyleEx style = XFontStyleEx.Regular;
            if (font.Bold) style |= XFontStyleEx.Bold;
            if (font.Italic) style |= XFontStyleEx.Italic;
            if (font.Underline) style |= XFontStyleEx.Underline;
            string key = FamilyName(font) + "|" + font.SizeInPoints + "|" + style;
            XFont x;
            if (!fonts.TryGetValue(key, out x))
                fonts[key] = x = new XFont(FamilyName(font), font.SizeInPoints * 96 / 72, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
            return x;
        }

        // The family the program asked for, where the system drew the text with a substitute.
        static string FamilyName(Font font)
        {
            return string.IsNullOrEmpty(font.OriginalFontName) ? font.Name : font.OriginalFontName;
        }

        /// <summary>
        /// Finds the TrueType file of a font family in the system's font folders: the family's own
        /// Windows file, else the metric-compatible Liberation face, else a DejaVu or FreeFont face
        /// of the same kind (serif for Times, mono for Courier, sans for the rest).
        /// </summary>
        class FontFileResolver : IFontResolver
        {
            static readonly string[][] serif =
            {
                new[] { "times.ttf", "liberationserif-regular.ttf", "dejavuserif.ttf", "freeserif.ttf" },
                new[] { "timesbd.ttf", "liberationserif-bold.ttf", "dejavuserif-bold.ttf", "freeserifbold.ttf" },
                new[] { "timesi.ttf", "liberationserif-italic.ttf", "dejavuserif-italic.ttf", "freeserifitalic.ttf" },
                new[] { "timesbi.ttf", "liberationserif-bolditalic.ttf", "dejavuserif-bolditalic.ttf", "freeserifbolditalic.ttf" },
            };
            static readonly string[][] sans =
            {
                new[] { "arial.ttf", "liberationsans-regular.ttf", "dejavusans.ttf", "freesans.ttf" },
                new[] { "arialbd.ttf", "liberationsans-bold.ttf", "dejavusans-bold.ttf", "freesansbold.ttf" },
                new[] { "ariali.ttf", "liberationsans-italic.ttf", "dejavusans-oblique.ttf", "freesansoblique.ttf" },
                new[] { "arialbi.ttf", "liberationsans-bolditalic.ttf", "dejavusans-boldoblique.ttf", "freesansboldoblique.ttf" },
            };
            static readonly string[][] mono =
            {
                new[] { "cour.ttf", "liberationmono-regular.ttf", "dejavusansmono.ttf", "freemono.ttf" },
                new[] { "courbd.ttf", "liberationmono-bold.ttf", "dejavusansmono-bold.ttf", "freemonobold.ttf" },
                new[] { "couri.ttf", "liberationmono-italic.ttf", "dejavusansmono-oblique.ttf", "freemonooblique.ttf" },
                new[] { "courbi.ttf", "liberationmono-bolditalic.ttf", "dejavusansmono-boldoblique.ttf", "freemonoboldoblique.ttf" },
            };

            readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public FontFileResolver()
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string[] folders =
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                    "/usr/share/fonts", "/usr/local/share/fonts",
                    Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"),
                };
                foreach (string folder in folders)
                {
                    if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                        continue;
                    foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                        if (!files.ContainsKey(Path.GetFileName(file)))
                            files[Path.GetFileName(file)] = file;
                }
            }

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                string name = (familyName ?? "").ToLowerInvariant();
                string[][] kind = name.Contains("times") || name.Contains("serif") && !name.Contains("sans") ? serif
                    : name.Contains("courier") || name.Contains("mono") ? mono : sans;
                int style = (bold ? 1 : 0) + (italic ? 2 : 0);
                string path = Find(style == 0 ? new[] { name.Replace(" ", "") + ".ttf" }.Concat(kind[0]) : kind[style]);
                if (path != null)
                    return new FontResolverInfo(path);
                // No face of that style: the regular one, with bold and italic simulated.
                path = Find(kind[0]) ?? Find(serif[0].Concat(sans[0]).Concat(mono[0])) ?? files.Values.FirstOrDefault();
                if (path == null)
                    throw new FileNotFoundException("No TrueType font (.ttf) found for \"" + familyName + "\" in the system font folders.");
                return new FontResolverInfo(path, bold, italic);
            }

            string Find(IEnumerable<string> names)
            {
                foreach (string n in names)
                {
                    string path;
                    if (files.TryGetValue(n, out path))
                        return path;
                }
                return null;
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes(faceName);
            }
        }
        #endregion

        #region RTF
        public static void ToRtf(PrintingSystem ps, string path)
        {
            List<DocumentPage> pages = ps.Pages.Items;
            var fontNames = new List<string> { FamilyName(PageRenderer.HeaderFont) };
            foreach (TextBrick b in pages.SelectMany(p => p.Bricks))
                if (!fontNames.Contains(FamilyName(b.Font)))
                    fontNames.Add(FamilyName(b.Font));

            StringBuilder rtf = new StringBuilder();
            rtf.Append(@"{\rtf1\ansi\ansicpg1251\deff0{\fonttbl");
            for (int i = 0; i < fontNames.Count; i++)
                rtf.Append(@"{\f").Append(i).Append(@"\fnil ").Append(Escape(fontNames[i])).Append(";}");
            rtf.Append("}\r\n");
            DocumentPage previous = null;
            foreach (DocumentPage page in pages)
            {
                bool newSection = previous == null || previous.Size != page.Size || previous.Landscape != page.Landscape
                    || !SameArea(previous.Header, page.Header) || !SameArea(previous.Footer, page.Footer);
                if (previous != null)
                    rtf.Append(newSection ? @"\sect" : @"\page").Append("\r\n");
                if (newSection)
                    AppendSection(rtf, page);
                foreach (List<TextBrick> row in Rows(page))
                {
                    // Unlike DevExpress's own RTF export, which keeps the bricks' placement,
                    // borders and fills, the stub writes only the texts, one paragraph per row,
                    // with tab stops at the texts' left edges.
                    rtf.Append(@"\pard\plain");
                    foreach (TextBrick b in row.Skip(1))
                        rtf.Append(@"\tx").Append(Twips(b.Rect.X));
                    if (row.Count == 1 && row[0].Format.Alignment != StringAlignment.Near)
                        rtf.Append(row[0].Format.Alignment == StringAlignment.Center ? @"\qc" : @"\qr");
                    for (int i = 0; i < row.Count; i++)
                    {
                        Font f = row[i].Font;
                        if (i > 0)
                            rtf.Append(@"\tab");
                        rtf.Append(@"{\f").Append(fontNames.IndexOf(FamilyName(f))).Append(@"\fs").Append((int)Math.Round(f.SizeInPoints * 2));
                        if (f.Bold) rtf.Append(@"\b");
                        if (f.Italic) rtf.Append(@"\i");
                        if (f.Underline) rtf.Append(@"\ul");
                        rtf.Append(' ').Append(Escape(row[i].Text.Trim('\r', '\n'))).Append('}');
                    }
                    rtf.Append(@"\par").Append("\r\n");
                }
                previous = page;
            }
            rtf.Append('}');
            File.WriteAllText(path, rtf.ToString(), Encoding.ASCII);
        }

        static bool SameArea(PageArea a, PageArea b)
        {
            return a.LineAlignment == b.LineAlignment && a.Content.SequenceEqual(b.Content);
        }

        static void AppendSection(StringBuilder rtf, DocumentPage page)
        {
            rtf.Append(@"\sectd\pgwsxn").Append(Twips(page.Size.Width)).Append(@"\pghsxn").Append(Twips(page.Size.Height))
                .Append(@"\marglsxn").Append(Twips(page.MarginLeft)).Append(@"\margrsxn").Append(Twips(page.MarginRight))
                .Append(@"\margtsxn").Append(Twips(page.MarginTop)).Append(@"\margbsxn").Append(Twips(page.MarginBottom));
            if (page.Landscape)
                rtf.Append(@"\lndscpsxn");
            rtf.Append("\r\n");
            AppendArea(rtf, @"\header", page.Header);
            AppendArea(rtf, @"\footer", page.Footer);
        }

        // The area's texts, the first left, the second centred, the third right; page numbers as PAGE and NUMPAGES fields.
        static void AppendArea(StringBuilder rtf, string kind, PageArea area)
        {
            if (area.Content.Count == 0)
                return;
            rtf.Append('{').Append(kind);
            string[] places = { @"\ql", @"\qc", @"\qr" };
            for (int i = 0; i < area.Content.Count && i < places.Length; i++)
            {
                string text = Escape(TextLayout.PageInfo(area.Content[i], "\u0001", "\u0002"))
                    .Replace("\u0001", @"{\field{\*\fldinst PAGE}}").Replace("\u0002", @"{\field{\*\fldinst NUMPAGES}}");
                rtf.Append(@"\pard\plain").Append(places[i]).Append(@"\f0\fs20 ").Append(text).Append(@"\par");
            }
            rtf.Append("}\r\n");
        }

        static int Twips(float pixels)
        {
            return (int)Math.Round(pixels * 15);
        }

        static readonly Encoding Cp1251 = Encoding.GetEncoding(1251, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);

        static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s.Replace("\r\n", "\n"))
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append(@"\line ");
                else if (c == '\t') sb.Append(@"\tab ");
                else if (c < 32) sb.Append(c);
                else if (c < 128) sb.Append(c);
                else
                {
                    // The character, then its code page 1251 byte for readers without Unicode.
                    byte[] ansi = Cp1251.GetBytes(new[] { c });
                    sb.Append(@"\u").Append((int)(short)c);
                    if (ansi.Length == 1 && ansi[0] != (byte)'?')
                        sb.Append(@"\'").Append(ansi[0].ToString("x2"));
                    else
                        sb.Append('?');
                }
            }
            return sb.ToString();
        }
        #endregion

        // The page's texts grouped in rows (same top), rows top to bottom, texts left to right.
        static List<List<TextBrick>> Rows(DocumentPage page)
        {
            return page.Bricks.Where(b => b.Text.Trim().Length > 0)
                .GroupBy(b => (int)Math.Round(b.Rect.Y))
                .OrderBy(g => g.Key)
                .Select(g => g.OrderBy(b => b.Rect.X).ToList())
                .ToList();
        }

        #region XLS
        public static void ToXls(PrintingSystem ps, string path, TextExportMode mode)
        {
            List<DocumentPage> pages = ps.Pages.Items;
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            List<int> lefts = pages.SelectMany(p => p.Bricks).Where(b => b.Text.Trim().Length > 0)
                .Select(b => (int)Math.Round(b.Rect.X)).Distinct().OrderBy(x => x).ToList();
            var widths = new float[lefts.Count];
            int rowIndex = 0;
            foreach (DocumentPage page in pages)
                foreach (List<TextBrick> bricks in Rows(page))
                {
                    IRow row = sheet.CreateRow(rowIndex++);
                    foreach (TextBrick b in bricks)
                    {
                        int col = lefts.IndexOf((int)Math.Round(b.Rect.X));
                        widths[col] = Math.Max(widths[col], b.Rect.Width);
                        ICell cell = row.GetCell(col) ?? row.CreateCell(col);
                        string text = b.Text.Trim('\r', '\n');
                        double number;
                        // Unlike DevExpress's XLS export, which also carries fonts, colours and
                        // borders into the cells, each cell here gets only its text or number.
                        if (cell.CellType == CellType.String)
                            cell.SetCellValue(cell.StringCellValue + " " + text);
                        else if (mode == TextExportMode.Value && IsNumber(text, out number))
                            cell.SetCellValue(number);
                        else
                            cell.SetCellValue(text);
                    }
                }
            for (int i = 0; i < lefts.Count; i++)
            {
                float width = i + 1 < lefts.Count ? Math.Min(widths[i], lefts[i + 1] - lefts[i]) : widths[i];
                sheet.SetColumnWidth(i, Math.Max(256, Math.Min(255 * 256, (int)(width / 7 * 256))));
            }
            if (pages.Count > 0)
            {
                SetArea(sheet.Header, pages[0].Header);
                SetArea(sheet.Footer, pages[0].Footer);
            }
            using (FileStream stream = File.Create(path))
                book.Write(stream);
        }

        // Excel's page header or footer with its page codes (&P page, &N page count).
        static void SetArea(IHeaderFooter hf, PageArea area)
        {
            string[] texts = area.Content.Select(c => TextLayout.PageInfo(c, "&P", "&N")).ToArray();
            if (texts.Length > 0) hf.Left = texts[0];
            if (texts.Length > 1) hf.Center = texts[1];
            if (texts.Length > 2) hf.Right = texts[2];
        }

        // A number as the current culture writes it, without group spaces; not a code with leading zeros.
        static bool IsNumber(string text, out double number)
        {
            string s = text.Replace(" ", "").Replace("\u00a0", "");
            bool leadingZero = s.Length > 1 && s[0] == '0' && char.IsDigit(s[1]);
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out number) && !leadingZero;
        }
        #endregion
    }
}
