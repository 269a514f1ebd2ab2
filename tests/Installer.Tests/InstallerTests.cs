/*
 * Tests the main window against an AppInfo.xml written into the temporary folder. Window wraps the
 * XML in a t element and points dataConfig at it, at Reg and at dst. Each test shows the window
 * modally through Fixture.Show and acts from the step callback once the message loop is running.
 * Rows reads the grid back, and Boxes holds any message texts. One theory calls Program.Main by
 * reflection to check what the first command-line argument selects.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Installer.Tests
{
    public class InstallerTests : Fixture
    {
        /// <summary>The window as Program.Main fills it, reading &lt;t&gt;xml&lt;/t&gt; from AppInfo.xml.</summary>
        private Installer Window(string xml)
        {
            File.WriteAllText(dir + "AppInfo.xml", "<t>" + xml + "</t>");
            var window = new Installer();
            window.dataConfig.xml_Root = "/t";
            window.dataConfig.xml_AppInfoPath = dir + "AppInfo.xml";
            window.dataConfig.defaultReg = Reg;
            window.dataConfig.installPath = dst;
            forms.Add(window);
            return window;
        }

        /// <summary>
        /// Each row becomes its cell values joined by "|", in the form ticked|name|exe|XPath, for
        /// example "True|App A|a.exe|/t/A".
        /// </summary>
        private static string[] Rows(Installer window)
        {
            return Find<DataGridView>(window, "appTable").Rows.Cast<DataGridViewRow>()
                .Select(row => string.Join("|", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))).ToArray();
        }

        /// <summary>
        /// Each case gives the root element, the registry key and the install folder ending
        /// expected for the arguments. The last case shows that only the first argument counts.
        /// </summary>
        [Theory]
        [InlineData(new string[0], "/notary", @"SOFTWARE\WOW6432Node\Notary\", @"\Notary\")]
        [InlineData(new[] { "/silent" }, "/notary", @"SOFTWARE\WOW6432Node\Notary\", @"\Notary\")]
        [InlineData(new[] { "Brimetix" }, "/notary", @"SOFTWARE\WOW6432Node\Notary\", @"\Notary\")]
        [InlineData(new[] { "dalnobex" }, "/dalnobex", @"SOFTWARE\WOW6432Node\DalnoBex\", @"\PKI\")]
        [InlineData(new[] { "other" }, "/dalnobex", @"SOFTWARE\WOW6432Node\DalnoBex\", @"\PKI\")]
        [InlineData(new[] { "bankmaskan", "dalnobex" }, "/maskanbank", @"SOFTWARE\WOW6432Node\CyleriaBank\", @"\MaskanBank\")]
        public void TheFirstArgumentPicksTheEdition(string[] args, string root, string reg, string folder)
        {
            File.WriteAllText(dir + "AppInfo.xml", "<x/>");
            // APPINFO_PATH points Main at this file. Its content does not matter here.
            Environment.SetEnvironmentVariable("APPINFO_PATH", dir + "AppInfo.xml");
            Type program = typeof(Installer).Assembly.GetType("Installer.Program");
            // myProduct is static and would keep an earlier case's value, so every case starts
            // from Product.Notary.
            program.GetField("myProduct").SetValue(null, Product.Notary);
            Installer window = null;
            string path = null, title = null;

            // Main runs inside Show. The step reads the window's values as soon as it opens, then
            // closes it so that Main returns.
            Show(() => program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }), step: () =>
            {
                window = Application.OpenForms.OfType<Installer>().FirstOrDefault();
                if (window == null)
                    return false;
                path = Find<TextBox>(window, "txt_InstallPath").Text;
                title = window.Text;
                window.Close();
                return true;
            });
            // Cleared before the asserts, so a failing case leaves no APPINFO_PATH behind.
            Environment.SetEnvironmentVariable("APPINFO_PATH", null);
            Assert.Equal(root, window.dataConfig.xml_Root);
            Assert.Equal(dir + "AppInfo.xml", window.dataConfig.xml_AppInfoPath);
            // On a 32-bit system the WOW6432Node segment is expected to be dropped from the key.
            Assert.Equal(Environment.Is64BitOperatingSystem ? reg : reg.Replace(@"\WOW6432Node", ""), window.dataConfig.defaultReg);
            Assert.EndsWith(folder, window.dataConfig.installPath);
            Assert.Equal(window.dataConfig.installPath, path);
            Assert.StartsWith("Installer v", title);
        }

        [Fact]
        public void ListsATickedRowPerChildWithFileExe()
        {
            // Only children with a FileExe get a row, and the comment node is skipped. An empty
            // Name falls back to the element name. D has no FileExe, so it gets no row.
            var window = Window("<A Name='App A'><FileExe>a.exe</FileExe></A><!-- a comment --><B Name=''><FileExe>b.exe</FileExe></B><C><FileExe>c.exe</FileExe></C><D Name='No exe'/>");

            Show(() => window.ShowDialog(), step: () =>
            {
                window.Close();
                return true;
            });
            Assert.Equal(new[] { "True|App A|a.exe|/t/A", "True|B|b.exe|/t/B", "True|C|c.exe|/t/C" }, Rows(window));
        }

        [Fact]
        public void AFailedOrEmptyLoadIsRetriedUntilItLoads()
        {
            var window = Window("");
            // With the file gone the first load fails and shows one box. The step then writes an
            // empty list, and after 3 s a list with a row. The window has to keep retrying both
            // cases without showing another box.
            File.Delete(dir + "AppInfo.xml");
            DateTime? emptySince = null;

            Show(() => window.ShowDialog(), step: () =>
            {
                if (Boxes.Count == 1 && emptySince == null)
                {
                    File.WriteAllText(dir + "AppInfo.xml", "<t/>");
                    emptySince = DateTime.Now;
                }
                else if (DateTime.Now > emptySince?.AddSeconds(3) && !File.ReadAllText(dir + "AppInfo.xml").Contains("FileExe"))
                    File.WriteAllText(dir + "AppInfo.xml", "<t><A><FileExe>a.exe</FileExe></A></t>");
                if (Rows(window).Length == 0)
                    return false;
                window.Close();
                return true;
            });
            Assert.Single(Boxes);
            Assert.StartsWith("데이터 불러오기 오류: ", Boxes[0]);
            Assert.Equal(new[] { "True|A|a.exe|/t/A" }, Rows(window));
        }

        [Fact]
        public void InstallIsEnabledOnlyWhileTheAgreementIsTicked()
        {
            var window = Window("");
            var install = Find<Button>(window, "btn_Install");
            var agreement = Find<CheckBox>(window, "chk_Agreement");

            // The button follows every change of the agreement box.
            Assert.False(install.Enabled);
            agreement.Checked = true;
            Assert.True(install.Enabled);
            agreement.Checked = false;
            Assert.False(install.Enabled);
        }

        [Fact]
        public void CloseClosesTheWindow()
        {
            var window = Window("");
            bool closed = false;
            // FormClosed proves that the Close button really closed the window.
            window.FormClosed += (s, e) => closed = true;

            Show(() => window.ShowDialog(), step: () =>
            {
                Find<Button>(window, "btn_Close").PerformClick();
                return true;
            });
            Assert.True(closed);
        }

        [Fact]
        public void InstallsTheTickedRowsThenRestarts()
        {
            var window = Window("<A><FileExe>a</FileExe>" + Item("file", Serve("a.txt", "a")) + "</A><B><FileExe>b</FileExe>" + Item("file", Serve("b.txt", "b"))
                + "</B><C><FileExe>c</FileExe>" + Item("file", Serve("c.txt", "c")) + "</C>");

            // Yes is given only to the box whose text contains the restart question. The step
            // unticks row 1 (B), ticks the agreement and clicks Install.
            Show(() => window.ShowDialog(), text => text.Contains("다시 시작하시겠습니까") ? "Yes" : "OK", () =>
            {
                Find<DataGridView>(window, "appTable").Rows[1].Cells[0].Value = false;
                Find<CheckBox>(window, "chk_Agreement").Checked = true;
                Find<Button>(window, "btn_Install").PerformClick();
                return true;
            });
            Assert.True(File.Exists(dst + "A/a.txt"));
            Assert.False(File.Exists(dst + "B/b.txt"));
            Assert.True(File.Exists(dst + "C/c.txt"));
            // The restart command may be logged after the window closes, so the test waits up to 5
            // s for "-r -t 0".
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Log("shutdown") == "-r\n-t\n0\n", 5000));
            Assert.False(window.Visible);
        }

        [Fact]
        public void InstallWithNothingTickedDoesNothing()
        {
            var window = Window("<A><FileExe>a</FileExe>" + Item("file", Serve("a.txt", "a")) + "</A>");
            bool stillOpen = false;

            Show(() => window.ShowDialog(), step: () =>
            {
                // With every row unticked, clicking Install must open no other form and leave the
                // window showing.
                Find<DataGridView>(window, "appTable").Rows[0].Cells[0].Value = false;
                Find<CheckBox>(window, "chk_Agreement").Checked = true;
                Find<Button>(window, "btn_Install").PerformClick();
                stillOpen = window.Visible && Application.OpenForms.Count == 1;
                window.Close();
                return true;
            });
            Assert.True(stillOpen);
            Assert.Empty(Boxes);
            Assert.False(Directory.Exists(dst + "A"));
        }
    }
}
