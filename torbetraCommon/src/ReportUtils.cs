/*
 * Walks the control tree of a Report: it finds pages and controls by type or name, sets parent and
 * grid back-references, renames subtrees and checks whether enclosing containers are visible. The
 * recursive walkers enter different containers. The name search and GetControls follow pages,
 * MetaConrol children and the GridPage inside a GridAddedPage, and GetControls also enters
 * MetaGrid tables. DoAction and CheckParentControls go further, into grid columns, rows and cells.
 * The class also rebuilds the global model list from the .aff files in the models folder, and it
 * can unpack a zip of models with a PowerShell script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torbetra.Common.ControlModel;
using torbetra.Utils;
using System.Management.Automation;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using torbetra.Common.Serializer;
using System.Xml;
using System.Collections;
using System.ComponentModel;

namespace torbetra.Common
{
    public static class ReportUtils
    {
        
        /// <summary>
        /// Collects each control whose exact runtime type is Page, however deeply nested, in
        /// depth-first order.
        /// </summary>
        public static List<BaseControl> GetAllPages( Report report)
        {
            List<BaseControl> list = new List<BaseControl>();
            List<BaseControl> controls = report.Children;      
            List<Type> types = new List<Type>();
            types.Add(typeof(Page));
            GetControls(controls, ref list,types);
            return list;
        }

        /// <summary>
        /// Same walk as GetAllPages with a caller-chosen set of types. The Report itself is never
        /// part of the result.
        /// </summary>
        public static List<BaseControl> GetAllControls(Report report, List<Type> types)
        {
            List<BaseControl> list = new List<BaseControl>();
            GetControls(report.Children, ref list, types);
            return list;
        }


        /// <summary>
        /// The Report itself is checked first, then its tree depth-first. The result is null when
        /// no control has the name.
        /// </summary>
        public static BaseControl GetControlByName(Report report, string name)
        {
            if (report.Name == name)
                return report;
            return GetControlByName(report.Children,name);
        }

        /// <summary>
        /// Searches Page and MetaConrol children, and the children of a GridAddedPage's first child
        /// when that child is a GridPage. MetaGrid tables and Grid contents are not searched. The
        /// first match in depth-first order wins, so with duplicate names a control nested under an
        /// earlier sibling beats a later top-level one.
        /// </summary>
        static BaseControl GetControlByName(List<BaseControl> controls, string name)
        {
            BaseControl bc = null;
            foreach (var item in controls)
            {
                if (item.Name == name)
                    return item;
                if (item is Page || item is MetaConrol)
                {
                    bc = GetControlByName(item.Children, name);
                }
                if (bc != null)
                    return bc;

                if (item is GridAddedPage)
                {
                    if (item.Children.Count > 0 && item.Children[0] is GridPage)
                        bc = GetControlByName(item.Children[0].Children, name);
                }
                if (bc != null)
                    return bc;
            }
            return bc;
        }


        /// <summary>
        /// The type to match comes from bc's own runtime type. Every control of exactly that type
        /// under bc's RootPage whose name starts with name is returned, sorted by name. For
        /// example, name "Q1" selects "Q1", "Q10" and "Q1_2" alike. Without a RootPage, or with no
        /// such controls, the result is an empty list, not null.
        /// </summary>
        public static List<BaseControl> GetControlByName(BaseControl bc, string name, Type control)
        {
            if (bc.RootPage != null)
            {
                var page = bc.RootPage;
                var type = bc.GetType();
                List<BaseControl> allcontrols = new List<BaseControl>();
                GetControls(page.Children, ref allcontrols, new List<Type>() { type });
                if (allcontrols != null && allcontrols.Count() > 0)
                {
                    var ctrls = allcontrols.Where(c => c.Name.StartsWith(name)).OrderBy(c => c.Name).ToList();
                    return ctrls;
                }
                else
                {
                    return new List<BaseControl>();
                }
            }
            else
            {
                return new List<BaseControl>();
            }
        }


        /// <summary>
        /// Searches outward from control. At each level the siblings of the branch already searched
        /// go through GetControlByName, and then the walk moves up one parent. The body runs at
        /// least once, so control's own siblings are always searched. After that the climb stops as
        /// soon as parent becomes upLimit, whose other children are then not searched. The result
        /// is null if nothing matched.
        /// </summary>
        public static BaseControl GetControlByNameUp(BaseControl control, string name, BaseControl upLimit)
        {
            var parent = control.Parent;
            var lastbc = control;
            do
            {
                BaseControl[] array;
                // The children are copied so that removing lastbc, the branch already searched,
                // leaves the real Children list unchanged.
                array = new BaseControl[parent.Children.Count];
                parent.Children.CopyTo(array);

                List<BaseControl> list = array.ToList();
                list.Remove(lastbc);
                var resControl = GetControlByName(list, name);
                if (resControl == null)
                {
                    lastbc = parent;
                    parent = parent.Parent;
                }
                else
                    return resControl;
            } while (parent != upLimit);

            return null;
        }

        /// <summary>
        /// Types are matched by exact runtime type equality, so subclasses of a listed type are not
        /// collected. Each MetaGrid's tables are copied into a BaseControl list for the recursive
        /// call. Grid columns, rows and cells are not visited.
        /// </summary>
        public static void GetControls(List<BaseControl> controls, ref List<BaseControl> found, List<Type> types)
        {
            foreach (var item in controls)
            {
                var type = types.Where(t => t == item.GetType()).FirstOrDefault();
                if (type != null)
                    found.Add(item);
                if (item is Page || item is MetaConrol)
                {
                    GetControls(item.Children, ref found, types);
                }

                if (item is GridAddedPage)
                {
                    if (item.Children.Count > 0 && item.Children[0] is GridPage)
                        GetControls(item.Children[0].Children, ref found, types);
                }

                if (item is MetaGrid)
                {
                    if ((item as MetaGrid).Tables.Count > 0)
                    {
                        List<BaseControl> grids = new List<BaseControl>();
                        foreach (var el in (item as MetaGrid).Tables)
                            grids.Add(el);
                        GetControls(grids, ref found, types);
                    }
                }

            }
        }


        /// <summary>
        /// Resets Parent on every control so it points at the container it was reached through.
        /// Top-level controls get parentBaseControl, which is null by default. Cells get the Grid
        /// itself as parent, not their row. Each name is also written to the console.
        /// </summary>
        public static void CheckParentControls(List<BaseControl> ctrls, BaseControl parentBaseControl = null)
        {
            foreach (var ctrl in ctrls)
            {
                Console.WriteLine(ctrl.Name);
                ctrl.Parent = parentBaseControl;
                if (ctrl is Page || ctrl is GridPage || ctrl is MetaConrol || ctrl is GridAddedPage)
                {
                    CheckParentControls(ctrl.Children, ctrl);
                }
                else if ((ctrl is MetaGrid))
                {
                    CheckParentControls((ctrl as MetaGrid).Tables.ToList(), ctrl);
                }
                else if ((ctrl is Grid))
                {
                    CheckParentControls((ctrl as Grid).Columns.ToList(), ctrl);
                    CheckParentControls((ctrl as Grid).Rows.ToList(), ctrl);
                    foreach (var row in (ctrl as Grid).Rows)
                    {
                        CheckParentControls(row.Cells.ToList(), ctrl);
                    }
                }
                else if ((ctrl is GridAddedRow))
                {
                    CheckParentControls((ctrl as GridAddedRow).Columns.ToList(), ctrl);
                }
            }
        }


        /// <summary>
        /// Pre-order walk: action runs on a control before its contents. For a Grid the order is
        /// all columns, then all rows, then the cells row by row. Grid, MetaGrid and GridAddedRow
        /// collections are copied with ToList, but container children are iterated live, so action
        /// must not add or remove controls in a Children list being walked.
        /// </summary>
        public static void DoAction(List<BaseControl> ctrls, Action<BaseControl> action)
        {
            foreach (var ctrl in ctrls)
            {
                action(ctrl);
                if (ctrl is Page || ctrl is GridPage || ctrl is MetaConrol || ctrl is GridAddedPage)
                {
                    DoAction(ctrl.Children, action);
                }
                if ((ctrl is MetaGrid))
                    DoAction((ctrl as MetaGrid).Tables.ToList(), action);
                if ((ctrl is Grid))
                {
                    DoAction((ctrl as Grid).Columns.ToList(), action);
                    DoAction((ctrl as Grid).Rows.ToList(), action);
                    foreach (var row in (ctrl as Grid).Rows)
                        DoAction(row.Cells.ToList(), action);
                }
                if ((ctrl is GridAddedRow))
                {
                    DoAction((ctrl as GridAddedRow).Columns.ToList(), action);
                }
            }
        }

        /// <summary>
        /// Like DoAction, except that a Page, GridPage or GridAddedPage in ctrls itself is not
        /// entered. Only MetaConrol, MetaGrid, Grid and GridAddedRow contents at this level are
        /// walked. Deeper levels go through DoAction, which does enter pages. For example, a nested
        /// page in the list gets action, but its own controls do not.
        /// </summary>
        public static void PageDoAction(List<BaseControl> ctrls, Action<BaseControl> action)
        {
            foreach (var ctrl in ctrls)
            {
                action(ctrl);
                if (ctrl is MetaConrol)
                {
                    DoAction(ctrl.Children, action);
                }
                if ((ctrl is MetaGrid))
                    DoAction((ctrl as MetaGrid).Tables.ToList(), action);
                if ((ctrl is Grid))
                {
                    DoAction((ctrl as Grid).Columns.ToList(), action);
                    DoAction((ctrl as Grid).Rows.ToList(), action);
                    foreach (var row in (ctrl as Grid).Rows)
                        DoAction(row.Cells.ToList(), action);
                }
                if ((ctrl is GridAddedRow))
                {
                    DoAction((ctrl as GridAddedRow).Columns.ToList(), action);
                }
            }
        }

        /// <summary>
        /// Same order as the single-argument DoAction, but action also receives the container each
        /// control was reached through. Top-level controls get parent, and cells get their row,
        /// whereas CheckParentControls gives cells the Grid.
        /// </summary>
        public static void DoAction(BaseControl parent, List<BaseControl> ctrls, Action<BaseControl, BaseControl> action)
        {
            foreach (var ctrl in ctrls)
            {
                action(parent, ctrl);
                if (ctrl is Page || ctrl is GridPage || ctrl is MetaConrol || ctrl is GridAddedPage)
                    DoAction(ctrl, ctrl.Children, action);
                if ((ctrl is MetaGrid))
                    DoAction(ctrl, (ctrl as MetaGrid).Tables.ToList(), action);
                if ((ctrl is Grid))
                {
                    DoAction(ctrl, (ctrl as Grid).Columns.ToList(), action);
                    DoAction(ctrl, (ctrl as Grid).Rows.ToList(), action);
                    foreach (var row in (ctrl as Grid).Rows)
                        DoAction(row, row.Cells.ToList(), action);
                }
                if ((ctrl is GridAddedRow))
                {
                    DoAction(ctrl, (ctrl as GridAddedRow).Columns.ToList(), action);
                }
            }
        }

        /// <summary>
        /// Shallow copy: a new List with the same item references in the same order. Adding or
        /// removing items later does not affect oldList.
        /// </summary>
        public static IList<T> GenerateNewList<T>(IList<T> oldList)
        {
            IList<T> resultSet = new List<T>();
            foreach (T item in oldList)
            {
                resultSet.Add(item);
            }
            return resultSet;
        }

        

        /// <summary>
        /// Runs the refresh synchronously on the calling thread by calling the worker handler with
        /// null arguments.
        /// </summary>
        public static void RefreshModelsList()
        {
            bw_DoWork(null, null);
        }

        /// <summary>
        /// Clears the global model list and rebuilds it from each .aff file in ModelsPath. Each
        /// file is deserialized as a Report and registered through AddModel, and models marked
        /// older are registered as hidden. A file that fails to load is written to the console and
        /// skipped, so the remaining files are still read.
        /// </summary>
        static void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string path = Path.GetDirectoryName(Application.ExecutablePath); string fullAffFile = Path.Combine(path, "torbetraAnketa.zip");


            AppGlobal.Instance.Config.ListModelInfo.Clear();
            foreach(var filePath in Directory.GetFiles(AppGlobal.Instance.Config.ModelsPath, "*.aff"))
            { 
                try
                {
                    Report report;
                    using (var xmlReader = new XmlTextReader(filePath))
                    {
                        report = new FormSerializer().Deserialize(xmlReader, false);
                    }
                    if (report != null)
                    {
                        AppGlobal.Instance.Config.AddModel(report.Name, filePath, report.SerialaizerConfig.appVersion, report.Caption, report.SerializingTag, !report.IsOlder);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                // The configuration is saved once per .aff file. With no .aff files the in-memory
                // list ends up empty, but Save is never called.
                AppGlobal.Instance.Config.Save();
            }
            // Signalled after the whole folder has been processed, releasing one thread waiting on
            // autoEvent.
            autoEvent.Set();

        }

        /// <summary>
        /// Starts unsignalled and resets itself after releasing one waiter.
        /// </summary>
        static AutoResetEvent autoEvent = new AutoResetEvent(false);

        // здесь разархивирование ВСЕГДА в один каталог 
        static void AffZipUnpack(string zipPath)
        {
            // Nothing happens when the zip does not exist. destPath ends up as the application
            // path, and ModelsPath is set to it, so a later refresh reads the unpacked files from
            // there.
            if (File.Exists(zipPath))
            {
                string destPath = torbetra.Utils.Config.GetCommonAppPath();
                destPath = torbetra.Utils.Config.GetAppPath();
                AppGlobal.Instance.Config.ModelsPath = destPath;
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    // The script extracts through the Windows Shell COM object. NameSpace opens
                    // the zip and the destination folder, and CopyHere copies all archive items
                    // into the folder with the option flags shown.
                    PowerShellInstance.AddScript(@"param(
	[parameter(Mandatory=$true)]
	[ValidateNotNullOrEmpty()]
	[String]$zipfilepath,
	[parameter(Mandatory=$true)]
	[ValidateNotNullOrEmpty()]
	$destpath
)

#20 - тихй режим. не отображается и не спрашивается ваще ничего
#16 - ничего не спрашивается при перезаписи, но отображается прогресс

$zipPackage = (new-object -com shell.application).NameSpace($zipfilepath)
$destinationFolder = (new-object -com shell.application).NameSpace($destpath)
$destinationFolder.CopyHere($zipPackage.Items(),256+16)
");                


                    // Bound by name to the script's param block, where both values are mandatory
                    // and must not be empty.
                    PowerShellInstance.AddParameter("zipfilepath", zipPath);
                    PowerShellInstance.AddParameter("destpath", destPath);
                    // The first error record raises a message box and an IOException, which the
                    // outer catch reports again, so the archive stays for another attempt on the
                    // next start. Only after an error-free run is the archive deleted, and a
                    // failed delete is reported in the same way.
                    try
                    {
                        // запускаем процесс разархивирования и получаем возможные ошибки
                        List<string> errors = PowerShellInstance.Invoke().Cast<PSObject>().Where(obj => obj != null).Select(obj => obj.ToString()).ToList();
                        // если результат коллекции ошибок не содержит записей, то разархивированиее удалось успешно
                        if (PowerShellInstance.Streams.Error.Count() > 0)
                        {
                            foreach (var err in PowerShellInstance.Streams.Error)
                            {
                                MessageBox.Show(String.Format("Произошла ошибка при распаковке моделей AFF: {0}\nНеобходимо проверить права доступа к каталогу\n{1}\nПри повторном запуске программы Анкета будет произведена следующая попытка распаковать модели", err.ToString(), zipPath), "Распаковка архива моделей", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                throw new IOException(err.ToString());
                            }
                        }
                        else
                        {
                            MessageBox.Show(String.Format("Архив моделей распакован корректно в каталог {0}", destPath), "Распаковка архива моделей", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            try
                            {
                                // и удаляем архив из it каталога, чтобы не дергать пользователя каждый раз
                                File.Delete(zipPath);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(String.Format("Невозможно удалить файл моделей\n{0}\n{1}\nПерезапустите программу или удалите файл вручную", destPath, ex.Message), "Удаление файла архива моделей", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                throw new IOException(ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(String.Format("Произошла ошибка при распаковке моделей AFF: {0}\nНеобходимо проверить права доступа к каталогу\n{1}\nПри повторном запуске программы Анкета будет произведена следующая попытка распаковать модели", ex.Message, zipPath));
                    }
                }
            }
        }
        /// <summary>
        /// A torbetraComboBoxItem becomes a new active item with its ID as Code and its Name as
        /// Description. An existing DictionaryListItem is returned as is. Anything else, null
        /// included, gives an active item with an empty Code and Description.
        /// </summary>
        public static DictionaryListItem GetComboBoxValue(object EditValue)
        {
            if (EditValue is torbetraComboBoxItem)
            {
                var item = (EditValue as torbetraComboBoxItem);
                return new DictionaryListItem() { Active = true, Code = item.ID, Description = item.Name };
            }
            else if (EditValue is DictionaryListItem)
            {
                return (EditValue as DictionaryListItem);
            }
            else
                return new DictionaryListItem() { Active = true, Code = "", Description = "" };
        }

        /// <summary>Код выбранного значения справочника, иначе само значение текстом</summary>
        public static string GetValueCode(object value)
        {
            return value is torbetraComboBoxItem || value is DictionaryListItem ? GetComboBoxValue(value).Code : value.ToString();
        }

        /// <summary>
        /// Обновляем строки и колонки в таблице. А именно RootControl
        /// </summary>
        /// <param name="x"></param>
        public static void NormalizeGrid(BaseControl x)
        {
            // Every row, every cell and every column is given a reference back to this grid.
            // Controls that are not a Grid are left untouched.
            if (x is Grid)
            {
                var grid = x as Grid;
                foreach (var item in grid.Rows)
                {
                    item.Grid = grid;
                    foreach (var subitem in item.Cells)
                    {
                        subitem.Grid = grid;
                    }
                }
                foreach (var item in grid.Columns)
                {
                    item.grid = grid;
                }
            }
        }

        /// <summary>
        /// Runs the single-control version on every control DoAction reaches, so grids nested in
        /// pages and meta-grid tables get their back-references too.
        /// </summary>
        public static void NormalizeGrid(List<BaseControl> children)
        {
            ReportUtils.DoAction(children, (x) =>
            {
                ReportUtils.NormalizeGrid(x);

            });
        }

        /// <summary>
        /// Matches by Description. SingleOrDefault returns null when no item matches and throws
        /// InvalidOperationException when more than one does.
        /// </summary>
        public static DictionaryListItem GetDictionaryItem(DictionaryList list,string name)
        {
            return list.Items.Where(x => x.Description == name).SingleOrDefault();
        }

        /// <summary>
        /// Matches by Code and returns the whole item, with the same null and duplicate rules as
        /// GetDictionaryItem.
        /// </summary>
        public static DictionaryListItem GetDictionaryItemDescription(DictionaryList list, string code)
        {
            return list.Items.Where(x => x.Code == code).SingleOrDefault();
        }


        /// <summary>
        /// Appends postfix to the name of every control in the list and below it, children before
        /// their container. Before its children are renamed, a Page also gets parentPostfix added
        /// to ParentPrefix and Index set to index. For example, postfix "_2" turns "Q1" into
        /// "Q1_2", and a second call gives "Q1_2_2".
        /// </summary>
        public static void RenameChildren(List<BaseControl> children, string postfix, string parentPostfix, int index)
        {
            foreach (var item in children)
            {
                if (item is Page)
                {
                    (item as Page).ParentPrefix += parentPostfix;
                    (item as Page).Index = index;
                    RenameChildren(item.Children, postfix, parentPostfix, index);
                }

                if (item is MetaConrol)
                {
                    // Inside a MetaConrol only nested MetaConrol children are entered. Pages found
                    // there are renamed, but their contents are not.
                    RenameChildrenMetaControl(item.Children, postfix, parentPostfix, index);
                }
                item.Name += postfix;
            }
        }

        static void RenameChildrenMetaControl(List<BaseControl> children, string postfix, string parentPostfix, int index)
        {
            foreach (var item in children)
            {
                if (item is MetaConrol)
                {
                    RenameChildrenMetaControl(item.Children, postfix, parentPostfix, index);
                }
                item.Name += postfix;
            }
        }

        public static List<BaseControl> ReportPages = new List<BaseControl>();

        /// <summary>
        /// True when some column's FieldName equals the field name that Utils.Utils.GetFieldName
        /// derives from name.
        /// </summary>
        public static bool IsNameInColumn(GridAddedPage grid, string name)
        {
            var column = grid.Columns.Where(c => c.FieldName == Utils.Utils.GetFieldName(name)).FirstOrDefault();
            return (column != null);
        }


        /// <summary>
        /// Flattens the subtree under bc in DoAction's pre-order. bc itself is not included.
        /// </summary>
        public static List<BaseControl> GetChildren(BaseControl bc)
        {
            List<BaseControl> list = new List<BaseControl>();
            DoAction(bc.Children, x => list.Add(x));
            return list;
        }


        /// <summary>
        /// Проверяем видимость родительских страниц
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static bool CheckVisibilityOfParent(BaseControl control)
        {
            // Climbs the Parent links. A hidden MetaConrol, or a Page whose IsShownPanel is false,
            // makes the result false. Any other control ends the climb with true, and so does a
            // null parent, because null matches no type. Passing a plain control therefore returns
            // true at once without checking its parents. For example, a visible MetaConrol inside
            // a Page whose IsShownPanel is false gives false.
            if (control is MetaConrol)
            {
                if (!(control as MetaConrol).Visible)
                {
                    return false;
                }
                else
                {
                    return CheckVisibilityOfParent(control.Parent);
                }
            }
            else if (control is torbetra.Common.ControlModel.Page)
            {
                if (!(control as torbetra.Common.ControlModel.Page).IsShownPanel)
                {
                    return false;
                }
                else
                {
                    return CheckVisibilityOfParent(control.Parent);
                }
            }
            else if(!(control is torbetra.Common.ControlModel.Page))
            {
                return true;
            }
            else
            {
                return CheckVisibilityOfParent(control.Parent);
            }
        }


    }
}
