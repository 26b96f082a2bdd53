/*
 * Выбор модели для нового отчёта из списка моделей программы (AppGlobal.Instance.Config).
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace torbetra.Common.View.Dialog
{
    public class SelectModelFormDialog : Form
    {
        /// <summary>
        /// The list and OK button are field initialisers, so they exist before the constructor body
        /// wires them. OK starts disabled.
        /// </summary>
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };

        public SelectModelFormDialog()
        {
            Text = "Выбор модели отчёта";
            Size = new Size(600, 400);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            // RightToLeft flow puts the first added control, Cancel, at the right edge and OK to
            // its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(5) };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // The Fill list must be added before the bottom panel. WinForms docks from the end of
            // the Controls collection, so the panel takes its strip first and the list fills the
            // rest; in the reverse order the list would run under the buttons.
            Controls.Add(list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            // Only models with Visible set are listed, sorted by Description. Each is wrapped in
            // ModelItem so the ListBox shows its ToString caption.
            foreach (var model in AppGlobal.Instance.Config.ListModelInfo.Where(m => m.Visible).OrderBy(m => m.Description))
                list.Items.Add(new ModelItem(model));
            // The first model is preselected so OK is usable at once. An empty list leaves nothing
            // selected and OK disabled.
            if (list.Items.Count > 0) list.SelectedIndex = 0;
            ok.Enabled = list.SelectedItem != null;

            list.SelectedIndexChanged += (s, e) => ok.Enabled = list.SelectedItem != null;
            // Setting DialogResult on a modal form closes it. A double-click with no selection
            // does nothing.
            list.DoubleClick += (s, e) =>
            {
                if (list.SelectedItem == null) return;
                DialogResult = DialogResult.OK;
            };
        }

        /// <summary>Полный путь к файлу выбранной модели</summary>
        public string SelectedModelFullPath
        {
            // The path is read after the dialog closes and is null if nothing is selected. The
            // version property below works the same way.
            get { return list.SelectedItem == null ? null : (list.SelectedItem as ModelItem).Model.Path; }
        }

        /// <summary>Версия выбранной модели</summary>
        public string SelectedModelVersionNumber
        {
            get { return list.SelectedItem == null ? null : (list.SelectedItem as ModelItem).Model.Version; }
        }

        private class ModelItem
        {
            public ModelItem(ModelConfig.ModelInfo model)
            {
                Model = model;
            }

            public ModelConfig.ModelInfo Model { get; private set; }

            public override string ToString()
            {
                // The caption is Description if present, else Name, plus the version when there is
                // one. For example, Description "Форма 1" with Version "2.0" shows "Форма 1
                // (версия 2.0)".
                string caption = string.IsNullOrEmpty(Model.Description) ? Model.Name : Model.Description;
                return string.IsNullOrEmpty(Model.Version) ? caption : caption + " (версия " + Model.Version + ")";
            }
        }
    }
}
