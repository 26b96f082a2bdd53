/*
 * Окно редактора отчёта (EditorView) для посредника (EditorMediator) и модели формы (EditorModel):
 * события меню и панели, кнопки, которые включает посредник, панели страниц и файлов.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using torbetra.Common.ControlModel;

namespace torbetra.Common.View
{
    /// <summary>
    /// Raised by PageManager.OnStatus; Status is either "Создание страницы: " followed by the page
    /// caption, after a panel is built, or just the caption, after a page is shown.
    /// </summary>
    public delegate void OnStatusPageManagerDelegate(object sender, string Status);

    public delegate void ValidatingEventHandler(object sender, ValidatingEventArgs e);

    /// <summary>
    /// Окно с деревом элементов отчёта
    /// </summary>
    public interface ITreeListWindow
    {
        Report Report { get; set; }
        TreeList tlControls { get; }
    }

    /// <summary>
    /// Окно редактора отчёта
    /// </summary>
    public interface IEditorWindow
    {
        event EventHandler AboutProgram;
        event EventHandler AddPowerOfAttorney;
        event EventHandler AddSign;
        event EventHandler AttachFile;
        event EventHandler ConvertPacket;
        event EventHandler CreateNew;
        event EventHandler DocumentsSubmitterOpen;
        event EventHandler Encode;
        event EventHandler ExportToExcel;
        event EventHandler ExportToPdf;
        event EventHandler ExportToRtf;
        event EventHandler ExportXtddExcel;
        event EventHandler Help;
        event EventHandler LoadFile;
        event EventHandler LoadSection;
        event EventHandler LoadTableOTKAZ;
        event EventHandler LoadTablesCSV;
        event EventHandler MakeArchive;
        event EventHandler NetworkSettings;
        event EventHandler OpenModels;
        event EventHandler OrganizationData;
        event EventHandler PrintPacket;
        event EventHandler Save;
        event EventHandler SaveAs;
        event EventHandler SaveCheckProtocol;
        event EventHandler SavePacketAs;
        event EventHandler SaveSection;
        event EventHandler SaveTablesCSV;
        event EventHandler SendPacket;
        event EventHandler ShowPersonalPolitics;
        event EventHandler TreeListChanged;
        /// <summary>
        /// PageManager raises this through EditorView.RaisePageVisibleChanged: Add when a page gets
        /// its first panel and IsShownPanel turns true, Remove when DisposePage drops a page whose
        /// IsShownPanel is false. On Remove the panel may be null if the page never had one.
        /// </summary>
        event EventHandler<PageViewInfoCollectionChangeEventArgs> PageVisibleChanged;
        event ValidatingEventHandler Validating;

        BarButtonItem AttachFileButton { get; }
        BarButtonItem EncodeButton { get; }
        BarButtonItem LoadSectionButton { get; }
        BarButtonItem LoadTableOTKAZButton { get; }
        BarButtonItem LoadTablesCSVButton { get; }
        BarButtonItem SaveButton { get; }
        BarButtonItem SaveCheckProtocolButton { get; }
        BarButtonItem SaveSectionButton { get; }
        BarButtonItem ValidateButton { get; }

        /// <summary>
        /// PanelFile is a separate panel; page panels do not go here.
        /// </summary>
        System.Windows.Forms.Control PanelFile { get; }
        /// <summary>
        /// PageManager keeps every page panel in Panel2 of this splitter and finds them by name, so
        /// whatever else is placed in Panel2 must not share a page's Name.
        /// </summary>
        SplitContainerControl splitterControl { get; }
        string Title { get; set; }
        string DefaultTitle { get; }

        /// <summary>
        /// The page-related calls here sit alongside PageManager, which does the same work for page
        /// panels inside splitterControl.Panel2.
        /// </summary>
        void DisposeCurrentPage();
        ScrollableControl GetPage(Page page);
        void ReInit();
        /// <summary>
        /// statusId is passed alongside the text; the shown code gives it no meaning.
        /// </summary>
        void SetStatus(string text, int statusId);
        void ShowFirstPage();
    }
}
