// The editor's window as the start joins it (EditorApp.Start: EditorView + EditorMediator): jobs 1-6,
// 26 and 3a raised from the window's menu and buttons, the modal dialogs answered by Dialogs below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraEditors;
using torbetra.Common.Control;
using torbetra.Common.ControlModel;
using torbetra.Common.View;
using torbetra.Common.View.Dialog;
using Xunit;
using XtddSerializer = torbetra.Common.Mediator.EditorViewSerializer;
using Page = torbetra.Common.ControlModel.Page;
using ComboBox = torbetra.Common.ControlModel.ComboBox;
using MemoEdit = torbetra.Common.ControlModel.MemoEdit;

namespace torbetra.Common.Tests
{
    public class EditorWindowTests : EditorWindows
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a fresh
        /// Dialogs whose Messages, Proposed and Forms start empty.
        /// </summary>
        private readonly Dialogs dialogs = new Dialogs();

        public override void Dispose()
        {
            dialogs.Dispose();
            base.Dispose();
        }

        private EditorView NewReport()
        {
            // Start alone opens no report; Файл > Создать makes one, with the model chosen by the
            // SelectModelFormDialog branch of Dialogs.
            var view = Start();
            Menu(view, "Файл", "Создать");
            return view;
        }

        /// <summary>Types text into a control's editor</summary>
        private static void Type(EditorView view, string name, string text)
        {
            var edit = (torbetraBaseEdit)EditorOf(view, name);
            // The text goes into the editor's inner TextBox, as typing would, so it is parsed as
            // input; Job5 relies on this to show that a bad date or number is not kept.
            edit.Editor.Controls.OfType<TextBox>().Single().Text = text;
        }

        /// <summary>
        /// Values are read from the report model, not from the window's editors.
        /// </summary>
        private static T Get<T>(EditorView view, string name) where T : BaseControl => SampleModel.Get<T>(view.Report, name);

        [Fact]
        public void Job1_StartFindsTheShippedModelAndOpensTheFileNamedOnTheCommandLine()
        {
            var view = Start();
            // Start must have scanned the shipped models, since the sample model's file appears in
            // the config's list.
            Assert.Contains(AppGlobal.Instance.Config.ListModelInfo, m => Path.GetFileName(m.Path) == "ОтчетПример.aff");
            // Without a file argument no report is open, yet the view is already registered as the
            // main view.
            Assert.Null(view.Report);
            Assert.Same(view, EditorApp.MainView);

            // A file path passed to Start is opened at once, and the report's own page is the one
            // shown.
            var opened = Start(PrintingAnswers.FilledFile());
            Assert.Equal("ООО \"Пример\"", Get<SimpleEdit>(opened, "ПолноеНаименованиеОрганизации").EditValue);
            Assert.Same(opened.Report, opened.CurrentPage);
            Assert.True(opened.GetPage(opened.Report).Visible);
            // Opening a valid file must raise no message box.
            Assert.Empty(dialogs.Messages);
        }

        [Fact]
        public void Job2_NewReportFromTheSampleModelShowsItsPagesAndTheFirstPage()
        {
            var view = NewReport();

            Assert.Equal("ОтчетПример", view.Report.Name);
            Assert.Equal("1.0", view.Report.ModelVersionNumber);
            Assert.Contains("Пример отчёта", view.Title);
            // The tree's focused node carries the report itself, and every page gets a tree item.
            Assert.Same(view.Report, view.tlControls.FocusedNode.Tag);
            Assert.NotNull(Get<Page>(view, "Титул").tlItem);
            Assert.True(view.GetPage(view.Report).Visible);
            // Save stays disabled until something changes in the new report.
            Assert.False(view.SaveButton.Enabled);
        }

