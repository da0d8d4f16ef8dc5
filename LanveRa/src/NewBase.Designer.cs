namespace LanveRa
{
    partial class NewBase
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
            this.listBoxFiles = new System.Windows.Forms.ListBox();
            this.buttonAddFiles = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Typ = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.wd = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.wdLen = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.us = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.MenuNewBase = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.status1 = new System.Windows.Forms.StatusStrip();
            this.Status1Label = new System.Windows.Forms.ToolStripStatusLabel();
            this.ProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.m_NewBaseName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.but_Server = new System.Windows.Forms.Button();
            this.c_Server = new System.Windows.Forms.TextBox();
            this.listServers = new System.Windows.Forms.ListBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.MenuNewBase.SuspendLayout();
            this.status1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxFiles
            // 
            this.listBoxFiles.FormattingEnabled = true;
            this.listBoxFiles.Location = new System.Drawing.Point(12, 39);
            this.listBoxFiles.Name = "listBoxFiles";
            this.listBoxFiles.Size = new System.Drawing.Size(185, 186);
            this.listBoxFiles.TabIndex = 66;
            this.listBoxFiles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxFiles_MouseDown);
            // 
            // buttonAddFiles
            // 
            this.buttonAddFiles.Location = new System.Drawing.Point(80, 10);
            this.buttonAddFiles.Name = "buttonAddFiles";
            this.buttonAddFiles.Size = new System.Drawing.Size(75, 23);
            this.buttonAddFiles.TabIndex = 65;
            this.buttonAddFiles.Text = "Add Files";
            this.buttonAddFiles.UseVisualStyleBackColor = true;
            this.buttonAddFiles.Click += new System.EventHandler(this.buttonAddFiles_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.name,
            this.Typ,
            this.wd,
            this.wdLen,
            this.us});
            this.dataGridView1.Location = new System.Drawing.Point(212, 39);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(399, 460);
            this.dataGridView1.TabIndex = 67;
            // 
            // name
            // 
            this.name.HeaderText = "Name";
            this.name.Name = "name";
            this.name.Width = 60;
            // 
            // Typ
            // 
            this.Typ.HeaderText = "Type";
            this.Typ.Name = "Typ";
            this.Typ.Width = 56;
            // 
            // wd
            // 
            this.wd.HeaderText = "SegyWd";
            this.wd.Name = "wd";
            this.wd.Width = 73;
            // 
            // wdLen
            // 
            this.wdLen.HeaderText = "LenWd";
            this.wdLen.Name = "wdLen";
            this.wdLen.Width = 67;
            // 
            // us
            // 
            this.us.HeaderText = "Use";
            this.us.Name = "us";
            this.us.Width = 32;
            // set once the columns are in: Mono's grid fails to size columns added in AllCells mode
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(317, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 13);
            this.label1.TabIndex = 68;
            this.label1.Text = "BaseFields";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(289, 505);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 70;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
            this.buttonOK.Location = new System.Drawing.Point(402, 505);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 69;
            this.buttonOK.Text = "O.K.";
            this.buttonOK.UseVisualStyleBackColor = false;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // MenuNewBase
            // 
            this.MenuNewBase.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Delete});
            this.MenuNewBase.Name = "MenuNewBase";
            this.MenuNewBase.Size = new System.Drawing.Size(106, 26);
            // 
            // Delete
            // 
            this.Delete.Name = "Delete";
            this.Delete.Size = new System.Drawing.Size(105, 22);
            this.Delete.Text = "Delete";
            this.Delete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // status1
            // 
            this.status1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Status1Label,
            this.ProgressBar1});
            this.status1.Location = new System.Drawing.Point(0, 543);
            this.status1.Name = "status1";
            this.status1.Size = new System.Drawing.Size(671, 22);
            this.status1.TabIndex = 71;
            this.status1.Text = "statusStrip1";
            // 
            // Status1Label
            // 
            this.Status1Label.Name = "Status1Label";
            this.Status1Label.Size = new System.Drawing.Size(31, 17);
            this.Status1Label.Text = "none";
            // 
            // ProgressBar1
            // 
            this.ProgressBar1.Name = "ProgressBar1";
            this.ProgressBar1.Size = new System.Drawing.Size(300, 16);
            // 
            // m_NewBaseName
            // 
            this.m_NewBaseName.Location = new System.Drawing.Point(24, 502);
            this.m_NewBaseName.Name = "m_NewBaseName";
            this.m_NewBaseName.Size = new System.Drawing.Size(119, 20);
            this.m_NewBaseName.TabIndex = 72;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(34, 486);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 73;
            this.label2.Text = "New base Name";
            // 
            // but_Server
            // 
            this.but_Server.Location = new System.Drawing.Point(63, 244);
            this.but_Server.Name = "but_Server";
            this.but_Server.Size = new System.Drawing.Size(68, 24);
            this.but_Server.TabIndex = 74;
            this.but_Server.Text = "Server";
            this.but_Server.UseVisualStyleBackColor = true;
            this.but_Server.Click += new System.EventHandler(this.but_Server_Click);
            // 
            // c_Server
            // 
            this.c_Server.Location = new System.Drawing.Point(12, 463);
            this.c_Server.Name = "c_Server";
            this.c_Server.Size = new System.Drawing.Size(185, 20);
            this.c_Server.TabIndex = 75;
            // 
            // listServers
            // 
            this.listServers.FormattingEnabled = true;
            this.listServers.Location = new System.Drawing.Point(12, 274);
            this.listServers.Name = "listServers";
            this.listServers.Size = new System.Drawing.Size(185, 186);
            this.listServers.TabIndex = 76;
            this.listServers.SelectedIndexChanged += new System.EventHandler(this.listServers_SelectedIndexChanged);
            // 
            // NewBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(671, 565);
            this.Controls.Add(this.listServers);
            this.Controls.Add(this.c_Server);
            this.Controls.Add(this.but_Server);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_NewBaseName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.listBoxFiles);
            this.Controls.Add(this.buttonAddFiles);
            this.Controls.Add(this.status1);
            this.Name = "NewBase";
            this.Text = "NewBase";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.MenuNewBase.ResumeLayout(false);
            this.status1.ResumeLayout(false);
            this.status1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox listBoxFiles;
        private System.Windows.Forms.Button buttonAddFiles;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.DataGridViewTextBoxColumn name;
        private System.Windows.Forms.DataGridViewTextBoxColumn Typ;
        private System.Windows.Forms.DataGridViewTextBoxColumn wd;
        private System.Windows.Forms.DataGridViewTextBoxColumn wdLen;
        private System.Windows.Forms.DataGridViewCheckBoxColumn us;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ContextMenuStrip MenuNewBase;
        private System.Windows.Forms.ToolStripMenuItem Delete;
        private System.Windows.Forms.StatusStrip status1;
        private System.Windows.Forms.ToolStripStatusLabel Status1Label;
        private System.Windows.Forms.ToolStripProgressBar ProgressBar1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.TextBox m_NewBaseName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button but_Server;
        private System.Windows.Forms.TextBox c_Server;
        private System.Windows.Forms.ListBox listServers;
    }
}
