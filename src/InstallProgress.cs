/*
 * Installs a set of applications described by XML nodes and shows the progress in a dialog. The
 * constructor stores the install root, the registry prefix, the XML root and the node paths. On
 * Load, readAppList turns each selected node into an AppGroup of InstallItems, sizes the three
 * progress bars and starts install on a worker thread. For each item, install downloads the file,
 * checks its SHA-1 hash, puts it in place, then registers it as a service, certificate or
 * shortcut, runs it, or launches an msi or exe installer. The worker updates the UI only through
 * Invoke with the delegates below. A timer polls the inInstall flag, which the worker clears at
 * the end, and then closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Installer
{
    public class InstallProgress : Form
    {
        #region Variables
        /// <summary>
        /// Default registry key path for Add/Remove programs uninstall.
        /// </summary>
        public string defaultReg;
        public bool restartRequirement;

        /// <summary>
        /// XPath expressions, each selected from xmlRoot. The third '/'-separated segment of each
        /// becomes AppName, so "/apps/Foo" splits into "", "apps" and "Foo" and gives "Foo".
        /// </summary>
        private string[] appList;
        /// <summary>
        /// Root for application folders and for temporary msi/exe downloads. Names are concatenated
        /// onto it without a separator, so it needs its own trailing backslash.
        /// </summary>
        private string installPath;
        private XmlNode xmlRoot;

        /// <summary>
        /// Worker running install. It stays null until Load starts it and is set back to null after
        /// a cancel.
        /// </summary>
        private Thread installThread;
        /// <summary>
        /// Filled by readAppList in appList order and walked in that order by install.
        /// </summary>
        private List<AppGroup> installs = new List<AppGroup>();
        /// <summary>
        /// Set true when install starts and false when it ends. inProgressTimer_Tick polls it on
        /// the UI thread to decide when to close.
        /// </summary>
        private bool inInstall = false;

        private IContainer components = null;
        private Button cancel;
        private ProgressBar fileProgress;
        private ProgressBar totalProgress;
        private ProgressBar overallProgress;
        private Label label1;
        private Label curFile;
        private Label label2;
        private Label curCount;
        private System.Windows.Forms.Timer inProgressTimer;
        private Label label3;
        #endregion

        #region Structures
        /// <summary>
        /// One application to install. It is a struct, so foreach in install works on copies and
        /// readAppList fills a local before adding it.
        /// </summary>
        private struct AppGroup
        {
            public string TargetDirectory;
            public string AppName;
            public string DisplayName;
            public string RegistryKeyPath;
            /// <summary>
            /// True when the node has "include" children. The node's "file" children are then
            /// ignored, and install creates no target folder and no uninstall registry entry for
            /// the group.
            /// </summary>
            public bool UsesIncludeList;
            /// <summary>
            /// Sum of the items' "size" attributes, counting 0 where the attribute is absent.
            /// </summary>
            public long TotalSize;
            /// <summary>
            /// Text of the node's "serial" child, or empty if there is none. It is written as the
            /// UninstallString registry value.
            /// </summary>
            public string UninstallString;
            public List<InstallItem> Items;
        }

        /// <summary>
        /// Installation Type
        /// copy:       Copies and registers for Add/Remove programs
        /// msi:        Runs the msi installation file
        /// exe:        Runs the exe installation file
        /// service:    Registers an executable as a Windows service
        /// startup:    Creates Start-up shortcut to executable
        /// desktop:    Creates Desktop shortcut to executable
        /// certificate Installs certificate in certificate store
        /// run:        Runs executable
        /// </summary>
        public enum InstallType { copy, msi, exe, service, startup, desktop, certificate, run};
        /// <summary>
        /// One file or installer belonging to an AppGroup, already filtered for the current
        /// platform.
        /// </summary>
        private struct InstallItem
        {
            public string SourceUrl;
            public string Description;
            /// <summary>
            /// Compared as an exact string with GetFileHash output, which is uppercase hex without
            /// dashes. A lowercase value never matches.
            /// </summary>
            public string ExpectedHash;
            public string Comment;
            public string SubFolder;
            public long Size;
            /// <summary>
            /// Text after the first ';' of the "type" or "include" attribute, passed on the command
            /// line for exe and run items.
            /// </summary>
            public string Arguments;
            public InstallType Kind;
            public string CertStore;
            /// <summary>
            /// Null when the "password" attribute is absent. InstallCertificate then loads the file
            /// without a password or key flags.
            /// </summary>
            public string CertPassword;
        }
        #endregion

        #region Delegates
        /// <summary>
        /// The three delegates wrap setPb, movePb and updateLabel so the worker thread can run them
        /// on the UI thread through Control.Invoke.
        /// </summary>
        private delegate void ProgressBarResetter(ProgressBar progressBar, int maxValue);
        private delegate void ProgressBarAdvancer(ProgressBar progressBar, int v);
        private delegate void LabelTextSetter(Label label, string text);
        #endregion

        #region Load Functions
        public InstallProgress(string installPath, string defaultReg, XmlNode xmlRoot, string[] appList)
        {     
            this.installPath = installPath;
            this.defaultReg = defaultReg;
            this.xmlRoot = xmlRoot;
            this.appList = appList;

            InitializeComponent();
        }

        /// <summary>
        /// With no worker running, the form simply closes as Cancel. Otherwise the worker is
        /// suspended while the question is shown, so no further step runs until the user answers.
        /// </summary>
        private void cancel_Click(object sender, EventArgs e)
        {
            if (null != this.installThread)
            {
                this.installThread.Suspend();

                if (MessageBox.Show("Are you sure you want to cancel the installation?", "Install", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    this.installThread.Resume();
                    return;
                }

                // Resume comes before Abort because the runtime throws when aborting a suspended
                // thread.
                this.installThread.Resume();
                this.installThread.Abort();
                this.installThread = null;
            }

            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion
        
        #region Install Functions
        /// <summary>
        /// If the XML cannot be read, the form closes with Abort before any thread starts.
        /// </summary>
        private void InstallProgress_Load(object sender, EventArgs e)
        {
            if (readAppList())
            {
                overallProgress.Value = 0;
                overallProgress.Minimum = 0;
                overallProgress.Maximum = installs.Count;
                curCount.Text = "Installing " + installs.Count.ToString() + " Applications...";

                // totalProgress counts items over all groups. For example, two groups with 3 and 2
                // items give a maximum of 5. overallProgress counts groups.
                int size = 0;

                for (int i = 0; i < installs.Count; i++)
                {
                    size += installs[i].Items.Count;
                }
                totalProgress.Value = 0;
                totalProgress.Minimum = 0;
                totalProgress.Maximum = size;

                // The timer starts after the worker so its ticks can watch inInstall.
                installThread = new Thread(install);
                installThread.Start();
                inProgressTimer.Start();
            }
            else
            {
                this.DialogResult = DialogResult.Abort;
                this.Close();
            }
        }

        /// <summary>
        /// Blocks the calling worker thread. The download runs asynchronously while IsBusy is
        /// polled every 100 ms, and progress events set the curFile label through Invoke.
        /// Exceptions are swallowed, so a failed download just leaves a missing or partial file,
        /// which the caller notices through the hash check or a failed move.
        /// </summary>
        private void downloadFile(string url, string dstFilename)
        {
            WebClient wb = new WebClient();

            try
            {
                string source = Path.GetFileName(url);
                wb.DownloadProgressChanged += (s, e) =>
                {
                    try
                    {
                        curFile.Invoke(new LabelTextSetter(updateLabel), curFile, source + " : " + e.ProgressPercentage.ToString() + "% Complete");
                    }
                    catch { }
                };
                wb.DownloadFileAsync(new Uri(url), dstFilename);
                while (wb.IsBusy)
                {
                    Thread.Sleep(100);
                }
            }
            catch { }
            finally
            {
                wb.Dispose();
            }
        }

        /// <summary>
        /// Builds installs from appList and returns false on any exception. Examples are a missing
        /// node, an include without a "hash" attribute or a non-numeric "size". Groups added before
        /// the failure stay in the list.
        /// </summary>
        private bool readAppList()
        {
            try
            {
                for (int i = 0; i < appList.Length; i++)
                {
                    XmlNode node = xmlRoot.SelectSingleNode(appList[i]);

                    AppGroup currentApp = new AppGroup();
                    currentApp.AppName = appList[i].Split('/')[2];
                    currentApp.DisplayName = node.Attributes["key"] == null ? currentApp.AppName : node.Attributes["key"].Value;
                    currentApp.RegistryKeyPath = node.Attributes["uninstall"] == null ? defaultReg + currentApp.AppName : node.Attributes["uninstall"].Value;
                    // On a 32-bit OS the redirected branch is removed, so "SOFTWARE\Wow6432Node\X"
                    // becomes "SOFTWARE\X".
                    if (!Environment.Is64BitOperatingSystem)
                        currentApp.RegistryKeyPath = Regex.Replace(currentApp.RegistryKeyPath, @"\\Wow6432Node", "", RegexOptions.IgnoreCase);
                    currentApp.UninstallString = node.SelectSingleNode("serial") == null ? "" : node.SelectSingleNode("serial").InnerText;

                    // With installPath "C:\Apps\" and destination_folder "Foo\", this gives
                    // "C:\Apps\Foo\\", which the next line collapses to "C:\Apps\Foo\".
                    currentApp.TargetDirectory = installPath + (node.Attributes["destination_folder"] == null ? currentApp.AppName : node.Attributes["destination_folder"].Value) + "\\";
                    currentApp.TargetDirectory = currentApp.TargetDirectory.Replace(@"\\", @"\");

                    currentApp.Items = new List<InstallItem>();
                    currentApp.TotalSize = 0;
                    // An include list takes precedence, and the file branch below runs only when
                    // there are no "include" children.
                    if (node.SelectNodes("include") != null && node.SelectNodes("include").Count > 0)
                    {
                        currentApp.UsesIncludeList = true;
                        foreach (XmlNode include in node.SelectNodes("include"))
                        {
                            InstallItem item = new InstallItem();
                            item.SourceUrl = "";
                            
                            // "x64" keeps the entry only on a 64-bit OS, and "x86" or "32bit" only
                            // on a 32-bit OS. Any other value, or no attribute, keeps it
                            // everywhere. A SourceUrl left empty means the entry is skipped.
                            if (include.Attributes["platforms"] != null)
                            {
                                switch (include.Attributes["platforms"].Value)
                                {
                                    case "x64":
                                        if (Environment.Is64BitOperatingSystem)
                                            item.SourceUrl = include.InnerText;
                                        break;
                                        
                                    case "x86":
                                    case "32bit":
                                        if (!Environment.Is64BitOperatingSystem)
                                            item.SourceUrl = include.InnerText;
                                        break;

                                    default:
                                        item.SourceUrl = include.InnerText;
                                        break;
                                }
                            }
                            else
                            {
                                item.SourceUrl = include.InnerText;
                            }

                            if (item.SourceUrl != "")
                            {
                                // Include entries must carry a "hash" attribute. Without one, the
                                // lookup throws and readAppList fails as a whole.
                                item.ExpectedHash = include.Attributes["hash"].Value;
                                item.Arguments = "";
                                if (include.Attributes["destination_subfolder"] != null)
                                {
                                    item.SubFolder = include.Attributes["destination_subfolder"].Value;
                                }

                                // "msi" selects msi. Any other type becomes exe with optional
                                // arguments, so "exe;/S" gives Arguments "/S". Without a type, a
                                // ".msi" extension decides, compared case-sensitively.
                                if (include.Attributes["type"] != null)
                                {
                                    if (include.Attributes["type"].Value == "msi")
                                        item.Kind = InstallType.msi;
                                    else
                                    {
                                        item.Kind = InstallType.exe;
                                        string[] stropts = include.Attributes["type"].Value.Split(';');
                                        if (stropts.Length > 1)
                                            item.Arguments = stropts[1];
                                    }
                                }
                                else if (Path.GetExtension(item.SourceUrl) == ".msi")
                                    item.Kind = InstallType.msi;
                                else
                                    item.Kind = InstallType.exe;

                                // Missing "size" counts as 0. Convert.ToInt64 throws on
                                // non-numeric text, which fails readAppList.
                                item.Size = include.Attributes["size"] == null ? 0 : Convert.ToInt64(include.Attributes["size"].Value);
                                currentApp.TotalSize += item.Size;
                                currentApp.Items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        currentApp.UsesIncludeList = false;
                        foreach (XmlNode file in node.SelectNodes("file"))
                        {
                            InstallItem item = new InstallItem();
                            item.SourceUrl = "";
                            // Certificate attributes are read for every file entry but used only
                            // by certificate items.
                            item.CertStore = file.Attributes["store"] == null ? null : file.Attributes["store"].Value;
                            item.CertPassword = file.Attributes["password"] == null ? null : file.Attributes["password"].Value;
                            
                            if (file.Attributes["platforms"] != null)
                            {
                                switch (file.Attributes["platforms"].Value)
                                {
                                    case "x64":
                                        if (Environment.Is64BitOperatingSystem)
                                            item.SourceUrl = file.InnerText;
                                        break;

                                    case "x86":
                                    case "32bit":
                                        if (!Environment.Is64BitOperatingSystem)
                                            item.SourceUrl = file.InnerText;
                                        break;

                                    default:
                                        item.SourceUrl = file.InnerText;
                                        break;
                                }
                            }
                            else
                            {
                                item.SourceUrl = file.InnerText;
                            }

                            if (item.SourceUrl != "")
                            {
                                // Hash is optional for file entries. An empty hash makes install
                                // download the file every time.
                                item.ExpectedHash = file.Attributes["hash"] == null ? "" : file.Attributes["hash"].Value;

                                // Maps the "include" attribute to the kind. Anything starting with
                                // "run" is a run item, so "run;/quiet" gives Arguments "/quiet",
                                // and unknown values fall back to copy.
                                if (file.Attributes["include"] != null)
                                {
                                    if (file.Attributes["include"].Value == "service")
                                        item.Kind = InstallType.service;
                                    else if (file.Attributes["include"].Value == "startup")
                                        item.Kind = InstallType.startup;
                                    else if (file.Attributes["include"].Value == "desktop")
                                        item.Kind = InstallType.desktop;
                                    else if (file.Attributes["include"].Value == "certificate")
                                        item.Kind = InstallType.certificate;
                                    else if (file.Attributes["include"].Value.StartsWith("run"))
                                    {
                                        item.Kind = InstallType.run;
                                        string[] stropts = file.Attributes["include"].Value.Split(';');
                                        if (stropts.Length > 1)
                                            item.Arguments = stropts[1];
                                        else
                                            item.Arguments = "";
                                    }
                                    else
                                        item.Kind = InstallType.copy;
                                }
                                else
                                    item.Kind = InstallType.copy;                                    

                                if (file.Attributes["destination_subfolder"] != null)
                                {
                                    item.SubFolder = file.Attributes["destination_subfolder"].Value;
                                }

                                item.Size = file.Attributes["size"] == null ? 0 : Convert.ToInt64(file.Attributes["size"].Value);
                                currentApp.TotalSize += item.Size;
                                currentApp.Items.Add(item);
                            }
                        }
                    }

                    installs.Add(currentApp);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Installation Functions
        /// <summary>
        /// Worker body. The outer while retries a whole group after an exception when the user
        /// picks Retry. installCount records how many items of the current attempt advanced
        /// totalProgress so that advance can be rolled back. For example, if 3 of 5 items finish
        /// and then an exception leads to Retry, totalProgress moves back by 3 and the group starts
        /// over.
        /// </summary>
        private void install()
        {
            int installCount = 0;
            inInstall = true;
            if (!Directory.Exists(installPath))
                Directory.CreateDirectory(installPath);

            int appCount = 0;

            foreach (AppGroup ins in installs)
            {
                while (true)
                {
                    string sourceFile = "";
                    try
                    {
                        installCount = 0;

                        // Only file-list groups get their folder created and an Add/Remove entry
                        // (DisplayName, InstallLocation, UninstallString) written under
                        // HKEY_LOCAL_MACHINE. Include-list groups leave that to their own
                        // installers.
                        if (!ins.UsesIncludeList)
                        {
                            if (!Directory.Exists(ins.TargetDirectory))
                                Directory.CreateDirectory(ins.TargetDirectory);

                            RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(ins.RegistryKeyPath, true);
                            if (null == uninstall)
                                uninstall = Registry.LocalMachine.CreateSubKey(ins.RegistryKeyPath);
                            uninstall.SetValue("DisplayName", ins.DisplayName);
                            uninstall.SetValue("InstallLocation", ins.TargetDirectory);
                            uninstall.SetValue("UninstallString", ins.UninstallString);
                            uninstall.Close();
                        }

                        // fileProgress is rescaled for each group and advanced as each item
                        // begins, not when it ends.
                        fileProgress.Invoke(new ProgressBarResetter(setPb), fileProgress, ins.Items.Count);

                        foreach (InstallItem node in ins.Items)
                        {
                            fileProgress.Invoke(new ProgressBarAdvancer(movePb), fileProgress, 1);

                            DialogResult ret = DialogResult.None;
                            // Each pass handles the item once. continue retries the download after
                            // a hash mismatch, and break leaves with ret holding None, Ignore or
                            // Abort.
                            while (true)
                            {
                                ret = DialogResult.None;
                                if ((node.Kind == InstallType.copy) || (node.Kind == InstallType.service) || (node.Kind == InstallType.startup) || (node.Kind == InstallType.desktop) || (node.Kind == InstallType.certificate) || (node.Kind == InstallType.run))
                                {
                                    sourceFile = node.SourceUrl;
                                    string hash = node.ExpectedHash;
                                    string fileSubFolder = "";
                                    if ((node.SubFolder != null) && (node.SubFolder != ""))
                                    {
                                        fileSubFolder = node.SubFolder + "\\";
                                        fileSubFolder = fileSubFolder.Replace(@"\\", @"\");
                                        if (!Directory.Exists(ins.TargetDirectory + fileSubFolder))
                                            Directory.CreateDirectory(ins.TargetDirectory + fileSubFolder);
                                    }

                                    string filename = Path.GetFileName(sourceFile);
                                    string dstFilename = ins.TargetDirectory + fileSubFolder + filename;
                                    // The download goes to a "_new" file and the previous copy
                                    // moves to "_old". Leftovers from an earlier run are deleted
                                    // first so neither File.Move meets an existing target.
                                    string dstFileNew = dstFilename + "_new";
                                    string dstFileOld = dstFilename + "_old";

                                    curFile.Invoke(new LabelTextSetter(updateLabel), curFile, filename);

                                    if (File.Exists(dstFileNew))
                                        File.Delete(dstFileNew);

                                    if (File.Exists(dstFileOld))
                                        File.Delete(dstFileOld);

                                    // Downloads when no hash is given or the current file's hash
                                    // differs. If the file on disk already matches, the download
                                    // is skipped, but the kind-specific step below still runs.
                                    if (((hash != "") && hash != GetFileHash(dstFilename)) || (hash == ""))
                                    {
                                        downloadFile(sourceFile, dstFileNew);
                                        if ((GetFileHash(dstFileNew) != hash) && (hash != ""))
                                        {
                                            ret = MessageBox.Show(ins.DisplayName + " failed to copy file:\n\n\"" + sourceFile +
                                                            "\".\n\nRetry failed copy, Ignore failed copy, or Abort installation.",
                                                            "Install", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);

                                            if (ret == DialogResult.Retry) continue;
                                            break;
                                        }

                                        // The existing file is renamed to "_old" before the new
                                        // one takes its name. The "_old" copy stays until this
                                        // item is processed again. If no "_new" file exists, the
                                        // move throws and the group-level handler asks
                                        // Abort/Retry/Ignore.
                                        if (File.Exists(dstFilename))
                                            File.Move(dstFilename, dstFileOld);

                                        File.Move(dstFileNew, dstFilename);
                                    }

                                    if (node.Kind == InstallType.service)
                                    {
                                        InstallService(node, dstFilename);
                                    }
                                    else if (node.Kind == InstallType.certificate)
                                    {
                                        InstallCertificate(node, dstFilename);
                                    }
                                    else if ((node.Kind == InstallType.desktop) || (node.Kind == InstallType.startup))
                                    {
                                        InstallShortcut(node, dstFilename);
                                    }
                                    else if (node.Kind == InstallType.run)
                                    {
                                        runExe(dstFilename, node.Arguments);
                                    }
                                }
                                else if (node.Kind == InstallType.msi)
                                {
                                    // Skipped when CheckRegistry finds RegistryKeyPath. The
                                    // installer is downloaded into installPath itself, run with
                                    // msiexec "/i ... /qr", waited on, then deleted.
                                    if (!CheckRegistry(ins.RegistryKeyPath))
                                    {
                                        sourceFile = node.SourceUrl;
                                        string filename = Path.GetFileName(sourceFile);
                                        string dstFilename = installPath + filename;

                                        if (File.Exists(dstFilename))
                                        {
                                            try { File.Delete(dstFilename); }
                                            catch { }
                                        }
                                        curFile.Invoke(new LabelTextSetter(updateLabel), curFile, filename);

                                        downloadFile(sourceFile, dstFilename);
                                        // Exact comparison. A missing download hashes to "" and
                                        // takes the Abort/Retry/Ignore path.
                                        if (GetFileHash(dstFilename) != node.ExpectedHash)
                                        {
                                            ret = MessageBox.Show(ins.DisplayName + " failed to copy file:\n\n\"" + filename +
                                                                "\".\n\nRetry failed copy, Ignore failed copy, or Abort installation.",
                                                                "Install", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);

                                            if (ret == DialogResult.Retry) continue;
                                            break;
                                        }

                                        Process pr = new Process();
                                        pr.StartInfo.FileName = "msiexec.exe";
                                        pr.StartInfo.Arguments = "/i \"" + dstFilename + "\" /qr";
                                        pr.Start();
                                        pr.WaitForExit();
                                        pr.Dispose();

                                        try { File.Delete(dstFilename); }
                                        catch { }
                                    }
                                }
                                else if ((node.Kind == InstallType.exe) && (!CheckRegistry(ins.RegistryKeyPath)))
                                {
                                    sourceFile = node.SourceUrl;
                                    string filename = Path.GetFileName(sourceFile);
                                    string dstFilename = installPath + filename;

                                    if (File.Exists(dstFilename))
                                    {
                                        try { File.Delete(dstFilename); }
                                        catch { }
                                    }
                                    curFile.Invoke(new LabelTextSetter(updateLabel), curFile, filename);

                                    downloadFile(sourceFile, dstFilename);
                                    if (GetFileHash(dstFilename) != node.ExpectedHash)
                                    {
                                        ret = MessageBox.Show(ins.DisplayName + " failed to copy file:\n\n\"" + filename +
                                                            "\".\n\nRetry failed copy, Ignore failed copy, or Abort installation.",
                                                            "Install", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);

                                        if (ret == DialogResult.Retry) continue;
                                        break;
                                    }

                                    Process pr = new Process();
                                    pr.StartInfo.FileName = dstFilename;
                                    pr.StartInfo.Arguments = node.Arguments;
                                    pr.StartInfo.Verb = "runas";
                                    pr.Start();
                                    pr.WaitForExit();
                                    pr.Dispose();

                                    try { File.Delete(dstFilename); }
                                    catch { }
                                }
                                break;
                            }

                            // Ignore skips the item without counting it or advancing
                            // totalProgress. Abort records the result and leaves the item loop,
                            // and the group loop checks it below.
                            if (ret == DialogResult.Ignore) continue;
                            if (ret == DialogResult.Abort)
                            {
                                this.DialogResult = DialogResult.Abort;
                                break;
                            }

                            installCount++;
                            totalProgress.Invoke(new ProgressBarAdvancer(movePb), totalProgress, 1);
                            curFile.Invoke(new LabelTextSetter(updateLabel), curFile, "");
                        }
                        appCount++;
                        curCount.Invoke(new LabelTextSetter(updateLabel), curCount, "Installed " + appCount.ToString() + " of " + installs.Count.ToString() + " Applications...");
                        overallProgress.Invoke(new ProgressBarAdvancer(movePb), overallProgress, 1);
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception exc)
                    {
                        // An exception with this exact message aborts the installation without
                        // asking.
                        if (exc.Message == "XML has changed")
                        {
                            this.DialogResult = DialogResult.Abort;
                            break;
                        }

                        DialogResult ret = MessageBox.Show(ins.DisplayName + " failed to copy file:\n\n\"" + exc.Message + " failed to copy file:\n\n\"" + sourceFile,
                                                        "Install", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);

                        // Ignore skips the rest of this group and Abort stops everything. Retry
                        // falls through to roll back this attempt's totalProgress and run the
                        // group again.
                        if (ret == DialogResult.Ignore) 
                            break;

                        if (ret == DialogResult.Abort)
                        {
                            this.DialogResult = DialogResult.Abort;
                            break;
                        }

                        totalProgress.Invoke(new ProgressBarAdvancer(movePb), totalProgress, -installCount);
                    }
                }

                if (this.DialogResult == DialogResult.Abort)
                    break;
            }

            // Shown for every run that was not aborted, including runs where items were ignored.
            if (this.DialogResult != DialogResult.Abort)
            {
                MessageBox.Show("All application successfully installed");
                this.DialogResult = DialogResult.OK;
            }

            // Clearing the flag lets inProgressTimer_Tick close the form on its next tick.
            inInstall = false;
        }

        /// <summary>
        /// Creates an auto-start service through sc.exe, named after the file's version description
        /// or else its file name, with quotes stripped. For "C:\Apps\Foo\svc.exe" described as "Foo
        /// Service", the arguments are create "Foo Service" start= auto binpath=
        /// "\"C:\Apps\Foo\svc.exe\"" depend= BFE. The exit code is not read, and exceptions are
        /// swallowed.
        /// </summary>
        private void InstallService(InstallItem node, string filePath)
        {
            try
            {
                string serviceDesc = FileVersionInfo.GetVersionInfo(filePath).FileDescription;
                if (string.IsNullOrEmpty(serviceDesc))
                    serviceDesc = Path.GetFileName(filePath);
                serviceDesc = serviceDesc.Replace("\"", "");

                Process pr = new Process();
                pr.StartInfo.FileName = "sc.exe";
                pr.StartInfo.Arguments = "create \"" + serviceDesc + "\" start= auto binpath= \"\\\"" + filePath.Replace("\"", "") + "\\\"\" depend= BFE";
                pr.Start();
                pr.WaitForExit();
                pr.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Creates a shell object from a class ID, cast to WshShell. Startup items go to the
        /// current user's Startup folder and desktop items to the common desktop, named after the
        /// file without its extension plus ".lnk". Any existing shortcut is deleted first, and
        /// WindowStyle is set only for startup links. Exceptions are swallowed.
        /// </summary>
        private void InstallShortcut(InstallItem node, string filePath)
        {
            try
            {
                IWshRuntimeLibrary.WshShell shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F935DC22-1CF0-11D0-ADB9-00C04FD58A0B")));

                string shortcutPath;
                if (node.Kind == InstallType.startup)
                    shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\" + Path.GetFileNameWithoutExtension(filePath) + ".lnk";
                else
                    shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) + "\\" + Path.GetFileNameWithoutExtension(filePath) + ".lnk";

                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);

                IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                link.WorkingDirectory = Path.GetDirectoryName(filePath);
                link.Description = Path.GetFileName(filePath);
                link.TargetPath = filePath;
                if (node.Kind == InstallType.startup)
                    link.WindowStyle = 1;

                link.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// A password means the file is loaded with MachineKeySet | PersistKeySet so its private
        /// key is kept in the machine key store. "Local" selects the Root store, "CA" or
        /// "destination_subfolder" selects CertificateAuthority, and anything else selects My. The
        /// same store name is filled first for CurrentUser, then for LocalMachine. A copy with the
        /// same thumbprint is removed before Add. Any exception is swallowed and ends the method,
        /// so a failure in the CurrentUser step also skips LocalMachine.
        /// </summary>
        private void InstallCertificate(InstallItem node, string filePath)
        {
            try
            {
                X509Certificate2 certificate;

                if (node.CertPassword == null)
                {
                    certificate = new X509Certificate2(filePath);
                }
                else
                {
                    certificate = new X509Certificate2(filePath, node.CertPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                }

                X509Store store;
                
                if (node.CertStore == "Local")
                    store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                else if ((node.CertStore == "CA") || (node.CertStore == "destination_subfolder"))
                    store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                else
                    store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
                    store.Remove(certificate);
                store.Add(certificate);
                store.Close();

                if (node.CertStore == "Local")
                    store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                else if ((node.CertStore == "CA") || (node.CertStore == "destination_subfolder"))
                    store = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                else
                    store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
                    store.Remove(certificate);
                store.Add(certificate);
                store.Close();
            }
            catch { }
        }

        /// <summary>
        /// Starts the file elevated from its own folder and blocks the worker until it exits. Start
        /// failures, such as a refused elevation prompt, are swallowed.
        /// </summary>
        private void runExe(string filePath, string arguments)
        {
            try
            {
                Process pr = new Process();
                pr.StartInfo.WorkingDirectory = Path.GetDirectoryName(filePath);
                pr.StartInfo.FileName = filePath;
                pr.StartInfo.Arguments = arguments;
                pr.StartInfo.Verb = "runas";
                pr.Start();
                pr.WaitForExit();
                pr.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Returns "" for a missing file, so it never equals a non-empty expected hash. Otherwise
        /// it returns the SHA-1 of the whole file, read into memory at once, as 40 uppercase hex
        /// digits without dashes.
        /// </summary>
        public string GetFileHash(string filename)
        {
            if (!File.Exists(filename))
                return "";

            SHA1Managed sha1 = new SHA1Managed();
            byte[] bytes = File.ReadAllBytes(filename);
            return BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", "");
        }
        #endregion


        /// <summary>
        /// Runs on the UI thread every 500 ms. Once the worker has cleared inInstall, the form
        /// closes with OK unless an Abort was recorded.
        /// </summary>
        private void inProgressTimer_Tick(object sender, EventArgs e)
        {
            if(!inInstall)
            {
                if (DialogResult != DialogResult.Abort)
                    DialogResult = DialogResult.OK;
                Close();
            }
        }
        #region Misc Functions
        /// <summary>
        /// v is negative when install rolls back a retried group. ProgressBar throws if the result
        /// falls outside Minimum..Maximum.
        /// </summary>
        private void movePb(ProgressBar progressBar, int v)
        {
            progressBar.Value += v;
        }

        private void updateLabel(Label label, string text)
        {
            label.Text = text;
        }

        /// <summary>
        /// Invoked once per group with that group's item count.
        /// </summary>
        private void setPb(ProgressBar progressBar, int maxValue)
        {
            progressBar.Value = 0;
            progressBar.Maximum = maxValue;
            progressBar.Minimum = 0;
        }

        /// <summary>
        /// Returns true if the key path exists under HKEY_LOCAL_MACHINE, then HKEY_CURRENT_USER,
        /// then HKEY_CLASSES_ROOT, checked in that order. An empty path returns false without a
        /// lookup. install uses this to treat msi and exe groups as already installed.
        /// </summary>
        private bool CheckRegistry(string path)
        {
            if(path == "")
                return false;

            RegistryKey tmp = Registry.LocalMachine.OpenSubKey(path);

            if (tmp == null)
                tmp = Registry.CurrentUser.OpenSubKey(path);

            if (tmp == null)
                tmp = Registry.ClassesRoot.OpenSubKey(path);

            if (tmp == null)
                return false;

            tmp.Close();

            return true;
        }

        /// <summary>
        /// Disposes the designer container, which owns inProgressTimer, before the base form cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. It connects cancel to cancel_Click, the form's Load to
        /// InstallProgress_Load and the 500 ms timer to inProgressTimer_Tick. The form has no
        /// control box, so closing goes through cancel or the timer.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cancel = new System.Windows.Forms.Button();
            this.fileProgress = new System.Windows.Forms.ProgressBar();
            this.totalProgress = new System.Windows.Forms.ProgressBar();
            this.overallProgress = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.curFile = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.curCount = new System.Windows.Forms.Label();
            this.inProgressTimer = new System.Windows.Forms.Timer(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cancel
            // 
            this.cancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.cancel.Location = new System.Drawing.Point(313, 159);
            this.cancel.Margin = new System.Windows.Forms.Padding(4);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(100, 28);
            this.cancel.TabIndex = 0;
            this.cancel.Text = "";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // fileProgress
            // 
            this.fileProgress.Location = new System.Drawing.Point(8, 53);
            this.fileProgress.Margin = new System.Windows.Forms.Padding(4);
            this.fileProgress.Name = "fileProgress";
            this.fileProgress.Size = new System.Drawing.Size(705, 17);
            this.fileProgress.TabIndex = 1;
            // 
            // totalProgress
            // 
            this.totalProgress.Location = new System.Drawing.Point(8, 74);
            this.totalProgress.Margin = new System.Windows.Forms.Padding(4);
            this.totalProgress.Name = "totalProgress";
            this.totalProgress.Size = new System.Drawing.Size(705, 17);
            this.totalProgress.TabIndex = 2;
            // 
            // overallProgress
            // 
            this.overallProgress.Location = new System.Drawing.Point(8, 128);
            this.overallProgress.Margin = new System.Windows.Forms.Padding(4);
            this.overallProgress.Name = "overallProgress";
            this.overallProgress.Size = new System.Drawing.Size(705, 17);
            this.overallProgress.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 33);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 16);
            this.label1.TabIndex = 4;
            this.label1.Text = "";
            // 
            // curFile
            // 
            this.curFile.AutoSize = true;
            this.curFile.Location = new System.Drawing.Point(99, 33);
            this.curFile.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.curFile.Name = "curFile";
            this.curFile.Size = new System.Drawing.Size(87, 16);
            this.curFile.TabIndex = 5;
            this.curFile.Text = "";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 108);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "";
            // 
            // curCount
            // 
            this.curCount.AutoSize = true;
            this.curCount.Location = new System.Drawing.Point(82, 108);
            this.curCount.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.curCount.Name = "curCount";
            this.curCount.Size = new System.Drawing.Size(16, 16);
            this.curCount.TabIndex = 7;
            this.curCount.Text = "";
            // 
            // inProgressTimer
            // 
            this.inProgressTimer.Interval = 500;
            this.inProgressTimer.Tick += new System.EventHandler(this.inProgressTimer_Tick);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 9);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(269, 16);
            this.label3.TabIndex = 8;
            this.label3.Text = "";
            // 
            // InstallProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(727, 226);
            this.ControlBox = false;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.curCount);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.curFile);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.overallProgress);
            this.Controls.Add(this.totalProgress);
            this.Controls.Add(this.fileProgress);
            this.Controls.Add(this.cancel);
            this.Cursor = System.Windows.Forms.Cursors.AppStarting;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "InstallProgress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "";
            this.Load += new System.EventHandler(this.InstallProgress_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
