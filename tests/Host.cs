using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObroVik.Tests
{
    /// <summary>
    /// What the tests share: a temp folder that holds the Mono registry (HKCU under HOME, the
    /// rest under MONO_REGISTRY_PATH), an STA thread for the code that shows forms, and a user
    /// who answers the dialogs that come up.
    /// </summary>
    internal static class Host
    {
        internal static readonly string Root = AppDomain.CurrentDomain.GetData("ObroVik.Tests.Root") as string
            ?? Path.Combine(Path.GetTempPath(), "obrovik-tests-" + Guid.NewGuid().ToString("N"));

        static Host()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
        }

        internal static string NewDir(string name)
        {
            string dir = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs the action on an STA thread; every dialog that opens meanwhile is recorded once and
        /// answered by pressing the button with the given caption (the first button otherwise),
        /// unless the user given answers it (returns true).
        /// </summary>
        internal static T Run<T>(Func<T> action, string answer, System.Collections.Generic.List<string> dialogs = null, Func<Form, bool> user = null)
        {
            var seen = new System.Collections.Generic.HashSet<Form>();
            return Run(action, form =>
            {
                if (user != null && user(form)) return;
                // a dialog is recorded once, though it may take more than one press to close
                if (!seen.Contains(form))
                {
                    string text;
                    try { text = form.Text + ": " + string.Join(" | ", All(form).OfType<TextBoxBase>().Select(t => t.Text)); }
                    catch (NullReferenceException) { return; } // not ready yet: look again
                    seen.Add(form);
                    if (dialogs != null) dialogs.Add(text);
                }
                Button button = All(form).OfType<Button>().Where(b => b.Visible)
                    .OrderBy(b => b.Text.Replace("&", "") == answer ? 0 : 1).First();
                button.PerformClick();
                if (form.Visible && form.Modal == false) form.Close();
            }, forms => forms.FirstOrDefault(f => f.IsHandleCreated));
        }

        /// <summary>
        /// Runs the action on an STA thread and hands each form that is open meanwhile (the newest
        /// visible one, unless pick chooses) to the user, on the form's thread, until the action ends.
        /// </summary>
        internal static T Run<T>(Func<T> action, Action<Form> user, Func<System.Collections.Generic.IEnumerable<Form>, Form> pick = null)
        {
            T result = default(T);
            Exception error = null, answerError = null;
            bool done = false;
            Thread thread = new Thread(() =>
            {
                try { result = action(); }
                catch (Exception e) { error = e; }
                finally { done = true; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            while (!done)
            {
                Thread.Sleep(100);
                Form form = null;
                try
                {
                    Form[] visible = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray();
                    form = pick == null ? visible.LastOrDefault() : pick(visible);
                }
                catch { }
                if (form == null) continue;
                try
                {
                    form.Invoke(new Action(() => user(form)));
                }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
                catch (Exception e)
                {
                    // the user could not answer the form: it is closed, and the run fails afterwards
                    answerError = answerError ?? e.GetBaseException();
                    try { form.Invoke(new Action(form.Close)); } catch { }
                }
                Thread.Sleep(200);
            }
            thread.Join();
            if (error != null) throw new Exception(error.Message, error);
            if (answerError != null) throw new Exception(answerError.Message, answerError);
            return result;
        }

        internal static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c)) yield return child;
            }
        }
    }
}