        [Fact]
        public void Job3_ValuesTypedInTheWindowLandInTheModelAndDependentsFollow()
        {
            var view = NewReport();
            // Focusing a page's tree node is what makes that page visible.
            view.tlControls.FocusedNode = Get<Page>(view, "Титул").tlItem;
            Assert.True(view.GetPage(Get<Page>(view, "Титул")).Visible);

            Type(view, "ПолноеНаименованиеОрганизации", "ООО Ромашка");
            // Typed text is stored as a typed value: the date as DateTime, the count as a long,
            // and 1234,5 with its decimal comma as the double 1234.5.
            Type(view, "ОтчетнаяДата", "30.09.2026");
            Type(view, "КоличествоРаботников", "25");
            Type(view, "СуммаАктивов", "1234,5");
            Assert.Equal("ООО Ромашка", Get<SimpleEdit>(view, "ПолноеНаименованиеОрганизации").EditValue);
            Assert.Equal(new DateTime(2026, 9, 30), Get<SimpleEdit>(view, "ОтчетнаяДата").EditValue);
            Assert.Equal(25L, Get<SimpleEdit>(view, "КоличествоРаботников").EditValue);
            Assert.Equal(1234.5, Get<SimpleEdit>(view, "СуммаАктивов").EditValue);
            // НаименованиеДляПодписи follows the typed organization name both in the model and in
            // its editor.
            Assert.Equal("ООО Ромашка", Get<SimpleEdit>(view, "НаименованиеДляПодписи").EditValue);
            Assert.Equal("ООО Ромашка", ((torbetraBaseEdit)EditorOf(view, "НаименованиеДляПодписи")).Editor.EditValue);
            // Any typed change marks the report changed and enables Save.
            Assert.True(view.Report.ReportChange);
            Assert.True(view.SaveButton.Enabled);

            var issuer = Get<MetaConrol>(view, "БлокЭмитента");
            // The issuer block stays hidden until the check box is ticked.
            Assert.False(issuer.Panel.Visible);
            ((CheckEdit)((torbetraBaseEdit)EditorOf(view, "ЯвляетсяЭмитентом")).Editor).Checked = true;
            Assert.Equal(true, Get<SimpleEdit>(view, "ЯвляетсяЭмитентом").EditValue);
            Assert.True(issuer.Panel.Visible);

            var combo = (ComboBoxEdit)((torbetraBaseEdit)EditorOf(view, "ВидОтчитывающейсяОрганизации")).Editor;
            // The combo item is chosen by its ID; the model then holds the same item and the
            // dependent block becomes visible.
            combo.EditValue = combo.Properties.Items.Cast<torbetraComboBoxItem>().Single(i => i.ID == "1");
            Assert.Equal("1", ((torbetraComboBoxItem)Get<ComboBox>(view, "ВидОтчитывающейсяОрганизации").EditValue).ID);
            Assert.True(Get<MetaConrol>(view, "БлокСтраховщика").Visible);

            view.tlControls.FocusedNode = Get<Page>(view, "Примечания").tlItem;
            ((torbetraBaseEdit)EditorOf(view, "Комментарий")).Editor.Controls.OfType<TextBox>().Single().Text = "строка";
            ((torbetraRichEdit)EditorOf(view, "Пояснения")).Editor.Controls.OfType<RichTextBox>().Single().Text = "пояснение";
            Assert.Equal("строка", Get<MemoEdit>(view, "Комментарий").EditValue);
            Assert.Equal("пояснение", Get<SimpleRichEdit>(view, "Пояснения").EditValue);

            // Setting the model's value directly must show up in the editor, the reverse direction
            // of the typing above.
            Get<SimpleEdit>(view, "ИНН1").EditValue = "7707083893";
            Assert.Equal("7707083893", ((torbetraBaseEdit)EditorOf(view, "ИНН1")).Editor.EditValue);
        }

