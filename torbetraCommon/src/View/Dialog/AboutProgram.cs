/*
 * О программе: название и версия.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace torbetra.Common.View.Dialog
{
    public class AboutProgram : Form
    {
        private Label lblName;
        private Label lblVersion;
        private Button btnOk;

        public AboutProgram()
        {
            InitializeComponent();
            // Both lines read the assembly that contains this form, not the entry assembly. The
            // name comes from AssemblyProductAttribute, or the assembly's simple name if that
            // attribute is missing.
            Assembly assembly = typeof(AboutProgram).Assembly;
            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            lblName.Text = product != null ? product.Product : assembly.GetName().Name;
            lblVersion.Text = "Версия " + assembly.GetName().Version;
        }

        /// <summary>
        /// btnOk is both the accept and the cancel button, so Enter and Esc both close the dialog
        /// with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            lblName = new Label { Name = "lblName", Location = new Point(12, 15), AutoSize = true, Font = new Font(Font, FontStyle.Bold) };
            lblVersion = new Label { Name = "lblVersion", Location = new Point(12, 42), AutoSize = true };
            btnOk = new Button { Name = "btnOk", Text = "OK", Location = new Point(227, 75), Width = 75, DialogResult = DialogResult.OK };
            Controls.AddRange(new System.Windows.Forms.Control[] { lblName, lblVersion, btnOk });

            AcceptButton = btnOk;
            CancelButton = btnOk;
            ClientSize = new Size(314, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "О программе";
        }
    }
}
