/*
 * Loads a saved report document from XML into an editor model. It reads the root element's name
 * and appVersion to find a matching data model in the application config, builds that model with
 * FormSerializer, and then walks the model's control tree alongside the document's elements,
 * filling EditValue or grid Data as it goes. The reader only moves forward, so each Deser method
 * compares the current element name with its control's serializing tag. If they match, it consumes
 * the element; if not, it leaves the element for a later control, which means the document must
 * list controls in the model's order. Grids are registered in tables, and simple and rich edits
 * record name, type, parents and value for the static controlParentsList. The static config
 * supplies the namespace that the read helpers use, and it must be set before any element is read.
 */
using torbetra.Utils;
using DevExpress.XtraRichEdit;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using torbetra.Common;
using torbetra.Common.ControlModel;
using torbetra.Common.Mediator;
using static torbetra.Common.ModelConfig;
using torbetra.Common.Serializer;
using torbetra.Common.View;
using BaseControl = torbetra.Common.ControlModel.BaseControl;
using ComboBox = torbetra.Common.ControlModel.ComboBox;
using DictionaryListItem = torbetra.Common.ControlModel.DictionaryListItem;
using File = System.IO.File;

namespace DeSerializer
{
	//-----------------------------------------------------------------------------------------
	public class EditorViewSerializer
	{
	  /// <summary>
	  /// Set from the loaded model's SerialaizerConfig before parsing. The static
	  /// ReadDictionaryListItem and every namespace-checked read depend on it, so the overloads
	  /// that take a reader or a page directly use whatever config an earlier load left here.
	  /// </summary>
	  public static EditorViewSerializerConfig config;
	  /// <summary>
	  /// DeserPage reads newReport.SerializingTag, so this must be non-null before any page is
	  /// deserialized, including through the public overloads.
	  /// </summary>
	  public static Report newReport { get; set; }
	  public static Report oldReport { get; set; }
        /// <summary>
        /// A fresh instance is created for each SimpleEdit. DeserSimpleRichEdit reuses the current
        /// one if it exists.
        /// </summary>
        private ControlParents controlParents = null;

	  /// <summary>
	  /// Created per file and given the first chance at every page element, before the standard
	  /// reading in DeserPage.
	  /// </summary>
	  private EditorViewAlternateSerializer alternateSerializer;

	  /// <summary>
	  /// Maps control names to the Grid or GridAddedRow that was filled. Dictionary.Add throws
	  /// ArgumentException on a repeated name, so two grids with the same Name, or a second load
	  /// into the same instance, fail inside the surrounding try.
	  /// </summary>
	  public Dictionary<string, object> tables = new Dictionary<string, object>();


	  //-----------------------------------------------------------------------------
	  public EditorViewSerializer() { }


	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  public Report Deserialize(string FileName, EditorMediator editor)
	  {
	    // A new alternate serializer is bound to this file so that pages from a previous document
	    // are not handled with stale state.
	    alternateSerializer = new EditorViewAlternateSerializer(FileName);
            // The static list would otherwise keep entries from a previously opened document.
            controlParentsList.Clear();

            // FindModel opens the file on its own only to read the root element. It returns null
            // when no model file is found, and in that case nothing is parsed and null is
            // returned.
            newReport = FindModel(new System.IO.FileInfo(FileName));
	   if (newReport != null)
	    {
	      // The model is initialised and marked as editor mode before reading, so values read from
	      // the document land on a prepared model.
	      newReport.InitSouceMetaControlHandler();
	      newReport.InitialDefaultValues();

	      EditorMediator.dependantControls.Init(newReport);

	      newReport.RunMode = ViewType.Editor;
	      // This must happen before the Deserialize call below, because every namespace-checked
	      // read uses config.namespace_av.
	      config = newReport.SerialaizerConfig;

	      // The reader arrives positioned on the root element, which DeserPage expects to match
	      // the report's tag.
	      Deserialize(CreateXmlReader(FileName), newReport, FileName);
	    }
	    return newReport;
	  }


