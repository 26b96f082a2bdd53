/*
 * Keeps a shared map from a source field name to the controls that copy its value, and pushes each
 * new EditValue of a source control into those controls. Init walks the report and registers the
 * SimpleEdit and ComboBox controls that have a SourceControlName. The first registration for a
 * name finds the source controls by field name and subscribes to their PropertyChanged. After
 * that, SourceControl_PropertyChanged copies values forward, while GetEditValue pulls a value the
 * other way for one dependant. AddRange and RemoveRange add or drop SimpleEdit dependants under a
 * parent once Init has set the report.
 */
using torbetra.Common.ControlModel;
using torbetra.Common.Validator;
using torbetra.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using ComboBox = torbetra.Common.ControlModel.ComboBox;

namespace torbetra.Common.View
{
    public class DependantControl
    {
        /// <summary>
        /// Holds, for one source name, the controls whose field name matches it (SourceControls)
        /// and the editors that receive its value (DependantControls). The parameterless
        /// constructor leaves SourceControls null.
        /// </summary>
        public class DependantItem
        {
            public List<BaseControl> DependantControls { get; set; }
            public List<BaseControl> SourceControls { get; set; }

            public DependantItem()
            {
                DependantControls = new List<BaseControl>();
            }
            public DependantItem(List<BaseControl> source)
            {
                SourceControls = source;
                DependantControls = new List<BaseControl>();
            }
        }
        /// <summary>
        /// This field and Source2Controls are static, so every DependantControl instance shares
        /// them, and Init on any instance replaces the report and empties the map for all of them.
        /// </summary>
        private static Report report;
        /// <summary>
        /// Keyed by the SourceControlName of the dependants, which SourceControl_PropertyChanged
        /// matches against GetFieldName of the sender's Name.
        /// </summary>
        private static Dictionary<string, DependantItem> Source2Controls = new Dictionary<string, DependantItem>();
        /// <summary>
        /// Collects the controls under the static report whose GetFieldName(Name) equals name, so
        /// Init must have set report first. An empty result still creates an entry, with no sources
        /// to drive its dependants until AddEditValueHandler subscribes one.
        /// </summary>
        private List<BaseControl> GetSourceControls(string name)
        {
            List<BaseControl> ctrls = new List<BaseControl>();
            ReportUtils.DoAction(report.Children, delegate (BaseControl x)
            {

                if (Utils.Utils.GetFieldName(x.Name) == name)
                    ctrls.Add(x);

            });
            return ctrls;
        }

        public void Init(Report rep)
        {
            report = rep;
            // Clearing drops the earlier registrations, so the map reflects only the new report.
            Source2Controls.Clear();
            ReportUtils.DoAction(report.Children, delegate (BaseControl bs)
            {

                if (bs is SimpleEdit && !string.IsNullOrEmpty((bs as SimpleEdit).SourceControlName))
                {
                    Add(bs as SimpleEdit);
                }

                else if (bs is ComboBox && !string.IsNullOrEmpty((bs as ComboBox).SourceControlName))
                {
                    Add(bs as ComboBox);
                }

            });
        }

