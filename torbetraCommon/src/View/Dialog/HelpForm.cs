/*
 * Справка: краткое описание работы с программой.
 */
using System.Drawing;
using System.Windows.Forms;

namespace torbetra.Common.View.Dialog
{
    public class HelpForm : Form
    {
        private TextBox txtHelp;
        private Button btnClose;

        public HelpForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The help text is fixed, with lines joined by CRLF. The text box is anchored on all sides
        /// so it grows with the form. Esc closes through CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            txtHelp = new TextBox
            {
                Name = "txtHelp",
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Location = new Point(12, 12),
                Size = new Size(460, 300),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = string.Join("\r\n", new string[]
                {
                    "Работа с отчётами",
                    "",
                    "Создать - новый отчёт по одной из моделей; Открыть - загрузить отчёт (.xtdd).",
                    "Разделы отчёта выбираются в дереве слева, поля заполняются на странице справа.",
                    "Проверка отчёта выполняется при сохранении; найденные ошибки показываются у полей и в протоколе проверки.",
                    "Сохранить, Сохранить как - запись отчёта в файл .xtdd.",
                    "Печать и экспорт - просмотр печатной формы, выгрузка в PDF, RTF и Excel.",
                    "Подписать, Зашифровать, Сформировать пакет, Отправить - подготовка и отправка пакета отчётности.",
                    "Обновить модели - загрузка моделей отчётов с сервера; при ошибке сети откроются настройки прокси-сервера.",
                    "Настройки сети - адрес, порт, пользователь и пароль прокси-сервера.",
                    "Данные организации - значения, подставляемые в печатные формы.",
                    "Конвертировать пакет - перевод отчёта старой версии модели в новую.",
                })
            };
            btnClose = new Button { Name = "btnClose", Text = "Закрыть", Location = new Point(397, 322), Width = 75, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            ClientSize = new Size(484, 357);
            Controls.AddRange(new System.Windows.Forms.Control[] { txtHelp, btnClose });

            CancelButton = btnClose;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Справка";
        }
    }
}
