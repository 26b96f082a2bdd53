/*
 * Links a tree-list window to a report and closes a splash form once the window finishes loading.
 * The constructor sets View first, which wires the tree's focus-change event and the form's Load
 * event. It then creates a TreeListMediator that reads that View. Subclasses react to focus
 * changes by overriding the handler and must implement PostProcessingControlAdd, which the tree
 * mediator calls after it creates a node for a control.
 */
using System;
using System.Windows.Forms;
using torbetra.Common.ControlModel;
using torbetra.Common.View;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace torbetra.Common.Mediator
{
    public abstract class BaseMediator
    {
        protected  TreeListMediator treeListMediator;
        
        public  abstract void PostProcessingControlAdd(BaseControl control);

        public Form Splash { get; set; }

        private  Report _report;
        public  Report Report
        {
            get
            {
                return _report;
            }
            // Assigning a report rebuilds the whole tree. During construction treeListMediator is
            // still null, so nothing is refreshed then.
            set
            {
                _report = value;
                if (treeListMediator != null) treeListMediator.RefreshTreeList();
            }
        }

        private ITreeListWindow _view;
        public ITreeListWindow View
        {
            get
            {
                return _view;
            }
            set
            {
                // The value must be a Form as well as an ITreeListWindow, because its Load event
                // is used to close the splash.
                value.tlControls.FocusedNodeChanged += tlControls_FocusedNodeChanged;
                (value as Form).Load += BaseMediator_Load;
                _view = value;
            }

        }

        private void BaseMediator_Load(object sender, EventArgs e)
        {
            if (Splash != null) Splash.Close();
        }
           

        protected virtual void tlControls_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
           
        }

        private BaseMediator() { }
        /// <summary>
        /// View has to be assigned before the TreeListMediator is created, because that constructor
        /// subscribes to events on View.tlControls.
        /// </summary>
        public BaseMediator( ITreeListWindow view) {
            this.View = view;
            treeListMediator = new TreeListMediator(this);
        }
       
    }
}