        [Fact]
        public void Job3a_ClearingTheCurrentPageAndFillingItsEmptyNumbersWithZeros()
        {
            // The filled file is opened with the first cell of the first table cleared, so there
            // is exactly that cell to fill.
            var view = Start(PrintingAnswers.FilledFile(r => ((Grid)SampleModel.Get<MetaGrid>(r, "СоставнаяТаблица").Tables[0]).Data.Rows[0][0] = DBNull.Value));
            view.tlControls.FocusedNode = Get<Page>(view, "Показатели").tlItem;
            Menu(view, "Лист", "Заполнить пустые ячейки нулями");
            // After the fill the empty cell must read 0.
            Assert.Equal("0", ((Grid)Get<MetaGrid>(view, "СоставнаяТаблица").Tables[0]).Data.Rows[0][0].ToString());

            view.tlControls.FocusedNode = Get<Page>(view, "Титул").tlItem;
            // Clearing applies to the focused page only, and that page stays shown.
            Menu(view, "Лист", "Очистить лист");
            Assert.Equal("", Get<SimpleEdit>(view, "ПолноеНаименованиеОрганизации").Text);
            Assert.Equal("", ((torbetraBaseEdit)EditorOf(view, "ПолноеНаименованиеОрганизации")).Editor.Text);
            Assert.True(view.GetPage(Get<Page>(view, "Титул")).Visible);
            // A non-null TreeList shows the other page's node is still in the tree after the
            // clear.
            Assert.NotNull(Get<Page>(view, "Примечания").tlItem.TreeList());
            // Clearing a page counts as a change, so Save is enabled.
            Assert.True(view.SaveButton.Enabled);
        }

        [Fact]
        public void Job4_OpenASavedReport()
        {
            var view = Start();
            // The file is queued before the menu call, so the open dialog gets this path.
            dialogs.Files.Enqueue(PrintingAnswers.FilledFile());
            Menu(view, "Файл", "Открыть...");

            Assert.Equal("ОтчетПример", view.Report.Name);
            Assert.Equal(new DateTime(2026, 9, 30), Get<SimpleEdit>(view, "ОтчетнаяДата").EditValue);
            Assert.Equal("30.09.2026", ((torbetraBaseEdit)EditorOf(view, "ОтчетнаяДата")).Editor.Text);
            Assert.Equal("Страховая организация", ((torbetraBaseEdit)EditorOf(view, "ВидОтчитывающейсяОрганизации")).Editor.Text);
            // A report just opened has no changes, so Save is disabled.
            Assert.False(view.SaveButton.Enabled);

            // The second file has empty notes, which must load as null rather than as empty
            // strings.
            dialogs.Files.Enqueue(ModelJobsTests.EmptyNotesFile());
            Menu(view, "Файл", "Открыть...");
            Assert.Null(Get<MemoEdit>(view, "Комментарий").EditValue);
            Assert.Null(Get<SimpleRichEdit>(view, "Пояснения").EditValue);
            Assert.Equal("Расходы", Get<Grid>(view, "ТаблицаПоказателей").Data.Rows[1][0].ToString());
        }

        [Fact]
        public void Job5_SaveAsProposesTheStandardNameAndWritesTheReport()
        {
            var view = NewReport();
            view.tlControls.FocusedNode = Get<Page>(view, "Титул").tlItem;
            Type(view, "ОтчетнаяДата", "30.09.2026");
            Type(view, "ОтчетнаяДата", "31.02.2026"); // no such date, a number field takes no letters: neither is kept
            Type(view, "СуммаАктивов", "abc");
            Type(view, "ПолноеНаименованиеОрганизации", "ООО Ромашка");
            string file = PrintingAnswers.Temp(".xtdd");
            dialogs.Files.Enqueue(file);
            dialogs.Answer = DialogResult.Yes; // "Все равно продолжить?"
            Menu(view, "Файл", "Сохранить как...");

            // Proposed holds the name the save dialog offered: the model name, an underscore and
            // the reporting date, which is the first date typed because the invalid second one was
            // not kept.
            Assert.Equal("ОтчетПример_30.09.2026", dialogs.Proposed.Single());
            Assert.Contains("ООО Ромашка", File.ReadAllText(file));
            Assert.False(view.SaveButton.Enabled);

            // Deserializing with a null mediator reads the saved file apart from the window.
            var copy = new XtddSerializer().Deserialize(file, (torbetra.Common.Mediator.EditorMediator)null);
            Assert.Equal(new DateTime(2026, 9, 30), SampleModel.Get<SimpleEdit>(copy, "ОтчетнаяДата").EditValue);
            // The number field stays null because the letters typed into it were not kept.
            Assert.Null(SampleModel.Get<SimpleEdit>(copy, "СуммаАктивов").EditValue);
        }

