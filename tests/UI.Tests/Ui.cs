using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace UI.Tests
{
    /// <summary>
    /// Runs window code on a thread of its own (Application.Exit of one test must not end the
    /// message loops of the next), and works controls through their own protected handlers.
    /// </summary>
    static class Ui
    {
        public static void OnThread(Action body)
        {
            Exception error = null;
            var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert(thread.Join(60000), "window thread timed out");
            if (error != null)
                throw new Exception(error.GetType().Name + ": " + error.Message, error);
        }

        /// <summary>
        /// Calls act once with the first open form of type T, from the message loop of a modal dialog.
        /// </summary>
        public static void WhenOpen<T>(Action<T> act) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f is T && f.Visible) { timer.Stop(); act((T)f); return; }
            };
            timer.Start();
        }

        public static object Call(object target, string method, params object[] args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (m != null) return m.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        public static object Field(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void Type(Control box, string text)
        {
            foreach (char c in text)
                Call(box, "OnKeyPress", new KeyPressEventArgs(c));
        }

        public static void Click(Control control)
        {
            var at = new MouseEventArgs(MouseButtons.Left, 1, control.Width / 2, control.Height / 2, 0);
            Call(control, "OnMouseDown", at);
            Call(control, "OnMouseUp", at);
        }

        static void Assert(bool ok, string message)
        {
            if (!ok) throw new Exception(message);
        }
    }
}
