/*
 * Runs the real program inside the test process and drives its window from Application.Idle. Run
 * starts MainForm.Main with the given arguments. Each time the message loop goes idle, the handler
 * either answers an open modal dialog, recording its text in Messages, or runs the next step on
 * the main window. It closes the window once the steps are done or one has failed. Get and Call
 * reach private fields and methods by reflection, and the other helpers build on them. The static
 * constructor points the settings folder, the browser engine and PATH at the work folder before
 * any test starts the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TestResultsReader.Tests
{
    /// <summary>
    /// Runs the program as MainForm.Main starts it and drives its window from the message loop.
    /// </summary>
    internal static class Ui
    {
        public static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.trf");
        /// <summary>
        /// A fresh folder per test process, so files from other runs never mix in.
        /// </summary>
        public static readonly string Work = Path.Combine(Path.GetTempPath(), "trr-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>The texts of the message boxes shown during the last run.</summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>How the next message boxes are answered.</summary>
        public static DialogResult Answer = DialogResult.OK;

        static Ui()
        {
            Directory.CreateDirectory(Work);
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            // XDG_CONFIG_HOME moves the program's settings under Work. The bin folder placed first
            // on PATH lets the scripts from FakeProgram stand in for the desktop's programs.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Work, "config"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Work, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Starts the program with the arguments, runs each step on the open window in turn, then closes it.
        /// </summary>
        public static void Run(string[] args, params Action<MainForm>[] steps)
        {
            Queue<Action<MainForm>> queue = new Queue<Action<MainForm>>(steps);
            Exception error = null;
            // A step that shows a modal dialog runs a nested message loop that also raises Idle.
            // busy keeps the next step from starting inside that loop, while the dialog check
            // still answers the dialog.
            bool busy = false;
            EventHandler idle = delegate
            {
                // The dialog branch comes first and returns, so no step runs while a modal form is
                // open.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    // A message box keeps its text in a private field. Other dialogs are recorded
                    // as the texts of their controls, one per line.
                    Messages.Add(dialog.GetType().Name == "MessageBoxForm" ? Get<string>(dialog, "msgbox_text") :
                        string.Join("\n", dialog.Controls.Cast<Control>().Select(c => c.Text)));
                    IButtonControl accept = dialog.AcceptButton;
                    // OK presses the accept button. Any other answer, or a dialog without an
                    // accept button, sets DialogResult, which closes the modal form with that
                    // result.
                    if (accept != null && Answer == DialogResult.OK)
                    {
                        accept.PerformClick();
                    }
                    else
                    {
                        dialog.DialogResult = Answer;
                    }
                    return;
                }
                MainForm form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (busy || form == null)
                {
                    return;
                }
                busy = true;
                try
                {
                    // After an error the remaining steps are skipped and the window is closed, so
                    // Main returns instead of hanging.
                    if (queue.Count > 0 && error == null)
                    {
                        queue.Dequeue()(form);
                    }
                    else
                    {
                        form.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Only the first error is kept.
                    error = error ?? ex;
                }
                busy = false;
            };
            // Messages holds only this run's boxes, so a test that makes several runs checks them
            // after each.
            Messages.Clear();
            Application.Idle += idle;
            try
            {
                // Main is not public, so it is invoked by reflection. It returns when the window
                // closes.
                typeof(MainForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                // Removed in finally so a failing run leaves no handler behind for the next one.
                Application.Idle -= idle;
            }
            if (error != null)
            {
                // Rethrows the step's exception with its original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static T Get<T>(object target, string field)
        {
            // Looks only at the object's own runtime type, so private fields declared on a base
            // class are not found.
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>Clicks a menu item of the window.</summary>
        public static void Click(MainForm form, string handler)
        {
            // Handlers take a sender and EventArgs; the form is passed as sender.
            Call(form, handler, form, EventArgs.Empty);
        }

        /// <summary>The HTML that the window shows in its browser.</summary>
        public static string Shown(MainForm form)
        {
            // Reads the body element of the browser document the window writes into.
            return Get<HtmlElement>(form, "_logDisplayBody").InnerHtml;
        }

        public static TreeView Tree(MainForm form)
        {
            return Get<TreeView>(form, "_treeView");
        }

        /// <summary>
        /// Puts a program of that name on the PATH that records its arguments, and gives the file they go to.
        /// </summary>
        public static string FakeProgram(string name)
        {
            string bin = Path.Combine(Work, "bin");
            string record = Path.Combine(Work, name + ".args");
            Directory.CreateDirectory(bin);
            // Deleting the old record lets WaitForFile wait for this run's call rather than an
            // earlier one.
            File.Delete(record);
            // The script writes its arguments to the record file.
            File.WriteAllText(Path.Combine(bin, name), "#!/bin/sh\necho \"$@\" > '" + record + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, name)).WaitForExit();
            return record;
        }

        /// <summary>Waits for a file that another process writes.</summary>
        public static string WaitForFile(string path)
        {
            // Polls up to 100 × 50 ms, about 5 seconds.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            // A short extra wait lets the writer finish. ReadAllText throws if the file never
            // appeared, and Trim drops the newline that echo adds.
            System.Threading.Thread.Sleep(50);
            return File.ReadAllText(path).Trim();
        }
    }
}
