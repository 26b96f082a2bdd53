/*
 * Modal dialog choosing the export scope; ExportOptions shows it, maps Cancel to None and
 * otherwise reads the radio buttons.
 */
using System;
using System.Windows.Forms;
using torbetra.Common.ControlModel;
using DevExpress.XtraPrinting;

namespace torbetra.Common.Print
{
    public partial class ExportDialog : Form
    {


        public ExportDialog()
        {
            InitializeComponent();
        }

        public ExportOptionsEnum GetExportOptions
        {
            // Yields All unless rbSelected is checked; rbAll starts checked.
            get { return rbSelected.Checked ? ExportOptionsEnum.Selected : ExportOptionsEnum.All; }
        }

        public static ExportOptionsEnum ExportOptions(PrintingForm printing)
        {
            using (ExportDialog export = new ExportDialog())
            {
                // Closing with the window's close box also returns Cancel.
                if(export.ShowDialog() == DialogResult.Cancel)
                    return ExportOptionsEnum.None;

                return export.GetExportOptions;
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            Close();
            // Makes ShowDialog return OK instead of Cancel.
            this.DialogResult = DialogResult.OK;
        }
    }

}