	  /// <summary>
	  /// Comments, whitespace and processing instructions are dropped, so after each
	  /// Read/ReadStartElement/ReadEndElement the reader sits on the next element or end tag, and
	  /// LocalName comparisons see real tags. The loop advances past the XML declaration to the
	  /// root element.
	  /// </summary>
	  private XmlReader CreateXmlReader(string fileName)
	  {
	    var reader = XmlReader.Create(fileName, new XmlReaderSettings
	                                            {
	                                              IgnoreComments = true,
	                                              IgnoreWhitespace = true,
	                                              IgnoreProcessingInstructions = true,
	                                            });
	    while (reader.NodeType != XmlNodeType.Element) reader.Read();
	    return reader;
	  }


	  /// <summary>
	  /// Any exception during parsing is caught here. The user sees the exception text and a fixed
	  /// error box, and the method returns normally, so the caller keeps whatever part of the
	  /// report was already filled. The reader is closed only on success.
	  /// </summary>
	  public void Deserialize(XmlReader reader, Page report, string fileName)
	  {
	    #region AlternateSerializer_null

	    if (alternateSerializer == null)
	    {
	      alternateSerializer = new EditorViewAlternateSerializer(fileName);
	    }

	    #endregion

	    try
	    {
	      // The root element is treated as the report page, and its children are matched against
	      // report.Children.
	      DeserPage(reader, report, report.Children);

        reader.Close();
      }
	    catch (Exception e)
	    {
	      MessageBox.Show(e.Message);
	      MessageBox.Show("Данный документ не может быть открыт, так как модель данных не соответствует отчету",
	                      "Загрузка отчета",
	                      MessageBoxButtons.OK,
	                      MessageBoxIcon.Error);
	    }
	  }


	  /// <summary>
	  /// Opens its own reader, and the using block disposes it even when parsing fails. Unlike the
	  /// overload above, it does not create alternateSerializer, so it relies on an earlier call
	  /// having set that field, newReport and config.
	  /// </summary>
	  public void Deserialize(string fileName, Page report)
	  {
	    try
	    {
	      using (var reader = CreateXmlReader(fileName))
	        DeserPage(reader, report, report.Children);
	    }
	    catch (Exception ex)
	    {
	      MessageBox.Show(ex.Message);
	      MessageBox.Show("Данный документ не может быть открыт, так как модель данных не соответствует отчету",
	                      "Загрузка отчета",
	                      MessageBoxButtons.OK,
	                      MessageBoxIcon.Error);
	    }
	  }

	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  

	  private Report FindModel(FileInfo file)
	  {
	    // Only the root element's local name and its appVersion attribute are needed to pick the
	    // model, so the reader is closed right away.
	    var reader = CreateXmlReader(file.FullName);
	    var name = reader.LocalName;
	    var version = reader.GetAttribute("appVersion");
	    reader.Close();

	    var serializer = new FormSerializer();

      Report report;
      var path =string.Empty;
      //ищем модель данных не по пути, а по параметрам
      var modelInfo = AppGlobal.Instance.Config.ListModelInfo.Find(new ModelInfoSearcher(name,"",version,name).Condition_Save);
      // A null Path becomes an empty string. File.Exists("") is false, so that case also produces
      // the "model not found" message and a null report.
      path = modelInfo.Path != null ? modelInfo.Path : string.Empty;
       if (!File.Exists(path))
	    {
	      MessageBox.Show("Данный документ не может быть открыт, так как не удалось найти " +
	                      "соответствующую модель данных", "Загрузка модели");
	      report = null;
	    }
	    else
	    {
	        using (var modelReader = new XmlTextReader(path))
              {
                report = new FormSerializer().Deserialize(modelReader, true);
              }
	    }

	    return report;
	  }

      
	  private ScrollableControl GetPage(IEditorWindow form, Page page)
	  {
	    return form.GetPage(page);
	  }

	  /// <summary>
	  /// Cuts the name at the first '$'. For example, "Sheet1$2" becomes "Sheet1", and "$x" becomes
	  /// an empty string. A name without '$' is returned unchanged. DeserPage and DeserGrid apply
	  /// it to tags before comparing them with the document.
	  /// </summary>
	  public static string getCorrectName(string name)
	  {
	    string cname = name;
	    var bidx = cname.IndexOf('$');
	    if (bidx != -1)
	      cname = cname.Remove(bidx);
	    return cname;
	  }

	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  private void WriteStartElement(XmlWriter writer, string localName)
	  {
	    // Every written element gets the av prefix and namespace from config, which is the same
	    // namespace the readers check.
	    writer.WriteStartElement(config.namespace_av_prefix, localName, config.namespace_av);
	  }

