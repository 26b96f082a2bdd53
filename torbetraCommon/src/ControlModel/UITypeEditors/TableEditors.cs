/*
 * Редакторы вложенных таблиц мета-таблицы в окне свойств конструктора.
 */
using System;
using System.ComponentModel.Design;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Редактор коллекции таблиц мета-таблицы
    /// </summary>
    public class TableEditor : CollectionEditor
    {
        public TableEditor(Type type) : base(type)
        {
        }

        protected override Type[] CreateNewItemTypes()
        {
            return new[] { typeof(Grid), typeof(GridAddedRow) };
        }
    }
}

namespace torbetra.Common.ControlModel.UITypeEditors
{
    /// <summary>
    /// Конструктор мета-таблицы: тот же редактор коллекции таблиц
    /// </summary>
    public class MetaGridValueEditor : TableEditor
    {
        public MetaGridValueEditor(Type type) : base(type)
        {
        }
    }
}
