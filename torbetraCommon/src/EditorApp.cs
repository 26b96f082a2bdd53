/*
 * Запуск редактора: список моделей, маски и данные организации, русские тексты элементов, главное
 * окно (EditorView) с посредником (EditorMediator); файл отчёта из командной строки открывается сразу.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevExpress.XtraPrinting.Localization;
using torbetra.Common.Mediator;
using torbetra.Common.View;
using torbetra.Utils;

namespace torbetra.Common
{
    public static class EditorApp
    {
        /// <summary>Главное окно программы</summary>
        public static EditorView MainView { get; set; }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += (s, e) => ErrorHelper.Show(e.Exception);
            Application.Run(Start(args));
        }

        /// <summary>
        /// Всё, что делает запуск до показа окна; возвращает главное окно
        /// </summary>
        public static EditorView Start(string[] args)
        {
            var config = AppGlobal.Instance.Config;
            config.Load();
            // Модели, поставляемые с программой (каталог Models рядом с ней), - если в каталоге моделей их нет
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models");
            if ((!Directory.Exists(config.ModelsPath) || !Directory.GetFiles(config.ModelsPath, "*.aff").Any()) && Directory.Exists(shipped))
                config.ModelsPath = shipped;
            string maskFile = Path.Combine(Config.GetAppPath(), "MaskConfig.xml");
            if (File.Exists(maskFile))
                using (var fs = new FileStream(maskFile, FileMode.Open, FileAccess.Read))
                    AppGlobal.Instance.MaskConfig = (MaskConfig)new XmlSerializer(typeof(MaskConfig)).Deserialize(fs);
            AppGlobal.Instance.OrganizationConfig.Load();
            View.Dialog.DialogHelper.ApplyProxySettings();
            ReportUtils.RefreshModelsList();

            DevExpress.XtraEditors.Controls.Localizer.Active = new RussianControlsLocalizer();
            PreviewLocalizer.Active = new RussianPrintLocalizer();

            var view = new EditorView();
            new EditorMediator(view, null, args.Length > 0 ? args[0] : "");
            MainView = view;
            return view;
        }
    }
}
