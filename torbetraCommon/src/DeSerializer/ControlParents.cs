/*
 * Builds a lookup of a control's ancestry for serialization. DetermineParents fills a shared inner
 * dictionary from one control, and GetParents then wraps that dictionary under ControlName, adding
 * ControlType and ControlEditValue to it. The public fields and DetermineParents must both be set
 * before GetParents is read.
 */
using System.Collections.Generic;
using torbetra.Common.Serializer;
using torbetra.Common.ControlModel;
using System.Runtime.CompilerServices;
namespace DeSerializer
{
    public class ControlParents
    {
        /// <summary>
        /// Both dictionaries are reused across calls: GetParents returns the same instances each
        /// time, so a later DetermineParents call changes a result already handed out.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> controlParents = null;
        private Dictionary<string, string> parents = null;
        public Dictionary<string, Dictionary<string, string>> GetParents { 
            get {
                controlParents.Clear();
                // These keys share the dictionary with ancestor names, so an ancestor named
                // ControlType or ControlEditValue has its entry overwritten here.
                parents["ControlType"] = ControlType;
                parents["ControlEditValue"] = ControlEditValue;
                controlParents.Add(ControlName, parents);
                return controlParents;
            }
        }
        
        public string ControlEditValue = "";
        public string ControlName = "";
        public string ControlType = "";
        public ControlParents()
        {
            controlParents = new Dictionary<string, Dictionary<string, string>>();
            parents = new Dictionary<string, string>();
        }
        public void DetermineParents(BaseControl control)
        {           
            parents.Clear();
            if (control is GridCellItem)
            {

                GridCellItem cell = control as GridCellItem;
                // A cell yields one entry: the cell name maps to a semicolon path from the row
                // outward, e.g. Row1;Col2;Grid1;Page1 for a grid placed directly on Page1.
                string cellPath = cell.Row.Name +";"+ cell.Column.Name +";"+ cell.Row.Grid.Name;
                BaseControl parent = cell.Row.Grid ;
                while (parent.Parent != null) {
                    cellPath = cellPath +";"+ parent.Parent.Name;
                	parent = parent.Parent;
                }
                parents.Add( cell.Name,  cellPath) ;
            }
            else
            {
                BaseControl parent = control.Parent;
                while (parent != null)
                {
                    // Other controls yield one entry per ancestor, mapping name to class with the
                    // nearest ancestor first; two ancestors with the same name make Add throw.
                    parents.Add(parent.Name, parent.Class);
                    parent = parent.Parent;
                }
            }
        }
    }

}
