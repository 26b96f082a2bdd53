/*
 * Конвертация пакета: отчёт (.xtdd) старой версии модели переводится в новую версию модели и
 * записывается рядом как "<имя>_конверт.xtdd".
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using torbetra.Utils;
using XtddVersionConverterMy;

namespace torbetra.Common.View.Dialog
{
    public class ConvertPacket : Form
    {
        private TextBox txtFile;
        private Button btnBrowse;
        private Button btnConvert;
        private Button btnClose;

        public ConvertPacket()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            txtFile = new TextBox { Name = "txtFile", Location = new Point(12, 32), Width = 379 };
            btnBrowse = new Button { Name = "btnBrowse", Text = "Обзор...", Location = new Point(397, 30), Width = 75 };
            btnConvert = new Button { Name = "btnConvert", Text = "Конвертировать", Location = new Point(276, 70), Width = 115 };
            btnClose = new Button { Name = "btnClose", Text = "Закрыть", Location = new Point(397, 70), Width = 75, DialogResult = DialogResult.Cancel };
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            btnConvert.Click += new EventHandler(btnConvert_Click);
            Controls.Add(new Label { Text = "Отчёт старой версии (.xtdd):", Location = new Point(12, 12), AutoSize = true });
            Controls.AddRange(new System.Windows.Forms.Control[] { txtFile, btnBrowse, btnConvert, btnClose });

            AcceptButton = btnConvert;
            CancelButton = btnClose;
            ClientSize = new Size(484, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Конвертация пакета";
        }

        /// <summary>
        /// Only .xtdd files are offered. If the dialog is cancelled, the path already in the box
        /// stays as it was.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "Отчеты (*.xtdd)|*.xtdd";
                if (ofd.ShowDialog() == DialogResult.OK)
                    txtFile.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Конвертирует выбранный отчёт; результат - файл "<имя>_конверт.xtdd" рядом с ним
        /// </summary>
        private void btnConvert_Click(object sender, EventArgs e)
        {
            // The path is trimmed. An empty box fails File.Exists and is reported as a missing
            // report.
            string file = txtFile.Text.Trim();
            try
            {
                // The existence check comes before the converter is created, so a missing file
                // gets the same error display as a conversion failure.
                if (!File.Exists(file))
                    throw new FileNotFoundException("Не найден отчет " + file, file);
                using (XtddConverterDialogForm converter = new XtddConverterDialogForm())
                {
                    // The old and new paths are both set to the chosen file.
                    converter.oldReportPath = file;
                    converter.newReportPath = file;
                    converter.ConvertOneFile();
                }
                // The "<name>_конверт.xtdd" path in the message is built here from the chosen
                // file, not read back from the converter. It must be kept in step with how the
                // converter names its output.
                MessageBox.Show("Отчет сконвертирован:\n" + Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_конверт.xtdd"),
                    "Конвертация пакета", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any failure, including the missing file, is shown here and the dialog stays open
                // for another try.
                ErrorHelper.Show(ex);
            }
        }
    }
}
