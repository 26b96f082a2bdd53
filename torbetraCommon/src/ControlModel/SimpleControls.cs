/*
 * Простые элементы формы: поле ввода, надпись, многострочный текст, форматированный текст и
 * ссылка.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using torbetra.Common.Validator;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// A single-value field; DataType and boolSerializationType decide how
    /// EditorViewSerializer.DeserSimpleEdit parses its element.
    /// </summary>
    [DataContract]
    public class SimpleEdit : BaseControl
    {
        private MaskItem _mask;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Edit_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Поле {0}"; }
        }

        /// <summary>
        /// String, Bool, DateTime, Double or Integer; Integer values are read as long.
        /// </summary>
        [DisplayName("Тип данных")]
        [Category("Проектирование")]
        [DataMember]
        public SimpleDataType DataType { get; set; }

        /// <summary>
        /// With yesno the element is read through YesNoClass; otherwise its content is parsed as an
        /// XML boolean.
        /// </summary>
        [DisplayName("Запись логического значения")]
        [Category("Сериализация")]
        [DataMember]
        public BoolSerializtionType boolSerializationType { get; set; }

        /// <summary>
        /// Report.InitialDefaultValues copies this into EditValue only while EditValue is null.
        /// </summary>
        [DisplayName("Значение по умолчанию")]
        [Category("Проектирование")]
        [DataMember]
        public object DefaultValue { get; set; }

        [DisplayName("Контроль даты рождения")]
        [Category("Проверка")]
        [DataMember]
        public bool IsDateBirthControlled { get; set; }

        [DisplayName("Маска")]
        [Category("Проверка")]
        [DataMember]
        public MaskItem Mask
        {
            // Created on first read, so the getter never returns null, even when deserialization
            // left the field empty.
            get { return _mask ?? (_mask = new MaskItem()); }
            set { _mask = value; }
        }

        /// <summary>Имя элемента, значение которого копируется в это поле</summary>
        [DisplayName("Источник значения")]
        [Category("Привязка")]
        [DataMember]
        public string SourceControlName { get; set; }
    }

    /// <summary>
    /// A label has no reader in EditorViewSerializer.DeserControls, so no value is read for it from
    /// the report.
    /// </summary>
    [DataContract]
    public class SimpleLabel : BaseControl
    {
        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Label_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Надпись {0}"; }
        }
    }

    /// <summary>
    /// Multi-line text; when it is read from the report, line breaks are widened from \n to \r\n.
    /// </summary>
    [DataContract]
    public class MemoEdit : BaseControl
    {
        private MaskItem _mask;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Memo_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Текст {0}"; }
        }

        [DisplayName("Маска")]
        [Category("Проверка")]
        [DataMember]
        public MaskItem Mask
        {
            get { return _mask ?? (_mask = new MaskItem()); }
            set { _mask = value; }
        }
    }

    /// <summary>
    /// Its element holds base64-encoded RTF; the deserializer decodes it and keeps only the plain
    /// text.
    /// </summary>
    [DataContract]
    public class SimpleRichEdit : BaseControl
    {
        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "RichEdit_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Форматированный текст {0}"; }
        }
    }

    /// <summary>
    /// Связь между элементами формы; в отчёт не записывается
    /// </summary>
    [DataContract]
    public class Link : BaseControl
    {
        /// <summary>
        /// EditorViewSerializer.DeserControls skips Link controls, so no value is read for them
        /// from the report.
        /// </summary>
        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Link_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Связь {0}"; }
        }
    }
}