        /// <summary>
        /// Registers the SimpleEdit dependants found under parent, for controls added after Init;
        /// Add ignores repeats.
        /// </summary>
        public void AddRange(BaseControl parent)
        {

            ReportUtils.DoAction(parent.Children, delegate (BaseControl bs)
            {

                if (bs is SimpleEdit && !string.IsNullOrEmpty((bs as SimpleEdit).SourceControlName))
                {
                    Add(bs as SimpleEdit);
                }
            });
        }
        /// <summary>
        /// Registers edit under its SourceControlName and returns false, changing nothing, when it
        /// is already there. Source controls are looked up and subscribed only when the name gets
        /// its first entry, so source controls created later are not picked up here.
        /// </summary>
        private bool Add(SimpleEdit edit)
        {
            if (!(Source2Controls.ContainsKey(edit.SourceControlName) && Source2Controls[edit.SourceControlName].DependantControls.Contains(edit)))
            {


                if (!Source2Controls.ContainsKey(edit.SourceControlName))
                {
                    List<BaseControl> source = GetSourceControls(edit.SourceControlName);
                    foreach (var item in source)
                    {
                        item.PropertyChanged += SourceControl_PropertyChanged;
                    }
                    Source2Controls.Add(edit.SourceControlName, new DependantItem(source));
                }
                Source2Controls[edit.SourceControlName].DependantControls.Add(edit);
                return true;
            }
            return false;
        }
        private bool Add(ComboBox edit)
        {
            if (!(Source2Controls.ContainsKey(edit.SourceControlName) && Source2Controls[edit.SourceControlName].DependantControls.Contains(edit)))
            {
                if (!Source2Controls.ContainsKey(edit.SourceControlName))
                {
                    List<BaseControl> source = GetSourceControls(edit.SourceControlName);
                    foreach (var item in source)
                    {
                        item.PropertyChanged += SourceControl_PropertyChanged;
                    }
                    Source2Controls.Add(edit.SourceControlName, new DependantItem(source));
                }
                Source2Controls[edit.SourceControlName].DependantControls.Add(edit);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unregisters the SimpleEdit dependants under parent; the source entry and its
        /// PropertyChanged subscriptions stay in the map.
        /// </summary>
        public void RemoveRange(BaseControl parent)
        {
            ReportUtils.DoAction(parent.Children, delegate (BaseControl bs)
            {

                if (bs is SimpleEdit && !string.IsNullOrEmpty((bs as SimpleEdit).SourceControlName))
                {
                    Remove(bs as SimpleEdit);
                }
            });
        }
        private bool Remove(ComboBox edit)
        {
            if ((Source2Controls.ContainsKey(edit.SourceControlName) && Source2Controls[edit.SourceControlName].DependantControls.Contains(edit)))
            {
                Source2Controls[edit.SourceControlName].DependantControls.Remove(edit);
                return true;
            }
            return false;
        }
        private bool Remove(SimpleEdit edit)
        {
            if ((Source2Controls.ContainsKey(edit.SourceControlName) && Source2Controls[edit.SourceControlName].DependantControls.Contains(edit)))
            {
                Source2Controls[edit.SourceControlName].DependantControls.Remove(edit);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Subscribes a control created after registration when its field name is already a key, so
        /// it also drives the dependants of that name.
        /// </summary>
        public void AddEditValueHandler(BaseControl control)
        {
            if (Source2Controls.ContainsKey(Utils.Utils.GetFieldName(control.Name)))
            {
                control.PropertyChanged += SourceControl_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only to EditValue changes. A null value from a control on a page that is not
        /// shown is ignored, so an unshown page does not clear its dependants.
        /// </summary>
        private void SourceControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EditValue")
            {
                var source = sender as BaseControl;
                if (!source.ParentPage.IsShownPanel && source.EditValue == null)
                {
                    return;
                }
                if (Source2Controls.ContainsKey(Utils.Utils.GetFieldName(source.Name)))
                {
                    foreach (var item in Source2Controls[Utils.Utils.GetFieldName(source.Name)].DependantControls)
                    {
                        // A source without a postfix feeds every dependant of the name. A source
                        // with postfix P feeds only the dependants whose postfix is also P, which
                        // keeps repeated copies of a field paired.
                        if (string.IsNullOrEmpty(Utils.Utils.GetNamePostfix(source.Name)) ||
                            (Utils.Utils.GetNamePostfix(item.Name) == Utils.Utils.GetNamePostfix(source.Name)))
                        {
                            // For a DateTime source, a non-null value goes through
                            // Convert.ToDateTime, so the dependant gets a DateTime even when the
                            // source holds, for example, a date string.
                            if (source is SimpleEdit && (source as SimpleEdit).DataType == SimpleDataType.DateTime)
                            {
                                if (source.EditValue != null)
                                    item.EditValue = Convert.ToDateTime(source.EditValue);
                                else item.EditValue = source.EditValue;
                            }
                            else
                            if (source is SimpleEdit && (source as SimpleEdit).DataType == SimpleDataType.Bool)
                            {
                                if (source.EditValue != null && source.EditValue.ToString() == "1") item.EditValue = null; else item.EditValue = source.EditValue;

                            }
                            else
                            {
                                item.EditValue = source.EditValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pulls into edit the value of the registered source control whose name postfix equals
        /// edit's. Only SimpleEdit targets are written, using the same DateTime conversion as the
        /// push path. If several sources share the postfix, the last one wins.
        /// </summary>
        public void GetEditValue(string source_name, BaseControl edit)
        {
            if (Source2Controls.ContainsKey(source_name))
            {
                foreach (var sourceControl in Source2Controls[Utils.Utils.GetFieldName(source_name)].SourceControls)
                {
                    if (Utils.Utils.GetNamePostfix(sourceControl.Name) == Utils.Utils.GetNamePostfix(edit.Name))
                    {
                        var value = sourceControl.EditValue;
                        if (edit is SimpleEdit)
                        {
                            if ((edit as SimpleEdit).DataType == SimpleDataType.DateTime)
                            {
                                if (value != null)
                                    edit.EditValue = Convert.ToDateTime(value);
                                else edit.EditValue = value;
                            }
                            else
                            if ((edit as SimpleEdit).DataType == SimpleDataType.Bool)
                            {
                                if (value != null && value.ToString() == "1") edit.EditValue = null; else edit.EditValue = value;

                            }
                            else
                            {
                                edit.EditValue = value;
                            }
                        }
                    }
                }
            }
        }
        

    }
}
