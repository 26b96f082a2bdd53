using System.Collections.Generic;
using System.Configuration;

namespace torbetra.DocumentsSubmitter {
	/// <summary>
	/// Общие данные отправки пакетов: настройки и идентификаторы задач сформированных пакетов.
	/// </summary>
	public class DSGlobal {
		public static DSGlobal Instance { get; } = new DSGlobal();

		public DSConfig Config { get; } = new DSConfig();

		/// <summary>
		/// Идентификаторы задач по имени пакета (без расширения).
		/// </summary>
		public Dictionary<string, PackageInfo> TaskIdentifiers { get; } = new Dictionary<string, PackageInfo>();
	}

	public class DSConfig {
		/// <summary>
		/// Адрес REST-шлюза (настройка RestAPIServer в .exe.config программы).
		/// </summary>
		public string RestAPIServer { get; set; } = ConfigurationManager.AppSettings["RestAPIServer"];
	}

	public class PackageInfo {
		public string TaskIdentifier { get; set; }

		public bool ContainsPowerOfAttorney { get; set; }
	}
}
