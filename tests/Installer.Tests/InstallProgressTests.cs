/*
 * Runs the install progress dialog end to end through Fixture. Each test serves source files into
 * src/, builds the item XML with Dialog and runs the dialog modally with Install. The answer
 * callback picks a button in each message box, and the step callback acts while the loop runs.
 * Afterwards the test checks the files under dst/, the test registry key, the argument logs of the
 * commands that Record puts first on PATH, and the box texts collected in Boxes.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    public class InstallProgressTests : Fixture
    {
        [Fact]
        public void CopiesFilesKeepsTheOldOneAndWritesTheUninstallKey()
        {
            // a.txt already exists with content that differs from the served file, so the install
            // has to replace it and keep the previous content as a.txt_old.
            Directory.CreateDirectory(dst + "App/sub");
            File.WriteAllText(dst + "App/a.txt", "old");
            File.WriteAllText(dst + "App/sub/b.txt", "current");
            // b.txt already has its hash, so its missing source is never downloaded.
            var dialog = Dialog("<App key='The App'><serial>help</serial>" + Item("file", Serve("a.txt", "new"))
                + "<file destination_subfolder='sub' hash='" + Hash(dst + "App/sub/b.txt") + "'>" + new Uri(dir + "src/b.txt").AbsoluteUri + "</file></App>", "App");

            Assert.Equal(DialogResult.OK, Install(dialog));
            Assert.Equal("new", File.ReadAllText(dst + "App/a.txt"));
            Assert.Equal("old", File.ReadAllText(dst + "App/a.txt_old"));
            // No a.txt_new may be left next to the replaced file.
            Assert.False(File.Exists(dst + "App/a.txt_new"));
            Assert.Equal("current", File.ReadAllText(dst + "App/sub/b.txt"));
            // The success box is the only box, so neither file raised a hash box.
            Assert.Equal(new[] { "All application successfully installed" }, Boxes);
            // The uninstall key is named after the element under Reg. DisplayName comes from the
            // key attribute and UninstallString from the serial child's text. InstallLocation is
            // dst plus the folder name and a backslash, for example dst + "App\\".
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Reg + "App"))
            {
                Assert.Equal("The App", key.GetValue("DisplayName"));
                Assert.Equal(dst + "App\\", key.GetValue("InstallLocation"));
                Assert.Equal("help", key.GetValue("UninstallString"));
            }
        }

        [Fact]
        public void UninstallAndDestinationFolderReplaceTheElementName()
        {
            // The uninstall attribute gives the full key path that replaces Reg + "App", and
            // destination_folder replaces "App" as the folder under dst. With no key attribute,
            // DisplayName falls back to the element name.
            var dialog = Dialog("<App uninstall='" + Reg + "Other' destination_folder='Folder'>" + Item("file", Serve("a.txt", "a")) + "</App>", "App");

            Assert.Equal(DialogResult.OK, Install(dialog));
            Assert.True(File.Exists(dst + "Folder/a.txt"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Reg + "App"));
            Assert.Equal("App", Registry.LocalMachine.OpenSubKey(Reg + "Other").GetValue("DisplayName"));
        }

        [Fact]
        public void ADefinitionItCannotReadClosesWithAbort()
        {
            // Unlike every other item in these tests, this include has no hash attribute. The
            // dialog must end with Abort and show no box at all.
            var dialog = Dialog("<App><include>" + new Uri(Serve("a.msi", "a")).AbsoluteUri + "</include></App>", "App");

            Assert.Equal(DialogResult.Abort, Install(dialog));
            Assert.Empty(Boxes);
        }

        [Fact]
        public void PlatformsKeepsTheItemsOfThisSystem()
        {
            // msiexec.exe only logs its arguments, so msi includes are recorded and not run.
            Record("msiexec.exe");
            // On a 64-bit system only the x64 and any items may arrive. On a 32-bit system the
            // x86, 32bit and any items arrive. The includes of the second application are filtered
            // the same way.
            var dialog = Dialog("<App>" + Item("file", Serve("x64.txt", "1"), "platforms='x64'") + Item("file", Serve("x86.txt", "2"), "platforms='x86'")
                + Item("file", Serve("32.txt", "3"), "platforms='32bit'") + Item("file", Serve("any.txt", "4"), "platforms='any'")
                + "</App><Msi>" + Item("include", Serve("x86.msi", "5"), "platforms='x86'") + Item("include", Serve("x64.msi", "6"), "platforms='x64'") + "</Msi>", "App", "Msi");

            Assert.Equal(DialogResult.OK, Install(dialog));
            bool is64 = Environment.Is64BitOperatingSystem;
            Assert.Equal(is64, File.Exists(dst + "App/x64.txt"));
            Assert.Equal(!is64, File.Exists(dst + "App/x86.txt"));
            Assert.Equal(!is64, File.Exists(dst + "App/32.txt"));
            Assert.True(File.Exists(dst + "App/any.txt"));
            Assert.Equal(is64, Log("msiexec.exe").Contains("x64.msi"));
            Assert.Equal(!is64, Log("msiexec.exe").Contains("x86.msi"));
        }

        [Fact]
        public void IncludeTypeOrExtensionPicksTheInstaller()
        {
            // type='msi' wins over the .bin extension, so msiexec gets "/i", the path under dst
            // root and "/qr". setup.exe has no type, so its extension picks it and it runs with no
            // arguments, which leaves a single empty line in ran.log.
            Record("msiexec.exe");
            var dialog = Dialog("<App>" + Item("include", Serve("setup.bin", "m"), "type='msi'") + Item("include", Program("setup.exe")) + "</App>", "App");

            Assert.Equal(DialogResult.OK, Install(dialog));
            Assert.Equal("/i\n" + dst + "setup.bin\n/qr\n", Log("msiexec.exe"));
            Assert.Equal("\n", File.ReadAllText(dir + "ran.log"));
        }

        [Fact]
        public void RunsAnMsiWhenItsUninstallKeyIsAbsent()
        {
            Record("msiexec.exe");
            // An existing Installed key under Reg marks that application as present, so its msi
            // must never reach msiexec.
            Registry.LocalMachine.CreateSubKey(Reg + "Installed").Close();
            var dialog = Dialog("<App>" + Item("include", Serve("app.msi", "a")) + "</App><Installed>" + Item("include", Serve("old.msi", "o")) + "</Installed>", "App", "Installed");

            Assert.Equal(DialogResult.OK, Install(dialog));
            Assert.Equal("/i\n" + dst + "app.msi\n/qr\n", Log("msiexec.exe"));
            // The msi is downloaded into dst root and deleted after it runs.
            Assert.False(File.Exists(dst + "app.msi"));
        }

        [Fact]
        public void RunsAnExeInstallerWithItsArguments()
        {
            // The text after the semicolon in type is passed to the exe as its argument string.
            var dialog = Dialog("<App>" + Item("include", Program("setup.exe"), "type='exe;-q -x'") + "</App>", "App");

            Assert.Equal(DialogResult.OK, Install(dialog));
            Assert.Equal("-q -x\n", File.ReadAllText(dir + "ran.log"));
            // The downloaded installer is removed after it has run.
            Assert.False(File.Exists(dst + "setup.exe"));
        }

        [Fact]
        public void RegistersAService()
        {
            Record("sc.exe");
            var dialog = Dialog("<App>" + Item("file", Serve("svc.txt", "s"), "include='service'") + "</App>", "App");

            Assert.Equal(DialogResult.OK, Install(dialog));
            // sc.exe receives one argument per line: the service is named after the file, and
            // binpath is the quoted installed path joined with a backslash.
            Assert.Equal("create\nsvc.txt\nstart=\nauto\nbinpath=\n\"" + dst + "App\\svc.txt\"\ndepend=\nBFE\n", Log("sc.exe"));
        }

        /// <summary>
        /// store='Local' maps to Root and store='CA' to CertificateAuthority. A pfx with a password
        /// goes to My.
        /// </summary>
        [Theory]
        [InlineData("cert.pem", "store='Local'", StoreName.Root)]
        [InlineData("cert.pem", "store='CA'", StoreName.CertificateAuthority)]
        [InlineData("cert.pfx", "password='test'", StoreName.My)]
        public void InstallsACertificateInBothStores(string file, string attributes, StoreName name)
        {
            string path = dir + "src/" + file;
            // The certificate files are copied from the test assembly's folder into src/, so the
            // item can serve them.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Fixture).Assembly.Location), file), path);
            var certificate = new X509Certificate2(path, file == "cert.pfx" ? "test" : null);
            var dialog = Dialog("<App>" + Item("file", path, "include='certificate' " + attributes) + "</App>", "App");

            Assert.Equal(DialogResult.OK, Install(dialog));
            // Each store location is checked. The certificate is removed before the assert, so a
            // failing case still leaves no certificate behind.
            foreach (StoreLocation location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(name, location);
                store.Open(OpenFlags.ReadWrite);
                int found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count;
                store.Remove(certificate);
                store.Close();
                Assert.Equal(1, found);
            }
        }

        [Fact]
        public void RunsTheInstalledFileWithItsArguments()
        {
            // include='run;…' runs the installed file with the text after the semicolon as its
            // arguments.
            var dialog = Dialog("<App>" + Item("file", Program("tool.exe"), "include='run;-a b'") + "</App>", "App");

            Assert.Equal(DialogResult.OK, Install(dialog));
            Assert.Equal("-a b\n", File.ReadAllText(dir + "ran.log"));
        }

        [Fact]
        public void AbortOnAFailedHashCheckStopsTheWholeInstallation()
        {
            // The hash '0' can never match. Answering Abort to that one box must also stop the
            // next application, so Good is never installed.
            var dialog = Dialog("<Bad><file hash='0'>" + new Uri(Serve("bad.txt", "x")).AbsoluteUri + "</file></Bad><Good>" + Item("file", Serve("good.txt", "g")) + "</Good>", "Bad", "Good");

            Assert.Equal(DialogResult.Abort, Install(dialog, text => "Abort"));
            Assert.False(File.Exists(dst + "Good/good.txt"));
            Assert.Single(Boxes);
        }

        [Fact]
        public void RetryDownloadsAgainAndIgnoreSkipsTheFile()
        {
            // The hash is taken from "right", then the file is overwritten with "wrong", so the
            // first download fails its check. The answer callback restores "right" before choosing
            // Retry.
            string retry = Serve("retry.txt", "right");
            string hash = Hash(retry);
            Serve("retry.txt", "wrong");
            var dialog = Dialog("<App><file hash='" + hash + "'>" + new Uri(retry).AbsoluteUri + "</file><file hash='0'>" + new Uri(Serve("skip.txt", "x")).AbsoluteUri + "</file>"
                + Item("file", Serve("next.txt", "n")) + "</App>", "App");

            DialogResult result = Install(dialog, text =>
            {
                if (text.Contains("retry.txt"))
                {
                    Serve("retry.txt", "right");
                    return "Retry";
                }
                // skip.txt also fails its hash. Ignore drops that file and must let next.txt
                // install.
                return text.Contains("skip.txt") ? "Ignore" : "OK";
            });
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("right", File.ReadAllText(dst + "App/retry.txt"));
            Assert.False(File.Exists(dst + "App/skip.txt"));
            Assert.True(File.Exists(dst + "App/next.txt"));
            // Three boxes in all: the failed retry.txt check, the skip.txt check and the success
            // box.
            Assert.Equal(3, Boxes.Count);
        }

        [Fact]
        public void TheBarsAndLabelsAdvanceToTheEnd()
        {
            var dialog = Dialog("<A>" + Item("file", Serve("a.txt", "a")) + Item("file", Serve("b.txt", "b")) + "</A><B>" + Item("file", Serve("c.txt", "c")) + "</B>", "A", "B");

            Assert.Equal(DialogResult.OK, Install(dialog));
            // overallProgress ends at the application count (2) and totalProgress at the file
            // count (3). fileProgress ends at 1, the one file of the last application, B.
            Assert.Equal(2, Find<ProgressBar>(dialog, "overallProgress").Value);
            Assert.Equal(3, Find<ProgressBar>(dialog, "totalProgress").Value);
            Assert.Equal(1, Find<ProgressBar>(dialog, "fileProgress").Value);
            Assert.Equal("Installed 2 of 2 Applications...", Find<Label>(dialog, "curCount").Text);
            Assert.Equal(new[] { "All application successfully installed" }, Boxes);
        }

        private DialogResult CancelWhileInstalling(string answer)
        {
            // The recorded msiexec sleeps a second after logging, so the install is still busy
            // when cancel is clicked.
            Record("msiexec.exe", "sleep 1\n");
            var dialog = Dialog("<App>" + Item("include", Serve("slow.msi", "s")) + "</App>", "App");
            // The step waits for the msiexec log, so cancel is pressed only once the install has
            // started, and then it stops. Only the confirmation box gets the given answer; every
            // other box gets OK.
            return Install(dialog, text => text.StartsWith("Install: Are you sure") ? answer : "OK", () =>
            {
                if (Log("msiexec.exe") == "")
                    return false;
                Find<Button>(dialog, "cancel").PerformClick();
                return true;
            });
        }

        [Fact]
        public void CancelAnsweredNoGoesOn()
        {
            // With No the install carries on and ends with the success box.
            Assert.Equal(DialogResult.OK, CancelWhileInstalling("No"));
            Assert.Equal(new[] { "Install: Are you sure you want to cancel the installation?", "All application successfully installed" }, Boxes);
        }

        [Fact]
        public void CancelAnsweredYesStopsTheInstallation()
        {
            // With Yes the dialog returns Cancel while its install thread may still run. Pump(2)
            // catches any later box, so the assert proves that no second box appears.
            Assert.Equal(DialogResult.Cancel, CancelWhileInstalling("Yes"));
            Pump(2);
            Assert.Equal(new[] { "Install: Are you sure you want to cancel the installation?" }, Boxes);
        }

        [Fact]
        public void GetFileHashIsTheUppercaseSha1OrEmpty()
        {
            // A dialog with no applications is enough to call GetFileHash.
            var dialog = Dialog("");

            // SHA-1 of "abc" as uppercase hex with no dashes. A missing file yields "" and does
            // not throw.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", dialog.GetFileHash(Serve("abc.txt", "abc")));
            Assert.Equal("", dialog.GetFileHash(dir + "missing"));
        }
    }
}
