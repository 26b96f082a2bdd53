// What the window tests share: the program's start with its window shown and closed after the test,
// the menu's items clicked, and the timer of the test thread that answers the modal windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torbetra.Common.View;

namespace torbetra.Common.Tests
{
    public abstract class EditorWindows : IDisposable
    {
        private readonly List<EditorView> views = new List<EditorView>();

        public virtual void Dispose()
        {
            foreach (var v in views) v.Dispose();
        }

        /// <summary>The program's start, its window shown</summary>
        protected EditorView Start(params string[] args)
        {
            var view = EditorApp.Start(args);
            views.Add(view);
            view.Show();
            Application.DoEvents();
            return view;
        }

        /// <summary>The editor of a control on its page, found as the user sees it</summary>
        protected static System.Windows.Forms.Control EditorOf(EditorView view, string name)
        {
            return view.splitterControl.Panel2.Controls.Find(name, true).Single();
        }

        internal static void Menu(EditorView view, string menu, string item)
        {
            var top = view.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == menu);
            top.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == item).PerformClick();
        }

        /// <summary>Clicks the item of whichever menu holds it</summary>
        internal static void Menu(EditorView view, string item) =>
            view.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                .Single(m => m.Text == item).PerformClick();
    }

    /// <summary>
    /// Hands each visible modal window to Respond on a timer of the test thread; message boxes' texts are
    /// kept in Messages, file dialogs are given the next of Files.
    /// </summary>
    internal abstract class ModalAnswers : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private bool busy;
        /// <summary>Files given to the file dialogs, in order</summary>
        public readonly Queue<string> Files = new Queue<string>();
        public readonly List<string> Messages = new List<string>();

        protected ModalAnswers()
        {
            timer.Tick += (s, e) => Tick();
            timer.Start();
        }

        /// <summary>Answers a modal window; kind is its type's name</summary>
        protected abstract void Respond(Form form, string kind);

        private void Tick()
        {
            if (busy) return;
            busy = true;
            try
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                    Respond(form, form.GetType().Name);
            }
            finally
            {
                busy = false;
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }

        internal static IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control c)
        {
            foreach (System.Windows.Forms.Control k in c.Controls)
            {
                yield return k;
                foreach (var x in All(k)) yield return x;
            }
        }

        /// <summary>The first button with one of the texts</summary>
        protected static Button ButtonOf(Form form, params string[] texts) => All(form).OfType<Button>().First(b => texts.Contains(b.Text));

        /// <summary>A message box's text kept; its button with the text given (else its first) returned</summary>
        protected Button Message(Form form, string answer)
        {
            Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
            var buttons = All(form).OfType<Button>().ToList();
            return buttons.FirstOrDefault(b => b.Text == answer) ?? buttons.First();
        }

        /// <summary>The file name box of a file dialog</summary>
        protected static ComboBox FileName(Form form) =>
            All(form).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1);
    }
}
