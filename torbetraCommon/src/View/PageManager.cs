/*
 * Страницы отчёта в окне редактора. Панель страницы - прокручиваемая панель с редактором на каждый
 * элемент страницы; панели лежат в правой части окна (splitterControl.Panel2) под именем страницы,
 * поэтому все менеджеры одного окна видят одни и те же панели. Редактор связан со значением
 * элемента модели в обе стороны и с его проверкой (SimpleEditorValidation и др.); правка
 * отмечает отчёт изменённым (Report.ReportChange).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using torbetra.Common.Control;
using torbetra.Common.ControlModel;
using torbetra.Common.Validator;
using ComboBox = torbetra.Common.ControlModel.ComboBox;
using MemoEdit = torbetra.Common.ControlModel.MemoEdit;
using Page = torbetra.Common.ControlModel.Page;

namespace torbetra.Common.View
{
    /// <summary>
    /// The Tag of each page panel holds a List&lt;Action&gt; of unsubscribe calls. That tag is how
    /// ShowPage and ReInit tell page panels apart from other children of Host, and DisposePanel
    /// runs the list before the panel is destroyed, so model objects stop calling into disposed
    /// editors.
    /// </summary>
    public class PageManager
    {
        /// <summary>
        /// A caption label is exactly 380 wide and an editor is 380 wide. Full-width labels (page
        /// title, SimpleLabel, fallback grid label) may grow to 380 + 380 = 760 and wrap beyond
        /// that.
        /// </summary>
        private const int CaptionWidth = 380;
        private const int EditorWidth = 380;

        private readonly IEditorWindow window;
        /// <summary>
        /// True only while GeneratePage is building editors; MarkChanged ignores edits during that
        /// time, so building a page does not flag the report as changed.
        /// </summary>
        private bool generating;

        public event OnStatusPageManagerDelegate OnStatus;

        public PageManager(IEditorWindow window)
        {
            this.window = window;
        }

        /// <summary>Часть окна, в которой лежат панели страниц</summary>
        private System.Windows.Forms.Control Host
        {
            // Read on every call rather than cached, so panels added or removed by any manager of
            // the same window are seen.
            get { return window.splitterControl.Panel2; }
        }

        private void On_Status(string status)
        {
            if (OnStatus != null) OnStatus(this, status);
        }

        public ScrollableControl GetPanel(string name)
        {
            // Returns the first child with that Name, or null if there is none or if it is not a
            // ScrollableControl.
            return Host.Controls.Cast<System.Windows.Forms.Control>().FirstOrDefault(c => c.Name == name) as ScrollableControl;
        }

        /// <summary>
        /// Создаёт панель страницы (если её ещё нет); скрытая до того страница становится показанной
        /// и её вложенные страницы появляются в дереве
        /// </summary>
        public void GeneratePage(Page page)
        {
            // The early return makes the call idempotent: ShowPage and RefreshPage call it without
            // first checking whether a panel exists.
            if (page == null || GetPanel(page.Name) != null) return;

            // Created hidden; only ShowPage makes a panel visible.
            var panel = new Panel { Name = page.Name, Dock = DockStyle.Fill, AutoScroll = true, Visible = false, BackColor = Color.White };
            var unsubscribe = new List<Action>();
            panel.Tag = unsubscribe;
            Host.Controls.Add(panel);

            var flow = NewFlow();
            flow.Padding = new Padding(10);
            panel.Controls.Add(flow);
            flow.Controls.Add(new Label { Text = page.Caption, AutoSize = true, MaximumSize = new Size(CaptionWidth + EditorWidth, 0), Font = new Font(panel.Font, FontStyle.Bold), Margin = new Padding(3, 3, 3, 10) });

            // The flag is reset in finally so that an exception while building an editor cannot
            // leave later edits permanently unmarked.
            generating = true;
            try
            {
                AddEditors(flow, page.Children, unsubscribe);
            }
            finally
            {
                generating = false;
            }

            // Add is raised only once, when the page goes from hidden to shown. RefreshPage
            // regenerates with IsShownPanel already true, so it raises nothing.
            if (!page.IsShownPanel)
            {
                page.IsShownPanel = true;
                RaisePageVisibleChanged(page, panel, ChangeType.Add);
            }
            On_Status("Создание страницы: " + page.Caption);
        }

        /// <summary>
        /// Показывает страницу; create - создать панель заново
        /// </summary>
        public void ShowPage(Page page, bool create)
        {
            if (page == null) return;
            // With create set, the old panel and its validation entries are dropped, so
            // GeneratePage below builds a fresh panel instead of returning early.
            if (create) DisposePanel(page);
            GeneratePage(page);
            var panel = GetPanel(page.Name);
            // Only page panels, recognised by their List<Action> tag, are hidden; other controls
            // in Host keep their visibility.
            foreach (System.Windows.Forms.Control c in Host.Controls)
                if (c != panel && c.Tag is List<Action>) c.Visible = false;
            panel.Visible = true;
            panel.BringToFront();
            On_Status(page.Caption);
        }

        /// <summary>
        /// Пересоздаёт панель страницы по значениям модели
        /// </summary>
        public void RefreshPage(Page page)
        {
            var panel = GetPanel(page.Name);
            if (panel == null) return;
            // The regenerated panel starts hidden, so the old visibility is remembered and
            // restored through ShowPage(page, false), where GeneratePage is then a no-op.
            bool shown = panel.Visible;
            DisposePanel(page);
            GeneratePage(page);
            if (shown) ShowPage(page, false);
        }

        /// <summary>
        /// Убирает панель страницы; у скрытой страницы (IsShownPanel = false) из дерева убираются и
        /// вложенные страницы
        /// </summary>
        public void DisposePage(Page page)
        {
            if (page == null) return;
            // The panel is fetched before disposal so the Remove event can carry it; it is null if
            // the page had no panel.
            var panel = GetPanel(page.Name);
            DisposePanel(page);
            // This method does not change IsShownPanel itself; the caller must clear it first to
            // get the Remove event.
            if (!page.IsShownPanel)
                RaisePageVisibleChanged(page, panel, ChangeType.Remove);
        }

        /// <summary>
        /// Убирает панели всех страниц
        /// </summary>
        public void ReInit()
        {
            // ToList copies the children first because DisposePanel removes them from
            // Host.Controls during the loop. Unlike DisposePanel(Page), this path does not call
            // ValidationCollection.RemovePage.
            foreach (var panel in Host.Controls.Cast<System.Windows.Forms.Control>().Where(c => c.Tag is List<Action>).ToList())
                DisposePanel(panel);
        }

        private void DisposePanel(Page page)
        {
            var panel = GetPanel(page.Name);
            if (panel == null) return;
            DisposePanel(panel);
            ValidationCollection.RemovePage(page);
        }

        private void DisposePanel(System.Windows.Forms.Control panel)
        {
            // Unsubscribes run before removal and disposal. Tag is cast directly, so only panels
            // created by GeneratePage may be passed here.
            foreach (var action in (List<Action>)panel.Tag) action();
            Host.Controls.Remove(panel);
            panel.Dispose();
        }

        private void RaisePageVisibleChanged(Page page, ScrollableControl panel, ChangeType type)
        {
            // The event is raised only when the window is an EditorView; other IEditorWindow
            // implementations receive nothing.
            var view = window as EditorView;
            if (view != null)
                view.RaisePageVisibleChanged(new PageViewInfoCollectionChangeEventArgs { page = new PageViewInfo { page = page, panel = panel }, type = type });
        }

        private static FlowLayoutPanel NewFlow()
        {
            return new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top };
        }

        /// <summary>
        /// Редакторы элементов страницы (вложенные страницы показываются своими панелями)
        /// </summary>
        private void AddEditors(FlowLayoutPanel flow, List<BaseControl> controls, List<Action> unsubscribe)
        {
            foreach (var control in controls)
            {
                // Nested pages are shown through their own panels, so they get no editor here;
                // Link and DictionaryList entries get no editor either.
                if (control is Page || control is Link || control is DictionaryList) continue;

                // A MetaConrol gets a nested flow, stored in meta.Panel, that holds its children's
                // editors and shares the same unsubscribe list. The group's visibility follows
                // meta.Visible, and so do the tree items of its child pages.
                if (control is MetaConrol)
                {
                    var meta = control as MetaConrol;
                    var metaFlow = NewFlow();
                    metaFlow.Dock = DockStyle.None;
                    metaFlow.Margin = new Padding(0);
                    meta.Panel = metaFlow;
                    flow.Controls.Add(metaFlow);
                    AddEditors(metaFlow, meta.Children, unsubscribe);
                    Action follow = () =>
                    {
                        metaFlow.Visible = meta.Visible;
                        foreach (var page in meta.Children.OfType<Page>().Where(p => p.tlItem != null)) page.tlItem.Visible = meta.Visible;
                    };
                    // Called once straight away so the initial Visible state is applied before any
                    // change notification arrives.
                    follow();
                    PropertyChangedEventHandler visibleChanged = (s, e) =>
                    {
                        if (e.PropertyName == "Visible") follow();
                    };
                    meta.PropertyChanged += visibleChanged;
                    unsubscribe.Add(() => meta.PropertyChanged -= visibleChanged);
                    continue;
                }

                if (control is SimpleLabel)
                {
                    flow.Controls.Add(new Label { Text = control.Caption, AutoSize = true, MaximumSize = new Size(CaptionWidth + EditorWidth, 0), Margin = new Padding(3, 6, 3, 6) });
                    continue;
                }

                if (control is BaseGrid)
                {
                    flow.Controls.Add(CreateTableEditor(control as BaseGrid));
                    continue;
                }

                // One row per field: a fixed-width caption on the left, with " *" appended when
                // IsMandatoryToFill, and the editor to its right.
                var row = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, WrapContents = false, AutoSize = true, Margin = new Padding(0) };
                row.Controls.Add(new Label { Text = control.Caption + (control.IsMandatoryToFill ? " *" : ""), AutoSize = true, MaximumSize = new Size(CaptionWidth, 0), MinimumSize = new Size(CaptionWidth, 0), Margin = new Padding(3, 6, 3, 3) });
                flow.Controls.Add(row);

                // Null when the window is not a ContainerControl; it is passed to the validators
                // as it is.
                var container = window as ContainerControl;
                if (control is SimpleEdit)
                {
                    var se = control as SimpleEdit;
                    var editor = new torbetraBaseEdit(CreateSimpleEditor(se)) { Name = se.Name, Size = new Size(EditorWidth, 22) };
                    // The initial value is set before JoinEditor subscribes, so loading it runs no
                    // EditValueChanged handler of this class.
                    editor.Editor.EditValue = se.EditValue;
                    row.Controls.Add(editor);
                    SimpleEditorValidation.AddValidation(se, editor, container);
                    JoinEditor(se, editor.Editor, unsubscribe);
                }
                else if (control is ComboBox)
                {
                    var cb = control as ComboBox;
                    var combo = new ComboBoxEdit();
                    // Items are copied once; later changes to cb.Items do not reach an existing
                    // combo until the page is regenerated.
                    combo.Properties.Items.AddRange(cb.Items.ToArray<object>());
                    var editor = new torbetraBaseEdit(combo) { Name = cb.Name, Size = new Size(EditorWidth, 22) };
                    combo.EditValue = cb.EditValue;
                    row.Controls.Add(editor);
                    ComboEditorValidation.AddValidation(cb, editor, container);
                    JoinEditor(cb, combo, unsubscribe);
                }
                else if (control is MemoEdit)
                {
                    var me = control as MemoEdit;
                    var editor = new torbetraBaseEdit(new DevExpress.XtraEditors.MemoEdit()) { Name = me.Name, Size = new Size(EditorWidth, 70) };
                    editor.Editor.EditValue = me.EditValue;
                    row.Controls.Add(editor);
                    MemoEditorValidation.AddValidation(me, editor, container);
                    JoinEditor(me, editor.Editor, unsubscribe);
                }
                else if (control is SimpleRichEdit)
                {
                    var re = control as SimpleRichEdit;
                    var editor = new torbetraRichEdit { Name = re.Name, Size = new Size(EditorWidth, 120) };
                    // A null model value is shown as an empty string; JoinRichEditor compares the
                    // text the same way.
                    editor.Editor.Text = re.EditValue == null ? "" : re.EditValue.ToString();
                    row.Controls.Add(editor);
                    RichEditorValidation.AddValidation(re, editor, container);
                    JoinRichEditor(re, editor, unsubscribe);
                }
            }
        }

        /// <summary>
        /// Редактор таблицы (Grid, GridAddedRow, GridAddedPage, MetaGrid)
        /// </summary>
        private System.Windows.Forms.Control CreateTableEditor(BaseGrid table)
        {
            if (table is Grid) return new torbetraGrid(table as Grid);
            if (table is GridAddedRow) return new torbetraGridAddedRow(table as GridAddedRow);
            if (table is GridAddedPage) return new torbetraGridAddedPage(table as GridAddedPage);
            if (table is MetaGrid) return new torbetraMetaGrid(table as MetaGrid);
            // Any other BaseGrid type gets only its caption, in italics, and no editor.
            return new Label { Text = table.Caption, AutoSize = true, MaximumSize = new Size(CaptionWidth + EditorWidth, 0), Margin = new Padding(3, 6, 3, 6), Font = new Font(SystemFonts.DefaultFont, FontStyle.Italic) };
        }

        /// <summary>
        /// Редактор поля по типу данных
        /// </summary>
        private static BaseEdit CreateSimpleEditor(SimpleEdit se)
        {
            // Integer gets a SpinEdit with IsFloatValue off, Double gets the default SpinEdit, and
            // any data type not listed gets a TextEdit.
            switch (se.DataType)
            {
                case SimpleDataType.Integer:
                    var integer = new SpinEdit();
                    integer.Properties.IsFloatValue = false;
                    return integer;
                case SimpleDataType.Double:
                    return new SpinEdit();
                case SimpleDataType.DateTime:
                    return new DateEdit();
                case SimpleDataType.Bool:
                    return new CheckEdit();
                default:
                    return new TextEdit();
            }
        }

        /// <summary>
        /// Значение редактора - в элемент модели и обратно; правка отмечает отчёт изменённым
        /// </summary>
        private void JoinEditor(BaseControl control, BaseEdit editor, List<Action> unsubscribe)
        {
            // The model is written only when the values differ, so an update coming from
            // modelChanged does not write the same value back. MarkChanged still runs on every
            // editor change.
            editor.EditValueChanged += (s, e) =>
            {
                if (!Equals(control.EditValue, editor.EditValue)) control.EditValue = editor.EditValue;
                MarkChanged(control);
            };
            PropertyChangedEventHandler modelChanged = (s, e) =>
            {
                // Reacts only to "EditValue" notifications, and only when the values differ and
                // the editor still exists.
                if (e.PropertyName == "EditValue" && !Equals(control.EditValue, editor.EditValue) && !editor.IsDisposed)
                    editor.EditValue = control.EditValue;
            };
            control.PropertyChanged += modelChanged;
            unsubscribe.Add(() => control.PropertyChanged -= modelChanged);
        }

        private void JoinRichEditor(SimpleRichEdit control, torbetraRichEdit editor, List<Action> unsubscribe)
        {
            editor.Editor.TextChanged += (s, e) =>
            {
                string text = editor.Editor.Text;
                // A null model value counts as "", so clearing a field whose model value is null
                // does not write a new value, although MarkChanged still runs.
                if (!Equals(control.EditValue == null ? "" : control.EditValue.ToString(), text)) control.EditValue = text;
                MarkChanged(control);
            };
            PropertyChangedEventHandler modelChanged = (s, e) =>
            {
                string value = control.EditValue == null ? "" : control.EditValue.ToString();
                if (e.PropertyName == "EditValue" && editor.Editor.Text != value && !editor.IsDisposed)
                    editor.Editor.Text = value;
            };
            control.PropertyChanged += modelChanged;
            unsubscribe.Add(() => control.PropertyChanged -= modelChanged);
        }

        private void MarkChanged(BaseControl control)
        {
            // Does nothing while generating is set, so values loaded during GeneratePage are not
            // taken as edits.
            if (!generating) TableHelper.MarkChanged(control);
        }
    }
}
