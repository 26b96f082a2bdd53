/*
 * Обёртки редакторов формы: поле ввода (torbetraBaseEdit) и форматированный текст
 * (torbetraRichEdit). Editor - сам редактор внутри обёртки.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraRichEdit;

namespace torbetra.Common.Control
{
    public partial class torbetraBaseEdit : XtraUserControl
    {
        private BaseEdit editor;

        public torbetraBaseEdit()
        {
        }

        public torbetraBaseEdit(BaseEdit editor)
        {
            Editor = editor;
        }

        public BaseEdit Editor
        {
            get { return editor; }
            set
            {
                // Any previous editor is taken out of Controls before the new one is stored, so
                // replacing the editor never leaves the old one in the wrapper; assigning null
                // just empties it.
                if (editor != null) Controls.Remove(editor);
                editor = value;
                if (editor != null)
                {
                    // Fill docking makes the editor track the wrapper's size, so callers size the
                    // wrapper rather than the editor.
                    editor.Dock = DockStyle.Fill;
                    Controls.Add(editor);
                }
            }
        }
    }

    public partial class torbetraRichEdit : XtraUserControl
    {
        public torbetraRichEdit()
        {
            // The rich editor is created here, and its setter is private, so it cannot be replaced
            // from outside.
            Editor = new RichEditControl { Dock = DockStyle.Fill };
            Controls.Add(Editor);
        }

        public RichEditControl Editor { get; private set; }
    }
}
