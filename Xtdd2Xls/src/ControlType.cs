/*
 * Вид элемента отчета, определяемый по описанию элемента в схеме (ElementInfo).
 */
namespace Xtdd2Xls
{
    public enum ControlType { Simple, ComboBoxOrCheckBox, Grid, GridAddedPage, Page }
}