	  /// <summary>
	  /// Writes Code, Description and Active as sibling elements, in the order
	  /// ReadDictionaryListItem expects.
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
	  /// The reader must be on the Code element; the named read throws XmlException otherwise.
	  /// Description and Active are optional and default to "" and true. Each ReadElementContentAs
	  /// call moves past the end tag, so the LocalName checks look at the next sibling. For
	  /// example, &lt;Code&gt;5&lt;/Code&gt;&lt;Active&gt;false&lt;/Active&gt; gives Code "5",
	  /// Description "", Active false.
	  /// </summary>
	  public static DictionaryListItem ReadDictionaryListItem(XmlReader reader)
        {
            var code = reader.ReadElementContentAsString(DictionaryListItem.Code_tag, config.namespace_av);
            var description = "" ;

	    if (reader.LocalName == DictionaryListItem.Description_tag)
	      description = reader.ReadElementContentAsString(DictionaryListItem.Description_tag, config.namespace_av);

	    bool active = true;

	    if (reader.LocalName == DictionaryListItem.Active_tag)
                active = reader.ReadElementContentAsBoolean(DictionaryListItem.Active_tag, config.namespace_av);

	    var item = new DictionaryListItem() {Code = code, Description = description, Active = active};

	    return item;
	  }

	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------

	  private void DeserPage(XmlReader reader, Page page, List<BaseControl> controls)
	  {
	    // Captured before ReadStartElement, because afterwards the reader is on the following node
	    // and IsEmptyElement no longer describes the page.
	    var isEmptyPage = reader.IsEmptyElement;

	    var actual_page_tag_name = getCorrectName(page.SerializingTag);
	    var actual_report_tag_name = getCorrectName(newReport.SerializingTag);

	    // The page's element is absent at this position. The page is hidden unless it is
	    // mandatory, and the reader is not advanced, so a later control can still match the
	    // current element.
	    if (reader.LocalName != actual_page_tag_name)
	    {

	      if (!page.IsMandatoryToFill) page.IsShownPanel = false;
	      return;
	    }

	    // When the alternate serializer reports that it handled the element, the standard reading
	    // below is skipped entirely.
	    if (alternateSerializer.Deserialize(reader, page))
	    {
	      return;
	    }

	    // Throws XmlException if the element's namespace differs from config.namespace_av.
	    reader.ReadStartElement(actual_page_tag_name, config.namespace_av);

	    if (isEmptyPage)
	    {
	      if (!page.IsMandatoryToFill) page.IsShownPanel = false;
	      return;
	    }


	    // Only a page whose element is present and has content is shown.
	    page.IsShownPanel = true;

	    if (page is Report)
	    {
	      // The Files element of a report with attachments is expected before any control
	      // elements.
	      if ((page as Report).AttachFile)
	      {
	        DeserFile(reader, page);
	      }


	    }

	    DeserControls(reader, page, controls);
          // An XmlException from ReadEndElement is rethrown so it reaches the user-facing catch.
          // Any other exception skips the rest of the page element.
          try
	    {
              reader.ReadEndElement();
            }
	    catch (XmlException) {throw;}
	    catch (Exception)
	    {
	      reader.Skip();
	    }
	  }
	  //----------------------------------------------------------------------------
	  private void DeserFile(XmlReader reader, Page page)
	  {
	    // report.File is always replaced, and it becomes an empty list when no Files element is
	    // present at this position.
	    var files = new List<FileList>();

	    var isEmptyElement = reader.IsEmptyElement;

	    if (reader.LocalName == "Files")
	    {
	      reader.ReadStartElement();
	      while (reader.LocalName == "File")
	      {
	        // The file name comes from the first attribute of each File element.
	        var fileName = reader.GetAttribute(0).ToString();
	        reader.ReadStartElement();

	        isEmptyElement = reader.IsEmptyElement;

	        if (!isEmptyElement)
	        {
	          // ReadContentAsString reads the text content and stops at the closing tag.
	          files.Add(new FileList(fileName, reader.ReadContentAsString(), reader.LocalName));
	        }
	        reader.ReadEndElement();
	      }
	      // Closes the Files wrapper so the reader is ready for the first control element.
	      reader.ReadEndElement();
	    }

	    (page as Report).File = files;
	  }
	  //----------------------------------------------------------------------------
	  private void DeserControls(XmlReader reader, Page page, List<BaseControl> controls)
	  {
	    // Model controls are visited in order, and each handler consumes the current element only
	    // if its tag matches. Links are skipped here. A nested Page is read by DeserPage. A
	    // MetaConrol has no element of its own: its children are read inline with the same page
	    // and skip the tag check below.
	    foreach (var ctrl in controls)
	    {
            Console.WriteLine(ctrl.Name + " = "  + ctrl.Caption);
            // Связи обрабатываем отдельно
            if (ctrl is Link) continue;
	      if (ctrl is Page)
	      {
	        DeserPage(reader, ctrl as Page, ctrl.Children);
	      }

	      if (ctrl is MetaConrol)
	      {
	        DeserControls(reader, page, (ctrl as MetaConrol).Children);
	      }
	      // Если мы встретились с тэгом не для этого редактора, то не пытаемся читать, а берем следующий
	      else if (reader.LocalName != ctrl.SerializingTag && reader.LocalName != ctrl.AlternativeSerializingTag)
	        continue;

	      // These checks are independent rather than else-if. ComboBox, grid and MetaGrid handlers
	      // recheck the tag themselves. SimpleEdit, SimpleRichEdit and MemoEdit rely on the tag
	      // check above.
	      if (ctrl is MetaGrid)
	      {
	        DeserMetaGrid(reader, ctrl);
	      }


	      if (ctrl is SimpleEdit)
	      {
	        DeserSimpleEdit(reader, ctrl);
	      }

	      if (ctrl is SimpleRichEdit)
                {
                    DeserSimpleRichEdit(reader, ctrl as SimpleRichEdit);
                }
                if (ctrl is MemoEdit)
	      {
	        DeserMemoEdit(reader, page, ctrl);
	      }

	      if (ctrl is Grid)
	      {
	        DeserGrid( reader, ctrl);
	      }

	      if (ctrl is GridAddedRow)
	      {
	        DeserGridAddedRow( reader, ctrl);
	      }

	      if (ctrl is GridAddedPage)
	      {
	        DeserGridAddedPage( reader, ctrl);
	      }

	      if (ctrl is ComboBox)
	      {
	        DeserComboBox( reader, ctrl);
	      }

	    }
	  }

