// Stand-in for DevExpress.XtraPrinting.Preview (DevExpress WinForms is not available here): the
// preview window of a printing system (PrintingSystem.PreviewRibbonFormEx), a plain form that paints
// the laid out pages one at a time, pages through them and prints them; texts from the active
// PreviewLocalizer.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Localization;

namespace DevExpress.XtraPrinting.Preview
{
    /// <summary>
    /// In this stub the preview is a plain form with one toolbar of print, page, zoom and close
    /// buttons, unlike the DevExpress ribbon preview form, which has a ribbon and further commands
    /// such as export.
    /// </summary>
    public class PrintPreviewRibbonFormEx : Form
    {
        readonly PrintingSystem ps;
        readonly ToolStripLabel pageInfo = new ToolStripLabel();
        readonly Panel scroller = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
        readonly PageCanvas canvas;
        int current;
        float zoom = 1f;

        internal PrintPreviewRibbonFormEx(PrintingSystem ps)
        {
            this.ps = ps;
            Text = PreviewLocalizer.GetString(PreviewStringId.PreviewForm_Caption);
            Size = new Size(900, 1000);
            StartPosition = FormStartPosition.CenterScreen;
            canvas = new PageCanvas(this);
            scroller.Controls.Add(canvas);

            ToolStrip bar = new ToolStrip { Dock = DockStyle.Top };
            bar.Items.Add(Button(PreviewStringId.TB_TTip_Print, (s, e) => Print()));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(Button(PreviewStringId.TB_TTip_FirstPage, (s, e) => ShowPage(0)));
            bar.Items.Add(Button(PreviewStringId.TB_TTip_PreviousPage, (s, e) => ShowPage(current - 1)));
            bar.Items.Add(Button(PreviewStringId.TB_TTip_NextPage, (s, e) => ShowPage(current + 1)));
            bar.Items.Add(Button(PreviewStringId.TB_TTip_LastPage, (s, e) => ShowPage(ps.Pages.Items.Count - 1)));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(Button(PreviewStringId.TB_TTip_ZoomOut, (s, e) => SetZoom(zoom / 1.25f)));
            bar.Items.Add(Button(PreviewStringId.TB_TTip_ZoomIn, (s, e) => SetZoom(zoom * 1.25f)));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(pageInfo);
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(Button(PreviewStringId.TB_TTip_Close, (s, e) => Close()));
            Controls.Add(scroller);
            Controls.Add(bar);
            ShowPage(0);
        }

        static ToolStripButton Button(PreviewStringId id, EventHandler click)
        {
            return new ToolStripButton(PreviewLocalizer.GetString(id), null, click);
        }

        void SetZoom(float value)
        {
            zoom = Math.Max(0.25f, Math.Min(4f, value));
            ShowPage(current);
        }

        void ShowPage(int index)
        {
            int count = ps.Pages.Items.Count;
            current = Math.Max(0, Math.Min(count - 1, index));
            if (count == 0)
            {
                pageInfo.Text = PreviewLocalizer.GetString(PreviewStringId.Msg_EmptyDocument);
                canvas.Size = Size.Empty;
                return;
            }
            SizeF size = ps.Pages.Items[current].Size;
            canvas.Size = new Size((int)(size.Width * zoom), (int)(size.Height * zoom));
            canvas.Location = new Point(10 - scroller.HorizontalScroll.Value, 10 - scroller.VerticalScroll.Value);
            pageInfo.Text = string.Format(PreviewLocalizer.GetString(PreviewStringId.SB_PageOfPages), current + 1, count);
            canvas.Invalidate();
        }

        void Print()
        {
            if (ps.Pages.Items.Count == 0)
                return;
            using (PrintDocument doc = new PrintDocument())
            using (PrintDialog dialog = new PrintDialog { Document = doc, UseEXDialog = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                int next = 0;
                doc.QueryPageSettings += (s, e) => e.PageSettings.Landscape = ps.Pages.Items[next].Landscape;
                doc.PrintPage += (s, e) =>
                {
                    // Printer page units are hundredths of an inch, the pages' are 1/96 inch.
                    e.Graphics.PageUnit = GraphicsUnit.Display;
                    e.Graphics.ScaleTransform(100f / 96f, 100f / 96f);
                    PageRenderer.Draw(e.Graphics, ps, ps.Pages.Items[next]);
                    next++;
                    e.HasMorePages = next < ps.Pages.Items.Count;
                };
                doc.Print();
            }
        }

        class PageCanvas : Control
        {
            readonly PrintPreviewRibbonFormEx form;

            public PageCanvas(PrintPreviewRibbonFormEx form)
            {
                this.form = form;
                DoubleBuffered = true;
                BackColor = Color.White;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                if (form.ps.Pages.Items.Count == 0)
                    return;
                e.Graphics.PageUnit = GraphicsUnit.Pixel;
                e.Graphics.ScaleTransform(form.zoom, form.zoom);
                PageRenderer.Draw(e.Graphics, form.ps, form.ps.Pages.Items[form.current]);
            }
        }
    }

    /// <summary>Paints a laid out page (in 1/96 inch world units) on a Graphics.</summary>
    internal static class PageRenderer
    {
        internal static readonly Font HeaderFont = new Font("Times New Roman", 10f);

        public static void Draw(Graphics g, PrintingSystem ps, DocumentPage page)
        {
            int number, total;
            ps.Numbering(page, out number, out total);
            g.FillRectangle(Brushes.White, 0, 0, page.Size.Width, page.Size.Height);
            DrawArea(g, page.Header, number, total, page.HeaderRect);
            DrawArea(g, page.Footer, number, total, page.FooterRect);
            foreach (TextBrick b in page.Bricks)
            {
                RectangleF r = page.Place(b);
                if (b.BackColor.A > 0)
                    using (Brush back = new SolidBrush(b.BackColor))
                        g.FillRectangle(back, r);
                if (b.Text.Length > 0)
                    using (Font font = WorldFont(b.Font))
                    using (Brush fore = new SolidBrush(b.ForeColor))
                        g.DrawString(b.Text, font, fore, r, b.Format);
                if (b.HasBorders)
                    using (Pen pen = new Pen(b.BorderColor, b.BorderWidth))
                        foreach (float[] l in b.BorderLines(r))
                            g.DrawLine(pen, l[0], l[1], l[2], l[3]);
            }
        }

        /// <summary>Where a page header's or footer's first, second and third texts stand.</summary>
        internal static readonly StringAlignment[] Places = { StringAlignment.Near, StringAlignment.Center, StringAlignment.Far };

        static void DrawArea(Graphics g, PageArea area, int number, int total, RectangleF r)
        {
            using (Font font = WorldFont(HeaderFont))
                for (int i = 0; i < area.Content.Count && i < Places.Length; i++)
                    using (StringFormat format = new StringFormat { Alignment = Places[i], LineAlignment = LineAlignment(area.LineAlignment) })
                        g.DrawString(TextLayout.PageInfo(area.Content[i], number.ToString(), total.ToString()), font, Brushes.Black, r, format);
        }

        internal static StringAlignment LineAlignment(BrickAlignment a)
        {
            return a == BrickAlignment.Near ? StringAlignment.Near : a == BrickAlignment.Far ? StringAlignment.Far : StringAlignment.Center;
        }

        // The font sized in world units (1/96 inch) so that it scales with the page.
        static Font WorldFont(Font f)
        {
            return new Font(f.FontFamily, f.SizeInPoints * 96f / 72f, f.Style, GraphicsUnit.World);
        }
    }
}
