/*
 * Coordinates a report editor window. It handles the window's command events and runs the matching
 * action on the loaded Report: creating a report from a model, loading and saving .xtdd files,
 * validation, printing and export, attached files, CSV and XML table import, and building, signing
 * and encrypting ZIP packages. Most actions run on the UI thread as a chain of file dialogs, then
 * a serializer, signature engine or page manager call, then a message box or a status update
 * through SetAnketaStatus. State is shared through fields. Report and Report_FileName track the
 * open document. The naming fields are filled by ConstructStandartFileNameXTDD before FindElement
 * and v_SavePacketAs read them. The list view lv mirrors Report.File item for item, so its indices
 * are used as indices into that list.
 */
using torbetra.Common.ControlModel;
using torbetra.Common.Serializer;
using torbetra.Common.Validator;
using torbetra.Common.View;
using torbetra.Common.View.Dialog;
using torbetra.DocumentsSubmitter;
using torbetra.DocumentsSubmitter.Views;
using torbetra.ElectroSignature;
using torbetra.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using ICSharpCode.SharpZipLib.Zip;
using DevExpress.XtraBars;
using CryptoStream;
using torbetra.Common.Mediator;
using torbetra.Common.Control;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrintingLinks;
using Page = torbetra.Common.ControlModel.Page;

namespace torbetra.Common.Mediator
{

    /// <summary>
    /// Посредник - берет на себя обработку событий между проектами темы. Его связи можно посмотреть в диаграмме AEPackage.cd
    /// </summary>
    public class EditorMediator : BaseMediator
    {
        #region Поля

        /// <summary>
        /// Static, so a single dependency tracker is shared by every EditorMediator instance.
        /// LoadFile and v_CreateNew re-initialise it for the report they switch to.
        /// </summary>
        public static DependantControl dependantControls = new DependantControl();
        /// <summary>
        /// Created on first use by the export and print handlers and replaced by v_CreateNew. Each
        /// Printing object is given this mediator.
        /// </summary>
        private Printing printer;
        /// <summary>
        /// The view cast to IEditorWindow once in the constructor. It is used for status text and
        /// passed to every PageManager built here.
        /// </summary>
        IEditorWindow window;

        /// <summary>
        /// Путь приложения
        /// </summary>
        string ApplicationDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// These fields keep the state of the last package-name lookup.
        /// ConstructStandartFileNameXTDD fills them from the chosen report file, then FindElement
        /// queries reportDocument through NSManager. Later v_SavePacketAs re-serializes
        /// reportDocument, or rereads sPathReport when no document is held, so they must be set in
        /// that order.
        /// </summary>
        XmlNamespaceManager NSManager = null;
        XPathNavigator navigator = null;
        string sPathReport = "";
        string sConfigFileName = "";
        string modelname = "";
        XDocument reportDocument;
        /// <summary>
        /// Builds and disposes the editor's page views. Its status messages are forwarded to the
        /// window through Pmanager_OnStatus.
        /// </summary>
        PageManager pmanager = null;

        /// <summary>
        /// Backing field of Report_FileName. It is an empty string while the report has not yet
        /// been loaded from or saved to a file.
        /// </summary>
        public string _report_filename;

        /// <summary>
        /// v_Encode sets these four fields from the chosen package and output folder.
        /// EncryptedFileName is also passed to SessionForm by v_SendPacket, so it stays empty until
        /// a file has been encrypted once.
        /// </summary>
        string SourceDocumentFolder = "";
        string SourceFileName = "";
        string EncryptFolder = "";
        string EncryptedFileName = "";

        /// <summary>
        /// Визуал прикрепленных файлов
        /// хранение путей и имен к файлам
        /// </summary>
        public ListView lv = new ListView();

        #endregion

        #region Объект - Отчет

        /// <summary>
        /// Subscribes handlers to the editor window's command events, stores the initial report,
        /// creates the page manager and prepares the attached-files list. When filename is not
        /// empty, the file is loaded at once; a load failure is shown in an error dialog and does
        /// not abort construction.
        /// </summary>
        public EditorMediator(ITreeListWindow view, torbetra.Common.ControlModel.Report report, string filename) 
            : base(view)
        {
            // The base constructor stores the view. It must implement IEditorWindow, because the
            // handlers below cast View to that interface.
            IEditorWindow w = this.View as IEditorWindow;
            window = w;
            w.SaveAs += new EventHandler(v_SaveAs);
            w.ExportToPdf += new EventHandler(v_ExportToPdf);
            w.ExportToRtf += new EventHandler(v_ExportToRtf);
            w.ExportToExcel += new EventHandler(v_ExportToExcel);
            w.AboutProgram += new EventHandler(v_AboutProgram);
            w.ShowPersonalPolitics += new EventHandler(v_ShowPersonalPolitics);
            w.Help += new EventHandler(v_HelpForm);
            w.NetworkSettings += new EventHandler(v_NetworkSettings);
            w.Save += new EventHandler(v_Save);
            w.LoadFile += new EventHandler(v_LoadFile);
            w.OpenModels += new EventHandler(v_OpenModels);
            w.SavePacketAs += new EventHandler(v_SavePacketAs);
            w.AddPowerOfAttorney += new EventHandler(v_AddPowerOfAttorney);
            w.MakeArchive += new EventHandler(v_MakeArchive);
            w.SendPacket += new EventHandler(v_SendPacket);
            w.DocumentsSubmitterOpen += new EventHandler(v_DocumentsSubmitterOpen);
            w.CreateNew += new EventHandler(v_CreateNew);
            w.Validating += new ValidatingEventHandler(v_Validating);
            w.PrintPacket += new EventHandler(v_Print);
            w.AddSign += new EventHandler(v_AddSign);
            w.Encode += new EventHandler(v_Encode);
            w.OrganizationData += new EventHandler(v_OrganizationData);
            w.AttachFile += new EventHandler(v_AttachFile);
            w.ExportXtddExcel += new EventHandler(v_ExportXtddExcel);
            w.LoadSection += new EventHandler(v_LoadSection);
            w.SaveSection += new EventHandler(v_SaveSection);

            w.LoadTablesCSV += new EventHandler(v_LoadTablesCSV);
            w.SaveTablesCSV += new EventHandler(v_SaveTablesCSV);

            w.LoadTableOTKAZ += new EventHandler(v_LoadTableOTKAZ);

            w.ConvertPacket += new EventHandler(v_ConvertPacket);

            w.SaveCheckProtocol += new EventHandler(v_SaveCheckProtocol);


            // Stored before the page manager exists. LoadFile below replaces it when a file name
            // was given.
            this.Report = report;

            pmanager = new PageManager(window);
            // Status text raised while pages are generated reaches the window's status bar with
            // status code 0.
            pmanager.OnStatus += new OnStatusPageManagerDelegate(Pmanager_OnStatus);

            // Иконка отображения списка имен прикрепленных файлов
            ImageList imgs = new ImageList();
            // The single image at index 0 is the icon that RefreshFileList assigns to each
            // attachment item through ImageIndex = 0.
            imgs.Images.Add(Properties.Resources.attach20);

            this.lv.Width = 100;
            this.lv.BorderStyle = BorderStyle.None;
            this.lv.BackColor = Color.FromArgb(0xeb, 0xec, 0xef);
            this.lv.ShowItemToolTips = true;
            this.lv.SmallImageList = imgs;
            // Multiple selection lets menu_save_Click export several attachments at once. Open and
            // delete act only when exactly one item is selected.
            this.lv.MultiSelect = true;
            this.lv.View = System.Windows.Forms.View.SmallIcon;
            this.lv.MouseClick += new MouseEventHandler(lv_MouseClick);
            this.lv.MouseDoubleClick += new MouseEventHandler(lv_MouseDoubleClick);
            
            // An empty filename starts the editor without a document. The window then stays empty
            // until CreateNew or LoadFile provides one.
            if (filename.Length > 0)
            {
                try
                {
                    this.LoadFile(filename);
                }
                catch (Exception ex)
                {
                    ErrorHelper.Show(ex);
                }
            }
        }

        /// <summary>
        /// Forwards page-manager progress text to the status bar with code 0.
        /// </summary>
        void Pmanager_OnStatus(object sender, string Status)
        {
            SetAnketaStatus(Status, 0);
        }

        /// <summary>
        /// Runs ProtoValidator over the whole report, flattened by GetAllChildrenReport. The
        /// resulting text is rendered as a portrait A4 document in Courier New 11, exported to a
        /// PDF in the temp folder and opened with the shell's associated viewer. Any exception
        /// along the way is shown through ErrorHelper.
        /// </summary>
        private void v_SaveCheckProtocol(object sender, EventArgs e)
        {
            try
            {
                List<BaseControl> Report_Children = new List<BaseControl>();
                GetAllChildrenReport(Report.Children, Report_Children);

                // GetTempFileName creates a file and returns its full path, and ChangeExtension
                // swaps the extension to .pdf. Because that path is already rooted, Path.Combine
                // returns it unchanged.
                string tempfilename = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetTempFileName(), "pdf"));


                string text = ProtoValidator.ProcessReport(Report_Children);
                PrintingSystem ps = new PrintingSystem();

                // CreateDocument must run after the text link is added and before ExportToPdf, so
                // that the printing system has pages to export.
                CompositeLink compositeLink = new CompositeLink(ps)
                {
                    Landscape = false,
                    PaperKind = System.Drawing.Printing.PaperKind.A4,
                };
                // The whole validator text is one plain-text link in a monospaced font, so
                // column-aligned text from the validator keeps its layout.
                compositeLink.Links.Add(new TextLink(text,"Courier New",11));
                compositeLink.CreateDocument();

                
                ps.ExportToPdf(tempfilename);