	  //----------------------------------------------------------------------------
	  private void DeserComboBox(XmlReader reader, BaseControl editor)
	  {
	    // IsEmptyElement is captured before ReadStartElement moves the reader past the start tag.
	    var isEmptyElement = reader.IsEmptyElement;

	    // Если мы встретились с тэгом не для этого редактора, то не пытаемся читать.
	    if (reader.LocalName != editor.SerializingTag)
	      return;

	    reader.ReadStartElement();

	    if (isEmptyElement)
	    {
	      // An empty element clears the selection.
	      editor.EditValue = null;
	      return;
	    }

	    DictionaryListItem item = ReadDictionaryListItem(reader);

	    // Only the Code from the document is used. The shown Name comes from the combo's Source.
	    // For example, a document item 3/"X" with a source item 3/"Y" yields ID "3" and Name "Y".
	    // A code not in the source clears the value.
	    var sourceItem = (editor as ComboBox).Source.Items.Where(x => x.Code == item.Code).FirstOrDefault();
	    if (sourceItem == null) editor.EditValue = null;
	    else
	      editor.EditValue = new torbetraComboBoxItem { ID = sourceItem.Code, Name = sourceItem.Description };

	    reader.ReadEndElement();
	  }

	  private void DeserGridAddedPage(XmlReader reader, BaseControl editor)
	  {
	    var isEmptyElement = reader.IsEmptyElement;

	    // Если мы встретились с тэгом не для этого редактора, то не пытаемся читать.
	    if (reader.LocalName != editor.SerializingTag)
	      return;

	    reader.ReadStartElement();

	    if (isEmptyElement)
	      return;

	    var gridAddedPage = editor as GridAddedPage;
	    // The existing comment explains that child page 0 already exists when the group is
	    // created, so the first page read from the document goes into Children[1], the second into
	    // Children[2], and so on. Each NewPage call must make that index exist.
	    int pageIndex = 1;
	    // Data gets one column per configured column, named by FieldName and holding the default
	    // string type.
	    var table = new DataTable();
	    foreach (var col in gridAddedPage.Columns)
	    {
	      table.Columns.Add(col.FieldName);
	    }
	    gridAddedPage.Data = table;

	    // Reads one page per consecutive element that carries the tag of the first child page, and
	    // stops at any other tag or at the closing tag.
	    while (reader.IsStartElement() && reader.LocalName == gridAddedPage.Children[0].SerializingTag)
	    {
	      gridAddedPage.NewPage(-1);

	      // 1-я страница всегда создается при создании группы с динамическим ростом
	      DeserPage(reader, gridAddedPage.Children[pageIndex] as Page, gridAddedPage.Children[pageIndex].Children);
	      pageIndex++;
	    }

	    reader.ReadEndElement();
	  }

