using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DesktopSuite.Tests
{
    /// <summary>
    /// Drives the programs in this process: finds controls, calls non-public members, and answers
    /// the modal windows that the code under test opens.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Runs action; every modal window that opens meanwhile is recorded (a message box by its
        /// text, any other window by its type name). A message box is given the reply; any other
        /// window is passed to answer, which by default closes it.
        /// </summary>
        public static List<string> Answering(Action action, Action<Form> answer = null, DialogResult reply = DialogResult.Cancel)
        {
            var seen = new List<string>();
            var handled = new HashSet<Form>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && handled.Add(f)).ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    seen.Add(text != null ? (string)text.GetValue(form) : form.GetType().Name);
                    if (text != null)
                        form.DialogResult = reply;
                    else if (answer != null)
                        form.BeginInvoke(answer, form); // returns at once, so that windows the answer opens are met too
                    else
                        form.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return seen;
        }

        /// <summary>Handles window events until the condition holds, for three seconds at most.</summary>
        public static bool Pump(Func<bool> until)
        {
            for (DateTime end = DateTime.Now.AddSeconds(3); !until() && DateTime.Now < end; System.Threading.Thread.Sleep(20))
                Application.DoEvents();
            return until();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo info = null;
            for (; info == null; type = type.BaseType)
                info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return info.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "suite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
