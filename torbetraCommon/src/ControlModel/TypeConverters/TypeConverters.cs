/*
 * Преобразователи значений свойств элементов для окна свойств конструктора.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using torbetra.Common.ControlModel.Attributes;

namespace torbetra.Common.ControlModel.TypeConverters
{
    /// <summary>
    /// Упорядочивает свойства по PropertyOrder и скрывает те, чей DynamicPropertyFilter не выполнен
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        /// <summary>
        /// Returning true lets the property grid expand the object and ask GetProperties for its
        /// members.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(value, attributes);
            // Hidden properties are dropped first, then the rest are sorted by PropertyOrder, with
            // 0 for properties without it, and ties are broken by display name; Order -1 therefore
            // comes before unmarked properties and Order 2 after them.
            var shown = all.Cast<PropertyDescriptor>().Where(pd => IsShown(pd, value, all))
                .OrderBy(pd => pd.Attributes.OfType<PropertyOrderAttribute>().Select(a => a.Order).DefaultIfEmpty(0).First())
                .ThenBy(pd => pd.DisplayName)
                .ToArray();
            return new PropertyDescriptorCollection(shown);
        }

        private static bool IsShown(PropertyDescriptor pd, object value, PropertyDescriptorCollection all)
        {
            // All filters must pass. A filter naming a property that does not exist is ignored;
            // otherwise the other property's value as text, empty for null, must equal one of the
            // comma-separated ShowOn entries after trimming, so ShowOn "List, Check" accepts
            // "Check".
            foreach (var filter in pd.Attributes.OfType<DynamicPropertyFilterAttribute>())
            {
                PropertyDescriptor other = all[filter.PropertyName];
                if (other == null) continue;
                object otherValue = other.GetValue(value);
                string text = otherValue == null ? "" : otherValue.ToString();
                if (!filter.ShowOn.Split(',').Select(s => s.Trim()).Contains(text)) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Список значений перечисления
    /// </summary>
    public class EnumTypeConverter : EnumConverter
    {
        public EnumTypeConverter(Type type) : base(type)
        {
        }
    }

    /// <summary>
    /// Управляющий контрол мета-контрола: выбирается по имени среди полей формы его вида
    /// </summary>
    public class ListControlConverter : TypeConverter
    {
        /// <summary>
        /// Standard values make the property grid offer the candidate controls as a drop-down list.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Candidates(context).ToList());
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The first candidate with exactly this name is returned; an unknown name gives null.
            if (value is string)
                return Candidates(context).FirstOrDefault(c => c.Name == (string)value);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return value is BaseControl ? (value as BaseControl).Name : "";
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private static IEnumerable<BaseControl> Candidates(ITypeDescriptorContext context)
        {
            // Candidates exist only while a MetaConrol whose Root is a Report is being edited;
            // otherwise the list is empty.
            var meta = context == null ? null : context.Instance as MetaConrol;
            var report = meta == null ? null : meta.Root as Report;
            if (report == null) return Enumerable.Empty<BaseControl>();
            // A check meta-control may be driven by SimpleEdit fields whose DataType is Bool; any
            // other kind by ComboBox controls.
            var types = new List<Type> { meta.type == TypeControl.check ? typeof(SimpleEdit) : typeof(ComboBox) };
            return ReportUtils.GetAllControls(report, types)
                .Where(c => meta.type != TypeControl.check || (c as SimpleEdit).DataType == SimpleDataType.Bool);
        }
    }

    /// <summary>
    /// Тип маски: одно из имён настройки масок (MaskConfig)
    /// </summary>
    public class MaskConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Names are read from the application's mask configuration on each call, so changes to
            // it appear the next time the list opens.
            return new StandardValuesCollection(AppGlobal.Instance.MaskConfig.ListMaskInfo.Select(m => m.Name).ToList());
        }
    }
}
