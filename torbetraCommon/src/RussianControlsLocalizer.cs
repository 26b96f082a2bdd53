/*
 * Supplies Russian text for DevExpress editor controls by overriding the editors' localizer: the
 * date editor's Clear and Today buttons and the text editor's context menu commands get fixed
 * Russian strings, while every other id is left to the base localizer.
 */
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;


namespace torbetra.Common
{
    /// <summary>
    /// Here you can translate messages into Russian:
    /// </summary>
    public class RussianControlsLocalizer : DevExpress.XtraEditors.Controls.Localizer
    {
        public override string Language
        {
            get { return "Russian"; }
        }

        /// <summary>
        /// The switch maps exactly eight ids to literal Russian strings and returns as soon as one
        /// matches.
        /// </summary>
        public override string GetLocalizedString(StringId id)
        {
            switch (id)
            {
                case DevExpress.XtraEditors.Controls.StringId.DateEditClear:
                    return "Очистить";
                case DevExpress.XtraEditors.Controls.StringId.DateEditToday:
                    return "Сегодня";
                case DevExpress.XtraEditors.Controls.StringId.TextEditMenuPaste:
                    return "Вставить";
                case DevExpress.XtraEditors.Controls.StringId.TextEditMenuCopy:
                    return "Копировать";
                case DevExpress.XtraEditors.Controls.StringId.TextEditMenuCut:
                    return "Вырезать";
                case DevExpress.XtraEditors.Controls.StringId.TextEditMenuDelete:
                    return "Удалить";
                case DevExpress.XtraEditors.Controls.StringId.TextEditMenuSelectAll:
                    return "Выделить всё";
                case DevExpress.XtraEditors.Controls.StringId.TextEditMenuUndo:
                    return "Отменить";
            }
            // Any id not listed above falls through to the base localizer, so those controls still
            // show the base text.
            return base.GetLocalizedString(id);
        }
    }

}