	  private  void DeserGridAddedRow(XmlReader reader, BaseControl ctrl)
	  {
	    var isEmptyElement = reader.IsEmptyElement;
	    // Если мы встретились с тэгом не для этого редактора, то не пытаемся читать.
	    if (reader.LocalName != ctrl.SerializingTag)
	      return;

	    // An empty element is consumed and leaves grid.Data as it was.
	    reader.ReadStartElement();

	    if (!isEmptyElement)
	    {
	      DeserGridAddedRowBody(reader, ctrl);
	      reader.ReadEndElement();
	    }
	}

	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  //-----------------------------------------------------------------------------
	  private void DeserGridAddedRowBody(XmlReader reader, BaseControl ctrl)
	  {
	    var grid = ctrl as GridAddedRow;

	    // An existing table is reused but emptied of both columns and rows, so no earlier rows
	    // survive the load.
	    if (grid.Data == null)
	    {
	      grid.Data = new DataTable();
	    }
	    else
	    {
	      grid.Data.Columns.Clear();
	      grid.Data.Rows.Clear();
	    }


	    foreach (var columnEditor in grid.Columns)
	    {
	      grid.Data.Columns.Add(new DataColumn(columnEditor.Name, columnEditor.GetType()));

	    }

	    int rowIndex = -1;
	    // Rows are read for as long as consecutive elements carry the row tag. A row is added to
	    // Data before its cells are read, so an empty row element still yields a row whose cells
	    // stay at their defaults.
	    while (reader.IsStartElement() && reader.LocalName == grid.SerializingRowTag)
	    {
	      rowIndex++;

	      var newRow = grid.Data.NewRow();
	      grid.Data.Rows.Add(newRow);


	      var isEmptyElement = reader.IsEmptyElement;
	      reader.ReadStartElement(grid.SerializingRowTag, config.namespace_av);

	      if (!isEmptyElement)
	      {
	        foreach (var columnEditor in grid.Columns)
	        {
	          if (columnEditor.Type == GridCellType.Label)
	          {
	            newRow[columnEditor.Name] = columnEditor.TextLabel;
	          }

	          // A column whose element is missing keeps its default, and the reader stays put for
	          // the next column's tag.
	          if (reader.LocalName != columnEditor.SerializingTag)
	            continue;

	          object val = DBNull.Value;
	          if (!reader.IsEmptyElement)
	          {
	            // For List columns, the nested dictionary item is read and only its Code is
	            // stored. The continue skips the assignment at the end of the loop.
	            if (columnEditor.Type == GridCellType.List)
	            {
	              if (!reader.IsEmptyElement)
	              {
	                reader.ReadStartElement();
	                newRow[columnEditor.Name] = ReadDictionaryListItem(reader).Code;
	                reader.ReadEndElement();
	                continue;
	              }
	              reader.ReadStartElement();
	            }
	            // Each ReadElementContentAs call consumes the whole cell element up to and
	            // including its end tag, leaving the reader on the next cell or the row's end tag.
	            switch (columnEditor.Type)
	            {
	              case GridCellType.Label:
	              case GridCellType.String:
	                val = reader.ReadElementContentAsString();
	                break;
	              case GridCellType.Check:
                    if (columnEditor.boolSerializationType == BoolSerializtionType.yesno)
                    {
                        var yesNo = new YesNoClass(config.namespace_av);
                        yesNo.ReadXml(reader);
                        val = yesNo.EditValue;
                    }
                    else
                    {
                        if (!reader.IsEmptyElement) val = reader.ReadElementContentAsBoolean();
                        else reader.ReadStartElement();
                    }
	                break;
	              case GridCellType.Date:
	                if (!reader.IsEmptyElement) val = reader.ReadElementContentAsDateTime();
	                else reader.ReadStartElement();
	                break;
	              case GridCellType.Double:
                      if (!reader.IsEmptyElement) val = reader.ReadElementContentAsDouble();
                      else reader.ReadStartElement();
                      break;
	              case GridCellType.Integer:
                      if (!reader.IsEmptyElement) val = reader.ReadElementContentAsLong();
                      else reader.ReadStartElement();
                      break;
	            }
	          }
	          else
	            reader.Read();
		  
	          if (columnEditor.Type != GridCellType.Label)
	          {
	            newRow[columnEditor.Name] = val;
	          }
	        }
	        reader.ReadEndElement();
	      }

	    }


	    // Marks the loaded rows as Unchanged, so data read from the file does not show up as
	    // pending edits.
	    grid.Data.AcceptChanges();

	    // Throws on a repeated control name; see the tables field.
	    tables.Add(ctrl.Name, grid);
	  }

