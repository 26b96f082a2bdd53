/*
 * Tests for helpers in Utils and Config. They cover division names found by document code, name
 * parts split at "$", numbers read in either decimal notation, recursive visits over nested
 * WinForms controls, the application data folder, and the text shown by ErrorForm.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace torbetra.Utils.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void DivisionNameFromCodeAndItsHelpers()
        {
            // Only the leading part of the code matters here; the rest after the dash is ignored.
            Assert.Equal("Департамент обработки отчетности", Utils.GetDivByCode("47-3-1/123"));
            Assert.Equal("Департамент финансового мониторинга и валютного контроля", Utils.GetDivByCode("12"));
            Assert.Equal("Заместитель Председателя Банка России", Utils.GetDivByCode("015-12"));
            Assert.Equal("ГУ Банка России по ЦФО", Utils.GetDivByCode("T1-5"));
            Assert.Equal("Отделение по Белгородской обл. ГУ Банка России по ЦФО", Utils.GetDivByCode("T114"));
            Assert.Equal("Северо-Западное ГУ Банка России", Utils.GetDivByCode("T299"));
            Assert.Contains("Приволжском", Utils.GetDivByCode("С59-7/12"));
            // Codes that are not known give an empty string, not null.
            Assert.Equal("", Utils.GetDivByCode("99"));
            Assert.Equal("", Utils.GetDivByCode("ABC"));
            // territorial codes typed with the Cyrillic Т or in lower case, and C59 without a dash
            Assert.Equal("Отделение по Белгородской обл. ГУ Банка России по ЦФО", Utils.GetDivByCode("Т114"));
            Assert.Equal("ГУ Банка России по ЦФО", Utils.GetDivByCode("t1-5"));
            Assert.Contains("Центральном", Utils.GetDivByCode("C59/3"));

            // "Поле$1$2": the field name is the part before the first "$". The postfix starts at
            // that "$" and keeps it. The column name is the part after it.
            Assert.Equal("Поле", Utils.GetFieldName("Поле$1$2"));
            Assert.Equal("$1$2", Utils.GetNamePostfix("Поле$1$2"));
            Assert.Null(Utils.GetNamePostfix("Поле"));
            Assert.Equal("1$2", Utils.GetColumnName("Поле$1$2"));
            // Shown cases: "$1" is in the tree of "$1$3" but not of a name with no postfix, and a
            // name with no postfix is in the tree of "B$1".
            Assert.True(Utils.InTree("A$1", "B$1$3"));
            Assert.False(Utils.InTree("A$1", "B"));
            Assert.True(Utils.InTree("A", "B$1"));
        }

        [Fact]
        public void NumbersReadWithCommaPointAndSpaces()
        {
            // A space groups thousands, and either a comma or a point marks the decimal part.
            Assert.Equal(1234.5, Utils.ConvertToDoubleGl("1 234,5"));
            Assert.Equal(1234.5, Utils.ConvertToDoubleGl("1234.5"));
            Assert.Equal(-7, Utils.ConvertToDoubleGl("-7"));
            // Null, "NaN" and text that is not a number all read as 0.
            Assert.Equal(0, Utils.ConvertToDoubleGl(null));
            Assert.Equal(0, Utils.ConvertToDoubleGl("NaN"));
            Assert.Equal(0, Utils.ConvertToDoubleGl("abc"));
        }

        [Fact]
        public void ControlsDoActionVisitsNestedControls()
        {
            var outer = new Panel();
            var inner = new Panel();
            inner.Controls.Add(new Label());
            outer.Controls.Add(inner);
            int n = 0;
            Utils.ControlsDoAction(outer, c => n++);
            // Only the descendants are counted, the inner panel and the label; the outer panel
            // itself is not visited.
            Assert.Equal(2, n);
        }

        [Fact]
        public void ConfigPathsAreCreated()
        {
            // The path must exist after the call and end with "torbetraAnketa".
            Assert.True(System.IO.Directory.Exists(Config.GetAppPath()));
            Assert.EndsWith("torbetraAnketa", Config.GetAppPath());
        }

        [Fact]
        public void ErrorFormShowsTheException()
        {
            var form = new ErrorForm(new InvalidOperationException("Сбой"));
            var texts = new System.Collections.Generic.List<string>();
            // Texts are collected from every nested control, so the message may sit in any one of
            // them.
            Utils.ControlsDoAction(form, c => texts.Add(c.Text));
            Assert.Contains("Сбой", texts);
            Assert.NotNull(form.Icon);
            form.Dispose();
        }
    }
}
