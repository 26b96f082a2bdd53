/*
 * Общие настройки программы: список моделей, маски и данные организации.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace torbetra.Common
{
    public class AppGlobal
    {
        private static AppGlobal instance;

        public static AppGlobal Instance
        {
            // Created on first access and kept for the life of the process. Every caller shares
            // the same three configs.
            get { return instance ?? (instance = new AppGlobal()); }
        }

        private AppGlobal()
        {
            // The model list starts empty rather than null, so it can be read before any list is
            // loaded.
            Config = new ModelConfig { ListModelInfo = new List<ModelConfig.ModelInfo>() };
            MaskConfig = new MaskConfig();
            OrganizationConfig = new OrganizationDataConfig();
        }

        /// <summary>Список моделей отчётов</summary>
        public ModelConfig Config { get; set; }

        /// <summary>Типы масок полей</summary>
        public MaskConfig MaskConfig { get; set; }

        /// <summary>Данные организации для печати</summary>
        public OrganizationDataConfig OrganizationConfig { get; set; }
    }

    /// <summary>
    /// Именованные маски полей
    /// </summary>
    public class MaskConfig
    {
        public MaskConfig()
        {
            ListMaskInfo = new List<MaskInfo>();
        }

        public List<MaskInfo> ListMaskInfo { get; set; }

        public class MaskInfo
        {
            public string Name { get; set; }
            public string Mask { get; set; }
            public string Description { get; set; }
            public string ErrorMessage { get; set; }
        }
    }

    /// <summary>
    /// Данные организации (имя - значение)
    /// </summary>
    public class OrganizationDataConfig
    {
        public OrganizationDataConfig()
        {
            ListOrganizationDataInfo = new List<OrganizationDataInfo>();
        }

        public List<OrganizationDataInfo> ListOrganizationDataInfo { get; set; }

        const string ConfigFileName = "OrganizationConfig.xml";

        public string GetConfigFilePath()
        {
            // The file sits in the application folder given by Config.GetAppPath.
            return Path.Combine(torbetra.Utils.Config.GetAppPath(), ConfigFileName);
        }

        public void Save()
        {
            // FileMode.Create overwrites any earlier file, and the whole object is written.
            using (FileStream fs = new FileStream(GetConfigFilePath(), FileMode.Create))
                new XmlSerializer(typeof(OrganizationDataConfig)).Serialize(fs, this);
        }

        public void Load()
        {
            var path = GetConfigFilePath();
            // With no saved file, the current list is kept unchanged.
            if (!File.Exists(path))
                return;
            using (FileStream fs = new FileStream(path, FileMode.Open))
                ListOrganizationDataInfo = ((OrganizationDataConfig)new XmlSerializer(typeof(OrganizationDataConfig)).Deserialize(fs)).ListOrganizationDataInfo;
        }

        public class OrganizationDataInfo
        {
            public string Name { get; set; }
            public string Data { get; set; }
        }
    }
}
