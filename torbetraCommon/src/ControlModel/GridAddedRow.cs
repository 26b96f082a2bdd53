/*
 * Таблица, строки которой добавляет пользователь. Значения лежат в Data: колонка Data на каждую
 * колонку таблицы, с CLR-типом её ячеек (GridAddedRowColumn.GetType()).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Rows are not model elements here, and row values are kept only in Data; OwnedControls
    /// therefore covers just Children and Columns.
    /// </summary>
    [DataContract]
    public class GridAddedRow : BaseGrid
    {
        private ControlCollection<GridAddedRowColumn> _columns;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "TableAddedRow_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Таблица с добавлением строк {0}"; }
        }

        [Browsable(false)]
        [DataMember]
        public ControlCollection<GridAddedRowColumn> Columns
        {
            get { return _columns ?? (_columns = new ControlCollection<GridAddedRowColumn>()); }
            set { _columns = value; }
        }

        private string _serializingRowTag;
        [DisplayName("Тег строки")]
        [Category("Сериализация")]
        [DataMember]
        public string SerializingRowTag
        {
            // A null or empty tag falls back to the default row tag, which is then stored, so
            // assigning an empty string reads back as the default.
            get { return string.IsNullOrEmpty(_serializingRowTag) ? (_serializingRowTag = "Строка") : _serializingRowTag; }
            set { _serializingRowTag = value; }
        }

        internal override IEnumerable<BaseControl> OwnedControls()
        {
            return Children.Concat(Columns);
        }

        /// <summary>
        /// Копия таблицы со своими колонками и данными
        /// </summary>
        public override object Clone()
        {
            // After the memberwise clone the base copy shares the Columns collection, so a new one
            // is built, and each copied column is pointed at the copy through both Grid and
            // Parent.
            var copy = (GridAddedRow)base.Clone();
            copy._columns = new ControlCollection<GridAddedRowColumn>();
            foreach (var column in Columns)
            {
                var c = (GridAddedRowColumn)column.Clone();
                c.Grid = copy;
                c.Parent = copy;
                copy._columns.Add(c);
            }
            // As in Grid, Data is duplicated with its own Copy and DataValidating is cleared.
            // Unlike Grid, no NormalizeGrid step follows.
            copy.Data = Data == null ? null : Data.Copy();
            copy.DataValidating = null;
            return copy;
        }
    }

    [DataContract]
    public class GridAddedRowColumn : BaseControl
    {
        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Column_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Колонка {0}"; }
        }

        [DisplayName("Тип колонки")]
        [Category("Проектирование")]
        [DataMember]
        public GridCellType Type { get; set; }

        [DisplayName("Запись логического значения")]
        [Category("Сериализация")]
        [DataMember]
        public BoolSerializtionType boolSerializationType { get; set; }

        [DisplayName("Справочник")]
        [Category("Проектирование")]
        [DataMember]
        public DictionaryList Source { get; set; }

        [DisplayName("Текст надписи")]
        [Category("Проектирование")]
        [DataMember]
        public string TextLabel { get; set; }

        [DisplayName("Формат")]
        [Category("Проектирование")]
        [DataMember]
        public string FieldFormat { get; set; }

        [DisplayName("Знаков после запятой")]
        [Category("Проектирование")]
        [DataMember]
        public int MaxFloatLength { get; set; }

        [DisplayName("Ширина колонки")]
        [Category("Макет")]
        [DataMember]
        public int WidthColumn { get; set; }

        [DisplayName("Счётчик строк")]
        [Category("Проектирование")]
        [DataMember]
        public bool IsCounter { get; set; }

        [DisplayName("Тип формулы")]
        [Category("Формулы")]
        [DataMember]
        public FormulaType FormulaType { get; set; }

        [DisplayName("Формула")]
        [Category("Формулы")]
        [DataMember]
        public string Formulae { get; set; }

        /// <summary>
        /// This is not a DataMember, so it is not saved and reads 0 after a model is loaded.
        /// </summary>
        [Browsable(false)]
        public int AbsoluteIndexInRow { get; set; }

        [Browsable(false)]
        [DataMember]
        public GridAddedRow Grid { get; set; }

        /// <summary>
        /// CLR-тип значений колонки: так строится колонка Data
        /// </summary>
        public new Type GetType()
        {
            // This hides object.GetType, so only a call through a GridAddedRowColumn reference
            // reaches it; through BaseControl or object the runtime class comes back instead.
            // Integer maps to long, Double to double, Date to DateTime and Check to bool, and
            // every other type, e.g. List, Label or Text, gives string.
            switch (Type)
            {
                case GridCellType.Integer: return typeof(long);
                case GridCellType.Double: return typeof(double);
                case GridCellType.Date: return typeof(DateTime);
                case GridCellType.Check: return typeof(bool);
                default: return typeof(string);
            }
        }
    }

    /// <summary>
    /// Группа страниц, добавляемых пользователем. Children[0] - шаблон страницы, добавленные
    /// страницы (Pages) - его копии с постфиксом имени $номер.
    /// </summary>
    [DataContract]
    public class GridAddedPage : BaseGrid
    {
        private ControlCollection<GridAddedPageColumn> _columns;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "TableAddedPage_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Группа страниц {0}"; }
        }

        [Browsable(false)]
        [DataMember]
        public ControlCollection<GridAddedPageColumn> Columns
        {
            get { return _columns ?? (_columns = new ControlCollection<GridAddedPageColumn>()); }
            set { _columns = value; }
        }

        internal override IEnumerable<BaseControl> OwnedControls()
        {
            return Children.Concat(Columns);
        }

        /// <summary>Добавленные страницы</summary>
        [Browsable(false)]
        public List<BaseControl> Pages
        {
            // Every child after the template at index 0, as a new list on each read; with only the
            // template present the list is empty.
            get { return Children.Skip(1).ToList(); }
        }

        /// <summary>Добавляет страницу в конец группы</summary>
        public BaseControl NewPage()
        {
            return NewPage(-1);
        }

        /// <summary>
        /// Добавляет копию шаблона страницы на место index (-1 - в конец)
        /// </summary>
        public BaseControl NewPage(int index)
        {
            // The template must be at Children[0]; on an empty group this index throws.
            var template = Children[0];
            // The number starts at the child count and rises until no child is named the
            // template's name plus "$" plus the number. E.g. a template and two pages give Count
            // 3, so "$3" is tried first, and "$4" if a child already has the "$3" name.
            int number = Children.Count;
            while (Children.Any(c => c.Name == template.Name + "$" + number)) number++;
            string postfix = "$" + number;
            var page = (BaseControl)template.Clone();
            ReportUtils.RenameChildren(new List<BaseControl> { page }, postfix, postfix, number);
            // Page copies are made visible and shown on their panel, whatever the template's flags
            // are.
            if (page is Page)
            {
                (page as Page).Visible_Page = true;
                (page as Page).IsShownPanel = true;
            }
            // Attaching appends the page last and sets its parent, root and pages through SetRoot.
            // ControlAdded fires at this point, while the page is still last.
            AddChildren(page, Root as Report);
            // After the append the page sits at Count - 1, so the accepted indexes run from 1 to
            // Count - 2, and 0 is excluded to keep the template first. E.g. with [T, P1, P2] and
            // index 1, Count is 4 and 1 < 3, giving [T, new, P1, P2]; index 0 or -1 leaves the
            // page at the end.
            if (index >= 1 && index < Children.Count - 1)
            {
                Children.Remove(page);
                Children.Insert(index, page);
            }
            return page;
        }
    }

    [DataContract]
    public class GridAddedPageColumn : BaseControl
    {
        [DisplayName("Поле")]
        [Category("Проектирование")]
        [DataMember]
        public string FieldName { get; set; }

        [DisplayName("Ширина колонки")]
        [Category("Макет")]
        [DataMember]
        public int WidthColumn { get; set; }
    }
}
