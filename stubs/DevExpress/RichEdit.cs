// Stand-in for DevExpress.XtraRichEdit (DevExpress WinForms is not available here):
// a rich text editor on Windows Forms' RichTextBox. Documents are loaded and saved as RTF or plain
// text; the RTF is written and read here (Mono's RichTextBox loses non-Latin text in RTF).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DevExpress.XtraRichEdit
{
    /// <summary>
    /// This stub's enum has only these three formats, unlike the DevExpress DocumentFormat, which
    /// also names others such as OpenXml and Html.
    /// </summary>
    public enum DocumentFormat { Undefined, PlainText, Rtf }

    public class RichEditControl : UserControl
    {
        private readonly RichTextBox box = new RichTextBox { Dock = DockStyle.Fill };

        public RichEditControl()
        {
            Controls.Add(box);
            box.TextChanged += (s, e) => OnTextChanged(e); // typing changes the control's Text
        }

        /// <summary>The document's plain text.</summary>
        public override string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }

        /// <summary>
        /// In this stub, loading RTF keeps only the plain text and drops the fonts, colors and
        /// other formatting that the DevExpress RichEditControl keeps; any format other than Rtf
        /// reads the file as plain text.
        /// </summary>
        public void LoadDocument(string fileName, DocumentFormat format)
        {
            string content = File.ReadAllText(fileName, Encoding.Default);
            box.Text = format == DocumentFormat.Rtf ? Rtf.ToText(content) : content;
        }

        /// <summary>
        /// In this stub, saving as RTF writes the plain text in one 12 point Times New Roman font,
        /// so none of the editor's formatting is stored, unlike DevExpress.
        /// </summary>
        public void SaveDocument(string fileName, DocumentFormat format)
        {
            if (format == DocumentFormat.Rtf) File.WriteAllText(fileName, Rtf.FromText(box.Text), Encoding.ASCII);
            else File.WriteAllText(fileName, box.Text, Encoding.UTF8);
        }
    }

    /// <summary>Plain text to RTF and back.</summary>
    internal static class Rtf
    {
        public static string FromText(string text)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\ansicpg1251\deff0{\fonttbl{\f0 Times New Roman;}}\f0\fs24 ");
            foreach (char c in text ?? "")
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append(@"\par ");
                else if (c == '\r') continue;
                else if (c == '\t') sb.Append(@"\tab ");
                else if (c > 127) sb.Append(@"\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                else sb.Append(c);
            }
            return sb.Append('}').ToString();
        }

        private static readonly string[] SkippedGroups = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer" };

        public static string ToText(string rtf)
        {
            var sb = new StringBuilder();
            Encoding ansi = Encoding.GetEncoding(1252);
            int skipDepth = -1, depth = 0, ucSkip = 1, pendingSkip = 0;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{') { depth++; i++; continue; }
                if (c == '}') { if (depth == skipDepth) skipDepth = -1; depth--; i++; continue; }
                if (c == '\r' || c == '\n') { i++; continue; }
                bool skipping = skipDepth != -1;
                if (c != '\\')
                {
                    if (pendingSkip > 0) pendingSkip--;
                    else if (!skipping) sb.Append(c);
                    i++;
                    continue;
                }
                i++;
                if (i >= rtf.Length) break;
                c = rtf[i];
                if (c == '\\' || c == '{' || c == '}')
                {
                    if (!skipping) sb.Append(c);
                    i++;
                    continue;
                }
                if (c == '*') { if (!skipping) skipDepth = depth; i++; continue; }
                if (c == '\'')
                {
                    byte b = byte.Parse(rtf.Substring(i + 1, 2), NumberStyles.HexNumber);
                    i += 3;
                    if (pendingSkip > 0) pendingSkip--;
                    else if (!skipping) sb.Append(ansi.GetString(new[] { b }));
                    continue;
                }
                int start = i;
                while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                string word = rtf.Substring(start, i - start);
                int numStart = i;
                if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i]))) { i++; while (i < rtf.Length && char.IsDigit(rtf[i])) i++; }
                string num = rtf.Substring(numStart, i - numStart);
                if (i < rtf.Length && rtf[i] == ' ') i++;
                if (word.Length == 0) { i = start + 1; continue; }
                if (Array.IndexOf(SkippedGroups, word) >= 0) { if (!skipping) skipDepth = depth; continue; }
                if (skipping) continue;
                switch (word)
                {
                    case "par":
                    case "line":
                        sb.Append('\n');
                        break;
                    case "tab":
                        sb.Append('\t');
                        break;
                    case "ansicpg":
                        ansi = Encoding.GetEncoding(int.Parse(num, CultureInfo.InvariantCulture));
                        break;
                    case "uc":
                        ucSkip = int.Parse(num, CultureInfo.InvariantCulture);
                        break;
                    case "u":
                        int code = int.Parse(num, CultureInfo.InvariantCulture);
                        sb.Append((char)(code < 0 ? code + 65536 : code));
                        pendingSkip = ucSkip;
                        break;
                }
            }
            return sb.ToString().TrimEnd('\n');
        }
    }
}
