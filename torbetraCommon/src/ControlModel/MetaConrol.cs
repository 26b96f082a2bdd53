/*
 * Model of a designer control that binds to another control on the same form through ListControl.
 * The binding is made of the bound control's kind in type, the watched property, and either a
 * checked state or a value mode with a list of tracked values. Clone makes a deep copy of the
 * tracked values and the child tree. It then rebinds the copy and its bindable descendants, by
 * name, to controls under the copy's Root, and registers each copy in the bound control's Tag
 * list.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using torbetra.Common.ControlModel.Attributes;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using torbetra.Common.ControlModel.TypeConverters;


namespace torbetra.Common.ControlModel
{
    [DataContract]
    [TypeConverter(typeof(PropertySorter))]
    public class MetaConrol : BaseControl, ICloneable, IListConrol
    {
        /// <summary>
        /// Starts in Values mode with an empty collection, so Items is not null unless null is
        /// assigned.
        /// </summary>
        private ItemsTypeMode _itemsType = ItemsTypeMode.Values;
        private StringCollection _items = new StringCollection();

        [DataMember]
        [Browsable(false)] 
        public override bool IsMandatoryToFill { get; set; }

        /// <summary>
        /// Public backing field of ListControl; CloneListControl reads and replaces the binding
        /// through the property.
        /// </summary>
        public BaseControl _element;
        private bool _visible;
        private TypeControl _type;

        /// <summary>
        /// Uses exact type comparisons, so only the listed types are accepted and their subclasses
        /// are refused.
        /// </summary>
        public override bool CanContains(Type t)
        {
            return (t == typeof(ComboBox) || t == typeof(MetaGrid) || t == typeof(SimpleEdit) || t == typeof(Grid) ||
                    t == typeof(GridAddedPage) || t == typeof(GridAddedRow) || t == typeof(MetaConrol) ||  t==typeof(SimpleRichEdit) || t == typeof(SimpleLabel) || t == typeof(GridPage));
        }

        [DisplayName("Имя управл.контрола")]
        [PropertyOrder(20)]
        [DataMember(Order = 20)]
        [TypeConverter(typeof (ControlModel.TypeConverters.ListControlConverter))]
        [Category("Привязка")]
        public BaseControl ListControl
        {
            get
            {
                return _element;
            }
            set
            {
                _element = value;
            }
        }




        [DataMember]
        [Browsable(false)]
        public bool Visible
        {
            get { return _visible; }
            // The change notification is raised only when the value actually changes, so repeated
            // assignments of the same value stay silent.
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    NotifyPropertyChanged("Visible");
                }
            }
        }

        [Browsable(false)] 
        public FlowLayoutPanel Panel { get; set; }

        [DataMember]
        [DisplayName("Свойство")]
        [PropertyOrder(40)]
        [TypeConverter(typeof(ControlModel.TypeConverters.EnumTypeConverter))]
        [Category("Привязка")]
        public PropertiesElement Properties
        {
            get; set;
        }

        [DataMember(Order = 10)]
        [DisplayName("Тип управл.контрола")]
        [PropertyOrder(10)]
        [TypeConverter(typeof (ControlModel.TypeConverters.EnumTypeConverter))]
        [Category("Привязка")]
        public TypeControl type
        {
            get { return _type; }
            // Changing the kind clears ListControl; assigning the kind already set returns early
            // and keeps the binding.
            set
            {
                if (value == _type) return;
                ListControl = null;
                _type = value;
            }
        }

        /// <summary>
        /// IsChecked, ItemsType and Items carry DynamicPropertyFilter conditions on type ("check",
        /// "combo") and on ItemsType (Values).
        /// </summary>
        [DataMember]
        [DynamicPropertyFilter("type", "check")]
        [PropertyOrder(30)]
        [DisplayName("Отслеживаемое значение")]
        [Category("Привязка")]
        [TypeConverter(typeof(ControlModel.TypeConverters.EnumTypeConverter))]
        public Check_State IsChecked { get; set; }

        [DataMember]
        [DynamicPropertyFilter("type", "combo")]
        [PropertyOrder(30)]
        [DisplayName("Значение")]
        [Category("Привязка")]
        [TypeConverter(typeof(ControlModel.TypeConverters.EnumTypeConverter))]
        public ItemsTypeMode ItemsType
        {
            get { return _itemsType; }
            set
            {
                _itemsType = value;
            }
        }

        [DataMember]
        [DynamicPropertyFilter("ItemsType", "Values")]
        [PropertyOrder(30)]
        [DisplayName("Отслеживаемое значение")]
        [Category("Привязка")]
        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a","System.Drawing.Design.UITypeEditor,System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public StringCollection Items
        {
            get { return _items; }
            set
            {
                _items = value;
            }
        }

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "MetaControl_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "MetaControl {0}"; }
        }

        /// <summary>
        /// MemberwiseClone shares every reference with the source, so Children and Items get new
        /// collections. Values are copied one by one, and each child is cloned with the copy as its
        /// parent. Rebinding runs last because it walks the copy's children, which must exist
        /// first.
        /// </summary>
        public override object Clone()
        {
            

            MetaConrol newObj = (MetaConrol)this.MemberwiseClone();

            newObj.Children = new List<BaseControl>();
            newObj.Items = new StringCollection();
            foreach (var item in Items)
            {
                newObj.Items.Add(item);
            }

            foreach (var child in Children)
            {
                BaseControl bc = (BaseControl) child.Clone(newObj);
                bc.Parent = newObj;

                newObj.Children.Add(bc);
            }

            CloneListControl(newObj);

            return newObj;
        }

        /// <summary>
        /// The check is on this control's binding, but the work is done on newControl; right after
        /// MemberwiseClone both point to the same bound control. That control's Name is used to
        /// find its counterpart starting from newControl and its Root. The bound control's Tag
        /// holds the list of MetaConrol objects bound to it; a list built from that Tag gets
        /// newControl added once and then replaces the Tag.
        /// </summary>
        public void CloneListControl(IListConrol newControl)
        {
            if (ListControl != null)
            {
                newControl.ListControl = ReportUtils.GetControlByNameUp(newControl as BaseControl, newControl.ListControl.Name,(newControl as BaseControl).Root);

                List<MetaConrol> binded = newControl.ListControl.Tag as List<MetaConrol>;


                IList<MetaConrol> newBinded = ReportUtils.GenerateNewList<MetaConrol>(binded);
                if (!newBinded.Contains(newControl)) newBinded.Add(newControl as MetaConrol);

                newControl.ListControl.Tag = newBinded;
            }

            // Then every child that implements IListConrol rebinds itself, passing itself as both
            // source and target.
            ReportUtils.DoAction((newControl as BaseControl).Children, bs =>
               {
                   if(bs is IListConrol)(bs as IListConrol).CloneListControl(bs as IListConrol);
               });
        }

    }
}
