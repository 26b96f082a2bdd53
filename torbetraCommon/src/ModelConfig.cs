/*
 * Keeps the list of known models and the folder they live in, and stores both as XML in the
 * application path. The constructor fixes the models folder and creates it. Load then replaces the
 * folder, the version strings and the model list with what is in the file, saving the current
 * state first if no file exists. AddModel builds a ModelInfo entry and swaps it into the global
 * configuration's list, using ModelInfoSearcher to find an earlier entry with the same name, path,
 * version and tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace torbetra.Common
{
    public class ModelConfig
    {
        const String ConfigFileName = "ModelConfig.xml";

        public String ModelsPath { get; set; }

        public List<ModelInfo> ListModelInfo { get; set; }


        /// <summary>
        /// Value type, so an entry read from the list is a copy, and changes to it do not reach the
        /// list. XmlSerializer writes its public fields and the Path property, which stores into
        /// the private backing field.
        /// </summary>
        public struct ModelInfo
        {
            public string Name;
            private string _path;
            public string Version;
            public string Description;
            public string Tag;
            public string Hash;
            public bool Visible;

            
            public string Path
            {
                get { return _path; }
                set
                {
                  
                    _path = value;
                }
            }

            public void GenerateHash()
            {
            }

            public void GenerateHash(String path)
            {
            }
        }

        public string Version = "";
        public string SuspedVersion = "";

        /// <summary>
        /// Models live in a Models subfolder of the common application path. XmlSerializer also
        /// runs this constructor when it builds the object in Load, so the folder is created there
        /// too.
        /// </summary>
        public ModelConfig()
        {
            ModelsPath =System.IO.Path.Combine( torbetra.Utils.Config.GetCommonAppPath(), "Models");
            if (!Directory.Exists(ModelsPath))
                Directory.CreateDirectory(ModelsPath);
        }

        public string GetConfigFilePath()
        {
            return System.IO.Path.Combine(torbetra.Utils.Config.GetAppPath(), ConfigFileName);
        }
        /// <summary>
        /// FileMode.Create overwrites any existing file, so the XML holds exactly the current
        /// ModelsPath, ListModelInfo, Version and SuspedVersion.
        /// </summary>
        public void Save()
        {
            FileStream fs = new FileStream(GetConfigFilePath(), FileMode.Create);
            XmlSerializer ser = new XmlSerializer(typeof(ModelConfig));
            ser.Serialize(fs, this);
            fs.Close();
        }

        /// <summary>
        /// On first run the file is missing, so the in-memory state is saved and then read straight
        /// back. Values are copied one by one from a separately deserialized instance, because
        /// XmlSerializer only returns a new object.
        /// </summary>
        public void Load()
        {
            var path = GetConfigFilePath();
            if (!File.Exists(path))
            {
                this.Save();
            }
            FileStream fs = new FileStream(path, FileMode.Open);
            XmlSerializer ser = new XmlSerializer(typeof(ModelConfig));
            var model = (ModelConfig)ser.Deserialize(fs);
            fs.Close();

            Version = model.Version;
            SuspedVersion = model.SuspedVersion;
            ModelsPath = model.ModelsPath;
            ListModelInfo = model.ListModelInfo;
        }

        /// <summary>
        /// The entry goes into the list held by AppGlobal.Instance.Config rather than into this
        /// instance's own list.
        /// </summary>
        public void AddModel(string name, string path,string version,string description,string tag, bool visible = true)
        {
            ModelInfo newModel = new ModelInfo();
            newModel.Name = name;
            newModel.Path = path;
            newModel.Version = version;
            newModel.Description = description;
            newModel.Tag = tag;
            
            newModel.GenerateHash();

            // An entry named Уведомление is always stored hidden, whatever visible is passed.
            if (name == "Уведомление")
            {
                newModel.Visible = false;
            }
            else
            {
                newModel.Visible = visible;
            }
            
            // Find returns the first matching entry, or a default struct when none matches. Remove
            // then drops it by value equality, so adding the same model twice leaves only the
            // newer entry.
            AppGlobal.Instance.Config.ListModelInfo.Remove(AppGlobal.Instance.Config.ListModelInfo.Find(new ModelInfoSearcher(name, path, version,tag).Condition));
            AppGlobal.Instance.Config.ListModelInfo.Add(newModel);
        }

        public class ModelInfoSearcher
        {
            string name;
            string path;
            string version;
            string tag;

            public ModelInfoSearcher(string name , string path, string version,string tag)
            {
                this.name = name;
                this.path = path;
                this.version = version;
                this.tag = tag;
            }
            public string Path
            {
                get { return path; }
                set { path = value; }
            }

            public string Version
            {
                get { return version; }
                set { version = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public string Tag
            {
                get { return tag; }
                set { tag = value; }
            }

            /// <summary>
            /// Name, path and version must be equal, but the stored Tag only has to contain the
            /// searched tag, so tag "x" also matches a stored "xy".
            /// </summary>
            public bool Condition(ModelInfo modelinfo)
            {
                return modelinfo.Name == name && modelinfo.Path == path && modelinfo.Version == version && modelinfo.Tag.Contains(tag);
            }

            /// <summary>
            /// Name and path are not compared. A stored empty version counts as equal to a null
            /// searched version, and the same tag containment applies.
            /// </summary>
            public bool Condition_Save(ModelInfo modelinfo)
            {
                return (modelinfo.Version == version || (modelinfo.Version == "" && version == null)) && modelinfo.Tag.Contains(tag);
            }
        }
    }
}
