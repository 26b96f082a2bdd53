/*
 * Keeps a static, process-wide registry of validation entries for editable controls and grids,
 * grouped by the guid of the Report that owns them. AddProvider and AddGrid register entries,
 * keeping at most one per control, and each entry records the page it belongs to. RemovePage,
 * ReInit, RemoveWindow and Clear drop entries at page, window or global scope. GetError walks the
 * entries and builds the user-facing error list, applying field validators, cross-field date
 * rules, grid formula checks and fixed checks on two captioned grids; it also overwrites shared
 * static cells in Utils.Utils. ExistsError is a cheaper yes/no check that stops at the first error
 * it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraRichEdit;
using System.Windows.Forms;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Common.ControlModel;
using torbetra.Common.Control;
using torbetra.Utils;
using System.Xml.Xsl;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using ComboBox = torbetra.Common.ControlModel.ComboBox;

namespace torbetra.Common.Validator
{
    /// <summary>
    /// Коллекция валидаторов
    /// </summary>
    public static class ValidationCollection
    {
        /// <summary>
        /// Список валидаторов
        /// key - guid основного окна
        /// </summary>
        private static Dictionary<string, List<ValidationItem>> validations = new Dictionary<string, List<ValidationItem>>();

        /// <summary>
        /// стиралость всех валидаторов
        /// </summary>
        public static void Clear()
        {
            // After the dictionary is emptied, a full garbage collection is forced and the call
            // blocks until pending finalizers have run, so Clear can take noticeable time on large
            // forms.
            validations.Clear();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Удаление валидаторов
        /// для основного окна
        /// </summary>
        /// <param name="guid">идентификатор основного окна</param>
        public static void ReInit(string guid)
        {
            ///Проверяем существование валидаторов
            if (validations.ContainsKey(guid))
            {
                // The key is kept and only its list is emptied. Later AddProvider/AddGrid calls
                // reuse the same list, and GetError returns an empty result instead of taking the
                // missing-key path.
                var validation = validations[guid];
                validation.Clear();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Удаление всех валидаторов
        /// связанных с данным окном
        /// </summary>
        /// <param name="guid">идентификатор основного окна</param>
        public static void RemoveWindow(string guid)
        {
            // Unlike ReInit, this drops the key itself, so the next registration for this guid
            // creates a new list. An unknown guid is silently ignored.
            if (validations.ContainsKey(guid))
                validations.Remove(guid);
        }

        /// <summary>
        /// Удаление валидаторов
        /// для страницы
        /// </summary>
        /// <param name="page">страница</param>
        public static void RemovePage(Page page)
        {
            // The owning window guid is taken from the page itself when it is a Report, otherwise
            // from its Root. Pages under any other root have no entries here, so the method
            // returns without changes.
            string guid;

            if (page is Report)
                guid = (page as Report).guid;
            else
                if (page.Root is Report)
                    guid = (page.Root as Report).guid;
                else
                    return;

            if (validations.ContainsKey(guid))
            {
                List<ValidationItem> validation = validations[guid];

                // Selects every entry registered against exactly this page (compared with ==).
                // Entries whose page was taken from a metagrid's ParentPage (see AddGrid) match
                // only that metagrid page.
                var vitems =
                    from item in validation.Cast<ValidationItem>()
                    where item.page == page
                    select item;

                // ToList materialises the matches first. Removing from the list while the deferred
                // query is still enumerating it would throw InvalidOperationException.
                foreach (var item in vitems.ToList<ValidationItem>())
                {
                    validation.Remove(item);
                }
            }
        }

        /// <summary>
        /// Добавление объекта в список валидаторов
        /// </summary>
        /// <param name="control">элемент редактирования</param>
        /// <param name="provider">провайдер</param>
        public static void AddProvider(BaseControl control, DXErrorProvider provider)
        {
            // Precondition: the control's Root must be a Report, because its guid selects the
            // per-window list; that list is created on first use.
            string guid = (control.Root as Report).guid;

            if (!validations.ContainsKey(guid))
                validations.Add(guid, new List<ValidationItem>());

            List<ValidationItem> _validations = validations[guid];

            // At most one entry per control is kept. Registering the same control again removes
            // the old entry and appends a new one, so the latest provider wins and the entry moves
            // to the end of the list, which changes the order GetError checks it in.
            ValidationItem validation = (from _item in _validations.Where(x => x.control == control)
                                         select _item).FirstOrDefault();

            if (validation != null)
            {
                _validations.Remove(validation);
            }

            // The page is captured from control.ParentPage at registration time. RemovePage and
            // page-filtered GetError/ExistsError match against this stored value, not the
            // control's current page.
            _validations.Add(new ValidationItem { control = control, provider = provider, page = control.ParentPage, type = ValidationItemType.provider });
        }

        /// <summary>
        /// Добавление объекта в список валидаторов
        /// </summary>
        /// <param name="control">элемент управления</param>
        /// <param name="grid">грид</param>
        public static void AddGrid(IGrid control, BaseGrid grid)
        {
            // Same registration scheme as AddProvider, keyed on the grid's Root Report. The
            // BaseGrid is stored as the entry's control and the IGrid as its grid, and GetError
            // casts the IGrid to the concrete grid type to refresh formulas.
            string guid = (grid.Root as Report).guid;

            if (!validations.ContainsKey(guid))
                validations.Add(guid, new List<ValidationItem>());

            List<ValidationItem> _validations = validations[guid];

            // Replaces any earlier entry for the same BaseGrid, so a grid is never validated
            // twice.
            ValidationItem validation = (from _item in _validations.Where(x => x.control == grid)
                                         select _item).FirstOrDefault();

            if (validation != null)
            {
                _validations.Remove(validation);
            }
            // When the grid is hosted through a metagrid, the entry is attached to the metagrid's
            // page. Page filters and page-based removal then treat the grid as part of that page.
            if (grid.metagrid == null)
            {
                _validations.Add(new ValidationItem { control = grid, page = grid.ParentPage, type = ValidationItemType.grid, grid = control });
            }
            else
            {
                _validations.Add(new ValidationItem { control = grid, page = grid.metagrid.ParentPage, type = ValidationItemType.grid, grid = control });
            }
        }

        /// <summary>
        /// Получить информацию об ошибках
        /// </summary>
        /// <param name="guid">идентификатор основного окна</param>
        /// <param name="page">страница, если 0 то все страницы</param>
        /// <returns>список ошибок</returns>
        public static List<CustomErrorInfo> GetError(string guid, Page page = null, bool SavingInProgress = false)
        {
            // Holds the visibility result for the current entry's parent chain. Null means
            // undetermined and is treated like visible.
            bool? _visibleParentControl = null;

            // Counts down as each of the two captioned grids ("Основные показатели…" and
            // "Показатели") is visited. The cross-grid comparison runs only on the entry that
            // brings it to exactly 0, so it needs both grids in this pass. With a page filter that
            // shows only one of them, it never fires.
            int gridsLeftToCompare = 2;
            // These static cells are shared with Utils.Utils and are reset on every call, so
            // values read from grids in an earlier call cannot leak into this call's comparisons.
            // Any other reader of these statics sees the values left by the latest GetError.
            Utils.Utils.Cell_2531 = Utils.Utils.Cell_2631 = Utils.Utils.Cell_36 = Utils.Utils.Cell_37 = 0;
            ///Проверяем существование валидаторов
            if (!validations.ContainsKey(guid))
            {
                // An unknown window guid yields an empty list, never null, so callers can use
                // Count directly.
                return new List<CustomErrorInfo>();
            }

            ///Если нет опр страницы,
            ///выбираем все валидаторы для окна
            ///A если есть то выбираем только ее
            var validations_current = validations[guid];
            List<ValidationItem> _validations = new List<ValidationItem>();

            List<CustomErrorInfo> errors = new List<CustomErrorInfo>();
            // With a page, only entries stored against that page are checked. Without one, the
            // window's live list is used directly, so the list must not change during the loop or
            // enumeration will throw.
            if (page != null)
            {
                foreach (var item in validations_current)
                {
                    if (item.page == page)
                    {
                        _validations.Add(item);
                    }
                }
            }
            else
            {
                _validations = validations_current;
            }

            // Each entry is classified by its control type in the order SimpleEdit, Grid,
            // GridAddedRow, ComboBox. A control matching none of these adds no errors.
            foreach (var item in _validations)
            {
                // Entries whose parent chain is explicitly hidden (false) are skipped entirely, so
                // errors on hidden sections never reach the list.
                _visibleParentControl = ReportUtils.CheckVisibilityOfParent(item.control.Parent);

                if (_visibleParentControl == null || (_visibleParentControl == true))
                {
                    // A null EditValue is validated as an empty string, so validators always
                    // receive a non-null value.
                    if (item.control is SimpleEdit)
                    {
                        string str = "";
                        if ((item.control as SimpleEdit).EditValue != null)
                        {
                            str = (item.control as SimpleEdit).EditValue.ToString();
                        }
                        // Every editor validator runs on the text value. Only one error is added
                        // per control, and it carries the last non-empty message returned. Its
                        // sEditValue shows the literal "(пусто)" when the editor's Text is empty.
                        if (((item.control as SimpleEdit).EditorValidators).Count() > 0)
                        {
                            CustomErrorInfo customError = null;
                            string messages = "";
                            foreach (IValidationItem validator in (item.control as SimpleEdit).EditorValidators)
                            {
                                string message = validator.Execute(str);
                                if (message != null && message.Length > 0)
                                {
                                    if (messages.Length == 0) messages += message; else messages += ";" + message;
                                    customError = new CustomErrorInfo();
                                    customError.bs = item.control;
                                    customError.error = message;
                                    customError.page = item.page;
                                    customError.control = null;
                                    customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                }
                            }
                            if (customError != null)
                            {
                                errors.Add(customError);
                            }
                        }

                        ///Валидация формата дат в уведомлениях
                        if ((item.control as SimpleEdit).DataType == SimpleDataType.DateTime)
                        {
                            // These date-order rules apply only to editors whose direct parent is
                            // the container named "ВыявлениеУстранениеНарушения" and only when the
                            // editor has text. Each date is compared with the sibling whose name
                            // starts with the preceding step's prefix.
                            if (item.control.Parent.Name == "ВыявлениеУстранениеНарушения")
                            {
                                if ((item.control as SimpleEdit).Text.Length > 0)
                                {
                                    // Prefix matching means a renamed control (e.g.
                                    // "ДатаВыявления2") still matches. SingleOrDefault throws
                                    // InvalidOperationException if more than one sibling matches
                                    // the prefix.
                                    if ((item.control as SimpleEdit).Name.StartsWith("ДатаВыявления"))
                                    {
                                        var parentBase = item.control.Parent;
                                        var otherEdit = parentBase.Children.Where(x =>
                                        {
                                            if (x.Name.StartsWith("ДатаСовершения"))
                                            {
                                                return true;
                                            }
                                            else
                                                return false;
                                        }).SingleOrDefault<BaseControl>();
                                        if (otherEdit != null)
                                        {
                                            DateTime dt_edit;
                                            DateTime dt_other;
                                            // The single & runs both TryParse calls, which use the
                                            // current culture. If either text fails to parse, the
                                            // pair is not compared and no error is added.
                                            if (DateTime.TryParse((item.control as SimpleEdit).Text, out dt_edit) & DateTime.TryParse((otherEdit as SimpleEdit).Text, out dt_other))
                                            {
                                                // Strictly earlier is an error. The same date on
                                                // both fields passes, because CompareTo returns 0.
                                                if (dt_edit.CompareTo(dt_other) < 0)
                                                {
                                                    CustomErrorInfo customError = null;
                                                    customError = new CustomErrorInfo();
                                                    customError.bs = item.control;
                                                    customError.error = "Дата Выявления РАНЬШЕ Даты Нарушения";
                                                    customError.page = item.page;
                                                    customError.control = null;
                                                    customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                                    errors.Add(customError);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no sibling found, an error is reported instead
                                            // of skipping the rule, so a form layout that lacks
                                            // the companion field shows up as a validation error.
                                            CustomErrorInfo customError = null;
                                            customError = new CustomErrorInfo();
                                            customError.bs = item.control;
                                            customError.error = "Не найден компонент ДатаСовершения";
                                            customError.page = item.page;
                                            customError.control = null;
                                            customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                            errors.Add(customError);
                                        }
                                    }
                                    else if ((item.control as SimpleEdit).Name.StartsWith("ДатаУведомленияОВыявлении"))
                                    {
                                        // Same pattern: the notification date must not be earlier
                                        // than the detection-date sibling.
                                        var parentBase = item.control.Parent;
                                        var otherEdit = parentBase.Children.Where(x =>
                                        {
                                            if (x.Name.StartsWith("ДатаВыявления"))
                                            {
                                                return true;
                                            }
                                            else
                                                return false;
                                        }).SingleOrDefault<BaseControl>();
                                        if (otherEdit != null)
                                        {
                                            DateTime dt_edit;
                                            DateTime dt_other;
                                            if (DateTime.TryParse((item.control as SimpleEdit).Text, out dt_edit) & DateTime.TryParse((otherEdit as SimpleEdit).Text, out dt_other))
                                            {
                                                if (dt_edit.CompareTo(dt_other) < 0)
                                                {
                                                    CustomErrorInfo customError = null;
                                                    customError = new CustomErrorInfo();
                                                    customError.bs = item.control;
                                                    customError.error = "Дата Уведомления о Выявлении РАНЬШЕ Даты Выявления";
                                                    customError.page = item.page;
                                                    customError.control = null;
                                                    customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                                    errors.Add(customError);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            CustomErrorInfo customError = null;
                                            customError = new CustomErrorInfo();
                                            customError.bs = item.control;
                                            customError.error = "Не найден компонент ДатаВыявления";
                                            customError.page = item.page;
                                            customError.control = null;
                                            customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                            errors.Add(customError);
                                        }
                                    }
                                    else if ((item.control as SimpleEdit).Name.StartsWith("ДатаУстранения"))
                                    {
                                        // For this prefix the sibling is looked up but no
                                        // comparison or error follows, so the lookup only matters
                                        // through SingleOrDefault throwing when it finds several
                                        // matches.
                                        var parentBase = item.control.Parent;
                                        var otherEdit = parentBase.Children.Where(x =>
                                        {
                                            if (x.Name.StartsWith("ДатаУведомленияОВыявлении"))
                                            {
                                                return true;
                                            }
                                            else
                                                return false;
                                        }).SingleOrDefault<BaseControl>();
                                    }
                                    else if ((item.control as SimpleEdit).Name.StartsWith("ДатаУведомленияУстранения"))
                                    {
                                        // Same pattern: the notification-of-elimination date must
                                        // not be earlier than the elimination-date sibling.
                                        var parentBase = item.control.Parent;
                                        var otherEdit = parentBase.Children.Where(x =>
                                        {
                                            if (x.Name.StartsWith("ДатаУстранения"))
                                            {
                                                return true;
                                            }
                                            else
                                                return false;
                                        }).SingleOrDefault<BaseControl>();
                                        if (otherEdit != null)
                                        {
                                            DateTime dt_edit;
                                            DateTime dt_other;
                                            if (DateTime.TryParse((item.control as SimpleEdit).Text, out dt_edit) & DateTime.TryParse((otherEdit as SimpleEdit).Text, out dt_other))
                                            {
                                                if (dt_edit.CompareTo(dt_other) < 0)
                                                {
                                                    CustomErrorInfo customError = null;
                                                    customError = new CustomErrorInfo();
                                                    customError.bs = item.control;
                                                    customError.error = "Дата Уведомления об Устранении РАНЬШЕ Дата Устранения";
                                                    customError.page = item.page;
                                                    customError.control = null;
                                                    customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                                    errors.Add(customError);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            CustomErrorInfo customError = null;
                                            customError = new CustomErrorInfo();
                                            customError.bs = item.control;
                                            customError.error = "Не найден компонент ДатаУстранения";
                                            customError.page = item.page;
                                            customError.control = null;
                                            customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                            errors.Add(customError);
                                        }
                                    }
                                }
                            }
                            else if ((item.control as SimpleEdit).IsDateBirthControlled)// Если это поле ДатаРождения
                            {
                                // The birth-date rule applies to any DateTime editor flagged
                                // IsDateBirthControlled outside the container above. Its sibling
                                // is found by Contains rather than StartsWith, so "ДатаВыдачи" may
                                // appear anywhere in the name.
                                var parentBase = item.control.Parent;
                                //Ищем поле ДатаВыдачи - с кем надо сравнить
                                var otherEdit = parentBase.Children.Where(x =>
                                {
                                    if (x.Name.Contains("ДатаВыдачи"))
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }).SingleOrDefault<BaseControl>();
                                ///Если найдено (ок)
                                if (otherEdit != null)
                                {
                                    DateTime dt_edit;
                                    DateTime dt_other;
                                    //Даты пытаемся спарсить и сразу сравниваем
                                    if (DateTime.TryParse((item.control as SimpleEdit).Text, out dt_edit) & DateTime.TryParse((otherEdit as SimpleEdit).Text, out dt_other))
                                    {
                                        // The rule is reversed from the ones above: the birth date
                                        // must be strictly earlier, so equal dates also produce an
                                        // error. If no sibling is found, this rule adds nothing.
                                        if (!(dt_edit.CompareTo(dt_other) < 0))
                                        {
                                            CustomErrorInfo customError = null;
                                            customError = new CustomErrorInfo();
                                            customError.bs = item.control;
                                            customError.error = "Дата рождения должна быть РАНЬШЕ (меньше) Даты Выдачи";
                                            customError.page = item.page;
                                            customError.control = null;
                                            customError.sEditValue = ((item.control as SimpleEdit).Text.Length == 0 ? "(пусто)" : (item.control as SimpleEdit).Text);
                                            errors.Add(customError);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if ((item.control is Grid) && (item.control as Grid).IsMandatoryToFill && item.page._visible == true)
                    {
                        // Only mandatory grids on a page whose _visible flag is true reach here. A
                        // non-mandatory Grid does not fall through to the later branches, because
                        // the else-if chain has already matched on type.
                        Grid grid = (item.control as Grid);
                        torbetraGrid gridControl = item.grid as torbetraGrid;
                        if (gridControl != null)
                        {
                            // Formulas are recomputed before errors are read so GetErrorInfo sees
                            // current totals. When saving, the current cell's value is refreshed
                            // too.
                            gridControl.RefreshAllFormulas(refreshCurCellValue: SavingInProgress);
                            ErrorInfo errorInfo = gridControl.GetErrorInfo();
                            if (errorInfo != null)
                            {
                                CustomErrorInfo customError = new CustomErrorInfo();
                                customError.bs = item.control;
                                customError.error = errorInfo.ErrorText;
                                customError.page = item.page;
                                customError.control = null;
                                errors.Add(customError);
                            }
                        }
                        // The caption selects fixed cell positions to read. The row and column
                        // indices are zero-based and assume the grid's predefined layout, so
                        // reordering rows in that grid changes which values are validated.
                        switch (grid.Caption)
                        {
                            case "Основные показатели деятельности микрофинансовой организации":
                                // Each cell is read only when non-null. A null cell leaves its
                                // static at the 0 set at the start of the call.
                                if (grid.thisGrid.Rows[14].Cells[2].EditValue != null)
                                {
                                    Utils.Utils.Cell_36 = Utils.Utils.ConvertToDoubleGl(grid.thisGrid.Rows[14].Cells[2].EditValue.ToString()); //Раздел 2 - 2.6.3 - колонка 3   
                                }
                                if (grid.thisGrid.Rows[10].Cells[2].EditValue != null)
                                {
                                    Utils.Utils.Cell_2531 = Utils.Utils.ConvertToDoubleGl(grid.thisGrid.Rows[10].Cells[2].EditValue.ToString());//Раздел 2 - 2.5.3.1 - колонка 3
                                }
                                if (grid.thisGrid.Rows[15].Cells[2].EditValue != null)
                                {
                                    Utils.Utils.Cell_2631 = Utils.Utils.ConvertToDoubleGl(grid.thisGrid.Rows[15].Cells[2].EditValue.ToString());//Раздел 2 - 2.6.3.1 - колонка 3
                                }
                                // This decrement happens even when the IGrid is not a
                                // torbetraGrid, because the switch runs whatever the cast at the
                                // start of this branch produced.
                                gridsLeftToCompare--;
                                break;
                            case "Показатели":
                                if (grid.thisGrid.Rows[0].Cells[3].EditValue != null)
                                {
                                    Utils.Utils.Cell_37 = Utils.Utils.ConvertToDoubleGl(grid.thisGrid.Rows[0].Cells[3].EditValue.ToString());//Раздел 5 - В нулевой строке - колонка 4
                                }
                                gridsLeftToCompare--;
                                break;
                            default:
                                break;
                        }
                        // Fires once, on whichever of the two captioned grids is reached second.
                        // The outcome of Utils.Utils.CellComparison is used as is. The error is
                        // attached to that second grid's control and page.
                        if (gridsLeftToCompare == 0 && !Utils.Utils.CellComparison) 
                        {
                            CustomErrorInfo customError = new CustomErrorInfo();
                            customError.bs = item.control;
                            customError.error = "Раздел 2. Значение показателя в строке 2.6.3 должно быть больше или равно сумме значений показателей всех строк таблицы 'Раздел 5. Средневзвешенные значения полной стоимости потребительских микрозаймов' (колонка <<Общая сумма предоставленных потребительских микрозаймов за квартал (тыс. руб.)>>)";
                            customError.page = item.page;
                            customError.control = null;
                            customError.sEditValue = ((item.control.EditValue == null) || (item.control.EditValue.ToString().Length == 0) ? "(пусто)" : item.control.EditValue.ToString());
                            errors.Add(customError);
                        }
                        // Traced: Cell_2531 = 5 and Cell_2631 = 0 gives this error. Cell_2531 = 0
                        // skips both branches, whatever Cell_2631 holds. Both values come from
                        // this same grid's cells, read just above.
                        if (grid.Caption == "Основные показатели деятельности микрофинансовой организации" && Utils.Utils.Cell_2531 > 0 && Utils.Utils.Cell_2631 <= 0) 
                        {
                            CustomErrorInfo customError = new CustomErrorInfo();
                            customError.bs = item.control;
                            customError.error = "если п.2.5.3.1 >0 то и п.2.6.3.1 должен быть больше нуля";
                            customError.page = item.page;
                            customError.control = null;
                            customError.sEditValue = ((item.control.EditValue == null) || (item.control.EditValue.ToString().Length == 0) ? "(пусто)" : item.control.EditValue.ToString());
                            errors.Add(customError);
                        }
                        else if (grid.Caption == "Основные показатели деятельности микрофинансовой организации" && Utils.Utils.Cell_2531 > 0 && Utils.Utils.Cell_2631 > 0) 
                        {
                            // The ratio limit is inclusive. With Cell_2531 = 2, Cell_2631 = 90
                            // gives 45, which passes, while 100 gives 50 and adds the error. The
                            // earlier > 0 check on Cell_2531 rules out dividing by zero.
                            if (Utils.Utils.Cell_2631/Utils.Utils.Cell_2531 > 45) 
                            {
                                CustomErrorInfo customError = new CustomErrorInfo();
                                customError.bs = item.control;
                                customError.error = "значение показателя в строке 2.6.3.1 деленное на значение показателя в строке 2.5.3.1 должно быть меньше или равно 45";
                                customError.page = item.page;
                                customError.control = null;
                                customError.sEditValue = ((item.control.EditValue == null) || (item.control.EditValue.ToString().Length == 0) ? "(пусто)" : item.control.EditValue.ToString());
                                errors.Add(customError);
                            }
                        }
                    }
                    else if (item.control is GridAddedRow)
                    {
                        // Unlike Grid, this branch has no mandatory or page-visibility gate on
                        // entry. Those conditions apply only to the empty-table check below.
                        var gridAddedRow = item.control as GridAddedRow;
                        var gridAddedRowControl = item.grid as torbetraGridAddedRow;
                        // Formulas are refreshed and errors read only when the view has rows. An
                        // empty table is handled by the Data row-count check instead.
                        if (gridAddedRowControl != null && gridAddedRowControl.gv.RowCount > 0)
                        {
                            gridAddedRowControl.RefreshAllFormulas(null, SavingInProgress);
                            ErrorInfo errorInfo = gridAddedRowControl.GetErrorInfo();
                            if (errorInfo != null)
                            {
                                CustomErrorInfo customError = new CustomErrorInfo();
                                customError.bs = item.control;
                                customError.error = errorInfo.ErrorText;
                                customError.page = item.page;
                                customError.control = null;
                                errors.Add(customError);
                            }
                        }
                        // Any exception raised in this block, including one from reading Data or
                        // from a null grid when the table is empty, becomes the single generic
                        // error from the catch below. It does not propagate to the caller.
                        try // метод Data - после обновления может глючить
                        {
                            // The && chain checks the row count first. For a table that has rows,
                            // IsMandatoryToFill and page visibility are not read.
                            if ((item.control as GridAddedRow).Data.Rows.Count == 0 && gridAddedRowControl.IsMandatoryToFill && item.page._visible == true)
                            {
                                CustomErrorInfo customError = new CustomErrorInfo();
                                customError.bs = item.control;
                                customError.error = "Таблица должна быть заполнена (нет ни одной строки)";
                                customError.page = item.page;
                                customError.control = null;
                                errors.Add(customError);
                            }
                            ///////Обработка для Перечня
                            if (gridAddedRow.Caption.StartsWith("Перечень", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // For "Перечень…" tables (case-insensitive prefix), the report's
                                // attached files must match the list. The control's RootPage must
                                // be a Report, otherwise the File access below throws and the
                                // catch reports a generic error.
                                var report = item.control.RootPage as Report;

                                int filledRows = 0;
                                // Only rows whose first column is non-blank are counted. Example:
                                // three rows, one with a blank first cell, gives filledRows = 2.
                                foreach (DataRow row in gridAddedRow.Data.Rows)
                                {
                                    //Считаем не пустые строки
                                    if (!string.IsNullOrWhiteSpace(row.ItemArray[0].ToString()))
                                    {
                                        filledRows++;
                                    }
                                }

                                // This applies only when attaching is enabled and mandatory. It
                                // can fire together with the count check below, for example with
                                // no files against two filled rows.
                                if (report.AttachFile && report.AttachFileIsMandatory && report.File.Count < 1)
                                {
                                    CustomErrorInfo customError = new CustomErrorInfo();
                                    customError.bs = item.control;
                                    customError.error = "Не прикреплён ни один файл к отчёту";
                                    customError.page = item.page;
                                    customError.control = null;
                                    errors.Add(customError);
                                }

                                // Equality is strict in both directions. With filledRows = 2, one
                                // file or three files add this error and exactly two pass. With no
                                // filled rows, any attached file adds the error.
                                if (report.File.Count != filledRows)
                                {
                                    CustomErrorInfo customError = new CustomErrorInfo();
                                    customError.bs = item.control;
                                    customError.error = "Количество прикреплённых к отчёту файлов не соответствует перечню документов";
                                    customError.page = item.page;
                                    customError.control = null;
                                    errors.Add(customError);
                                }
                            }
                        }
                        catch
                        {
                            // The generic message is used for every exception from the block, so a
                            // failure in the file checks is also reported as an unfilled table.
                            CustomErrorInfo customError = new CustomErrorInfo();
                            customError.bs = item.control;
                            customError.error = "Таблица должна быть заполнена";
                            customError.page = item.page;
                            customError.control = null;
                            errors.Add(customError);
                        }
                    }

                    //--------КОМБОБОКСЫ--------//
                    else if (item.control is ComboBox && (item.control as ComboBox).IsMandatoryToFill)
                    {
                        // Only mandatory combo boxes are checked. Null and empty-string values
                        // both count as unset.
                        if ((item.control as ComboBox).EditValue == null || ((item.control as ComboBox).EditValue.ToString() == ""))
                        {
                            CustomErrorInfo customError = new CustomErrorInfo();
                            customError.bs = item.control;
                            customError.error = "Значение должно быть установлено ComboBox";
                            customError.page = item.page;
                            customError.control = null;
                            errors.Add(customError);
                        }
                        // The pattern needs "dpfx" to start at a word boundary, so "dpfx-1" and "a
                        // dpfx" match but "abcdpfx" does not. ".*" adds nothing to the match test.
                        if (Regex.IsMatch((item.control as ComboBox).Name.ToString(), (@"\bdpfx.*")) || (item.control as ComboBox).Name == "ПоСостояниюКвартал")
                        {
                            if (((item.control as ComboBox).EditorValidators).Count() > 0)
                            {
                                CustomErrorInfo customError = null;
                                string messages = "";
                                foreach (IValidationItem validator in (item.control as ComboBox).EditorValidators)
                                {
                                    // Combo-box validators get the control itself rather than a
                                    // text value. Failing messages are joined with ";", so "A"
                                    // then "B" yields the error text "A;B", and one error is added
                                    // per control.
                                    string message = validator.Execute(item.control as ComboBox);
                                    if (message != null && message.Length > 0)
                                    {
                                        if (messages.Length == 0) messages += message; else messages += ";" + message;
                                        customError = new CustomErrorInfo();
                                        customError.bs = item.control;
                                        customError.error = messages;
                                        customError.page = item.page;
                                        customError.control = null;
                                        customError.sEditValue = (item.control.EditValue == null ? "" : item.control.EditValue.ToString());
                                    }
                                }
                                if (customError != null)
                                {
                                    errors.Add(customError);
                                }
                                else
                                { // сбрасываем ошибки в наборах со справочниками (dpfx-***): если установлен в норме
                                    // When validation passes for this control,
                                    // PerfomEditValueChanged is invoked on it. So calling GetError
                                    // can change UI state, not only report errors.
                                    if ((item.control as ComboBox).Name == "ПоСостояниюКвартал") 
                                    {
                                        (item.control as ComboBox).PerfomEditValueChanged();
                                    }
                                }
                            }
                        }
                        ///Валидация формата дат в поле с месяцем для Б276
                        if ((item.control as ComboBox).Name.StartsWith("МесяцПредставления"))
                        {
                            // Pairs the month combo with its year sibling, found by prefix.
                            // SingleOrDefault throws if several siblings match, and nothing is
                            // checked if none is found.
                            var parentBase = item.control.Parent;
                            var otherComboBox = parentBase.Children.Where(x =>
                            {
                                if (x.Name.StartsWith("ГодПредставления"))
                                {
                                    return true;
                                }
                                else
                                    return false;
                            }).SingleOrDefault<BaseControl>();

                            if (otherComboBox != null)
                            {
                                // The year sibling is read through a SimpleEdit cast, so it must
                                // be a SimpleEdit or derive from one.
                                var text = (item.control as ComboBox).Text; // число месяца и год
                                var text1 = (otherComboBox as SimpleEdit).Text; // год
                                DateTime dt_now;
                                // The reference point is the first day of the current month, with
                                // no time part, taken from the local clock.
                                DateTime thisMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                                // The date is built as "01 <month text> <year text>" and parsed
                                // with the current culture, so month names must be in a form that
                                // culture accepts. A failed parse adds the first error. A period
                                // after the current month adds the second error, while the current
                                // month itself compares equal and passes.
                                var dt_try = DateTime.TryParse("01 " + text + " " + text1, out dt_now);
                                if (!dt_try)
                                {
                                    CustomErrorInfo customError = null;
                                    customError = new CustomErrorInfo();
                                    customError.bs = item.control;
                                    customError.error = "в полях МесяцПредставления и ГодПредставления не опознана дата";
                                    customError.page = item.page;
                                    customError.control = null;
                                    customError.sEditValue = ((item.control as ComboBox).Text.Length == 0 ? "(пусто)" : (item.control as ComboBox).Text);
                                    errors.Add(customError);
                                }
                                else if (dt_now.CompareTo(thisMonthStart) > 0)// валидация на то что отчётный период не может быть позже сегодняшней даты
                                {
                                    CustomErrorInfo customError = null;
                                    customError = new CustomErrorInfo();
                                    customError.bs = item.control;
                                    customError.error = "в полях МесяцПредставления и ГодПредставления дата ПОЗЖЕ чем СЕГОДНЯ";
                                    customError.page = item.page;
                                    customError.control = null;
                                    customError.sEditValue = ((item.control as ComboBox).Text.Length == 0 ? "(пусто)" : (item.control as ComboBox).Text);
                                    errors.Add(customError);
                                }
                            }
                        }
                        ///Валидация для Информации о направленном предписании 724.1
                        if ((item.control as ComboBox).Name.StartsWith("ОснованиеНаправления"))
                        {
                            // Runs the combo's validators with the same joining rule as the dpfx
                            // block above, for names starting "ОснованиеНаправления". It can run
                            // in addition to that block if a name satisfies both conditions.
                            if (((item.control as ComboBox).EditorValidators).Count() > 0)
                            {
                                CustomErrorInfo customError = null;
                                string messages = "";
                                foreach (IValidationItem validator in (item.control as ComboBox).EditorValidators)
                                {
                                    string message = validator.Execute(item.control as ComboBox);
                                    if (message != null && message.Length > 0)
                                    {
                                        if (messages.Length == 0) messages += message; else messages += ";" + message;
                                        customError = new CustomErrorInfo();
                                        customError.bs = item.control;
                                        customError.error = messages;
                                        customError.page = item.page;
                                        customError.control = null;
                                        customError.sEditValue = (item.control.EditValue == null ? "" : item.control.EditValue.ToString());
                                    }
                                }
                                if (customError != null)
                                {
                                    errors.Add(customError);
                                }
                                else
                                { // сбрасываем ошибки в наборах со справочниками (dpfx-***): если установлен в норме
                                    if ((item.control as ComboBox).Name == "ПоСостояниюКвартал")
                                    {
                                        (item.control as ComboBox).PerfomEditValueChanged();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Sorts by page name only. OrderBy is stable, so errors on the same page keep the
            // order in which the entries were checked.
            return errors.OrderBy(item => item.page.Name).ToList();
        }

        /// <summary>
        /// Walks the report's child tree through ReportUtils.DoAction and attaches the standard
        /// editor validation to each SimpleEdit found. Other control types are left untouched.
        /// </summary>
        private static void InitValidators(Report report)
        {
            ReportUtils.DoAction(report.Children, x =>
            {
                if (x is SimpleEdit)
                {
                    SimpleEditorValidation.AddValidation(x as SimpleEdit);
                }
            });
        }
        /// <summary>
        /// Проверка на наличие ошибок
        /// </summary>
        /// <param name="guid">идентификатор основного окна</param>
        /// <param name="page">страница, если 0 то все страницы</param>
        /// <returns>наличие ошибок</returns>
        public static bool ExistsError(string guid, Page page = null)
        {
            // Uses the same per-window and per-page selection as GetError. An unknown guid means
            // no errors.
            if (!validations.ContainsKey(guid))
                return false;

            var validations_current = validations[guid];
            List<ValidationItem> _validations;
            if (page != null)
            {
                _validations = (from item in validations_current.Cast<ValidationItem>()
                                where item.page == page
                                select item).ToList();
            }
            else _validations = validations_current;

            // Visibility here comes from the page's tlItem.Visible, not the parent-chain check
            // that GetError uses, so the two methods can disagree for a control hidden inside a
            // visible page.
            foreach (var item in _validations)
            {
                ///Если валидируемое поле находится на видимой вкладке
                if (item.page.tlItem.Visible == true)
                {
                    // A mandatory rich-text editor with a null or empty value counts as an error
                    // immediately, before the entry's own checks are consulted.
                    if ((item.control is SimpleRichEdit) && (item.control as SimpleRichEdit).IsMandatoryToFill)
                    {
                        if ((item.control as SimpleRichEdit).EditValue == null || (item.control as SimpleRichEdit).EditValue.ToString() == "")
                            return true;
                    }
                    // The entry's own HasError/GetError methods decide here. None of GetError's
                    // date, grid, file or combo rules are run, so ExistsError can return false
                    // while GetError would return errors.
                    if (item.HasError())
                    {
                        if (item.GetError() != null)
                            return true;
                    }
                }
            }

            // Reached only when every selected entry on a visible page passed, which includes an
            // empty selection.
            return false;
        }
    }
}
