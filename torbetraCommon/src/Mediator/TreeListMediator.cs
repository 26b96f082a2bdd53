/*
 * Builds and maintains the control tree shown in the window's tree list for the mediator's current
 * report. RefreshTreeList rebuilds everything from the report's children and dictionaries and
 * records every control and page it meets. It then wires add/remove events so later changes update
 * single nodes. In designer (Constructor) mode every control gets a node labelled by its Name. At
 * run time only pages get nodes, labelled by Caption, and container controls are walked through.
 * Bool edits and combo boxes linked to a page through ListControl show or hide that page's node.
 * The combo box handler also clears hidden page values and print items. Tree styling bolds any
 * page that has unfilled mandatory fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using torbetra.Common.View;
using torbetra.Common.ControlModel;
using System.Drawing;
using System.ComponentModel;
using DevExpress.XtraGrid.Columns;
using System.Data;
using torbetra.Common.Validator;
using torbetra.Utils;
namespace torbetra.Common.Mediator
{
    public class TreeListMediator
    {
        /// <summary>
        /// Row font captured from the tree at construction; it is the base for normal and bold page
        /// fonts.
        /// </summary>
        private Font _fontTree;
        /// <summary>
        /// Bold variant created lazily by tlControls_NodeCellStyle on first use and reused for
        /// every later node.
        /// </summary>
        private Font _fontBold;
        private BaseMediator formMediator { get; set; }
        private TreeListMediator() { }
        /// <summary>
        /// Every control met while building the tree; the page-visibility handlers scan it to find
        /// pages whose ListControl is a given editor.
        /// </summary>
        private HashSet<BaseControl> list_control = new HashSet<BaseControl>();
        /// <summary>
        /// Pages met while building, starting with the report itself; PageVisibleChange pairs these
        /// with their switch controls.
        /// </summary>
        private HashSet<Page> list_page = new HashSet<Page>();
        /// <summary>
        /// Stays null here, so nodes appended under it become top-level nodes of the tree.
        /// </summary>
        private TreeListNode rootNode = null;
        /// <summary>
        /// Node holding the report; designer dictionary lists take the report as their Parent
        /// through this node's Tag.
        /// </summary>
        private TreeListNode reportNode = null;
        /// <summary>
        /// Handlers are attached before formMediator is stored; they use the field only when the
        /// tree raises events later.
        /// </summary>
        public TreeListMediator(BaseMediator formMediator)
        {
           
            formMediator.View.tlControls.GetStateImage += new DevExpress.XtraTreeList.GetStateImageEventHandler(tlControls_GetStateImage);
            formMediator.View.tlControls.NodeCellStyle += new DevExpress.XtraTreeList.GetCustomNodeCellStyleEventHandler(tlControls_NodeCellStyle);
            formMediator.View.tlControls.CustomDrawNodeCell += TlControls_CustomDrawNodeCell;
            
            FontFree = formMediator.View.tlControls.Appearance.Row.Font;

            // Page add/remove and tree-changed notifications exist only on editor windows, so
            // other windows get no incremental page updates.
            if (formMediator.View is IEditorWindow )
            {
                var editorView = formMediator.View as IEditorWindow;
                editorView.PageVisibleChanged += PagePanels_Changed;
                editorView.TreeListChanged += editorView_TreeListChanged;
            }
            this.formMediator = formMediator;
        }

        private void TlControls_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
        }

        private void TlControls_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            // Selected nodes get a yellow background; every other node is drawn transparent.
            if(e.Node.Selected)
                e.Appearance.BackColor = Color.Yellow;
            else
                e.Appearance.BackColor = Color.Transparent;


           
        }

       
        #region Обработчики событий дерева

        /// <summary>
        /// Выделение автособираемой страницы жирным, если есть в ней ошибки.
        /// </summary>
       public void editorView_TreeListChanged(object sender, EventArgs e)
        {
            tlControls_Style();
        }

        /// <summary>
        /// Applies only at run time, and only when the focused node holds a Page. The selected-row
        /// font becomes bold when that page has missing mandatory values and regular otherwise. A
        /// new Font is built on each call.
        /// </summary>
        private void tlControls_Style() {
                                 
            if (this.formMediator.Report.RunMode != ViewType.Constructor && formMediator.View.tlControls.FocusedNode != null && formMediator.View.tlControls.FocusedNode.Tag is Page) //На тесте шрифт
            {
                Page p = formMediator.View.tlControls.FocusedNode.Tag as Page;
                if (ExistErrors(p, p.Children))
                {
                    formMediator.View.tlControls.Appearance.SelectedRow.Font = new Font(this.FontFree, FontStyle.Bold);
                }
                else
                {
                    formMediator.View.tlControls.Appearance.SelectedRow.Font = new Font(this.FontFree, this.FontFree.Style);
                }
            }
        }

        public Font FontFree
        {
            get
            {
                return _fontTree;
            }
            set
            {
                _fontTree = value;
            }
        }

        /// <summary>
        /// Runs for each node as it is styled at run time; a page node with missing mandatory data
        /// is drawn with the cached bold font, any other with FontFree.
        /// </summary>
        private void tlControls_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
        {
            if (this.formMediator.Report.RunMode != ViewType.Constructor) //На тесте шрифт
            {
                var node = e.Node;
                var p = (node.Tag as Page);
                if (ExistErrors(p, p.Children))
                {
                    e.Appearance.Font = _fontBold ?? (_fontBold = new Font(this.FontFree, FontStyle.Bold));
                }
                else
                {
                    e.Appearance.Font = this.FontFree;
                }

            }

        }

        /// <summary>
        /// When a page panel becomes visible, its children are added under its existing node and
        /// switch handling is re-run. When it is hidden, its nodes and validation entries are
        /// removed. Both paths restyle the focused row.
        /// </summary>
        private void PagePanels_Changed(object sender, PageViewInfoCollectionChangeEventArgs e)
        {
            if (e.type == ChangeType.Add)
            {
                createTreeList(e.page.page.tlItem, e.page.page.Children, false, true);
                PageVisibleChange();
                tlControls_Style();
            }
            else
            {
                removeTreeList(e.page.page);
                ValidationCollection.RemovePage(e.page.page);
                tlControls_Style();
            }
        }

        /// <summary>
        /// Событие запроса иконки для ветки дерева.
        /// </summary>
        private void tlControls_GetStateImage(object sender, GetStateImageEventArgs e)
        {
           // Nodes without a Tag keep the default image; any other Tag is cast to BaseControl.
           if (e.Node.Tag == null) return;
            BaseControl control = (BaseControl)e.Node.Tag;

            // The first matching type decides the image index. A SimpleEdit whose DataType is not
            // one of the five listed keeps the default index.
            if (control is Page)
                e.NodeImageIndex = 0;
            else
		       if (control is SimpleEdit)
	            {
                   if((control as SimpleEdit).DataType== torbetra.Common.ControlModel.SimpleDataType.DateTime)
                          e.NodeImageIndex = 9;
                   if ((control as SimpleEdit).DataType == torbetra.Common.ControlModel.SimpleDataType.Bool)
                        e.NodeImageIndex = 13;
                   if ((control as SimpleEdit).DataType == torbetra.Common.ControlModel.SimpleDataType.Double)
                        e.NodeImageIndex = 10;
                   if ((control as SimpleEdit).DataType == torbetra.Common.ControlModel.SimpleDataType.Integer)
                        e.NodeImageIndex = 12;
                   if ((control as SimpleEdit).DataType == torbetra.Common.ControlModel.SimpleDataType.String)
                        e.NodeImageIndex = 11;
                
	            }
            else
               if (control is Grid)
                    e.NodeImageIndex = 5;
                else
                    if (control is GridAddedRow)
                        e.NodeImageIndex = 6;
                    else
                        if(control is GridAddedPage || control is MetaGrid)
 	                        e.NodeImageIndex = 7;
	        else if (control is ComboBox)
                e.NodeImageIndex = 2;
            else
                if (control is Link)
                e.NodeImageIndex = 3;
            else if (control is DictionaryList)
                e.NodeImageIndex = 4;
            else
                if (control is MetaConrol)
                e.NodeImageIndex = 8;
            else
                if (control is SimpleRichEdit)
                e.NodeImageIndex = 11;
            else if (control is SimpleLabel)
                e.NodeImageIndex = 14;

            else if (control is MemoEdit)
                e.NodeImageIndex = 11;
        }

        /// <summary>
        /// Dictionary lists added to metadata after a refresh go to the top level, and their node
        /// is removed when the list raises ListRemoving.
        /// </summary>
        private void MetaData_ListAdded(object sender, MetaDataListAddedEventArgs e)
        {
            DictionaryList curControl = e.newItem;
            TreeListNode parentNode = rootNode;
            var node=formMediator.View.tlControls.AppendNode(new[] { curControl.Name, curControl.Caption }, parentNode, curControl);
            curControl.tlItem = node;
            curControl.ListRemoving +=control_ListRemoving;
        }

        private void control_ListRemoving(object sender, MetaDataListAddedEventArgs e)
        {
          
       
             formMediator.View.tlControls.DeleteNode(e.newItem.tlItem);
        }

        private void Report_ControlRemoving(object sender, torbetraControlsEventHandlerArgs args)
        {
           
                formMediator.View.tlControls.DeleteNode(args.control.tlItem);
        }

        /// <summary>
        /// Deletes the nodes of a page's direct children. For a GridAddedPage it first deletes
        /// nested child nodes and removes those children from the grid page.
        /// </summary>
        private void removeTreeList(Page page)
        {
            foreach (var control in page.Children)
            {
                if (control is GridAddedPage)
                {
                    var gridAddedPage = control as GridAddedPage;
                    // Walks backwards from the last child down to index 1, deleting each node
                    // before calling Remove on the child.
                    for (int i = gridAddedPage.Children.Count - 1; i > 0; i--)
                    {
                        formMediator.View.tlControls.DeleteNode(gridAddedPage.Children[i].tlItem);
                        gridAddedPage.Children[i].Remove();
                    }
                }

                formMediator.View.tlControls.DeleteNode(control.tlItem);
            }
        }
      
        /// <summary>
        /// Обновление дерева.
        /// </summary>
        public void RefreshTreeList()
        {
            // Both registries start empty on each rebuild, so controls from an earlier report are
            // no longer matched.
            list_control = new HashSet<BaseControl>();
            list_page = new HashSet<Page>();
            this.formMediator.View.tlControls.ClearNodes();
            rootNode = null;

            if (this.formMediator.Report != null)
            {
                // Designer mode labels the report node with its Name, run mode with its Caption in
                // both columns.
                bool isConstructor = this.formMediator.Report.RunMode == ViewType.Constructor;
                if (isConstructor)
                    reportNode = this.formMediator.View.tlControls.AppendNode(new[] { this.formMediator.Report.Name, this.formMediator.Report.Caption }, rootNode, this.formMediator.Report);
                else if (!isConstructor)
                    reportNode = this.formMediator.View.tlControls.AppendNode(new[] { this.formMediator.Report.Caption, this.formMediator.Report.Caption }, rootNode, this.formMediator.Report);
                // The report counts as the first page so its own ListControl takes part in
                // visibility handling.
                list_page.Add(this.formMediator.Report);//добавляем первую страницу - страницу формы
                this.formMediator.Report.tlItem = reportNode;
                createTreeList(reportNode, this.formMediator.Report.Children, isConstructor,false);
                // Metadata dictionaries are built at the top level, beside the report node, not
                // inside it.
                createTreeList(rootNode, this.formMediator.Report.MetaData.Dictionarys.ToList<BaseControl>(), isConstructor,false);
              
                PageVisibleChange();
                // Unsubscribing first keeps repeated refreshes of the same report from adding the
                // handler twice.
                this.formMediator.Report.ControlAdded -= Report_ControlAdded;
                this.formMediator.Report.ControlAdded += Report_ControlAdded;
                this.formMediator.Report.MetaData.ListAdded -= MetaData_ListAdded;
                this.formMediator.Report.MetaData.ListAdded += MetaData_ListAdded;
             }

            this.formMediator.View.tlControls.ExpandAll();
            
        }
       

        /// <summary>
        /// At run time, finds each registered page whose ListControl is a registered Bool
        /// SimpleEdit or a ComboBox. It attaches a change handler to that editor and applies the
        /// current value at once, so node visibility matches the data before any edit. Designer
        /// mode skips all of this.
        /// </summary>
        private void PageVisibleChange() {
             if (this.formMediator.Report.RunMode != ViewType.Constructor)
             {
                 foreach (var p in list_page)
                 {
                     foreach (var editor in list_control)
                     {
                         if (p.ListControl != null)
                         {
                             if (editor == p.ListControl)
                             {
                                 if (editor is SimpleEdit)
                                     if ((editor as SimpleEdit).DataType == SimpleDataType.Bool)
                                     {
                                         AddHandlerCheck_Changed(editor as SimpleEdit, p);
                                         Check_Change((editor as SimpleEdit));
                                     }
                                 if (editor is ComboBox)
                                 {
                                     AddHandlerComboBox_Changed(editor as ComboBox, p);
                                     torbetra_ComboBox_Changed(editor, null);
                                 }
                             }
                         }
                     }
                 }
             }
        }

    
        /// <summary>
        /// Обработчик добавления элемента в форму. Добавляем новый элемент в дерево и задаём ему обработчики. 
        /// </summary>
        /// <param name="args">Аргументы добавленного контрола</param>
        private void Report_ControlAdded(object sender, torbetraControlsEventHandlerArgs args)
        {
            BaseControl control = args.control;
            // A control added at run time is placed under whatever node Utils.CurrentNode holds at
            // that moment.
            TreeListNode node=Utils.Utils.CurrentNode;
            CreateTreeListControl(control, node, formMediator.Report.RunMode == ViewType.Constructor);
        }

        /// <summary>
        /// Создаёт дерево контролов, добавляет обработчики событий добавления и удаления контролов.
        /// </summary>
        private void createTreeList(TreeListNode parentNode, List<BaseControl> children, bool IsDesigner, bool CreateNotMandatoryPage=false)
        {
            // Outside the designer, children of a page whose panel is not shown are not built at
            // all.
            if (parentNode!=null && parentNode.Tag is Page)
            {
                Page page = (parentNode.Tag as Page);
                if (!page.IsShownPanel && !IsDesigner) return;
            }
            foreach (var control in children)
            {
                CreateTreeListControl(control, parentNode, IsDesigner);
            }

        }

        /// <summary>
        /// Reports true as soon as one mandatory value is missing anywhere under the page. It
        /// recurses into MetaConrol children and MetaGrid tables, always checking against the same
        /// page p.
        /// </summary>
        private bool ExistErrors(Page p, List<BaseControl> children)
        {
            // Hidden pages never count as having errors, so their nodes are not bolded.
            if (!p.IsShownPanel) {
                return false; 
            }
         
            foreach (var control in children)
            {
               
                if (control is MetaConrol)
                {
                    if (ExistErrors(p, (control as MetaConrol).Children)) return true;
                }
                else
                      if (control is MetaGrid)
                     {
                        
                         if (ExistErrors(p, (control as MetaGrid).Tables.OfType<BaseControl>().ToList())) return true;
                     }
                else
                    if (control is Grid)
                    {
                        {
                        // For a Grid, any mandatory cell whose EditValue is null counts as an
                        // error.
                        foreach (var row in (control as Grid).Rows) { 
                        foreach (var cell in row.Cells)
                        {
                            
                            if (cell.IsMandatoryToFill && cell.EditValue == null)
                            {
                               
                                        return true;
                                 
                            }
                        }
                        }
                       }
                    }
                    else
                          if (control is GridAddedRow)
                          {
                              // A mandatory GridAddedRow with no table or no rows is an error;
                              // otherwise each mandatory non-label column is checked row by row.
                              if (control.IsMandatoryToFill && ((control as GridAddedRow).Data == null || (control as GridAddedRow).Data.Rows.Count == 0))
                              {
                         
                                  return true;
                              }
                              if ((control as GridAddedRow).Data != null && (control as GridAddedRow).Data.Rows.Count > 0)
                              {
                                  GridAddedRow gar = (control as GridAddedRow);
                                  DataTable tbl = gar.Data;
                                  for (int col = 0; col < tbl.Columns.Count; col++)
                                  {
                                      // Column metadata is read by the same index as the DataTable
                                      // column, so both must list columns in the same order.
                                      if (gar.Columns[col].Type == GridCellType.Label || !gar.Columns[col].IsMandatoryToFill) continue;
                                      for (int row = 0; row < tbl.Rows.Count; row++)
                                      {
                                              // Example: with two rows and mandatory column 1
                                              // holding "x" in row 0 and an empty string in row 1,
                                              // the check reaches row 1 and returns true.
                                              if (tbl.Rows[row][col] == null || tbl.Rows[row][col].ToString() == string.Empty) return true; 
                                      }
                                  }
                              }
                          }

                          else
                            if (control is SimpleEdit || control is ComboBox)
                            {
                              
                                // Null and an empty-string value both count as unfilled for
                                // mandatory simple edits and combo boxes.
                                if (control.IsMandatoryToFill && (control.EditValue == null || control.EditValue.ToString() == ""))
                                { 
                                  
                                         return true;
                                }
                            }
            }
                              
            return false;
        }

        /// <summary>
        /// Registers the control, then builds its node according to mode. In the designer, a
        /// DictionaryList gets a node re-parented to the report, and every other control gets a
        /// Name-labelled node with its children built recursively. At run time only pages get
        /// nodes; MetaConrol and GridAddedPage are walked through, and other controls are only
        /// registered.
        /// </summary>
        private void CreateTreeListControl(BaseControl control, TreeListNode parentNode, bool IsDesigner)
        {

            if (control is Page) list_page.Add(control as Page);
            if (!list_control.Contains(control)) list_control.Add(control);
             //в дерево Метаданные добавляем списки (обращение к метаданным - одно для всех подключений на ведение НОФ)
            if (control is DictionaryList & IsDesigner)
            {
                //удаляем обработчик
                (control as DictionaryList).ListRemoving -= control_ListRemoving;
                //добавляем обработчик
                (control as DictionaryList).ListRemoving += control_ListRemoving;
                // Designer dictionary lists are parented to the report regardless of where they
                // are built.
                control.Parent = reportNode.Tag as BaseControl;
             var node  =formMediator.View.tlControls.AppendNode(new[] { control.Name, control.Caption }, parentNode, control); 
           
                control.tlItem = node;
            }
            else
            {
                // Handlers are attached before the run-time filter below, so non-page controls
                // inside a GridAddedPage still report additions and removals.
                addChangeHandler(IsDesigner, control);
                if (!IsDesigner && !(control is Page) && !(control is MetaConrol) && !(control is GridAddedPage))
                    return;
                if (!IsDesigner && control is Page)
                {
                    if (control is GridPage)
                    {
                        var node = formMediator.View.tlControls.AppendNode(new[] { control.Caption, control.Caption }, parentNode, control);

                        control.tlItem = node;
                        // PostProcessingControlAdd is called only after tlItem is set, so the
                        // subclass can reach the new node.
                        formMediator.PostProcessingControlAdd(control);
                        node.Visible = (control as GridPage).Visible_Page;


                        if (control.Children.Count > 0)
                            createTreeList(node, control.Children, IsDesigner);
                    }
                    else
                    {
                        //страница formPage (главная)
                        var node = formMediator.View.tlControls.AppendNode(new[] { control.Caption, control.Caption }, parentNode, control);

                        control.tlItem = node;
                        formMediator.PostProcessingControlAdd(control);
                        node.Visible = (control as Page).Visible_Page;

                        if (control.Children.Count > 0)
                            createTreeList(node, control.Children, IsDesigner);
                    }
                }

             

                if (!IsDesigner && control is GridAddedPage)
                {
                    var gap = control as GridAddedPage;
                    // Rows of a GridAddedPage are built from its Pages only when it has more than
                    // one child, and they are placed beside the grid page, not under it.
                    if (gap.Children.Count > 1)
                    {
                        createTreeList(parentNode, gap.Pages, IsDesigner);
                    }
                }

                // Children of a MetaConrol are flattened into the current parent; any page created
                // for it is hidden when the MetaConrol itself is not Visible.
                if (!IsDesigner && control is MetaConrol)
                {
                    foreach (var child in control.Children)
                    {
                        CreateTreeListControl(child, parentNode, IsDesigner);
                        // страница скрытого MetaConrol скрыта и в дереве
                        if (child is Page && child.tlItem != null && !(control as MetaConrol).Visible) child.tlItem.Visible = false;
                    }
                }
                if (IsDesigner)
                {
                    var node = formMediator.View.tlControls.AppendNode(new[] { control.Name, control.Caption }, parentNode, control);
                    control.tlItem = node;

                    formMediator.PostProcessingControlAdd(control);

                    if (control.Children.Count > 0)
                        createTreeList(node, control.Children, IsDesigner);
                }
            }

            // The parent is expanded after every insertion so newly built nodes are visible.
            if (parentNode != null)
                parentNode.Expanded = true;
        }

        /// <summary>
        /// In the designer every control is wired; at run time only pages and children of a
        /// GridAddedPage are. Removing before adding keeps a control from getting duplicate
        /// handlers.
        /// </summary>
        private void addChangeHandler(bool IsDesigner, BaseControl control)
        {
            if (IsDesigner || control is GridPage || control is GridAddedPage
                || control is Page || control.Parent is GridAddedPage)
            {
                control.ControlAdded -= Report_ControlAdded;
                control.ControlAdded += Report_ControlAdded;
                control.ControlRemoving -= Report_ControlRemoving;
                control.ControlRemoving += Report_ControlRemoving;
            }

        }
        #region обработчики отображения страниц

        private void AddHandlerCheck_Changed(SimpleEdit editor, Page p)
        {
            editor.PropertyChanged += torbetra_Check_Changed;
        }

        private void AddHandlerComboBox_Changed(ComboBox editor, Page p)
        {
            editor.PropertyChanged += torbetra_ComboBox_Changed;
        }
       

        private void torbetra_Check_Changed(object sender ,EventArgs e) {
            Check_Change(sender as SimpleEdit);
        }

        /// <summary>
        /// For each registered page switched by this edit, compares the edit's text with IsChecked.
        /// A match shows IsVisible. A value other than "True"/"False" combined with IsChecked
        /// "None" also shows IsVisible. Any other case, including a null value, falls back to
        /// Visible_Page. Example: EditValue true against IsChecked True gives IsVisible.
        /// </summary>
        private void Check_Change(SimpleEdit se) {
            foreach (var page in list_control)
            {
                if (page is Page)
                {
                    if ((page as Page).ListControl != null && (page as Page).ListControl == se)
                    {
                        TreeListNode tlItem_Page = (page as Page).tlItem;
                        if (se.EditValue != null) //первый режим
                        {
                            if (se.EditValue.ToString().Trim() == (page as Page).IsChecked.ToString().Trim())
                            {
                                //если значения одинаковы
                                tlItem_Page.Visible = (page as Page).IsVisible;
                            }
                            else if (se.EditValue.ToString().Trim() != "False" && se.EditValue.ToString().Trim() != "True" && (page as Page).IsChecked.ToString().Trim() == "None")
                            {
                                tlItem_Page.Visible = (page as Page).IsVisible;
                            }
                            else
                            {
                                tlItem_Page.Visible = (page as Page).Visible_Page;
                            }
                        }
                        else tlItem_Page.Visible = (page as Page).Visible_Page;
                    }
                }
            }
        }

        /// <summary>
        /// The sender is the combo box whose value changed; PageVisibleChange also calls this with
        /// null event args to apply the initial state.
        /// </summary>
        private void torbetra_ComboBox_Changed(object sender, EventArgs e) {
            foreach (var control in list_control)
            {
                if (control is Page)
                {
                    if ((control as Page).ListControl != null)
                    {
                        if ((control as Page).ListControl == sender)
                        {
                            TreeListNode tlItem_Page = ((Page)control).tlItem;
                            // A null or DBNull value always falls back to Visible_Page.
                            if ((sender as ComboBox).EditValue != null && !((sender as ComboBox).EditValue == DBNull.Value))
                            {
                                // The page is shown with IsVisible only when its Items contain the
                                // trimmed Code of the selected value.
                                if ((control as Page).Items != null && (control as Page).Items.Contains(ReportUtils.GetComboBoxValue((sender as ComboBox).EditValue).Code.Trim()))
                                {
                                    tlItem_Page.Visible = (control as Page).IsVisible;
                                }
                                else
                                {
                                    tlItem_Page.Visible = (control as Page).Visible_Page;
                                }
                            }
                            else
                            {
                                tlItem_Page.Visible = (control as Page).Visible_Page;
                            }

                            ((Page)control).IsShownPanel = tlItem_Page.Visible;

                            if (!((Page)control).IsShownPanel)
                            {
                                // When the page is hidden, descendants marked
                                // IsCleaningOnUnvisible are reset: simple edits to DefaultValue,
                                // others to null.
                                ReportUtils.DoAction(((Page)control).Children, x =>
                                {
                                    if (x.IsCleaningOnUnvisible)
                                    {
                                        if (x is SimpleEdit)
                                        {
                                            x.EditValue = (x as SimpleEdit).DefaultValue;
                                        }
                                        else
                                        {
                                            x.EditValue = null;
                                        }
                                    }
                                });
                            }

                            // The print items of the report at the page's root are assumed to be
                            // in display order, with a page's children immediately following it.
                            PrintItemCollection printItems = (control.Root as Report).PrintingForm.PrintItems;
                            var i = 0;

                            if (printItems.Count>0)
                            {
                                // Finds the first print item whose TextTemplate ends with the page
                                // caption and sets its IsInVisible from the node. The run of
                                // IsChild items right after it gets the same flag. Example: items
                                // [A, "Title Page1", c1, c2, B] mark indices 1-3, stop at B
                                // without changing it, then leave the outer loop.
                                do
                                {
				                    var item = printItems.ElementAt(i);
                                    if (item.TextTemplate != null && item.TextTemplate.EndsWith(((Page)control).Caption))
				                    {
	                                    item.IsInVisible = !tlItem_Page.Visible;
                                        do
                                        {
                                            i++;
                                            if (i >= printItems.Count) break;
                                            item = printItems.ElementAt(i);
                                            if (item.IsChild) item.IsInVisible = !tlItem_Page.Visible;
                                        } while (item.IsChild && i < printItems.Count);
                                        break;
				                    }
                                    i++;
                                } while (i < printItems.Count);
			                }
                        }
                    }
                }
            }
        }

        #endregion
        #endregion
        
    }
}
