/*
 * Carry data for the editor's add, edit, remove and load element events; they do not derive from
 * EventArgs and only hold what the raiser sets.
 */
using System;
using System.Xml;
using System.IO;
using DevExpress.XtraGrid.Views.Grid;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Event
{
    public class AddControlEventArgs
    {
        public Type type { get; set; }
    }
    public class AddControlEditEventArgs
    {
        public Type type { get; set; }
        /// <summary>
        /// Only the edit variant carries a data type with the control type to add.
        /// </summary>
        public SimpleDataType dt { get; set; }
    }
    public class RemoveControlEventArgs
    {
        /// <summary>
        /// Удаляемый элемент
        /// </summary>
        public BaseControl Control { get; set; }
    }
    public class LoadEventArgs
    {
        /// <summary>
        /// Загруженные данные элемента
        /// </summary>
        public TextReader XmlReader { get; set; }
    }

}
