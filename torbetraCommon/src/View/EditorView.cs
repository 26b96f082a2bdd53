/*
 * Главное окно редактора отчёта: меню и панель кнопок, дерево страниц отчёта (tlControls), панель
 * прикреплённых файлов и панели страниц (splitterControl), строка состояния. Команды меню и кнопок
 * передаются посреднику (EditorMediator) событиями IEditorWindow; работа с текущей страницей -
 * модели формы (EditorModel).
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using torbetra.Common.ControlModel;
using Page = torbetra.Common.ControlModel.Page;

namespace torbetra.Common.View
{
    /// <summary>
    /// Sheet commands pass editorModel as the sender of their events, while the other commands pass
    /// the window. Handlers get the page model from the sender for sheet commands.
    /// </summary>
    public class EditorView : Form, IEditorWindow, ITreeListWindow
    {
        /// <summary>
        /// The suffix is matched as an exact string: SetTitleNetworkError appends it once, and
        /// SetTitle removes it with Replace.
        /// </summary>
        private const string NetworkErrorSuffix = " (нет связи с сервером обновлений моделей)";

        /// <summary>
        /// editorModel is created with this window and holds the current page and its pageManager.
        /// Most page operations here delegate to it.
        /// </summary>
        private readonly EditorModel editorModel;
        private readonly TreeList treeList = new TreeList { Dock = DockStyle.Fill };
        private readonly SplitContainerControl splitter = new SplitContainerControl { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        /// <summary>
        /// This is the attached-files panel. It lives in splitter Panel1 and starts hidden.
        /// </summary>
        private readonly Panel panelFile = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(0xeb, 0xec, 0xef) };
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        /// <summary>
        /// Backing field for Report. The setter moves the Report_Change subscription from the old
        /// report to the new one.
        /// </summary>
        private Report report;

        #region События IEditorWindow

        public event EventHandler AboutProgram;
        public event EventHandler AddPowerOfAttorney;
        public event EventHandler AddSign;
        public event EventHandler AttachFile;
        public event EventHandler ConvertPacket;
        public event EventHandler CreateNew;
        public event EventHandler DocumentsSubmitterOpen;
        public event EventHandler Encode;
        public event EventHandler ExportToExcel;
        public event EventHandler ExportToPdf;
        public event EventHandler ExportToRtf;
        public event EventHandler ExportXtddExcel;
        public event EventHandler Help;
        public event EventHandler LoadFile;
        public event EventHandler LoadSection;
        public event EventHandler LoadTableOTKAZ;
        public event EventHandler LoadTablesCSV;
        public event EventHandler MakeArchive;
        public event EventHandler NetworkSettings;
        public event EventHandler OpenModels;
        public event EventHandler OrganizationData;
        public event EventHandler PrintPacket;
        public event EventHandler Save;
        public event EventHandler SaveAs;
        public event EventHandler SaveCheckProtocol;
        public event EventHandler SavePacketAs;
        public event EventHandler SaveSection;
        public event EventHandler SaveTablesCSV;
        public event EventHandler SendPacket;
        public event EventHandler ShowPersonalPolitics;
        public event EventHandler TreeListChanged;
        public event EventHandler<PageViewInfoCollectionChangeEventArgs> PageVisibleChanged;
        /// <summary>
        /// The new modifier hides Control.Validating. Only code that subscribes through this type
        /// gets ValidateReport's ValidatingEventArgs; subscribing through a Control reference gets
        /// the WinForms event instead.
        /// </summary>
        public new event ValidatingEventHandler Validating;

        #endregion

        public EditorView()
        {
            // DefaultTitle keeps the no-report caption, which stays apart from Title after the
            // title changes.
            DefaultTitle = "Анкета";
            Text = DefaultTitle;
            Size = new Size(1200, 800);
            StartPosition = FormStartPosition.CenterScreen;

            editorModel = new EditorModel(this);

            // The toolbar buttons are stored in properties so other code can enable or disable
            // them. The menu has its own items that raise the same events.
            SaveButton = Button("Сохранить", (s, e) => Raise(Save, this));
            ValidateButton = Button("Проверить", (s, e) => ValidateReport(null));
            AttachFileButton = Button("Прикрепить файл", (s, e) => Raise(AttachFile, this));
            EncodeButton = Button("Зашифровать", (s, e) => Raise(Encode, this));
            SaveSectionButton = Button("Сохранить раздел", (s, e) => Raise(SaveSection, editorModel));
            LoadSectionButton = Button("Загрузить раздел", (s, e) => Raise(LoadSection, editorModel));
            LoadTablesCSVButton = Button("Загрузить таблицы (CSV)", (s, e) => Raise(LoadTablesCSV, editorModel));
            LoadTableOTKAZButton = Button("Уведомление 550-П", (s, e) => Raise(LoadTableOTKAZ, editorModel));
            SaveCheckProtocolButton = Button("Протокол проверки", (s, e) => Raise(SaveCheckProtocol, this));
            // Only the toolbar Save starts disabled. The Сохранить menu item stays enabled and
            // still raises Save.
            SaveButton.Enabled = false;

            // The Create and Open toolbar buttons are not stored, because nothing needs to toggle
            // them.
            var bar = new ToolStrip();
            bar.Items.Add(Button("Создать", (s, e) => Raise(CreateNew, this)));
            bar.Items.Add(Button("Открыть", (s, e) => Raise(LoadFile, this)));
            bar.Items.AddRange(new ToolStripItem[] { SaveButton, ValidateButton, SaveCheckProtocolButton, AttachFileButton, new ToolStripSeparator(),
                SaveSectionButton, LoadSectionButton, LoadTablesCSVButton, LoadTableOTKAZButton, EncodeButton });

            // Null entries in a Menu call become separators.
            var menu = new MenuStrip();
            menu.Items.Add(Menu("Файл",
                Item("Создать", (s, e) => Raise(CreateNew, this)),
                Item("Открыть...", (s, e) => Raise(LoadFile, this)),
                Item("Сохранить", (s, e) => Raise(Save, this)),
                Item("Сохранить как...", (s, e) => Raise(SaveAs, this)),
                null,
                Item("Прикрепить файл...", (s, e) => Raise(AttachFile, this)),
                null,
                Item("Экспорт в PDF...", (s, e) => Raise(ExportToPdf, this)),
                Item("Экспорт в RTF...", (s, e) => Raise(ExportToRtf, this)),
                Item("Экспорт в Excel...", (s, e) => Raise(ExportToExcel, this)),
                Item("Экспорт XTDD в Excel...", (s, e) => Raise(ExportXtddExcel, this)),
                Item("Печать...", (s, e) => Raise(PrintPacket, this)),
                null,
                Item("Выход", (s, e) => Close())));
            // Sheet commands pass editorModel as the sender. Clearing the sheet and filling zeros
            // run locally, not through events.
            menu.Items.Add(Menu("Лист",
                Item("Сохранить раздел...", (s, e) => Raise(SaveSection, editorModel)),
                Item("Загрузить раздел...", (s, e) => Raise(LoadSection, editorModel)),
                Item("Выгрузить таблицы в CSV...", (s, e) => Raise(SaveTablesCSV, editorModel)),
                Item("Загрузить таблицы из CSV...", (s, e) => Raise(LoadTablesCSV, editorModel)),
                Item("Уведомление по 550-П из XML...", (s, e) => Raise(LoadTableOTKAZ, editorModel)),
                null,
                Item("Очистить лист", (s, e) => ClearCurrentPage()),
                Item("Заполнить пустые ячейки нулями", (s, e) => ZeroFill())));
            // Passing null checks the whole report; passing CurrentPage checks only the shown
            // page.
            menu.Items.Add(Menu("Проверка",
                Item("Проверить отчёт", (s, e) => ValidateReport(null)),
                Item("Проверить текущий лист", (s, e) => ValidateReport(CurrentPage)),
                Item("Протокол проверки (PDF)", (s, e) => Raise(SaveCheckProtocol, this))));
            menu.Items.Add(Menu("Пакет",
                Item("Сформировать пакет...", (s, e) => Raise(SavePacketAs, this)),
                Item("Сформировать архив из нескольких отчётов...", (s, e) => Raise(MakeArchive, this)),
                Item("Добавить доверенность (МЧД)...", (s, e) => Raise(AddPowerOfAttorney, this)),
                Item("Добавить подпись...", (s, e) => Raise(AddSign, this)),
                Item("Зашифровать...", (s, e) => Raise(Encode, this)),
                Item("Отправить пакет...", (s, e) => Raise(SendPacket, this)),
                Item("Менеджер отправки", (s, e) => Raise(DocumentsSubmitterOpen, this)),
                Item("Конвертировать пакет...", (s, e) => Raise(ConvertPacket, this))));
            menu.Items.Add(Menu("Сервис",
                Item("Обновить модели", (s, e) => Raise(OpenModels, this)),
                Item("Настройки сети...", (s, e) => Raise(NetworkSettings, this)),
                Item("Данные организации...", (s, e) => Raise(OrganizationData, this))));
            menu.Items.Add(Menu("Справка",
                Item("Справка", (s, e) => Raise(Help, this)),
                Item("Политика обработки ПД", (s, e) => Raise(ShowPersonalPolitics, this)),
                Item("О программе", (s, e) => Raise(AboutProgram, this))));

            // Panel1 is fixed at 1 pixel and panelFile is hidden, so the pages take the whole area
            // until the files panel is shown.
            splitter.Panel1.Controls.Add(panelFile);
            splitter.SplitterPosition = 1;
            splitter.FixedPanel = SplitFixedPanel.Panel1;
            panelFile.Visible = false;

            // The main split has the tree on the left with a fixed width, and the pages splitter
            // on the right.
            var main = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            main.Panel1.Controls.Add(treeList);
            main.Panel2.Controls.Add(splitter);
            // SplitterDistance is set on Load. By then the container has its docked width; at its
            // default size, 300 would be out of range.
            Load += (s, e) => main.SplitterDistance = 300;

            var status = new StatusStrip();
            status.Items.Add(statusLabel);

            // The main area is added first and the bars after it. Docking runs from the last
            // control, so the status strip takes the bottom, the menu takes the top above the
            // toolbar, and the main area fills the rest.
            Controls.Add(main);
            Controls.Add(bar);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;

            // Focusing a node shows its page only if its Tag is a Page other than the current one.
            // ShowPage below sets FocusedNode, which fires this handler again, and that check
            // stops a second show.
            treeList.FocusedNodeChanged += (s, e) =>
            {
                var page = e.Node == null ? null : e.Node.Tag as Page;
                if (page != null && page != editorModel.CurrentPage) editorModel.ShowPage(page);
            };
        }

        #region Кнопки и пункты меню

        /// <summary>
        /// Builds a text-only BarButtonItem with the click handler attached to ItemClick.
        /// </summary>
        private static BarButtonItem Button(string caption, ItemClickEventHandler click)
        {
            var button = new BarButtonItem { Caption = caption, DisplayStyle = ToolStripItemDisplayStyle.Text };
            button.ItemClick += click;
            return button;
        }

        private static ToolStripMenuItem Item(string caption, EventHandler click)
        {
            return new ToolStripMenuItem(caption, null, click);
        }

        /// <summary>
        /// A null item becomes a ToolStripSeparator, so menus can list separators inline.
        /// </summary>
        private static ToolStripMenuItem Menu(string caption, params ToolStripMenuItem[] items)
        {
            var menu = new ToolStripMenuItem(caption);
            foreach (var item in items)
                menu.DropDownItems.Add(item == null ? (ToolStripItem)new ToolStripSeparator() : item);
            return menu;
        }

        /// <summary>
        /// An event with no subscriber is silently ignored.
        /// </summary>
        private static void Raise(EventHandler handler, object sender)
        {
            if (handler != null) handler(sender, EventArgs.Empty);
        }

        #endregion

        public BarButtonItem AttachFileButton { get; }
        public BarButtonItem EncodeButton { get; }
        public BarButtonItem LoadSectionButton { get; }
        public BarButtonItem LoadTableOTKAZButton { get; }
        public BarButtonItem LoadTablesCSVButton { get; }
        public BarButtonItem SaveButton { get; }
        public BarButtonItem SaveCheckProtocolButton { get; }
        public BarButtonItem SaveSectionButton { get; }
        public BarButtonItem ValidateButton { get; }

        /// <summary>
        /// tlControls, splitterControl and PanelFile expose the tree, the page splitter and the
        /// files panel to code outside the form.
        /// </summary>
        public TreeList tlControls
        {
            get { return treeList; }
        }

        public SplitContainerControl splitterControl
        {
            get { return splitter; }
        }

        public System.Windows.Forms.Control PanelFile
        {
            get { return panelFile; }
        }

        public Page CurrentPage
        {
            get { return editorModel.CurrentPage; }
        }

        /// <summary>Отчёт окна; его изменение обновляет оформление дерева</summary>
        public Report Report
        {
            get { return report; }
            set
            {
                // Unsubscribing before replacing stops the old report from calling this window.
                // Assigning the same report twice still leaves one subscription. editorModel gets
                // the same report.
                if (report != null) report.Report_Change -= Report_Change;
                report = value;
                editorModel.Report = value;
                if (report != null) report.Report_Change += Report_Change;
            }
        }

        private void Report_Change(object sender, EventArgs e)
        {
            // A report change raises TreeListChanged only while a page node is focused. With no
            // focus or a non-page node it is ignored.
            if (tlControls.FocusedNode != null && tlControls.FocusedNode.Tag is Page) Raise(TreeListChanged, this);
        }

        /// <summary>Заголовок окна без отчёта</summary>
        public string DefaultTitle { get; private set; }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public void SetTitle()
        {
            // SetTitle only removes the network suffix. For example, "Анкета (нет связи с сервером
            // обновлений моделей)" becomes "Анкета".
            Title = Title.Replace(NetworkErrorSuffix, "");
        }

        public void SetTitleNetworkError()
        {
            // The EndsWith check keeps repeated network errors from appending the suffix more than
            // once.
            if (!Title.EndsWith(NetworkErrorSuffix)) Title += NetworkErrorSuffix;
        }

        public void SetStatus(string text, int statusId)
        {
            statusLabel.Text = text;
            // statusId 0 shows normal text; any other value shows it in red.
            statusLabel.ForeColor = statusId == 0 ? SystemColors.ControlText : Color.Red;
        }

        /// <summary>
        /// The model is reinitialised and then left with no current page.
        /// </summary>
        public void ReInit()
        {
            editorModel.ReInit();
            editorModel.CurrentPage = null;
        }

        /// <summary>
        /// Создаёт панели страниц, которые загружаются сразу (показанные и обязательные), и
        /// показывает первую страницу
        /// </summary>
        public void ShowFirstPage()
        {
            // Every page for which IsLoadPage is true gets its panel generated up front, before
            // the first page is shown. Without a report, only editorModel.ShowFirstPage runs.
            if (report != null)
                foreach (var page in ReportUtils.GetAllPages(report).OfType<Page>())
                    if (editorModel.IsLoadPage(page)) editorModel.pageManager.GeneratePage(page);
            editorModel.ShowFirstPage();
            // The tree focus follows the first page only if it has a tree node.
            if (editorModel.CurrentPage != null && editorModel.CurrentPage.tlItem != null)
                tlControls.FocusedNode = editorModel.CurrentPage.tlItem;
        }

        public void DisposeCurrentPage()
        {
            // Only the current page's panel is disposed. CurrentPage is reset to null in every
            // case.
            if (editorModel.CurrentPage != null)
                editorModel.pageManager.DisposePage(editorModel.CurrentPage);
            editorModel.CurrentPage = null;
        }

        public ScrollableControl GetPage(Page page)
        {
            return editorModel.GetPage(page);
        }

        /// <summary>Показывает страницу и выделяет её в дереве</summary>
        public void ShowPage(Page page)
        {
            editorModel.ShowPage(page);
            // The tree node is focused only if it exists and is visible. The focus handler sees
            // the same page as current and does not show it again.
            if (page.tlItem != null && page.tlItem.Visible) tlControls.FocusedNode = page.tlItem;
        }

        /// <summary>
        /// The method is internal, so only this assembly can raise PageVisibleChanged on the
        /// window.
        /// </summary>
        internal void RaisePageVisibleChanged(PageViewInfoCollectionChangeEventArgs e)
        {
            if (PageVisibleChanged != null) PageVisibleChanged(this, e);
        }

        /// <summary>
        /// Проверка отчёта (page = null) или страницы; страница, которую проверка указала, показывается
        /// </summary>
        private void ValidateReport(Page page)
        {
            // e.Page enters as the page to check, or null for the whole report. Handlers may set
            // it to a page to show, for example the one with an error. Checking the current page
            // with e.Page left unchanged shows that page again.
            var e = new ValidatingEventArgs { Page = page };
            if (Validating != null) Validating(this, e);
            if (e.Page != null) ShowPage(e.Page);
        }

        /// <summary>Очистка текущей страницы: значения сброшены, страница создаётся заново</summary>
        private void ClearCurrentPage()
        {
            // The page is captured before clearing and shown again afterwards, so its panel is
            // rebuilt with the cleared values. Marking ReportChange then records the report as
            // modified.
            var page = editorModel.CurrentPage;
            if (page == null) return;
            editorModel.ClearCurrentPage();
            ShowPage(page);
            if (report != null) report.ReportChange = true;
        }

        /// <summary>Заполнение пустых числовых ячеек таблиц текущей страницы нулями</summary>
        private void ZeroFill()
        {
            // With no current page nothing happens. Otherwise empty cells are zero-filled and the
            // report is marked modified.
            if (editorModel.CurrentPage == null) return;
            editorModel.ZeroFill();
            if (report != null) report.ReportChange = true;
        }
    }
}
