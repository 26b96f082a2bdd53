/*
 * Атрибуты свойств элементов для окна свойств конструктора.
 */
using System;

namespace torbetra.Common.ControlModel.Attributes
{
    /// <summary>
    /// Свойство показывается, только если свойство PropertyName имеет одно из значений ShowOn
    /// (через запятую, сравниваются тексты значений)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DynamicPropertyFilterAttribute : Attribute
    {
        public DynamicPropertyFilterAttribute(string propertyName, string showOn)
        {
            PropertyName = propertyName;
            ShowOn = showOn;
        }

        public string PropertyName { get; private set; }

        public string ShowOn { get; private set; }
    }

    /// <summary>
    /// Порядок свойства в окне свойств
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }
}
