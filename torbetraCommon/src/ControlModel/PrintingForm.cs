/*
 * Настройки печатной формы отчёта, хранимые в модели.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using torbetra.Common.Control;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Holds print settings as serialized data. A PrintingForm carries its font, form type, header
    /// and title flags and a list of PrintItem entries. Each PrintItem can hold nested PrintItem
    /// lists and a table collection, so the settings form a tree. The list properties of both
    /// classes, apart from the Values array, are created on first read.
    /// </summary>
    [DataContract]
    public class PrintingForm
    {
        private PrintItemCollection _printItems;

        [DataMember]
        public PrintingFont Font { get; set; }

        [DataMember]
        public PrintingType PrintingType { get; set; }

        [DataMember]
        public bool ShowHeader { get; set; }

        [DataMember]
        public bool ShowTitle { get; set; }

        [DataMember]
        public PrintItemCollection PrintItems
        {
            // The getter never returns null, even for a form deserialized without PrintItems.
            // DataContractSerializer leaves the field null and runs no constructor, so the getter
            // creates the list.
            get { return _printItems ?? (_printItems = new PrintItemCollection()); }
            set { _printItems = value; }
        }
    }

    /// <summary>
    /// Gives the PrintItem list a collection data contract of its own.
    /// </summary>
    [CollectionDataContract]
    public class PrintItemCollection : List<PrintItem> { }

    /// <summary>
    /// Элемент печатной формы: текст по шаблону, элемент формы или таблица
    /// </summary>
    [DataContract]
    public class PrintItem
    {
        private List<PrintItem> _collectionItems;
        private List<PrintItem> _printItems;
        private PrintTableCollection _printTableCollectionItems;

        [DataMember] public PrintItemType ItemType { get; set; }
        [DataMember] public PrintTableItemType TableItemType { get; set; }
        [DataMember] public string ElementName { get; set; }
        [DataMember] public string TableName { get; set; }
        [DataMember] public string TemplateHeader { get; set; }
        [DataMember] public string TextTemplate { get; set; }
        [DataMember] public string VisibilityElementName { get; set; }
        /// <summary>
        /// Unlike the list properties below, Values has no lazy getter and stays null until it is
        /// set.
        /// </summary>
        [DataMember] public string[] Values { get; set; }
        [DataMember] public PrintingFont Font { get; set; }
        [DataMember] public float TextSize { get; set; }
        /// <summary>
        /// StringAlignment comes from System.Drawing and sets horizontal alignment; vertical
        /// alignment uses the model's own VerticalAlignment enum in VAlignment.
        /// </summary>
        [DataMember] public StringAlignment Alignment { get; set; }
        [DataMember] public VerticalAlignment VAlignment { get; set; }
        [DataMember] public bool IsBackGround { get; set; }
        [DataMember] public bool IsChild { get; set; }
        [DataMember] public bool IsInVisible { get; set; }
        [DataMember] public bool IsItalic { get; set; }
        [DataMember] public bool IsLandscape { get; set; }
        [DataMember] public bool IsNoBorder { get; set; }
        [DataMember] public float WidthFirstColumn { get; set; }
        [DataMember] public float WidthLastColumn { get; set; }

        [DataMember]
        public List<PrintItem> CollectionItems
        {
            // Reading this property on an item that has no list stores a new empty list, so even a
            // read changes the object.
            get { return _collectionItems ?? (_collectionItems = new List<PrintItem>()); }
            set { _collectionItems = value; }
        }

        [DataMember]
        public List<PrintItem> PrintItems
        {
            get { return _printItems ?? (_printItems = new List<PrintItem>()); }
            set { _printItems = value; }
        }

        [DataMember]
        public PrintTableCollection PrintTableCollectionItems
        {
            get { return _printTableCollectionItems ?? (_printTableCollectionItems = new PrintTableCollection()); }
            set { _printTableCollectionItems = value; }
        }
    }
}
