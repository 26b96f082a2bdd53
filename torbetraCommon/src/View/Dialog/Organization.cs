/*
 * Данные организации: пары "имя - значение"; при печати поля шаблона #имя заменяются значением.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torbetra.Common.View.Dialog
{
    public class Organization : Form
    {
        private DataGridView grid;
        private Button btnOk;
        private Button btnCancel;

        public Organization()
        {
            InitializeComponent();
            // One grid row is added per stored entry, in stored order. Column 0 is the name and
            // column 1 is the value.
            foreach (OrganizationDataConfig.OrganizationDataInfo info in AppGlobal.Instance.OrganizationConfig.ListOrganizationDataInfo)
            {
                grid.Rows.Add(info.Name, info.Data);
            }
        }

        private void InitializeComponent()
        {
            grid = new DataGridView
            {
                Name = "grid",
                Location = new Point(12, 12),
                Size = new Size(460, 260),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false
            };
            grid.Columns.Add("colName", "Имя");
            grid.Columns.Add("colData", "Значение");
            btnOk = new Button { Name = "btnOk", Text = "Сохранить", Location = new Point(316, 282), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            btnCancel = new Button { Name = "btnCancel", Text = "Отмена", Location = new Point(397, 282), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            btnOk.Click += new EventHandler(btnOk_Click);
            ClientSize = new Size(484, 317);
            Controls.AddRange(new System.Windows.Forms.Control[] { grid, btnOk, btnCancel });

            CancelButton = btnCancel;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Данные организации";
        }

        /// <summary>
        /// Сохраняет заполненные строки в настройки организации
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // EndEdit commits the cell being edited, so a value typed just before clicking Save is
            // read below.
            grid.EndEdit();
            OrganizationDataConfig config = AppGlobal.Instance.OrganizationConfig;
            // The list is cleared and rebuilt from the grid. Rows with a blank name are dropped,
            // including the placeholder new row. Names are trimmed, values are kept as typed, and
            // duplicate names are kept.
            config.ListOrganizationDataInfo.Clear();
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Convert.ToString turns a null cell into an empty string, so an empty cell does
                // not throw on Trim.
                string name = Convert.ToString(row.Cells[0].Value);
                if (row.IsNewRow || name.Trim().Length == 0)
                    continue;
                config.ListOrganizationDataInfo.Add(new OrganizationDataConfig.OrganizationDataInfo { Name = name.Trim(), Data = Convert.ToString(row.Cells[1].Value) });
            }
            // The entries are saved, then setting DialogResult closes the form. Cancel leaves the
            // config untouched.
            config.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
