// The shipped sample model (Models/ОтчетПример.aff) loaded and filled in at model level, as the
// editor's window leaves it.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using DevExpress.XtraTreeList.Nodes;
using torbetra.Common.ControlModel;
using torbetra.Common.Serializer;

namespace torbetra.Common.Tests
{
    internal static class SampleModel
    {
        /// <summary>
        /// Folder named Models under the test run's base directory; the shipped models must be
        /// copied next to the test assembly for Load and Start to find them.
        /// </summary>
        public static string Dir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models");
        public static string Path_ => Path.Combine(Dir, "ОтчетПример.aff");

        public static Report Load(string file = null)
        {
            // A null file falls back to the sample model; the reader is disposed as soon as
            // Deserialize returns, so the returned Report holds no open file.
            using (var reader = new XmlTextReader(file ?? Path_))
                return new FormSerializer().Deserialize(reader, true);
        }

        /// <summary>A new report from the model (the sample one by default), unfilled</summary>
        public static Report Fresh(string file = null)
        {
            // Fresh and Filled take the same opening steps, handlers and then default values, so a
            // filled report differs from a fresh one only by what Filled adds afterwards.
            var report = Load(file);
            report.InitSouceMetaControlHandler();
            report.InitialDefaultValues();
            // Tree nodes are given last; pages that appear after this call get no node unless
            // ShowPages is run again.
            ShowPages(report);
            return report;
        }

        /// <summary>
        /// Extension lookup by control name over everything ReportUtils.DoAction visits from
        /// report.Children.
        /// </summary>
        public static T Get<T>(this Report report, string name) where T : BaseControl
        {
            BaseControl found = null;
            // The found == null check keeps the first control with the name when several share it;
            // the walk itself carries on to the end.
            ReportUtils.DoAction(report.Children, x => { if (x.Name == name && found == null) found = x; });
            // No match gives null, since a null reference casts to any T; a match of another
            // control type throws InvalidCastException.
            return (T)found;
        }

        /// <summary>Pages get their tree nodes, as the tree of the window gives them.</summary>
        public static void ShowPages(Report report)
        {
            // Fresh nodes replace any the report or its pages already had, so calling this twice
            // leaves no old node behind.
            report.tlItem = new TreeListNode();
            ReportUtils.DoAction(report.Children, x => { if (x is Page) x.tlItem = new TreeListNode(); });
        }

        public static Report Filled()
        {
            var r = Load();
            r.InitSouceMetaControlHandler();
            r.InitialDefaultValues();
            var branches = Get<GridAddedPage>(r, "Филиалы");
            // Two NewPage calls before ShowPages, so the branch pages they add are walked too; the
            // names ending in $1 and $2 below are looked up only after these calls.
            branches.NewPage();
            branches.NewPage();
            ShowPages(r);

            // Values of several CLR types (DateTime, string, long, double, bool) go in as typed,
            // and the tables below add strings with decimal commas.
            Get<SimpleEdit>(r, "ОтчетнаяДата").EditValue = new DateTime(2026, 9, 30);
            Get<SimpleEdit>(r, "ПолноеНаименованиеОрганизации").EditValue = "ООО \"Пример\"";
            Get<SimpleEdit>(r, "ИНН1").EditValue = "7707083893";
            Get<SimpleEdit>(r, "ОГРН1").EditValue = "1027700132195";
            Get<SimpleEdit>(r, "ОКАТО").EditValue = "45286555000";
            Get<SimpleEdit>(r, "КоличествоРаботников").EditValue = 25L;
            Get<SimpleEdit>(r, "СуммаАктивов").EditValue = 1234.5;
            Get<SimpleEdit>(r, "ЯвляетсяЭмитентом").EditValue = true;
            Get<SimpleEdit>(r, "НаименованиеОргТорг").EditValue = "ПАО Биржа";
            // A combo box takes a torbetraComboBoxItem, an ID with its display name, rather than a
            // bare string.
            Get<ComboBox>(r, "ВидОтчитывающейсяОрганизации").EditValue = new torbetraComboBoxItem { ID = "1", Name = "Страховая организация" };
            Get<SimpleEdit>(r, "РегНомерСтраховщика").EditValue = "3947";
            Get<MemoEdit>(r, "Комментарий").EditValue = "Первая строка\r\nВторая строка";
            Get<SimpleRichEdit>(r, "Пояснения").EditValue = "Пояснения к отчёту";
            Get<SimpleEdit>(r, "НаименованиеФилиала$1").EditValue = "Филиал в Твери";
            Get<SimpleEdit>(r, "АдресФилиала$2").EditValue = "Тула, ул. Ленина, 1";

            var grid = Get<Grid>(r, "ТаблицаПоказателей");
            // One value per row of the fixed table, written with decimal commas; the third is the
            // first two summed, 1000,5 + 400,25 = 1400,75.
            grid.Data = GridData(grid, new object[] { "1000,5", "400,25", "1400,75" });

            var people = Get<GridAddedRow>(r, "ТаблицаРаботников");
            people.Data = RowsData(people);
            // Six values in column order: name, date, double, long, bool and a string code.
            people.Data.Rows.Add("Иванов И.И.", new DateTime(1980, 5, 17), 55000.5, 12L, true, "01");
            people.Data.Rows.Add("Петров П.П.", new DateTime(1991, 1, 2), 42000.0, 3L, false, "02");

            var meta = Get<MetaGrid>(r, "СоставнаяТаблица");
            // Tables are taken by position: index 0 must be a Grid and index 1 a GridAddedRow, or
            // the casts throw.
            var part1 = (Grid)meta.Tables[0];
            part1.Data = GridData(part1, new object[] { "77" });
            var part2 = (GridAddedRow)meta.Tables[1];
            part2.Data = RowsData(part2);
            part2.Data.Rows.Add("примечание");

            Get<SimpleEdit>(r, "ES").EditValue = "уведомление.xml";
            var notice = Get<GridAddedRow>(r, "ERRORS_ES");
            notice.Data = RowsData(notice);
            notice.Data.Rows.Add("17", 0L);
            return r;
        }

        /// <summary>Grid values as the grid editor keeps them: labels and the values column.</summary>
        public static DataTable GridData(Grid grid, object[] values)
        {
            // Columns are added by name only, so every column is string-typed and a value written
            // here is stored as its string form.
            var dt = new DataTable();
            foreach (var c in grid.Columns) dt.Columns.Add(c.Name);
            for (int i = 0; i < grid.Rows.Count; i++)
                dt.Rows.Add(grid.Rows[i].Cells.Select(c => c.Type == GridCellType.Label ? c.Caption : values[i]).ToArray());
            return dt;
        }

        public static DataTable RowsData(GridAddedRow grid)
        {
            var dt = new DataTable();
            // Only the column layout is built; the table comes back without rows, and callers add
            // them in column order.
            foreach (var c in grid.Columns) dt.Columns.Add(new DataColumn(c.Name, c.GetType()));
            return dt;
        }
    }
}