                // UseShellExecute makes the system open the PDF with whatever program is
                // registered for the .pdf extension.
                Process proc = new Process()
                {
                    StartInfo = { UseShellExecute = true, FileName = tempfilename }
                };
                proc.Start();

            }
            catch (Exception ex)
            {
                ErrorHelper.Show(ex);
            }
        }

        /// <summary>
        /// Сбор всех элементов отчета в плоский список
        /// </summary>
        private void GetAllChildrenReport(List<BaseControl> controls, List<BaseControl> list)
        {
            // Pre-order walk: each control is appended before its children. Pages, grid pages,
            // meta controls and added-row pages contribute Children; a meta grid adds its Tables;
            // an added-row grid adds its Columns. A plain Grid adds its columns, then its rows,
            // then each row's cells in row order. For example, a grid with two columns and two
            // rows yields grid, col1, col2, row1, row2, row1's cells, then row2's cells.
            foreach (BaseControl control in controls)
            {
                list.Add(control);
                if (control is Page || control is GridPage || control is MetaConrol || control is GridAddedPage)
                    GetAllChildrenReport(control.Children, list);
                if (control is MetaGrid)
                    GetAllChildrenReport((control as MetaGrid).Tables.ToList<BaseControl>(), list);
                if (control is Grid)
                {
                    Grid grid = control as Grid;
                    GetAllChildrenReport(grid.Columns.ToList<BaseControl>(), list);
                    GetAllChildrenReport(grid.Rows.ToList<BaseControl>(), list);
                    foreach (GridRow row in grid.Rows)
                        GetAllChildrenReport(row.Cells.ToList<BaseControl>(), list);
                }
                if (control is GridAddedRow)
                {
                    GetAllChildrenReport((control as GridAddedRow).Columns.ToList<BaseControl>(), list);
                }
            }
        }

        /// <summary>
        /// Сохранение раздела с данными
        /// </summary>
        void v_SaveSection(object sender, EventArgs e)
        {
            // sender is the EditorModel that raised the command. Its CurrentPage is the page the
            // user is on, and the handler does nothing when no page is shown.
            EditorModel editor = sender as EditorModel;
            if (editor.CurrentPage != null)
            {
                // Only the current page is checked, and only its first error is shown. Answering
                // No cancels the save; Yes saves the page despite errors.
                var errors = GetError(editor.CurrentPage);
                if (errors != null && errors.Count > 0)
                    if (MessageBox.Show(errors[0].ToString() + Environment.NewLine + "Все равно продолжить?", "Ошибки!",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error)
                        == DialogResult.No)
                        return;

                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "(*.xtdd)|*.xtdd";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Only the current page is serialized, with the report's serializer
                        // settings. The file can be read back into a page by v_LoadSection.
                        System.IO.File.WriteAllText(sfd.FileName, SerializeReport(editor.CurrentPage));

                        (this.View as IEditorWindow).SaveButton.Enabled = false;
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.Show(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Imports the current page's tables from an XML file through ImportXML. Success and
        /// failure both appear in an information box, and the status line is updated in either
        /// case.
        /// </summary>
        void v_LoadTableOTKAZ(object sender, EventArgs e)
        {
            EditorModel editor = sender as EditorModel;

            if (editor.CurrentPage != null)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.DefaultExt = "XML";
                ofd.Title = "Сформировать уведомление по 550-П из файла";
                ofd.Filter = "Файл таблиц(*.xml)|*.xml";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string ext = Path.GetExtension(ofd.FileName).ToLower();
                    // Only a file whose extension is .xml in any letter case is imported; any
                    // other choice is ignored without a message.
                    if (ext == ".xml")
                    {
                        try
                        {
                            ImportXML(editor.CurrentPage, ofd.FileName);
                            MessageBox.Show("Загрузка таблиц успешно завершена", "Загрузка таблицы из XML файла", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch (Exception ee)
                        {
                            MessageBox.Show("Сбой загрузки\n" + ee.Message, "Загрузка таблицы из XML файла", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        SetAnketaStatus("Загрузка таблиц текущего листа завершена", 0);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the current page's tables from a CSV file laid out as ExportXMLCSV writes it.
        /// Exceptions from ImportXMLCSV are caught here and shown as a load failure.
        /// </summary>
        void v_LoadTablesCSV(object sender, EventArgs e)
        {
            EditorModel editor = sender as EditorModel;

            if (editor.CurrentPage != null)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.DefaultExt = "csv";
                ofd.Title = "Загрузка таблиц страницы из файла";
                ofd.Filter = "Файл таблиц(*.csv)|*.csv";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string ext = Path.GetExtension(ofd.FileName).ToLower();
                    // Only a .csv extension in any letter case continues; any other choice is
                    // ignored without a message.
                    if (ext == ".csv")
                    {
                        try
                        {
                            ImportXMLCSV(editor.CurrentPage, ofd.FileName);
                            MessageBox.Show("Загрузка таблиц успешно завершена", "Загрузка таблиц страницы из CSV файла", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch (Exception ee)
                        {
                            MessageBox.Show("Сбой загрузки\n" + ee.Message, "Загрузка таблиц страницы из CSV файла", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        SetAnketaStatus("Загрузка таблиц текущего листа завершена", 0);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current page's tables to a CSV file the user chooses, replacing any existing
        /// file. The layout matches what v_LoadTablesCSV reads back.
        /// </summary>
        void v_SaveTablesCSV(object sender, EventArgs e)
        {
            EditorModel editor = sender as EditorModel;

            if (editor.CurrentPage != null)
            {
                SaveFileDialog ofd = new SaveFileDialog();
                ofd.DefaultExt = "csv";
                ofd.Title = "Выгрузка таблиц страницы в CSV файл";
                ofd.Filter = "Файл таблиц(*.csv)|*.csv";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        ExportXMLCSV(editor.CurrentPage, ofd.FileName);
                        MessageBox.Show("Выгрузка успешно завершена в файл\n" + ofd.FileName, "Выгрузка таблиц страницы в CSV файл", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ee)
                    {
                        MessageBox.Show("Сбой выгрузки\n"+ee.Message, "Выгрузка таблиц страницы в CSV файл", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    SetAnketaStatus("Выгрузка таблиц текущего листа завершена", 0);
                }
            }
        }

        /// <summary>
        /// Загрузка раздела с данными
        /// </summary>
        void v_LoadSection(object sender, EventArgs e)
        {
            // Reads a section file saved by v_SaveSection into the current page of the sender's
            // editor model, then rebuilds that page's view.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "(*.xtdd)|*.xtdd";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    EditorViewSerializer serialize = new EditorViewSerializer();
                    // The serializer takes its settings from a static field, so the report's
                    // configuration must be assigned before Deserialize runs.
                    EditorViewSerializer.config = Report.SerialaizerConfig;
                    torbetra.Common.ControlModel.Page page = (sender as EditorModel).CurrentPage;
                    serialize.Deserialize(ofd.FileName, page);
                    // After the data reaches the page model, the page view is refreshed. Then the
                    // page manager disposes the generated view of each nested Page found by
                    // ReportUtils.DoAction.
                    pmanager.RefreshPage(page);
                    ReportUtils.DoAction(page.Children, delegate(BaseControl x)
                    {
                        if (x is Common.ControlModel.Page)
                        {
                            pmanager.DisposePage(x as Common.ControlModel.Page);
                        }
                    });
                    // A report that already has a file name keeps EditorSave set, so v_Save writes
                    // back without a dialog. An unnamed report will still ask for a file name.
                    Report.EditorSave = Report_FileName.Length > 0;
                }
                catch (Exception ex)
                {
                    ErrorHelper.Show(ex);
                }
            }
        }

        /// <summary>
        /// Загрузка отчета из файла
        /// Многократное использование вынесем в отдельную функцию
        /// </summary>
        private void LoadFile(string file)
        {
            EditorViewSerializer serialize;

            // Tears the current report down before loading. It clears the shared workbook cache,
            // detaches every page and top-level child, and resets meta handlers and dictionaries.
            // It then empties the tree and page list, disposes the shown page, and re-initialises
            // the window and dependency tracker. Only after that is the report itself removed and
            // the field cleared.
            if (Report != null)
            {
                Utils.Utils.dctWorkbook.Clear();
                foreach (BaseControl control in ReportUtils.ReportPages)
                {
                    control.Remove();
                }
                for (int i = 0; i < Report.Children.Count; i++)
                {
                    Report.Children[i].Remove();
                }
                Report.InitSouceMetaControlHandler();
                Report.MetaData.Dictionarys.Clear();
                Report.Children.Clear();
                this.View.tlControls.ClearNodes();
                ReportUtils.ReportPages.Clear();
                (this.View as IEditorWindow).DisposeCurrentPage();
                (this.View as IEditorWindow).ReInit();
                dependantControls.Init(Report);
                Report.Remove();

                Report = null;
            }

            serialize = new EditorViewSerializer();
            // The serializer is given this mediator and returns the new report. A null result
            // leaves the window empty after the teardown above.
            Report = serialize.Deserialize(file,this);

            if (Report != null)
            {
                // The flat list of pages is cached in ReportUtils. It drives the page generation
                // loop below.
                ReportUtils.ReportPages = ReportUtils.GetAllPages(this.Report);
                // Loading is not an edit, so the change flag is cleared and Save starts disabled
                // until v_Report_Change enables it.
                Report.ReportChange = false;
                Editor_Title();
                (this.View as IEditorWindow).ReInit();
                (this.View as IEditorWindow).SaveButton.Enabled = false;
                (this.View as IEditorWindow).SaveCheckProtocolButton.Enabled = false;
                this.View.Report = Report;
                // From here on, each change event of the report updates the Save button through
                // v_Report_Change.
                this.Report.Report_Change += new EventHandler(v_Report_Change);

                // Remembered so that v_Save can write back to this file without asking and
                // v_LoadSection knows a file exists.
                Report_FileName = file;

                RefreshFilePanelVisibility();

                pmanager.ReInit();

                // Pages are generated in advance only when they are mandatory or visible. The
                // status line names each page as it is created.
                foreach (var page in ReportUtils.ReportPages)
                {
                    if (page.IsMandatoryToFill || ((page as Page).IsVisible))
                    {
                        pmanager.GeneratePage(page as Page);
                        SetAnketaStatus("Создание страницы: " + page.Name, 0);
                    }
                }

                (this.View as IEditorWindow).ShowFirstPage();
            }
            
            // Forces a full collection after discarding the previous report's object graph, and
            // waits for pending finalizers before returning.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Настройки сети (прокси-сервер)
        /// </summary>
        void v_NetworkSettings(object sender, EventArgs e)
        {
            // Modal dialog for proxy settings; its result is not inspected here.
            Form frm = new ProxyServerDialog();
            frm.ShowDialog();
        }

        public override void PostProcessingControlAdd(BaseControl control)
        {
        }

        /// <summary>
        /// The file the report was loaded from or last saved to. An empty string marks a report
        /// that has no file yet, which v_Save and v_LoadSection test through Length.
        /// </summary>
        public string Report_FileName
        {
            get { return _report_filename; }
            set { _report_filename = value; }
        }
        #endregion

        #region Реализация интерфейса IMediator
        /// <summary>
        /// О программе
        /// </summary>
        void v_AboutProgram(object sender, EventArgs e)
        {
            AboutProgram about = new AboutProgram();
            about.ShowDialog();
        }

        /// <summary>
        /// Политика обработки ПД
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void v_ShowPersonalPolitics(object sender, EventArgs e)
        {
            // sender is cast to IWin32Window and becomes the owner of the PDF viewer dialog, so
            // the event must be raised by a window.
            var documentation = new ShowPdfView("Политика обработки ПД (ОД-950).pdf");
            documentation.ShowDialog((IWin32Window)sender);
        }

        /// <summary>
        /// Справка
        /// </summary>
        void v_HelpForm(object sender, EventArgs e)
        {
            HelpForm help = new HelpForm();
            help.ShowDialog();
        }

        /// <summary>
        /// Создание нового документа
        /// </summary>
        void v_CreateNew(object sender, EventArgs e)
        {
            // Builds a new report from the model file the user picks. The model is deserialized,
            // switched to editor mode, stamped with the selected version number and given default
            // values, then shown from its first page as an unchanged, unsaved report.
            SelectModelFormDialog frm = new torbetra.Common.View.Dialog.SelectModelFormDialog();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                torbetra.Common.ControlModel.Report report;
                using (XmlTextReader xmlreader = new XmlTextReader(frm.SelectedModelFullPath))
                    report = new FormSerializer().Deserialize(xmlreader, true);

                // A null result from the model file leaves the currently open report in place and
                // ends the command.
                if (report != null)
                {
                    // The shared workbook cache and page list are reset only after a valid model
                    // has been read.
                    Utils.Utils.dctWorkbook.Clear();
                    ReportUtils.ReportPages = ReportUtils.GetAllPages(report);
                    report.RunMode = ViewType.Editor;
                    report.ModelVersionNumber = frm.SelectedModelVersionNumber;
                }
                else
                    return;
                // Meta handlers, the dependency tracker and default values are set up before the
                // report becomes current. ReportChange is cleared afterwards, so filling in
                // defaults does not enable Save.
                report.InitSouceMetaControlHandler();
                dependantControls.Init(report);
                report.InitialDefaultValues();
                printer = new Printing(this);
                (this.View as IEditorWindow).ReInit();
                report.ReportChange = false;
                this.Report = report;
                this.View.Report = report;
                this.Report.Report_Change += new EventHandler(v_Report_Change);
                (this.View as IEditorWindow).ShowFirstPage();
                Editor_Title();
                (this.View as IEditorWindow).SaveButton.Enabled = false;
                (this.View as IEditorWindow).ValidateButton.Enabled = true;
                // An empty file name makes the first Save open a file dialog, and the attachment
                // panel is set up for the new model.
                Report_FileName = "";
                RefreshFilePanelVisibility();
            }
        }

        /// <summary>
        /// The title joins the window's default title, the report caption and the model version,
        /// for example "Editor - Caption. Версия 3".
        /// </summary>
        private void Editor_Title()
        {
            if (this.Report != null)
            {
                (this.View as IEditorWindow).Title = (this.View as IEditorWindow).DefaultTitle
                    + " - " + this.Report.Caption
                    + ". Версия " + this.Report.ModelVersionNumber;
            }
        }

        /// <summary>
        /// Прикрепление файла
        /// </summary>
        void v_AttachFile(object sender, EventArgs e)
        {
            // Only these lowercase extensions may be attached. The check below lowercases the
            // chosen name first, so "Scan.PDF" passes as ".pdf".
            string[] extension = 
            { 
                ".txt", ".doc", ".docx", ".xls", ".xlsx", ".pdf", 
                ".tif", ".tiff", ".png", ".jpg", ".jpeg", ".bmp", ".gif",
                ".avi", ".mp4", ".wmv", ".mp3", ".wma", ".wav"
            };
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Прикрепить файл";
            ofd.Filter =
                "Все документы | *.txt;*.doc;*.docx;*.xls;*.xlsx;*.pdf;*.tif;*.tiff;*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.avi;*.mp4;*.wmv;*.mp3;*.wma;*.wav; |"
                + "Документы WORD |*.doc;*.docx;|"
                + "Листы Excel |*.xls;*.xlsx;|"
                + "Изображения | *.tif;*.tiff;*.png;*.jpg;*.jpeg;*.bmp;*.gif;|"
                + "Документы PDF | *.pdf;|"
                + "Видео/аудио | *.avi;*.mp4;*.wmv;*.mp3;*.wma;*.wav;";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // The query yields the file name once when its extension is in the list and
                // nothing otherwise. A count of zero therefore means the file type is rejected.
                var select = extension.AsEnumerable()
                    .Where(item => item == Path.GetExtension(ofd.FileName.ToLower()))
                    .Select(item => ofd.FileName);
                if (select.Count() == 0)
                {
                    MessageBox.Show("Файлы с подобным расширением прикреплять не разрешается\n"
                        + ofd.FileName
                        , "Прикрепление файлов к отчету", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    string fileName = Path.GetFileName(ofd.FileName);
                    // Only the bare file name is limited to 100 characters; the folder part is not
                    // counted.
                    if (fileName.Length > 100)
                    {
                        MessageBox.Show("Разрешенная длина имени файла отчета НЕ БОЛЕЕ 100 символов\nПожалуйста переименуйте файл или выберите другой", 
                            "Ошибка длины имени файла отчета", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // Attachments are identified by file name alone, and a name already in
                    // Report.File is rejected. This keeps the names unique, which
                    // menu_save_Click's lookup by name depends on.
                    bool repeat = false;
                    for (int i = 0; i < Report.File.Count; i++)
                    {
                        if (Report.File[i].Name == fileName)
                        {
                            repeat = true;
                            MessageBox.Show("Файл с именем\n" + fileName + "\nуже добавлен");
                        }
                    }
                    if (!repeat)
                    {
                        if (!string.IsNullOrEmpty(ofd.FileName))
                        {
                            try
                            {
                                // The whole file is read into memory and stored in the report as
                                // Base64 text with line breaks, so the attachment is held as
                                // content, not as a path. Only I/O failures are caught here.
                                FileStream fs = new FileStream(ofd.FileName,
                                    FileMode.Open, FileAccess.Read);
                                byte[] FileByte = new byte[fs.Length];
                                fs.Read(FileByte, 0, Convert.ToInt32(fs.Length));
                                string base64String
                                    = Convert.ToBase64String(FileByte, Base64FormattingOptions.InsertLineBreaks);
                                Report.File.Add(new FileList(fileName, base64String, "File"));
                                RefreshFileList();
                                // Setting the change flag enables Save through v_Report_Change.
                                Report.ReportChange = true;
                            }
                            catch (IOException ex)
                            {
                                MessageBox.Show("Ошибка: " + ex.Message, "Прикрепление файлов", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Обновление списка файлов
        /// </summary>
        private void RefreshFileList()
        {
            // Rebuilds the list from Report.File in list order, so an item's index in lv equals
            // its file's index in Report.File. SaveOpen_File and menu_delete_Click rely on that.
            lv.Items.Clear();
            if (Report.File.Count > 0)
            {
                (this.View as IEditorWindow).PanelFile.Visible = true;
                // A splitter collapsed to position 1 is opened to 80 so the panel shows. A
                // position the user has already set is kept.
                if ((this.View as IEditorWindow).splitterControl.SplitterPosition==1) (this.View as IEditorWindow).splitterControl.SplitterPosition = 80;
                (this.View as IEditorWindow).splitterControl.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;

                foreach (var file in Report.File)
                {
                    ListViewItem lvi = new ListViewItem(new string[] { "" });
                    lvi.SubItems[0].Text = file.Name;
                    lvi.ToolTipText = file.Name;
                    lvi.ImageIndex = 0;
                    lv.Items.Add(lvi);
                }

                // Docked left and widened to 1050, replacing the width of 100 set in the
                // constructor.
                lv.Dock = DockStyle.Left;
                lv.Width = 1050;
                (this.View as IEditorWindow).PanelFile.Controls.Add(lv);
            }
            else
            {
                (this.View as IEditorWindow).PanelFile.Visible = false;
                (this.View as IEditorWindow).splitterControl.SplitterPosition = 1;
                (this.View as IEditorWindow).splitterControl.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel1;
            }
        }

        #region Работа с файлами (сохранить файл, удалить файл, и т.д.)
        /// <summary>
        /// Фиксация нажатия кнопки мыши на списке прикрепленных файлов
        /// </summary>
        private void lv_MouseClick(object sender, MouseEventArgs e)
        {
            // The sender is the list itself; this local variable shadows the lv field.
            ListView lv = sender as ListView;
            if (e.Button == MouseButtons.Right)
            {
                // A right click on an item selects it, adding to any existing selection, and opens
                // a menu with open, save-as and delete. A right click on empty space does nothing.
                ListViewItem item = lv.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    item.Selected = true;

                    ContextMenu cm = new ContextMenu();
                    MenuItem mOpen = new MenuItem("Открыть"); ;
                    mOpen.Click += new EventHandler(menu_open_Click);
                    MenuItem mSaveAs = new MenuItem("Сохранить как");
                    mSaveAs.Click += new EventHandler(menu_save_Click);
                    MenuItem mDelete = new MenuItem("Удалить");
                    mDelete.Click += new EventHandler(menu_delete_Click);
                    cm.MenuItems.Add(mOpen);
                    cm.MenuItems.Add(mSaveAs);
                    cm.MenuItems.Add(mDelete);
                    cm.Show(lv, e.Location);

                }
            }
        }

        /// <summary>
        /// Фиксация события двойного щелчка на список прикрепленных файлов
        /// </summary>
        private void lv_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Opens the attachment only when exactly one item is selected; SaveOpen_File checks
            // that.
            SaveOpen_File();
        }

        /// <summary>
        /// Обработка события щелче по списку прикрепленных файлов
        /// Сохранение файла во временном каталоге, запуск файла после сохранения в соответствующей программе
        /// </summary>
        private void SaveOpen_File()
        {
            // Writes the single selected attachment into a "temp" folder under the application
            // path, using its stored name, and opens it with the shell's associated program. The
            // folder is created on first use, and a file of the same name is overwritten.
            if (lv.SelectedItems.Count == 1)
            {
                if ((Report.File[lv.SelectedItems[0].Index].Data) != null)
                {
                    string tempdir = Path.Combine(Config.GetAppPath(), "temp");
                    if (!Directory.Exists(tempdir))
                        Directory.CreateDirectory(tempdir);
                    try
                    {
                        // The stored name goes through CombineInsideFolder, which throws when the
                        // resulting path would lie outside the temp folder. That exception is
                        // shown by ErrorHelper and nothing is written.
                        string file_name = CombineInsideFolder(tempdir, Report.File[lv.SelectedItems[0].Index].Name.ToString());
                        byte[] b = Convert.FromBase64String(Report.File[lv.SelectedItems[0].Index].Data.ToString());
                        FileStream FS = new FileStream(file_name, FileMode.Create, FileAccess.Write, FileShare.None);
                        FS.Write(b, 0, b.Length);
                        FS.Close();

                        Process proc = new Process();
                        proc.StartInfo.FileName = file_name;
                        proc.StartInfo.UseShellExecute = true;
                        proc.Start();

                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.Show(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Сохранение файла в выбранном каталоге
        /// </summary>
        private void menu_save_Click(object sender, EventArgs e)
        {
            // Writes each selected attachment into the folder the user picks. The first failure is
            // shown and ends the loop before the success message.
            FolderBrowserDialog folder = new FolderBrowserDialog();
            folder.Description = "Выберите каталог для выгрузки выбранных файлов";
            if (folder.ShowDialog() == DialogResult.OK)
            {
                foreach (ListViewItem item in lv.SelectedItems)
                {
                    // Finds the attachment by the item's text, which is its file name.
                    // SingleOrDefault would throw if two attachments shared a name, which
                    // v_AttachFile prevents.
                    FileList fl = Report.File.Where(n => n.Name == item.Text).SingleOrDefault();
                    if (fl.Data != null)
                    {
                        try
                        {
                            byte[] b = Convert.FromBase64String(fl.Data.ToString());
                            FileStream FS = new FileStream(CombineInsideFolder(folder.SelectedPath, item.Text), FileMode.Create, FileAccess.Write, FileShare.None);
                            FS.Write(b, 0, b.Length);
                            FS.Close();
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.Show(ex);
                            return;
                        }
                    }
                }
                MessageBox.Show("Файлы выгружены успешно в каталог\n" + folder.SelectedPath, "Выгрузка прикреплённых файлов", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Полный путь к файлу с указанным именем внутри каталога
        /// </summary>
        private static string CombineInsideFolder(string folder, string name)
        {
            // Normalizes both paths and requires the result to start with the folder plus a
            // separator, ignoring case. For folder C:\temp, "a.txt" gives C:\temp\a.txt, while
            // "..\a.txt" resolves to C:\a.txt and throws. The added separator also rejects
            // "..\temp2\a.txt", whose path C:\temp2\a.txt shares the C:\temp prefix.
            string baseFull = Path.GetFullPath(folder);
            string full = Path.GetFullPath(Path.Combine(baseFull, name));
            string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Недопустимое имя файла: " + name);
            return full;
        }

        /// <summary>
        /// Удаление выбранного файла из списка прикрепленных
        /// </summary>
        private void menu_delete_Click(object sender, EventArgs e)
        {
            // Removes by the selected item's index, which matches Report.File through
            // RefreshFileList's ordering. With zero or several items selected nothing is removed,
            // but the list is still rebuilt.
            if (lv.SelectedItems.Count==1)
            {
                Report.File.RemoveAt(lv.SelectedItems[0].Index);
                Report.ReportChange = true;
            }

            RefreshFileList();
        }

        /// <summary>
        /// Открытие файла (двойной щелчок)
        /// </summary>
        private void menu_open_Click(object sender, EventArgs e)
        {
            if (lv.SelectedItems.Count == 1)
            {
                SaveOpen_File();
            }
        }
        #endregion

        /// <summary>
        /// Отчет был изменен
        /// </summary>
        void v_Report_Change(object sender, EventArgs e)
        {
            (this.View as IEditorWindow).SaveButton.Enabled = Report.ReportChange;
        }

        /// <summary>
        /// Организация
        /// </summary>
        void v_OrganizationData(object sender, EventArgs e)
        {
            Organization org = new Organization();
            if (org.ShowDialog() == DialogResult.OK)
            {
            }
        }
        /// <summary>
        /// Проверка по валидатору
        /// </summary>
        private List<CustomErrorInfo> GetError(Page page, bool SavingInProgress = false)
        {
            // Without a report there is nothing to check; null is returned, and callers treat it
            // as no errors. A null page means the whole report. SavingInProgress is forwarded to
            // the validation collection, and v_Save is the only caller here that passes true.
            if (Report == null)
            {
                return null;
            }
            return ValidationCollection.GetError(Report.guid,page,SavingInProgress);
        }

        /// <summary>
        /// Проверка отчета
        /// </summary>
        void v_Validating(object sender, ValidatingEventArgs e)
        {
            // Проверка прикрепления файла
            if (Report != null && Report.AttachFile && Report.AttachFileIsMandatory && Report.File.Count < 1 && e.Page==null)
            {
                // The missing-attachment check applies only to a whole-report check, when e.Page
                // is null, of a model that requires at least one attachment. It ends the check
                // before the validator runs.
                MessageBox.Show("Не прикреплён ни один файл к отчёту");
                return;
            }

            // e.Page selects the scope: null checks the whole report, otherwise only that page.
            var errors = GetError(e.Page);
            if (errors != null && errors.Count > 0)
            {
                if (e.Page != null)
                {
                    // On a page check, errors on that page are shown first; otherwise the first
                    // error of the list is shown. In both cases e.Page is written back with the
                    // page of the reported error, returning it to the code that raised the event.
                    var pageErrors = errors.Where(c => c.page == e.Page).ToArray();
                    if (pageErrors != null && pageErrors.Length > 0)
                    {
                        e.Page = pageErrors[0].page;
                        MessageBox.Show(pageErrors[0].ToString());
                        return;
                    }
                }

                MessageBox.Show(errors[0].ToString());
                e.Page = errors[0].page;
            }
            else
            {
                MessageBox.Show("Проверка прошла успешно! Ошибок нет!");
            }
        }

        /// <summary>
        /// Запуск менеджера отправки пакетов
        /// </summary>
        void v_DocumentsSubmitterOpen(object sender, EventArgs e)
        {
            // Opens the package-sending window with no prepared package.
            SessionForm frm = new SessionForm();
            frm.Show();
        }

        /// <summary>
        /// Выбор и подпись пакета для отправки
        /// </summary>
        void v_SendPacket(object sender, EventArgs e)
        {
            // With a report open, validates it and lets the user continue past errors. It then
            // opens the sending window with the report serialized to UTF-8 bytes, plus the name of
            // the last file encrypted by v_Encode. Without a report, the window opens with null
            // content.
            if (Report != null)
            {
                var errors = GetError(null);
                if (errors != null && errors.Count > 0)
                    if (MessageBox.Show(errors[0].ToString() + Environment.NewLine + "Все равно продолжить?", "Сохранение отчета!",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error)
                        == DialogResult.No)
                        return;
                SessionForm frm = new SessionForm(System.Text.Encoding.UTF8.GetBytes(SerializeReport()), EncryptedFileName);
                frm.Show();
            }
            else
            {
                SessionForm frm = new SessionForm(null);
                frm.Show();
            }
        }

        /// <summary>
        /// Формируем подписанный архив ZIP из нескольких файлов отчета
        /// </summary>
        void v_MakeArchive(object sender, EventArgs e)
        {
            //В методе открываем диалоговое окно "Открыть"

            OpenFileDialog OpenFile = new OpenFileDialog();
            // Packs several chosen .xtdd files into a ZIP at a path the user picks. That ZIP is
            // then replaced by the signed archive returned from
            // ElectroSignatureEngine.SignArchive.
            OpenFile.DefaultExt = ".xtdd";
            OpenFile.Filter = "Файлы отчета АНКЕТА (*.xtdd)|*.xtdd";
            OpenFile.AddExtension = true;
            OpenFile.Multiselect = true;
            OpenFile.Title = "Формирование архива ZIP из нескольких XTDD";
            OpenFile.DereferenceLinks = true;

            if (OpenFile.ShowDialog() != DialogResult.OK)
                return;

            //выбираем путь для сохранения. Таким образом мы будем иметь полное имя файла. Например "c:\projects\test.doc" 

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Укажите, куда сохранить архив";
            dialog.OverwritePrompt = true;
            dialog.DefaultExt = ".zip";
            dialog.Filter = "Архивы ZIP (*.zip) | *.zip";
            dialog.AddExtension = true;
            dialog.CheckPathExists = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The output file is created or truncated first. The ZIP is written and closed
                // before signing, because the signer works on the bytes read back from disk.
                Stream Storage = new FileStream(dialog.FileName, FileMode.Create, FileAccess.ReadWrite);
                ZipFile Zip = null;

                // формирование zip вручную
                try
                {
                    Zip = new ZipFile(Storage);
                    Zip.BeginUpdate();
                    foreach (string xtddItemPath in OpenFile.FileNames)
                    {
                        // Entries are stored under their bare file names, so the archive is flat
                        // whatever folders the files came from.
                        Zip.Add(xtddItemPath, Path.GetFileName(xtddItemPath));
                    }
                    Zip.CommitUpdate();
                    Zip.Close();
                    Storage.Close();

                    byte[] toSave = File.ReadAllBytes(dialog.FileName);
                    var sign = new ElectroSignatureEngine();
                    string arcName = Path.GetFileNameWithoutExtension(dialog.FileName);
                    // The signer receives the chosen archive's base name with "_Archive.zip"
                    // appended, so out.zip becomes "out_Archive.zip", along with the ".xtdd"
                    // extension. On a null result the unsigned ZIP stays on disk and an error is
                    // shown.
                    byte[] archive = sign.SignArchive(arcName + "_Archive.zip", toSave,".xtdd");
                    if (archive != null)
                    {
                        File.WriteAllBytes(dialog.FileName, archive);
                        MessageBox.Show(string.Format("Пакет '{0}' сохранен успешно.", arcName));
                    }
                    else
                    {
                        MessageBox.Show(string.Format("Произошла ошибка при сохранении пакета '{0}'.", arcName), "Формирование подписанного ZIP архива для отправки",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Ошибка формирования архива: {0}", ex.Message), "Формирование архива отчетов",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Формирование подписанного пакета (ZIP) из файла отчета
        /// </summary>
        void v_SavePacketAs(object sender, EventArgs e)
        {
            // Asks for a report file and derives a standard package name from it. It then signs
            // that report into a ZIP at the chosen path and records the package's task identifier
            // in DSGlobal.Instance.TaskIdentifiers.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "(*.zip)|*.zip";
            string sXTDDSelected = "";
            string taskID = "";

            window.SetStatus("формирование стандартного имени файла АРХИВА(ZIP)",0);
            string standartFileName = "";

            try
            {
                // Cancelling the report choice raises StandartNameConstructorException and ends
                // the command. Any other exception is only shown in the status bar with code 2,
                // and the fallback name below is used.
                standartFileName = ConstructStandartFileNameXTDD(out sXTDDSelected, out taskID);
            }
            catch (StandartNameConstructorException ex)
            {
                window.SetStatus(ex.Message,2);
                MessageBox.Show(ex.Message, "Формирование стандартного имени", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            catch (Exception ex)
            {
                window.SetStatus(ex.Message,2);
                standartFileName = ""; // Из файла AnketaReportNaming.xml отчет для модели НЕ НАЙДЕН
            }
            if (!string.IsNullOrEmpty(standartFileName))
            {
                sfd.CheckPathExists = true;
                sfd.InitialDirectory = Path.GetDirectoryName(sXTDDSelected);
                // The naming result is a full path ending in the report's extension. Only its base
                // name with .zip is offered, in the report's folder: C:\r\X_name.xtdd opens the
                // dialog in C:\r with "X_name.zip".
                standartFileName = Path.GetFileNameWithoutExtension(standartFileName) + ".zip";
                sfd.FileName = standartFileName;
                sfd.AddExtension = true;
            }
            else // Присвоение стандартного имени, если нет в справочнике модели отчета
            {
                // The fallback name is "name_" followed by the current day and month as two digits
                // each and the year as four digits, separated by dots, then ".zip". The user is
                // told to replace the parts by hand.
                standartFileName = Path.Combine(new string[] { "name_" + string.Format("{0:00}.{1:00}.{2:0000}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year) + ".zip" });
                window.SetStatus("Имя файла отсутствует в справочнике программы. Для отчета будет предложено стандартное имя "+standartFileName, 0);
                MessageBox.Show("Имя файла отсутствует в справочнике программы. Для отчета будет предложено стандартное имя, которое необходимо заполнить самостоятельно, где: NAME-название отчета DD_MM_GGGG-отчетная дата: "+standartFileName+".", 
                    "Формирование стандартного имени", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                sfd.FileName = standartFileName;
            }
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                string xml = null;
                byte[] toSave = null;
                try
                {
                    // reportDocument is the report parsed by ConstructStandartFileNameXTDD. Its
                    // declaration and content are written back as UTF-8 text; the file's raw bytes
                    // are read only when no parsed document is held.
                    if (reportDocument != null)
                    {
                        xml = reportDocument.Declaration.ToString() + "\r\n" + reportDocument.ToString();
                        toSave = Encoding.UTF8.GetBytes(xml);
                    }
                    else
                    {
                        toSave = File.ReadAllBytes(sPathReport);
                    }
                    
                    if (toSave != null)
                    {
                        var sign = new ElectroSignatureEngine();
                        string arcName = standartFileName;
                        string ext = Path.GetExtension(sXTDDSelected);
                        // The signer gets the standard name and the report's original extension. A
                        // null result is reported as no certificate selected.
                        byte[] signed = sign.SignArchive(arcName, toSave, ext);
                        if (signed != null)
                        {
                            File.WriteAllBytes(sfd.FileName, signed);
                            MessageBox.Show(string.Format("Пакет '{0}' сохранен успешно.", sfd.FileName));

                            // Packages are keyed by ZIP file name without extension. An existing
                            // entry is given the new task ID and its power-of-attorney flag reset
                            // to false; v_AddPowerOfAttorney later sets that flag for the same
                            // key.
                            string entryID = Path.GetFileNameWithoutExtension(sfd.FileName);

                            PackageInfo pi;
                            if (!DSGlobal.Instance.TaskIdentifiers.TryGetValue(entryID, out pi))
                            {
                                pi = new PackageInfo();
                                pi.TaskIdentifier = taskID;
                                pi.ContainsPowerOfAttorney = false;
                                DSGlobal.Instance.TaskIdentifiers.Add(entryID, pi);
                            }
                            else
                            {
                                pi.TaskIdentifier = taskID;
                                pi.ContainsPowerOfAttorney = false;
                                DSGlobal.Instance.TaskIdentifiers[entryID] = pi;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Не выбран сертификат.", "Формирование подписанного ZIP архива для отправки",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                catch (InvalidOperationException) 
                {
                    // Запасной вариант подписи
                    toSave = Encoding.UTF8.GetBytes(SerializeReport());
                    if (toSave != null)
                    {
                        // The engine reads its owner form from a static property, so that property
                        // is set before the engine is created and used.
                        ElectroSignatureEngineIonic.ParentForm = this.View as Form;
                        var sign = new ElectroSignatureEngineIonic();
                        string arcName = Path.GetFileNameWithoutExtension(sfd.FileName);
                        byte[] signed = sign.Sign(arcName + ".xtdd", toSave);
                        if (signed != null)
                        {
                            File.WriteAllBytes(sfd.FileName, signed);
                            MessageBox.Show(string.Format("Пакет '{0}' сохранен успешно.", arcName));

                            // Same bookkeeping as the primary path: the entry keyed by the ZIP's
                            // base name gets this task ID and a false power-of-attorney flag.
                            string entryID = Path.GetFileNameWithoutExtension(sfd.FileName);

                            PackageInfo pi;
                            if (!DSGlobal.Instance.TaskIdentifiers.TryGetValue(entryID, out pi))
                            {
                                pi = new PackageInfo();
                                pi.TaskIdentifier = taskID;
                                pi.ContainsPowerOfAttorney = false;
                                DSGlobal.Instance.TaskIdentifiers.Add(entryID, pi);
                            }
                            else
                            {
                                pi.TaskIdentifier = taskID;
                                pi.ContainsPowerOfAttorney = false;
                                DSGlobal.Instance.TaskIdentifiers[entryID] = pi;
                            }
                        }
                        else
                        {
                            MessageBox.Show(string.Format("Произошла ошибка при сохранении пакета '{0}'.", arcName), "Сохранение отчета",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.Show(ex);
                    return;
                }
            }
        }

        /// <summary>
        /// Включение в пакет с отчетностью файла с МЧД (для банка)
        /// </summary>
        void v_AddPowerOfAttorney(object sender, EventArgs e)
        {

            MessageBox.Show("Внимание! Если вы добавляете МЧД в пакет с отчётностью, то отправлять его необходимо исключительно через интерфейс отправки пакета.",
                            "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // Adds a power-of-attorney XML and its detached signature to an existing package ZIP.
            // Each rejection is thrown as an exception and shown in one error box: an archive that
            // already contains one, an XML the engine does not recognise, or a missing signature
            // file.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Файл отчета (*.zip)|*.zip|Все файлы(*.*)|*.*";
            ofd.CheckFileExists = true;
            ofd.Title = "Выберите файл отчета";
            try
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {                    
                    byte[] content = File.ReadAllBytes(ofd.FileName);
                    if (ElectroSignatureEngine.ArchiveContaintsPowerOfAttorney(content)) 
                        throw new Exception(string.Format("Архив [{0}] уже содержит МЧД файл", ofd.FileName));

                    OpenFileDialog ofdMchd = new OpenFileDialog();
                    ofdMchd.Filter = "Файл МЧД (*.xml)|*.xml|Все файлы (*.*)|*.*";
                    ofdMchd.CheckFileExists = true;
                    ofdMchd.Title = "Выберите файл доверенности";

                    if (ofdMchd.ShowDialog() == DialogResult.OK)
                    {
                        if (!ElectroSignatureEngine.FileContainsPowerOfAttorney(ofdMchd.FileName)) 
                            throw new Exception(string.Format("Файл [{0}] не является МЧД",  ofdMchd.FileName));
                        // The signature must sit beside the XML, named with ".sig" appended to the
                        // full name: doc.xml needs doc.xml.sig.
                        string sigFile = ofdMchd.FileName + ".sig";
                        if (!File.Exists(sigFile)) 
                            throw new Exception(string.Format("Не найден файл подписи для МЧД в папке [{0}]", Path.GetDirectoryName(sigFile)));

                        List<string> mchdFiles = new List<string>();
                        mchdFiles.Add(ofdMchd.FileName);
                        mchdFiles.Add(sigFile);
                        byte[] result = ElectroSignatureEngine.AddFilesToArchive(content, mchdFiles);
                        // The original archive is deleted and rewritten with the extended bytes,
                        // keeping its path and name.
                        File.Delete(ofd.FileName);
                        File.WriteAllBytes(ofd.FileName, result);
                        MessageBox.Show("Доверенность к отчету успешно добавлена", "", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        // Marks the package under its file name without extension. A new entry
                        // gets no task identifier; an entry created by v_SavePacketAs keeps its
                        // identifier and only has the flag set.
                        string entryID = Path.GetFileNameWithoutExtension(ofd.FileName);

                        PackageInfo pi;
                        if (!DSGlobal.Instance.TaskIdentifiers.TryGetValue(entryID, out pi))
                        {
                            pi = new PackageInfo();
                            pi.ContainsPowerOfAttorney = true;
                            DSGlobal.Instance.TaskIdentifiers.Add(entryID, pi);
                        }
                        else
                        {
                            pi.ContainsPowerOfAttorney = true;
                            DSGlobal.Instance.TaskIdentifiers[entryID] = pi;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Добавление подписи к пакету
        /// </summary>
        void v_AddSign(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "(*.zip)|*.zip|Все файлы(*.*)|*.*";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Adds the user's signature to the chosen package. A null result becomes an
                    // exception before any file is touched; only a successful result replaces the
                    // original file.
                    var sign = new ElectroSignatureEngine();

                    byte[] signed = sign.AddSign(File.ReadAllBytes(ofd.FileName));

                    if (signed == null)
                        throw new InvalidOperationException("Невозможно добавить подпись к пакету");

                    File.Delete(ofd.FileName);
                    File.WriteAllBytes(ofd.FileName, signed);
                    MessageBox.Show("Подпись к сообщению успешно добавлена", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Зашифровать файл
        /// </summary>
        void v_Encode(object sender, EventArgs e)
        {
            // Encrypts one chosen ZIP with StreamCipher into a file named after it with ".enc"
            // appended, such as pack.zip.enc, in a folder the user picks.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false; //Выбор только одного файла
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;//Проверка на существование пути
            ofd.ShowReadOnly = false;
            ofd.Title = "Укажите файл для шифрования"; //Указываем заголовок для окна проводника
            ofd.ReadOnlyChecked = true;
            ofd.Filter = "Файл пакета для шифрования | *.zip;"; //Настраиваем фильтр поиска
            if (ofd.ShowDialog() == DialogResult.Cancel) //Выбираем директорию отчетности для работы
                return;

            // The chosen path is split into folder and file name. Both are kept in fields, along
            // with the output name that v_SendPacket also reads.
            string SrcFileName = ofd.FileName.ToString();
            if (!string.IsNullOrEmpty(SrcFileName))
            {
                System.IO.FileInfo Fi = new System.IO.FileInfo(SrcFileName);
                SourceFileName = Path.GetFileName(Fi.FullName);
                SourceDocumentFolder = Fi.DirectoryName;
            }

            EncryptedFileName = System.IO.Path.GetFileName(SrcFileName) + ".enc";

            ofd.Dispose();

            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // The folder dialog starts in the source file's folder. Cancelling it shows a warning
            // and encrypts nothing.
            fbd.SelectedPath = SourceDocumentFolder;
            fbd.ShowNewFolderButton = true;
            fbd.Description = "Выберите каталог для сохранения зашифрованного файла";
            DialogResult DResult = fbd.ShowDialog();

            if (DResult != DialogResult.OK)
            {
                MessageBox.Show("Вы не указали каталог для сохранения зашифрованного файла", 
                                "Отмена процедуры шифрования", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            EncryptFolder = fbd.SelectedPath;
                    
            // The loop repeats the encryption only when StreamCipher throws an IOException whose
            // message equals that of a parameterless IOException; the inline comment ties this to
            // declining one's own certificate. Success, or any other error after one message box,
            // ends the loop.
            while (true)
            {
                try
                {
                    StreamCipher cipher = new StreamCipher();
                    cipher.Encrypt(Path.Combine(SourceDocumentFolder, SourceFileName), Path.Combine(EncryptFolder, EncryptedFileName));
                    MessageBox.Show("Файл успешно зашифрован и сохранён в\n" + Path.Combine(EncryptFolder, EncryptedFileName), 
                        "Процедура шифрования файла", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                }
                catch (System.IO.IOException ex) when (ex.Message == new System.IO.IOException().Message) // отказ от своего сертификата: выбрать повторно
                {
                    continue;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка: " + ex.Message, "Процедура шифрования файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                break;
            }
        }

        /// <summary>
        /// Шифрование сообщения для получателей
        /// </summary>
        /// <param name="msg">Сообщение для шифрования</param>
        /// <param name="recipientCerts">Сертификаты получателей</param>
        /// <returns>Зашифрованный текст</returns>
        private static byte[] EncryptMsg(byte[] msg, X509Certificate2Collection recipientCerts, string FileName)
        {
            // Wraps msg in a CMS enveloped-data message and encrypts it for each certificate in
            // recipientCerts, with recipients identified by issuer and serial number. It returns
            // the encoded message bytes.
            ContentInfo unencodedContent = new ContentInfo(msg);
            EnvelopedCms envelopedCms = new EnvelopedCms(unencodedContent);

            CmsRecipientCollection recipients = new CmsRecipientCollection(
               SubjectIdentifierType.IssuerAndSerialNumber, recipientCerts);

            envelopedCms.Encrypt(recipients);

            return envelopedCms.Encode();
        }

        private X509Certificate2Collection certColl = null;
        /// <summary>
        /// Выбор сертификата получателя
        /// </summary>
        /// <param name="signerName">Получатель</param>
        /// <returns>Выбранный сертификат</returns>
        private X509Certificate2 GetCertificate(string signerName)
        {
            // Searches the current user's personal store for certificates matching signerName by
            // subject name, including invalid ones because validOnly is false. Finding none or
            // more than one throws; the match list is also kept in certColl.
            X509Store store = new X509Store(
               StoreName.My,
               StoreLocation.CurrentUser);
            store.Open(OpenFlags.MaxAllowed | OpenFlags.OpenExistingOnly);
            certColl = store.Certificates.Find(X509FindType.FindBySubjectName,
                      signerName, false);
            if (certColl.Count == 0)
            {
                throw new Exception("Сертификат получателя не найден.");
            }
            if (certColl.Count > 1)
            {
                throw new Exception("Найдено больше одного сертификата получателя.");
            }

            X509Certificate2 cert = certColl[0];
            store.Close();
            return cert;
        }
        private X509Certificate2 cert;

        /// <summary>
        /// Открытие файла 
        /// </summary>
        void v_LoadFile(object sender, EventArgs e)
        {
            // Opens an .xtdd file through LoadFile. A successful load sets EditorSave, so later
            // saves go straight back to the same file.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "(*.xtdd)|*.xtdd";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    SetAnketaStatus("Идёт загрузка файла отчета " + ofd.FileName, 0);
                    this.LoadFile(ofd.FileName);
                    if (Report != null)
                    {
                        Report.EditorSave = true;
                        SetAnketaStatus("Загрузка успешно завершена", 0);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.Show(ex);
                    // Status code 1 marks this load error. Elsewhere 0 is used for progress and 2
                    // for v_SavePacketAs naming failures.
                    SetAnketaStatus("Ошибка загрузки анкеты", 1);
                }
            }
        }

        private void RefreshFilePanelVisibility()
        {
            // Models that allow attachments show the attach button and rebuild the file panel.
            // Other models hide both and collapse the splitter to position 1 with the first panel
            // fixed.
            if (Report.AttachFile)
            {
                (this.View as IEditorWindow).AttachFileButton.Visibility = BarItemVisibility.Always;
                RefreshFileList();
            }
            else
            {
                (this.View as IEditorWindow).AttachFileButton.Visibility = BarItemVisibility.Never;
                (this.View as IEditorWindow).PanelFile.Visible = false;
                (this.View as IEditorWindow).splitterControl.SplitterPosition = 1;
                (this.View as IEditorWindow).splitterControl.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel1;
            }
        }

        /// <summary>
        /// Открытие и обновление моделей
        /// </summary>
        void v_OpenModels(object sender, EventArgs e)
        {
            try
            {
                // Updates the models from the web and refreshes the main window title. A network
                // failure switches the title to its network-error form and opens the proxy
                // settings dialog.
                AnketFormUpdaterFromWeb.Update();
                EditorApp.MainView.SetTitle();
            }
            catch (WebException)
            {
                EditorApp.MainView.SetTitleNetworkError();
                DialogHelper.ShowProxyConfigDialog();
            }
            catch (Exception ex)
            {
                ErrorHelper.Show(ex);
            }
        }

        /// <summary>
        /// Сохранить как(выбор имени файла и каталога сохранения файла)
        /// </summary>
        void v_SaveAs(object sender, EventArgs e)
        {
            // Validates the whole report and writes it to a file the user chooses. That file
            // becomes Report_FileName, with EditorSave set and the change flag cleared. With no
            // report, only a message is shown.
            if (Report != null)
            {
                var errors = GetError(null);
                if (errors != null && errors.Count > 0)
                {
                    if (MessageBox.Show(errors[0].ToString() + Environment.NewLine + "Все равно продолжить?",
                        "Обнаружены ошибки!", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
                    {
                        return;
                    }
                }

                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "(*.xtdd)|*.xtdd";
                // A standard name from the naming table is offered as the default. An empty result
                // leaves the dialog without a default name.
                string filename = ConstructStandartFileName();
                if (!string.IsNullOrEmpty(filename))
                {
                    sfd.FileName = filename;
                    sfd.AddExtension = true;
                }

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        File.WriteAllText(sfd.FileName, SerializeReport());
                        Report.EditorSave = true;
                        (this.View as IEditorWindow).SaveButton.Enabled = false;
                        Report_FileName = sfd.FileName;
                        Report.ReportChange = false;
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.Show(ex);
                    }
                }
            }
            else
            {
                MessageBox.Show("Невозможно сохранить пустой отчет");
            }
        }

        /// <summary>
        /// Сохранить отчет(в файл отчета с предварительной его проверкой вализатором)
        /// </summary>
        void v_Save(object sender, EventArgs e)
        {
            if (Report != null)
            {
                // The only validation call made with SavingInProgress set to true. Errors can
                // still be overridden by answering Yes.
                var errors = GetError(null,true);
                if (errors != null && errors.Count > 0)
                {
                    if (MessageBox.Show(errors[0].ToString() + Environment.NewLine + "Все равно продолжить?",
                        "Обнаружены ошибки при проверке!", MessageBoxButtons.YesNo, MessageBoxIcon.Error)
                        == DialogResult.No)
                        return;
                }              

                // EditorSave means the report already has a target: its own file, or, when
                // Report_FileName is empty, "<report name>.aff" in the configured models folder.
                // No dialog is shown in this case.
                if (Report.EditorSave)
                {
                    string path = string.Empty;
                    if (Report_FileName.Length > 0)
                    {
                        path = Report_FileName;
                    }
                    else
                    {
                        path = Path.Combine(AppGlobal.Instance.Config.ModelsPath, this.Report.Name + ".aff");
                    }
                    File.WriteAllText(path, SerializeReport());
                    (this.View as IEditorWindow).SaveButton.Enabled = false;
                    Report.ReportChange = false;
                }
                else
                {
                    // A report without a target is saved through a file dialog, as in v_SaveAs.
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = "(*.xtdd)|*.xtdd";
                    sfd.Title = "Сохранение отчёта в файл";
                    string filename = ConstructStandartFileName();
                    if (!string.IsNullOrEmpty(filename))
                    {
                        sfd.FileName = filename;
                        sfd.AddExtension = true;
                    }

                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            File.WriteAllText(sfd.FileName, SerializeReport());
                            Report.EditorSave = true;
                            (this.View as IEditorWindow).SaveButton.Enabled = false;
                            Report_FileName = sfd.FileName;
                            Report.ReportChange = false;
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.Show(ex);
                        }
                    }
                }
            }
            else
                MessageBox.Show("Невозможно сохранить пустой отчет");
        }

        /// <summary>
        /// Проверка имени файла при сохранении
        /// </summary>
        void Sfd_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Keeps the save dialog open and resets its name whenever the chosen name differs from
            // SourceFileName in a case-sensitive comparison, so only that exact name can be
            // accepted.
            SaveFileDialog sfd = (SaveFileDialog)sender;
            if (string.Compare(sfd.FileName, SourceFileName) != 0)
            {
                sfd.FileName = SourceFileName;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Стандартное имя файла для пакета (AnketaReportNaming, XTDD)
        /// </summary>
        string ConstructStandartFileName()
        {
            // Builds a suggested .xtdd name from the naming table AnketaReportNaming.xml in the
            // application folder. The entry is found by the report's model name, and the date
            // comes from values in the report's own controls.
            string modelversionnumber = Report.ModelVersionNumber;
            string modelname = Report.Name;
            string modeldescription = Report.Description;
            try
            {
                // A missing table entry throws. The catch below shows the message with a hint
                // about the table and returns an empty string.
                Common.Mediator.ReportFileNaming.ReportNamesMapping namesMapping = Common.Mediator.ReportFileNaming.Utils.UploadDocument(Path.Combine(ApplicationDirName, "AnketaReportNaming.xml"));
                var reportName = namesMapping.ReportList.Where(c => { if (c.ModelType == modelname) return true; else return false; }).FirstOrDefault();
                if (reportName == null)
                    // Из файла AnketaReportNaming.xml отчет для модели НЕ НАЙДЕН
                    throw new Exception("Не найдена запись для модели "+modelname);

                    string filename = "";
                    // An entry with a single date element ("#Н/Д" marks it absent) formats that
                    // control with FileNameDateTimeStampFormatter, using the table's FileName as
                    // the format string. If the control is not found, execution falls through to
                    // the final return of an empty string.
                    if (!string.IsNullOrEmpty(reportName.ElementReportDate) && reportName.ElementReportDate != "#Н/Д")
                    {
                        BaseControl dateControl = ReportUtils.GetControlByName(this.Report, reportName.ElementReportDate);
                        if (dateControl != null)
                        {
                            filename = string.Format(new Common.Mediator.ReportFileNaming.FileNameDateTimeStampFormatter(), "{0:" + reportName.FileName + "}", dateControl);
                            return filename;
                        }
                    }
                    else
                    {
                        BaseControl dayControl = null; BaseControl monthControl = null; BaseControl yearControl = null;

                        // Without a single date element, separate day, month and year controls are
                        // looked up; each may stay null when its name is empty or not found.
                        if (!string.IsNullOrEmpty(reportName.ElementDay))
                        {
                            dayControl = ReportUtils.GetControlByName(this.Report, reportName.ElementDay);
                        }
                        if (!string.IsNullOrEmpty(reportName.ElementMonth))
                        {
                            monthControl = ReportUtils.GetControlByName(this.Report, reportName.ElementMonth);
                        }
                        if (!string.IsNullOrEmpty(reportName.ElementYear))
                        {
                            yearControl = ReportUtils.GetControlByName(this.Report, reportName.ElementYear);
                        }
                        // The three values are formatted as "d.m.y" and parsed with
                        // DateTime.TryParse under the current culture's rules.
                        string StringDDMMYYYY = string.Format(new Common.Mediator.ReportFileNaming.FileNameDateTimeStampFormatter(), "{0}.{1}.{2}", dayControl, monthControl, yearControl);
                        DateTime dt;
                        bool IsDateParsed = DateTime.TryParse(StringDDMMYYYY, out dt);
                        if (IsDateParsed)
                        {
                            var format = reportName.FileName;
                            // FileName must contain exactly one #...# span, whose inner text is
                            // the date format. For "REP_#yyyyMMdd#", group 0 is "#yyyyMMdd#", the
                            // last group is "yyyyMMdd", and the span is replaced by the date in
                            // that format. The pattern is greedy, so "A#x#B#y#" counts as one span
                            // from the first to the last #.
                            Regex r = new Regex(@"(#(.+)#)", RegexOptions.IgnoreCase);
                            MatchCollection matches = r.Matches(format);
                            if (matches.Count == 1)
                            {
                                string search = matches[0].Groups[0].Value;
                                string trimmedDateSymb = matches[0].Groups[matches[0].Groups.Count - 1].Value;
                                filename = format.Replace(search, string.Format("{0:" + trimmedDateSymb + "}", dt));
                            }
                            else
                            {
                                // On a span count other than one, or an unparsed date, a message
                                // text is returned in place of a file name.
                                return string.Format("Ошибка при разборе имени файла из файла моделей AnketaReportNaming.xml для модели {0}",modelname);
                            }
                            return filename;
                        }
                        else
                            return "Не распозналась дата";

                }
                return "";
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message+".\nПроверьте значение \"ЭлементДатыОтчета\" в файле справочника\nAnketaReportNaming.xml в каталоге запуска программы\n" + Path.GetDirectoryName(Application.ExecutablePath), "Ошибка этапа сохранения отчета"
                    , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return "";
            }
        }
        
        /// <summary>
        /// Создание ИМЕНИ СТАНДАРТНОГО ФАЙЛА по Справочнику ИМЕН ОТЧЕТОВ AnketaReportNaming.xml
        /// + NewGUID
        /// (сформировать стандартное имя файла пакета по выбранному XTDD отчету)
        /// только для автоматического переименования ПАКЕТА при выборе файла отчета xtdd.
        /// </summary>
        /// <param name="sXTDDSelected">Выбранный файл отчета</param>
        /// <param name="taskID">определенный ИДЕНТИФИКАТОР {NEWGUID}</param>
        /// <returns>Стандартное имя [оформленное именем отчета согласно справочнику]</returns>
        string ConstructStandartFileNameXTDD(out string sXTDDSelected, out string taskID)
        {
            // Asks for a report file (.xtdd or .xml), parses it into reportDocument, reads its
            // model name, and builds a full path in the report's folder from a date-formatted
            // table name plus the report's extension. Cancelling throws
            // StandartNameConstructorException, an empty string means no usable name, and taskID
            // receives the table entry's task ID.
            sXTDDSelected = "";
            taskID = "";
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Reset();
            ofd.Filter = "Файл отчета (*.xtdd;*.xml)|*.xtdd;*.xml";
            ofd.Multiselect = false;
            ofd.Title = "Выберите файл отчета для формирования пакета";
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            if (ofd.ShowDialog() != DialogResult.OK)
                throw new StandartNameConstructorException("Не указан файл отчета!");// Не указан файл отчета для формирования стандартного имени
            
            // These fields outlive the call: FindElement needs reportDocument and NSManager, and
            // v_SavePacketAs later re-serializes reportDocument.
            sConfigFileName = Path.Combine(ApplicationDirName, "AnketaReportNaming.xml");
            sPathReport = ofd.FileName;
            sXTDDSelected = sPathReport;

            this.reportDocument = XDocument.Load(sPathReport, LoadOptions.SetLineInfo);
            if (this.reportDocument == null)
            {
                MessageBox.Show("Отчет не открылся");
                return "";
            }
            navigator = this.reportDocument.CreateNavigator();

            modelname = GetModelName(this.reportDocument);

            // The prefix "av" is bound to the root element's namespace, matching the prefix
            // TransformToXPathWithNamespace adds to each path step.
            XNamespace nsx = this.reportDocument.Root.Name.Namespace.ToString();
            NSManager = new XmlNamespaceManager(navigator.NameTable);
            NSManager.AddNamespace("av", nsx.NamespaceName);

            Common.Mediator.ReportFileNaming.ReportNamesMapping namesMapping = Common.Mediator.ReportFileNaming.Utils.UploadDocument(sConfigFileName);
            var reportName = namesMapping.ReportList.Where(c => { if (c.ModelType == modelname) return true; else return false; }).FirstOrDefault();
            if (reportName == null)
                return ""; // Из файла AnketaReportNaming.xml отчет для модели НЕ НАЙДЕН

            // The task ID is set as soon as the entry is found, so it is returned even if a later
            // step gives up with an empty string.
            taskID = reportName.TaskID; // Для дальнейшего "Proceed"
            string sFileName = "";
            XElement el = null;
            if (!string.IsNullOrEmpty(reportName.ElementReportDate) && reportName.ElementReportDate != "#Н/Д")
            {
                try{
                    // A missing full-date element ends the method with an empty string, and the
                    // caller then offers its dated placeholder name.
                    el = FindElement(reportName.ElementReportDate);
                }catch(Exception)
                {
                    return "";
                }
                // The element's text, not a parsed DateTime, is given to the formatter together
                // with the table's format.
                sFileName = string.Format(new Common.Mediator.ReportFileNaming.FileNameDateTimeStampFormatter(), "{0:" + reportName.FileName + "}", el.Value);
            }
            else
            {
                XElement ElementDay = null;
                int iDay = 0;
                XElement ElementMonth = null;
                int iMonth = 0;
                XElement ElementYear = null;
                int iYear = 0;
                XElement ElementQuarter = null;
                int iQuarter = 0;
                #region Определение годового-месячного-квартального отчета
                // Without a full-date element a year element is required. A missing or non-numeric
                // year shows a warning and returns an empty string. A path that matches nothing
                // makes FindElement throw, and that exception reaches the caller.
                if (!string.IsNullOrEmpty(reportName.ElementYear) && string.Compare(reportName.ElementYear,"#Н/Д",true)!=0)
                {
                    ElementYear = FindElement(reportName.ElementYear);
                    bool DidYear = Int32.TryParse(ElementYear.Value, out iYear);
                    if (!DidYear)
                    {
                        MessageBox.Show(string.Format("Для модели <{0}> Не определился ГОД как ЦИФРА из КОНФИГУРАТОРА\nВозвращаю стандартное имя", modelname),
                            "Формирование имени для файла пакета", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return "";
                    }
                }
                else
                {
                    MessageBox.Show(string.Format("Для модели <{0}> Не указана полная дата и не указан ГОД (надо было хоть год указать!)\nВозвращаю стандартное имя", modelname),
                            "Формирование имени для файла пакета", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return "";
                }
                if (!string.IsNullOrEmpty(reportName.ElementMonth) && string.Compare(reportName.ElementMonth,"#Н/Д",true)!=0)
                {
                    ElementMonth = FindElement(reportName.ElementMonth);
                    bool DidMonth = Int32.TryParse(ElementMonth.Value, out iMonth);
                    if (!DidMonth)
                    {
                        MessageBox.Show(string.Format("Для модели <{0}> Не определился МЕСЯЦ как ЦИФРА из КОНФИГУРАТОРА\nВозвращаю стандартное имя", modelname),
                            "Формирование имени для файла пакета", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return "";
                    }
                }
                else
                {
                    // With no month element the period is treated as annual and ends in December.
                    iMonth = 12;
                }
                // A quarter is read only when no month element exists. Quarter 5 means 31
                // December, quarter 6 returns an empty string, and any other value n ends on the
                // last day of month 3n: quarter 2 gives month 6, day 30. Other values give a month
                // outside 1 to 12, and DaysInMonth throws.
                if (!string.IsNullOrEmpty(reportName.ElementQuarter) && string.Compare(reportName.ElementQuarter,"#Н/Д",true)!=0 && ElementMonth==null)
                {
                    ElementQuarter = FindElement(reportName.ElementQuarter);
                    bool DidQuarter = Int32.TryParse(ElementQuarter.Value, out iQuarter);
                    if (!DidQuarter)
                    {
                        MessageBox.Show(string.Format("Для модели <{0}> УКАЗАН квартал, но не определился как ЦИФРА из КОНФИГУРАТОРА\nВозвращаю стандартное имя", modelname),
                            "Формирование имени для файла пакета", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return "";
                    }
                    if (iQuarter == 5)
                    {
                        iMonth = 12;
                        iDay=31;
                    }
                    else
                        if (iQuarter == 6) return ""; // тут на 01 января ОДИН ДЕНЬ отчетности)
                    else
                        {
                            iMonth = 3 * iQuarter;
                            iDay = DateTime.DaysInMonth(iYear,iMonth);
                        }
                }

                else
                {
                    // Without a quarter the day is the last day of the month: month 2 gives 28 or
                    // 29 depending on the year.
                    iDay = DateTime.DaysInMonth(iYear, iMonth);
                }
                #endregion

                DateTime mydate = new DateTime(iYear, iMonth, iDay);
                // The date is formatted with the table's FileName as a custom format string.
                // Unlike ConstructStandartFileName, no #...# span is extracted here.
                sFileName = string.Format("{0:" + reportName.FileName + "}", mydate);
            }
            string str_ext = Path.GetExtension(sXTDDSelected);
            // The name keeps the report's own extension and folder: name ABC with report
            // C:\r\x.xml gives C:\r\ABC.xml.
            string str_path = Path.Combine(Path.GetDirectoryName(sPathReport), sFileName + str_ext);
            return str_path;
        }

        private string GetModelName(XDocument report)
        {
            // The model name is the root element's local name unless the root is "Form". In that
            // case, when the root's first child is a Form_Data element, the local name of that
            // element's first child element is used. <Form><Form_Data><M/></Form_Data></Form>
            // gives "M"; any other shape keeps "Form".
            string modelname = report.Root.Name.LocalName;
            if (modelname != "Form") return modelname;

            XElement root = report.Root;
            if (root.FirstNode != null)
            {
                // Маскировка
                XElement masker = root.FirstNode as XElement;
                if (masker != null && masker.Name.LocalName == "Form_Data")
                {
                    // Как раз имя Модели отчета, где?
                    if (masker.FirstNode != null)
                    {
                        XElement nameNode = masker.FirstNode as XElement;
                        if (nameNode != null)
                            modelname = nameNode.Name.LocalName;
                    }
                }
            }
            return modelname;
        }

        /// <summary>
        /// Трансформирует запись вида: CreateDateTime/Year в формат для валидной записи XPath Выражения,
        /// имеющей вид: //av:CreateDateTime/av:Year
        /// </summary>
        string TransformToXPathWithNamespace(string xPath)
        {
            // разбиваем xpath на составляющие
            string[] xPathNodes = xPath.Split("/".ToCharArray());

            // добавляет namespace к каждому xpath-узлу
            string result = "";
            // Each non-empty step gets the "av:" prefix, and each empty step from a leading or
            // doubled slash adds an extra "/". Outer slashes are then trimmed and "//" is
            // prepended. "A/B" gives "//av:A/av:B", "/A" gives "//av:A", and "A//B" gives
            // "//av:A//av:B".
            foreach (string node in xPathNodes)
            {
                if (string.IsNullOrEmpty(node))
                {
                    result += "/";
                }
                else
                {
                    result += "av:" + node + "/";
                }
            }
            result = "//" + result.Trim(new char[] { '/' });
            return result;
        }
        /// <summary>
        /// Определяет строку элемента отчета и возвращает Элемент(XML) ссылки
        /// </summary>
        public XElement FindElement(string sElementName)
        {
            // Returns the first element matching the namespaced path in reportDocument, and throws
            // InvalidOperationException naming the XPath when none matches. reportDocument and
            // NSManager must already have been set by ConstructStandartFileNameXTDD.
            string xPath = TransformToXPathWithNamespace(sElementName);
            XElement element = null;
            try
            {
                element = reportDocument.XPathSelectElement(xPath, NSManager);
                if (element == null)
                    throw new InvalidOperationException(string.Format("Элемент по пути <{0}> не найден", xPath));
            }
            catch (Exception)
            {
                throw;
            }
            return element;
        }
        
        /// <summary>
        /// Creates the shared Printing helper on first use and reuses it. The export kind and file
        /// extension are passed together, here RTF with "rtf".
        /// </summary>
        void v_ExportToRtf(object sender, EventArgs e)
        {
            try
            {
                if (printer == null)
                {
                    printer = new Printing(this);
                }
                printer.Export(ExportEnum.Rtf, "rtf");
            }
            catch (Exception ex)
            {
                ErrorHelper.Show(ex);
            }
        }

        void v_ExportToExcel(object sender, EventArgs e)
        {
            try
            {
                if (printer == null)
                {
                    printer = new Printing(this);
                }
                // Same shared helper; Excel export uses the "xls" extension.
                printer.Export(ExportEnum.Excel, "xls");
            }
            catch (Exception ex)
            {
                ErrorHelper.Show(ex);
            }
        }

        void v_ExportToPdf(object sender, EventArgs e)
        {
            try
            {
                if (printer == null)
                {
                    printer = new Printing(this);
                }
                printer.Export(ExportEnum.Pdf, "pdf");
            }
            catch (Exception ex)
            {
                ErrorHelper.Show(ex);
            }
        }

        /// <summary>
        /// Печать отчета - в превью, на принтер, или в файл для дополнительной обработки/сохранения
        /// </summary>
        void v_Print(object sender, EventArgs e)
        {
            try
            {
                if (printer == null)
                {
                    printer = new Printing(this);
                }
                // Printing uses the same shared helper as the exports.
                printer.Print();
            }
            catch (Exception ex)
            {
                ErrorHelper.Show(ex);
            }
        }

        /// <summary>
        /// Конвертация пакета
        /// </summary>
        void v_ConvertPacket(object sender, EventArgs e)
        {
            ConvertPacket dialog = new ConvertPacket();
            dialog.ShowDialog();
        }
        #endregion

        private void v_ExportXtddExcel(object sender, EventArgs e)
        {
            // Same shared helper. This export has no try block, so exceptions go to the code that
            // raised the event.
            if (printer == null)
            {
                printer = new Printing(this);
            }
            printer.ExportXtddToExcel();
        }


        private void ImportXML(torbetra.Common.ControlModel.Page pg, string XMLFilePath)
        {
            #region ищем все гриды на странице для проверки их наличия при наполнении строк из файла
            // Gathers the page's Grid and GridAddedRow controls so the two target tables can be
            // found by name.
            List<BaseControl> AllControls = new List<BaseControl>();
            ReportUtils.GetControls(pg.Children, ref AllControls, new List<Type>() { typeof(Grid), typeof(GridAddedRow) });

            Dictionary<string, DataTable> dctTables = new Dictionary<string, DataTable>();
            // Each table is the Data of the added-row grid with that name, or null when no such
            // control exists or it is a plain Grid. SingleOrDefault throws if two controls share
            // the name.
            dctTables.Add("ERRORS_ES", AllControls.Where(t =>
                    t.Name == "ERRORS_ES").Select(t =>
                            t is GridAddedRow ? (t as GridAddedRow).Data : null)
                    .SingleOrDefault());
            dctTables.Add("Таблица_Ошибка", AllControls.Where(t =>
                    t.Name == "Таблица_Ошибка").Select(t =>
                            t is GridAddedRow ? (t as GridAddedRow).Data : null)
                    .SingleOrDefault());

            if (!(dctTables.Count == 2))
            {
                MessageBox.Show("Загружаемый файл не соответствует типу отчета", "Ошибка типа отчёта", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Both tables are emptied and committed before loading, so a reload replaces the
            // previous result.
            foreach (var nv in dctTables)
            {
                nv.Value.Clear();
                nv.Value.AcceptChanges();
            }
            #endregion

            string currentDir = Path.GetDirectoryName(Application.ExecutablePath);

            // A first, unvalidated load only checks that an element named СообщОтказ_115ФЗ exists
            // somewhere. Otherwise the file is rejected with an exception, which v_LoadTableOTKAZ
            // shows.
            XDocument report = XDocument.Load(XMLFilePath);

            var elements = from e in report.Descendants("СообщОтказ_115ФЗ")
                       select e;
            if (elements == null || elements.Count()==0)
            {
                throw new Exception(string.Format("Ошибка загрузки:\nФайл ({0}) не соответствует XSD схеме",XMLFilePath,"Загрузка таблиц из XML файла",MessageBoxButtons.OK,MessageBoxIcon.Warning
                    ));
            }

            // A second load reads the file through a validating reader against two schemas
            // embedded as resources. Validation errors are collected, not thrown, so loading
            // continues.
            XmlReaderSettings settings = new XmlReaderSettings();
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.Add("", XmlReader.Create(new StringReader(Properties.Resources.data_types), settings));
            schemas.Add("", XmlReader.Create(new StringReader(Properties.Resources.FSFM550P  ), settings));
            settings.Schemas = schemas;
            settings.ValidationType = ValidationType.Schema;
            List<XmlSchemaException> errors = new List<XmlSchemaException>();
            settings.ValidationEventHandler += (object sender, ValidationEventArgs args) => errors.Add(args.Exception);
            XmlReader xmlReader = XmlReader.Create(new FileStream(XMLFilePath, FileMode.Open, FileAccess.Read), settings);
            report = XDocument.Load(xmlReader);
            
            if (errors.Count() > 0)
            {
                // Each validation error becomes a row with its position, such as "строка 12 -
                // позиция 5", and the fixed value 5 in the description column.
                DataTable dtError = dctTables["Таблица_Ошибка"];
                foreach(XmlSchemaException ex in errors)
                {
                    DataRow errorRow = dtError.NewRow();
                    errorRow["Кол1_Ошибка"] = string.Format("строка {0} - позиция {1}", ex.LineNumber, ex.LinePosition);
                    errorRow["Кол2_ОписаниеОшибки"] = 5;
                    dtError.Rows.Add(errorRow);
                    dtError.AcceptChanges();
                }
            }
            elements = from e in report.Descendants("НомерЗаписи")
                       select e;
            if (elements != null)
            {
                // Each НомерЗаписи element's value becomes a row in ERRORS_ES with result 0.
                // rowCount counts these rows and is written into the REZ_ES field, or reported in
                // a warning when that field is missing.
                int rowCount = 0;
                DataTable dtDataES = dctTables["ERRORS_ES"];
                foreach (var record in elements)
                {
                    DataRow dr = dtDataES.NewRow();

                    dr["Кол1_ИдентЗаписи"] = record.Value;
                    dr["Кол2_Результат"] = 0; // not yet loaded
                    dtDataES.Rows.Add(dr);
                    dtDataES.AcceptChanges();
                    ++rowCount;
                    // statustext is the field last set by ImportXMLCSV, or an empty string if no
                    // CSV import has run.
                    SetAnketaStatus(statustext + " Таблица: " + dtDataES.TableName + ". Загружена запись " + rowCount.ToString(), 0);
                }

                AllControls = new List<BaseControl>();
                ReportUtils.GetControls(pg.Children, ref AllControls, new List<Type>() { typeof(SimpleEdit) });

                SimpleEdit REZ_ES = (AllControls.Where(t =>
                        (t as SimpleEdit).Name == "REZ_ES")
                        .SingleOrDefault()) as SimpleEdit;
                if (REZ_ES != null)
                {
                    REZ_ES.EditValue = rowCount.ToString();
                }
                else
                {
                    MessageBox.Show(string.Format("Ошибка результата загрузки:\nНа странице не найдено текстовое поле, куда писать результат загрузки.\nЗагружено {0} строк.\nЕсли Вы знаете, куда это записать, внесите результат вручную.", rowCount),
                                "Загрузка таблиц из XML файла", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

            }

            AllControls = new List<BaseControl>();
            ReportUtils.GetControls(pg.Children, ref AllControls, new List<Type>() { typeof(SimpleEdit) });

            // ES receives the loaded file's name and SIZE_ES its length in bytes.
            IEnumerable<SimpleEdit> fileEdits = AllControls.Where(t =>
                    t is SimpleEdit && 
                    ((t as SimpleEdit).Name == "ES" || (t as SimpleEdit).Name == "SIZE_ES"))
                    .Select(t => t as SimpleEdit).Distinct();

            foreach (SimpleEdit edit in fileEdits)
            {
                if (edit.Name == "SIZE_ES")
                    edit.EditValue = new FileInfo(XMLFilePath).Length;
                else 
                    edit.EditValue = Path.GetFileName(XMLFilePath);
            }

            // A fresh PageManager rebuilds the page view so that the loaded tables and field
            // values appear.
            PageManager pgManager = new PageManager(window);
            pgManager.RefreshPage(pg);
        }

        private List<string> DumpInvalidNodes(XElement el)
        {
            List<string> invalidPaths = new List<string>();
            // Reads schema-validation info already attached to the nodes. For an invalid element
            // or attribute, it builds a path of names from the root, such as "/Root/Item/@id",
            // writes it to the console and adds it to the list, then visits the child elements.
            if (el.GetSchemaInfo().Validity != XmlSchemaValidity.Valid)
            {
                string xpath = el.AncestorsAndSelf().InDocumentOrder().Aggregate(string.Empty,
                    (s, i) => s + "/" + i.Name.ToString());
                Console.WriteLine("Неверный элемент {0}", xpath);
                invalidPaths.Add(xpath);
            }
            foreach (XAttribute att in el.Attributes())
            {
                if (att.GetSchemaInfo().Validity != XmlSchemaValidity.Valid)
                {
                    string xpath = att.Parent.AncestorsAndSelf().InDocumentOrder().Aggregate(string.Empty,
                    (s, i) => s + "/" + i.Name.ToString()) + "/@" + att.Name.ToString();
                    Console.WriteLine("Invalid Attribute {0}", xpath);
                    invalidPaths.Add(xpath);
                }
            }
            foreach (XElement e in el.Elements())
            {
                DumpInvalidNodes(e);
            }
            return invalidPaths;
        }

        /// <summary>
        /// Shared between ImportXMLCSV, which sets it, and ImportXML, which prefixes its status
        /// messages with it. sr holds the CSV reader only within ImportXMLCSV's using block.
        /// </summary>
        string statustext = "";
        StreamReader sr = null;
        private void ImportXMLCSV(torbetra.Common.ControlModel.Page pg, string CSVFilePath)
        {
            #region ищем страницу

            // The file is read as code page 1251 text, the same encoding ExportXMLCSV writes.
            using (sr = new StreamReader(CSVFilePath, Encoding.GetEncoding(1251)))
            {
                string pagename = "";
                // Leading empty lines are skipped. The first non-empty line must hold the page
                // name as its second non-empty field, as in "Страница;Page1". A line with a single
                // field throws IndexOutOfRangeException, which v_LoadTablesCSV shows.
                while (!sr.EndOfStream)
                {
                    pagename = sr.ReadLine();
                    if (!string.IsNullOrEmpty(pagename))
                    {
                        pagename = pagename.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[1];
                        break;
                    }
                }
                // A file that ends right after the page line holds no tables, so loading stops
                // with a message.
                if (sr.EndOfStream)
                {
                    MessageBox.Show(string.Format("Достигнут конец файла, но там нет необходимой информации для загрузки!\nРекомендуется сначала выгрузить какой-нибудь лист с таблицами,\nизучить формат, а потом создавать свой или менять выгруженный."), "Загрузка таблиц из CSV файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                statustext = string.Format("Идёт загрузка таблиц на страницу ({0}) из файла: ", pagename) + CSVFilePath;
                SetAnketaStatus(statustext, 0);

                // A file for a different page is loaded into the current page only if the user
                // agrees.
                if (pagename != pg.Name)
                {
                    DialogResult res = MessageBox.Show(string.Format("Ошибка загрузки:\nИмя страницы из файла ({0}) и имя текущей страницы ({1}) не совпадают\nЯ могу попытаться загрузить в текущую страницу, но не факт, что успешно...\nЖелаете продолжить?!", pagename, pg.Name), "Загрузка таблиц из CSV файла", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (res == DialogResult.No)
                        return;
                    pagename = pg.Name;
                }

                List<BaseControl> AllGrids = new List<BaseControl>();
                ReportUtils.GetControls(pg.Children, ref AllGrids, new List<Type>() { typeof(Grid), typeof(GridAddedRow) });

                if (AllGrids == null)
                {
                    MessageBox.Show("На указанной Вами странице таблиц нет!\nВыберите другую страницу", "Загрузка таблиц из CSV файла", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string line = "";
                DataTable dtloadable = null;
                // поиск таблицы на странице
                while (!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    if (string.IsNullOrEmpty(line)) continue;

                    // Line kinds are matched case-insensitively. "ТАБЛИЦА;name;..." selects the
                    // grid of that name on the page and clears its data; each following
                    // "CDATA;v1;v2" line appends one row. Rows before the first table line, or
                    // under a table not on the page, are skipped because dtloadable is null.
                    var upperLine = line.ToUpper();
                    if (upperLine.StartsWith("CDATA"))
                    {
                        List<string> values = line.Split(';').Skip(1).ToList();
                        if (values != null && dtloadable != null)
                        {
                            DataRow row = dtloadable.NewRow();
                            for (int i = 0; i < dtloadable.Columns.Count; i++)
                            {
                                try
                                {
                                    // Values are assigned by column position. A missing value, or
                                    // one the column type rejects, leaves that cell at its
                                    // default: "CDATA;1" into a three-column table fills only the
                                    // first column.
                                    row[i] = values[i];
                                }
                                catch { }
                            }
                            dtloadable.Rows.Add(row);
                            dtloadable.AcceptChanges();
                        }
                    }
                    else
                        if (upperLine.StartsWith("ТАБЛИЦА"))
                        {
                            string tablename = (line.Split(';'))[1];
                            dtloadable = null;
                            SetAnketaStatus(statustext + " Таблица: " + tablename, 0);
                            // идёт загрузка таблицы
                            BaseControl grid = AllGrids.Where(t => (t.Name == tablename)).SingleOrDefault();
                            // SingleOrDefault throws if two grids on the page share the table
                            // name; otherwise a missing grid simply skips that table's rows.
                            if (grid != null)
                            {
                                dtloadable = (grid as BaseGrid).Data;
                                dtloadable.Clear();
                                dtloadable.AcceptChanges();
                            }
                        }
                }
            }
            #endregion

            PageManager pgManager = new PageManager(window);
            pgManager.RefreshPage(pg);
        }

        StreamWriter sw = null;
        private void ExportXMLCSV(torbetra.Common.ControlModel.Page pg, string CSVFilePath)
        {
            // Writes code page 1251 text and replaces an existing file. The first line names the
            // page; ExportTable writes the rest through the shared sw field, so it may only run
            // inside this using block.
            using (sw = new StreamWriter(CSVFilePath, false, Encoding.GetEncoding(1251)))
            {
                sw.WriteLine("Страница;{0}", pg.Name);
                ExportTable(pg.Children);
            }
        }

        private void ExportTable(List<BaseControl> bclist)
        {
            // Walks controls depth-first. Nested pages write their own page line and recurse. Meta
            // controls, added-row pages and meta grids recurse into their children, pages or
            // tables. Grids write "Таблица;name;rows;columns" followed by one CDATA line per row.
            foreach (BaseControl bcCurrent in bclist)
            {
                if (bcCurrent is Page)
                {
                    sw.WriteLine("Страница;{0}", bcCurrent.Name);
                    ExportTable(bcCurrent.Children);
                    continue;
                }
                if (bcCurrent is MetaConrol)
                {
                    ExportTable((bcCurrent as MetaConrol).Children);
                    continue;
                }
                if (bcCurrent is GridAddedPage)
                {
                    ExportTable((bcCurrent as GridAddedPage).Pages);
                    continue;
                }
                if (bcCurrent is MetaGrid)
                {
                    ExportTable((bcCurrent as MetaGrid).Tables.ToList<BaseControl>());
                    continue;
                }
                if (bcCurrent is Grid)
                {
                    Grid gr = (bcCurrent as Grid);
                    // Plain grids with no rows, or with "Заголовок" in their name, are not
                    // written.
                    if (gr.Data.Rows.Count == 0)
                    {
                        continue;
                    }
                    if (gr.Name.Contains("Заголовок"))
                    {
                        continue;
                    }
                    sw.WriteLine(string.Format("Таблица;{0};{1};{2}", gr.Name, gr.Data.Rows.Count, gr.Data.Columns.Count));
                    for (int i = 0; i < gr.Data.Rows.Count; i++)
                    {
                        string DataString = "CDATA;";
                        for (int j = 0; j < gr.Columns.Count; j++)
                        {
                            // Values are written in column order and trailing semicolons are
                            // trimmed, so a row of 1, "", "" becomes "CDATA;1". The trimmed cells
                            // come back as defaults when the file is imported.
                            DataString += (gr.Data.Rows[i][j]+";");
                        }
                        DataString = DataString.Trim(';');
                        sw.WriteLine(DataString);
                    }
                    continue;
                }
                if (bcCurrent is GridAddedRow)
                {
                    GridAddedRow gr = (bcCurrent as GridAddedRow);
                    if (gr.Data.Rows.Count == 0)
                    {
                        // An empty added-row grid still writes its table line with 0 rows, plus
                        // one CDATA line listing each column as "index:name", for example
                        // "CDATA;1:Code;2:Sum".
                        sw.WriteLine(string.Format("Таблица;{0};{1};{2}", gr.Name, gr.Data.Rows.Count, gr.Data.Columns.Count));
                        string DataString = "CDATA;";
                        for (int j = 0; j < gr.Columns.Count; j++)
                        {
                            DataString += string.Format("{0}:{1};", j + 1, gr.Columns[j].Name);
                        }
                        DataString = DataString.Trim(';');
                        sw.WriteLine(DataString);
                    }
                    else
                    {
                        sw.WriteLine(string.Format("Таблица;{0};{1};{2}", gr.Name, gr.Data.Rows.Count, gr.Data.Columns.Count));
                        for (int i = 0; i < gr.Data.Rows.Count; i++)
                        {
                            string DataString = "CDATA;";
                            for (int j = 0; j < gr.Columns.Count; j++)
                            {
                                DataString += (gr.Data.Rows[i][j] + ";");
                            }
                            DataString = DataString.Trim(';');
                            sw.WriteLine(DataString);
                        }
                    }
                    continue;
                }
            }
        }

        private string SerializeReport()
        {
            return SerializeReport(this.Report);
        }

        private string SerializeReport(torbetra.Common.ControlModel.Page page)
        {
            // Serializes any page, or the whole report passed in as a page, using the report's
            // serializer configuration and its encoding, indented, with an XML declaration. The
            // memory stream's bytes are then decoded as UTF-8. A null page yields an empty string.
            if (page != null)
            {
                EditorViewSerializer serialize = new EditorViewSerializer();
                var ms = new MemoryStream();

                //инициализируем настройки вывода
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = this.Report.SerialaizerConfig.GetEncoding();
                settings.Indent = true;
                settings.OmitXmlDeclaration = false;
                XmlWriter writer = XmlWriter.Create(ms, settings);
                serialize.Serialize(writer, page, Report.SerialaizerConfig);
                byte[] r = ms.ToArray();
                return Encoding.UTF8.GetString(r);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Forwards text and a status code to the window's status bar. This file uses 0 for
        /// progress and 1 for a load error.
        /// </summary>
        public void SetAnketaStatus(string StatusText, int StatusID)
        {
            (this.View as IEditorWindow).SetStatus(StatusText, StatusID);
        }
    }
}
