/*
 * Maps each print-preview text id from the DevExpress XtraPrinting library to one fixed Russian
 * string. The class overrides two members of the library's PreviewLocalizer: a Language property
 * that names the localizer, and GetLocalizedString, which is one switch over the id that returns
 * as soon as a case matches. No state is kept, so each call depends only on the id passed in and
 * one id always yields the same text. Ids without a case get the base class's GetLocalizedString
 * text.
 */
using DevExpress.XtraPrinting.Localization;
using System;

namespace torbetra.Common
{
    /// <summary>
    /// Derives from PreviewLocalizer so it can stand in wherever the library asks a localizer for
    /// preview texts. It adds no fields or constructors, so instances are interchangeable and hold
    /// nothing between calls.
    /// </summary>
    public class RussianPrintLocalizer : PreviewLocalizer
    {
        /// <summary>
        /// Names the language this localizer supplies. The getter returns a constant and does no
        /// lookup, so reading it never depends on GetLocalizedString or on any id.
        /// </summary>
        public override string Language
        {
            get
            {
                return "Russian";
            }
        }

        /// <summary>
        /// Resolves one id by a switch in which every listed case returns its literal at once, so
        /// at most one comparison chain runs per call and nothing is cached or built. Because C#
        /// forbids duplicate case labels, giving one id a second mapping does not compile; change
        /// the existing case instead. A case that names an id missing from the referenced
        /// PreviewStringId enum also fails to compile. An integer cast to PreviewStringId that
        /// matches no listed member reaches the default branch.
        /// </summary>
        public override string GetLocalizedString(PreviewStringId id)
        {
            // Holds the result only for the default branch; every listed case returns its own
            // literal and never reads or writes this variable.
            String res = string.Empty;

            switch (id)
            {
                // Dialog button captions are spread through the list rather than grouped; the
                // order of the cases has no effect on which text is returned, because each id can
                // match only one label.
                case PreviewStringId.Button_Help: return "Справка";
                case PreviewStringId.TB_TTip_PageSetup: return "Параметры страницы";
                case PreviewStringId.MPForm_Lbl_Pages: return "Страницы";
                // The trailing colon is part of the text, so whatever shows the zoom value after
                // it gets no separator from this method.
                case PreviewStringId.SB_ZoomFactor: return "Масштаб:";
                case PreviewStringId.TB_TTip_ZoomIn: return "Увеличить";
                case PreviewStringId.TB_TTip_FirstPage: return "Первая страница";
                case PreviewStringId.TB_TTip_PreviousPage: return "Предыдущая страница";
                case PreviewStringId.TB_TTip_NextPage: return "Следующая страница";
                // Sentence messages such as this one end with their own full stop; callers receive
                // the whole sentence and add nothing to it here.
                case PreviewStringId.Msg_EmptyDocument: return "Нет данных для вывода на печать.";
                case PreviewStringId.Msg_CreatingDocument: return "Создание документа...";
                case PreviewStringId.TB_TTip_MultiplePages: return "Несколько страниц";
                case PreviewStringId.Button_Apply: return "Применить";
                case PreviewStringId.TB_TTip_ZoomOut: return "Уменьшить";
                // The zoom control's own caption, not the zoom-in tooltip above.
                case PreviewStringId.TB_TTip_Zoom: return "Масштаб";
                // Direct printing and the print-dialog tooltip on the next case map to the same
                // word; only the id tells them apart.
                case PreviewStringId.TB_TTip_PrintDirect: return "Печать";
                case PreviewStringId.TB_TTip_Magnifier: return "Увеличение";
                case PreviewStringId.TB_TTip_Print: return "Печать";
                case PreviewStringId.Button_Cancel: return "Отмена";
                case PreviewStringId.TB_TTip_Close: return "Закрыть просмотр";
                case PreviewStringId.TB_TTip_Backgr: return "Фон";
                case PreviewStringId.TB_TTip_EditPageHF: return "Колонтитулы";
                case PreviewStringId.Button_Ok: return "ОК";
                // The parentheses are part of the returned string, so the "none" value shows in
                // brackets wherever it is used.
                case PreviewStringId.SB_PageNone: return "(нет)";
                case PreviewStringId.TB_TTip_LastPage: return "Последняя страница";
                case PreviewStringId.Msg_UnavailableNetPrinter: return "Сетевой принтер недоступен.";
                case PreviewStringId.Msg_NeedPrinter: return "Принтер не установлен.";
                case PreviewStringId.Msg_WrongPrinter: return "Неверное имя принтера. Проверьте настройки принтера.";
                case PreviewStringId.Msg_WrongPrinting: return "Ошибка при печати документа";
                // The escape \n embeds a line break, so the warning and the closing question come
                // out on two lines when the text is shown as one message.
                case PreviewStringId.Msg_WrongPageSettings: return "Выбранный принтер не поддерживает такой размер бумаги.\nПечатать?";
                case PreviewStringId.Msg_CustomDrawWarning: return "Предупреждение!";
                case PreviewStringId.PreviewForm_Caption: return "Просмотр";
                case PreviewStringId.TB_TTip_Customize: return "Настроить";
                // The margin unit names and the four margin labels below are plain captions with
                // no placeholders, so they pass through with no formatting.
                case PreviewStringId.Margin_Inch: return "Дюйм";
                case PreviewStringId.Margin_Millimeter: return "мм";
                case PreviewStringId.Margin_TopMargin: return "Верхнее поле";
                case PreviewStringId.Margin_BottomMargin: return "Нижнее поле";
                case PreviewStringId.Margin_LeftMargin: return "Левое поле";
                case PreviewStringId.Margin_RightMargin: return "Правое поле";
                case PreviewStringId.ScrollingInfo_Page: return "Страница";
                // A single sentence that ends in a question; the text itself sets no button
                // choice, it only supplies the wording.
                case PreviewStringId.Msg_PageMarginsWarning: return "Одно или несколько полей лежат вне области печати. Продолжить?";
                // A composite format string with two slots: formatted with 3 and 10 it reads
                // "Страница 3 из 10". A literal brace added to this text would have to be doubled,
                // as {{ or }}, or formatting would fail.
                case PreviewStringId.SB_PageInfo: return "Страница {0} из {1}";
                case PreviewStringId.TB_TTip_HandTool: return "Перемещать";
                case PreviewStringId.TB_TTip_Export: return "Экспорт";
                case PreviewStringId.TB_TTip_Send: return "Отправить по почте";
                case PreviewStringId.TB_TTip_Map: return "Оглавление";
                case PreviewStringId.TB_TTip_Search: return "Найти";
                case PreviewStringId.TB_TTip_Watermark: return "Подложка";
                // Menu captions run from here to the layout item; the ones that open a dialog end
                // in three dots as part of the returned text, for example page setup, print, fill
                // and watermark.
                case PreviewStringId.MenuItem_File: return "Файл";
                case PreviewStringId.MenuItem_View: return "Вид";
                case PreviewStringId.MenuItem_Background: return "Фон";
                case PreviewStringId.MenuItem_PageSetup: return "Параметры страницы...";
                case PreviewStringId.MenuItem_Print: return "Печать...";
                // Longer than the toolbar tooltip for the same action, because this caption names
                // the default printer in full.
                case PreviewStringId.MenuItem_PrintDirect: return "Печать на принтере по умолчанию";
                case PreviewStringId.MenuItem_Export: return "Экспорт";
                case PreviewStringId.MenuItem_Send: return "Отправить по почте";
                case PreviewStringId.MenuItem_Exit: return "Выход";
                case PreviewStringId.MenuItem_ViewToolbar: return "Панель инструментов";
                case PreviewStringId.MenuItem_ViewStatusbar: return "Строка состояния";
                // The continuous and facing view items are mapped to two opposite phrases; each is
                // a plain caption without placeholders.
                case PreviewStringId.MenuItem_ViewContinuous: return "Скрыть пробелы";
                case PreviewStringId.MenuItem_ViewFacing: return "Показать пробелы";
                case PreviewStringId.MenuItem_BackgrColor: return "Заливка...";
                case PreviewStringId.MenuItem_Watermark: return "Подложка...";
                // The export format captions up to the graphic item name the file type only; the
                // text carries no extension or wildcard pattern.
                case PreviewStringId.MenuItem_PdfDocument: return "Документ Adobe Acrobat";
                case PreviewStringId.MenuItem_TxtDocument: return "Текстовый документ";
                case PreviewStringId.MenuItem_CsvDocument: return "CSV файл";
                case PreviewStringId.MenuItem_MhtDocument: return "Документ MHT";
                case PreviewStringId.MenuItem_XlsDocument: return "Документ Excel";
                case PreviewStringId.MenuItem_XlsxDocument: return "Документ Excel 2007";
                case PreviewStringId.MenuItem_RtfDocument: return "Форматированный текст";
                case PreviewStringId.MenuItem_HtmDocument: return "Документ HTML";
                case PreviewStringId.MenuItem_GraphicDocument: return "Картинка";
                // Zoom presets: page width, text width, whole page and two pages; each is a fixed
                // caption with no number in it.
                case PreviewStringId.MenuItem_ZoomPageWidth: return "Ширина страницы";
                case PreviewStringId.MenuItem_ZoomTextWidth: return "Ширина текста";
                case PreviewStringId.MenuItem_ZoomWholePage: return "Страница целиком";
                case PreviewStringId.MenuItem_ZoomTwoPages: return "Две страницы";
                case PreviewStringId.MenuItem_PageLayout: return "Макет страницы";
                // Save dialog filter names from here to the XPS case are only descriptive text;
                // none contains a '|' separator or a pattern such as *.pdf, so none of them is a
                // complete Windows Forms filter string by itself.
                case PreviewStringId.SaveDlg_FilterPdf: return "Документ Adobe Acrobat";
                case PreviewStringId.SaveDlg_FilterTxt: return "Текстовый документ";
                case PreviewStringId.SaveDlg_FilterCsv: return "Документ CSV";
                case PreviewStringId.SaveDlg_FilterMht: return "Документ MHT";
                case PreviewStringId.SaveDlg_FilterXls: return "Документ Excel";
                // The format name in parentheses is what sets this filter name apart from the
                // older Excel entry just above.
                case PreviewStringId.SaveDlg_FilterXlsx: return "Документ Excel (XLSX)";
                case PreviewStringId.SaveDlg_FilterRtf: return "Форматированный текст";
                case PreviewStringId.SaveDlg_FilterHtm: return "Документ HTML";
                // The image filter names follow one pattern, the word for picture plus the format
                // name, for BMP, GIF, JPEG, PNG, TIFF, EMF and WMF.
                case PreviewStringId.SaveDlg_FilterBmp: return "Картинка BMP";
                case PreviewStringId.SaveDlg_FilterGif: return "Картинка GIF";
                case PreviewStringId.SaveDlg_FilterJpeg: return "Картинка JPEG";
                case PreviewStringId.SaveDlg_FilterPng: return "Картинка PNG";
                case PreviewStringId.SaveDlg_FilterTiff: return "Картинка TIFF";
                case PreviewStringId.SaveDlg_FilterEmf: return "Картинка EMF";
                case PreviewStringId.SaveDlg_FilterWmf: return "Картинка WMF";
                case PreviewStringId.SaveDlg_FilterXps: return "Документ XPS";
                // The save dialog title is separate from the filter names and from the open dialog
                // title further down, so each can be changed alone.
                case PreviewStringId.SaveDlg_Title: return "Сохранение документа";
                case PreviewStringId.EMail_From: return "От";
                case PreviewStringId.Msg_IncorrectPageRange: return "Указан неверный диапазон печати.";
                // Watermark form texts start here: the image sizing modes, the text direction
                // choices and the alignment choices that follow are plain captions.
                case PreviewStringId.WMForm_ImageZoom: return "Масштабировать";
                case PreviewStringId.WMForm_Direction_Horizontal: return "По горизонтали";
                case PreviewStringId.WMForm_Direction_Vertical: return "По вертикали";
                // The two diagonal choices are worded by where the text starts and ends, top to
                // bottom for the backward diagonal and bottom to top for the forward one.
                case PreviewStringId.WMForm_Direction_BackwardDiagonal: return "По диагонали сверху вниз";
                case PreviewStringId.WMForm_Direction_ForwardDiagonal: return "По диагонали снизу вверх";
                case PreviewStringId.WMForm_VertAlign_Bottom: return "По нижнему краю";
                case PreviewStringId.WMForm_VertAlign_Middle: return "По середине";
                case PreviewStringId.WMForm_VertAlign_Top: return "По верхнему краю";
                case PreviewStringId.WMForm_HorzAlign_Left: return "По левому краю";
                case PreviewStringId.WMForm_HorzAlign_Center: return "По центру";
                case PreviewStringId.WMForm_HorzAlign_Right: return "По правому краю";
                case PreviewStringId.WMForm_PictureDlg_Title: return "Выбрать картинку";
                case PreviewStringId.WMForm_ImageStretch: return "Растянуть";
                case PreviewStringId.WMForm_ImageClip: return "Обрезать";
                // Preset watermark texts run to the urgent case; they are written in capitals, and
                // whatever uses them receives exactly these characters.
                case PreviewStringId.WMForm_Watermark_Asap: return "КАК МОЖНО СКОРЕЕ";
                case PreviewStringId.WMForm_Watermark_Confidential: return "КОНФИДЕНЦИАЛЬНО";
                case PreviewStringId.WMForm_Watermark_Copy: return "КОПИЯ";
                case PreviewStringId.WMForm_Watermark_DoNotCopy: return "НЕ КОПИРОВАТЬ";
                case PreviewStringId.WMForm_Watermark_Draft: return "ЧЕРНОВИК";
                case PreviewStringId.WMForm_Watermark_Evaluation: return "ОЦЕНКА";
                case PreviewStringId.WMForm_Watermark_Original: return "ОРИГИНАЛ";
                case PreviewStringId.WMForm_Watermark_Personal: return "ЛИЧНОЕ";
                case PreviewStringId.WMForm_Watermark_Sample: return "ОБРАЗЕЦ";
                case PreviewStringId.WMForm_Watermark_TopSecret: return "СЕКРЕТНО";
                case PreviewStringId.WMForm_Watermark_Urgent: return "НЕОТЛОЖНО";
                // Font and number messages start here; the square brackets in the next case are
                // part of the returned string.
                case PreviewStringId.Msg_FontInvalidNumber: return "Указано неверное число.";
                case PreviewStringId.Msg_NotSupportedFont: return "[Шрифт не поддерживается]";
                // The export mode names DifferentFiles, SingleFile and SingleFilePageByPage stay
                // in Latin letters inside the Russian sentence, matching the mode names used in
                // the library's API.
                case PreviewStringId.Msg_NoDifferentFilesInStream: return "Документ не может быть экспортирован в поток в DifferentFiles режиме. Используйте SingleFile или SingleFilePageByPage режим.";
                case PreviewStringId.Msg_BigFileToCreate: return "Выходной файл слишком велик. Попробуйте уменьшить число страниц, или разбить его на несколько документов";
                case PreviewStringId.Msg_BigFileToCreateJPEG: return "Файл вывода слишком велик для создания JPEG файла. Пожалуйста, выберите другой формат изображения или другой режим экспорта.";
                case PreviewStringId.Msg_BigBitmapToCreate: return "Выходной файл слишком велик. Пожалуйста, попробуйте уменьшить разрешение изображения, или выберите другой режим экспорта";
                // The row and column limits in this and the next three messages are literal text;
                // nothing is inserted, so the numbers stay the same whatever file is being
                // exported.
                case PreviewStringId.Msg_XlsMoreThanMaxRows: return "Создаваемый XLS файл слишком велик для формата XLS, т.к. содержит более 65535 строк. Пожалуйста, попробуйте вместо этого экспорт в XLSX.";
                case PreviewStringId.Msg_XlsMoreThanMaxColumns: return "Создаваемый XLS файл слишком велик для формата XLS, т.к. содержит более 255 столбцов. Пожалуйста, попробуйте вместо этого экспорт в XLSX.";
                // This message writes its row count with spaces between digit groups, while the
                // column message below uses a comma; both are only text.
                case PreviewStringId.Msg_XlsxMoreThanMaxRows: return "Создаваемый XLSX файл слишком велик для формата XLSX, т.к. содержит более 1 048 576 строк. Пожалуйста, попробуйте уменьшить число строк в отчете и экспортируйте в XLSX снова.";
                case PreviewStringId.Msg_XlsxMoreThanMaxColumns: return "Создаваемый XLSX файл слишком велик для формата XLSX, т.к. содержит более 16,384 столбцов. Пожалуйста, попробуйте уменьшить число столбцов в отчете и экспортируйте в XLSX снова.";
                // The PRNX file messages here and on the next mapped case name the format in
                // capitals and contain no placeholders.
                case PreviewStringId.Msg_FileDosntHavePrnxExtention: return "Указанный файл не имеет расширения PRNX. Продолжить?";

                case PreviewStringId.Msg_FileDosntContainValidXml: return "Указанный файл не содержит корректных XML данных в PRNX формате. Загрузка остановлена.";
                // Watermark layering and page range options; the pages choice ends with a colon,
                // with room for a range entry after it.
                case PreviewStringId.WMForm_ZOrderRgrItem_InFront: return "Поверх";
                case PreviewStringId.WMForm_ZOrderRgrItem_Behind: return "Снизу";
                case PreviewStringId.WMForm_PageRangeRgrItem_All: return "Все";
                case PreviewStringId.WMForm_PageRangeRgrItem_Pages: return "Страницы:";
                // The '#' signs in these bracketed page info labels are literal characters, not
                // format slots, so no number is put in by this method.
                case PreviewStringId.PageInfo_PageNumber: return "[Страница #]";
                case PreviewStringId.PageInfo_PageNumberOfTotal: return "[Страница # из # страниц]";
                case PreviewStringId.PageInfo_PageDate: return "[Дата печати]";
                case PreviewStringId.PageInfo_PageTime: return "[Время печати]";
                case PreviewStringId.PageInfo_PageUserName: return "[Имя пользователя]";
                // Names for the toolbar, main menu and status bar; each is a short caption without
                // a colon.
                case PreviewStringId.BarText_Toolbar: return "Панель";
                case PreviewStringId.BarText_MainMenu: return "Главное меню";
                case PreviewStringId.BarText_StatusBar: return "Статус";
                // Two slots for the lower and upper bound: with 10 and 500 the text reads "Число
                // должно быть от 10 и до 500."
                case PreviewStringId.Msg_IncorrectZoomFactor: return "Число должно быть от {0} и до {1}.";
                case PreviewStringId.Msg_InvalidMeasurement: return "Это недопустимое измерение";
                // The escaped quotes \" put real quote marks around the {0} slot, so a file name
                // passed as the first argument appears in quotes.
                case PreviewStringId.Msg_CannotAccessFile: return "Процесс не может получить доступ к файлу\"{0}\", так как он занят другим процессом";
                // Same quoting around {0} as the previous message; a literal brace in either text
                // would need doubling to keep formatting working.
                case PreviewStringId.Msg_FileReadOnly: return "Файл \"{0}\" предназначен только для чтения, попробуйте снова с другим именем файла.";
                // This case has an extra space after the colon; C# ignores it and it does not
                // change the returned text.
                case PreviewStringId.Msg_OpenFileQuestion:  return "Вы хотите открыть этот файл?";
                // Scale popup labels; the fit option and the pages-wide label describe fitting by
                // page width, and the group text titles the block.
                case PreviewStringId.ScalePopup_AdjustTo: return "Установить в:";
                case PreviewStringId.ScalePopup_FitTo: return "Подогнать";
                case PreviewStringId.ScalePopup_PagesWide: return "ширина страницы";
                case PreviewStringId.ScalePopup_GroupText: return "Масштабирование";
                // The text opens with a percent sign and has no number of its own, so any value
                // shown with it comes from elsewhere.
                case PreviewStringId.ScalePopup_NormalSize: return "% от нормального размера";
                case PreviewStringId.TB_TTip_Scale: return "Масштаб";
                // Export option labels start here, one block per format; the mode label and the
                // page range label recur for RTF, HTML, XLS, XLSX and image with the same or
                // near-same text.
                case PreviewStringId.ExportOption_RtfExportMode: return "Режим экспорта:";
                case PreviewStringId.ExportOption_RtfExportMode_SingleFile: return "Один файл без разбивки на страницы";
                case PreviewStringId.ExportOption_RtfExportMode_SingleFilePageByPage: return "Один файл с разбивкой на страницы";
                case PreviewStringId.ExportOption_RtfPageRange: return "Интервал страниц:";
                // The RTF watermark export option is a label only; whether watermarks are written
                // is decided elsewhere.
                case PreviewStringId.ExportOption_RtfExportWatermarks: return "Экспорт водяных знаков";
                // PDF options: page range, compression, print dialog on open, fonts that are not
                // embedded, image quality and document info fields follow.
                case PreviewStringId.ExportOption_PdfPageRange: return "Интервал страниц:";
                case PreviewStringId.ExportOption_PdfCompressed: return "Сжат";
                case PreviewStringId.ExportOption_PdfShowPrintDialogOnOpen: return "Показать диалог печати при открытии";
                case PreviewStringId.ExportOption_PdfNeverEmbeddedFonts: return "Эти шрифты не встроены:";
                case PreviewStringId.ExportOption_PdfImageQuality: return "Качество изображения:";
                // The five image quality names run from lowest to highest and map one to one onto
                // the quality ids.
                case PreviewStringId.ExportOption_PdfImageQuality_Lowest: return "Самое низкое";
                case PreviewStringId.ExportOption_PdfImageQuality_Low: return "Низкое";
                case PreviewStringId.ExportOption_PdfImageQuality_Medium: return "Среднее";
                case PreviewStringId.ExportOption_PdfImageQuality_High: return "Высокое";
                case PreviewStringId.ExportOption_PdfImageQuality_Highest: return "Самое лучшее";
                // The document info labels for author, application, title, subject and keywords
                // each end with a colon, as field labels.
                case PreviewStringId.ExportOption_PdfDocumentAuthor: return "Автор:";
                case PreviewStringId.ExportOption_PdfDocumentApplication: return "Приложение:";
                case PreviewStringId.ExportOption_PdfDocumentTitle: return "Название:";
                case PreviewStringId.ExportOption_PdfDocumentSubject: return "Предмет:";
                case PreviewStringId.ExportOption_PdfDocumentKeywords: return "Ключевые слова:";
                // The HTML export modes reuse the same three phrases as the other formats for
                // single file, single file page by page and different files.
                case PreviewStringId.ExportOption_HtmlExportMode: return "Режим экспорта:";
                case PreviewStringId.ExportOption_HtmlExportMode_SingleFile: return "Один файл без разбивки на страницы";
                case PreviewStringId.ExportOption_HtmlExportMode_SingleFilePageByPage: return "Один файл с разбивкой на страницы";
                case PreviewStringId.ExportOption_HtmlExportMode_DifferentFiles: return "Каждая страница в отдельном файле";
                // Further HTML labels: character set, title, removal of secondary symbols, page
                // range and page border width and color.
                case PreviewStringId.ExportOption_HtmlCharacterSet: return "Набор символов:";
                case PreviewStringId.ExportOption_HtmlTitle: return "Название:";
                case PreviewStringId.ExportOption_HtmlRemoveSecondarySymbols: return "Убрать возврат коретки";
                case PreviewStringId.ExportOption_HtmlPageRange: return "Интервал страниц:";
                case PreviewStringId.ExportOption_HtmlPageBorderWidth: return "Ширина границы страницы:";
                case PreviewStringId.ExportOption_HtmlPageBorderColor: return "Цвет границы страницы:";
                // Text and CSV options: separator, tab alias, encoding, quoting of strings that
                // contain separators and the value or text export mode.
                case PreviewStringId.ExportOption_TextSeparator: return "Разделитель текста:";
                // Tab alias text is what shows in place of a tab character in the separator
                // choice; it is a word, not the tab character itself.
                case PreviewStringId.ExportOption_TextSeparator_TabAlias: return "ТАБУЛИРОВАТЬ";
                case PreviewStringId.ExportOption_TextEncoding: return "Кодировка:";
                case PreviewStringId.ExportOption_TextQuoteStringsWithSeparators: return "Цитата строки с разделителями";
                case PreviewStringId.ExportOption_TextExportMode: return "Режим экспорта текста:";
                case PreviewStringId.ExportOption_TextExportMode_Value: return "Значение";
                case PreviewStringId.ExportOption_TextExportMode_Text: return "Текст";
                // XLS options: grid lines, native number formats, hyperlinks, sheet name, export
                // mode and page range.
                case PreviewStringId.ExportOption_XlsShowGridLines: return "Показать линии сетки";
                case PreviewStringId.ExportOption_XlsUseNativeFormat: return "Экспортировать значения используя их формат";
                case PreviewStringId.ExportOption_XlsExportHyperlinks: return "Экспорт гиперссылок";
                case PreviewStringId.ExportOption_XlsSheetName: return "Имя листа:";
                case PreviewStringId.ExportOption_XlsExportMode: return "Режим экспорта:";
                case PreviewStringId.ExportOption_XlsExportMode_SingleFile: return "Один файл без разбивки на страницы";
                // The XLS block maps only the single file and different files modes; the page by
                // page id for XLS has no case and so gets the base localizer's text.
                case PreviewStringId.ExportOption_XlsExportMode_DifferentFiles: return "Каждая страница в отдельном файле";
                // XLS, XLSX and XPS use one word for page range here, while RTF, PDF, HTML and
                // image use another; both are fixed texts.
                case PreviewStringId.ExportOption_XlsPageRange: return "Диапазон страниц:";
                // XLSX options repeat the mode and page range labels of the XLS block and add the
                // page by page mode.
                case PreviewStringId.ExportOption_XlsxExportMode: return "Режим экспорта:";
                case PreviewStringId.ExportOption_XlsxExportMode_SingleFile: return "Один файл без разбивки на страницы";
                case PreviewStringId.ExportOption_XlsxExportMode_SingleFilePageByPage: return "Один файл с разбивкой на страницы";
                case PreviewStringId.ExportOption_XlsxExportMode_DifferentFiles: return "Каждая страница в отдельном файле";
                case PreviewStringId.ExportOption_XlsxPageRange: return "Диапазон страниц:";
                // Image options: mode, page range, page border width and color, resolution in dpi
                // and image format.
                case PreviewStringId.ExportOption_ImageExportMode: return "Режим экспорта:";
                case PreviewStringId.ExportOption_ImageExportMode_SingleFile: return "Один файл без разбивки на страницы";
                case PreviewStringId.ExportOption_ImageExportMode_SingleFilePageByPage: return "Один файл с разбивкой на страницы";
                case PreviewStringId.ExportOption_ImageExportMode_DifferentFiles: return "Каждая страница в отдельном файле";
                case PreviewStringId.ExportOption_ImagePageRange: return "Интервал страниц:";
                case PreviewStringId.ExportOption_ImagePageBorderWidth: return "Ширина границы страницы:";
                case PreviewStringId.ExportOption_ImagePageBorderColor: return "Цвет границы страницы:";
                case PreviewStringId.ExportOption_ImageResolution: return "Разрешающая способность (dpi):";
                case PreviewStringId.ExportOption_ImageFormat: return "Формат изображения:";
                // XPS options: page range, the five compression levels and the document info
                // fields from creator to description.
                case PreviewStringId.ExportOption_XpsPageRange: return "Диапазон страниц:";
                case PreviewStringId.ExportOption_XpsCompression: return "Опции сжатия:";
                // Compression levels are mapped from none through normal and maximum to fast and
                // super fast, one text per id.
                case PreviewStringId.ExportOption_XpsCompression_NotCompressed: return "Не сжатый";
                case PreviewStringId.ExportOption_XpsCompression_Normal: return "Нормальный";
                case PreviewStringId.ExportOption_XpsCompression_Maximum: return "Максимально";
                case PreviewStringId.ExportOption_XpsCompression_Fast: return "Быстро";
                case PreviewStringId.ExportOption_XpsCompression_SuperFast: return "Супер быстро";
                case PreviewStringId.ExportOption_XpsDocumentCreator: return "Разработчик:";
                case PreviewStringId.ExportOption_XpsDocumentCategory: return "Категория:";
                case PreviewStringId.ExportOption_XpsDocumentTitle: return "Название:";
                case PreviewStringId.ExportOption_XpsDocumentSubject: return "Предмет:";
                case PreviewStringId.ExportOption_XpsDocumentKeywords: return "Ключевые слова:";
                case PreviewStringId.ExportOption_XpsDocumentVersion: return "Версия:";
                case PreviewStringId.ExportOption_XpsDocumentDescription: return "Описание:";
                // Label for the folder picker used when exporting, worded as a request to choose
                // the folder for the exported documents.
                case PreviewStringId.FolderBrowseDlg_ExportDirectory: return "Выберите папку для сохранения документов для экспорта:";
                // Export options dialog captions, one per format from PDF to XPS, all built as the
                // words for export options plus the format name.
                case PreviewStringId.ExportOptionsForm_CaptionPdf: return "Опции экспорта PDF";
                case PreviewStringId.ExportOptionsForm_CaptionXls: return "Опции экспорта XLS";
                case PreviewStringId.ExportOptionsForm_CaptionXlsx: return "Опции экспорта XLSX";
                case PreviewStringId.ExportOptionsForm_CaptionTxt: return "Опции экспорта текста";
                case PreviewStringId.ExportOptionsForm_CaptionCsv: return "Опции экспорта CSV";
                case PreviewStringId.ExportOptionsForm_CaptionImage: return "Опции экспорта изображения";
                case PreviewStringId.ExportOptionsForm_CaptionHtml: return "Опции экспорта HTML";
                case PreviewStringId.ExportOptionsForm_CaptionMht: return "Опции экспорта MHT";
                case PreviewStringId.ExportOptionsForm_CaptionRtf: return "Опции экспорта RTF";
                case PreviewStringId.ExportOptionsForm_CaptionXps: return "Опции экспорта XPS";
                // Four slots in the order top, bottom, left, right: with 10, 10, 15 and 15 the
                // text reads "Верх:10 Низ:10 Лево: 15 Право: 15".
                case PreviewStringId.RibbonPreview_GalleryItem_PageMargins_Description: return "Верх:{0} Низ:{1} Лево: {2} Право: {3}";
                // Two slots for the paper size: with 210 and 297 it reads "210 x 297"; the units
                // are whatever the caller passes in.
                case PreviewStringId.RibbonPreview_GalleryItem_PaperSize_Description: return "{0} x {1}";
                // Ribbon group titles for print, page setup, navigation, zoom, background and
                // export follow.
                case PreviewStringId.RibbonPreview_PageGroup_Print: return "Печать";
                case PreviewStringId.RibbonPreview_PageGroup_PageSetup: return "Настройки страницы";
                case PreviewStringId.RibbonPreview_PageGroup_Navigation: return "Управление";
                case PreviewStringId.RibbonPreview_PageGroup_Zoom: return "Масштаб";
                case PreviewStringId.RibbonPreview_PageGroup_Background: return "Фон страницы";
                case PreviewStringId.RibbonPreview_PageGroup_Export: return "Экспорт";
                // Ribbon button captions run to the zoom case below; many share wording with the
                // toolbar tooltips but remain separate ids.
                case PreviewStringId.RibbonPreview_DocumentMap_Caption: return "Закладки";
                case PreviewStringId.RibbonPreview_Find_Caption: return "Найти";
                case PreviewStringId.RibbonPreview_Pointer_Caption: return "Указатель";
                case PreviewStringId.RibbonPreview_HandTool_Caption: return "Ручная настройка";
                case PreviewStringId.RibbonPreview_Customize_Caption: return "Опции";
                case PreviewStringId.RibbonPreview_Print_Caption: return "Печать";
                // The quick print caption pairs with the direct print id, while the plain print
                // caption above pairs with the print id.
                case PreviewStringId.RibbonPreview_PrintDirect_Caption: return "Быстрая печать";
                // The page setup button caption ends in three dots, as the menu items that open a
                // dialog do.
                case PreviewStringId.RibbonPreview_PageSetup_Caption: return "Настройка полей...";
                case PreviewStringId.RibbonPreview_EditPageHF_Caption: return "Колонтитулы";
                case PreviewStringId.RibbonPreview_Magnifier_Caption: return "Увеличитель";
                case PreviewStringId.RibbonPreview_ZoomOut_Caption: return "Уменьшить";
                case PreviewStringId.RibbonPreview_ZoomIn_Caption: return "Увеличить";
                case PreviewStringId.RibbonPreview_ShowFirstPage_Caption: return "Первая страница";
                case PreviewStringId.RibbonPreview_ShowPrevPage_Caption: return "Предыдущая страница";
                case PreviewStringId.RibbonPreview_ShowNextPage_Caption: return "Следующая страница";
                case PreviewStringId.RibbonPreview_ShowLastPage_Caption: return "Последняя страница";
                case PreviewStringId.RibbonPreview_MultiplePages_Caption: return "Много страниц";
                case PreviewStringId.RibbonPreview_FillBackground_Caption: return "Цвет страницы";
                case PreviewStringId.RibbonPreview_Watermark_Caption: return "Водяной знак";
                // The export and e-mail captions end without an object; the format choices under
                // them complete the phrase.
                case PreviewStringId.RibbonPreview_ExportFile_Caption: return "Экспортировать в";
                case PreviewStringId.RibbonPreview_SendFile_Caption: return "E-Mail как";
                case PreviewStringId.RibbonPreview_ClosePreview_Caption: return "Закрыть предпросмотр печати";
                case PreviewStringId.RibbonPreview_Scale_Caption: return "Масштаб";
                // Orientation, size and margins captions are single words so the ribbon buttons
                // stay short.
                case PreviewStringId.RibbonPreview_PageOrientation_Caption: return "Направление";
                case PreviewStringId.RibbonPreview_PaperSize_Caption: return "Размер";
                case PreviewStringId.RibbonPreview_PageMargins_Caption: return "Поля";
                case PreviewStringId.RibbonPreview_Zoom_Caption: return "Масштаб";
                // Super tooltip titles start here; some, such as print and page navigation, add a
                // key combination in parentheses as plain text, and the string itself binds no
                // key.
                case PreviewStringId.RibbonPreview_DocumentMap_STipTitle: return "Схема документа";
                case PreviewStringId.RibbonPreview_Find_STipTitle: return "Найти";
                case PreviewStringId.RibbonPreview_Pointer_STipTitle: return "Указатель мыши";
                case PreviewStringId.RibbonPreview_HandTool_STipTitle: return "Ручная настройка";
                case PreviewStringId.RibbonPreview_Customize_STipTitle: return "Опции";
                // The key text in parentheses is only part of the title; changing it here does not
                // change any shortcut.
                case PreviewStringId.RibbonPreview_Print_STipTitle: return "Печать (Ctrl+P)";
                case PreviewStringId.RibbonPreview_PrintDirect_STipTitle: return "Быстрая печать";
                case PreviewStringId.RibbonPreview_PageSetup_STipTitle: return "Настройки страницы";
                case PreviewStringId.RibbonPreview_EditPageHF_STipTitle: return "Заголовок и нижний колонтинтул";
                case PreviewStringId.RibbonPreview_Magnifier_STipTitle: return "Увеличитель";
                case PreviewStringId.RibbonPreview_ZoomOut_STipTitle: return "Уменьшить";
                case PreviewStringId.RibbonPreview_ZoomIn_STipTitle: return "Увеличить";
                // First, previous, next and last page titles each carry their navigation key in
                // parentheses.
                case PreviewStringId.RibbonPreview_ShowFirstPage_STipTitle: return "Первая страница (Ctrl+Home)";
                case PreviewStringId.RibbonPreview_ShowPrevPage_STipTitle: return "Предыдущая страница (PageUp)";
                case PreviewStringId.RibbonPreview_ShowNextPage_STipTitle: return "Следующая страница (PageDown)";
                case PreviewStringId.RibbonPreview_ShowLastPage_STipTitle: return "Последняя страница (Ctrl+End)";
                case PreviewStringId.RibbonPreview_MultiplePages_STipTitle: return "Много страниц";
                case PreviewStringId.RibbonPreview_FillBackground_STipTitle: return "Цвет фона";
                case PreviewStringId.RibbonPreview_Watermark_STipTitle: return "Водяной знак";
                // Export and e-mail titles end in three dots, unlike the button captions for the
                // same ids.
                case PreviewStringId.RibbonPreview_ExportFile_STipTitle: return "Экспорт в...";
                case PreviewStringId.RibbonPreview_SendFile_STipTitle: return "E-Mail как...";
                case PreviewStringId.RibbonPreview_ClosePreview_STipTitle: return "Закрыть предпросмотр печати";
                case PreviewStringId.RibbonPreview_Scale_STipTitle: return "Масштаб";
                case PreviewStringId.RibbonPreview_PageOrientation_STipTitle: return "Положение страницы";
                case PreviewStringId.RibbonPreview_PaperSize_STipTitle: return "Размер страницы";
                case PreviewStringId.RibbonPreview_PageMargins_STipTitle: return "Поля страницы";
                case PreviewStringId.RibbonPreview_Zoom_STipTitle: return "Масштаб";
                // The page setup group has its own tooltip title, separate from the title of the
                // page setup button.
                case PreviewStringId.RibbonPreview_PageGroup_PageSetup_STipTitle: return "Настройки страницы";
                // Super tooltip bodies start here; each is a full sentence shown under the
                // matching title and holds no placeholders.
                case PreviewStringId.RibbonPreview_DocumentMap_STipContent: return "Открыть схему документа, которая позволит быстрее разобраться в структуре документа.";
                case PreviewStringId.RibbonPreview_Find_STipContent: return "Запуск диалогового окна поиска для нахождения текста в документе.";
                case PreviewStringId.RibbonPreview_Pointer_STipContent: return "Отобразить указатель мыши.";
                case PreviewStringId.RibbonPreview_HandTool_STipContent: return "Разрешить ручную прокрутку для просмотра страниц.";
                case PreviewStringId.RibbonPreview_Customize_STipContent: return "Открытие диалогового окна для изменения настроек печати.";
                case PreviewStringId.RibbonPreview_Print_STipContent: return "Выберите принтер, количество копий и другие необходимые настройки перед печатью.";
                case PreviewStringId.RibbonPreview_PrintDirect_STipContent: return "Отправить документ на распечатку без сделанных изменений.";
                case PreviewStringId.RibbonPreview_PageSetup_STipContent: return "Вызов диалога настроек страницы.";
                case PreviewStringId.RibbonPreview_EditPageHF_STipContent: return "Редактировать заголовок и нижний колонтинтул документа.";
                // The longest body text, describing the magnifier's click to enlarge and click
                // again to restore.
                case PreviewStringId.RibbonPreview_Magnifier_STipContent: return "Запуск увеличителя. Нажатие на масштаб приводит к тому, что документ становится увеличенным, повторное нажатие приводит его к нормальному состоянию.";
                case PreviewStringId.RibbonPreview_ZoomOut_STipContent: return "Уменьшить для отображения большего количества страниц.";
                case PreviewStringId.RibbonPreview_ZoomIn_STipContent: return "Увеличить для лучшего просмотра документа.";
                case PreviewStringId.RibbonPreview_ShowFirstPage_STipContent: return "Переход на первую страницу документа.";
                case PreviewStringId.RibbonPreview_ShowPrevPage_STipContent: return "Переход на предыдущую страницу документа.";
                case PreviewStringId.RibbonPreview_ShowNextPage_STipContent: return "Переход на следующую страницу документа.";
                case PreviewStringId.RibbonPreview_ShowLastPage_STipContent: return "Переход на последнюю страницу документа.";
                case PreviewStringId.RibbonPreview_MultiplePages_STipContent: return "Выберите положение страницы для предпросмотра.";
                case PreviewStringId.RibbonPreview_FillBackground_STipContent: return "Выберите цвет для фона документа.";
                // This body holds two sentences with no space after the first full stop; the text
                // is returned exactly as written.
                case PreviewStringId.RibbonPreview_Watermark_STipContent: return "Вставьте ореол текста или изображения за содержимым страницы.Это позволит указать на важность документа.";
                case PreviewStringId.RibbonPreview_ExportFile_STipContent: return "Экспортировать текущий документ в один из доступных форматов, и сохранить его на диске.";
                case PreviewStringId.RibbonPreview_SendFile_STipContent: return "Экспортировать текущий документ в один из доступных форматов, и добавить на e-mail.";
                case PreviewStringId.RibbonPreview_ClosePreview_STipContent: return "Закрыть предпросмотр печати документа.";
                case PreviewStringId.RibbonPreview_Scale_STipContent: return "Растяжение или сжатие выводимого на печать.";
                case PreviewStringId.RibbonPreview_PageOrientation_STipContent: return "Переключение между вертикальным и горизонтальным расположением страницы.";
                case PreviewStringId.RibbonPreview_PaperSize_STipContent: return "Выберите размер бумаги для документа.";
                // The body refers by name to the margin settings item so that it points to the
                // captioned command.
                case PreviewStringId.RibbonPreview_PageMargins_STipContent: return "Выбор размеров поля для документа. Для применения настроек для поля, выберите Настройки полей.";
                case PreviewStringId.RibbonPreview_Zoom_STipContent: return "Выберите уровень масштабирования для предпросмотра документа.";
                // Returns the same sentence as the page setup button body above, under a different
                // id.
                case PreviewStringId.RibbonPreview_PageGroup_PageSetup_STipContent: return "Вызов диалога настроек страницы.";
                // Captions for the export format list start here, followed by the e-mail list;
                // each names the file type.
                case PreviewStringId.RibbonPreview_ExportPdf_Caption: return "PDF файл";
                case PreviewStringId.RibbonPreview_ExportHtm_Caption: return "HTML файл";
                case PreviewStringId.RibbonPreview_ExportMht_Caption: return "MHT файл";
                case PreviewStringId.RibbonPreview_ExportTxt_Caption: return "Текстовый файл";
                case PreviewStringId.RibbonPreview_ExportCsv_Caption: return "CSV файл";
                case PreviewStringId.RibbonPreview_ExportXls_Caption: return "Excel файл";
                // The XLSX export caption keeps a dot before the extension, while the e-mail
                // caption for the same format does not.
                case PreviewStringId.RibbonPreview_ExportXlsx_Caption: return "Excel файл (.XLSX)";
                case PreviewStringId.RibbonPreview_ExportRtf_Caption: return "RTF файл";
                case PreviewStringId.RibbonPreview_ExportGraphic_Caption: return "Файл изображения";
                case PreviewStringId.RibbonPreview_ExportXps_Caption: return "XPS Файл";
                case PreviewStringId.RibbonPreview_SendPdf_Caption: return "PDF файл";
                case PreviewStringId.RibbonPreview_SendTxt_Caption: return "Текстовый файл";
                case PreviewStringId.RibbonPreview_SendCsv_Caption: return "CSV файл";
                case PreviewStringId.RibbonPreview_SendMht_Caption: return "MHT файл";
                case PreviewStringId.RibbonPreview_SendXls_Caption: return "Excel файл";
                case PreviewStringId.RibbonPreview_SendXlsx_Caption: return "Excel файл (XLSX)";
                case PreviewStringId.RibbonPreview_SendRtf_Caption: return "RTF файл";
                case PreviewStringId.RibbonPreview_SendGraphic_Caption: return "Файл изображения";
                // The returned string ends with a space, which is part of the caption.
                case PreviewStringId.RibbonPreview_SendXps_Caption: return "Файл XPS ";
                // Orientation and margin gallery captions: portrait, landscape and the normal,
                // narrow, moderate and wide margin presets.
                case PreviewStringId.RibbonPreview_GalleryItem_PageOrientationPortrait_Caption: return "Вертикально";
                case PreviewStringId.RibbonPreview_GalleryItem_PageOrientationLandscape_Caption: return "Горизонтально";
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsNormal_Caption: return "Нормальный";
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsNarrow_Caption: return "Узкий";
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsModerate_Caption: return "Умеренный";
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsWide_Caption: return "Широкий";
                // Descriptions under the export format captions, paired one to one with the
                // caption ids above.
                case PreviewStringId.RibbonPreview_ExportPdf_Description: return "Формат Adobe Portable Document";
                case PreviewStringId.RibbonPreview_ExportHtm_Description: return "Web страница";
                case PreviewStringId.RibbonPreview_ExportTxt_Description: return "Открытый текст";
                case PreviewStringId.RibbonPreview_ExportCsv_Description: return "Текстовые значения через запятую";
                case PreviewStringId.RibbonPreview_ExportMht_Description: return "Веб-страница в одном файле";
                case PreviewStringId.RibbonPreview_ExportXls_Description: return "Книга Microsoft Excel";
                case PreviewStringId.RibbonPreview_ExportXlsx_Description: return "Книга Microsoft Excel 2007";
                case PreviewStringId.RibbonPreview_ExportRtf_Description: return "Форматированный текст";
                // The graphic description lists the image formats as plain text; it does not limit
                // which formats can be picked.
                case PreviewStringId.RibbonPreview_ExportGraphic_Description: return "BMP, GIF, JPEG, PNG, TIFF, EMF, WMF";
                case PreviewStringId.RibbonPreview_ExportXps_Description: return "XPS";
                // E-mail descriptions mirror the export descriptions, except that RTF is described
                // by its English name here.
                case PreviewStringId.RibbonPreview_SendPdf_Description: return "Формат Adobe Portable Document";
                case PreviewStringId.RibbonPreview_SendTxt_Description: return "Открытый текст";
                case PreviewStringId.RibbonPreview_SendCsv_Description: return "Текстовые значения через запятую";
                case PreviewStringId.RibbonPreview_SendMht_Description: return "Веб-страница в одном файле";
                case PreviewStringId.RibbonPreview_SendXls_Description: return "Книга Microsoft Excel";
                case PreviewStringId.RibbonPreview_SendXlsx_Description: return "Книга Microsoft Excel 2007";
                case PreviewStringId.RibbonPreview_SendRtf_Description: return "Rich Text Format";
                case PreviewStringId.RibbonPreview_SendGraphic_Description: return "BMP, GIF, JPEG, PNG, TIFF, EMF, WMF";
                case PreviewStringId.RibbonPreview_SendXps_Description: return "XPS";
                // Both orientation descriptions begin with a space, which is kept in the returned
                // text.
                case PreviewStringId.RibbonPreview_GalleryItem_PageOrientationPortrait_Description: return " Описание портретной ориентации";
                case PreviewStringId.RibbonPreview_GalleryItem_PageOrientationLandscape_Description: return " Описание альбомной ориентации";
                // The margin preset descriptions return the same words as the margin preset
                // captions, so caption and description read alike.
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsNormal_Description: return "Нормальный";
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsNarrow_Description: return "Узкий";
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsModerate_Description: return "Умеренный";
                case PreviewStringId.RibbonPreview_GalleryItem_PageMarginsWide_Description: return "Широкий";
                // Caption for the open-file question dialog; it is the word for export, matching
                // the question that follows an export.
                case PreviewStringId.Msg_OpenFileQuestionCaption: return "Экспорт";
                // Export super tooltip titles, one per format; Text and Image stay in Latin
                // letters inside the Russian phrase.
                case PreviewStringId.RibbonPreview_ExportPdf_STipTitle: return "Экспорт в PDF";
                case PreviewStringId.RibbonPreview_ExportHtm_STipTitle: return "Экспорт в HTML";
                case PreviewStringId.RibbonPreview_ExportTxt_STipTitle: return "Экспорт в Text";
                case PreviewStringId.RibbonPreview_ExportCsv_STipTitle: return "Экспорт в CSV";
                case PreviewStringId.RibbonPreview_ExportMht_STipTitle: return "Экспорт в MHT";
                case PreviewStringId.RibbonPreview_ExportXls_STipTitle: return "Экспорт в XLS";
                case PreviewStringId.RibbonPreview_ExportXlsx_STipTitle: return "Экспорт в XLSX";
                case PreviewStringId.RibbonPreview_ExportRtf_STipTitle: return "Экспорт в RTF";
                case PreviewStringId.RibbonPreview_ExportGraphic_STipTitle: return "Экспорт в Image";
                // E-mail tooltip titles use the same pattern as the captions, with the format name
                // or the word for text or image.
                case PreviewStringId.RibbonPreview_SendPdf_STipTitle: return "E-Mail как PDF";
                case PreviewStringId.RibbonPreview_SendTxt_STipTitle: return "E-Mail как текст";
                case PreviewStringId.RibbonPreview_SendCsv_STipTitle: return "E-Mail как CSV";
                case PreviewStringId.RibbonPreview_SendMht_STipTitle: return "E-Mail как MHT";
                case PreviewStringId.RibbonPreview_SendXls_STipTitle: return "E-Mail как XLS";
                case PreviewStringId.RibbonPreview_SendXlsx_STipTitle: return "E-Mail как XLSX";
                case PreviewStringId.RibbonPreview_SendRtf_STipTitle: return "E-Mail как RTF";
                case PreviewStringId.RibbonPreview_SendGraphic_STipTitle: return "E-Mail как изображение";
                // Export tooltip bodies, all built as export to the format plus saving to disk; a
                // few hold two spaces before the conjunction, which is kept as written.
                case PreviewStringId.RibbonPreview_ExportPdf_STipContent: return "Экспорт документа в PDF  и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportHtm_STipContent: return "Экспорт документа в HTML  и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportTxt_STipContent: return "Экспорт документа в Text  и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportCsv_STipContent: return "Экспорт документа в CSV и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportMht_STipContent: return "Экспорт документа в MHT и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportXls_STipContent: return "Экспорт документа в XLS  и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportXlsx_STipContent: return "Экспорт документа в XLSX  и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportRtf_STipContent: return "Экспорт документа в RTF  и сохранение его на диске.";
                case PreviewStringId.RibbonPreview_ExportGraphic_STipContent: return "Экспорт документа в Image  и сохранение его на диске.";
                // E-mail tooltip bodies follow the same pattern with adding to an e-mail instead
                // of saving to disk.
                case PreviewStringId.RibbonPreview_SendPdf_STipContent: return "Экспорт документа в PDF и добавление его в e-mail.";
                case PreviewStringId.RibbonPreview_SendTxt_STipContent: return "Экспорт документа в Text и добавление его в e-mail.";
                case PreviewStringId.RibbonPreview_SendCsv_STipContent: return "Экспорт документа в CSV и добавление его на e-mail.";
                case PreviewStringId.RibbonPreview_SendMht_STipContent: return "Экспорт документа в MHT и добавление его в e-mail.";
                case PreviewStringId.RibbonPreview_SendXls_STipContent: return "Экспорт документа в XLS и добавление его в e-mail.";
                // This body has no full stop at the end, unlike the other e-mail bodies.
                case PreviewStringId.RibbonPreview_SendXlsx_STipContent: return "Экспорт документа в XLSX и добавление его в e-mail";
                case PreviewStringId.RibbonPreview_SendRtf_STipContent: return "Экспорт документа в RTF и добавление его в e-mail.";
                case PreviewStringId.RibbonPreview_SendGraphic_STipContent: return "Экспорт документа в Image и добавление его в e-mail.";
                // Ribbon page title for the whole preview tab, then the exact zoom caption with
                // its trailing colon.
                case PreviewStringId.RibbonPreview_PageText: return "Предпросмотр печати";
                case PreviewStringId.RibbonPreview_ZoomExact_Caption: return "Точный:";
                // Barcode messages: bounds too small, invalid characters, invalid text format and
                // the binary data length limit.
                case PreviewStringId.Msg_CantFitBarcodeToControlBounds: return "Границы управления являются слишком маленькими для штрихового кода";
                case PreviewStringId.Msg_InvalidBarcodeText: return "В тексте есть запрещенные символы";
                case PreviewStringId.Msg_InvalidBarcodeTextFormat: return "Недопустимый текстовый формат";
                // The byte limit is literal text in the message; no value is inserted, so it stays
                // the same for every barcode.
                case PreviewStringId.Msg_InvalidBarcodeData: return "Двоичные данные не могут быть длиннее 1033 байт.";
                case PreviewStringId.Msg_SearchDialogFinishedSearching: return "Закончен поиск по документу";
                // The trailing space keeps a number shown right after this text from touching the
                // colon.
                case PreviewStringId.Msg_SearchDialogTotalFound: return "Найденное общее количество: ";
                // Status text for the search dialog when it is idle, next to the finished and
                // total found texts above.
                case PreviewStringId.Msg_SearchDialogReady: return "Готов";
                // Document group with save and open captions; their tooltip titles show the keys
                // with spaces around the plus sign.
                case PreviewStringId.RibbonPreview_PageGroup_Document: return "Документ";
                case PreviewStringId.RibbonPreview_Save_Caption: return "Сохранить";
                case PreviewStringId.RibbonPreview_Open_Caption: return "Открыть";
                case PreviewStringId.RibbonPreview_Save_STipTitle: return "Сохранить (Ctrl + S)";
                case PreviewStringId.RibbonPreview_Open_STipTitle: return "Открыть (Ctrl + O)";
                case PreviewStringId.RibbonPreview_Save_STipContent: return "Сохранить документ.";
                case PreviewStringId.RibbonPreview_Open_STipContent: return "Открыть документ.";
                // Native format texts for the save filter, the compressed option and the options
                // dialog caption.
                case PreviewStringId.SaveDlg_FilterNativeFormat: return "Родной формат";
                case PreviewStringId.ExportOption_NativeFormatCompressed: return "Сжатый";
                case PreviewStringId.ExportOptionsForm_CaptionNativeOptions: return "Опции родного формата";
                // A Windows Forms dialog filter string in description|pattern pairs split by '|';
                // the {0} slot appears twice. Formatted with .prnx it reads "Файлы документа для
                // предпросмотра (*.prnx)|*.prnx|Все файлы (*.*)|*.*", giving two entries. Adding
                // or removing a '|' breaks the pairing of descriptions and patterns.
                case PreviewStringId.OpenFileDialog_Filter: return "Файлы документа для предпросмотра (*{0})|*{0}|Все файлы (*.*)|*.*";
                case PreviewStringId.OpenFileDialog_Title: return "Открыть";
                // Open, save and parameters tooltips and ribbon texts; the parameters caption,
                // title and group share one word.
                case PreviewStringId.TB_TTip_Open: return "Открыть документ";
                case PreviewStringId.TB_TTip_Save: return "Сохранить документ";
                case PreviewStringId.TB_TTip_Parameters: return "Параметры";
                case PreviewStringId.RibbonPreview_Parameters_Caption: return "Параметры";
                case PreviewStringId.RibbonPreview_Parameters_STipTitle: return "Параметры";
                case PreviewStringId.RibbonPreview_Parameters_STipContent: return "Открыть панель параметров для задания значений в параметров отчета";
                // Same format and text as the page info string near the top, with the same two
                // slots, current page first and page count second.
                case PreviewStringId.SB_PageOfPages: return "Страница {0} из {1}";
                // Generic caption for message boxes, the word for printing.
                case PreviewStringId.Msg_Caption: return "Печать";
                // Shape names for the drawing shapes, from rectangle and ellipse to the brace and
                // bracket; each is a plain noun phrase.
                case PreviewStringId.Shapes_Rectangle: return "Прямоугольник";
                case PreviewStringId.Shapes_Ellipse: return "Эллипс";
                case PreviewStringId.Shapes_Arrow: return "Стрелка";
                case PreviewStringId.Shapes_TopArrow: return "Стрелка вверх";
                case PreviewStringId.Shapes_BottomArrow: return "Стрелка вниз";
                case PreviewStringId.Shapes_LeftArrow: return "Стрелка влево";
                case PreviewStringId.Shapes_RightArrow: return "Стрелка вправо";
                case PreviewStringId.Shapes_Polygon: return "Многоугольник";
                case PreviewStringId.Shapes_Triangle: return "Треугольник";
                case PreviewStringId.Shapes_Square: return "Квадрат";
                case PreviewStringId.Shapes_Pentagon: return "Пятиугольник";
                case PreviewStringId.Shapes_Hexagon: return "Шестиугольник";
                case PreviewStringId.Shapes_Octagon: return "Восьмиугольник";
                case PreviewStringId.Shapes_Star: return "Звезда";
                // The star variants put the number of points in front as a digit, so "3-лучевая
                // звезда" means a three-point star.
                case PreviewStringId.Shapes_ThreePointStar: return "3-лучевая звезда";
                case PreviewStringId.Shapes_FourPointStar: return "4-лучевая звезда";
                case PreviewStringId.Shapes_FivePointStar: return "5-лучевая звезда";
                case PreviewStringId.Shapes_SixPointStar: return "6-лучевая звезда";
                case PreviewStringId.Shapes_EightPointStar: return "8-лучевая звезда";
                case PreviewStringId.Shapes_Line: return "Линия";
                // The line variants split into slanted, back slanted, horizontal and vertical
                // lines, one name per id.
                case PreviewStringId.Shapes_SlantLine: return "Наклонная линия";
                case PreviewStringId.Shapes_BackslantLine: return "Линия с обратным наклоном";
                case PreviewStringId.Shapes_HorizontalLine: return "Горизонтальная линия";
                case PreviewStringId.Shapes_VerticalLine: return "Вертикальная линия";
                case PreviewStringId.Shapes_Cross: return "Крест";
                case PreviewStringId.Shapes_Brace: return "Фигурная скобка";
                case PreviewStringId.Shapes_Bracket: return "Скобка";
                // Tooltip for the stop button on the status bar.
                case PreviewStringId.SB_TTip_Stop: return "Стоп";
                // One slot for the page number asked for; passing 12 gives "Эта страница не
                // пронумерована 12 в этом документе."
                case PreviewStringId.Msg_GoToNonExistentPage: return "Эта страница не пронумерована {0} в этом документе.";
                // PDF printing permission choices: none, low resolution with its dpi as literal
                // text, and high resolution.
                case PreviewStringId.ExportOption_PdfPrintingPermissions_None: return "Нет";
                case PreviewStringId.ExportOption_PdfPrintingPermissions_LowResolution: return "Низкое разрешение (150 dpi)";
                case PreviewStringId.ExportOption_PdfPrintingPermissions_HighResolution: return "Высокое разрешение";
                // PDF changing permission choices from none to any change except extracting pages;
                // one of them ends with three dots in the text.
                case PreviewStringId.ExportOption_PdfChangingPermissions_None: return "Нет";
                case PreviewStringId.ExportOption_PdfChangingPermissions_InsertingDeletingRotating: return "Вставка, удаление и вращение страниц";
                case PreviewStringId.ExportOption_PdfChangingPermissions_FillingSigning: return "Заполнение в полях формы и подписывая существующие поля сигнатуры";
                case PreviewStringId.ExportOption_PdfChangingPermissions_CommentingFillingSigning: return "Комментарий, заполняя в полях формы, и подписывая существующие поля сигнатуры...";
                case PreviewStringId.ExportOption_PdfChangingPermissions_AnyExceptExtractingPages: return "Любой кроме выделения страниц";
                // Password confirmation dialogs: the open password form and the permissions
                // password form each get a caption, a note and a field label.
                case PreviewStringId.ExportOption_ConfirmOpenPasswordForm_Caption: return "Подтверждать пароль открытия документа";
                case PreviewStringId.ExportOption_ConfirmOpenPasswordForm_Note: return "Пожалуйста подтвердите пароль. Обратите внимание на пароль. Это необходимо для открытия документа.";
                case PreviewStringId.ExportOption_ConfirmOpenPasswordForm_Name: return "Пароль для открытия документа:";
                case PreviewStringId.ExportOption_ConfirmPermissionsPasswordForm_Caption: return "Подтверждать пароль прав доступа";
                case PreviewStringId.ExportOption_ConfirmPermissionsPasswordForm_Note: return "Пожалуйста подтвердите пароль прав доступа. Обратите внимание на пароль. Вы будете нуждаться в этом, чтобы изменить эти параметры настройки в будущем.";
                case PreviewStringId.ExportOption_ConfirmPermissionsPasswordForm_Name: return "Пароль прав доступа:";
                // Shown when the confirmation entry does not match the first password entry.
                case PreviewStringId.ExportOption_ConfirmationDoesNotMatchForm_Msg: return "Пароль не соответствует. Пожалуйста введите пароль снова.";
                // Password security options label and its three choices, the first returning the
                // same bracketed text as the none value near the top.
                case PreviewStringId.ExportOption_PdfPasswordSecurityOptions: return "Защита паролем:";
                // Parameter request panel texts: reset, caption and submit.
                case PreviewStringId.ParametersRequest_Reset: return "Перегрузить";
                case PreviewStringId.ParametersRequest_Caption: return "Параметры";
                case PreviewStringId.ParametersRequest_Submit: return "Подтвердить";
                // Image handling options for HTML and PDF export, each a plain label.
                case PreviewStringId.ExportOption_HtmlEmbedImagesInHTML: return "Встраивать изображения в HTML";
                case PreviewStringId.ExportOption_PdfConvertImagesToJpeg: return "Конвертировать изображения в Jpeg";
                case PreviewStringId.ExportOption_PdfPasswordSecurityOptions_None: return "(нет)";
                case PreviewStringId.ExportOption_PdfPasswordSecurityOptions_Permissions: return "Разрешения";
                case PreviewStringId.ExportOption_PdfPasswordSecurityOptions_DocumentOpenPassword: return "Пароль на открытие документа";
                // Last mapped id; any id below this point that is not listed is handled by the
                // default branch.
                case PreviewStringId.Msg_PathTooLong: return "Путь слишком длинный. Попробуйте его сократить.";
                // Taken for every id not listed above, including integers cast to the enum that
                // match no member; it takes the base localizer's text.
                default: res = base.GetLocalizedString(id); break;
            }
            // Reached only through the default branch, since every other case has already
            // returned; the result here is the base localizer's text.
            return res;
        }
    }
}
