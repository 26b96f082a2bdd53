/*
 * Что печатать или экспортировать: все разделы, выделенный раздел или ничего (отмена).
 */
namespace torbetra.Common.Print
{
    public enum PrintOptionsEnum { None, All, Selected }

    public enum ExportOptionsEnum { None, All, Selected }
}
