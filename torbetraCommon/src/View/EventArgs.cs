/*
 * Аргументы событий модели формы.
 */
using System;
using System.Windows.Forms;
using torbetra.Common.ControlModel;

namespace torbetra.Common.View
{
    /// <summary>Элемент, добавляемый в форму или удаляемый из неё</summary>
    public class torbetraControlsEventHandlerArgs : EventArgs
    {
        public BaseControl control;
    }

    /// <summary>Справочник метаданных формы</summary>
    public class MetaDataListAddedEventArgs : EventArgs
    {
        public DictionaryList newItem;
    }

    /// <summary>Изменение набора показанных страниц</summary>
    public enum ChangeType { Add, Remove }
}
