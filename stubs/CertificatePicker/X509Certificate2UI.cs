// Stand-in for the Windows certificate picker, X509Certificate2UI.SelectFromCollection (System.Security),
// which throws NotImplementedException under Mono. A modal dialog lists the collection's certificates
// (subject, issuer, valid from, valid to); OK returns the one chosen (several under MultiSelection),
// Cancel an empty collection.
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CertificatePicker
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            var selected = new X509Certificate2Collection();
            using (var form = new Form())
            {
                var list = new ListView();
                form.Text = title;
                form.ClientSize = new Size(640, 300);
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;

                var label = new Label { Text = message, Dock = DockStyle.Top, Height = 32, Padding = new Padding(6) };
                list.Dock = DockStyle.Fill;
                list.View = View.Details;
                list.FullRowSelect = true;
                list.HideSelection = false;
                list.MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection;
                list.Columns.Add("Кому выдан", 220);
                list.Columns.Add("Кем выдан", 220);
                list.Columns.Add("Действителен с", 90);
                list.Columns.Add("Действителен по", 90);
                foreach (X509Certificate2 certificate in certificates)
                {
                    var item = new ListViewItem(new[] {
                        certificate.GetNameInfo(X509NameType.SimpleName, false),
                        certificate.GetNameInfo(X509NameType.SimpleName, true),
                        certificate.NotBefore.ToShortDateString(),
                        certificate.NotAfter.ToShortDateString() });
                    item.Tag = certificate;
                    item.ToolTipText = certificate.Subject;
                    list.Items.Add(item);
                }
                list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Top };
                var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Top };
                var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36, Width = form.ClientSize.Width };
                cancel.Location = new Point(form.ClientSize.Width - cancel.Width - 8, 6);
                ok.Location = new Point(cancel.Left - ok.Width - 8, 6);
                buttons.Controls.Add(ok);
                buttons.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                form.Controls.Add(list);
                form.Controls.Add(label);
                form.Controls.Add(buttons);

                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems)
                        selected.Add((X509Certificate2)item.Tag);
                }
            }
            return selected;
        }
    }
}
