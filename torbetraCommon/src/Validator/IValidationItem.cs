/*
 * Правило проверки значения элемента и общие правила: обязательность и справочники.
 */
using System.Linq;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Validator
{
    /// <summary>
    /// Правило проверки значения; Execute возвращает текст ошибки или null/пустую строку
    /// </summary>
    public interface IValidationItem
    {
        bool Editable { get; }

        string Execute(object value);

        object Clone();
    }

    /// <summary>Вид проверки: через провайдер ошибок или через таблицу</summary>
    public enum ValidationItemType { provider, grid }

    /// <summary>Таблица, сообщающая свою ошибку</summary>
    public interface IGrid
    {
        ErrorInfo GetErrorInfo();
    }

    /// <summary>
    /// Обязательное поле: пустое значение - ошибка
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class EmptyValidationItem : IValidationItem
    {
        public const string ErrorText = "Поле обязательно для заполнения";

        public bool Editable
        {
            get { return true; }
        }

        public string Execute(object value)
        {
            if (value is BaseControl) value = (value as BaseControl).EditValue;
            if (value == null || value == System.DBNull.Value || value.ToString().Trim().Length == 0)
                return ErrorText;
            return null;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Значение справочника Code требует прикреплённых к отчёту файлов
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class Dictionaries : IValidationItem
    {
        private readonly Report report;
        private readonly string code;
        private readonly string message;

        public Dictionaries(Report report, string code, string message)
        {
            this.report = report;
            this.code = code;
            this.message = message;
        }

        public bool Editable
        {
            get { return true; }
        }

        public string Execute(object value)
        {
            object editValue = value is BaseControl ? (value as BaseControl).EditValue : value;
            if (editValue == null) return null;
            string selected = ReportUtils.GetValueCode(editValue);
            if (selected == code && report != null && report.File.Count < 1)
                return message;
            return null;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
