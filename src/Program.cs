/*
 * Chooses a product edition from the first command-line word, fills the Installer form's
 * dataConfig with that edition's XML root, AppInfo location, registry key, agreement link and
 * install folder, then shows the form. The steps run in a fixed order: edition choice, per-edition
 * settings, the APPINFO_PATH override, the 32-bit registry adjustment, and only then
 * Application.Run. The chosen edition stays in the public static myProduct field.
 */
namespace Installer
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        /// <summary>
        /// Kept when there are no arguments or when the first argument starts with "/".
        /// </summary>
        public static Product myProduct = Product.Notary;

        [STAThread]
        private static void Main(string[] args)
        {
            // Only the first argument is read, and it is lowercased before matching, so "DalnoBex"
            // matches but "/quiet" is treated as a switch and keeps Notary.
            if ((args.Length > 0) && !args[0].StartsWith("/"))
            {
                switch (args[0].ToLower())
                {
                    case "dalnobex":
                        myProduct = Product.DalnoBex;
                        break;

                    case "bankmaskan":
                        myProduct = Product.BankCyleria;
                        break;

                    // The word "brimetix" selects Notary.
                    case "brimetix":
                        myProduct = Product.Notary;
                        break;

                    // Any other word selects DalnoBex, not the Notary default, so a mistyped
                    // edition still installs DalnoBex.
                    default:
                        myProduct = Product.DalnoBex;
                        break;
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Installer installer = new Installer();
            // Each case sets the same five dataConfig values, so the later steps always work on
            // one edition's complete set.
            switch (myProduct)
            {
                case Product.DalnoBex:
                    installer.dataConfig.xml_Root = "/dalnobex";
                    installer.dataConfig.xml_AppInfoPath = "https://vendor.example/update/AppInfo.xml";
                    installer.dataConfig.defaultReg = @"SOFTWARE\WOW6432Node\DalnoBex\";
                    installer.dataConfig.agreementLink = "https://vendor.example";
                    installer.dataConfig.installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\PKI\";
                    break;

                case Product.BankCyleria:
                    installer.dataConfig.xml_Root = "/maskanbank";
                    installer.dataConfig.xml_AppInfoPath = "https://vendor.example/download/Bank/BankAppInfo.xml";
                    installer.dataConfig.defaultReg = @"SOFTWARE\WOW6432Node\CyleriaBank\";
                    installer.dataConfig.agreementLink = "https://bank.example";
                    installer.dataConfig.installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\MaskanBank\";
                    break;

                case Product.Notary:
                    installer.dataConfig.xml_Root = "/notary";
                    installer.dataConfig.xml_AppInfoPath = "https://download.registry.example/AppInfo.xml";
                    installer.dataConfig.defaultReg = @"SOFTWARE\WOW6432Node\Notary\";
                    installer.dataConfig.agreementLink = "http://registry.example";
                    installer.dataConfig.installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Notary\";
                    // Only the Notary edition replaces the picture box image; the other editions
                    // keep the form's own image.
                    installer.pictureBox.Image = Properties.Resources.NotaryImage;
                    break;
            }
            // The APPINFO_PATH setting points the installer at another AppInfo.xml (a URL or a file path).
            string appInfoPath = Environment.GetEnvironmentVariable("APPINFO_PATH");
            // This runs after the edition switch, so a non-empty value replaces whichever
            // edition's URL was set.
            if (!string.IsNullOrEmpty(appInfoPath))
            {
                installer.dataConfig.xml_AppInfoPath = appInfoPath;
            }
            // On 32-bit Windows the WOW6432Node segment is dropped, so
            // SOFTWARE\WOW6432Node\Notary\ becomes SOFTWARE\Notary\; the match is case-sensitive.
            if (!Environment.Is64BitOperatingSystem)
            {
                installer.dataConfig.defaultReg = installer.dataConfig.defaultReg.Replace(@"\WOW6432Node", "");
            }
            // This call blocks until the form closes, so every dataConfig value must be set before
            // it.
            Application.Run(installer);
        }
    }
}
