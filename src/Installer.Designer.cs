namespace Installer
{
    partial class Installer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btn_Hidden = new System.Windows.Forms.Button();
            this.btn_Install = new System.Windows.Forms.Button();
            this.appTable = new System.Windows.Forms.DataGridView();
            this.col_Check = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.col_Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_File = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_Path = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btn_Close = new System.Windows.Forms.Button();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.chk_Agreement = new System.Windows.Forms.CheckBox();
            this.lbl_InstallPath = new System.Windows.Forms.Label();
            this.txt_InstallPath = new System.Windows.Forms.TextBox();
            this.lbl_agree = new System.Windows.Forms.LinkLabel();
            this.retryTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.appTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_Hidden
            // 
            this.btn_Hidden.Location = new System.Drawing.Point(192, 395);
            this.btn_Hidden.Name = "btn_Hidden";
            this.btn_Hidden.Size = new System.Drawing.Size(100, 23);
            this.btn_Hidden.TabIndex = 5;
            this.btn_Hidden.Text = "이전";
            this.btn_Hidden.UseVisualStyleBackColor = true;
            this.btn_Hidden.Visible = false;
            // 
            // btn_Install
            // 
            this.btn_Install.Enabled = false;
            this.btn_Install.Location = new System.Drawing.Point(442, 395);
            this.btn_Install.Name = "btn_Install";
            this.btn_Install.Size = new System.Drawing.Size(76, 23);
            this.btn_Install.TabIndex = 4;
            this.btn_Install.Text = "설치";
            this.btn_Install.UseVisualStyleBackColor = true;
            this.btn_Install.Click += new System.EventHandler(this.btn_Install_Click);
            // 
            // appTable
            // 
            this.appTable.AllowUserToAddRows = false;
            this.appTable.AllowUserToDeleteRows = false;
            this.appTable.AllowUserToResizeColumns = false;
            this.appTable.AllowUserToResizeRows = false;
            this.appTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.appTable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_Check,
            this.col_Name,
            this.col_File,
            this.col_Path});
            this.appTable.Location = new System.Drawing.Point(163, 39);
            this.appTable.Margin = new System.Windows.Forms.Padding(2);
            this.appTable.MultiSelect = false;
            this.appTable.Name = "appTable";
            this.appTable.RowHeadersVisible = false;
            this.appTable.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.appTable.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.appTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.appTable.Size = new System.Drawing.Size(356, 323);
            this.appTable.TabIndex = 9;
            // 
            // col_Check
            // 
            this.col_Check.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.col_Check.HeaderText = "설치";
            this.col_Check.Name = "col_Check";
            this.col_Check.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.col_Check.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.col_Check.Width = 60;
            // 
            // col_Name
            // 
            this.col_Name.HeaderText = "프로그램";
            this.col_Name.Name = "col_Name";
            this.col_Name.ReadOnly = true;
            this.col_Name.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.col_Name.Width = 200;
            // 
            // col_File
            // 
            this.col_File.HeaderText = "파일";
            this.col_File.Name = "col_File";
            this.col_File.ReadOnly = true;
            this.col_File.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.col_File.Width = 70;
            // 
            // col_Path
            // 
            this.col_Path.HeaderText = "경로";
            this.col_Path.Name = "col_Path";
            this.col_Path.Visible = false;
            // 
            // btn_Close
            // 
            this.btn_Close.Location = new System.Drawing.Point(360, 395);
            this.btn_Close.Name = "btn_Close";
            this.btn_Close.Size = new System.Drawing.Size(76, 23);
            this.btn_Close.TabIndex = 10;
            this.btn_Close.Text = "닫기";
            this.btn_Close.UseVisualStyleBackColor = true;
            this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox.Image = global::Installer.Properties.Resources.Install;
            this.pictureBox.Location = new System.Drawing.Point(0, 0);
            this.pictureBox.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(155, 425);
            this.pictureBox.TabIndex = 11;
            this.pictureBox.TabStop = false;
            // 
            // chk_Agreement
            // 
            this.chk_Agreement.AutoSize = true;
            this.chk_Agreement.Location = new System.Drawing.Point(164, 368);
            this.chk_Agreement.Margin = new System.Windows.Forms.Padding(2);
            this.chk_Agreement.Name = "chk_Agreement";
            this.chk_Agreement.Size = new System.Drawing.Size(15, 14);
            this.chk_Agreement.TabIndex = 12;
            this.chk_Agreement.UseVisualStyleBackColor = true;
            this.chk_Agreement.CheckedChanged += new System.EventHandler(this.chk_Agreement_CheckedChanged);
            // 
            // lbl_InstallPath
            // 
            this.lbl_InstallPath.AutoSize = true;
            this.lbl_InstallPath.Location = new System.Drawing.Point(161, 15);
            this.lbl_InstallPath.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_InstallPath.Name = "lbl_InstallPath";
            this.lbl_InstallPath.Size = new System.Drawing.Size(81, 13);
            this.lbl_InstallPath.TabIndex = 13;
            this.lbl_InstallPath.Text = "설치 경로 :";
            // 
            // txt_InstallPath
            // 
            this.txt_InstallPath.Enabled = false;
            this.txt_InstallPath.Location = new System.Drawing.Point(240, 13);
            this.txt_InstallPath.Margin = new System.Windows.Forms.Padding(2);
            this.txt_InstallPath.Name = "txt_InstallPath";
            this.txt_InstallPath.Size = new System.Drawing.Size(280, 20);
            this.txt_InstallPath.TabIndex = 14;
            // 
            // lbl_agree
            // 
            this.lbl_agree.AutoSize = true;
            this.lbl_agree.Location = new System.Drawing.Point(177, 367);
            this.lbl_agree.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbl_agree.Name = "lbl_agree";
            this.lbl_agree.Size = new System.Drawing.Size(250, 13);
            this.lbl_agree.TabIndex = 15;
            this.lbl_agree.TabStop = true;
            this.lbl_agree.Text = "사용권 계약에 동의합니다.";
            this.lbl_agree.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_agree_LinkClicked);
            // 
            // retryTimer
            // 
            this.retryTimer.Interval = 2500;
            this.retryTimer.Tick += new System.EventHandler(this.retryTimer_Tick);
            // 
            // Installer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(528, 425);
            this.Controls.Add(this.lbl_agree);
            this.Controls.Add(this.txt_InstallPath);
            this.Controls.Add(this.lbl_InstallPath);
            this.Controls.Add(this.chk_Agreement);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.btn_Close);
            this.Controls.Add(this.appTable);
            this.Controls.Add(this.btn_Hidden);
            this.Controls.Add(this.btn_Install);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Installer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Installer";
            this.Load += new System.EventHandler(this.Installer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.appTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btn_Hidden;
        private System.Windows.Forms.Button btn_Install;
        private System.Windows.Forms.DataGridView appTable;
        private System.Windows.Forms.Button btn_Close;
        public System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.CheckBox chk_Agreement;
        private System.Windows.Forms.Label lbl_InstallPath;
        private System.Windows.Forms.TextBox txt_InstallPath;
        private System.Windows.Forms.LinkLabel lbl_agree;
        private System.Windows.Forms.DataGridViewCheckBoxColumn col_Check;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_Name;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_File;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_Path;
        private System.Windows.Forms.Timer retryTimer;
    }
}
