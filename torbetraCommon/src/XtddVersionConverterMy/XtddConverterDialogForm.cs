/*
 * Converts a filled report from one form template to another. Both templates are loaded from .aff
 * files, and the old report file is read into the old template's model. Its values are then copied
 * control by control into the new model, which is written out as XML next to the target report
 * path. ConvertOneFile drives the whole sequence, and UpdateChildren does the copying by matching
 * each old control to a counterpart in a flattened list of the new model's controls. For the
 * duration of the conversion both models also sit in static fields of the deserializer, and
 * Dispose clears them together with the working lists.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using torbetra.Common;
using torbetra.Common.ControlModel;
using torbetra.Common.Mediator;
using torbetra.Common.Serializer;
using torbetra.Common.View;
using DeSerializer;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System;
using ComboBox = torbetra.Common.ControlModel.ComboBox;
using EditorViewSerializer = DeSerializer.EditorViewSerializer;

namespace XtddVersionConverterMy
{
    /// <summary>
    /// Конвертация
    /// </summary>
    public class XtddConverterDialogForm : IDisposable
    {
    	/// <summary>
    	/// Кэш имен и путей. Имя - ключ, значение - полный путь к aff файлу
    	/// </summary>
    	private Dictionary<string, string> oldAffListCache = new Dictionary<string, string>();
    	/// <summary>
    	/// Кэш имен и путей. Имя - ключ, значение - полный путь к aff файлу
    	/// </summary>
    	private Dictionary<string, string> currentAffListCache = new Dictionary<string, string>();
        
        /// <summary>
        /// Модель отчета ИЗ которой конвертим
        /// </summary>
    	public Report oldAffReport = null;
        /// <summary>
        /// Модель отчета В которую конвертим
        /// </summary>
        public Report currentAffreport = null;
        
        /// <summary>
        /// полный путь старого aff файла
        /// </summary>
        public string oldAffPath = "";
        /// <summary>
        /// полный путь нового aff файла
        /// </summary>
        public string newAffPath = "";
     	/// <summary>
        /// Полный путь файла отчета, в который конвертим
        /// </summary>
    	public string newReportPath = ""; 
    	/// <summary>
    	/// Полный путь файла отчета, который конвертим
    	/// </summary>
    	public string oldReportPath = ""; 
        
        /// <summary>
        /// Flattened pre-order lists of every control in the old and new models, built by
        /// GetAllChildrenReport. nrflat is where counterparts are looked up, and it is rebuilt
        /// whenever new pages are added.
        /// </summary>
        private List<BaseControl> orflat = new List<BaseControl>();
        private List<BaseControl> nrflat = new List<BaseControl>();
        /// <summary>
        /// Top-level children of the old and new models. nr is kept so that nrflat can be rebuilt
        /// from the root after NewPage adds controls.
        /// </summary>
        private List<BaseControl> or = new List<BaseControl>();
        private List<BaseControl> nr = new List<BaseControl>();
        /// <summary>
        /// Dictionaries of the new model, used to check that a combo box value exists as an active
        /// item before it is copied.
        /// </summary>
        private List<DictionaryList> nrDictionaries = new List<DictionaryList>() ;
        TextWriterTraceListener ttl ;
        ConsoleTraceListener ctl ;
        /// <summary>
        /// oldReportPath and newReportPath must be set beforehand: the first names the filled
        /// report to read, and the second fixes the output folder and base name. Both templates
        /// must carry the SerializingTag checked here, or loading them yields null.
        /// </summary>
        public void ConvertOneFile() {
            newAffPath = Path.Combine(Application.StartupPath, @"ОКУД0420816_ОтчетОДеятельностиСельхозКПК_2_16_3_1.aff");
            oldAffPath = Path.Combine(Application.StartupPath, @"ОтчетОДеятельностиСельхозКПК_2_16_3_1.aff");

              oldAffReport = GetAffReportOneFile("ОтчетОДеятельностиСКПК", oldAffPath, oldAffListCache);
             // The deserializer reads these static references while loading, so they must be set
             // before LoadOldReport runs.
             EditorViewSerializer.oldReport = oldAffReport;
           currentAffreport = GetAffReportOneFile("ОтчетОДеятельностиСКПК", newAffPath, currentAffListCache);
            EditorViewSerializer.newReport = currentAffreport;
            currentAffreport.RunMode = ViewType.Editor;
            if (oldAffReport != null && currentAffreport != null) {
                LoadOldReport(oldAffReport, oldReportPath);
                ConvertNotDoAction(oldAffReport, currentAffreport);
                string convertedXml = SerializeReport(currentAffreport, "");
                // The output goes beside newReportPath with a suffix added to its base name, e.g.
                // a target of dir\a.xtdd gives dir\a plus the suffix plus .xtdd. The file at
                // newReportPath itself is not written.
                string convertedFileName = Path.Combine(Path.GetDirectoryName(newReportPath), Path.GetFileNameWithoutExtension(newReportPath) + "_конверт.xtdd");
                File.WriteAllText(convertedFileName, convertedXml);
            } else {
                throw new Exception(string.Format("Нет модели для отчета '{0}'", oldReportPath));
            }
        }

        public XtddConverterDialogForm() {
        }
        #region Convert НЕ Действие
        /// <summary>
        /// Copies the attachment and file references across and flattens both control trees. It
        /// then walks the old tree from its root with no page context, so first-level controls are
        /// matched by plain name.
        /// </summary>
        private void ConvertNotDoAction(Report oldReport, Report newReport)
        {
            nrDictionaries = newReport.MetaData.Dictionarys;
            newReport.AttachFile = oldReport.AttachFile;
            newReport.File = oldReport.File;
            or = oldReport.Children;
            nr = newReport.Children;
            orflat.Clear();
            nrflat.Clear();
            GetAllChildrenReport(or, orflat);
            GetAllChildrenReport(nr, nrflat);
            UpdateChildren(oldReport.Children);
        }
        
     	/// <summary>
     	/// Walks the old controls recursively and copies each value into its counterpart in nrflat.
     	/// Without a page context (newctrl null or not a Page), a counterpart is found by equal
     	/// Name. Inside a page created by GridAddedPage.NewPage, it is found by the old control's
     	/// SerializingTag plus the page-number suffix of the new page's name, limited to controls
     	/// whose RootPage is that page. Controls without a counterpart are skipped, and
     	/// SingleOrDefault throws if more than one control matches.
     	/// </summary>
     	private void UpdateChildren(List<BaseControl> controls, BaseControl newctrl = null) {
            foreach (BaseControl bc in controls) {
                if (bc is Page) {
                    if (newctrl != null && newctrl is Page) {
                        // A nested Page keeps the current page context, so its children still
                        // resolve against the added page.
                        UpdateChildren((bc as Page).Children, newctrl);
                    } else {
                        UpdateChildren((bc as Page).Children);
                    }
                } else if (bc is GridAddedPage) {
                    BaseControl np = null;
                    if (newctrl != null && newctrl is Page) {
                        np = nrflat.Where(pg => pg is GridAddedPage && pg.Name == bc.Name && pg.RootPage.Name == (newctrl as Page).Name).SingleOrDefault();
                    } else {
                        np = nrflat.Where(pg => pg is GridAddedPage && pg.Name == bc.Name).SingleOrDefault();
                    }
                    // Added pages that are missing from the new template are skipped together with
                    // all their content.
                    if (np == null) continue;
                    BaseControl npage = null;
                    if ((bc as GridAddedPage).Data != null)
                        (np as GridAddedPage).Data = (bc as GridAddedPage).Data.Copy();
                    // Each old page instance produces one new page, so the new added-page control
                    // ends up with as many pages as the old one had.
                    foreach (BaseControl pg in (bc as GridAddedPage).Pages) {
                        npage = (np as GridAddedPage).NewPage();
                        // NewPage adds controls to the new model, so the flat list is rebuilt from
                        // the root before the page's children are matched; otherwise the new
                        // page's controls would not be found.
                        nrflat.Clear();
                        GetAllChildrenReport(nr, nrflat);
                        UpdateChildren(pg.Children, npage);
                    }
                } else if (bc is GridAddedRow) {
                    BaseControl nc = null;
                    // Captures the trailing run of $-number groups in a page name, e.g. Section$2
                    // gives $2 and Section$1$3 gives $1$3. This suffix is appended to the old
                    // control's SerializingTag to get the name the control has on the new page.
                    Regex rx = new Regex(@"(?<pagenumber>(\$\d+)+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (newctrl != null && newctrl is Page) {
                        Match match = rx.Match((newctrl as Page).Name);
                        if (match.Success) {
                            string pagenumber = match.Groups["pagenumber"].ToString();
                            nc = nrflat.Where(g => g is GridAddedRow && g.Name == (bc.SerializingTag + pagenumber) && g.RootPage.Name == (newctrl as Page).Name).SingleOrDefault();
                      }
                    } else {
                        nc = nrflat.Where(g => g is GridAddedRow && g.Name == bc.Name).SingleOrDefault();
                    }
                    if (nc == null) continue;
                    // Tag is copied even when the old row holds no data. Data is copied with
                    // DataTable.Copy, so the two models do not share one table.
                    nc.Tag = bc.Tag;
                    if ((bc as GridAddedRow).Data != null) {
                        (nc as GridAddedRow).Data = (bc as GridAddedRow).Data.Copy();
                    }
                } else if (bc is Grid) {
                    BaseControl nc = null;
                    Regex rx = new Regex(@"(?<pagenumber>(\$\d+)+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (newctrl != null && newctrl is Page) {
                        Match match = rx.Match((newctrl as Page).Name);
                        if (match.Success) {
                            string pagenumber = match.Groups["pagenumber"].ToString();
                            nc = nrflat.Where(g => g is Grid && g.Name == (bc.SerializingTag + pagenumber) && g.RootPage.Name == (newctrl as Page).Name).SingleOrDefault();
                        }
                    } else {
                        nc = nrflat.Where(g => g is Grid && g.Name == bc.Name).SingleOrDefault();
                    }
                    if (nc == null) continue;
                    if ((bc as Grid).Data != null)
                        (nc as Grid).Data = (bc as Grid).Data.Copy();
                } else if (bc is SimpleLabel) {
                    BaseControl nc = null;
                    if (newctrl != null && newctrl is Page) {
                        // Labels are matched by the name of their parent page rather than by their
                        // own name, so at most one label per page in the new model can match
                        // without SingleOrDefault throwing.
                        nc = nrflat.Where(s => s is SimpleLabel && s.ParentPage.Name == bc.ParentPage.Name && s.RootPage.Name == (newctrl as Page).Name).SingleOrDefault();
                    } else {
                        nc = nrflat.Where(s => s is SimpleLabel && s.ParentPage.Name == bc.ParentPage.Name).SingleOrDefault();
                    }
                    if (nc == null) continue;
                    (nc as SimpleLabel).EditValue = (bc as SimpleLabel).EditValue;
                } else if (bc is SimpleEdit) {
                    BaseControl nc = null;
                    Regex rx = new Regex(@"(?<pagenumber>(\$\d+)+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (newctrl != null && newctrl is Page) {
                        Match match = rx.Match((newctrl as Page).Name);
                        if (match.Success) {
                            string pagenumber = match.Groups["pagenumber"].ToString();
                            // In page context this lookup is not limited to SimpleEdit, so the
                            // counterpart may be a combo box or another control type; the branches
                            // below decide what is copied.
                            nc = nrflat.Where(s => s.Name == (bc.SerializingTag + pagenumber) && s.RootPage.Name == (newctrl as Page).Name).SingleOrDefault();
                        }
                    } else {
                        nc = nrflat.Where(s => s is SimpleEdit && s.Name == bc.Name).SingleOrDefault();
                    }
                    if (nc == null) continue;
                    // A combo box counterpart takes the value only if the new model's dictionary
                    // for its Source holds exactly one active item whose Description equals the
                    // old value as text; otherwise it keeps its template value.
                    if (nc is ComboBox) {
                        string dct = (nc as ComboBox).Source.Name;
                        var dictionary = nrDictionaries.Where(d => d.Name == dct).SingleOrDefault();
                        if (dictionary != null && (bc as SimpleEdit).EditValue != null) {
                            var dli = dictionary.Items.Where(i => i.Active && i.Description == ((bc as SimpleEdit).EditValue).ToString()).SingleOrDefault();
                            if (dli != null) (nc as ComboBox).EditValue = (bc as SimpleEdit).EditValue;
                        }
                    } else if (nc is SimpleEdit) {
                        (nc as SimpleEdit).EditValue = (bc as SimpleEdit).EditValue;
                    }
                } else if (bc is ComboBox) {
                    BaseControl nc = null;
                    Regex rx = new Regex(@"(?<pagenumber>(\$\d+)+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (newctrl != null && newctrl is Page) {
                        Match match = rx.Match((newctrl as Page).Name);
                        if (match.Success) {
                            string pagenumber = match.Groups["pagenumber"].ToString();
                            nc = nrflat.Where(c => c is ComboBox && c.Name == ((bc as ComboBox).SerializingTag + pagenumber) && c.RootPage.Name == (newctrl as Page).Name).SingleOrDefault();
                        }
                    } else {
                        nc = nrflat.Where(c => c is ComboBox && c.Name == (bc as ComboBox).Name).SingleOrDefault();
                    }
                    if (nc == null) continue;
                    {
                        // Same dictionary check as for edits. When it passes, the caption is
                        // copied together with the value, so the two stay consistent.
                        string dct = (nc as ComboBox).Source.Name;
                        var dictionary = nrDictionaries.Where(d => d.Name == dct).SingleOrDefault();
                        if (dictionary != null && (bc as ComboBox).EditValue != null) {
                            var dli = dictionary.Items.Where(i => i.Active && i.Description == ((bc as ComboBox).EditValue).ToString()).SingleOrDefault();
                            if (dli != null) {
                                (nc as ComboBox).Caption = (bc as ComboBox).Caption;
                                (nc as ComboBox).EditValue = (bc as ComboBox).EditValue;
                            }
                        }
                    }
                    
                }
            }
        }
        
    	/// <summary>
    	/// Appends each control and then its descendants, in pre-order, to list. Page-like
    	/// containers contribute their Children, meta grids their tables, grids their columns, then
    	/// rows, then every row's cells, and added rows their columns.
    	/// </summary>
    	private void GetAllChildrenReport(List<BaseControl> report_children, List<BaseControl> list) {
            foreach (BaseControl child in report_children) {
                list.Add(child);
                if (child is Page || child is GridPage || child is MetaConrol || child is GridAddedPage)
                    GetAllChildrenReport(child.Children, list);
                if (child is MetaGrid)
                    GetAllChildrenReport((child as MetaGrid).Tables.ToList(), list);
                if (child is Grid) {
                    GetAllChildrenReport((child as Grid).Columns.ToList(), list);
                    GetAllChildrenReport((child as Grid).Rows.ToList(), list);
                    // Cells are added after all rows, so a grid with rows R1 and R2 gives the
                    // order: columns, R1, R2, cells of R1, cells of R2.
                    foreach (GridRow grow in (child as Grid).Rows)
                        GetAllChildrenReport(grow.Cells.ToList(), list);
                }
                if (child is GridAddedRow)
                    GetAllChildrenReport((child as GridAddedRow).Columns.ToList(), list);
            }
        }

        
     	/// <summary>
     	/// Rebuilds the data table of ctrl as a copy of the rows of tbls. Columns are recreated
     	/// from ctrl's own column list, then each source row is copied by position, so tbls must
     	/// not have more values per row than ctrl has columns.
     	/// </summary>
     	private void UpdateGridAddedRow(object ctrl, object tbls) {
        	GridAddedRow gar = (GridAddedRow)ctrl;
        	GridAddedRow gt = (GridAddedRow)tbls;
        	
        	if (gar.Data == null) {
        		gar.Data = new DataTable();
        	} else {
        		gar.Data.Columns.Clear();
        		gar.Data.Rows.Clear();
        	}
        	foreach (GridAddedRowColumn c in gar.Columns) {
        		// The column data type is the runtime type of the column control object, not the
        		// type of the values stored in it.
        		gar.Data.Columns.Add(new DataColumn(c.Name, c.GetType()));
        	}
        	foreach (DataRow ou in gt.Data.Rows) {
        		int ii = 0;
        		DataRow dro = gar.Data.NewRow();
        		gar.Data.Rows.Add(dro);
                foreach (object v in ou.ItemArray) {
                    dro[ii] = v;
                    ii++;
                }
        	}
        	// Marks all copied rows as unchanged so they do not count as pending additions.
        	gar.Data.AcceptChanges();
        }
     	
    	/// <summary>
    	/// Builds an editor around the report before serializing it, then returns the XML as a
    	/// string. A null report gives an empty string.
    	/// </summary>
    	private string SerializeReport(Report report, string xtddFileName)
        {
            if (report != null)
            {
                EditorView ev = GetEditor(report);
                torbetra.Common.Mediator.EditorViewSerializer serializer = new torbetra.Common.Mediator.EditorViewSerializer();
                MemoryStream stream = new MemoryStream();
                XmlWriterSettings settings = new XmlWriterSettings();
                // The output encoding comes from the report's serializer configuration.
                settings.Encoding = report.SerialaizerConfig.GetEncoding();
                settings.Indent = true;
                settings.OmitXmlDeclaration = false;
                XmlWriter writer = XmlWriter.Create(stream, settings);
                serializer.Serialize(writer, report, report.SerialaizerConfig);
                return UnicodeEncoding.UTF8.GetString(stream.ToArray());
            }
            else
                return string.Empty;
        }

    	/// <summary>
    	/// Creates an editor view with a mediator bound to the report, and switches the report to
    	/// editor mode before either serializer uses it.
    	/// </summary>
    	private EditorView GetEditor(Report report) {
            EditorView ev = new EditorView();
            EditorMediator mediator = new EditorMediator(ev, report, "");
            var iew = (IEditorWindow)mediator.View;
            report.RunMode = ViewType.Editor;                  
            mediator.Report = report;
            (iew as ITreeListWindow).Report = report;
            return ev;
        }
        
        /// <summary>
        /// Fills the given model in place with the values from the report file; the static config
        /// must be set before Deserialize is called.
        /// </summary>
        private void LoadOldReport(Report report, string file) {
            EditorView ev = GetEditor(report);
            EditorViewSerializer serializer = new EditorViewSerializer();
            EditorViewSerializer.config = report.SerialaizerConfig;
            serializer.Deserialize(this.CreateXmlReader(file), report, file);
        }

        /// <summary>
        /// Returns the model whose SerializingTag equals reportName from the .aff files at the top
        /// level of searchDir. A cache hit re-reads the cached file, giving a fresh model on each
        /// call. Otherwise, files already cached under other names are skipped, and the first match
        /// is cached and returned, or null if nothing matches.
        /// </summary>
        private Report GetAffReport(string reportName, string searchDir, Dictionary<string, string> cache) {
            if (cache.ContainsKey(reportName)) {
                return GetReport(cache[reportName]);
            } else {
                string[] files = Directory.GetFiles(searchDir, "*.aff",SearchOption.TopDirectoryOnly);
                foreach (string checkingFile in files) {
                    if (cache.Values.Contains(checkingFile)) continue;
                    using (var cfreader = new XmlTextReader(checkingFile)) {
                        Report report = new FormSerializer().Deserialize(cfreader, true);
                        if (report.SerializingTag == reportName) {
                            cache.Add(reportName, checkingFile);
                            return report;
                        }
                    }
                }
                return null;
            
            }
        }
        /// <summary>
        /// Ищет отчет по шаблону. Файл уже известен, так что в цикле не идем
        /// </summary>
        /// <param name="reportName">Ищем по SerializingTag</param>
        private Report GetAffReportOneFile(string reportName, string affFile, Dictionary<string, string> cache) {
            // On a cache hit, affFile is ignored and the cached path is read again. A file whose
            // tag differs is not cached, so the next call reads it again.
            if (cache.ContainsKey(reportName)) {
                return GetReport(cache[reportName]);
            } else {
                using (var cfreader = new XmlTextReader(affFile)) {
                	Report report = new FormSerializer().Deserialize(cfreader, true);
                    if (report.SerializingTag == reportName) {
                        cache.Add(reportName, affFile);
                        return report;
                    }
                }
                return null;            
            }
        }

        /// <summary>
        /// Deserializes a model from the given .aff file without any tag check.
        /// </summary>
        private Report GetReport(string file) {
            
            using (var cfreader = new XmlTextReader(file)) {
                return new FormSerializer().Deserialize(cfreader, true);
            }
        }

        /// <summary>
        /// Opens the report file, skipping comments, whitespace and processing instructions.
        /// </summary>
        private XmlReader CreateXmlReader(string fileName)
        {
            var reader = XmlReader.Create(fileName, new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true
            });
            // The two reads move past the first node. When the file begins with an XML
            // declaration, this leaves the reader on the root element for Deserialize.
            reader.Read();
            reader.Read();
            return reader;
        }

		#endregion
		/// <summary>
		/// Clears the working lists and resets the static report references, so the deserializer no
		/// longer refers to the models from this conversion.
		/// </summary>
		public void Dispose()
		{
			orflat.Clear();
			nrflat.Clear();
			or.Clear();
			nr.Clear();
	        nrDictionaries.Clear() ;
	        EditorViewSerializer.oldReport = null;
	        EditorViewSerializer.newReport = null;
		}
    }
}
