/*
 * Fills a grid with the programs listed under a root node of an XML file, lets the user untick
 * programs and agree to a licence, then passes the ticked node paths to an InstallProgress dialog
 * and offers an immediate restart. ReadData builds the grid and stores rootNode, which the install
 * click later hands on. dataConfig must be set before the form loads, since Installer_Load reads
 * it at once. When loading fails, retryTimer calls ReadData again until it succeeds.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

namespace Installer
{
    public partial class Installer : Form
    {
        public DataConfig dataConfig;
        /// <summary>
        /// Stays null until ReadData loads the document and finds the node named by
        /// dataConfig.xml_Root.
        /// </summary>
        XmlNode rootNode = null;

        public Installer()
        {
            InitializeComponent();
        }

        private void Installer_Load(object sender, EventArgs e)
        {
            this.Text += " v" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            txt_InstallPath.Text = dataConfig.installPath;

            // A failed read starts the timer, which repeats the read every 2500 ms.
            if (!ReadData())
            {
                retryTimer.Start();
            }
        }

        private void btn_Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btn_Install_Click(object sender, System.EventArgs e)
        {
            // The first pass counts ticked rows so the second can fill an array of exactly that
            // size.
            int checkedCount = 0;
            for (int i = 0; i < appTable.Rows.Count; i++)
            {
                if ((bool)appTable.Rows[i].Cells[col_Check.Index].Value)
                {
                    checkedCount++;
                }
            }
            // With nothing ticked the click does nothing.
            if (checkedCount > 0)
            {
                // For example, with rows 0 and 2 of three ticked, appPaths holds row 0's path,
                // then row 2's.
                string[] appPaths = new string[checkedCount];
                int row = 0;
                int index = 0;
                while (row < appTable.Rows.Count)
                {
                    if ((bool)appTable.Rows[row].Cells[col_Check.Index].Value)
                    {
                        // The hidden path column holds the node path such as "Root/AppA" built in
                        // ReadData.
                        appPaths[index++] = (string)appTable.Rows[row].Cells[col_Path.Index].Value;
                    }
                    row++;
                }
                InstallProgress installProgress = new InstallProgress(this.txt_InstallPath.Text, this.dataConfig.defaultReg, this.rootNode, appPaths);
                if (installProgress.ShowDialog() == DialogResult.OK)
                {
                    // This is reached only when the install dialog returns OK; the form closes
                    // whether or not the user restarts.
                    if (MessageBox.Show("안전한 설치를 위해 종료 후 다시 시작해주세요.\r\n지금 다시 시작하시겠습니까?", "안전한 설치를 위해", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // Asks Windows to restart at once, with zero seconds' delay.
                        Process.Start("shutdown", "-r -t 0");
                    }
                    Close();
                }
            }
        }

        private bool ReadData()
        {
            // Stopped first so a slow read or an open error box does not let the timer fire again
            // meanwhile.
            retryTimer.Stop();
            rootNode = null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(dataConfig.xml_AppInfoPath);
                rootNode = xmlDoc.SelectSingleNode(dataConfig.xml_Root);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "데이터 불러오기 오류", MessageBoxButtons.OK);
            }
            if (rootNode != null)
            {
                string[] childNames = new string[rootNode.ChildNodes.Count];
                // A root with no children counts as a failure, so the timer keeps retrying.
                if (childNames.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < childNames.Length; i++)
                {
                    // A comment or text under the root names no program.
                    if (this.rootNode.ChildNodes[i].NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    childNames[i] = this.rootNode.ChildNodes[i].Name;
                    // Finds the first child with this name, so same-named siblings all read the
                    // first one.
                    XmlNode appNode = this.rootNode.SelectSingleNode(childNames[i]);
                    // A missing or empty Name attribute falls back to the element name.
                    string name = appNode.Attributes["Name"] == null ? "" : appNode.Attributes["Name"].Value;
                    if (name == "")
                    {
                        name = childNames[i];
                    }
                    XmlNode fileExeNode = appNode.SelectSingleNode("FileExe");
                    // Programs without a FileExe child get no row.
                    if (fileExeNode != null)
                    {
                        this.appTable.Rows.Add();
                        // New rows start ticked, so everything installs unless the user unticks
                        // it.
                        this.appTable.Rows[this.appTable.Rows.Count - 1].Cells[col_Check.Index].Value = true;
                        this.appTable.Rows[this.appTable.Rows.Count - 1].Cells[col_Name.Index].Value = name;
                        this.appTable.Rows[this.appTable.Rows.Count - 1].Cells[col_File.Index].Value = fileExeNode.InnerText;
                        this.appTable.Rows[this.appTable.Rows.Count - 1].Cells[col_Path.Index].Value = dataConfig.xml_Root + "/" + childNames[i];
                    }
                }
                // Success ends the retries even if no row was added.
                return true;
            }
            return false;
        }

        private void chk_Agreement_CheckedChanged(object sender, System.EventArgs e)
        {
            // Keeps installing possible only while the agreement box is ticked.
            this.btn_Install.Enabled = this.chk_Agreement.Checked;
        }

        private void lbl_agree_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(dataConfig.agreementLink);
        }

        private void retryTimer_Tick(object sender, EventArgs e)
        {
            // ReadData has stopped the timer, so only a failure restarts it.
            if (!ReadData())
            {
                retryTimer.Start();
            }
        }
    }
}
