/*
 * Список элементов таблицы (колонки, строки, ячейки). ToList() отдаёт его как List<BaseControl>,
 * как его ждут обходы дерева элементов (ReportUtils.DoAction и др.).
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace torbetra.Common.ControlModel
{
    [CollectionDataContract]
    public class ControlCollection<T> : List<T> where T : BaseControl
    {
        public List<BaseControl> ToList()
        {
            return this.Cast<BaseControl>().ToList();
        }
    }
}
