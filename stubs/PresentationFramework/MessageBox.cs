// Stand-in for System.Windows.MessageBox of WPF's PresentationFramework (Mono has no WPF): shows the
// text in a Windows Forms message box.
namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return (MessageBoxResult)(int)System.Windows.Forms.MessageBox.Show(messageBoxText);
        }
    }
}