	  //---------------------

	  private void DeserGrid(XmlReader reader, BaseControl ctrl)
	  {
	    var isEmptyElement = reader.IsEmptyElement;
	    // Если мы встретились с тэгом не для этого редактора, то не пытаемся читать.
	    if (reader.LocalName != getCorrectName(ctrl.SerializingTag))
	      return;

	    reader.ReadStartElement();

	    if (isEmptyElement)
	    {
	      return;
	    }

	    DeserGridBody(reader, ctrl);
	    
	    reader.ReadEndElement();

	}

	  /// <summary>
	  /// Builds a fresh table with one string column per grid column. Rows are fixed by the model:
	  /// every model row must have its element, in order, because the named ReadStartElement throws
	  /// XmlException on a mismatch. Missing cells inside a row are tolerated.
	  /// </summary>
	  private void DeserGridBody(XmlReader reader, BaseControl ctrl)
	  {
	    var grid = ctrl as Grid;
	    int rowIndex = 0;
	    grid.Data = new DataTable();
	    foreach (var columnEditor in grid.Columns)
	    {
	      grid.Data.Columns.Add(columnEditor.Name);
	    }

	    foreach (var rowEditor in grid.Rows)
	    {
	      var isEmptyElement = reader.IsEmptyElement;
	      reader.ReadStartElement(rowEditor.SerializingTag, config.namespace_av);

	      if (isEmptyElement)
	      {
	        // For an empty row, label cells show their caption and all other cells become null;
	        // the table row gets captions and DBNull.
	        foreach (var cell in grid.Rows[rowIndex].Cells)
	        {
                    if (cell.Type == GridCellType.Label)
                    {
                        cell.EditValue = cell.Caption;
                        continue;
                    }
                    cell.EditValue = null;
	          }
	          grid.Data.Rows.Add( grid.Rows[rowIndex].Cells.Select(x => x.Type == GridCellType.Label ? x.Caption : DBNull.Value ).ToArray());
	          rowIndex++;
	       }
	      else
	      {
	        // rowEditor and grid.Rows[rowIndex] are the same row, since rowIndex advances once per
	        // model row. cellIndex follows the position in Cells, so both lists are addressed by
	        // the same index.
	        int cellIndex = -1;
	        foreach (var cell in rowEditor.Cells)
	        {
	          ++cellIndex;
	          if (reader.LocalName != cell.SerializingTag)
	          {
	          
	          }
	          else
	          {
	            object val = null;
	            if (!reader.IsEmptyElement)
	            {
	              switch (cell.Type)
	              {
	                case GridCellType.Label:
	                case GridCellType.String:
	                  val = reader.ReadElementContentAsString();
	                  break;
	                case GridCellType.Check:
                    if (cell.boolSerializationType == BoolSerializtionType.yesno)
                    {
                        var yesNo = new YesNoClass(config.namespace_av);
                        yesNo.ReadXml(reader);
                        val = yesNo.EditValue;
                    } else
                    {
                        if (!reader.IsEmptyElement) val = reader.ReadElementContentAsBoolean();
                        else reader.ReadStartElement();
                    }
	                  break;
	                case GridCellType.Date:
	                  if (!reader.IsEmptyElement) val = reader.ReadElementContentAsDateTime();
	                  else reader.ReadStartElement();
	                  break;
	                case GridCellType.Double:
	                  if (!reader.IsEmptyElement)
	                  {
	                    // The text is converted with ConvertToDoubleGl, and text that raises
	                    // FormatException becomes 0. For example, "abc" yields 0.0 instead of
	                    // failing the load.
	                    var st = (string)reader.ReadElementContentAs(typeof(string), null);
	                    try
	                    {
	                      val = torbetra.Utils.Utils.ConvertToDoubleGl(st);
	                    }
	                    catch (FormatException)
	                    {
	                      val = 0d;
	                    }
	                  }
	                  else reader.ReadStartElement();
	                  break;
	                case GridCellType.Integer:
	                  if (!reader.IsEmptyElement) val = reader.ReadElementContentAsLong();
	                  else reader.ReadStartElement();
	                  break;
	                case GridCellType.List:
	                  if (!reader.IsEmptyElement)
	                  {
	                    reader.ReadStartElement();
	                    val = ReadDictionaryListItem(reader).Code;
	                    reader.ReadEndElement();
	                  }
	                  else reader.ReadStartElement();
                      break;
                    }
              }
	            else
	            {
	              // An empty cell element is stepped over, and its value is null.
	              reader.Read();
	            }
	            // Label cells always show their caption, whatever the document holds.
	            if (cell.Type != GridCellType.Label)
	            {
	              grid.Rows[rowIndex].Cells[cellIndex].EditValue = val;
	            }
	            else
	            {
                        grid.Rows[rowIndex].Cells[cellIndex].EditValue = grid.Rows[rowIndex].Cells[cellIndex].Caption;
                    }

	          }
	        }
	        // Builds the table row in cell order, with captions for labels. DataRowCollection.Add
	        // throws if a row has more cells than the table has columns.
	        grid.Data.Rows.Add(grid.Rows[rowIndex].Cells.Select(x => x.Type == GridCellType.Label ? x.Caption : x.EditValue).ToArray());
	        rowIndex++;
	        reader.ReadEndElement();
	      }

	    }

	    tables.Add(ctrl.Name, grid);
	  }