        [Fact]
        public void Job6_CheckShowsTheErrorAndItsPageThenPassesWhenFilled()
        {
            var view = NewReport();
            // Checking the empty new report gives exactly one message, naming the reporting date,
            // and moves to the page holding that field.
            view.ValidateButton.PerformClick();
            Assert.Contains("Отчетная дата", dialogs.Messages.Single());
            Assert.Same(Get<Page>(view, "Титул"), view.CurrentPage);
            Assert.Same(Get<Page>(view, "Титул").tlItem, view.tlControls.FocusedNode);

            var filled = Start(PrintingAnswers.FilledFile());
            filled.ValidateButton.PerformClick();
            Assert.Equal("Проверка прошла успешно! Ошибок нет!", dialogs.Messages.Last());
            // A passing check leaves the current page on the report itself.
            Assert.Same(filled.Report, filled.CurrentPage);

            // ОГРН of a wrong length (one digit while typing, two, 25), then a right 15-digit ОГРНИП
            filled.ShowPage(Get<Page>(filled, "Титул"));
            foreach (var ogrn in new[] { "5", "11", "1027700132195027700132195", "304500116000202" })
            {
                Type(filled, "ОГРН1", ogrn);
                filled.ValidateButton.PerformClick();
                // The expected message depends on length only: the 15-digit value must pass, every
                // other value must produce the ОГРН message.
                Assert.Contains(ogrn.Length == 15 ? "Ошибок нет" : "ОГРН указан неверно", dialogs.Messages.Last());
            }
        }

        /// <summary>The check protocol written from the window's menu, read back from its PDF</summary>
        private static string Protocol(EditorView view)
        {
            // start is set one second early so a file written within the same second as the menu
            // call still passes the time filter.
            DateTime start = DateTime.Now.AddSeconds(-1);
            Menu(view, "Протокол проверки (PDF)");
            // The newest tmp*.pdf in the temp folder written since start is taken as the protocol;
            // First throws when none was written, failing the test.
            return PrintingAnswers.PdfText(new DirectoryInfo(Path.GetTempPath()).GetFiles("tmp*.pdf").Where(f => f.LastWriteTime >= start)
                .OrderByDescending(f => f.LastWriteTime).First().FullName);
        }

        /// <summary>The numbers of the controls the protocol does not find right</summary>
        private static int[] Failed(string protocol) =>
            Enumerable.Range(1, 13).Where(i => !System.Text.RegularExpressions.Regex.IsMatch(protocol, "Контроль " + i + @"\.\W*Верно\.")).ToArray();

