/*
 * Model of a composite table that holds a collection of nested tables edited in a dedicated
 * designer. TableCollection ties every table it receives to its owner: inserting or replacing a
 * table sets its Root, metagrid, Parent, nested flag and a blank caption. Clone renames the copy
 * with an incremented R suffix and fills a new collection with clones of each nested table.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Text.RegularExpressions;
using torbetra.Common.ControlModel.Attributes;
using System.Runtime.Serialization;

namespace torbetra.Common.ControlModel
{
    public class MetaGrid : BaseGrid
    {
        [Editor(typeof(TableEditor), typeof(UITypeEditor))]
        [Category("Проектирование")]
        [Browsable(false)]
        [DisplayName("Таблицы")]
        public TableCollection Tables { get; set; }

        [Browsable(false)] 
        public override bool IsMandatoryToFill { get; set; }

        /// <summary>
        /// A second entry point to the same Tables collection, shown in the property grid with its
        /// own editor while Tables itself is hidden.
        /// </summary>
        [Editor(typeof(ControlModel.UITypeEditors.MetaGridValueEditor), typeof(UITypeEditor))]
        [Category("Проектирование")]
        [DisplayName("Конструктор")]

        public TableCollection thisGrid
        {
            get { return this.Tables;}
            set { this.Tables = value;}
        }

        /// <summary>
        /// Tables is created here with this object as owner, so it is not null after construction;
        /// the caption width starts at 500.
        /// </summary>
        public MetaGrid()
        {
            Tables = new TableCollection(this);
            WidthCaption = 500;
            IsMandatoryToFill = false;
        }

        #region Visual Properties

        [Browsable(false)]
        protected override string TemplateName
        {
            get
            {

                return "MetaTable_{0}";
            }
        }


        [Browsable(false)]
        protected override string TemplateCaption
        {
            get
            {
                return "MetaTable {0}";
            }
        }

        /// <summary>
        /// These overrides change only attributes: the inherited size and interval values are kept
        /// but hidden from the property grid.
        /// </summary>
        [DisplayName("Ширина таблицы")]
        [Browsable(false)]
        [DataMember]
        [Category("Макет")]
        public override int WidthGrid { get; set; }

        [DisplayName("Высота таблицы")]
        [Browsable(false)]
        [Category("Макет")]
        [DataMember]
        public override int HeightGrid { get; set; }

        [DisplayName("Расстояние между Подписью и таблицей")]
        [Browsable(false)]
        [Category("Макет")]
        [DataMember]
        public override int Interval { get; set; }

        #endregion

     



        internal override System.Collections.Generic.IEnumerable<BaseControl> OwnedControls()
        {
            return Children.Concat(Tables);
        }

        public override object Clone()
        {
            var newObj = (MetaGrid)this.MemberwiseClone();

            // The last Grid found by the clone's name is the base for numbering. A trailing R with
            // digits is incremented, so "TblR3" gives "TblR4"; without that suffix the clone's own
            // name gets "R1" appended. If nothing is found, the name and SerializingTag are left
            // unchanged.
            BaseControl lastGrid= ReportUtils.GetControlByName(this, newObj.Name, typeof (Grid)).LastOrDefault();
            if (lastGrid != null)
            {

                var rgx = new Regex(@"R(?<number>\d+)$");
                var match = rgx.Match(lastGrid.Name);
                if (match.Success)
                {
                    int i;
                    var parsed=int.TryParse(match.Groups["number"].Value, out i);
                    if (parsed)
                    {
                        i++;
                        string truncatedName = lastGrid.Name.Substring(0, lastGrid.Name.LastIndexOf(match.Value));
                        newObj.Name = truncatedName + "R" + i.ToString();
                    }


                }
                else
                {
                    newObj.Name = newObj.Name + "R1";
                }
                newObj.SerializingTag = newObj.Name;

            }

            // A fresh collection owned by the copy replaces the shared one; Add goes through
            // InsertItem, which sets each cloned table's Root, metagrid and Parent from the copy.
            newObj.Tables = new TableCollection(newObj);
            foreach (var table in Tables)
            {
                BaseGrid bg = (BaseGrid)table.Clone();
                bg.metagrid = newObj;
                newObj.Tables.Add(bg);

            }

            return newObj;
        }
    }


    /// <summary>
    /// Класс коллекция таблиц. Необходим для того чтоб расширить ф-ии добавления, и не зреализованой ф-ии удаления
    /// </summary>
    [DataContract]
    public class TableCollection : System.Collections.ObjectModel.Collection<BaseGrid>
    {
        /// <summary>
        /// родительский класс можно было бы передавать в добавление новых таблиц но мне так удобнее
        /// </summary>
        [DataMember]
        public MetaGrid MetaGrid { get; set; }
        /// <summary>
        /// Every inserted table reads its owner from here, so the owner must be set before anything
        /// is added.
        /// </summary>
        public TableCollection(MetaGrid metagrid)
        {
            this.MetaGrid = metagrid;
        }

        /// <summary>
        /// Each nested table takes its owner's Root and its owner's Parent, not the owner itself,
        /// and its caption becomes a single space with width 10. These values are read at insert
        /// time and are not refreshed if the owner's Root or Parent changes later.
        /// </summary>
        protected override void InsertItem(int index, BaseGrid item)
        {
            item.Root = MetaGrid.Root;
            item.metagrid = this.MetaGrid;
            item.Meta_Table = true;
            item.Caption = " ";
            item.WidthCaption = 10;
            item.Parent = MetaGrid.Parent;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Replacing an item applies the same owner settings as inserting one, so no table enters
        /// the collection without them.
        /// </summary>
        protected override void SetItem(int index, BaseGrid item)
        {
            item.Root = MetaGrid.Root;
            item.metagrid = this.MetaGrid;
            item.Meta_Table = true;
            item.Caption = " ";
            item.WidthCaption = 10;
            item.Parent = MetaGrid.Parent;
            base.SetItem(index, item);
        }

        /// <summary>Таблицы как список элементов формы</summary>
        public System.Collections.Generic.List<BaseControl> ToList()
        {
            return this.Cast<BaseControl>().ToList();
        }

        /// <summary>
        /// The new collection keeps the same owner, so InsertItem attaches the cloned tables to
        /// that owner.
        /// </summary>
        public object Clone()
        {
            TableCollection newCol = new TableCollection(this.MetaGrid);

            foreach (BaseGrid bg in this)
            {
                BaseGrid newbg = (BaseGrid)bg.Clone();
                newCol.Add(newbg);
            }
            return newCol;
        }
    }





}
