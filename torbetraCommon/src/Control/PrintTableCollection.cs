/*
 * Таблицы печатной формы (элемент PrintItem типа TableCollection): колонки, строки и ячейки.
 * Хранятся в модели вместе с PrintingForm; ctrl, xuc и VisibilityElement заполняются при печати.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Control
{
    [CollectionDataContract]
    public class PrintTableCollection : List<PrintTableCollectionItem> { }

    /// <summary>
    /// Таблица печатной формы: обычная (значения ячеек - тексты, $элемент, шаблоны),
    /// таблица с добавляемыми строками (TableNameAddedRow) или с добавляемыми страницами (TableName)
    /// </summary>
    [DataContract]
    public class PrintTableCollectionItem
    {
        private List<PrintTableCollectionItemColumn> _columns;
        private List<PrintTableCollectionItemRow> _rows;

        [DataMember] public string TableName { get; set; }
        [DataMember] public string TableNameAddedRow { get; set; }
        [DataMember] public string TableCaption { get; set; }
        [DataMember] public bool IsTableAddedPage { get; set; }
        [DataMember] public bool IsTableAddedRow { get; set; }
        [DataMember] public bool IsHideLines { get; set; }

        [DataMember]
        public List<PrintTableCollectionItemColumn> Columns
        {
            get { return _columns ?? (_columns = new List<PrintTableCollectionItemColumn>()); }
            set { _columns = value; }
        }

        [DataMember]
        public List<PrintTableCollectionItemRow> Rows
        {
            get { return _rows ?? (_rows = new List<PrintTableCollectionItemRow>()); }
            set { _rows = value; }
        }

        /// <summary>Элемент отчёта, из которого печатается таблица</summary>
        public BaseControl ctrl;
    }

    [DataContract]
    public class PrintTableCollectionItemColumn
    {
        [DataMember] public float Width { get; set; }
        [DataMember] public bool IsMerge { get; set; }
        [DataMember] public bool IsInVisible { get; set; }
        [DataMember] public PrintTableColumnFont Font { get; set; }
    }

    /// <summary>Шрифт заголовка колонки</summary>
    [DataContract]
    public class PrintTableColumnFont
    {
        [DataMember] public Font Font { get; set; }
    }

    [DataContract]
    public class PrintTableCollectionItemRow
    {
        private PrintTableItemCellCollection _cells;

        [DataMember]
        public PrintTableItemCellCollection Cells
        {
            get { return _cells ?? (_cells = new PrintTableItemCellCollection()); }
            set { _cells = value; }
        }

        [DataMember] public bool IsMerge { get; set; }
        [DataMember] public bool IsInVisible { get; set; }
        /// <summary>Строка печатается, если элемент с этим именем не скрыт</summary>
        [DataMember] public string VisibilityElementName { get; set; }

        public BaseControl VisibilityElement;
        /// <summary>Значения ячеек вида $ячейка:таблица</summary>
        public string[] ValuesCells;
    }

    [CollectionDataContract]
    public class PrintTableItemCellCollection : List<PrintTableCollectionItemCell> { }

    [DataContract]
    public class PrintTableCollectionItemCell
    {
        /// <summary>Текст, $имя элемента, $имя ячейки:имя таблицы или таблица!ячейка</summary>
        [DataMember] public string Value { get; set; }
        [DataMember] public bool IsTemplate { get; set; }
        /// <summary>Шаблон string.Format, значения - ValuesTemplate</summary>
        [DataMember] public string TextTemplate { get; set; }
        [DataMember] public string[] ValuesTemplate { get; set; }
        [DataMember] public PrintingFont Font { get; set; }
        [DataMember] public float TextSize { get; set; }
        [DataMember] public StringAlignment Alignment { get; set; }
        [DataMember] public VerticalAlignment VAlignment { get; set; }
        [DataMember] public bool IsBold { get; set; }
        [DataMember] public bool IsItalic { get; set; }
        [DataMember] public bool IsUnderLine { get; set; }
        [DataMember] public bool IsBackGround { get; set; }

        public BaseControl[] ctrl;
        public object xuc;
    }
}
