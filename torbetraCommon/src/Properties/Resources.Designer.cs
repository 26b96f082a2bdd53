namespace torbetra.Common.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torbetra.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static global::System.Drawing.Bitmap _16_MoveFirst {
            get {
                object obj = ResourceManager.GetObject("_16_MoveFirst", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap _16_MoveLast {
            get {
                object obj = ResourceManager.GetObject("_16_MoveLast", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap _16_выпадающий_список {
            get {
                object obj = ResourceManager.GetObject("_16_выпадающий_список", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_добавить_таблицу {
            get {
                object obj = ResourceManager.GetObject("_16_добавить_таблицу", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_запустить {
            get {
                object obj = ResourceManager.GetObject("_16_запустить", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_лист {
            get {
                object obj = ResourceManager.GetObject("_16_лист", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_открыть {
            get {
                object obj = ResourceManager.GetObject("_16_открыть", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_переход_на_лист {
            get {
                object obj = ResourceManager.GetObject("_16_переход_на_лист", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_словарь {
            get {
                object obj = ResourceManager.GetObject("_16_словарь", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_создать {
            get {
                object obj = ResourceManager.GetObject("_16_создать", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_сохранить {
            get {
                object obj = ResourceManager.GetObject("_16_сохранить", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_таблица_с_добавлением_листов {
            get {
                object obj = ResourceManager.GetObject("_16_таблица_с_добавлением_листов", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_таблица_с_добавлением_строк {
            get {
                object obj = ResourceManager.GetObject("_16_таблица_с_добавлением_строк", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_удалить {
            get {
                object obj = ResourceManager.GetObject("_16_удалить", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _16_элемент_редактирования {
            get {
                object obj = ResourceManager.GetObject("_16_элемент_редактирования", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_excel {
            get {
                object obj = ResourceManager.GetObject("_32_excel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_export {
            get {
                object obj = ResourceManager.GetObject("_32_export", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_pdf {
            get {
                object obj = ResourceManager.GetObject("_32_pdf", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_rtf {
            get {
                object obj = ResourceManager.GetObject("_32_rtf", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_выпадающий_список {
            get {
                object obj = ResourceManager.GetObject("_32_выпадающий_список", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_добавить_таблицу {
            get {
                object obj = ResourceManager.GetObject("_32_добавить_таблицу", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_запустить_редактор {
            get {
                object obj = ResourceManager.GetObject("_32_запустить_редактор", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_лист {
            get {
                object obj = ResourceManager.GetObject("_32_лист", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_открыть {
            get {
                object obj = ResourceManager.GetObject("_32_открыть", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_переход_на_лист {
            get {
                object obj = ResourceManager.GetObject("_32_переход_на_лист", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_словарь {
            get {
                object obj = ResourceManager.GetObject("_32_словарь", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_создать {
            get {
                object obj = ResourceManager.GetObject("_32_создать", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_сохранить {
            get {
                object obj = ResourceManager.GetObject("_32_сохранить", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_таблица_с_добавлением_листов {
            get {
                object obj = ResourceManager.GetObject("_32_таблица_с_добавлением_листов", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_таблица_с_добавлением_строк {
            get {
                object obj = ResourceManager.GetObject("_32_таблица_с_добавлением_строк", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_текстовое_поле {
            get {
                object obj = ResourceManager.GetObject("_32_текстовое_поле", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_удалить {
            get {
                object obj = ResourceManager.GetObject("_32_удалить", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap _32_элемент_редактирования {
            get {
                object obj = ResourceManager.GetObject("_32_элемент_редактирования", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap about_program {
            get {
                object obj = ResourceManager.GetObject("about_program", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap accessories_dictionary__1_ {
            get {
                object obj = ResourceManager.GetObject("accessories_dictionary__1_", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap activity_window {
            get {
                object obj = ResourceManager.GetObject("activity_window", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap add_sign {
            get {
                object obj = ResourceManager.GetObject("add_sign", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap anketa {
            get {
                object obj = ResourceManager.GetObject("anketa", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap attach {
            get {
                object obj = ResourceManager.GetObject("attach", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap attach20 {
            get {
                object obj = ResourceManager.GetObject("attach20", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap convert {
            get {
                object obj = ResourceManager.GetObject("convert", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string data_types {
            get {
                return ResourceManager.GetString("data_types", resourceCulture);
            }
        }

        public static global::System.Drawing.Bitmap document_import {
            get {
                object obj = ResourceManager.GetObject("document_import", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap document_properties {
            get {
                object obj = ResourceManager.GetObject("document_properties", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap down {
            get {
                object obj = ResourceManager.GetObject("down", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap email_send {
            get {
                object obj = ResourceManager.GetObject("email_send", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap Encrypt_500 {
            get {
                object obj = ResourceManager.GetObject("Encrypt_500", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap exportXTDDtoExcel {
            get {
                object obj = ResourceManager.GetObject("exportXTDDtoExcel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string FSFM550P {
            get {
                return ResourceManager.GetString("FSFM550P", resourceCulture);
            }
        }

        public static global::System.Drawing.Bitmap gnome_mail_send_receive {
            get {
                object obj = ResourceManager.GetObject("gnome_mail_send_receive", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap grid {
            get {
                object obj = ResourceManager.GetObject("grid", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap hyperlink_blue__1_ {
            get {
                object obj = ResourceManager.GetObject("hyperlink_blue__1_", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap info_box_blue {
            get {
                object obj = ResourceManager.GetObject("info_box_blue", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap network {
            get {
                object obj = ResourceManager.GetObject("network", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap new_in_programm {
            get {
                object obj = ResourceManager.GetObject("new_in_programm", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap organization {
            get {
                object obj = ResourceManager.GetObject("organization", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap page_white {
            get {
                object obj = ResourceManager.GetObject("page_white", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap printer_3 {
            get {
                object obj = ResourceManager.GetObject("printer_3", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap refresh_model {
            get {
                object obj = ResourceManager.GetObject("refresh_model", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap save_packet {
            get {
                object obj = ResourceManager.GetObject("save_packet", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap SaveArchive {
            get {
                object obj = ResourceManager.GetObject("SaveArchive", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap script_editor {
            get {
                object obj = ResourceManager.GetObject("script_editor", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap settings {
            get {
                object obj = ResourceManager.GetObject("settings", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap sign_out {
            get {
                object obj = ResourceManager.GetObject("sign_out", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap stock_form_combobox {
            get {
                object obj = ResourceManager.GetObject("stock_form_combobox", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap text_editor {
            get {
                object obj = ResourceManager.GetObject("text_editor", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap ui_combo_box_blue {
            get {
                object obj = ResourceManager.GetObject("ui_combo_box_blue", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap up {
            get {
                object obj = ResourceManager.GetObject("up", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap warning {
            get {
                object obj = ResourceManager.GetObject("warning", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static byte[] Мой {
            get {
                object obj = ResourceManager.GetObject("Мой", resourceCulture);
                return ((byte[])(obj));
            }
        }

        public static global::System.Drawing.Bitmap ФСФР_start_4 {
            get {
                object obj = ResourceManager.GetObject("ФСФР_start_4", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static global::System.Drawing.Bitmap ФСФР_start_5 {
            get {
                object obj = ResourceManager.GetObject("ФСФР_start_5", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
