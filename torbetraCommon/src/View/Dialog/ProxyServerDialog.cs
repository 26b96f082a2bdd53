/*
 * Настройки сети: адрес и порт прокси-сервера, пользователь и пароль.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using torbetra.Common.Properties;

namespace torbetra.Common.View.Dialog
{
    public class ProxyServerDialog : Form
    {
        private TextBox txtAddress;
        private NumericUpDown numPort;
        private TextBox txtUser;
        private TextBox txtPassword;
        private Button btnOk;
        private Button btnCancel;

        public ProxyServerDialog()
        {
            InitializeComponent();
            Settings s = Settings.Default;
            txtAddress.Text = s.ProxyAddress;
            // The stored port is clamped to the control's 1..65535 range, because assigning
            // NumericUpDown.Value outside Minimum..Maximum throws. For example, a stored 0 shows
            // as 1 and 70000 shows as 65535.
            numPort.Value = Math.Max(numPort.Minimum, Math.Min(numPort.Maximum, s.ProxyPort));
            txtUser.Text = s.ProxyUser;
            txtPassword.Text = s.ProxyPassword;
        }

        /// <summary>
        /// The NumericUpDown range 1..65535 is the valid TCP port range. It also bounds the value
        /// saved in btnOk_Click.
        /// </summary>
        private void InitializeComponent()
        {
            txtAddress = new TextBox { Name = "txtAddress", Location = new Point(150, 12), Width = 220 };
            numPort = new NumericUpDown { Name = "numPort", Location = new Point(150, 40), Width = 80, Minimum = 1, Maximum = 65535 };
            txtUser = new TextBox { Name = "txtUser", Location = new Point(150, 68), Width = 220 };
            txtPassword = new TextBox { Name = "txtPassword", Location = new Point(150, 96), Width = 220, UseSystemPasswordChar = true };
            btnOk = new Button { Name = "btnOk", Text = "Сохранить", Location = new Point(214, 132), Width = 75 };
            btnCancel = new Button { Name = "btnCancel", Text = "Отмена", Location = new Point(295, 132), Width = 75, DialogResult = DialogResult.Cancel };
            btnOk.Click += new EventHandler(btnOk_Click);

            Controls.Add(new Label { Text = "Прокси-сервер:", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Порт:", Location = new Point(12, 43), AutoSize = true });
            Controls.Add(new Label { Text = "Пользователь:", Location = new Point(12, 71), AutoSize = true });
            Controls.Add(new Label { Text = "Пароль:", Location = new Point(12, 99), AutoSize = true });
            Controls.AddRange(new System.Windows.Forms.Control[] { txtAddress, numPort, txtUser, txtPassword, btnOk, btnCancel });

            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(384, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Настройки сети";
        }

        /// <summary>
        /// Сохраняет настройки и сразу применяет их к веб-запросам
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            Settings s = Settings.Default;
            // Only the address is trimmed; the user and password are stored as typed. An empty
            // address makes ApplyProxySettings use the system proxy.
            s.ProxyAddress = txtAddress.Text.Trim();
            s.ProxyPort = (int)numPort.Value;
            s.ProxyUser = txtUser.Text;
            s.ProxyPassword = txtPassword.Text;
            s.Save();
            // ApplyProxySettings reads Settings.Default, so it must run after the new values are
            // assigned above.
            DialogHelper.ApplyProxySettings();
            DialogResult = DialogResult.OK;
        }
    }
}
