/*
 * Drives page navigation for an editor window and keeps a flat list of the report's controls.
 * Setting Report walks its Page and MetaConrol tree into basecontrols. ShowPage records
 * CurrentPage, asks the PageManager to show it, and then sets the window's section buttons from
 * what the page holds. ZeroFill and ClearCurrentPage act on CurrentPage, so a page must have been
 * shown first. ReInit resets validation, the page manager and the control list.
 */
using torbetra.Common.ControlModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace torbetra.Common.View
{
    public delegate void OnStatusEditorModelDelegate(object sender, string Status);
    public class EditorModel
    {
    	private IEditorWindow window;
        public  PageManager  pageManager;
        public Page CurrentPage;
        private Report _report;
		public event OnStatusEditorModelDelegate OnStatus;

        protected virtual void On_Status(string status)
        {
            if (OnStatus != null)
            {
                OnStatus(this, status);
            }
        }

        /// <summary>
        /// Filled by GetChildren through AddControlToList, with one entry per Name.
        /// </summary>
        public List<BaseControl> basecontrols = new List<BaseControl>();
        public List<Page> list_page = new List<Page>();

        public EditorModel(IEditorWindow window)
        {
            this.window = window;
            pageManager = new PageManager(window);
            pageManager.OnStatus += this.PageManager_OnStatus;
        }

        void PageManager_OnStatus(object sender, string Status)
        {
            
        }

        public Report Report
        {
            get { return _report; }
            // Setting the report also collects its controls into basecontrols; entries from an
            // earlier report stay unless ReInit has cleared them.
            set { _report = value; GetChildren(_report); }

        }

        public void ZeroFill()
        {
            if (CurrentPage != null)
            {
                ReportUtils.PageDoAction(CurrentPage.Children, ZeroFill);
            }
        }

        /// <summary>
        /// Writes 0 into empty Text or Integer cells. For a Grid it updates both the DataTable and
        /// the cell model, taking grid.Rows to line up with dt.Rows by index.
        /// </summary>
        private void ZeroFill(BaseControl bc)
        {
            int zero = 0;
            if (bc is Grid)
            {
                var grid = bc as Grid;
                DataTable dt = grid.Data;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var cells = grid.Rows[i].Cells;
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        var cell = cells[j];
                        if ((grid.Rows[i].Cells[j].Type == GridCellType.Text || grid.Rows[i].Cells[j].Type == GridCellType.Integer) && (dt.Rows[i][j] == DBNull.Value || dt.Rows[i][j] == null))
                        {
                            dt.Rows[i][j] = zero;
                            cell.EditValue = zero;
                        }
                    }
                }
            }

            // For a GridAddedRow the value also goes to the DevExpress GridView through
            // SetRowCellValue, and a cell that already holds a boxed int 0 is written again.
            if (bc is GridAddedRow)
            {
            	var  gridAddedRow=bc as GridAddedRow;
                DataTable dt =gridAddedRow.Data;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
	                    if ((gridAddedRow.Columns[j].Type == GridCellType.Text || gridAddedRow.Columns[j].Type == GridCellType.Integer) && (dt.Rows[i][j] == DBNull.Value || dt.Rows[i][j] == null ||dt.Rows[i][j].Equals(0)))
	                    {
	                        dt.Rows[i][j] = zero;
	                        (gridAddedRow.gc.Views[0] as DevExpress.XtraGrid.Views.Grid.GridView).SetRowCellValue(i, (gridAddedRow.gc.Views[0] as DevExpress.XtraGrid.Views.Grid.GridView).Columns[j], zero);
	                    }
                    }
                }
                // AcceptChanges marks the zero-filled rows as unchanged, so these writes do not
                // count as pending edits in the DataTable.
                dt.AcceptChanges();
                
            }
            
        }

        /// <summary>
        /// Walks the children depth first, descending into nested Page and MetaConrol controls;
        /// each container is added after its own descendants.
        /// </summary>
        public void GetChildren(Page p)
        {
            if (p == null) return;

            foreach (var item in p.Children)
            {
                if (item is Page) GetChildren(item as Page);
                if (item is MetaConrol) GetChildrenMetaControl(item as MetaConrol);
                AddControlToList(item);
            }
        }
        /// <summary>
        /// Scans linearly by Name, so when two controls share a Name only the first one reached is
        /// kept.
        /// </summary>
        private void AddControlToList(BaseControl control)
        {
            bool control_in_list = false;
            foreach (BaseControl bs in basecontrols)
            {
                if (bs.Name == control.Name) control_in_list = true;
            }
            if (!control_in_list) basecontrols.Add(control);

        }


        public void GetChildrenMetaControl(MetaConrol p)
        {
            foreach (var item in p.Children)
            {
                if (item is Page) GetChildren(item as Page);
                if (item is MetaConrol) GetChildrenMetaControl(item as MetaConrol);
                AddControlToList(item);
            }
        }

        public bool IsLoadPage(Page page)
        {
            return page.IsShownPanel || page.IsMandatoryToFill;
        }

        public void ReInit()
        {
            if (Report != null)
                Validator.ValidationCollection.ReInit(Report.guid);
            pageManager.ReInit();
            basecontrols.Clear();
        }

        /// <summary>
        /// Shows the report itself as the root page; unlike ShowPage, it does not update the
        /// section buttons.
        /// </summary>
        public void ShowFirstPage()
        {
            if (Report != null)
            {
                this.CurrentPage = Report;
                pageManager.ShowPage(Report, false);
            }
        }

        public ScrollableControl GetPage(Page page)
        {
        	return pageManager.GetPanel(page.Name);
        }
        
        public  void ShowPage(Page page,bool create=false)
        {
            this.CurrentPage = page;

            pageManager.ShowPage(page,create);
            SectionStoreButtonEnabled();
        }

        /// <summary>
        /// The Load, CSV and Encode buttons are off in both branches; only Save and the OTKAZ
        /// button follow TablePersists.
        /// </summary>
        private void SectionStoreButtonEnabled()
        {
            if (CurrentPage != null && TablePersists())
            {
                this.window.SaveSectionButton.Enabled = true;
                this.window.LoadSectionButton.Enabled = false;
                this.window.LoadTablesCSVButton.Enabled = false;
                this.window.LoadTableOTKAZButton.Enabled = true;
                this.window.EncodeButton.Enabled = false;
            }
            else
            {	
                this.window.SaveSectionButton.Enabled = false;
                this.window.LoadSectionButton.Enabled = false;
                this.window.LoadTablesCSVButton.Enabled = false;
                this.window.LoadTableOTKAZButton.Enabled = false;
                this.window.EncodeButton.Enabled = false;
            }
        }

        /// <summary>
        /// Returns true only when ReportUtils.GetControls finds exactly two Grid or GridAddedRow
        /// controls on the current page; finding one or three gives false.
        /// </summary>
        private bool TablePersists()
        {
            List<BaseControl> outList = new List<BaseControl>();
            var list = CurrentPage.Children;
            List<Type> types = new List<Type>()
            {
                typeof(Grid),typeof(GridAddedRow)
            };
            ReportUtils.GetControls(list, ref outList,types);

            if (outList != null)
            {
                if (outList.Count == 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
                return false;

        }

        private void EditMainForm_Navigate(object sender, Control.NavigateEventArgs args)
        {
            ShowPage(args.newPage,false);
        }



        /// <summary>
        /// Marks the report as changed before notifying EditValueChanged subscribers.
        /// </summary>
        private void torbetra_ControlEditValue_Changed(object sender, EventArgs e)
        {
            this.Report.ReportChange = true;
            RaiseEditValueChanged(e);
        }
        public event EventHandler EditValueChanged;
        protected void RaiseEditValueChanged(EventArgs e)
        {
            if (EditValueChanged != null) EditValueChanged(this, e);
        }

        

        /// <summary>
        /// Appends each nested Page under parent, parent before its children. The list is never
        /// cleared here, so repeated calls add the same pages again.
        /// </summary>
        public void GetChildrenPage(BaseControl parent)
        {

            foreach (BaseControl item in parent.Children)
            {
                if (item is Page)
                {
                    list_page.Add(item as Page);
                    GetChildrenPage(item);
                }

            }
        }
        

        /// <summary>
        /// Clears each visited control under CurrentPage and marks the nested pages unshown, then
        /// the page itself, and finally disposes its panel. CurrentPage must be set.
        /// </summary>
        public void ClearCurrentPage()
        {
            ReportUtils.DoAction(CurrentPage.Children, delegate (BaseControl x)
            {
                x.ClearProperty();
                if (x is Page)
                {
                    (x as Page).IsShownPanel = false;
                }
            });
            CurrentPage.IsShownPanel = false;
            pageManager.DisposePage(CurrentPage);



        }
    }
}
