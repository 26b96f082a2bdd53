// Stand-in for DevExpress.XtraEditors.DXErrorProvider (DevExpress WinForms is not available here):
// an error provider that keeps the error text and kind set for each control.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Default, Information, Warning, Critical }

    /// <summary>An error text with its kind.</summary>
    public class ErrorInfo
    {
        public ErrorInfo() { }

        public ErrorInfo(string errorText, ErrorType errorType)
        {
            ErrorText = errorText;
            ErrorType = errorType;
        }

        public string ErrorText { get; set; }
        public ErrorType ErrorType { get; set; }
    }

    /// <summary>Keeps the errors set on controls; HasErrors tells whether any is set.</summary>
    public class DXErrorProvider : System.ComponentModel.Component
    {
        private readonly Dictionary<Control, ErrorInfo> errors = new Dictionary<Control, ErrorInfo>();

        public ContainerControl ContainerControl { get; set; }
        public object DataSource { get; set; }

        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }

        public void SetError(Control control, string errorText)
        {
            SetError(control, errorText, ErrorType.Default);
        }

        public void SetError(Control control, string errorText, ErrorType errorType)
        {
            if (string.IsNullOrEmpty(errorText)) errors.Remove(control);
            else errors[control] = new ErrorInfo(errorText, errorType);
        }

        public string GetError(Control control)
        {
            ErrorInfo info;
            return errors.TryGetValue(control, out info) ? info.ErrorText : "";
        }

        public ErrorType GetErrorType(Control control)
        {
            ErrorInfo info;
            return errors.TryGetValue(control, out info) ? info.ErrorType : ErrorType.None;
        }

        public IList<Control> GetControlsWithError()
        {
            return errors.Keys.ToList();
        }
    }
}
