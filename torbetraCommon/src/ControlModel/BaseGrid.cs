/*
 * Base model for a designer table element. It carries the table data, a validation table created
 * when first read, the grid control, and caption and layout settings shown in the property grid.
 * Members marked DataMember belong to the data contract, while Data, DataValidating, gc and
 * GridPage do not. When the table is nested in a MetaGrid, metagrid points to that owner and
 * Meta_Table is set; several caption properties use Meta_Table as their DynamicPropertyFilter key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Runtime.Serialization;
using torbetra.Common.ControlModel.Attributes;
using DevExpress.XtraGrid;
using torbetra.Utils;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Lets the data contract serializer accept a Report wherever a BaseGrid is declared.
    /// </summary>
    [KnownType(typeof(Report))]
    [DataContract]
    public class BaseGrid : BaseControl
    {
        private DataTable _datavalidating = null;
        private string _caption = null;
        private string _gridpage = "";

        [Browsable(false)]
        public DataTable Data { get; set; }

        /// <summary>
        /// The getter never returns null: an empty table is created on the first read, and
        /// assigning null makes the next read create a fresh one.
        /// </summary>
        public DataTable DataValidating
        {
            get
            {
                if(_datavalidating == null)
                {
                    _datavalidating = new DataTable();
                }
                return _datavalidating;
            }
            set { _datavalidating = value; }
        }


        [Browsable(false)] 
        public GridControl gc;


        [Browsable(false)]
        [DataMember]
        public MetaGrid metagrid;

        #region Visual Properties

        [DynamicPropertyFilter("Meta_Table", "False")]
        [DisplayName("Подпись")]
        [DataMember]
        [Category("Проектирование")]
        public override string Caption
        {
            // A null or empty caption is replaced by TemplateCaption filled with
            // new_element_index, and that value is stored. The single space that TableCollection
            // assigns is not empty, so nested tables keep it.
            get
            {
                if (_caption == null || _caption == "")        
                   _caption = string.Format(TemplateCaption, new_element_index );


                return _caption; 
            }
            set
            {
             
                _caption = value;  

            }
        }

        [DynamicPropertyFilter("Meta_Table", "False")]
        [DisplayName("Расстояние между подписью и таблицей")]
        [Category("Макет")]
        [DataMember]
        public virtual int Interval { get; set; }

        [DynamicPropertyFilter("Meta_Table", "False")]
        [DisplayName("Ширина подписи")]
        [Category("Макет")]
        [DataMember]
        public virtual int WidthCaption { get; set; }

        [DataMember]
        [DisplayName("Ширина таблицы")]
        [Category("Макет")]
        public virtual int WidthGrid { get; set; }

        [DynamicPropertyFilter("Meta_Table", "False")]
        [DisplayName("Скрыть подпись")]
        [Category("Макет")]
        [DataMember]
        public bool HideCaption { get; set; }

        [DataMember]
        [DisplayName("Высота таблицы")]
        [Category("Макет")]
        public virtual int HeightGrid { get; set; }

        [DataMember]
        [DisplayName("Высота заголовков таблицы")]
        [Category("Макет")]
        public virtual int HeightHeaderGrid { get; set; }



        private bool _meta_table;
        [Browsable(false)]
        public virtual bool Meta_Table
        {
            get { return _meta_table; }
            set
            {
                _meta_table = value;
            }
        }
        #endregion

        /// <summary>
        /// Only the rows of Data are cleared; its columns and DataValidating stay as they are.
        /// </summary>
        public override void ClearProperty()
        {
            if (Data != null) Data.Clear();
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected and removes the entry keyed by
        /// Name from Utils.Utils.dctWorkbook.
        /// </summary>
        ~BaseGrid()
        {
            Utils.Utils.dctWorkbook.Remove(Name);
        }

        public string GridPage
        {
            get
            {
                return _gridpage;
            }
            set
            {
                _gridpage = value;
            }
        }

    }
}
