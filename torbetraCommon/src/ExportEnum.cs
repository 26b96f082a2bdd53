/*
 * Куда выводится печатная форма отчёта: просмотр или файл.
 */
namespace torbetra.Common
{
    public enum ExportEnum { Preview, Pdf, Rtf, Excel }
}
