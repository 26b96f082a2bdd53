using System.Collections.Generic;
using torbetra.Common.Serializer;
using torbetra.Common.ControlModel;
using System.Runtime.CompilerServices;
namespace DeSerializer
{
    public class ControlParents
    {
        private Dictionary<string, Dictionary<string, string>> lControlParents = null;
        private Dictionary<string, string> lparents = null;
        public Dictionary<string, Dictionary<string, string>> GetParents { 
            get {
                lControlParents.Clear();
                lparents["ControlType"] = ControlType;
                lparents["ControlEditValue"] = ControlEditValue;
                lControlParents.Add(ControlName, lparents);
                return lControlParents;
            }
        }
        
        public string ControlEditValue = "";
        public string ControlName = "";
        public string ControlType = "";
        public ControlParents()
        {
            lControlParents = new Dictionary<string, Dictionary<string, string>>();
            lparents = new Dictionary<string, string>();
        }
        public void DetermineParents(BaseControl Control)
        {           
            lparents.Clear();
            if (Control is GridCellItem)
            {

                GridCellItem cell = Control as GridCellItem;
                string cn = cell.Row.Name +";"+ cell.Column.Name +";"+ cell.Row.Grid.Name;
                BaseControl parent2 = cell.Row.Grid ;
                while (parent2.Parent != null) {
                    cn = cn +";"+ parent2.Parent.Name;
                	parent2 = parent2.Parent;
                }
                lparents.Add( cell.Name,  cn) ;
            }
            else
            {
                BaseControl pr = Control.Parent;
                while (pr != null)
                {
                    lparents.Add(pr.Name, pr.Class);
                    pr = pr.Parent;
                }
            }
        }
    }

}
