/*
 * Converts a report between its in-memory control model and an XML document. Writing starts at
 * Serialize, which walks the page tree through SerPage and SerControls and sends each control to a
 * writer for its type. Hidden pages are skipped, and the root Report also carries namespace
 * declarations and optional attached files. Reading starts at DeserializeConvert, which uses the
 * root element's name and appVersion to find a model file, builds and initialises the Report from
 * it, and then walks the model's controls in order. Each control claims the reader's current
 * element only when the tags match, so element order in the file must follow control order in the
 * model. The fields alternateSerializer, prefix and error_node carry state across these calls, and
 * most steps catch and swallow their own exceptions.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using torbetra.Common.ControlModel;
using torbetra.Common.Serializer;
using torbetra.Common.View;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.XtraRichEdit;
using System.Data;
using ComboBox = torbetra.Common.ControlModel.ComboBox;

namespace torbetra.Common.Mediator
{
    /// <summary>
    /// Fields persist between calls on one instance. Deserialize keeps an alternateSerializer that
    /// already exists, so a later call that passes a different fileName still uses the one built
    /// for the earlier file.
    /// </summary>
    public class EditorViewSerializerConvert
    {
        /// <summary>
        /// Built per file in DeserializeConvert, or on demand in Deserialize. DeserPage offers each
        /// matching page to it first, and when it returns true this class reads nothing from that
        /// page.
        /// </summary>
        EditorViewAlternateSerializer alternateSerializer;
        /// <summary>
        /// Receives "prefix\localName" entries whenever DeserGridBody fails as a whole. Nothing in
        /// this class clears or reads the list.
        /// </summary>
        public List<String> error_node = new List<string>();
        /// <summary>
        /// Set by DeserGrid and DeserMetaGrid to the local name of the first node inside the grid
        /// element. It is used only to build error_node entries.
        /// </summary>
        public string prefix = string.Empty;

        /// <summary>
        /// Leaves alternateSerializer null until a deserialize entry point creates it.
        /// </summary>
        public EditorViewSerializerConvert()
        { }

        /// <summary>
        /// Сериализует указанную страницу.
        /// </summary>
        /// <param name="writer">Куда записать сериализованные данные.</param>
        /// <param name="report">Набор контролов соответсвующей модели.</param>
        public void Serialize(XmlWriter writer, Page report)
        {
            // Uses a default-constructed config, so namespaces, prefix and appVersion come from
            // whatever that type initialises.
            EditorViewSerializerConfig c = new EditorViewSerializerConfig();
            this.Serialize(writer, report, c);
        }

        /// <summary>
        /// Сериализует указанную страницу.
        /// </summary>
        /// <param name="writer">Куда записать сериализованные данные.</param>
        /// <param name="report">Набор контролов соответсвующей модели.</param>
        public void Serialize(XmlWriter writer, Page report, EditorViewSerializerConfig config)
        {   
            // Stores the config in the static EditorViewSerializer.config before any element is
            // written, so it holds this call's settings for the whole walk. The value stays there
            // after the call returns.
            EditorViewSerializer.config = config;            
            // The root report is passed together with its own Children list. If the report is
            // hidden, SerPage returns at once and the document stays empty.
            SerPage(writer, report, report.Children, config);
            writer.Flush();                                               // Записываем данные
            // Closes the writer passed in by the caller, so that writer cannot be used again after
            // serialization.
            writer.Close();                                               // Очищяетм ресурсы
        }

        /// <summary>
        /// Десериализует указанный документ.
        /// </summary>
        /// <param name="FileName">Имя файла документа.</param>
        /// <returns>Полностью загруженный и проинициализированный отчет.</returns>
        public Report DeserializeConvert(string FileName)
        {
            // Created before the model lookup, so Deserialize later finds it non-null and does not
            // replace it.
            alternateSerializer = new EditorViewAlternateSerializer(FileName);
            // FindModel opens its own reader and looks only at the root element. A null result
            // means no model file was found and the user has already been told.
            Report report = FindModel(new FileInfo(FileName));
            if (report != null)
            {
                // These initialisation steps run on the freshly built model before any values are
                // read, so value assignments made during reading land on controls whose handlers
                // and defaults already exist.
                report.InitSouceMetaControlHandler();                   // Инициализация обработчиков событий связанных с источником данных и метаболокой
                report.InitialDefaultValues();                      // Инициализация значений по умолчанию

                // Registers the report with the shared mediator state before loading, so that
                // state sees the same control instances that deserialization fills.
                EditorMediator.dependantControls.Init(report);
                report.RunMode = ViewType.Editor;
                //Нужно чтобы был доступен конфиг десериализатора отчета,
                //Так как добавление элемнтов Grid в процессе десериализации идет через RowAfterInsert
                //А в ней рассчитывается распределение по сериям, где и нужны данные из конфига
                EditorViewSerializerConfig config = report.SerialaizerConfig;
                // Opens a second reader, positioned on the root element by CreateXmlReader.
                // Deserialize closes it only on the path where DeserPage returns normally.
                Deserialize(this.CreateXmlReader(FileName), report, FileName, config);
            }
            
            return report;
        }

        /// <summary>
        /// Создает reader для чтения указанного документа.
        /// </summary>
        /// <param name="fileName">Полное имя файла.</param>
        /// <returns>Созданный XmlReader.</returns>
        private XmlReader CreateXmlReader(String fileName)
        {
            // Dropping comments, insignificant whitespace and processing instructions leaves the
            // reader on elements and text only, which the LocalName comparisons throughout this
            // class depend on.
            XmlReader reader = XmlReader.Create(fileName, new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true                
            });
            // Skips the XML declaration and any other leading nodes, so the returned reader sits
            // on the root element whose name callers compare against model tags.
            while (reader.NodeType != XmlNodeType.Element)
            {
                reader.Read();
            }
            return reader;
        }

        /// <summary>
        /// Deserealizetion
        /// Десериализует страницу из указанного ридера.
        /// </summary>
        /// <param name="reader">Откуда читать десериализованные данные.</param>
        /// <param name="report">Page, значение полей которой будет инициализированно при помощи данных из Reader</param>
        public void Deserialize(XmlReader reader, Page report, string fileName, EditorViewSerializerConfig config)
        {
            //это сделано для того, чтобы не переписывать все методы десериализации, а перегнать все в новый механизм, если это потребуется
            if (alternateSerializer == null)
            {
                // Covers callers that invoke Deserialize directly without going through
                // DeserializeConvert.
                alternateSerializer = new EditorViewAlternateSerializer(fileName);
            }
            try
            {
                // The root page is matched against the reader's current element, which
                // CreateXmlReader leaves on the document root.
                DeserPage(reader, report, report.Children, config);
                reader.Close();
            }
            catch (Exception)
            {
                // Only exceptions that escape DeserPage reach this handler, and DeserPage already
                // catches its own. In most failure cases the document therefore loads partially
                // and no message appears.
                MessageBox.Show("Данный документ содержит ошибки", "Ошибка");
            }
        }
        
        /// <summary>
        /// Turns a document file into an empty model Report. The root element's local name serves
        /// as the template name, and together with the appVersion attribute it selects a model
        /// entry from the application config. The model file at that entry's path is then
        /// deserialized by FormSerializer.
        /// </summary>
        private Report FindModel(FileInfo file)
        {
            XmlReader reader = this.CreateXmlReader(file.FullName);
            // The reader is already on the root element, so LocalName and GetAttribute refer to
            // that element. appVersion is null when the attribute is absent.
            string TemplateName = reader.LocalName;
            string AppVersion = reader.GetAttribute("appVersion");
            reader.Close();
            
            FormSerializer serializer = new FormSerializer();
            Report report;
            //ищем соответствующий файл модели
            string path = string.Empty;
            // List.Find returns the first ModelInfo entry whose Condition_Save accepts the
            // searcher, and only that entry's Path is used.
            path = AppGlobal.Instance.Config.ListModelInfo.Find(new ModelConfig.ModelInfoSearcher(TemplateName, String.Empty, AppVersion, TemplateName).Condition_Save).Path;
            // File.Exists returns false for a null or empty path as well as a missing file, so all
            // three cases show the message and yield null.
            if (!File.Exists(path))
            {
                //модель не найдена
                MessageBox.Show("Данный документ не может быть открыт, так как не удалось найти соответсвующую модель данных", "Ошибка");
                return null;
            }
            using (XmlTextReader reader1 = new XmlTextReader(path))
            {
                // The model file's reader is disposed by the using block once the Report has been
                // built.
                report = new FormSerializer().Deserialize(reader1, true);
            }

            return report;
        }

        private ScrollableControl GetPage(IEditorWindow form, Page page)
        {
            // Delegates to the editor window to find the scrollable container that shows the given
            // page.
            return form.GetPage(page);
        }

        /// <summary>
        /// Возвращает коррктное имя контола с удаленym идентификатором
        /// </summary>

        public string getCorrectName(string name)
        {
            // Cuts the name at the first '$'. "Section$3" becomes "Section", "Name" stays "Name",
            // and "$x" becomes "". Page and grid tags pass through here on both write and read, so
            // names that differ only after '$' share one element name.
            string correctName = name;
            int index = correctName.IndexOf('$');
            if (index != -1)
            {
                correctName = correctName.Remove(index);
            }
            return correctName;
        }
				

        #region Сериализация

        /// <summary>
        /// Пишет начало ноды на основании информации из конфигурациока
        /// </summary>
        private void WriteStartElement(XmlWriter writer, String localName, EditorViewSerializerConfig config)
        {
            // Every element this class writes goes through here, taking its prefix and namespace
            // URI from the config so the reader's namespace checks match.
            writer.WriteStartElement(config.namespace_av_prefix, localName, config.namespace_av);
        }

        /// <summary>
        /// Пишет словарную информаицю
        /// </summary>
        private void WriteDictionaryListItem(XmlWriter writer, DictionaryListItem item, EditorViewSerializerConfig config)
        {
            // Writes three sibling elements in a fixed order: Code, Description, Active. The
            // caller has already opened the enclosing element and closes it afterwards.
            this.WriteStartElement(writer, DictionaryListItem.Code_tag, config);
            writer.WriteValue(item.Code);
            writer.WriteEndElement();
            this.WriteStartElement(writer, DictionaryListItem.Description_tag, config);
            writer.WriteValue(item.Description);
            writer.WriteEndElement();
            this.WriteStartElement(writer, DictionaryListItem.Active_tag, config);
            writer.WriteValue(item.Active);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the sibling elements written by WriteDictionaryListItem, starting on the Code
        /// element, which must be present in the av namespace or the call throws. Description and
        /// Active are optional but must follow in that order. A missing Description gives "" and a
        /// missing Active gives true, so the sequence Code "01" then Active false yields Code "01",
        /// Description "" and Active false.
        /// </summary>
        public DictionaryListItem ReadDictionaryListItem(XmlReader reader, EditorViewSerializerConfig config)
        {
            string Code = reader.ReadElementContentAsString(DictionaryListItem.Code_tag, config.namespace_av);
            string Description = "";
            if (reader.LocalName == DictionaryListItem.Description_tag)
                Description = reader.ReadElementContentAsString(DictionaryListItem.Description_tag, config.namespace_av);
            bool Active = true;
            if (reader.LocalName == DictionaryListItem.Active_tag)
                Active = reader.ReadElementContentAsBoolean(DictionaryListItem.Active_tag, config.namespace_av);
            return new DictionaryListItem() { Code = Code, Description = Description, Active = Active };
        }

        /// <summary>
        /// Сериализация
        /// Сериализует указанную страницу и все ее дочерние контролы.
        /// </summary>
        /// <param name="writer">Куда записать</param>
        /// <param name="page">Страница, которая сериализуется</param>
        /// <param name="controls">Все дочерние контролы страницы, которые будут сериализованы</param>
        protected void SerPage(XmlWriter writer, Page page, List<BaseControl> controls, EditorViewSerializerConfig config)
        {
            try
            {
                // A hidden page writes nothing, not even its children, and DeserPage later treats
                // the missing element as a hidden page.
                if (!page.IsShownPanel)     // Если страница скрыта, то выходим из метода
                    return;
                if (page is Report)
                {
                    // The root element gets the config prefix and namespace, and its local name is
                    // what FindModel later uses as the template name.
                    writer.WriteStartElement(config.namespace_av_prefix, page.SerializingTag, config.namespace_av);   // Начало ноды
                    // appVersion is written here and read back by FindModel to choose the model
                    // entry.
                    writer.WriteAttributeString("appVersion", config.appVersion);
                    // Declares the xserializer, xsi and av namespace prefixes on the root element
                    // so that child elements and the schemaLocation attribute can use them.
                    writer.WriteAttributeString("xmlns", "xserializer", null, config.namespace_xserializer);
                    // externalId carries the report's guid string.
                    writer.WriteAttributeString("externalId", (page as Report).guid);      // идентификатор документа
                    writer.WriteAttributeString("xmlns", "xsi", null, config.namespace_xsi);
                    writer.WriteAttributeString("xmlns", "av", null, config.namespace_av);
                    writer.WriteAttributeString("xsi", "schemaLocation", null, config.namespace_schemaLocation);
                    // The Files block appears only when the report allows attachments and holds at
                    // least one file. It is the first child of the root, which is where DeserFile
                    // expects it.
                    if ((page as Report).AttachFile)
                    {
                        if ((page as Report).File.Count > 0)
                        {
                            WriteStartElement(writer, "Files", config);
                            for (int i = 0; i < (page as Report).File.Count; i++)
                            {
                                // Each attachment element is named by its Tag, gets its name in
                                // the Name attribute, and its Data as the element text.
                                WriteStartElement(writer, (page as Report).File[i].Tag, config);
                                writer.WriteAttributeString("Name", (page as Report).File[i].Name);
                                writer.WriteValue((page as Report).File[i].Data);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                    }
                }
                else 
                    this.WriteStartElement(writer, getCorrectName(page.SerializingTag), config);
                // Children go inside the page element, and the page is closed only after all of
                // them are written.
                SerControls(writer, controls, config);
                writer.WriteEndElement();
            }
            catch { }

        }

        /// <summary>
        /// Сериализация контрола.
        /// Пишет информацию про указанный контрол.
        /// </summary>
        private void SerControls(XmlWriter writer, List<BaseControl> controls, EditorViewSerializerConfig config)
        {
            try
            {
                // Each type test below is a separate if rather than an else-if, so a control that
                // matches more than one test is written once by every matching writer.
                foreach (var c in controls)
                {
                    if (c is Link)      // Ссылка, не записывается т.к. она нужна только для отрисовки.
                        continue;
                    if (c is Page)
                    {
                        SerPage(writer, c as Page, c.Children, config); // Записываем вложенную страницу
                    }
                    if (c is SimpleEdit)
                        this.SerSimpleEdit(c as SimpleEdit, writer, config);
                    if (c is MemoEdit)
                        this.SerMemoEdit(c as MemoEdit, writer, config);
                    if (c is SimpleRichEdit)
                        this.SerRichEdit(c as SimpleRichEdit, writer, config);
                    if (c is Grid)
                        this.SerGrid(c as Grid, writer, config);
                    if (c is GridAddedRow)
                        this.SerGridAddedRow(c as GridAddedRow, writer, config);
                    if (c is GridAddedPage)
                        this.SerGridAddedPage(c as GridAddedPage, writer, config);
                    if (c is ComboBox)
                        this.SerComboBox(writer, c, config);
                    if (c is MetaGrid)
                        this.SerMetaGrid(c as MetaGrid, writer, config);
                    // A meta-control writes no element of its own. Its children are written inline
                    // into the parent element, which is exactly how DeserControls reads them back.
                    if (c is MetaConrol)        // Если контрол с мета-информацией, то сериализуем только дочерние контролы
                    {
                        if ((c as MetaConrol).Visible)      // если флаг мета-контрола - видимость записывать, то записываем
                            SerControls(writer, (c as MetaConrol).Children, config);
                    }
                }
            }
            catch { }
        }
 
        /// <summary>
        /// Serialization. Записывает в xml значение из SimpleEdit
        /// Сериализует указанный SimpleEdit и записывает получившиеся данные в указанный Writer. 
        /// </summary>
        /// <param name="ctrl">Сериализуемый Контрол.</param>
        /// <param name="writer">Куда записывать.</param>
        private void SerSimpleEdit(SimpleEdit ctrl, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                // A null value or one whose text is empty writes no element at all. On reading,
                // the control's tag is then missing and its value is left untouched.
                if (ctrl.EditValue != null && ctrl.EditValue.ToString() != string.Empty)
                {
                    if (ctrl.DataType == SimpleDataType.Bool)
                    {
                        // An EditValue equal to the int 1 writes nothing. Bool values go on to the
                        // cast below.
                        if (ctrl.EditValue.Equals(1))                                       // Методу CheckEdit передается 0, 1, 2. writer.WriteValue нужен true, false
                            return;
                        this.WriteStartElement(writer, ctrl.SerializingTag, config);
                        if (ctrl.boolSerializationType == BoolSerializtionType.yesno)
                        {
                            // The yes/no form of the boolean is written by YesNoClass in the av
                            // namespace. DeserSimpleEdit reads it back with YesNoClass.ReadXml.
                            YesNoClass yn = new YesNoClass(config.namespace_av, (bool)ctrl.EditValue);
                            yn.WriteXml(writer);
                        }
                        else
                        {
                            writer.WriteValue((bool)ctrl.EditValue);          // Пишем значение
                        }
                    }
                    else
                    if (ctrl.DataType == SimpleDataType.DateTime)
                    {
                        this.WriteStartElement(writer, ctrl.SerializingTag, config);
                        // Dates are written as the string from DateToStr rather than in
                        // XmlWriter's own DateTime form. DeserSimpleEdit parses them back with
                        // ReadContentAsDateTime.
                        writer.WriteValue(ctrl.EditValue.DateToStr());
                    }
                    else
                    {
                        this.WriteStartElement(writer, ctrl.SerializingTag, config);
                        // WriteValue on an object converts it according to its runtime type, so
                        // numbers come out in XML invariant form.
                        writer.WriteValue(ctrl.EditValue);          // Пишем значение
                    }
                    // A single end tag closes the element opened by whichever of the three
                    // branches ran.
                    writer.WriteEndElement();
                }
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Записывает в xml значение из memoEdit
        /// </summary>
        /// <param name="ctrl">сериализуемый контрол</param>
        /// <param name="writer">куда записать</param>
        private void SerMemoEdit(MemoEdit ctrl, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                // As with SimpleEdit, an empty value produces no element.
                if (ctrl.EditValue != null && ctrl.EditValue.ToString() != string.Empty)
                {
                    this.WriteStartElement(writer, ctrl.SerializingTag, config);
                    writer.WriteValue(ctrl.EditValue);                      // Пишем значение
                    writer.WriteEndElement();
                }
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Записывает в xml значение из richEdit
        /// </summary>
        /// <param name="ctrl">сериализуемый контрол</param>
        /// <param name="writer">куда записать</param>
        private void SerRichEdit(SimpleRichEdit ctrl, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                if (ctrl.EditValue != null && ctrl.EditValue.ToString() != string.Empty)
                {
                    // The temp folder sits under the application path and the file name is fixed,
                    // so every call overwrites the same file. DeserSimpleRichEdit uses the same
                    // path.
                    string PathTemp = Path.Combine(Utils.Config.GetAppPath(), "temp");
                    if (!Directory.Exists(PathTemp))
                        Directory.CreateDirectory(PathTemp);
                    string FileName = Path.Combine(PathTemp, "RichEditData.rtf");       // Файл, для записи временных данных

                    // A throwaway RichEditControl turns the plain text into an RTF document.
                    // Because only Text is set, the RTF carries the text and no formatting.
                    RichEditControl richEditControl = new RichEditControl();        // Сериализуем данные в файл 
                    richEditControl.Text = ctrl.EditValue.ToString();
                    richEditControl.SaveDocument(FileName, DocumentFormat.Rtf);

                    FileStream fs = new FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read); // Читаем из этого файла в b[]
                    Byte[] b = new byte[fs.Length];
                    fs.Read(b, 0, Convert.ToInt32(fs.Length));
                    // The RTF bytes are stored as Base64, and InsertLineBreaks adds a line break
                    // every 76 characters. Convert.FromBase64String on the reading side ignores
                    // those breaks.
                    string FileText = Convert.ToBase64String(b, Base64FormattingOptions.InsertLineBreaks);       // Записываем содержимое файла в string        
                    fs.Close();

                    this.WriteStartElement(writer, ctrl.SerializingTag, config);      // Начало ноды
                    writer.WriteValue(FileText);                      // Пишем значение
                    writer.WriteEndElement();
                }
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Генерирует Xml для переданного грида.
        /// </summary>
        private void SerGrid(Grid grid, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                // A fixed-row grid gets one wrapper element holding its row elements. SerMetaGrid
                // writes the same body without this wrapper.
                WriteStartElement(writer, grid.SerializingTag, config);
                SerGridBody(grid, writer, config);
                writer.WriteEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Сериализует указанный Grid в указанную папку записьи
        /// </summary>
        /// <param name="grid">Сериализуемый Грид.</param>
        /// <param name="writer">Куда записывать.</param>
        private void SerGridBody(Grid grid, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                // Rows come from the model's row list, not from Data. Every model row writes a row
                // element even when all its cells are empty, and cell values are looked up in Data
                // by the same row and column positions.
                for (int i = 0; i < grid.Rows.Count; i++)                 // Цикл для чтения данных во всех строках
                {
                    try
                    {
                        this.WriteStartElement(writer, grid.Rows[i].SerializingTag, config);  // Запись начального тега строки
                        for (int j = 0; j < grid.Columns.Count; j++)              // Цикл для чтения данных во всех ячейках строки
                        {
                            try
                            {
                                object ValueResult = null;
                                object Value = null;
                                // Missing Data, a missing row or column index, or a null cell all
                                // become null, so the cell is skipped instead of stopping the row.
                                try { Value = grid.Data == null ? null : grid.Data.Rows[i][j] == null ? null : grid.Data.Rows[i][j].ToString(); }
                                catch { Value = null; }
                                string str = Value != null ? Value.ToString() : string.Empty;
                                // A cell whose text is empty gets no element, and DBNull is
                                // skipped as well because its ToString is "". On reading, that
                                // cell's tag is then missing.
                                if (string.IsNullOrEmpty(str))
                                    continue;
                                this.WriteStartElement(writer, grid.Rows[i].Cells[j].SerializingTag, config);  // Запись начального тега ячейки
                                // A list cell stores the dictionary entry whose Code equals the
                                // cell text, taking the first one if codes repeat. If no entry
                                // matches, an empty cell element is written.
                                if (grid.Rows[i].Cells[j].Type == GridCellType.List)
                                {
                                    if (!string.IsNullOrEmpty(str))
                                    {
                                        var SourceItem = grid.Rows[i].Cells[j].Source.Items.Where(y => y.Code == str).FirstOrDefault();
                                        if (SourceItem != null)
                                        {
                                            this.WriteDictionaryListItem(writer, SourceItem, config);
                                        }
                                    }
                                    writer.WriteEndElement();
                                    continue;
                                }
                                // Only Label and String store the text unchanged. Check writes its
                                // value directly inside the switch. Date, Double and Integer leave
                                // ValueResult null when parsing fails, which produces an empty
                                // cell element.
                                switch (grid.Rows[i].Cells[j].Type)
                                {
                                    case GridCellType.Label:
                                    case GridCellType.String:       // Если тип - строка, то сохраняем
                                        ValueResult = str;
                                        break;
                                    case GridCellType.Check:       
                                        if (grid.Rows[i].Cells[j].boolSerializationType == BoolSerializtionType.yesno)
                                        {
                                            // The text is compared with "True", the form
                                            // bool.ToString produces. Any other text, including
                                            // "true", counts as false.
                                            YesNoClass yn = new YesNoClass(config.namespace_av, str == "True");
                                            yn.WriteXml(writer);
                                        }
                                        else
                                        {
                                            bool bl;
                                            // bool.TryParse accepts "true" or "false" in any
                                            // letter case. Text it cannot parse leaves the element
                                            // empty.
                                            if (bool.TryParse(str, out bl))
                                                writer.WriteValue(bl);
                                        }
                                        break;
                                    case GridCellType.Date:         // Если тип - дата, то сохраняем
                                        System.DateTime dt;
                                        if (System.DateTime.TryParse(str, out dt))
                                            ValueResult = dt.DateToStr();
                                        break;
                                    case GridCellType.Double:       // Проверяем, что тип double
                                        // The value is normalised as text without being parsed: "1
                                        // 234,5" becomes "1234.5". Other text passes through
                                        // unchanged.
                                        str = str.Replace(" ", "");                                                     // Если пользователь вводит пробел-разделитель разряда, то убираем его
                                        if (str.Contains(','))
                                            str = str.Replace(',', '.');        // Если пользователь вводит ',', то заменяем на '.'
                                        ValueResult = str;
                                        break;
                                    case GridCellType.Integer:      // Проверяем, что тип long
                                        // Only whole numbers that fit in a long survive, so "12.0"
                                        // or "12,5" produce an empty cell element.
                                        if (long.TryParse(str, out long lng))
                                            ValueResult = lng;
                                        break;
                                }
                                // Check cells are excluded here because their content was already
                                // written inside the switch.
                                if (grid.Rows[i].Cells[j].Type != GridCellType.Check         // Если тип - строка, то сохраняем
                                    && ValueResult != DBNull.Value && ValueResult != null)       // Если данные == DBNull или пустая строка, то не записываем
                                {
                                    writer.WriteValue(ValueResult);
                                }
                                writer.WriteEndElement();                                           // Конец ноды ячейки
                            }
                            catch (Exception exc)
                            {
                                // An exception in one cell shows its message and the loop moves on
                                // to the next cell of the same row.
                                MessageBox.Show(exc.Message);
                            }
                        }                                                              // Конец цикла по количеству ячеек
                        writer.WriteEndElement();                                          // Конец ноды строки
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message);
                    }
                }                                                                           // Конец цикла по количеству строк
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Генерирует Xml для переданного GridAddedRow
        /// </summary>
        private void SerGridAddedRow(GridAddedRow grid, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                WriteStartElement(writer, grid.SerializingTag, config);
                SerGridAddedRowBody(grid, writer, config);
                writer.WriteEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Сериализует указанный GridAddedRow в указанную папку записьи
        /// </summary>
        /// <param name="grid">Сериализуемый Грид.</param>
        /// <param name="writer">Куда записывать.</param>
        private void SerGridAddedRowBody(GridAddedRow grid, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                // With no Data, SerGridAddedRow still writes the wrapper element, only empty.
                if (grid.Data == null)
                    return;
                // Unlike SerGridBody, the row count comes from Data, and every row uses the same
                // SerializingRowTag. Cells pair with columns by position through the manual
                // counter j, which each successful path increments.
                for (int i = 0; i < grid.Data.Rows.Count; i++)                 // Цикл для чтения данных во всех строках
                {
                    try
                    {
                        this.WriteStartElement(writer, grid.SerializingRowTag, config);  // Запись начального тега строки
                        int j = 0;
                        foreach(var column in grid.Columns)
                        { 
                            try
                            {
                                object ValueResult = null;
                                // DBNull cells give "" through ToString and are skipped like empty
                                // text.
                                object tempObject = grid.Data.Rows[i][j];
                                string str = tempObject != null ? tempObject.ToString() : string.Empty;
                                if (string.IsNullOrEmpty(str))
                                {
                                    j++;
                                    continue;
                                }
                                this.WriteStartElement(writer, column.SerializingTag, config);  // Запись начального тега ячейки
                                if (column.Type == GridCellType.List)
                                {
                                    if (!string.IsNullOrEmpty(str))
                                    {
                                        // Same lookup rule as in SerGridBody: the first dictionary
                                        // entry with a matching code is written, or nothing when
                                        // none matches.
                                        var SourceItem = column.Source.Items.Where(k => k.Code == str).FirstOrDefault();
                                        if (SourceItem != null)
                                        {
                                            this.WriteDictionaryListItem(writer, SourceItem, config);
                                        }
                                    }
                                    writer.WriteEndElement();
                                    j++;
                                    continue;
                                }
                                switch (column.Type)
                                {
                                    case GridCellType.Label:
                                    case GridCellType.String:       // Если тип - строка, то сохраняем
                                        ValueResult = str;
                                        break;
                                    case GridCellType.Check:
                                        if (column.boolSerializationType == BoolSerializtionType.yesno)
                                        {
                                            YesNoClass yn = new YesNoClass(config.namespace_av, str == "True");
                                            yn.WriteXml(writer);
                                        }
                                        else
                                        {
                                            bool bl;
                                            if (bool.TryParse(str, out bl))
                                                writer.WriteValue(bl);
                                        }
                                        break;
                                    case GridCellType.Date:         // Если тип - дата, то сохраняем
                                        System.DateTime dt;
                                        if (System.DateTime.TryParse(str, out dt))
                                            ValueResult = dt.DateToStr();
                                        break;
                                    case GridCellType.Double:       // Проверяем, что тип double
                                        // Unlike SerGridBody, the text is parsed with the current
                                        // culture and written as a double, so WriteValue emits
                                        // invariant form. With a comma-decimal culture, "2,5" is
                                        // written as "2.5".
                                        if (double.TryParse(str, out double dbl))
                                        {
                                            ValueResult = dbl;
                                        }
                                        break;
                                    case GridCellType.Integer:      // Проверяем, что тип long
                                        if (long.TryParse(str, out long lng))
                                            ValueResult = lng;
                                        break;
                                }
                                if (column.Type != GridCellType.Check 
                                    && ValueResult != DBNull.Value && ValueResult != null)       // Если данные == DBNull или пустая строка, то не записываем
                                {
                                    writer.WriteValue(ValueResult);
                                }
                                writer.WriteEndElement();                                           // Конец ноды ячейки
                                j++;
                            }
                            catch { }
                        }                                                              // Конец цикла по количеству ячеек
                        writer.WriteEndElement();                                          // Конец ноды строки
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Генерирует Xml для переданного GridAddedPage
        /// </summary>
        private void SerGridAddedPage(GridAddedPage grid, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                WriteStartElement(writer, grid.SerializingTag, config);
                // Child 0 is never written, and instances start at index 1. This matches
                // DeserGridAddedPage, which recognises instances by child 0's tag and fills
                // children from index 1. Each instance goes through SerPage, so hidden ones are
                // omitted.
                for (int i = 1; i < grid.Children.Count; i++)
                {
                    SerPage(writer, grid.Children[i] as Page, grid.Children[i].Children, config);
                }
                writer.WriteEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Генерирует Xml для переданного MetaGrid
        /// </summary>
        private void SerMetaGrid(MetaGrid grid, XmlWriter writer, EditorViewSerializerConfig config)
        {
            try
            {
                WriteStartElement(writer, grid.SerializingTag, config);
                // All table bodies are written back to back inside one wrapper, with no per-table
                // elements. DeserMetaGrid must therefore walk Tables in the same order. Tables
                // that are neither Grid nor GridAddedRow write nothing.
                foreach (var item in grid.Tables)
                {
                    if (item is Grid)
                        SerGridBody(item as Grid, writer, config);
                    else
                    if (item is GridAddedRow)
                        SerGridAddedRowBody(item as GridAddedRow, writer, config);
                }
                writer.WriteEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Сериализация.
        /// Сериализует контрол ComboBox.
        /// </summary>
        /// <param name="ctrl">сериализуемый контрол</param>
        /// <param name="writer">куда записывать</param>
        private void SerComboBox(XmlWriter writer, BaseControl ctrl, EditorViewSerializerConfig config)
        {
            try
            {
                // A null or DBNull value writes no element. Any other value writes the element,
                // which stays empty when no dictionary entry can be resolved.
                if (ctrl.EditValue != null && ctrl.EditValue != DBNull.Value)
                {
                    this.WriteStartElement(writer, ctrl.SerializingTag, config);  // Запись начала ноды
                    // The value may be a DictionaryListItem itself, or a torbetraComboBoxItem
                    // whose ID is looked up by Code in the control's Source items.
                    var SourceItem = ctrl.EditValue as DictionaryListItem;
                    if (SourceItem == null && (ctrl as ComboBox).Items.Count > 0 && ctrl.EditValue is torbetraComboBoxItem)
                    {
                        var comboItem = ctrl.EditValue as torbetraComboBoxItem;
                        SourceItem = (ctrl as ComboBox).Source.Items.Where(x => x.Code == comboItem.ID).FirstOrDefault();
                    }
                    if (SourceItem != null)
                        this.WriteDictionaryListItem(writer, SourceItem, config);
                    writer.WriteEndElement();                                      // Запись конца ноды
                }
            }
            catch { }
        }

        #endregion

        #region Десериализация

        /// <summary>
        /// Десериализация.
        /// Делает inicialization указанной страницы и всех ее основных дочерних контролов.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="page">Page, значение полей которой будет инициализированно при помощи данных из reader.</param>
        /// <param name="controls">Список основных дочерних контролоов, которые будут проинициализированны.</param>
        private void DeserPage(XmlReader reader, Page page, List<BaseControl> controls, EditorViewSerializerConfig config)
        {
            try
            {
                // IsEmptyElement must be captured before ReadStartElement moves the reader past
                // the start tag.
                bool IsEmpty = reader.IsEmptyElement;
                string LocalName = getCorrectName(page.SerializingTag);
                // A page whose element is not the current node is treated as absent. It is hidden
                // unless it is mandatory, and the reader is not advanced, so the next control is
                // compared with the same node.
                if (reader.LocalName != LocalName)
                {
                    if (!page.IsMandatoryToFill)       // Если страница не обязательна для заполнения, то не выводим
                        page.IsShownPanel = false;
                    return;
                }
                // The alternate serializer gets the first chance at every page whose name matches.
                // When it handles the page, this class neither reads it nor changes IsShownPanel.
                if (!alternateSerializer.Deserialize(reader, page))     // Если модель содержит нового serializer - то отдаем все в AlternateSerializer. Если отдали, то return
                {
                    // This overload also checks the namespace, so an element in another namespace
                    // throws, and the outer catch leaves the page as it was.
                    reader.ReadStartElement(LocalName, config.namespace_av);
                    // For an empty element, ReadStartElement has already consumed the whole
                    // element, so there is no end tag to read.
                    if (IsEmpty)
                    {
                        if (!page.IsMandatoryToFill)       // Если страница не обязательна для заполнения и поля пусты, значит страницу не выводим и не инициализируем
                            page.IsShownPanel = false;
                        return;
                    }
                    page.IsShownPanel = true;           // Если страница не пуста, то выводим

                    // Attachments must come first inside the root element, where SerPage writes
                    // them.
                    if (page is Report)
                    {
                        if ((page as Report).AttachFile)
                        {
                            DeserFile(reader, page);
                        }                        
                    }

                    // The inner catch means a failure among the children still lets the code try
                    // to close the page element.
                    try
                    {
                        DeserControls(reader, page, controls, config);
                    }
                    catch { }

                    // ReadEndElement needs the reader to be on this page's end tag. Any child
                    // element no control consumed makes it throw, and the outer catch swallows
                    // that.
                    reader.ReadEndElement();
                }
            }
            catch { }
        }

        /// <summary>
        /// Десериализация.
        /// Инициализирует список файлов
        /// </summary>
        private void DeserFile(XmlReader reader, Page page)
        {
            // A fresh list is always assigned to the report, so a document without a Files block
            // clears any files the model held.
            List<FileList> file = new List<FileList>();
            bool IsEmpty = reader.IsEmptyElement;
            if (reader.LocalName == "Files")
            {
                reader.ReadStartElement();
                // Only elements named "File" are collected, and the loop stops at the first
                // sibling with any other name.
                while (reader.LocalName == "File")
                {
                    // The first attribute is taken as the file name, which is the Name attribute
                    // SerPage writes as the only attribute.
                    string FileName = reader.GetAttribute(0).ToString();
                    reader.ReadStartElement();
                    IsEmpty = reader.IsEmptyElement;
                    if (!IsEmpty)
                    {
                        // Arguments evaluate left to right, so reader.LocalName is read after
                        // ReadContentAsString has moved onto the closing tag. It therefore gives
                        // the file element's own name, which becomes the third FileList value.
                        file.Add(new FileList(FileName, reader.ReadContentAsString(), reader.LocalName));
                    }
                    reader.ReadEndElement();
                }
                reader.ReadEndElement();
            }
            (page as Report).File = file;
        }
 
        /// <summary>
        /// Десериализация
        /// Десериализует указанные контролы, если данные обязательны.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="page">Страница, к которой относятся указанные контролы.</param>
        /// <param name="controls">Десериализуемые контролы.</param>
        private void DeserControls(XmlReader reader, Page page, List<BaseControl> controls, EditorViewSerializerConfig config)
        {
            try
            {
                // The model's control list drives reading, and the reader moves forward only when
                // a control claims the current element. A file element with no matching control
                // later in the list stays unread, which in turn blocks the page's ReadEndElement.
                foreach (BaseControl c in controls)
                {
                    try
                    {
                        if (c is Link)                      // Если ссылка, то пропускаем,
                            continue;                       // т.к. ссылки заполняются но не являются контролами ввода
                        // Nested pages do their own name check inside DeserPage.
                        if (c is Page)
                            this.DeserPage(reader, c as Page, c.Children, config);
                        else
                            if (c is MetaConrol)
                        {
                            // A meta-control's children are read inline against the same reader
                            // and the same page, matching SerControls, which writes no element for
                            // the meta-control itself.
                            this.DeserControls(reader, page, (c as MetaConrol).Children, config);
                        }
                        else
                        {
                            // The edit readers do not check the name again, so
                            // AlternativeSerializingTag is honoured for them. The ComboBox, grid
                            // and MetaGrid readers compare only SerializingTag and return without
                            // reading when it differs.
                            if (reader.LocalName != c.SerializingTag && reader.LocalName != c.AlternativeSerializingTag)         // Если у текущей ноды имя не соответсвующее текущему контролу, то переходим к следующему контролу
                                continue;
                        }

                        // Type checks are independent ifs, as in SerControls, so every matching
                        // reader runs in turn on the current reader position.
                        if (c is SimpleEdit)
                            this.DeserSimpleEdit(reader, c, config);
                        if (c is SimpleRichEdit)
                            this.DeserSimpleRichEdit(reader, c as SimpleRichEdit);
                        if (c is MemoEdit)
                            this.DeserMemoEdit(reader, page, c);
                        if (c is Grid)
                            this.DeserGrid(reader, c, config);
                        if (c is GridAddedRow)
                            this.DeserGridAddedRow(reader, c, config);
                        if (c is GridAddedPage)
                        {
                            this.DeserGridAddedPage(reader, c, config);
                        }
                        if (c is ComboBox)
                        {
                            this.DeserComboBox(reader, c, config);
                        }
                        if (c is MetaGrid)
                        {
                            this.DeserMetaGrid(reader, c, config);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный ComboBox.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserComboBox(XmlReader reader, BaseControl editor, EditorViewSerializerConfig config)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;       // Пуст ли элемент ноды
                // Only the primary tag is accepted here, even when DeserControls let the control
                // through on its alternative tag.
                if (reader.LocalName != editor.SerializingTag)
                    return;
                reader.ReadStartElement();
                if (IsEmpty)         
                {
                    editor.EditValue = null;                // Инициализируем контрад нулем
                    return;
                }
                // Only the stored Code matters: Description and Active from the file are read but
                // not used.
                DictionaryListItem item = ReadDictionaryListItem(reader, config);
                // SingleOrDefault throws if two source items share the code, and the catch then
                // leaves EditValue unchanged. An unknown code sets the value to null.
                var SourceItem = (editor as ComboBox).Source.Items.Where(x => x.Code == item.Code).SingleOrDefault();
                if (SourceItem == null)
                    editor.EditValue = null;
                else
                    editor.EditValue = new torbetraComboBoxItem()
                    {
                        ID = SourceItem.Code,
                        Name = SourceItem.Description,
                    };
                reader.ReadEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный GridAddedPage.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserGridAddedPage(XmlReader reader, BaseControl editor, EditorViewSerializerConfig config)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;       // Пуст ли элемент ноды
                if (reader.LocalName != editor.SerializingTag)
                    return;
                reader.ReadStartElement();
                if (IsEmpty)
                {
                    return;
                }
                var gridAddedPage = editor as GridAddedPage;
                int i = 1;
                // Data is replaced by a new table with one string column per column FieldName,
                // ready for the new pages to add rows.
                DataTable DataSourse = new DataTable();
                foreach (var newColumn in (editor as GridAddedPage).Columns)                      // Создаем новые колонки
                {
                    DataSourse.Columns.Add(newColumn.FieldName);
                }
                gridAddedPage.Data = DataSourse;                                    // Создаем пустой DataSource, для добавления в него строк.
                

                // Each consecutive element carrying child 0's tag becomes a new instance. The loop
                // reads into Children[i] right after NewPage(-1), with i starting at 1 as in
                // SerGridAddedPage.
                while (reader.IsStartElement() && reader.LocalName == gridAddedPage.Children[0].SerializingTag)
                {
                    gridAddedPage.NewPage(-1);
                    DeserPage(reader, gridAddedPage.Children[i] as Page, gridAddedPage.Children[i].Children, config);
                    i++;
                }

                // Once no more matching instance elements remain, the reader must be on the
                // GridAddedPage end tag.
                reader.ReadEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный GridAddedRow.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserGridAddedRow(XmlReader reader, BaseControl ctrl, EditorViewSerializerConfig config)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;       // Пуст ли элемент ноды
                if (reader.LocalName != ctrl.SerializingTag)
                    return;
                reader.ReadStartElement();
                if (IsEmpty)
                {
                    return;
                }
                // The body leaves the reader on the wrapper's end tag once no more row elements
                // match.
                DeserGridAddedRowBody(reader, ctrl, config);
                reader.ReadEndElement();
            }
            catch { reader.ReadEndElement(); }
        }

        /// <summary>
        /// Loads a GridAddedRow table from consecutive row elements, used both inside a
        /// GridAddedRow wrapper and inside a MetaGrid. The table is cleared and its columns rebuilt
        /// from grid.Columns, then one DataRow is added per row element. Each cell is matched to a
        /// column by tag in column order, and AcceptChanges runs at the end.
        /// </summary>
        private void DeserGridAddedRowBody(XmlReader reader, BaseControl ctrl, EditorViewSerializerConfig config)
        {
            try
            {
                GridAddedRow grid = ctrl as GridAddedRow;
                if (grid.Data == null)
                {
                    grid.Data = new DataTable();                    
                }
                else
                {
                    // An existing table is reused but cleared of rows and columns, so earlier data
                    // never mixes with what is loaded here.
                    grid.Data.Columns.Clear();
                    grid.Data.Rows.Clear();
                }
                foreach (var column in grid.Columns)
                {
                    grid.Data.Columns.Add(new DataColumn(column.Name, column.GetType()));
                }
                int Row = -1;											// Нумерация строк в грида должна начинаться с 0, иначе выходил за пределы грида и не загружало избранные
                
                // Reading stops at the first node that is not a start element with the row tag,
                // usually the wrapper's end tag.
                while (reader.IsStartElement() && reader.LocalName == grid.SerializingRowTag)              // Цикл по каждой строке
                {
                    Row++;
                    // The row is added to the table before its cells are read, so an empty row
                    // element still yields a row whose cells are all DBNull.
                    DataRow dataRow = grid.Data.NewRow();                   // Создаем новую строку
                    grid.Data.Rows.Add(dataRow);

                    bool IsEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement(grid.SerializingRowTag, config.namespace_av);                       // Читаем Row
                    if (IsEmpty)
                    {
                        continue;
                    }
                    foreach(var column in grid.Columns)                          // Цикл по каждой ячейке
                    { 
                        try
                        {
                            // Label columns always take their TextLabel, whatever the file
                            // contains for them.
                            if(column.Type == GridCellType.Label)
                            {
                                dataRow[column.Name] = column.TextLabel;
                            }
                            // A column whose tag is not the current node keeps DBNull, and the
                            // next column is compared with the same node, so cell elements must
                            // appear in column order.
                            if (reader.LocalName != column.SerializingTag)          // Если имя ноды не равно имени текущей ячейке, то переходим к следующей
                                continue;
                            else
                            {
                                object value = DBNull.Value;                            // Если тег тот же, что и контрола, то проверяем его тип
                                if (!reader.IsEmptyElement)                  // Если нода не пустая                                    
                                {
                                    // A list cell stores only the Code of the dictionary entry
                                    // read from inside it.
                                    if (column.Type == GridCellType.List)  		// Если список
                                    {
                                        if (!reader.IsEmptyElement)             // Если нода не пустая
                                        {
                                            reader.ReadStartElement();
                                            dataRow[column.Name] = ReadDictionaryListItem(reader, config).Code;
                                            reader.ReadEndElement();
                                            continue;
                                        }
                                        else
                                        {
                                            reader.ReadStartElement();      // Иначе - читаем пустую ноду
                                        }
                                    }
                                    switch (column.Type)
                                    {
                                        case GridCellType.Label:
                                        case GridCellType.String:
                                            // The ReadElementContentAs calls consume the whole
                                            // element and leave the reader on the next sibling.
                                            value = reader.ReadElementContentAsString();
                                            break;
                                        case GridCellType.Check:
                                            if (column.boolSerializationType == BoolSerializtionType.yesno)
                                            {
                                                YesNoClass yn = new YesNoClass(config.namespace_av);
                                                yn.ReadXml(reader);
                                                value = yn.EditValue;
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
                                        // ReadElementContentAsDouble uses XML invariant rules, so
                                        // "2.5" parses but "2,5" throws a FormatException. The
                                        // catch keeps DBNull.
                                        case GridCellType.Double:
                                            if (!reader.IsEmptyElement)
                                            {
                                                try
                                                {                          // Иногда вылетает исключение FormatException, т.к. не корректные данные могут быть ввели
                                                    value = reader.ReadElementContentAsDouble();
                                                }
                                                catch
                                                {
                                                    reader.ReadStartElement();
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
                                    }
                                }
                                else
                                    reader.Read();                          // IsEmpty == true
                                if (column.Type != GridCellType.Label)
                                {
                                    dataRow[column.Name] = value;
                                }
                            }
                        }
                        catch
                        {
                            // Advances one node after a failed cell so the next column is compared
                            // against what follows.
                            reader.Read();
                        }
                    }
                    try
                    {
                        reader.ReadEndElement();                        // Скобка ReaderRow
                    }
                    catch
                    {
                        // Tolerates one leftover element before the row's end tag by reading its
                        // content, then closes the row.
                        reader.ReadElementContentAsString();
                        reader.ReadEndElement();                        // Скобка ReaderRow
                    }
                }
                // Marks all loaded rows as Unchanged, so RowState does not show them as pending
                // additions.
                grid.Data.AcceptChanges();
            }
            catch
            {
                reader.ReadEndElement();                      // Скобка ReaderRow
            }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный Grid.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserGrid(XmlReader reader, BaseControl ctrl, EditorViewSerializerConfig config)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;            // Пуст ли элемент ноды
                // Here the tag is compared after getCorrectName, unlike the other control readers.
                if (reader.LocalName != getCorrectName(ctrl.SerializingTag))
                    return;
                reader.ReadStartElement();
                if (IsEmpty)
                {
                    return;
                }
                // Records the first node inside the grid, normally the first row tag, for use in
                // error_node entries.
                prefix = reader.LocalName;
                DeserGridBody(reader, ctrl, config);
                reader.ReadEndElement();                        // Скобка ReaderRow
            }
            catch(Exception exc) 
            { 
                // Unlike most readers here, a failure is reported to the user before the reader
                // attempts to leave the element.
                MessageBox.Show(exc.Message, "err");
                reader.ReadEndElement();                        // Скобка ReaderRow
            }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный Grid.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserGridBody(XmlReader reader, BaseControl ctrl, EditorViewSerializerConfig config)
        {
            try
            {
                Grid grid = ctrl as Grid;
                int NumberRow = 0;
                // Data is always rebuilt as a new table of untyped string columns named after
                // grid.Columns, then filled row by row from the model rows.
                grid.Data = new DataTable();
                foreach (var column in grid.Columns)
                {
                    grid.Data.Columns.Add(column.Name);
                }
                // Model rows are walked in order, each expecting its own row element next.
                // ReadStartElement with a name throws when the current element differs, and the
                // per-row catch then moves on to the next model row without adding a data row.
                foreach (var currentRow in grid.Rows)
                {
                    try
                    {
                        bool IsEmpty = reader.IsEmptyElement;
                        reader.ReadStartElement(currentRow.SerializingTag, config.namespace_av);                       // Читаем Row
                        if (IsEmpty)
                        {
                            // An empty row element resets every cell: Label cells show their
                            // Caption and all others become null. The data row added next holds
                            // those captions, with DBNull for every other cell.
                            foreach (var cell in grid.Rows[NumberRow].Cells)
                            {
                                try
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
                                catch { }
                            }
                            var ArrayData = grid.Rows[NumberRow].Cells.Select(x =>
                            {
                                if (x.Type == GridCellType.Label)
                                    return x.Caption;
                                else
                                    return (object)DBNull.Value;
                            }).ToArray();
                            grid.Data.Rows.Add(ArrayData);
                            NumberRow++;
                            continue;
                        }
                        // j starts at -1 and is incremented before the name test, so it equals the
                        // index of currentCell even when cells are skipped.
                        int j = -1;
                        foreach (var currentCell in currentRow.Cells)                          // Цикл по каждой ячейке
                        {
                            try
                            {
                                j++;
                                // A cell whose tag is not the current node keeps whatever
                                // EditValue it already had, and that value goes into the data row
                                // below.
                                if (reader.LocalName != currentCell.SerializingTag)          // Если имя ноды не равно имени текущей ячейке, то переходим к следующей
                                    continue;
                                else
                                {
                                    // The value stays null for an empty element or a failed parse,
                                    // which clears the cell below.
                                    object value = null;                            // Если тег тот же, что и контрола, то проверяем его тип
                                    if (!reader.IsEmptyElement)                  // Если нода не пустая                                    
                                    {
                                        switch (currentCell.Type)
                                        {
                                            case GridCellType.Label:
                                            case GridCellType.String:
                                                value = reader.ReadElementContentAsString();
                                            break;
                                            case GridCellType.Check:
                                              if (currentCell.boolSerializationType == BoolSerializtionType.yesno)
                                              {
                                                  YesNoClass yn = new YesNoClass(config.namespace_av);
                                                  yn.ReadXml(reader);
                                                  value = yn.EditValue;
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
                                                  try
                                                  {                          // Иногда вылетает исключение FormatException, т.к. не корректные данные могут быть ввели
                                                      value = reader.ReadElementContentAsDouble();
                                                  }
                                                  catch
                                                  {
                                                      reader.ReadEndElement();
                                                      reader.ReadStartElement();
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
                                                  value = ReadDictionaryListItem(reader, config).Code;
                                                  reader.ReadEndElement();
                                              }
                                              else
                                                  reader.ReadStartElement();
                                              break;
                                        }
                                    }
                                    else
                                        reader.Read();                          // IsEmpty == true
                                    // Label cells always show their Caption. All other cells take
                                    // the value that was read.
                                    if (currentCell.Type != GridCellType.Label)
                                    {
                                        grid.Rows[NumberRow].Cells[j].EditValue = value;
                                    }
                                    else
                                    {
                                        grid.Rows[NumberRow].Cells[j].EditValue = grid.Rows[NumberRow].Cells[j].Caption;
                                    }
                                }
                            }
                            catch
                            {}
                        }
                        // The data row mirrors the cells, using Caption for labels and EditValue
                        // for everything else, in cell order.
                        var ArrayData2 = grid.Rows[NumberRow].Cells.Select(x =>
                        {
                            if (x.Type == GridCellType.Label)
                                return x.Caption;
                            else
                                return x.EditValue;
                        }).ToArray();
                        grid.Data.Rows.Add(ArrayData2);
                        NumberRow++;
                        try
                        {
                            reader.ReadEndElement();                        // Скобка ReaderRow
                        }
                        catch
                        {
                            reader.ReadElementContentAsString();
                            reader.ReadEndElement();                        // Скобка ReaderRow
                        }
                    }
                    catch { }
                }
            }
            catch(Exception)
            {
                // An entry looks like prefix plus backslash plus the node where reading stopped:
                // with prefix "Row1" and the reader on "Cell3", it adds "Row1\Cell3".
                error_node.Add(prefix + "\\" + reader.LocalName);
            }
        }
        
        /// <summary>
        /// Десериализация.
        /// Десериализует указанный MetaGrid.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserMetaGrid(XmlReader reader, BaseControl editor, EditorViewSerializerConfig config)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;       // Пуст ли элемент ноды
                if (reader.LocalName != editor.SerializingTag)
                    return;
                reader.ReadStartElement();
                // Taken after ReadStartElement, so for a non-empty grid this is the first table's
                // first row tag.
                prefix = reader.LocalName;
                if (IsEmpty)
                {
                    return;
                }
                // Tables are read in list order with no separators between them, mirroring
                // SerMetaGrid. Each body stops at the first node it does not recognise, which must
                // be where the next table begins.
                foreach (var item in (editor as MetaGrid).Tables)
                {
                    if (item is Grid)
                    {
                        DeserGridBody(reader, item, config);
                    }
                    else
                    if (item is GridAddedRow)
                        DeserGridAddedRowBody(reader, item, config);
                }
                reader.ReadEndElement();
            }
            catch { }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный SimpleEdit.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserSimpleEdit(XmlReader reader, BaseControl editor, EditorViewSerializerConfig config)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;       // Пуст ли элемент ноды
                // The caller has already matched the tag, so an empty element simply clears the
                // value and moves past it.
                if (IsEmpty)
                {
                    editor.EditValue = null;                // Инициализируем контрад нулем
                    reader.Read();
                    return;
                }
                switch ((editor as SimpleEdit).DataType)
                {
                    case SimpleDataType.String:
                        // A DataType with no case in this switch reads nothing, leaving the
                        // element for the next control's name test.
                        editor.EditValue = reader.ReadElementContentAsString();
                        break;
                    case SimpleDataType.Bool:
                        if ((editor as SimpleEdit).boolSerializationType == BoolSerializtionType.yesno)
                        {
                            YesNoClass yn = new YesNoClass(config.namespace_av);
                            yn.ReadXml(reader);
                            editor.EditValue = yn.EditValue;
                        }
                        else
                        {
                            editor.EditValue = reader.ReadElementContentAsBoolean();
                        }
                        break;
                    case SimpleDataType.DateTime:
                        // After the start tag the reader is on the text, or directly on the end
                        // tag when the element holds no text. In that case Value is "" and the
                        // control gets null, so an element with no text clears the date.
                        reader.ReadStartElement();                // Для обработки пустых значений
                        if (reader.Value == string.Empty)
                        {
                            editor.EditValue = null;
                        }
                        else
                        {
                            // The text is parsed by XmlReader's DateTime rules, so it must be in a
                            // form those accept.
                            editor.EditValue = reader.ReadContentAsDateTime();
                        }
                        reader.ReadEndElement();
                        break;
                    case SimpleDataType.Double:
                        // Numbers use XML invariant parsing, and a malformed value throws, which
                        // the catch swallows and leaves the old value in place.
                        editor.EditValue = reader.ReadElementContentAsDouble();
                        break;
                    case SimpleDataType.Integer:
                        editor.EditValue = reader.ReadElementContentAsLong();
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный MemoEdit
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserMemoEdit(XmlReader reader, Page page, BaseControl editor)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;       // Пуст ли элемент ноды
                if (IsEmpty)
                {
                    editor.EditValue = null;                // Инициализируем контрад нулем
                    reader.Read();
                    return;
                }
                string str = reader.ReadElementContentAsString();
                // XML parsing turns line breaks into "\n", so Windows breaks are restored for the
                // text box: "a\nb" becomes "a\r\nb".
                var str2 = str.Replace("\n", "\r\n");
                editor.EditValue = str2;
            }
            catch { }
        }

        /// <summary>
        /// Десериализация.
        /// Десериализует указанный RichEdit.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        /// <param name="editor">Десериализуемый контрол.</param>
        private void DeserSimpleRichEdit(XmlReader reader, SimpleRichEdit editor)
        {
            try
            {
                bool IsEmpty = reader.IsEmptyElement;       // Пуст ли элемент ноды
                if (IsEmpty)
                {
                    editor.EditValue = null;                // Инициализируем контрад нулем
                    reader.Read();
                    return;
                }
                string text = reader.ReadElementContentAsString();
                string PathTemp = Path.Combine(Utils.Config.GetAppPath(), "temp");
                if (!Directory.Exists(PathTemp))
                    Directory.CreateDirectory(PathTemp);
                string TempFileName = Path.Combine(PathTemp, "RichEditData.rtf");           // Файл, для записи временных данных

                // Reverses SerRichEdit: the Base64 text becomes RTF bytes, and the line breaks
                // inside it are ignored.
                Byte[] b = System.Convert.FromBase64String(text);

                // FileMode.Create truncates the shared temp file, so no leftover bytes from a
                // longer earlier document remain.
                FileStream fs = new FileStream(TempFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
                fs.Write(b, 0, b.Length);
                fs.Close();
                RichEditControl richEditControl = new RichEditControl();
                richEditControl.LoadDocument(TempFileName, DevExpress.XtraRichEdit.DocumentFormat.Rtf);
                // Only the plain text of the RTF is kept as the control's value, matching the
                // plain text SerRichEdit saved.
                editor.EditValue = richEditControl.Text;
            }
            catch { }
        }

        #endregion


    }
}
