/*
 * Converts an editor form model, a Page or Report tree of controls, to XML and back. Writing
 * starts at SerPage, which emits the page element and hands its controls to SerControls;
 * SerControls sends each control to a writer for its type and recurses into nested pages. Reading
 * mirrors this through DeserPage and DeserControls, walking the model's controls in list order and
 * reading a control only when the reader sits on its tag, so the writer's order and the reader's
 * order must stay the same. Loading a file first picks candidate models from the application
 * config by the root element name and its appVersion attribute, and tries each one until one
 * parses. Every reader and writer method uses the static config for namespaces and the version, so
 * config must be set before any of them run.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using torbetra.Common.ControlModel;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Utils;
using torbetra.Common.Validator;
using torbetra.Common.View;
using DevExpress.XtraRichEdit;
using torbetra.Common.Serializer;
using System.Linq;
using System.Data;
using ComboBox = torbetra.Common.ControlModel.ComboBox;
using MemoEdit = torbetra.Common.ControlModel.MemoEdit;

namespace torbetra.Common.Mediator
{
    public class EditorViewSerializer
    {
        /// <summary>
        /// Shared by every instance and by the static ReadDictionaryListItem. Serialize(writer,
        /// report, config) sets it, and Deserialize(FileName, editor) sets it from each candidate
        /// model, so the last assignment decides which namespaces all later reads and writes use.
        /// </summary>
        public static EditorViewSerializerConfig config;
        /// <summary>
        /// Created lazily, and only in Deserialize(string, Page), from the first file name that
        /// overload receives.
        /// </summary>
        private EditorViewAlternateSerializer alternateSerializer;

        public EditorViewSerializer()
        {
        }
        
        #region Print
        /// <summary>
        /// Serializes with a freshly constructed default config instead of one taken from the
        /// report.
        /// </summary>
        public void Serialize(XmlWriter writer, Page report)
        {
            // This local shadows the static field; the overload below copies it into the static
            // field before any element is written.
            EditorViewSerializerConfig config = new EditorViewSerializerConfig();
            this.Serialize(writer, report, config);
        }
        
        /// <summary>
        /// Writes the whole report, then flushes and closes the writer. The writer is finished
        /// here, so the caller cannot append anything after this call.
        /// </summary>
        public void Serialize(XmlWriter writer, Page report, EditorViewSerializerConfig config)
        {
            // Must happen before SerPage, because WriteStartElement and the root attributes read
            // the prefix, namespaces and version from the static field.
            EditorViewSerializer.config = config;
            this.SerPage(writer, report, report.Children);
            writer.Flush();
            writer.Close();
        }
        #endregion // Print

        /// <summary>
        /// Loads a saved file into a new model. FindModel returns the candidate models; each one is
        /// prepared for editor mode and given a full parse with its own reader. The first candidate
        /// that parses without an exception is returned. If none parse, or none match, a message
        /// box is shown and null is returned.
        /// </summary>
        public Report Deserialize(string FileName, EditorMediator editor)
        {
            bool deserialized = true;
            // FindModel reads only the root element name and its appVersion attribute to choose
            // candidates; the controls are parsed later.
            Report[] models = this.FindModel(new System.IO.FileInfo(FileName));
            // The count is zero when no config entry matches or when every matching model file
            // failed to load.
            if (models != null && models.Count() != 0)
            {
                foreach (Report report in models)
                {
                    // Handlers and default values are set up before parsing so the readers find
                    // sources and defaults already in place on the controls.
                    report.InitSouceMetaControlHandler();
                    report.InitialDefaultValues();
                    report.AttachFileIsMandatoryGenericState = report.AttachFileIsMandatory;
                    // dependantControls is a static member of EditorMediator, so it is
                    // re-initialised for each candidate in turn.
                    EditorMediator.dependantControls.Init(report);
                    report.RunMode = ViewType.Editor;
                    // Sets the static config from this candidate, so the namespace checks in the
                    // readers use this model's namespaces during the attempt below.
                    config = report.SerialaizerConfig;
                    report.InitialDefaultValues();

                    // Each attempt opens a fresh reader, because Deserialize(XmlReader, ...)
                    // closes the reader it is given on both success and failure.
                    deserialized = this.Deserialize(this.CreateXmlReader(FileName), report, FileName);
                    if (deserialized)
                    {
                        // The first model that parses wins and later candidates are never tried.
                        // For example, with two matching models where the first throws partway
                        // through, the second is parsed and returned.
                        return report;
                    }
                }
                // Reached only when every candidate failed, because a successful parse returns
                // from inside the loop.
                if (!deserialized)
                {
                    MessageBox.Show("Данный документ не может быть открыт, так как модель данных не соответствует отчету", "Загрузка отчета", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                }
            }
            else
            {
                MessageBox.Show("Ни одна модель данных не соответствует отчету", "Загрузка отчета", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Both failure paths end here, so callers must handle a null result.
            return null;
        }

        /// <summary>
        /// Opens the file and moves to the root element, so callers can read the root's LocalName
        /// and attributes straight away.
        /// </summary>
        private XmlReader CreateXmlReader(string fileName)
        {
            // Whitespace, comments and processing instructions are skipped because the readers
            // compare reader.LocalName with expected tags right after each Read call; a whitespace
            // node there would have an empty name, and every control would look absent.
            XmlReader reader = XmlReader.Create(fileName, new XmlReaderSettings()
            {
                IgnoreComments = true, 
                IgnoreWhitespace = true, 
                IgnoreProcessingInstructions = true
            });
            while (reader.NodeType != XmlNodeType.Element)
                reader.Read();
            return reader;
        }

        /// <summary>
        /// Parses the file into report and reports success instead of throwing. The reader is
        /// closed on both paths, so the caller must not reuse it.
        /// </summary>
        public bool Deserialize(XmlReader reader, Page report, string fileName)
        {
            bool deserialized = true;
            if (this.alternateSerializer == null)
            {
            }
            try
            {
                // The reader is expected to be on the root element, as CreateXmlReader leaves it.
                this.DeserPage(reader, report, report.Children);
                reader.Close();
            }
            catch (Exception)
            {
                // Any exception counts as a model mismatch, including an XmlException from a tag
                // or namespace that does not match.
                deserialized = false;
                reader.Close();
            }
            return deserialized;
        }
        
        /// <summary>
        /// Parses into an existing report, but reports failure by showing the exception message and
        /// then a second message box, and returns nothing. The reader is disposed by the using
        /// statement.
        /// </summary>
        public void Deserialize(string fileName, Page report)
        {
            if (this.alternateSerializer == null)
            {
                this.alternateSerializer = new EditorViewAlternateSerializer(fileName);
            }
            try
            {
                using (XmlReader reader = this.CreateXmlReader(fileName))
                    this.DeserPage(reader, report, report.Children);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                MessageBox.Show("Данный документ не может быть открыт, так как модель данных не соответствует отчету", "Загрузка отчета", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Selects config model entries whose Tag is a substring of the root element name. For all
        /// but one special root name, the entry's Version must also equal the file's appVersion.
        /// Each selected model file is loaded with FormSerializer and stamped with the entry's
        /// version. Files that throw while loading are skipped, so the result can be empty but is
        /// never null.
        /// </summary>
        private Report[] FindModel(FileInfo file)
        {
            using (XmlReader reader = CreateXmlReader(file.FullName))
            {
                // CreateXmlReader leaves the reader on the root element, so LocalName is the
                // report's root tag.
                String reportName = reader.LocalName;
                // GetAttribute returns null when the attribute is missing; the version-checked
                // branch then matches only entries whose Version is also null.
                String reportVersion = reader.GetAttribute("appVersion");
                reader.Close();
                FormSerializer Ser = new FormSerializer();
                List<ModelConfig.ModelInfo> lstModelInfo = new List<ModelConfig.ModelInfo>();
                ModelConfig.ModelInfoSearcher searcher = new ModelConfig.ModelInfoSearcher(reportName, "", reportVersion, reportName);
                lstModelInfo = AppGlobal.Instance.Config.ListModelInfo.Where(mi =>
                {
                    // For this one root name the version is ignored. An entry with a matching Tag
                    // and Version "2" is accepted for a file with appVersion "3", while any other
                    // root name would reject it.
                    if (reportName == "Уведомление")
                    {
                        // Contains matches substrings: a Tag of "Form" matches a root named
                        // "FormA". Entries keep their config-list order, and that order decides
                        // which candidate Deserialize tries first.
                        if (reportName.Contains(mi.Tag))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (reportName.Contains(mi.Tag) && mi.Version == reportVersion)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }


                }
                        ).ToList();
                var models = new List<Report>();
                foreach (var item in lstModelInfo)
                {
                    using (XmlTextReader modelReader = new XmlTextReader(item.Path))
                    {
                        try
                        {
                            FormSerializer serializer = new FormSerializer();
                            Report model = serializer.Deserialize(modelReader, true);
                            // Records which config entry's version produced this model.
                            model.ModelVersionNumber = item.Version;
                            models.Add(model);
                        }
                        catch
                        {
                        }
                    }
                }
                return models.ToArray();
            }
        }

        private ScrollableControl GetPage(IEditorWindow form, Page page)
        {
            return form.GetPage(page);
        }

        /// <summary>
        /// Cuts the name at the first '$'. For example, "Page$2" becomes "Page", "Page" is returned
        /// unchanged, and "$x" becomes an empty string.
        /// </summary>
        public static string getCorrectName(string name)
        {
            string correctName = name;
            int pos = correctName.IndexOf('$');
            if (pos != -1)
            {
                correctName = correctName.Remove(pos);
            }
            return correctName;
        }

        /// <summary>
        /// Every element written through this helper gets the prefix and namespace from the static
        /// config, which is the namespace the readers pass to ReadStartElement.
        /// </summary>
        private void WriteStartElement(XmlWriter writer, string localName)
        {
            writer.WriteStartElement(EditorViewSerializer.config.namespace_av_prefix, localName, EditorViewSerializer.config.namespace_av);
        }

        /// <summary>
        /// Writes Code, Description and Active as three sibling elements in that order.
        /// ReadDictionaryListItem depends on this order when it reads them back.
        /// </summary>
        private void WriteDictionaryListItem(XmlWriter writer, DictionaryListItem item)
        {
            WriteStartElement(writer, DictionaryListItem.Code_tag);
            writer.WriteValue(item.Code);
            writer.WriteEndElement();
            WriteStartElement(writer, DictionaryListItem.Description_tag);
            writer.WriteValue(item.Description);
            writer.WriteEndElement();
            WriteStartElement(writer, DictionaryListItem.Active_tag);
            writer.WriteValue(item.Active);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reader must be on the Code element, or ReadElementContentAsString throws. Description
        /// and Active are optional and default to an empty string and true. For example, a Code of
        /// "5" followed by an Active of false gives Code "5", Description "" and Active false. The
        /// reader is left on whatever node follows.
        /// </summary>
        public static DictionaryListItem ReadDictionaryListItem(XmlReader reader)
        {

            string code = reader.ReadElementContentAsString(DictionaryListItem.Code_tag, config.namespace_av);
            string description = "";
            // Reading the previous element moved the reader past its end tag, so LocalName now
            // names the next sibling, or the parent's end tag.
            if (reader.LocalName == DictionaryListItem.Description_tag)
                description = reader.ReadElementContentAsString(DictionaryListItem.Description_tag, config.namespace_av);
            bool active = true;
            if (reader.LocalName == DictionaryListItem.Active_tag)
                active = reader.ReadElementContentAsBoolean(DictionaryListItem.Active_tag, config.namespace_av);
            return new DictionaryListItem() { Code = code, Description = description, Active = active };
        }

        private void WriteLog(string s)
        {
        }

        #region Сериализация PageNew

        /// <summary>
        /// Writes a page element with its controls inside. A page is skipped entirely when its
        /// panel is not shown, when its tree-list item is missing or hidden, or when it is removed;
        /// DeserPage then finds no element and treats the page as absent.
        /// </summary>
        protected void SerPage(XmlWriter writer, Page page, List<BaseControl> controls)
        {
            if (!(page.IsShownPanel && page.tlItem != null && page.tlItem.Visible) || page.IsRemoved)
                return;
            
            // Only the root Report gets the namespace declarations, the appVersion and externalId
            // attributes, and the optional Files block, all written before any control.
            if (page is Report)
            {
                writer.WriteStartElement(EditorViewSerializer.config.namespace_av_prefix, page.SerializingTag, EditorViewSerializer.config.namespace_av);
                // FindModel reads this attribute back to choose the matching model version when
                // the file is loaded.
                writer.WriteAttributeString("appVersion", config.appVersion);
                // Namespace declarations are written as ordinary xmlns attributes so the prefixes
                // are declared on the root element.
                writer.WriteAttributeString("xmlns", "xserializer", null, EditorViewSerializer.config.namespace_xserializer);
                writer.WriteAttributeString("externalId", (page as Report).guid);
                writer.WriteAttributeString("xmlns", "xsi", null, EditorViewSerializer.config.namespace_xsi);
                writer.WriteAttributeString("xmlns", "av", null, EditorViewSerializer.config.namespace_av);
                writer.WriteAttributeString("xsi", "schemaLocation", null, config.namespace_schemaLocation);
                // The Files block is written only when attaching is enabled and at least one file
                // exists. DeserFile expects it right after the root start tag.
                if ((page as Report).AttachFile)
                {
                    if ((page as Report).File.Count > 0)
                    {
                        WriteStartElement(writer, "Files");
                        for (int i = 0; i < (page as Report).File.Count; i++)
                        {
                            // Each file becomes an element named by its Tag, with a Name attribute
                            // and the Data value as its text.
                            WriteStartElement(writer, (page as Report).File[i].Tag);
                            writer.WriteAttributeString("Name", (page as Report).File[i].Name);
                            writer.WriteValue((page as Report).File[i].Data);
                            
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }
            }
            else
                WriteStartElement(writer, getCorrectName(page.SerializingTag));
            SerControls(writer, controls);
            writer.WriteEndElement();

        }

        /// <summary>
        /// Each check below is a separate if, so a control whose runtime type passes several checks
        /// is written by each matching writer. Link controls are never written. Output follows the
        /// list order, and the readers rely on that order.
        /// </summary>
        private void SerControls(XmlWriter writer, List<BaseControl> controls)
        {
            foreach (var ctrl in controls)
            {
                if (ctrl is Link) continue;

                //страница формы(уведомлений)
                if (ctrl is Page)
                {
                    // Nested pages recurse; SerPage itself decides whether the page is written at
                    // all.
                    this.SerPage(writer, ctrl as Page, ctrl.Children);
                }

                if (ctrl is SimpleEdit)
                {
                   this.SerSimpleEdit(ctrl as SimpleEdit, writer);
                }

                if (ctrl is MemoEdit)
                    this.SerMemoEdit(ctrl as MemoEdit, writer);
                if (ctrl is SimpleRichEdit)
                    this.SerRichEdit(ctrl as SimpleRichEdit, writer);
                if (ctrl is Grid)
                    this.SerGrid(ctrl as Grid, writer);
                if (ctrl is GridAddedRow)
                    this.SerGridAddedRow((GridAddedRow)ctrl, writer);
                if (ctrl is GridAddedPage)
                    this.SerGridAddedPage(ctrl as GridAddedPage, writer);
                if (ctrl is ComboBox)
                    this.SerComboBox(writer, ctrl);
                if (ctrl is MetaGrid)
                    this.SerMetaGrid(ctrl as MetaGrid, writer);
                // Meta controls write no element of their own; when visible, their children are
                // written in place inside the current element.
                if (ctrl is MetaConrol)
                {
                    if ((ctrl as MetaConrol).Visible) // если мета-контрол есть на форме, то сериализуем его, иначе - нет
                        this.SerControls(writer, (ctrl as MetaConrol).Children);
                }
            }
        }

        /// <summary>
        /// Registers an error provider for mandatory fields. A non-empty value is written as an
        /// element. An empty value becomes an empty element only when the field is mandatory;
        /// otherwise nothing is written and the reader leaves the control unset.
        /// </summary>
        private void SerSimpleEdit(SimpleEdit ctrl, XmlWriter writer)
        {
            if (ctrl.IsMandatoryToFill)
            {
                ValidationCollection.AddProvider(ctrl, new DXErrorProvider());
            }
            

            // Empty here means a null value or a value whose ToString gives an empty string.
            if (!(ctrl.EditValue == null || ctrl.EditValue.ToString() == string.Empty))
            {
                if (ctrl.DataType == SimpleDataType.Bool)
                {
                    // Returning before WriteStartElement means nothing is opened, so no end tag is
                    // left unmatched when a Bool editor holds the boxed integer 1.
                    if (ctrl.EditValue.Equals(1)) return; //костыль!!!
                    WriteStartElement(writer, ctrl.SerializingTag);
                    // In yes/no mode YesNoClass writes the content inside the element; otherwise
                    // the value is written as an XML boolean, true or false.
                    if (ctrl.boolSerializationType == BoolSerializtionType.yesno)
                    {
                        YesNoClass yesNo = new YesNoClass(config.namespace_av, (bool)ctrl.EditValue);
                        yesNo.WriteXml(writer);
                    }
                    else
                    {
                        writer.WriteValue((bool)ctrl.EditValue);
                    }
                }
                else if (ctrl.DataType == SimpleDataType.DateTime)
                {
                    WriteStartElement(writer, ctrl.SerializingTag);
                    // Dates are formatted by EditorViewSerializerHelper.DateToStr, not by the
                    // writer's own DateTime formatting.
                    writer.WriteValue(EditorViewSerializerHelper.DateToStr(ctrl.EditValue));
                }
                else
                {
                    WriteStartElement(writer, ctrl.SerializingTag);
                    writer.WriteValue(ctrl.EditValue);
                }
                writer.WriteEndElement();
            }
            else
            {
                // A mandatory field left empty is written as an empty element, so the field is
                // still present in the file.
                if (ctrl.IsMandatoryToFill)
                {
                    WriteStartElement(writer, ctrl.SerializingTag);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Unlike SerSimpleEdit, an empty memo writes no element even when it is mandatory.
        /// </summary>
        private void SerMemoEdit(MemoEdit ctrl, XmlWriter writer)
        {
            if (!(ctrl.EditValue == null || ctrl.EditValue.ToString() == string.Empty))
            {
                WriteStartElement(writer, ctrl.SerializingTag);
                writer.WriteValue(ctrl.EditValue);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Turns the plain text into an RTF document through a RichEditControl saved to a temp
        /// file, reads the file back and writes its bytes as Base64. DeserSimpleRichEdit reverses
        /// these steps. Every call overwrites the same file in the application's temp folder.
        /// </summary>
        private void SerRichEdit(SimpleRichEdit ctrl, XmlWriter writer)
        {
            if (!(ctrl.EditValue == null || ctrl.EditValue.ToString() == string.Empty))
            {
                string strPath = System.IO.Path.Combine(Config.GetAppPath(), "temp");
                if (!System.IO.Directory.Exists(strPath))
                    System.IO.Directory.CreateDirectory(strPath);

                string fName = System.IO.Path.Combine(strPath, @"RichEditData.rtf");
                RichEditControl richEditControl = new DevExpress.XtraRichEdit.RichEditControl();
                // Only plain text is put into the control, so the RTF holds no formatting from the
                // editor, only the RTF wrapping around the text.
                richEditControl.Text = ctrl.EditValue.ToString();

                richEditControl.SaveDocument(fName, DevExpress.XtraRichEdit.DocumentFormat.Rtf);

                FileStream fileStream = new FileStream(fName, FileMode.Open, FileAccess.Read);

                byte[] bufferArray = new byte[(int)fileStream.Length];

                fileStream.Read(bufferArray, 0, Convert.ToInt32(fileStream.Length));

                // The line breaks Base64FormattingOptions inserts are ignored by
                // Convert.FromBase64String when the value is read back.
                string fileContents = System.Convert.ToBase64String(bufferArray, Base64FormattingOptions.InsertLineBreaks);

                fileStream.Close();

                WriteStartElement(writer, ctrl.SerializingTag);

                writer.WriteValue(fileContents);
                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// The grid element is always written, even when it has no cells. The provider is
        /// registered for mandatory grids.
        /// </summary>
        private void SerGrid(Grid grid, XmlWriter writer)
        {
            if (grid.IsMandatoryToFill)
            {
                ValidationCollection.AddProvider(grid, new DXErrorProvider());
            }
            WriteStartElement(writer, grid.SerializingTag);
            SerGridBody(grid, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one element per model row, and inside it one element per column whose value is
        /// not empty. Empty cells produce no element at all. Values come from grid.Data by
        /// position, so a non-null Data needs at least as many rows and columns as the model. When
        /// Data is null, every row is written as an empty element.
        /// </summary>
        private void SerGridBody(Grid grid, XmlWriter writer)
        {
            for (int RowId = 0; RowId < grid.Rows.Count; RowId++)
            {

                WriteStartElement(writer, grid.Rows[RowId].SerializingTag);
                for (int ColIndex = 0; ColIndex < grid.Columns.Count; ColIndex++)
                {
                    object value = null;
                    object cellData = (grid.Data == null ? null : grid.Data.Rows[RowId][ColIndex]);
                    string val = cellData != null ? cellData.ToString() : string.Empty;
                    if (string.IsNullOrEmpty(val))
                    {
                        continue;
                    }
                    WriteStartElement(writer, grid.Rows[RowId].Cells[ColIndex].SerializingTag);
                    // List cells are written as the matching source item's Code, Description and
                    // Active. A code that is not in Source leaves the cell element empty.
                    if (grid.Rows[RowId].Cells[ColIndex].Type == GridCellType.List)
                    {
                        
                         if (!string.IsNullOrEmpty(val))
                         {
                             DictionaryListItem item =  grid.Rows[RowId].Cells[ColIndex].Source.Items.Where(y => y.Code == val).FirstOrDefault();
                             if (item != null)
                             {
                                 WriteDictionaryListItem(writer, item);
                             }
                         }
                         writer.WriteEndElement();
                         continue;
                    }

                    switch (grid.Rows[RowId].Cells[ColIndex].Type)
                    {
                        case GridCellType.Label:
                        case GridCellType.String:
                            value = val;
                            break;
                        case GridCellType.Check:
                            // In yes/no mode YesNoClass writes the content directly. "True", which
                            // is how a DataTable bool converts to text, gives true; any other text
                            // gives false.
                            if (grid.Rows[RowId].Cells[ColIndex].boolSerializationType == BoolSerializtionType.yesno)
                            {

                                YesNoClass yesNo = new YesNoClass(config.namespace_av, val == "True");
                                yesNo.WriteXml(writer);
                                break;
                            }
                            else
                            {
                                bool b;
                                // Text that does not parse as a bool writes nothing, which leaves
                                // an empty cell element.
                                if (bool.TryParse(val, out b))
                             writer.WriteValue(b);
                            }
                            break;
                        case GridCellType.Date:
                            DateTime dt;
                            // Parsed with the current culture. Text that does not parse leaves
                            // value null, so the cell element stays empty.
                            if (DateTime.TryParse(val, out dt))
                                value = EditorViewSerializerHelper.DateToStr(dt);
                            break;
                        case GridCellType.Double:
                            // Doubles stay as text with spaces removed and dots turned into
                            // commas. For example, "1 234.5" is written as "1234,5".
                            // SerGridAddedRowBody instead writes a parsed double.
                            val = val.Replace(" ", "");
                            val = val.Replace('.', ',');
                            value =  val;
                            break;
                        case GridCellType.Integer:
                            long l;
                             if (long.TryParse(val, out l))

                              value = l;
                            break;
                        default:
                            break;
                    }


                    // Check cells are skipped here because the switch above already wrote their
                    // content. Null values are skipped too, which leaves the element empty.
                    if (!((grid.Rows[RowId].Cells[ColIndex].Type == GridCellType.Check) || (value == DBNull.Value) || (value == null))) writer.WriteValue(value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Same wrapper as SerGrid, but the rows come from Data rather than from a fixed list of
        /// model rows.
        /// </summary>
        private void SerGridAddedRow(GridAddedRow grid, XmlWriter writer)
        {
            if (grid.IsMandatoryToFill)
            {
                ValidationCollection.AddProvider(grid, new DXErrorProvider());
            }
            WriteStartElement(writer, grid.SerializingTag);

            SerGridAddedRowBody(grid, writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one SerializingRowTag element per Data row, so the row count follows the data.
        /// Cells are matched to columns by position through columnIndex, which must be incremented
        /// on every path, including each continue, or later columns would read the wrong cells.
        /// </summary>
        private void SerGridAddedRowBody(GridAddedRow grid, XmlWriter writer)
        {
            // With no data the grid element is left empty.
            if (grid.Data == null) return;
                for (int rowIndex = 0; rowIndex < grid.Data.Rows.Count; rowIndex++)
                {
                WriteStartElement(writer, grid.SerializingRowTag);

                    int columnIndex = 0;
                    foreach (var column in grid.Columns)
                    {
                        object value = null;
                        object cellData = grid.Data.Rows[rowIndex][columnIndex];
                        string val = cellData != null ? cellData.ToString() : string.Empty;
                        if (string.IsNullOrEmpty(val))
                        {
                            columnIndex++;
                            continue;
                        }
                        WriteStartElement(writer, column.SerializingTag);
                        if (column.Type == GridCellType.List)
                        {
                            if (!string.IsNullOrEmpty(val))
                            {
                                DictionaryListItem item = column.Source.Items.Where(i => i.Code == val).FirstOrDefault();
                                if (item != null)
                                {
                                    WriteDictionaryListItem(writer, item);
                                }
                                
                            }
                            writer.WriteEndElement();
                            columnIndex++;
                            continue;
                        }
                        switch (column.Type)
                        {
                            case GridCellType.Label:
                            case GridCellType.String:
                                value = val;
                                break;
                            case GridCellType.Check:
                                if (column.boolSerializationType == BoolSerializtionType.yesno)
                                {
                                    YesNoClass yesNo = new YesNoClass(config.namespace_av, val == "True");
                                    yesNo.WriteXml(writer);
                                }
                                else
                                {
                                    bool b;
                                    if (bool.TryParse(val, out b))
                                        writer.WriteValue(b);
                                }
                                break;
                            case GridCellType.Date:
                                DateTime dt;
                                if (DateTime.TryParse(val, out dt))
                                    value = EditorViewSerializerHelper.DateToStr(dt);
                                break;

                            case GridCellType.Double:
                                double dbl;
                                // Parsed with the current culture and written as an XML double.
                                // For example, "1,5" under a comma culture is written as 1.5.
                                if (double.TryParse(val, out dbl))
                                    value =  dbl;
                                break;
                            case GridCellType.Integer:
                                long l;
                                if (long.TryParse(val, out l))
                                    value = l;
                                break;
                            default:
                                break;
                        }


                        if (!(column.Type == GridCellType.Check || value == DBNull.Value || value == null)) writer.WriteValue(value);

                        writer.WriteEndElement();
                        columnIndex++;
                    }
                    writer.WriteEndElement();
                }

            
        }

        /// <summary>
        /// Writes the added pages inside the grid element. Children[0] is not written:
        /// DeserGridAddedPage uses its tag to recognise page elements and fills pages from index 1
        /// onward.
        /// </summary>
        private void SerGridAddedPage(GridAddedPage grid, XmlWriter writer)
        {
            WriteStartElement(writer, grid.SerializingTag);

            for (int i = 1; i < grid.Children.Count; i++)
            {
                // SerPage may still skip a page that is hidden or removed.
                this.SerPage(writer, grid.Children[i] as Page, grid.Children[i].Children);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the bodies of all tables one after another inside a single element, with no
        /// wrapper per table. DeserMetaGrid reads them back in the same Tables order. Tables that
        /// are neither Grid nor GridAddedRow write nothing.
        /// </summary>
        private void SerMetaGrid(MetaGrid grid, XmlWriter writer)
        {
            WriteStartElement(writer, grid.SerializingTag);
            foreach (var table in grid.Tables)
            {
                Console.WriteLine("grid {0} children {1}", grid, table);

                if (table is Grid)
                    SerGridBody(table as Grid, writer);
                else if (table is GridAddedRow)
                    SerGridAddedRowBody(table as GridAddedRow, writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Always writes an element for the combo. A null or DBNull value gives an empty element;
        /// otherwise the element holds the selected item's Code, Description and Active.
        /// </summary>
        private void SerComboBox(XmlWriter writer,BaseControl ctrl)
        {
            if (((ComboBox)ctrl).IsMandatoryToFill)
            {
                ValidationCollection.AddProvider(ctrl as ComboBox, new DXErrorProvider());
            }

            if (!(ctrl.EditValue == null || ctrl.EditValue == DBNull.Value))
            {
                WriteStartElement(writer, ctrl.SerializingTag);
                // EditValue may hold a DictionaryListItem directly. It may instead hold a
                // torbetraComboBoxItem, whose ID is then looked up among the Source items by Code.
                DictionaryListItem item = ctrl.EditValue as DictionaryListItem;
                // The unbraced if below is the body of this if, so the lookup runs only when
                // EditValue is not already a DictionaryListItem.
                if (item==null)
                if ( (ctrl as ComboBox).Items.Count > 0 &&
                    ctrl.EditValue is torbetraComboBoxItem)
                {
                     torbetraComboBoxItem comboItem = ctrl.EditValue as torbetraComboBoxItem;

                     item = (ctrl as ComboBox).Source.Items.Where(x => x.Code == comboItem.ID).FirstOrDefault();
                }
                
                WriteDictionaryListItem(writer, item);
                writer.WriteEndElement();
            }
            else
            {
                WriteStartElement(writer, ctrl.SerializingTag);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Десериализация PageNew

        /// <summary>
        /// When the reader is not on this page's tag, the page is treated as absent and the reader
        /// is not moved. An absent or empty page is hidden unless it is mandatory. A non-empty page
        /// is shown, its controls are read, and its end tag is consumed.
        /// </summary>
        private void DeserPage(XmlReader reader, Page page, List<BaseControl> controls)
        {
            // Captured before ReadStartElement, because afterwards the reader is on the next node.
            bool emptyElement = reader.IsEmptyElement;
            string tagName = getCorrectName(page.SerializingTag);
            if (reader.LocalName != tagName)
            {
                if(!page.IsMandatoryToFill)
                    page.IsShownPanel = false;
            }
            else
            {
                // Throws XmlException when the element's namespace differs from
                // config.namespace_av. Within Deserialize(XmlReader, ...) that fails the whole
                // candidate model.
                reader.ReadStartElement(tagName, config.namespace_av);
                if (emptyElement)
                {
                    if (!page.IsMandatoryToFill)
                    {
                        page.IsShownPanel = false;
                    }
                }
                else
                {
                    page.IsShownPanel = true;
                    if (page is Report)
                    {
                        if ((page as Report).AttachFile)
                        {
                            // Files are read first because SerPage writes them before any control.
                            DeserFile(reader, page);
                        }
                    }

                    DeserControls(reader, page, controls);
                    // An XmlException from ReadEndElement, for example an unread element still
                    // before the end tag, propagates and fails the load. Any other exception skips
                    // the current node instead.
                    try
                    {
                        reader.ReadEndElement();
                    }
                    catch (XmlException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        reader.Skip();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the optional Files block: each File element's first attribute gives the file name
        /// and its text gives the data. The report's File list is always replaced, with an empty
        /// list when there is no block. Only elements named "File" are read; an element with
        /// another name ends the loop.
        /// </summary>
        private void DeserFile(XmlReader reader, Page page)
        {
            List<torbetra.Common.ControlModel.FileList> files = new List<FileList>();
          
            bool emptyElement = reader.IsEmptyElement;
            if (reader.LocalName == "Files")
            {
                reader.ReadStartElement();
                while (reader.LocalName =="File")
                {
                    // The first attribute is used as the name; SerPage writes Name as the only
                    // attribute on each file element.
                    string fileName = reader.GetAttribute(0).ToString(); 
                    reader.ReadStartElement();
                    emptyElement = reader.IsEmptyElement;
                    
                    if (!emptyElement)
                    {
                        // Arguments are evaluated left to right, so LocalName is read after
                        // ReadContentAsString has moved the reader to the end tag and names the
                        // File element.
                        files.Add(new FileList(fileName, reader.ReadContentAsString(), reader.LocalName));
                    }
                    reader.ReadEndElement();
                }
                reader.ReadEndElement();
            }
            (page as Report).File = files;
        }

        /// <summary>
        /// Walks the model's controls in order and reads a control only when the reader is on its
        /// tag. A missing control is skipped without moving the reader, so the next control is
        /// compared against the same element.
        /// </summary>
        private void DeserControls(XmlReader reader, Page page, List<BaseControl> controls)
        {
            foreach (BaseControl ctrl in controls)
            {
                if (ctrl is Link) continue;

                if (ctrl is Page)
                {
                    // DeserPage checks the page's tag itself; afterwards the page falls through to
                    // the tag test below like any other control.
                    this.DeserPage(reader, ctrl as Page, ctrl.Children);
                }

                if (ctrl is MetaConrol)
                {
                    // Meta controls have no element of their own; their children are read at the
                    // current level, under the same page.
                    DeserControls(reader, page, (ctrl as MetaConrol).Children);
                }
                else if (reader.LocalName != ctrl.SerializingTag &&
                         reader.LocalName != ctrl.AlternativeSerializingTag) continue;

                if (ctrl is SimpleEdit)
                {
                    this.DeserSimpleEdit(reader, ctrl);
                }

                if (ctrl is SimpleRichEdit)
                {
                    this.DeserSimpleRichEdit(reader, ctrl as SimpleRichEdit);
                }

                if (ctrl is MemoEdit)
                {
                    this.DeserMemoEdit(reader,page, ctrl);
                }

                if (ctrl is Grid)
                {
                    this.DeserGrid(reader, ctrl);
                }

                if (ctrl is GridAddedRow)
                {
                    this.DeserGridAddedRow(reader, ctrl);
                }

                if (ctrl is GridAddedPage)
                {
                    this.DeserGridAddedPage(reader, ctrl);
                }

                if (ctrl is ComboBox)
                {
                    this.DeserComboBox(reader, ctrl);
                }

                if (ctrl is MetaGrid)
                {
                    this.DeserMetaGrid(reader, ctrl);
                }
            }
        }

        /// <summary>
        /// An empty element sets the value to null. Otherwise the stored item's Code is looked up
        /// in Source, giving null when the code no longer exists. A match is stored as a
        /// torbetraComboBoxItem, a form SerComboBox accepts when writing.
        /// </summary>
        private void DeserComboBox(XmlReader reader, BaseControl ctrl)
        {
            if (reader.LocalName != ctrl.SerializingTag)
                return;
            bool emptyElement = reader.IsEmptyElement;

            // For an empty element this consumes the whole element, so no end tag is read on that
            // path.
            reader.ReadStartElement();
            if (emptyElement)
            {
                ctrl.EditValue = null;
            }
            else
            {
                DictionaryListItem item = ReadDictionaryListItem(reader);
                DictionaryListItem sourceItem = (ctrl as ComboBox).Source.Items.Where(x => x.Code == item.Code).FirstOrDefault();
                if (sourceItem == null)
                {
                    ctrl.EditValue = null;
                }
                else
                {
                    ctrl.EditValue = new torbetraComboBoxItem() { ID = sourceItem.Code, Name = sourceItem.Description };
                }
                reader.ReadEndElement();

            }
        }

        /// <summary>
        /// Rebuilds the added pages. Data becomes a new table with one column per FieldName. Then,
        /// for each element carrying Children[0]'s tag, NewPage(-1) adds a page and DeserPage fills
        /// Children[pageIndex]. Three such elements fill pages 1, 2 and 3, so NewPage must append
        /// in that order.
        /// </summary>
        private void DeserGridAddedPage(XmlReader reader, BaseControl editor)
        {
            bool emptyElement = reader.IsEmptyElement;
            if (reader.LocalName != editor.SerializingTag)
            {
                return;
            }
            reader.ReadStartElement();
            if (emptyElement)
            {
                return;
            }
            GridAddedPage grid = editor as GridAddedPage;
            int pageIndex = 1;
            DataTable dt = new DataTable();

            foreach (GridAddedPageColumn column in grid.Columns)
            {
                dt.Columns.Add(column.FieldName);
            }
           grid.Data = dt;
            // IsStartElement skips to the next content node before testing, so the loop stops at
            // the grid's end tag.
            while (reader.IsStartElement() && reader.LocalName == grid.Children[0].SerializingTag)
            {
                grid.NewPage(-1);
                DeserPage(reader, grid.Children[pageIndex] as Page, (grid.Children[pageIndex]).Children);
                pageIndex++;
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// The provider is registered even when the element is empty; the body is read only for a
        /// non-empty element.
        /// </summary>
        private void DeserGridAddedRow(XmlReader reader, BaseControl ctrl)
        {
            bool emptyElement = reader.IsEmptyElement;
            if (reader.LocalName != ctrl.SerializingTag)
            {
                return;
            }
            reader.ReadStartElement();
            if (((GridAddedRow)ctrl).IsMandatoryToFill)
            {
                ValidationCollection.AddProvider(ctrl as GridAddedRow, new DXErrorProvider());
            }
            if (emptyElement)
            {
                return;
            }

            DeserGridAddedRowBody(reader, ctrl);
            reader.ReadEndElement();
        }

        /// <summary>
        /// Rebuilds the schema of Data and DataValidating from Columns. Data columns are typed with
        /// column.GetType() and DataValidating columns with string. One row is added per row
        /// element, and cells are matched to columns in order. AcceptChanges at the end leaves
        /// every row Unchanged.
        /// </summary>
        private void DeserGridAddedRowBody(XmlReader reader, BaseControl ctrl)
        {
            GridAddedRow grid = ctrl as GridAddedRow;
            if (grid.Data == null)
            {
                grid.Data = new DataTable();
            }
            else
            {
                // An existing table is emptied and reused. DataValidating must already exist
                // whenever Data does.
                grid.Data.Columns.Clear();
                grid.Data.Rows.Clear();
                grid.DataValidating.Columns.Clear();
                grid.DataValidating.Rows.Clear();
            }
            
            foreach (GridAddedRowColumn column in grid.Columns)
            {
                grid.Data.Columns.Add(new System.Data.DataColumn(column.Name, column.GetType()));
                grid.DataValidating.Columns.Add(new System.Data.DataColumn(column.Name, typeof(string)));
            }
            int rowId = -1;
            while (reader.IsStartElement() && reader.LocalName == grid.SerializingRowTag)
            {
                rowId++;
                System.Data.DataRow dr = grid.Data.NewRow();
                // The row is added before it is read, so an empty row element still gives one row,
                // all DBNull except label columns.
                grid.Data.Rows.Add(dr);
                grid.DataValidating.Rows.Add(grid.DataValidating.NewRow());
                bool emptyRow = reader.IsEmptyElement;
                reader.ReadStartElement(grid.SerializingRowTag, config.namespace_av);
                if (emptyRow)
                {
                    continue;
                } 
                else
                {
                  foreach (GridAddedRowColumn column in grid.Columns)
                    {
                        // Label columns always get TextLabel, whatever the XML holds.
                        if (column.Type == GridCellType.Label)
                        {
                            dr[column.Name] = column.TextLabel;
                }
                        // A column with no element in the XML leaves the reader where it is, so
                        // the next column is compared against the same element.
                        if (reader.LocalName != column.SerializingTag)
                        {
                            WriteLog(string.Format("НЕСОВПАДЕНИЕ READER LocalName {0} COL.SerializingTag {1}", reader.LocalName, column.SerializingTag));
                        }   else   
                        {
                            object value = DBNull.Value;
                            if (!reader.IsEmptyElement)
                            {
                                // The list item's Code is stored, and continue skips the general
                                // assignment below.
                                if (column.Type == GridCellType.List)
                                {
                                    if (!reader.IsEmptyElement)
                                    {
                                        reader.ReadStartElement();
                                        dr[column.Name] = ReadDictionaryListItem(reader).Code;
                                        reader.ReadEndElement();
                                        continue;
                                    }
                                    else
                                    {
                                        reader.ReadStartElement();
                                        continue;
                                    }
                                }
                                
                                switch (column.Type)
                                {
                                    case GridCellType.Label:
                                    case GridCellType.String:
                                        value = reader.ReadElementContentAsString();
                                        break;
                                    case GridCellType.Check:
                                        if (column.boolSerializationType == BoolSerializtionType.yesno)
                                        {
                                            YesNoClass yesNo = new YesNoClass(config.namespace_av);
                                            yesNo.ReadXml(reader);
                                            value = yesNo.EditValue;
                                        }
                                        else
                                        {
                                            if (!reader.IsEmptyElement)
                                                value = reader.ReadElementContentAsBoolean();
                                            else
                                                reader.ReadStartElement();
                                        }
                                        break;
                                    case GridCellType.Date:
                                        if (!reader.IsEmptyElement)
                                        {
                                            value = reader.ReadElementContentAsDateTime();
                                        }
                                        else
                                        {
                                            reader.ReadStartElement();
                                        }
                                        break;
                                    case GridCellType.Double:
                                        if (!reader.IsEmptyElement)
                                        {
                                            string text =
                                                ((string)
                                                 (reader.ReadElementContentAs(typeof(string), null)));
                                            try
                                            {
                                                // The text is parsed by ConvertToDoubleGl; a
                                                // FormatException gives 0.
                                                value = Utils.Utils.ConvertToDoubleGl(text);
                                            }
                                            catch (FormatException)
                                            {
                                                value = default(double);
                                            }

                                        }
                                        else
                                            {
                                            reader.ReadStartElement();
                                        }
                                        break;
                                    case GridCellType.Integer:
                                       if (!reader.IsEmptyElement)
                                            value = reader.ReadElementContentAsLong();
                                        else
                                            reader.ReadStartElement();
                                        break;
                                }
                                
                            }
                            else
                            {
                                // Consumes an empty cell element; the value stays DBNull.
                                reader.Read();
                            }
                            // Label cells keep the TextLabel set above.
                            if (!(column.Type == GridCellType.Label))
                            {
                                dr[column.Name] = value;
                            }                   
                        }
                    }
                    reader.ReadEndElement();
                }
            }
            grid.Data.AcceptChanges();
            grid.DataValidating.AcceptChanges();
        }

        /// <summary>
        /// Compares against the tag with any '$' suffix removed. An empty element returns early and
        /// leaves grid.Data unchanged. The provider is registered after the body is read, when the
        /// grid is mandatory or has formulas.
        /// </summary>
        private void DeserGrid(XmlReader reader, BaseControl ctrl)
        {
            Grid grid = ctrl as Grid;
            bool emptyElement = reader.IsEmptyElement;
            if (reader.LocalName != getCorrectName(ctrl.SerializingTag))
            {
                return;
            }
            reader.ReadStartElement();
            if (emptyElement)
            {
                return;
            }
            DeserGridBody(reader, ctrl);
            if (ctrl.IsMandatoryToFill || grid.Formulas.Count > 0)
            {
                ValidationCollection.AddProvider(ctrl as Grid, new DXErrorProvider());
            }
            
            reader.ReadEndElement();

        }

        /// <summary>
        /// Reads a grid with fixed rows. Data is rebuilt with one column per GridColumn, and each
        /// model row is expected in order. A value read is stored both in the cell's EditValue and
        /// in the matching Data row. Label cells always take their caption.
        /// </summary>
        private void DeserGridBody(XmlReader reader, BaseControl ctrl)
        {
            Grid grid = ctrl as Grid;
            int rowId = 0;
            grid.Data = new DataTable();
            // добавление и-ции в таблицу
            foreach (GridColumn column in grid.Columns)
            {
                // Columns added by name alone are string-typed, so the DataTable converts the
                // values added later.
                grid.Data.Columns.Add(column.Name);
            }

            foreach (GridRow row in grid.Rows)
            {
                bool emptyElement = reader.IsEmptyElement;
                // If the current element is not this row's tag, ReadStartElement throws and the
                // row is treated as empty. With three model rows and two row elements in the XML,
                // the third row gets only captions and DBNull.
                try
                {
                    reader.ReadStartElement(row.SerializingTag, config.namespace_av);
                }
                catch (Exception exception)
                {
                    string msg = exception.Message;
                    emptyElement = true;
                }
                if (emptyElement)
                {
                    // Заполняем лэйблы, если строка пустая
                    foreach (GridCellItem cell in grid.Rows[rowId].Cells)
                    {
                        if (cell.Type == GridCellType.Label)
                        {
                            cell.EditValue = cell.Caption;
                        }
                        else
                        {
                            cell.EditValue = null;
                        }
                    }
                    // The Data row gets captions for label cells and DBNull elsewhere, one value
                    // per cell.
                    object[] rowValues = grid.Rows[rowId].Cells.Select(x=> 
                    { if (x.Type == GridCellType.Label) return x.Caption; else return DBNull.Value;}).ToArray();
                    grid.Data.Rows.Add(rowValues);
                    rowId++;
                }
                else
                {
                    int colId = -1;
                    // colId advances for every cell, matched or not, so it always indexes the same
                    // cell as the loop.
                    foreach (GridCellItem cell in row.Cells)
                    {
                        colId ++;
                        // A cell with no element in the XML keeps its previous EditValue, and that
                        // value goes into the Data row below.
                        if (reader.LocalName != cell.SerializingTag)
                        {
                        }
                        else
                        {
                           object value = null;
                            if (!reader.IsEmptyElement)
                            {
                                switch (cell.Type)
                                {
                                    case GridCellType.Label:
                                    case GridCellType.String:
                                        value = reader.ReadElementContentAsString();
                                        break;
                                    case GridCellType.Check:
                                        if (cell.boolSerializationType == BoolSerializtionType.yesno)
                                        {
                                            YesNoClass yesNo = new YesNoClass(config.namespace_av);
                                            yesNo.ReadXml(reader);
                                            value = yesNo.EditValue;
                                        }
                                        else
                                        {
                                            if (!reader.IsEmptyElement)
                                                value = reader.ReadElementContentAsBoolean();
                                            else
                                                reader.ReadStartElement();
                                        }
                                        break;
                                    case GridCellType.Date:
                                        if (!reader.IsEmptyElement)
                                            value = reader.ReadElementContentAsDateTime();
                                        else
                                            reader.ReadStartElement();
                                        break;
                                    case GridCellType.Double:
                                        if (!reader.IsEmptyElement)
                                        {
                                            string text =
                                                ((string)
                                                 (reader.ReadElementContentAs(typeof(string), null)));

                                            try
                                            {
                                                value = Utils.Utils.ConvertToDoubleGl(text);
                                            }
                                            catch (FormatException)
                                            {
                                                value = default(double);
                                            }
                                        }
                                        else
                                            reader.ReadStartElement();
                                        break;
                                    case GridCellType.Integer:
                                        if (!reader.IsEmptyElement)
                                            value = reader.ReadElementContentAsLong();
                                        else
                                            reader.ReadStartElement();
                                        break;
                                    case GridCellType.List:
                                        if (!reader.IsEmptyElement)
                                        {
                                            reader.ReadStartElement();
                                        value = ReadDictionaryListItem(reader).Code;
                                        reader.ReadEndElement();
                                        }
                                        else
                                            reader.ReadStartElement();
                                        break;
                                }
                            }
                            else
                            {
                                // Consumes an empty cell element; the value stays null.
                                reader.Read();
                            }
                            if (!(cell.Type == GridCellType.Label))
                            {
                                grid.Rows[rowId].Cells[colId].EditValue = value;
                            }
                            else
                            {
                                grid.Rows[rowId].Cells[colId].EditValue = grid.Rows[rowId].Cells[colId].Caption;
                            }
                        }
                    }
                    // Label cells add their caption and the others their current EditValue,
                    // including cells not found in the XML.
                    object[] rowValues = grid.Rows[rowId].Cells.Select(x =>
                    {
                        if (x.Type == GridCellType.Label) return x.Caption; else return x.EditValue;
                    }).ToArray();
                    grid.Data.Rows.Add(rowValues);
                    rowId++;
                    reader.ReadEndElement();
                }
            } 
        }

        /// <summary>
        /// Reads each table's body in Tables order inside a single element, matching SerMetaGrid.
        /// When the meta grid is mandatory, the parent is marked mandatory as well.
        /// </summary>
        private void DeserMetaGrid(XmlReader reader, BaseControl editor)
        {
            bool emptyElement = reader.IsEmptyElement;
            if (reader.LocalName != editor.SerializingTag)
                return;
            reader.ReadStartElement();
            if (emptyElement)
            {
                return;
            }
            if ((editor as MetaGrid).IsMandatoryToFill)
            {
                editor.Parent.IsMandatoryToFill = true;
            }
            foreach (BaseGrid table in (editor as MetaGrid).Tables)
            {
                if (table is Grid)
                    this.DeserGridBody(reader, table);
                else if (table is GridAddedRow)
                    this.DeserGridAddedRowBody(reader, table);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Registers validation for mandatory fields first, then reads the element according to
        /// DataType. An empty element sets null, and reader.Read moves past it.
        /// </summary>
        private void DeserSimpleEdit(XmlReader reader, BaseControl editor)
        {
            bool emptyElement = reader.IsEmptyElement;

            if ((editor as SimpleEdit).IsMandatoryToFill)
            {
                ValidationCollection.AddProvider(editor as SimpleEdit, new DXErrorProvider());
                SimpleEditorValidation.AddValidation(editor as SimpleEdit);
            }

            if (emptyElement)
            {
                editor.EditValue = null;
                reader.Read();
                return;
            }

            switch ((editor as SimpleEdit).DataType)
            {
                case SimpleDataType.String:
                    editor.EditValue = reader.ReadElementContentAsString();
                    break;
                case SimpleDataType.Bool:
                    if ((editor as SimpleEdit).boolSerializationType == BoolSerializtionType.yesno)
                    {
                        YesNoClass yesNo = new YesNoClass(config.namespace_av);
                        yesNo.ReadXml(reader);
                        editor.EditValue = yesNo.EditValue;
                        
                    }
                    else
                    {
                        editor.EditValue = reader.ReadElementContentAsBoolean();
                    }
                    break;
                case SimpleDataType.DateTime:
                    // For an element with no text, the reader is on the end tag at this point, so
                    // Value is empty and the field becomes null.
                    reader.ReadStartElement();
                    if (reader.Value == string.Empty)
                    {
                        editor.EditValue = null;
                    }
                    else
                    {
                        // Parses the text as an XML dateTime and leaves the reader on the end tag,
                        // which ReadEndElement then consumes.
                        editor.EditValue = reader.ReadContentAsDateTime();
                    }
                    // Date fields get a provider and validation whether or not they are mandatory.
                    ValidationCollection.AddProvider(editor as SimpleEdit, new DXErrorProvider());
                    SimpleEditorValidation.AddValidation(editor as SimpleEdit);
                    reader.ReadEndElement();
                    break;
                case SimpleDataType.Double:
                    // Parsed with XML number rules, so a dot is the decimal separator.
                    editor.EditValue = reader.ReadElementContentAsDouble();
                    break;
                case SimpleDataType.Integer:
                    editor.EditValue = reader.ReadElementContentAsLong();
                    break;
                default:
                    break;

            }

        }

        /// <summary>
        /// An empty element sets null. Otherwise the text is read and each "\n" becomes "\r\n",
        /// because XML parsing turns line breaks into "\n". For example, "a\nb" is stored as
        /// "a\r\nb". A mandatory memo marks its parent as mandatory.
        /// </summary>
        private void DeserMemoEdit(XmlReader reader, Page page, BaseControl editor)
        {
            bool emptyElement = reader.IsEmptyElement;
            if (emptyElement)
            {
                editor.EditValue = null;
                reader.Read();

            }
            else
            {
                if (editor.IsMandatoryToFill)
                {
                    editor.Parent.IsMandatoryToFill = true;
                }
                string str = reader.ReadElementContentAsString();

                //заменяем в строке перенос на два
                string str1 = str.Replace("\n", "\r\n");                

                editor.EditValue = str1;
            }
        }

        /// <summary>
        /// Reverses SerRichEdit: the Base64 text is decoded into the temp RTF file, loaded into a
        /// RichEditControl, and only its plain text is kept as the value. A mandatory editor marks
        /// its parent as mandatory.
        /// </summary>
        private void DeserSimpleRichEdit(XmlReader reader, SimpleRichEdit editor)
        {
            bool emptyElement = reader.IsEmptyElement;
            if (emptyElement)
            {
                editor.EditValue = null;
                reader.Read();
            }
            else
            {
                if (editor.IsMandatoryToFill)
                {
                    editor.Parent.IsMandatoryToFill = true;
                }
                string str = reader.ReadElementContentAsString();
                string strPath = System.IO.Path.Combine(Config.GetAppPath(), "temp");
                if (!System.IO.Directory.Exists(strPath))
                    System.IO.Directory.CreateDirectory(strPath);

                string fName = System.IO.Path.Combine(strPath, @"RichEditData.rtf");

                byte[] bufferArray = System.Convert.FromBase64String(str);

                // FileMode.Create overwrites the file that SerRichEdit also uses.
                FileStream fileStream = new FileStream(fName, FileMode.Create, FileAccess.Write, FileShare.None);

                fileStream.Write(bufferArray, 0, bufferArray.Length);
                fileStream.Close();

                RichEditControl richEditControl = new DevExpress.XtraRichEdit.RichEditControl();
                
                richEditControl.LoadDocument(fName, DevExpress.XtraRichEdit.DocumentFormat.Rtf);

                editor.EditValue = richEditControl.Text;
            }
        }

        /// <summary>
        /// When the flag is set, registers an error provider for any control, and validation as
        /// well when the control is a SimpleEdit.
        /// </summary>
        private void AddValidatorsToControlIfMandatoryToFill(BaseControl ctrl, bool IsMandatoryToFill)
        {
            if (IsMandatoryToFill)
            {
                ValidationCollection.AddProvider(ctrl, new DXErrorProvider());
                if (ctrl is SimpleEdit)
                {
                    SimpleEditorValidation.AddValidation(ctrl as SimpleEdit);
                }
            }
        }

        #endregion

        
    }
}