        [Fact]
        public void Job7_CheckProtocolOfANewReportNamesItsWrongControls()
        {
            var view = NewReport();
            view.ShowPage(Get<Page>(view, "Титул"));
            // Each listed text field gets the same placeholder text, so none of them is empty in
            // the first protocol.
            foreach (var name in new[] { "РегНомерСопроводПисьма", "ПолноеНаименованиеОрганизации", "МестонахождениеОрганизации", "АдресСайтаОрганизации",
                "ФИОРуковод", "ДолжностьРуковод", "ФИООтветственногоЛица", "ДолжностьОтветственногоЛица", "КонтактТелОтветстЛица", "АдресЭлПочты",
                "НаименАудитОрг", "НаименованиеСРОАудит", "ФамилияИнициалыАудит", "НомерКвалАтт", "МнениеАудит", "АдресСтраницыСайтаОрг", "ОрганизацияМатеринскоеПредпр" })
                Get<SimpleEdit>(view, name).EditValue = "Заполнено";
            Get<SimpleEdit>(view, "ОГРН1").EditValue = "1027700132195";
            Get<SimpleEdit>(view, "ИНН1").EditValue = "7707083893";
            Get<SimpleEdit>(view, "ОГРН2").EditValue = "1027700132195";
            Get<SimpleEdit>(view, "РегистрНомерЗаписиАудитОрг").EditValue = "12345678901";
            Get<SimpleEdit>(view, "ДатаСопроводительногоПисьма").EditValue = new DateTime(2026, 10, 1);
            Get<SimpleEdit>(view, "ОтчетнаяДата").EditValue = new DateTime(2026, 9, 30);
            Get<SimpleEdit>(view, "ДатаПодписанияОтчетности").EditValue = new DateTime(2026, 10, 5);
            Get<SimpleEdit>(view, "ДатаАудитЗакл").EditValue = new DateTime(2026, 10, 10);
            Get<SimpleEdit>(view, "ДатаПредставленияУчастникам").EditValue = new DateTime(2026, 10, 15);
            var kind = (ComboBoxEdit)((torbetraBaseEdit)EditorOf(view, "ВидОтчитывающейсяОрганизации")).Editor;
            // The kind is chosen by the item's Name rather than its ID, as in Job3.
            kind.EditValue = kind.Properties.Items.Cast<torbetraComboBoxItem>().Single(i => i.Name == "Страховая организация");
            Get<SimpleEdit>(view, "РегНомерСтрахОрг2").EditValue = "3947";
            Get<GridAddedRow>(view, "Таблица_СоставОтчетности").Data.Rows.Add("Отчёт");
            ((GridAddedRow)Get<MetaGrid>(view, "Таблица_ИнфОргГрупп").Tables[1]).Data.Rows.Add("1", "2", "3", "4", "5", "6", "", "кредитная организация");

            string right = Protocol(view);
            Assert.Contains("Протокол проверки контрольных соотношений", right);
            // Passing the protocol as the message shows its full text when a control fails.
            Assert.True(Failed(right).Length == 0, right);

            // These changes must make exactly controls 1, 3, 4 and 6 fail, with rows 7 and 8 named
            // for the ОГРН and ИНН.
            Get<SimpleEdit>(view, "ОГРН1").EditValue = "1027700132194";
            Get<SimpleEdit>(view, "ИНН1").EditValue = "7707083890";
            Get<SimpleEdit>(view, "ФИОРуковод").EditValue = null;
            Get<SimpleEdit>(view, "ДатаПодписанияОтчетности").EditValue = new DateTime(2026, 9, 1);
            Get<SimpleEdit>(view, "ДатаАудитЗакл").EditValue = new DateTime(2026, 9, 2);
            Get<SimpleEdit>(view, "ДатаПредставленияУчастникам").EditValue = new DateTime(2026, 9, 3);

            string wrong = Protocol(view);
            Assert.Equal(new[] { 1, 3, 4, 6 }, Failed(wrong));
            Assert.Contains("В строке 7 неверно указан ОГРН.", wrong);
            Assert.Contains("В строке 8 неверно указан ИНН.", wrong);
        }

        [Fact]
        public void Job26_AnUnreadableFileIsShownInTheErrorForm()
        {
            string file = PrintingAnswers.Temp(".xtdd");
            File.WriteAllText(file, "не отчёт");
            // Text that is not a report makes opening fail; Dialogs records the error form's type
            // in Forms, and no report is left open.
            var view = Start(file);

            Assert.Contains(typeof(torbetra.Utils.ErrorForm), dialogs.Forms);
            Assert.Null(view.Report);
        }

        [Fact]
        public void SaveRefusesAnEmptyReport()
        {
            var view = Start();
            // Both the menu item and the button are tried on a view with no report; exactly one
            // message results and no save dialog is offered.
            Menu(view, "Файл", "Сохранить");
            view.SaveButton.PerformClick();
            Assert.Equal("Невозможно сохранить пустой отчет", dialogs.Messages.Single());
            Assert.Empty(dialogs.Proposed);
        }

        [Fact]
        public void CheckOfTheWholeReportShowsTheFirstErrorsPage()
        {
            var view = Start(PrintingAnswers.FilledFile(r => SampleModel.Get<SimpleEdit>(r, "ПолноеНаименованиеОрганизации").EditValue = null));
            var notes = Get<Page>(view, "Примечания");
            view.tlControls.FocusedNode = notes.tlItem;
            // Checking only the notes page passes although the title page has an empty required
            // field, and the current page stays the same.
            Menu(view, "Проверка", "Проверить текущий лист");
            Assert.Equal("Проверка прошла успешно! Ошибок нет!", dialogs.Messages.Last());
            Assert.Same(notes, view.CurrentPage);

            // Checking the whole report names the first error and moves to its page and tree node.
            Menu(view, "Проверка", "Проверить отчёт");
            Assert.Contains("Полное наименование организации", dialogs.Messages.Last());
            Assert.Same(Get<Page>(view, "Титул"), view.CurrentPage);
            Assert.Same(Get<Page>(view, "Титул").tlItem, view.tlControls.FocusedNode);
        }