	  /// <summary>
	  /// The mandatory flag is passed to the parent only when the element has content. The tables
	  /// inside the MetaGrid have no wrapper elements of their own: each Grid or GridAddedRow body
	  /// is read in Tables order directly from the MetaGrid's content, and tables of any other type
	  /// are skipped.
	  /// </summary>
	  private void DeserMetaGrid(XmlReader reader, BaseControl editor)
	  {
	    var isEmptyElement = reader.IsEmptyElement;

	    // Если мы встретились с тэгом не для этого редактора, то не пытаемся читать.
	    if (reader.LocalName != editor.SerializingTag)
	      return;

	    reader.ReadStartElement();

	    if (isEmptyElement)
	    {
	      return;
	    }

	    if ((editor as MetaGrid).IsMandatoryToFill)
	    {
	      editor.Parent.IsMandatoryToFill = true;
	    }

	    foreach(var table in ((editor as MetaGrid).Tables))
         {
           if (table is Grid)
	      DeserGridBody(reader, (table as Grid));
           else if (table is GridAddedRow)
             DeserGridAddedRowBody(reader, (table as GridAddedRow));


         }
	    reader.ReadEndElement();
	  }

	  /// <summary>
	  /// The type is recorded as "SimpleEdit;" plus the data type, for example
	  /// "SimpleEdit;Integer". An entry is added to controlParentsList for both empty and filled
	  /// elements.
	  /// </summary>
	  private void DeserSimpleEdit(XmlReader reader, BaseControl editor)
	  {
            controlParents = new ControlParents();

            var isEmptyElement = reader.IsEmptyElement;

            controlParents.ControlName = editor.Name;
            controlParents.ControlType = "SimpleEdit;" + (editor as SimpleEdit).DataType.ToString();
            controlParents.DetermineParents(editor);

            if (isEmptyElement)
	    {
	       editor.EditValue = null;
                // Steps past the empty element, so the next control sees the following tag.
                reader.Read();
                controlParents.ControlEditValue = "";
                controlParentsList.Add(controlParents.GetParents);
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
                    var yesNo = new YesNoClass(config.namespace_av);
                    yesNo.ReadXml(reader);
                    editor.EditValue = yesNo.EditValue;
	                }
	                else
                {
	                  editor.EditValue = reader.ReadElementContentAsBoolean();
	                }
                break;
	      case SimpleDataType.DateTime:
	            // DateTime is read by hand so that <x></x> with no text gives null instead of a
	            // parse error. After ReadStartElement the reader is on the end tag, whose Value is
	            // empty.
	            reader.ReadStartElement();
	            if (reader.Value == string.Empty)
	            {
	                editor.EditValue = null;
	            }
	            else
                {
                    editor.EditValue = reader.ReadContentAsDateTime();
	            }
	            reader.ReadEndElement();
	        break;
	      case SimpleDataType.Double:
	        editor.EditValue = reader.ReadElementContentAsDouble();
	        break;
	      case SimpleDataType.Integer:
	        editor.EditValue = reader.ReadElementContentAsLong();
	        break;
	    }
            // The recorded value is EditValue.ToString(), and a null value is recorded as "".
            controlParents.ControlEditValue = editor.EditValue == null ? "" : editor.EditValue.ToString();
            controlParentsList.Add(controlParents.GetParents);

        }

