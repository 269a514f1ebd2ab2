using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests
{
    /// <summary>
    /// A temporary folder (served files in src/, the install path dst/, recording commands in bin/,
    /// first on PATH) and a test-only registry path; all removed after each test.
    /// </summary>
    public abstract class Fixture : IDisposable
    {
        protected const string Reg = @"SOFTWARE\InstallerTests\";
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N")) + "/";
        protected readonly string dst;
        protected List<string> Boxes = new List<string>();
        /// <summary>
        /// The test's forms and those of this thread seen open, disposed after the test: a window whose
        /// list never loaded goes on retrying, and a form left to the finalizer lays out its owner
        /// after GDI+ is shut down, which crashes the run.
        /// </summary>
        protected readonly List<Form> forms = new List<Form>();
        private readonly string path = Environment.GetEnvironmentVariable("PATH");

        protected Fixture()
        {
            dst = dir + "dst/";
            Directory.CreateDirectory(dir + "src");
            Directory.CreateDirectory(dir + "bin");
            Environment.SetEnvironmentVariable("PATH", dir + "bin:" + path);
            Record("shutdown");
        }

        public void Dispose()
        {
            // An Abort closes the dialog while its install thread still runs, and under Mono the thread's
            // late updates of the closed dialog fail with a box: answer it here, not in the next test.
            FieldInfo thread = typeof(InstallProgress).GetField("installThread", BindingFlags.NonPublic | BindingFlags.Instance);
            Pump(30, () => !forms.OfType<InstallProgress>().Any(f => ((System.Threading.Thread)thread.GetValue(f))?.IsAlive == true));
            forms.AsEnumerable().Reverse().ToList().ForEach(form => form.Dispose());
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(dir, true);
            Registry.LocalMachine.DeleteSubKeyTree(Reg, false);
        }

        /// <summary>Puts a command first on PATH that writes each argument on a line of its log.</summary>
        protected void Record(string command, string extra = "")
        {
            string script = dir + "bin/" + command;
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$@\" >> " + dir + command + ".log\n" + extra);
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
        }

        protected string Log(string command)
        {
            return File.Exists(dir + command + ".log") ? File.ReadAllText(dir + command + ".log") : "";
        }

        /// <summary>Writes a file to src/ and returns its path.</summary>
        protected string Serve(string name, string content)
        {
            File.WriteAllText(dir + "src/" + name, content);
            return dir + "src/" + name;
        }

        protected static string Hash(string path)
        {
            return BitConverter.ToString(SHA1.Create().ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
        }

        /// <summary>An item element: &lt;tag hash="…" attributes&gt;file:// URL&lt;/tag&gt;.</summary>
        protected static string Item(string tag, string path, string attributes = "")
        {
            return "<" + tag + " hash='" + Hash(path) + "' " + attributes + ">" + new Uri(path).AbsoluteUri + "</" + tag + ">";
        }

        /// <summary>Compiles, into src/, a managed program that appends its arguments to ran.log.</summary>
        protected string Program(string name)
        {
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new System.CodeDom.Compiler.CompilerParameters { GenerateExecutable = true, OutputAssembly = dir + "src/" + name },
                "class P { static void Main(string[] a) { System.IO.File.AppendAllText(@\"" + dir + "ran.log\", string.Join(\" \", a) + \"\\n\"); } }");
            Assert.Empty(result.Errors);
            return dir + "src/" + name;
        }

        /// <summary>The progress dialog for the named children of &lt;t&gt;xml&lt;/t&gt;, installing into dst/.</summary>
        protected InstallProgress Dialog(string xml, params string[] apps)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<t>" + xml + "</t>");
            var dialog = new InstallProgress(dst, Reg, doc.DocumentElement, apps.Select(a => "/t/" + a).ToArray());
            forms.Add(dialog);
            return dialog;
        }

        protected DialogResult Install(InstallProgress dialog, Func<string, string> answer = null, Func<bool> step = null)
        {
            DialogResult result = DialogResult.None;
            Show(() => result = dialog.ShowDialog(), answer, step);
            return result;
        }

        protected static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Answers the message boxes that show in the next seconds, or until done returns true.</summary>
        protected void Pump(double seconds, Func<bool> done = null)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            Show(() =>
            {
                while (DateTime.Now < until && (done == null || !done()))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
            });
        }

        /// <summary>
        /// Runs show, which blocks in a message loop, while a timer answers each message box with the
        /// button that answer names for its "caption: text" (OK by default, else the first) and another
        /// calls step until it returns true (Mono fires no timer again while its Tick still runs).
        /// Fails when the forms are still open after 30 s.
        /// </summary>
        protected void Show(Action show, Func<string, string> answer = null, Func<bool> step = null)
        {
            var answered = new HashSet<Form>();
            bool timedOut = false;
            DateTime deadline = DateTime.Now.AddSeconds(30);
            var answers = new Timer { Interval = 50 };
            answers.Tick += (s, e) =>
            {
                forms.AddRange(Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).Except(forms).ToList());
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                {
                    if (!answered.Add(box))
                        continue;
                    string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    text = box.Text == "" ? text : box.Text + ": " + text;
                    Boxes.Add(text);
                    string want = answer == null ? "OK" : answer(text);
                    Button[] buttons = box.Controls.OfType<Button>().ToArray();
                    (buttons.FirstOrDefault(b => b.Text == want) ?? buttons[0]).PerformClick();
                }
                if (DateTime.Now > deadline && !timedOut)
                {
                    timedOut = true;
                    foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                        form.Close();
                }
            };
            var steps = new Timer { Interval = 50 };
            steps.Tick += (s, e) =>
            {
                if (step != null && step())
                    steps.Stop();
            };
            answers.Start();
            steps.Start();
            try
            {
                show();
            }
            finally
            {
                answers.Dispose();
                steps.Dispose();
            }
            Assert.False(timedOut, "still open after 30 s");
        }
    }
}