        [Fact]
        public void SavedReportIsUnchangedAndSaveThenWritesWithoutAsking()
        {
            string file = PrintingAnswers.FilledFile();
            var view = Start(file);
            view.tlControls.FocusedNode = Get<Page>(view, "Титул").tlItem;
            Type(view, "ПолноеНаименованиеОрганизации", "ООО Ромашка");
            // The first save of the opened file asks for a name and is given the same file back.
            dialogs.Files.Enqueue(file);
            view.SaveButton.PerformClick();
            // After saving, the report is unchanged and Save is disabled again.
            Assert.False(view.Report.ReportChange);
            Assert.False(view.SaveButton.Enabled);

            Type(view, "ПолноеНаименованиеОрганизации", "ООО Лютик");
            Assert.True(view.SaveButton.Enabled);
            view.SaveButton.PerformClick();

            // Proposed still holds one entry, so the second save wrote to the known file without
            // asking.
            Assert.Single(dialogs.Proposed);
            Assert.False(view.SaveButton.Enabled);
            Assert.Contains("ООО Лютик", File.ReadAllText(file));
        }
    }

    /// <summary>
    /// Reads the node's non-public TreeList property through reflection, since the test needs to
    /// know whether the node is still attached to a tree.
    /// </summary>
    internal static class TreeNodeExtensions
    {
        /// <summary>The tree the node is shown in (null: taken out of the tree)</summary>
        public static object TreeList(this DevExpress.XtraTreeList.Nodes.TreeListNode node) =>
            node.GetType().GetProperty("TreeList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(node);
    }

    /// <summary>
    /// Answers the modal dialogs the program opens: message boxes (their text kept in Messages, answered
    /// with Answer), file dialogs (the proposed name kept, answered with the next of Files or cancelled),
    /// the model choice (the sample model), other forms closed (their types kept in Forms).
    /// </summary>
    internal sealed class Dialogs : ModalAnswers
    {
        /// <summary>
        /// A click is deferred with BeginInvoke, so the form stays open after Respond returns; this
        /// set makes each form answered only once.
        /// </summary>
        private readonly HashSet<Form> answered = new HashSet<Form>();
        public readonly List<string> Proposed = new List<string>();
        public readonly List<Type> Forms = new List<Type>();
        /// <summary>
        /// Answer's name, such as OK or Yes, selects the message box button to press.
        /// </summary>
        public DialogResult Answer = DialogResult.OK;

        /// <summary>Clicks after the tick, so that a dialog the click opens is answered too</summary>
        private static void Click(Form form, Button button) => form.BeginInvoke((Action)button.PerformClick);

        protected override void Respond(Form form, string kind)
        {
            if (!All(form).OfType<Button>().Any() || answered.Contains(form)) return; // not laid out yet, or answered
            answered.Add(form);
            if (kind == "MessageBoxForm")
            {
                // The button whose name matches Answer is clicked, so setting Answer to Yes
                // accepts a confirmation.
                Click(form, Message(form, Answer.ToString()));
            }
            else if (kind == "DialogForm")
            {
                var name = FileName(form);
                Proposed.Add(name.Text);
                // With no file queued the dialog is cancelled, while its proposed name is still
                // recorded.
                if (Files.Count == 0) { Click(form, ButtonOf(form, "Cancel")); return; }
                name.Text = Files.Dequeue();
                // Save and Open are both tried, so one branch serves both the save and the open
                // dialogs.
                Click(form, ButtonOf(form, "Save", "Open"));
            }
            else if (form is SelectModelFormDialog)
            {
                var list = All(form).OfType<ListBox>().Single();
                // The sample model is chosen by the start of its listed text.
                list.SelectedItem = list.Items.Cast<object>().First(i => i.ToString().StartsWith("Пример отчёта"));
                // Setting DialogResult closes the modal model choice with OK.
                form.DialogResult = DialogResult.OK;
            }
            else
            {
                // Every other form is recorded by its type and closed, so tests such as Job26 can
                // check which form appeared.
                Forms.Add(form.GetType());
                form.Close();
            }
        }
    }
}
