/*
 * Tests for the validation layer: they give each field of a report model its error provider and
 * rules, change values, and read the errors back by field name from ValidationCollection.GetError
 * for the report's guid. They cover empty and wrong values, dates checked against a neighbour on
 * the same page, a rule for one named table, the INN, OGRN and OKATO checks, and masks looked up
 * by name in the shared MaskConfig. Because the mask test adds to a process-wide list, its entry
 * stays for later tests in the same run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Common.Control;
using torbetra.Common.ControlModel;
using torbetra.Common.Validator;
using Xunit;

namespace torbetra.Common.Tests
{
    public class ValidationTests
    {
        /// <summary>Each field gets its provider and rules, as its editor in the window gives them.</summary>
        private static void Register(Report report)
        {
            // ReportUtils.DoAction walks the report's children. A SimpleEdit gets a provider and
            // its rules. A ComboBox gets only a provider, and only when it is mandatory; that
            // alone is enough for the empty-value error checked below.
            ReportUtils.DoAction(report.Children, x =>
            {
                if (x is SimpleEdit)
                {
                    ValidationCollection.AddProvider(x, new DXErrorProvider());
                    SimpleEditorValidation.AddValidation((SimpleEdit)x);
                }
                else if (x is ComboBox && x.IsMandatoryToFill)
                    ValidationCollection.AddProvider(x, new DXErrorProvider());
            });
        }

        private static Dictionary<string, string> Errors(Report report)
        {
            // ToDictionary throws on a repeated key, so a field that reports two errors fails the
            // test instead of one message silently replacing the other.
            return ValidationCollection.GetError(report.guid).ToDictionary(e => e.bs.Name, e => e.error);
        }

        [Fact]
        public void GetErrorReportsWrongAndMissingValuesAndNoneOnAGoodReport()
        {
            // The filled sample is the baseline: with every value valid, no field may report an
            // error.
            var report = SampleModel.Filled();
            Register(report);
            Assert.Empty(Errors(report));

            report.Get<SimpleEdit>("ПолноеНаименованиеОрганизации").EditValue = null;
            // The INN and OGRN values are the valid ones from the checksum tests below with the
            // last digit changed, so only their check digit is wrong.
            report.Get<SimpleEdit>("ИНН1").EditValue = "7707083894";
            report.Get<SimpleEdit>("ОГРН1").EditValue = "1027700132194";
            report.Get<SimpleEdit>("ОКАТО").EditValue = "000";
            report.Get<SimpleEdit>("КоличествоРаботников").EditValue = 123456L;
            report.Get<ComboBox>("ВидОтчитывающейсяОрганизации").EditValue = null;
            var errors = Errors(report);

            Assert.Equal(EmptyValidationItem.ErrorText, errors["ПолноеНаименованиеОрганизации"]);
            Assert.Equal("ИНН указан неверно", errors["ИНН1"]);
            Assert.Equal("ОГРН указан неверно!", errors["ОГРН1"]);
            Assert.Equal("ОКАТО указан неверно!", errors["ОКАТО"]);
            Assert.Equal("Количество работников - не более 5 цифр", errors["КоличествоРаботников"]);
            Assert.Equal("Значение должно быть установлено ComboBox", errors["ВидОтчитывающейсяОрганизации"]);
            // Six changes give exactly six errors, so no untouched field may start reporting one.
            Assert.Equal(6, errors.Count);

            // a field's editor shown before another field gets its rules (as a file is read): its wrong ИНН does not colour that editor
            var shown = new torbetraBaseEdit(new DevExpress.XtraEditors.TextEdit());
            SimpleEditorValidation.AddValidation(report.Get<SimpleEdit>("ПолноеНаименованиеОрганизации"), shown, null);
            SimpleEditorValidation.AddValidation(report.Get<SimpleEdit>("ИНН1"));
            // The result is discarded; the call only runs validation, which is what could colour
            // the shown editor.
            Errors(report);
            Assert.NotEqual(System.Drawing.Color.Red, shown.Editor.BackColor);
        }

        [Fact]
        public void DateRulesCompareNeighbouringDates()
        {
            var report = new Report { Name = "Проверка" };
            // A report assembled by hand: Root points at the report itself, and each AddChildren
            // call is passed the report.
            report.Root = report;
            var breach = new Page { Name = "ВыявлениеУстранениеНарушения" };
            report.AddChildren(breach, report);
            var found = new SimpleEdit { Name = "ДатаВыявления", DataType = SimpleDataType.DateTime };
            var done = new SimpleEdit { Name = "ДатаСовершения", DataType = SimpleDataType.DateTime };
            breach.AddChildren(found, report);
            breach.AddChildren(done, report);
            var person = new Page { Name = "Паспорт" };
            report.AddChildren(person, report);
            var birth = new SimpleEdit { Name = "ДатаРождения", DataType = SimpleDataType.DateTime, IsDateBirthControlled = true };
            var issued = new SimpleEdit { Name = "ДатаВыдачи", DataType = SimpleDataType.DateTime };
            person.AddChildren(birth, report);
            person.AddChildren(issued, report);
            Register(report);

            // Valid pairs: detection (1 March) comes after the violation (1 February), and birth
            // (1990) comes before issue (2010).
            found.EditValue = new DateTime(2026, 3, 1);
            done.EditValue = new DateTime(2026, 2, 1);
            birth.EditValue = new DateTime(1990, 1, 1);
            issued.EditValue = new DateTime(2010, 1, 1);
            Assert.Empty(Errors(report));

            // Detection moves to 10 January, before the 1 February violation. Birth moves to 2011,
            // after the 2010 issue. Each error is reported on the field named first in its
            // message.
            found.EditValue = new DateTime(2026, 1, 10);
            birth.EditValue = new DateTime(2011, 1, 1);
            var errors = Errors(report);
            Assert.Equal("Дата Выявления РАНЬШЕ Даты Нарушения", errors["ДатаВыявления"]);
            Assert.Equal("Дата рождения должна быть РАНЬШЕ (меньше) Даты Выдачи", errors["ДатаРождения"]);

            // section 2's rule of a microfinance report: on its own table only, with the values of this check
            var main = new Grid { Name = "Раздел2", Caption = "Основные показатели деятельности микрофинансовой организации", IsMandatoryToFill = true };
            // 16 rows of 3 cells, so Rows[15].Cells[2] exists for the rule.
            for (int r = 0; r < 16; r++)
            {
                var row = new GridRow();
                for (int c = 0; c < 3; c++) row.Cells.Add(new GridCellItem());
                main.Rows.Add(row);
            }
            person.AddChildren(main, report);
            person.AddChildren(new Grid { Name = "Прочее", IsMandatoryToFill = true }, report);
            // Only this page's grids are registered, each with a null first argument.
            foreach (var grid in person.Children.OfType<BaseGrid>()) ValidationCollection.AddGrid(null, grid);
            main.Rows[10].Cells[2].EditValue = "5";
            main.Rows[15].Cells[2].EditValue = "10";
            // Both values filled: the table rule stays quiet, and the mandatory but empty "Прочее"
            // grid adds nothing. The two errors are the date errors left from above.
            Assert.Equal(2, Errors(report).Count);
            // With row 10 still at 5 and row 15 cleared, the rule fires on "Раздел2" and the count
            // rises to 3.
            main.Rows[15].Cells[2].EditValue = null;
            errors = Errors(report);
            Assert.Equal("если п.2.5.3.1 >0 то и п.2.6.3.1 должен быть больше нуля", errors["Раздел2"]);
            Assert.Equal(3, errors.Count);
        }

        [Fact]
        public void InnChecksumsForTenAndTwelveDigits()
        {
            // The cast picks the constructor overload that takes a torbetraBaseEdit; without it a
            // bare null would be ambiguous.
            IValidationItem inn = new INNValidationItem((torbetraBaseEdit)null);
            Assert.Null(inn.Execute("7707083893"));
            Assert.Null(inn.Execute("500100732259"));
            // The text "не присвоен" and the empty string pass; any other non-digit text, or a
            // length other than 10 or 12, gets the "должен содержать" message instead of the
            // checksum one.
            Assert.Null(inn.Execute("не присвоен"));
            Assert.Null(inn.Execute(""));
            Assert.Equal("ИНН указан неверно", inn.Execute("7707083894"));
            Assert.Equal("ИНН указан неверно", inn.Execute("500100732258"));
            Assert.Equal("ИНН указан неверно", inn.Execute("5000000000"));
            Assert.StartsWith("ИНН должен содержать", inn.Execute("77070838"));
            Assert.StartsWith("ИНН должен содержать", inn.Execute("77070838AB"));
        }

        [Fact]
        public void OgrnAndOkatoChecks()
        {
            IValidationItem ogrn = new OGRNValidationItem((torbetraBaseEdit)null);
            Assert.Null(ogrn.Execute("1027700132195"));
            // The two OGRN failures give texts that differ only by the trailing "!", and the tests
            // pin both exactly.
            Assert.Equal("ОГРН указан неверно!", ogrn.Execute("1027700132194"));
            Assert.Equal("ОГРН указан неверно", ogrn.Execute("1000000000000"));
            Assert.Equal("ОГРН должен содержать ТОЛЬКО ЦИФРЫ!", ogrn.Execute("10277001321A5"));

            IValidationItem okato = new OKATOValidationItem((torbetraBaseEdit)null);
            Assert.Null(okato.Execute("45286555000"));
            Assert.Equal("ОКАТО указан неверно!", okato.Execute("00000"));
            Assert.Equal("ОКАТО должен содержать ТОЛЬКО ЦИФРЫ!", okato.Execute("45-286"));
        }

        [Fact]
        public void MasksComeFromMaskConfigAndCheckValues()
        {
            // MaskConfig belongs to the AppGlobal singleton, so this entry stays visible to
            // everything else in the process.
            AppGlobal.Instance.MaskConfig.ListMaskInfo.Add(new MaskConfig.MaskInfo { Name = "Индекс", Mask = @"^\d{6}$", ErrorMessage = "Индекс - 6 цифр", Description = "000000" });
            var mask = new MaskItem { MaskType = "Индекс" };
            Assert.Equal(@"^\d{6}$", mask.Mask);
            // Outer brackets around the whole mask are removed for the XSD pattern. In the next
            // case the brackets do not enclose the whole alternation, so the mask is kept
            // unchanged.
            Assert.Equal(@"\d{6}$", new MaskItem { Mask = @"(\d{6}$)" }.ToXSDPattern());
            Assert.Equal(@"(\d{2})|(\d{4})", new MaskItem { Mask = @"(\d{2})|(\d{4})" }.ToXSDPattern());

            var rule = new RegexValidationItem(mask);
            Assert.Null(rule.Execute("123456"));
            // An empty value passes the mask rule.
            Assert.Null(rule.Execute(""));
            Assert.Equal("Индекс - 6 цифр", rule.Execute("12345"));

            // Assigning a Mask directly detaches the item from its named type, and the type reads
            // back as "Пользовательский".
            mask.Mask = @"^\d+$";
            Assert.Equal("Пользовательский", mask.MaskType);
        }
    }
}