	  /// <summary>
	  /// There is no tag check here, because DeserControls has already matched the tag. The
	  /// mandatory flag goes to the parent only when the element has content.
	  /// </summary>
	  private void DeserMemoEdit(XmlReader reader, Page page, BaseControl editor)
	  {
	      bool isEmptyElement = reader.IsEmptyElement;

	      if (isEmptyElement)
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

	        var str = reader.ReadElementContentAsString();
	        // XmlReader normalises line endings to "\n" in text, so this restores Windows line
	        // breaks for the editor. For example, "a\nb" becomes "a\r\nb".
	        var escValue = str.Replace("\n", "\r\n");
	        editor.EditValue = escValue;
	      }
          
	  }

	    // черт его знает почему не делалось т.к. rtf, поэтому сделал отдельную десериализацию
	    private void DeserSimpleRichEdit(XmlReader reader, SimpleRichEdit editor)
	    {
            // The shared controlParents object is reused if a SimpleEdit created one, and its
            // fields are overwritten here. This method adds nothing to controlParentsList.
            if (controlParents == null) controlParents = new ControlParents();
            controlParents.ControlName = editor.Name;
            controlParents.ControlType = "SimpleRichEdit";
            controlParents.DetermineParents(editor);

            var isEmptyElement = reader.IsEmptyElement;

	        if (isEmptyElement)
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

	            string text = reader.ReadElementContentAsString();

	            var path = Path.Combine(torbetra.Utils.Config.GetAppPath(), "temp");
	            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

	            string filepath = Path.Combine(path, "RichEditData.rtf");

	            // The element holds base64 RTF. Invalid base64 throws FormatException, which
	            // reaches the catch in Deserialize. The bytes are written to temp\RichEditData.rtf
	            // under the application path, and FileMode.Create overwrites any earlier file.
	            byte[] buf = System.Convert.FromBase64String(text);
	            FileStream fs = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None);
	            fs.Write(buf, 0, buf.Length);
	            fs.Close();

	            // The RTF is loaded into a RichEditControl only to extract plain text. Formatting
	            // is not kept in EditValue.
	            RichEditControl richEditControl = new RichEditControl();

	            richEditControl.LoadDocument(filepath, DevExpress.XtraRichEdit.DocumentFormat.Rtf);
	            editor.EditValue = richEditControl.Text;
                controlParents.ControlEditValue = richEditControl.Text;

	        }
	    }


	  private void AddValidatorsToControlIfMandatoryToFill(BaseControl ctrl, bool IsMandatoryToFill)
	  {
	    if ((!IsMandatoryToFill)) return;
	  }
        /// <summary>
        /// Static, so it is shared by all instances. Each entry is the dictionary returned by
        /// GetParents for one control. It is cleared only by Deserialize(string, EditorMediator).
        /// </summary>
        public static List<Dictionary<string, Dictionary<string, string>>> controlParentsList = new List<Dictionary<string, Dictionary<string, string>>>();
    }



}
