/*
 * Выпадающий список над справочником и сам справочник.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using torbetra.Common.View;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Choices are not stored in the combo box: Items reads them from the Source dictionary each
    /// time it is accessed.
    /// </summary>
    [DataContract]
    public class ComboBox : BaseControl
    {
        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "ComboBox_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Список {0}"; }
        }

        [DisplayName("Справочник")]
        [Category("Проектирование")]
        [DataMember]
        public DictionaryList Source { get; set; }

        /// <summary>Действующие значения справочника</summary>
        [Browsable(false)]
        public List<torbetraComboBoxItem> Items
        {
            get
            {
                // With no dictionary chosen there are no choices, and a new empty list is returned
                // rather than null, so callers can enumerate it without a check.
                if (Source == null) return new List<torbetraComboBoxItem>();
                // Only active values are offered, each mapped to a new item with Code as ID and
                // Description as Name; e.g. values {A, active} and {B, inactive} give one item
                // with ID A. The list is rebuilt on every read, so changes made to it never reach
                // Source.
                return Source.Items.Where(x => x.Active)
                    .Select(x => new torbetraComboBoxItem { ID = x.Code, Name = x.Description }).ToList();
            }
        }

        /// <summary>Имя элемента, значение которого копируется в этот список</summary>
        [DisplayName("Источник значения")]
        [Category("Привязка")]
        [DataMember]
        public string SourceControlName { get; set; }
    }

    /// <summary>
    /// Значение выпадающего списка
    /// </summary>
    [DataContract]
    public class torbetraComboBoxItem
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Lists show the description text, not the code.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    [DataContract]
    public class DictionaryList : BaseControl
    {
        /// <summary>
        /// Created on first read of Items, so a dictionary loaded without values still yields an
        /// empty list instead of null.
        /// </summary>
        private List<DictionaryListItem> _items;

        public event EventHandler<MetaDataListAddedEventArgs> ListRemoving;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Dictionary_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Справочник {0}"; }
        }

        [DisplayName("Значения")]
        [Category("Проектирование")]
        [DataMember]
        public List<DictionaryListItem> Items
        {
            get { return _items ?? (_items = new List<DictionaryListItem>()); }
            set { _items = value; }
        }
    }

    /// <summary>
    /// Значение справочника; в отчёт записывается тегами Code_tag, Description_tag, Active_tag
    /// </summary>
    [DataContract]
    public class DictionaryListItem
    {
        /// <summary>
        /// Tag names under which each value's code, description and active flag are written into
        /// the report.
        /// </summary>
        public const string Code_tag = "Код";
        public const string Description_tag = "Наименование";
        public const string Active_tag = "Активный";

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// An inactive value stays in the dictionary but is left out of ComboBox.Items.
        /// </summary>
        [DataMember]
        public bool Active { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
