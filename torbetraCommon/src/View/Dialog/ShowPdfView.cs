/*
 * Просмотр документа PDF, лежащего рядом с программой: документ передаётся программе просмотра
 * PDF, установленной в системе (в Linux - через xdg-open).
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using torbetra.Utils;

namespace torbetra.Common.View.Dialog
{
    public class ShowPdfView : Form
    {
        private Label lblFile;
        private Button btnOpen;
        private Button btnClose;

        /// <summary>Полный путь к документу</summary>
        public string FileName { get; private set; }

        public ShowPdfView(string file)
        {
            InitializeComponent();
            // The file is resolved against the application base directory. If file is already
            // absolute, Path.Combine returns it unchanged.
            FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            Text = Path.GetFileNameWithoutExtension(file);
            lblFile.Text = FileName;
            // The open handler also runs on Shown, so the document opens as soon as the window
            // appears. On success the window closes at once; on failure it stays open with the
            // error and the Open button to retry.
            Shown += new EventHandler(btnOpen_Click);
        }

        private void InitializeComponent()
        {
            lblFile = new Label { Name = "lblFile", Location = new Point(12, 15), Size = new Size(460, 40) };
            btnOpen = new Button { Name = "btnOpen", Text = "Открыть", Location = new Point(316, 65), Width = 75 };
            btnClose = new Button { Name = "btnClose", Text = "Закрыть", Location = new Point(397, 65), Width = 75, DialogResult = DialogResult.Cancel };
            btnOpen.Click += new EventHandler(btnOpen_Click);
            Controls.AddRange(new System.Windows.Forms.Control[] { lblFile, btnOpen, btnClose });

            CancelButton = btnClose;
            ClientSize = new Size(484, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Открывает документ в программе просмотра PDF и закрывает окно
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            try
            {
                if (!File.Exists(FileName))
                    throw new FileNotFoundException("Не найден документ " + FileName, FileName);
                // On Unix the path goes to xdg-open in quotes, without shell execute. Elsewhere
                // shell execute opens the file with the program associated with PDF.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start(new ProcessStartInfo("xdg-open", "\"" + FileName + "\"") { UseShellExecute = false });
                else
                    Process.Start(new ProcessStartInfo(FileName) { UseShellExecute = true });
                // The window closes only after the process started. A missing file or a start
                // failure falls to the catch and leaves it open.
                Close();
            }
            catch (Exception ex)
            {
                ErrorHelper.Show(ex);
            }
        }
    }
}
