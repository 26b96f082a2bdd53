namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Элемент, привязанный к управляющему контролу той же формы
    /// </summary>
    public interface IListConrol
    {
        BaseControl ListControl { get; set; }

        void CloneListControl(IListConrol newControl);
    }
}
