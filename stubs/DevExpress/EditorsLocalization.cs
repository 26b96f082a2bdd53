// Stand-in for DevExpress.XtraEditors.Controls localization (DevExpress WinForms is not available here):
// the editors' localizer base; Active holds the localizer the editors ask for their texts.
namespace DevExpress.XtraEditors.Controls
{
    public enum StringId
    {
        DateEditClear,
        DateEditToday,
        TextEditMenuPaste,
        TextEditMenuCopy,
        TextEditMenuCut,
        TextEditMenuDelete,
        TextEditMenuSelectAll,
        TextEditMenuUndo
    }

    public class Localizer
    {
        private static Localizer active = new Localizer();

        public static Localizer Active
        {
            get { return active; }
            set { active = value ?? new Localizer(); }
        }

        public virtual string Language
        {
            get { return "English"; }
        }

        public virtual string GetLocalizedString(StringId id)
        {
            return id.ToString();
        }
    }
}
