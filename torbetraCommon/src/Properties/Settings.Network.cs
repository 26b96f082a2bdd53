/*
 * Настройки сети программы (прокси-сервер), хранятся в настройках пользователя между запусками,
 * и адрес моделей в интернете - настройка программы (при сохранении настроек не записывается).
 */
namespace torbetra.Common.Properties {
    
    internal sealed partial class Settings {
        
        /// <summary>Адрес прокси-сервера (пусто - без прокси)</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyAddress {
            get { return ((string)(this["ProxyAddress"])); }
            set { this["ProxyAddress"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8080")]
        public int ProxyPort {
            get { return ((int)(this["ProxyPort"])); }
            set { this["ProxyPort"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyUser {
            get { return ((string)(this["ProxyUser"])); }
            set { this["ProxyUser"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyPassword {
            get { return ((string)(this["ProxyPassword"])); }
            set { this["ProxyPassword"] = value; }
        }
        
        /// <summary>Адрес каталога моделей на сервере (список файлов - по строке на файл)</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/models/")]
        public string ModelsUrl {
            get { return ((string)(this["ModelsUrl"])); }
            set { this["ModelsUrl"] = value; }
        }
    }
}
