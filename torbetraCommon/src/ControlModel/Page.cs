/*
 * Страница формы. Видимость страницы может зависеть от значения другого элемента (ListControl):
 * при совпадении значения с IsChecked или с одним из Items страница получает IsVisible,
 * иначе Visible_Page.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Holds a form page's display flags and the settings that bind its visibility to another
    /// element, with no logic of its own. GridPage differs from Page only in its template name.
    /// </summary>
    [DataContract]
    public class Page : BaseControl
    {
        /// <summary>Показана ли страница (поле IsShownPanel)</summary>
        [DataMember]
        public bool _visible = true;

        /// <summary>
        /// DataContractSerializer runs neither this constructor nor the field initializer. A
        /// deserialized page therefore takes these flags from its data, and any flag missing from
        /// the data stays false.
        /// </summary>
        public Page()
        {
            Visible_Page = true;
            IsVisible = true;
        }

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Page_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Страница {0}"; }
        }

        [Browsable(false)]
        public bool IsShownPanel
        {
            get { return _visible; }
            set { _visible = value; }
        }

        [Browsable(false)]
        [DataMember]
        public bool IsRemoved { get; set; }

        [DisplayName("Видимость страницы")]
        [Category("Привязка")]
        [DataMember]
        public bool Visible_Page { get; set; }

        [DisplayName("Видимость при совпадении значения")]
        [Category("Привязка")]
        [DataMember]
        public bool IsVisible { get; set; }

        [DisplayName("Имя управл.контрола")]
        [Category("Привязка")]
        [DataMember]
        public BaseControl ListControl { get; set; }

        [DisplayName("Отслеживаемое значение флажка")]
        [Category("Привязка")]
        [DataMember]
        public Check_State IsChecked { get; set; }

        /// <summary>
        /// Not created by default, so it stays null until it is set or deserialized with a value.
        /// </summary>
        [DisplayName("Отслеживаемые значения")]
        [Category("Привязка")]
        [DataMember]
        public StringCollection Items { get; set; }

        [Browsable(false)]
        [DataMember]
        public int Index { get; set; }

        [Browsable(false)]
        [DataMember]
        public string ParentPrefix { get; set; }
    }

    /// <summary>
    /// Страница группы с динамически добавляемыми страницами (GridAddedPage)
    /// </summary>
    [DataContract]
    public class GridPage : Page
    {
        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "GridPage_{0}"; }
        }
    }
}
