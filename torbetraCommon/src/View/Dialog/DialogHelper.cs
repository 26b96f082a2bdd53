/*
 * Общие действия диалогов: настройка прокси-сервера и её применение к запросам программы.
 */
using System.Net;
using torbetra.Common.Properties;

namespace torbetra.Common.View.Dialog
{
    public static class DialogHelper
    {
        /// <summary>
        /// Диалог настроек прокси-сервера
        /// </summary>
        public static void ShowProxyConfigDialog()
        {
            using (ProxyServerDialog frm = new ProxyServerDialog())
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Применяет сохранённые настройки прокси-сервера ко всем веб-запросам программы
        /// (вызывается при запуске и после сохранения настроек)
        /// </summary>
        public static void ApplyProxySettings()
        {
            Settings s = Settings.Default;
            if (string.IsNullOrEmpty(s.ProxyAddress))
            {
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                return;
            }
            WebProxy proxy = new WebProxy(s.ProxyAddress, s.ProxyPort);
            if (!string.IsNullOrEmpty(s.ProxyUser))
                proxy.Credentials = new NetworkCredential(s.ProxyUser, s.ProxyPassword);
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
