// What the window tests share: the program's start with its window shown and closed after the test,
// the menu's items clicked, the window's message loop run with keys typed, and the timer of the test
// thread that answers the modal windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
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

        /// <summary>
        /// Runs the window's message loop as the program's Main does (Application.Run), a step a tick, and closes the
        /// window after the last. A string step is typed with the keyboard into the focused control, a key a tick
        /// (SendKeys' notation: Enter and Tab reach the grids through the loop, as dialog keys); a failed step is thrown.
        /// </summary>
        internal static void Run(Form view, params object[] steps)
        {
            var queue = new Queue<object>(new object[] { (Action)(() => InputFocus(view)) }.Concat(steps.SelectMany(step =>
                step is string ? Regex.Matches((string)step, @"\{[^}]+\}|.").Cast<Match>().Select(m => (object)m.Value) : new[] { step })));
            Exception failed = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                try
                {
                    var step = queue.Dequeue();
                    if (step is string) SendKeys.Send((string)step);
                    else ((Action)step)();
                }
                catch (Exception x)
                {
                    failed = x;
                    queue.Clear();
                }
                if (queue.Count > 0) timer.Start();
                else view.Close();
            };
            timer.Start();
            try { Application.Run(view); }
            finally { timer.Dispose(); }
            if (failed != null) throw failed;
        }

        /// <summary>The X input focus given to the window, as a window manager gives it on a click (Xvfb has none; SendKeys types into the focused window)</summary>
        private static void InputFocus(Form form)
        {
            var x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            var focus = x11.GetMethod("XSetInputFocus", flags);
            focus.Invoke(null, new[] { x11.GetField("DisplayHandle", flags).GetValue(null), form.Handle, Enum.ToObject(focus.GetParameters()[2].ParameterType, 1), IntPtr.Zero });
        }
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
