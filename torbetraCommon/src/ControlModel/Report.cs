/*
 * Корень модели формы. Модель (.aff) - это файл NetDataContractSerializer с объектом Report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using torbetra.Common.Serializer;
using torbetra.Common.View;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Root page of the control tree. Only members marked [DataMember] belong to the data contract;
    /// the guid, run mode, editor flags, change flag and attached file list are runtime state and
    /// are not written with the model.
    /// </summary>
    [DataContract]
    public class Report : Page
    {
        private string _guid;
        private bool _reportChange;
        private List<FileList> _file;
        private ReportMetaData _metaData;
        private PrintingForm _printingForm;
        private EditorViewSerializerConfig _config;

        /// <summary>Отчёт изменён; изменение сообщается событием Report_Change</summary>
        public event EventHandler Report_Change;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Report_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Форма {0}"; }
        }

        /// <summary>Идентификатор экземпляра отчёта (окна)</summary>
        [Browsable(false)]
        public string guid
        {
            // The first read creates a GUID string and keeps it, so later reads return the same
            // value; assigning null makes the next read create a new one.
            get { return _guid ?? (_guid = Guid.NewGuid().ToString()); }
            set { _guid = value; }
        }

        [Browsable(false)]
        public string ModelVersionNumber { get; set; }

        [Browsable(false)]
        public ViewType RunMode { get; set; }

        [Browsable(false)]
        public bool EditorSave { get; set; }

        [Browsable(false)]
        public bool ReportChange
        {
            get { return _reportChange; }
            set
            {
                // The field is set before the event fires, so handlers that read ReportChange see
                // the new value; the event fires on every assignment, even when the value does not
                // change.
                _reportChange = value;
                Report_Change?.Invoke(this, EventArgs.Empty);
            }
        }

        [DisplayName("Устаревшая модель")]
        [Category("Проектирование")]
        [DataMember]
        public bool IsOlder { get; set; }

        [DisplayName("Прикрепление файлов")]
        [Category("Файлы")]
        [DataMember]
        public bool AttachFile { get; set; }

        [DisplayName("Файлы обязательны")]
        [Category("Файлы")]
        [DataMember]
        public bool AttachFileIsMandatory { get; set; }

        [Browsable(false)]
        public object AttachFileIsMandatoryGenericState { get; set; }

        /// <summary>
        /// Not a data member: the list is filled from the report XML by
        /// EditorViewSerializer.DeserFile, and the getter never returns null.
        /// </summary>
        [Browsable(false)]
        public List<FileList> File
        {
            get { return _file ?? (_file = new List<FileList>()); }
            set { _file = value; }
        }

        [Browsable(false)]
        [DataMember]
        public ReportMetaData MetaData
        {
            // A model read by a data-contract serializer without this member leaves the field
            // null; the lazy getter then supplies an empty instance, as the next two properties
            // also do.
            get { return _metaData ?? (_metaData = new ReportMetaData()); }
            set { _metaData = value; }
        }

        [Browsable(false)]
        [DataMember]
        public PrintingForm PrintingForm
        {
            get { return _printingForm ?? (_printingForm = new PrintingForm()); }
            set { _printingForm = value; }
        }

        [DisplayName("Настройки сериализации")]
        [Category("Сериализация")]
        [DataMember]
        public EditorViewSerializerConfig SerialaizerConfig
        {
            get { return _config ?? (_config = new EditorViewSerializerConfig()); }
            set { _config = value; }
        }

        /// <summary>
        /// Проставляет значения по умолчанию простым полям
        /// </summary>
        public void InitialDefaultValues()
        {
            // Only SimpleEdit controls with a DefaultValue and no EditValue are changed, so values
            // already present are kept. EditorViewSerializer calls this before reading the XML, so
            // a field whose element is read gets the file's value instead, and an empty element
            // sets it back to null.
            ReportUtils.DoAction(Children, x =>
            {
                if (x is SimpleEdit && (x as SimpleEdit).DefaultValue != null && x.EditValue == null)
                    x.EditValue = (x as SimpleEdit).DefaultValue;
            });
        }

        /// <summary>
        /// Связывает мета-контролы с их управляющими контролами: управляющий хранит в Tag список
        /// своих мета-контролов, а его изменение пересчитывает их видимость
        /// </summary>
        public void InitSouceMetaControlHandler()
        {
            ReportUtils.DoAction(Children, x =>
            {
                var meta = x as MetaConrol;
                if (meta == null || meta.ListControl == null) return;
                // The controlling control's Tag holds the list of its meta-controls; the list and
                // the handler are set up only when the Tag holds no such list yet.
                var binded = meta.ListControl.Tag as List<MetaConrol>;
                if (binded == null)
                {
                    binded = new List<MetaConrol>();
                    meta.ListControl.Tag = binded;
                    // Unsubscribing before subscribing keeps one handler per controlling control
                    // even if its Tag was cleared and this method runs again.
                    meta.ListControl.PropertyChanged -= ListControl_PropertyChanged;
                    meta.ListControl.PropertyChanged += ListControl_PropertyChanged;
                }
                // The Contains check lets this method run repeatedly without adding a meta-control
                // twice.
                if (!binded.Contains(meta)) binded.Add(meta);
                // Visibility is set now from the current value; later changes go through
                // ListControl_PropertyChanged.
                meta.Visible = MetaControlVisible(meta);
            });
        }

        private static void ListControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only EditValue changes affect visibility; other property changes are ignored.
            if (e.PropertyName != "EditValue") return;
            var binded = (sender as BaseControl).Tag as IList<MetaConrol>;
            if (binded == null) return;
            // Iterates over a copy of the list, so the loop is unaffected if the bound list
            // changes while visibility is updated.
            foreach (var meta in binded.ToList())
                meta.Visible = MetaControlVisible(meta);
        }

        /// <summary>
        /// Видимость мета-контрола по значению управляющего контрола
        /// </summary>
        private static bool MetaControlVisible(MetaConrol meta)
        {
            object value = meta.ListControl.EditValue;
            // No value, including DBNull from data tables, hides the meta-control.
            if (value == null || value == DBNull.Value) return false;
            // A check meta-control compares the trimmed text of the value with IsChecked as text:
            // value true and IsChecked true give "True" == "True", so it is shown.
            if (meta.type == TypeControl.check)
                return value.ToString().Trim() == meta.IsChecked.ToString();
            // Other types show the meta-control only when the value's code, trimmed and with null
            // read as empty, is one of its Items; with Items null it stays hidden.
            string code = ReportUtils.GetValueCode(value);
            return meta.Items != null && meta.Items.Contains((code ?? "").Trim());
        }
    }

    /// <summary>
    /// Метаданные формы: справочники
    /// </summary>
    [DataContract]
    public class ReportMetaData
    {
        private List<DictionaryList> _dictionarys;

        public event EventHandler<MetaDataListAddedEventArgs> ListAdded;

        [DataMember]
        public List<DictionaryList> Dictionarys
        {
            get { return _dictionarys ?? (_dictionarys = new List<DictionaryList>()); }
            set { _dictionarys = value; }
        }
    }

    /// <summary>
    /// Прикреплённый к отчёту файл (данные в base64)
    /// </summary>
    [DataContract]
    public class FileList
    {
        /// <summary>
        /// EditorViewSerializer.DeserFile builds these from the report XML: the name from the File
        /// element's first attribute, the data from its text content.
        /// </summary>
        public FileList(string name, string data, string tag)
        {
            Name = name;
            Data = data;
            Tag = tag;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string Tag { get; set; }
    }
}
