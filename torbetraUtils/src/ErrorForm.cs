using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace torbetra.Utils
{
    public partial class ErrorForm : XtraForm
    {
        public ErrorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// конструктор c параметром, содержащим текст сообщения об ошибке
        /// </summary>
        /// <param name="ex">исключение</param>
        public ErrorForm(Exception ex)
        {
            InitializeComponent();
            if (ex != null)
            {
                teMessage.Text = ex.Message;
                meStackTrace.Text = ex.StackTrace;
            }
        }

        /// <summary>
        /// нажатие кнопки OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// класс для отображения ошибок
    /// </summary>
    public static class ErrorHelper
    {
        /// <summary>
        /// вывод ошибки в диалоговом окне
        /// </summary>
        /// <param name="ex"></param>
        public static void Show(Exception ex)
        {
            new ErrorForm(ex).ShowDialog();
        }
    }
}
