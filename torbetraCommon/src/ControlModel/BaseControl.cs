/*
 * Base of every element of a report model. A model file (.aff) is a NetDataContractSerializer
 * file of Report, so the names of the classes and of their data members are the file format.
 * AddChildren sets Parent, Root, ParentPage and RootPage of the added subtree; setting EditValue
 * raises PropertyChanged("EditValue"), which dependent controls and meta-controls listen to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using DevExpress.XtraTreeList.Nodes;
using torbetra.Common.Validator;
using torbetra.Common.View;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Обработчик добавления и удаления элемента формы
    /// </summary>
    public delegate void torbetraControlsEventHandler(object sender, torbetraControlsEventHandlerArgs args);

    [DataContract]
    public class BaseControl : INotifyPropertyChanged, ICloneable
    {
        private static int element_counter;
        private object _editValue;
        private List<BaseControl> _children;
        private List<IValidationItem> _validators;
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;
        public event torbetraControlsEventHandler ControlAdded;
        public event torbetraControlsEventHandler ControlRemoving;

        public BaseControl()
        {
            new_element_index = ++element_counter;
        }

        /// <summary>
        /// Номер элемента, подставляемый в шаблоны имени и подписи
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public int new_element_index { get; set; }

        [Browsable(false)]
        protected virtual string TemplateName
        {
            get { return "Element_{0}"; }
        }

        [Browsable(false)]
        protected virtual string TemplateCaption
        {
            get { return "Элемент {0}"; }
        }

        [DisplayName("Имя")]
        [Category("Проектирование")]
        [DataMember]
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                    _name = string.Format(TemplateName, new_element_index);
                return _name;
            }
            set { _name = value; }
        }

        private string _caption;
        [DisplayName("Подпись")]
        [Category("Проектирование")]
        [DataMember]
        public virtual string Caption
        {
            get
            {
                if (_caption == null)
                    _caption = string.Format(TemplateCaption, new_element_index);
                return _caption;
            }
            set { _caption = value; }
        }

        [DisplayName("Описание")]
        [Category("Проектирование")]
        [DataMember]
        public string Description { get; set; }

        [DisplayName("Класс")]
        [Category("Проектирование")]
        [DataMember]
        public string Class { get; set; }

        private string _serializingTag;
        [DisplayName("Тег сериализации")]
        [Category("Сериализация")]
        [DataMember]
        public string SerializingTag
        {
            get
            {
                if (string.IsNullOrEmpty(_serializingTag))
                    _serializingTag = Name;
                return _serializingTag;
            }
            set { _serializingTag = value; }
        }

        [DisplayName("Альтернативный тег сериализации")]
        [Category("Сериализация")]
        [DataMember]
        public string AlternativeSerializingTag { get; set; }

        [DisplayName("Обязательно для заполнения")]
        [Category("Проверка")]
        [DataMember]
        public virtual bool IsMandatoryToFill { get; set; }

        [DisplayName("Очищать при скрытии")]
        [Category("Проверка")]
        [DataMember]
        public bool IsCleaningOnUnvisible { get; set; }

        [Browsable(false)]
        [DataMember]
        public List<BaseControl> Children
        {
            get { return _children ?? (_children = new List<BaseControl>()); }
            set { _children = value; }
        }

        [Browsable(false)]
        [DataMember]
        public List<IValidationItem> EditorValidators
        {
            get { return _validators ?? (_validators = new List<IValidationItem>()); }
            set { _validators = value; }
        }

        [Browsable(false)]
        [DataMember]
        public BaseControl Parent { get; set; }

        [Browsable(false)]
        [DataMember]
        public BaseControl Root { get; set; }

        [Browsable(false)]
        [DataMember]
        public Page ParentPage { get; set; }

        [Browsable(false)]
        [DataMember]
        public Page RootPage { get; set; }

        /// <summary>
        /// Значение элемента; его изменение сообщается через PropertyChanged("EditValue")
        /// </summary>
        [Browsable(false)]
        public virtual object EditValue
        {
            get { return _editValue; }
            set
            {
                if (Equals(_editValue, value)) return;
                _editValue = value;
                NotifyPropertyChanged("EditValue");
            }
        }

        /// <summary>
        /// Текст значения (у значения справочника - его код)
        /// </summary>
        [Browsable(false)]
        public virtual string Text
        {
            get
            {
                object value = EditValue;
                if (value == null || value == DBNull.Value) return string.Empty;
                if (value is DateTime) return ((DateTime)value).ToString("dd.MM.yyyy");
                return ReportUtils.GetValueCode(value) ?? string.Empty;
            }
        }

        [Browsable(false)]
        public object Tag { get; set; }

        [Browsable(false)]
        public TreeListNode tlItem { get; set; }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Повторно сообщает об изменении значения</summary>
        public void PerfomEditValueChanged()
        {
            NotifyPropertyChanged("EditValue");
        }

        public virtual bool CanContains(Type t)
        {
            return false;
        }

        /// <summary>
        /// Добавляет дочерний элемент и проставляет ему и его потомкам родителя, корень и страницы
        /// </summary>
        public void AddChildren(BaseControl child, Report root)
        {
            Children.Add(child);
            child.Parent = this;
            child.SetRoot(root);
            ControlAdded?.Invoke(this, new torbetraControlsEventHandlerArgs { control = child });
        }

        /// <summary>
        /// Проставляет корень, страницу-родителя и корневую страницу элементу и всем его потомкам
        /// (потомку без родителя родителем становится этот элемент)
        /// </summary>
        internal void SetRoot(Report root)
        {
            Root = root;
            BaseControl p = Parent;
            ParentPage = null;
            RootPage = null;
            while (p != null)
            {
                if (ParentPage == null && p is Page) ParentPage = p as Page;
                if (p is Page && !(p is Report)) RootPage = p as Page;
                p = p.Parent;
            }
            if (RootPage == null) RootPage = ParentPage;
            foreach (var child in OwnedControls())
            {
                if (child.Parent == null) child.Parent = this;
                child.SetRoot(root);
            }
        }

        /// <summary>
        /// Элементы, принадлежащие этому элементу (дети, а у таблиц строки, колонки и ячейки)
        /// </summary>
        internal virtual IEnumerable<BaseControl> OwnedControls()
        {
            return Children;
        }

        /// <summary>
        /// Удаляет элемент из родителя
        /// </summary>
        public void Remove()
        {
            ControlRemoving?.Invoke(this, new torbetraControlsEventHandlerArgs { control = this });
            if (Parent != null) Parent.Children.Remove(this);
        }

        /// <summary>
        /// Сбрасывает значение элемента
        /// </summary>
        public virtual void ClearProperty()
        {
            EditValue = null;
        }

        /// <summary>
        /// Глубокая копия: дети копируются, подписчики и узел дерева не переносятся
        /// </summary>
        public virtual object Clone()
        {
            var copy = (BaseControl)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.ControlAdded = null;
            copy.ControlRemoving = null;
            copy.tlItem = null;
            copy._validators = EditorValidators.Select(v => (IValidationItem)v.Clone()).ToList();
            copy._children = new List<BaseControl>();
            foreach (var child in Children)
            {
                copy._children.Add((BaseControl)child.Clone(copy));
            }
            return copy;
        }

        /// <summary>
        /// Копия элемента с новым родителем
        /// </summary>
        public object Clone(BaseControl parent)
        {
            var copy = (BaseControl)Clone();
            copy.Parent = parent;
            copy.SetRoot(parent == null ? Root as Report : (parent as Report ?? parent.Root as Report));
            return copy;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
