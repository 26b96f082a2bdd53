/*
 * Обновление моделей отчётов из интернета: каталог моделей на сервере (адрес - настройка ModelsUrl)
 * отдаёт список своих файлов, по имени в строке; каждый файл скачивается в каталог моделей, затем
 * список моделей перечитывается. Недоступность сервера - WebException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using torbetra.Common.Properties;

namespace torbetra.Common
{
    public static class AnketFormUpdaterFromWeb
    {
        public static void Update()
        {
            string url = Settings.Default.ModelsUrl;
            if (!url.EndsWith("/"))
                url += "/";
            string modelsPath = AppGlobal.Instance.Config.ModelsPath;
            Directory.CreateDirectory(modelsPath);
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                string list = client.DownloadString(url);
                foreach (string line in list.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = Path.GetFileName(line.Trim());
                    if (name.Length == 0)
                        continue;
                    byte[] data = client.DownloadData(url + Uri.EscapeDataString(name));
                    File.WriteAllBytes(Path.Combine(modelsPath, name), data);
                }
            }
            ReportUtils.RefreshModelsList();
        }
    }
}
