/*
 * Runs a Windows Forms tool that reads a SQL Server table's columns from the system catalog, then
 * builds and executes one CREATE PROCEDURE that branches on @Mode into insert, update, optional
 * soft delete, hard delete and select by key. btStart_Click stores the catalog query in the Sql
 * field and then calls Alter_Table, which reuses that query to add any ticked audit columns the
 * table lacks. Only after that are the columns read again, so any added columns appear in the
 * procedure. Form1_Load fills the usage text, disables generation when the connectivity check
 * fails, and loads the banner and saved connection string. Minimizing hides the window, and the
 * tray icon or its menu restores or closes it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Management; 
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.IO;

namespace AutoStoredProcCreator
{
    /// <summary>
    /// Main form holding the inputs, the audit-column options and the generated procedure text,
    /// along with all the generation logic.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set to true in Form1_Load only after the connectivity check passes and the banner and
        /// page-hit calls have run.
        /// </summary>
        public bool Verified;

        private System.Windows.Forms.Button btStart;
        private System.Windows.Forms.OpenFileDialog FD;
        private System.Windows.Forms.TextBox textBox1;
 

        private System.Windows.Forms.TextBox txtTableName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Connection string passed to every Data instance; it is prefilled from the "dbconn" app
        /// setting when that key exists.
        /// </summary>
        private System.Windows.Forms.TextBox txt_dbconn;
        /// <summary>
        /// The six ck_ boxes each name an audit column. Alter_Table adds the ticked ones when
        /// missing, and btStart_Click uses them to shape the update, soft delete and select
        /// branches.
        /// </summary>
        private System.Windows.Forms.CheckBox ck_Created_By;
        private System.Windows.Forms.CheckBox ck_Created;
        private System.Windows.Forms.CheckBox ck_Modified;
        private System.Windows.Forms.CheckBox ck_Modified_By;
        private System.Windows.Forms.CheckBox ck_Deleted;
        private System.Windows.Forms.CheckBox ck_Active;
        private System.Windows.Forms.Button bt_Purchase;
        private System.Windows.Forms.TextBox txt_Usage;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.PictureBox imgBanner;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// rbOn and rbOff act as a master switch that ticks or clears all six audit checkboxes at
        /// once.
        /// </summary>
        private System.Windows.Forms.RadioButton rbOff;
        private System.Windows.Forms.RadioButton rbOn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Tray icon, created with components as its container so that disposing components also
        /// releases it. It is the only way back to the form after minimizing, because Form1_Resize
        /// hides the window.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        /// <summary>
        /// Catalog query shared between btStart_Click and Alter_Table. It must be assigned before
        /// Alter_Table runs, because Alter_Table reads the column list from it.
        /// </summary>
        protected string Sql = "";

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the component container and the tray icon before the base form cleanup, so the
        /// icon does not linger after the form closes.
        /// </summary>
        protected override void Dispose(bool disposing)  
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                    notifyIcon1.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Returns everything before the last comma, for example "a, b, " becomes "a, b". When
        /// there is no comma, LastIndexOf gives -1 and Substring throws, so the literal "no last
        /// comma" is returned; a null input ends up there too.
        /// </summary>
        public string Strip_Last_Comma(string TempStr)
        {
            try
            {
                return (TempStr.Substring(0, (TempStr.LastIndexOf(","))));
            }
            catch
            {
                return ("no last comma");
            }
        }

        /// <summary>
        /// Creates, positions and wires every control. All six audit checkboxes start ticked,
        /// matching rbOn starting checked, and the tray icon is made visible straight away.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btStart = new System.Windows.Forms.Button();
            this.FD = new System.Windows.Forms.OpenFileDialog();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.txtTableName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txt_dbconn = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.ck_Created_By = new System.Windows.Forms.CheckBox();
            this.ck_Created = new System.Windows.Forms.CheckBox();
            this.ck_Modified = new System.Windows.Forms.CheckBox();
            this.ck_Modified_By = new System.Windows.Forms.CheckBox();
            this.ck_Deleted = new System.Windows.Forms.CheckBox();
            this.ck_Active = new System.Windows.Forms.CheckBox();
            this.bt_Purchase = new System.Windows.Forms.Button();
            this.txt_Usage = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.imgBanner = new System.Windows.Forms.PictureBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbOff = new System.Windows.Forms.RadioButton();
            this.rbOn = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.imgBanner)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btStart
            // 
            this.btStart.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btStart.Location = new System.Drawing.Point(561, 554);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(222, 23);
            this.btStart.TabIndex = 0;
            this.btStart.Text = "GENERATE MSSQL STORED PROC";
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(0, 584);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(794, 191);
            this.textBox1.TabIndex = 17;
            this.textBox1.WordWrap = false;
            // 
            // txtTableName
            // 
            this.txtTableName.Location = new System.Drawing.Point(176, 477);
            this.txtTableName.Name = "txtTableName";
            this.txtTableName.Size = new System.Drawing.Size(607, 20);
            this.txtTableName.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(5, 480);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(169, 16);
            this.label2.TabIndex = 19;
            this.label2.Text = "Table Name:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(5, 456);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(115, 17);
            this.label3.TabIndex = 21;
            this.label3.Text = "DB Conn Str ";
            // 
            // txt_dbconn
            // 
            this.txt_dbconn.Location = new System.Drawing.Point(176, 453);
            this.txt_dbconn.Name = "txt_dbconn";
            this.txt_dbconn.Size = new System.Drawing.Size(607, 20);
            this.txt_dbconn.TabIndex = 25;
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.White;
            this.label5.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(10, 111);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(260, 20);
            this.label5.TabIndex = 28;
            this.label5.Text = "GENERATES A SQL SERVER STORED PROC ";
            // 
            // ck_Created_By
            // 
            this.ck_Created_By.AutoSize = true;
            this.ck_Created_By.Checked = true;
            this.ck_Created_By.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Created_By.Location = new System.Drawing.Point(176, 528);
            this.ck_Created_By.Name = "ck_Created_By";
            this.ck_Created_By.Size = new System.Drawing.Size(128, 17);
            this.ck_Created_By.TabIndex = 30;
            this.ck_Created_By.Text = "CreatedByUserID (int)";
            this.ck_Created_By.UseVisualStyleBackColor = true;
            // 
            // ck_Created
            // 
            this.ck_Created.AutoSize = true;
            this.ck_Created.Checked = true;
            this.ck_Created.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Created.Location = new System.Drawing.Point(176, 505);
            this.ck_Created.Name = "ck_Created";
            this.ck_Created.Size = new System.Drawing.Size(173, 17);
            this.ck_Created.TabIndex = 32;
            this.ck_Created.Text = "Created (date) default getdate()";
            this.ck_Created.UseVisualStyleBackColor = true;
            // 
            // ck_Modified
            // 
            this.ck_Modified.AutoSize = true;
            this.ck_Modified.Checked = true;
            this.ck_Modified.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Modified.Location = new System.Drawing.Point(366, 506);
            this.ck_Modified.Name = "ck_Modified";
            this.ck_Modified.Size = new System.Drawing.Size(176, 17);
            this.ck_Modified.TabIndex = 33;
            this.ck_Modified.Text = "Modified (date) default getdate()";
            this.ck_Modified.UseVisualStyleBackColor = true;
            // 
            // ck_Modified_By
            // 
            this.ck_Modified_By.AutoSize = true;
            this.ck_Modified_By.Checked = true;
            this.ck_Modified_By.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Modified_By.Location = new System.Drawing.Point(366, 529);
            this.ck_Modified_By.Name = "ck_Modified_By";
            this.ck_Modified_By.Size = new System.Drawing.Size(131, 17);
            this.ck_Modified_By.TabIndex = 34;
            this.ck_Modified_By.Text = "ModifiedByUserID (int)";
            this.ck_Modified_By.UseVisualStyleBackColor = true;
            // 
            // ck_Deleted
            // 
            this.ck_Deleted.AutoSize = true;
            this.ck_Deleted.Checked = true;
            this.ck_Deleted.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Deleted.Location = new System.Drawing.Point(561, 506);
            this.ck_Deleted.Name = "ck_Deleted";
            this.ck_Deleted.Size = new System.Drawing.Size(127, 17);
            this.ck_Deleted.TabIndex = 35;
            this.ck_Deleted.Text = "Deleted (bit) default 0";
            this.ck_Deleted.UseVisualStyleBackColor = true;
            // 
            // ck_Active
            // 
            this.ck_Active.AutoSize = true;
            this.ck_Active.Checked = true;
            this.ck_Active.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ck_Active.Location = new System.Drawing.Point(561, 529);
            this.ck_Active.Name = "ck_Active";
            this.ck_Active.Size = new System.Drawing.Size(120, 17);
            this.ck_Active.TabIndex = 36;
            this.ck_Active.Text = "Active (bit) default 1";
            this.ck_Active.UseVisualStyleBackColor = true;
            // 
            // bt_Purchase
            // 
            this.bt_Purchase.Location = new System.Drawing.Point(366, 554);
            this.bt_Purchase.Name = "bt_Purchase";
            this.bt_Purchase.Size = new System.Drawing.Size(176, 23);
            this.bt_Purchase.TabIndex = 37;
            this.bt_Purchase.Text = "Purchase Licence";
            this.bt_Purchase.UseVisualStyleBackColor = true;
            this.bt_Purchase.Visible = false;
            this.bt_Purchase.Click += new System.EventHandler(this.bt_Purchase_Click);
            // 
            // txt_Usage
            // 
            this.txt_Usage.Location = new System.Drawing.Point(0, 260);
            this.txt_Usage.Multiline = true;
            this.txt_Usage.Name = "txt_Usage";
            this.txt_Usage.Size = new System.Drawing.Size(794, 187);
            this.txt_Usage.TabIndex = 38;
            this.txt_Usage.Text = "Usage:";
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.White;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(8, 11);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(401, 45);
            this.label6.TabIndex = 39;
            this.label6.Text = "Auto Generate Stored Proc ";
            // 
            // imgBanner
            // 
            this.imgBanner.Cursor = System.Windows.Forms.Cursors.Hand;
            this.imgBanner.Image = ((System.Drawing.Image)(resources.GetObject("imgBanner.Image")));
            this.imgBanner.Location = new System.Drawing.Point(-2, 137);
            this.imgBanner.Name = "imgBanner";
            this.imgBanner.Size = new System.Drawing.Size(799, 129);
            this.imgBanner.TabIndex = 41;
            this.imgBanner.TabStop = false;
            this.imgBanner.Click += new System.EventHandler(this.imgBanner_Click);
            // 
            // textBox2
            // 
            this.textBox2.BackColor = System.Drawing.SystemColors.Window;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox2.Location = new System.Drawing.Point(475, 11);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(319, 120);
            this.textBox2.TabIndex = 43;
            this.textBox2.Text = resources.GetString("textBox2.Text");
            // 
            // label8
            // 
            this.label8.BackColor = System.Drawing.Color.White;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 22F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(123, 53);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(257, 45);
            this.label8.TabIndex = 44;
            this.label8.Text = "By Sam Example";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbOff);
            this.groupBox1.Controls.Add(this.rbOn);
            this.groupBox1.Location = new System.Drawing.Point(8, 506);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(145, 63);
            this.groupBox1.TabIndex = 45;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Auto Stamp Extra Fields";
            // 
            // rbOff
            // 
            this.rbOff.AutoSize = true;
            this.rbOff.Location = new System.Drawing.Point(18, 42);
            this.rbOff.Name = "rbOff";
            this.rbOff.Size = new System.Drawing.Size(39, 17);
            this.rbOff.TabIndex = 1;
            this.rbOff.Text = "Off";
            this.rbOff.UseVisualStyleBackColor = true;
            this.rbOff.CheckedChanged += new System.EventHandler(this.rbOff_CheckedChanged);
            // 
            // rbOn
            // 
            this.rbOn.AutoSize = true;
            this.rbOn.Checked = true;
            this.rbOn.Location = new System.Drawing.Point(18, 19);
            this.rbOn.Name = "rbOn";
            this.rbOn.Size = new System.Drawing.Size(39, 17);
            this.rbOn.TabIndex = 0;
            this.rbOn.TabStop = true;
            this.rbOn.Text = "On";
            this.rbOn.UseVisualStyleBackColor = true;
            this.rbOn.CheckedChanged += new System.EventHandler(this.rbOn_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(10, 355);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(773, 20);
            this.label1.TabIndex = 46;
            this.label1.Text = "TOOL  GENERATES A SQL SERVER STORED PROC : Process_TABLE_NAME / CAN BE USED IN CO" +
    "NJUNCTION WITH PBC WEB CONTROLS";
            this.label1.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(375, 7);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(109, 120);
            this.pictureBox1.TabIndex = 47;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = System.Drawing.SystemColors.Window;
            this.linkLabel1.Location = new System.Drawing.Point(387, 94);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(76, 13);
            this.linkLabel1.TabIndex = 48;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "LinkedIn Page";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.ForeColor = System.Drawing.Color.White;
            this.panel1.Location = new System.Drawing.Point(0, -1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(794, 140);
            this.panel1.TabIndex = 50;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenu = this.contextMenu1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.notifyIcon1.Text = "Auto Generate Stored Proc";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem2});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "Show";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "Exit";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(790, 765);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.txt_Usage);
            this.Controls.Add(this.bt_Purchase);
            this.Controls.Add(this.ck_Active);
            this.Controls.Add(this.ck_Deleted);
            this.Controls.Add(this.ck_Modified_By);
            this.Controls.Add(this.ck_Modified);
            this.Controls.Add(this.ck_Created);
            this.Controls.Add(this.ck_Created_By);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txt_dbconn);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtTableName);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.btStart);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.imgBanner);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MS SQL Server - Auto Generate Stored Proc,  Give it a Table and it will do the r" +
    "est for you.";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.imgBanner)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread, for example for the
        /// file dialog and clipboard.
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.Windows.Forms.Application.Run(new Form1());
        }

        /// <summary>
        /// Hiding on minimize removes the window from the taskbar, leaving the tray icon as the way
        /// to bring it back.
        /// </summary>
        private void Form1_Resize(object sender, System.EventArgs e)
        {
            if(System.Windows.Forms.FormWindowState.Minimized == this.WindowState)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Show alone would leave the form minimized, so the window state is reset to Normal as
        /// well.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, System.EventArgs e)
        {
            this.Show();
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
        }

        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            this.Show();
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
        }

        /// <summary>
        /// Closing the main form ends Application.Run in Main, which exits the process.
        /// </summary>
        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds the ticked audit columns the table lacks in a single ALTER TABLE ... ADD statement.
        /// It reads the current column names through the Sql catalog query, skipping colid 1, which
        /// btStart_Click treats as the identity key. Exceptions are not caught here; the caller
        /// catches them and abandons generation.
        /// </summary>
        private void Alter_Table()
        {
            ArrayList Col_ids = new ArrayList();
            Data MyFuncLib = new Data(txt_dbconn.Text);

            System.Data.SqlClient.SqlDataReader myreader = MyFuncLib.OpenDataReader_SQL(Sql);
            while (myreader.Read())
            {
                if (Convert.ToInt32(myreader["colid"]) > 1)
                {
                    Col_ids.Add(myreader["column"].ToString());
                }
            }
            myreader.Close();

            bool AlterTable = false;
            // The table name is bracket-quoted, with any ']' doubled, so names containing spaces
            // or brackets stay a single identifier.
            string Add_Sql = " Alter Table [" + txtTableName.Text.Replace("]", "]]") + "] Add ";
            // Each check matches only the exact, all-upper or all-lower spelling, so a column
            // named "CreatedByUserId" is not recognised and would be added again.
            if (ck_Created.Checked && Col_ids.IndexOf("Created") < 0 && Col_ids.IndexOf("CREATED") < 0 && Col_ids.IndexOf("created") < 0)
            {
                AlterTable = true;
                Add_Sql += "Created datetime default getdate() not null, ";
            }
            if (ck_Created_By.Checked && Col_ids.IndexOf("CreatedByUserID") < 0 && Col_ids.IndexOf("CREATEDBYUSERID") < 0 && Col_ids.IndexOf("createdbyuserid") < 0)
            {
                AlterTable = true;
                Add_Sql += "CreatedByUserID int, ";
            }
            if (ck_Modified.Checked && Col_ids.IndexOf("Modified") < 0 && Col_ids.IndexOf("MODIFIED") < 0 && Col_ids.IndexOf("modified") < 0)
            {
                AlterTable = true;
                Add_Sql += "Modified datetime default getdate() not null, ";
            }
            if (ck_Modified_By.Checked && Col_ids.IndexOf("ModifiedByUserID") < 0 && Col_ids.IndexOf("MODIFIEDBYUSERID") < 0 && Col_ids.IndexOf("modifiedbyuserid") < 0)
            {
                AlterTable = true;
                Add_Sql += "ModifiedByUserID int, ";
            }
            if (ck_Deleted.Checked && Col_ids.IndexOf("Deleted") < 0 && Col_ids.IndexOf("DELETED") < 0 && Col_ids.IndexOf("deleted") < 0)
            {
                AlterTable = true;
                Add_Sql += "Deleted bit default 0  not null, ";
            }
            if (ck_Active.Checked && Col_ids.IndexOf("Active") < 0 && Col_ids.IndexOf("ACTIVE") < 0 && Col_ids.IndexOf("active") < 0)
            {
                AlterTable = true;
                Add_Sql += "Active bit default 1  not null, ";
            }
            // This removes the trailing ", " after the last added column. When nothing was added
            // the string becomes "no last comma", but AlterTable is false, so it is never
            // executed.
            Add_Sql = Strip_Last_Comma(Add_Sql);

            if (AlterTable)
            {
                MyFuncLib.Execute_SQL(Add_Sql);
            }
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {
            // The usage text is rebuilt on every load, replacing the designer's placeholder.
            txt_Usage.Text = "Usage:" + Environment.NewLine + Environment.NewLine;
            txt_Usage.Text += "1. Creat a new table (or use existing) table in SQL Server -NB: ensure it has a primary key (int) with identity insert on" + Environment.NewLine + Environment.NewLine;
            txt_Usage.Text += "2. Setup a the DBConn string to your SQL Server Database." + Environment.NewLine + Environment.NewLine;
            txt_Usage.Text += "3. Enter in an existing Table Name." + Environment.NewLine + Environment.NewLine;
            txt_Usage.Text += "4. Generate - this will create the SP in your DB" + Environment.NewLine + Environment.NewLine;
            txt_Usage.Text += "TIP1 : You can save your DBConn in the Auto_Stored_Proc_Creator.exe.config file" + Environment.NewLine + Environment.NewLine;
            txt_Usage.Text += "TIP2 : SQL server query optimisation cannot optimise multi function (@Mode) Stored Procs, cut & paste what you need if you need this level of performance." + Environment.NewLine + Environment.NewLine;

            // When offline, the tool stops here: Generate is disabled and the banner, page hit and
            // saved connection string are all skipped.
            if (!AutoCodeCreator.Network.IsConnected())
            {
                MessageBox.Show("You need to be connected to the internet for this application to work, Reason: Advertising Banner could not be downloaded.");
                btStart.Enabled = false;
                textBox2.Text = "'This application is completely Free, but you must be connected to the internet for Advertising Banners to work.'";
                return;
            }

            // Banner failures are swallowed so that a bad image or advert fetch does not stop the
            // form loading.
            try
            {
                AutoCodeCreator.Network.GetAdverts();
                imgBanner.Load(AutoCodeCreator.Network.ImageUrl);

            }
            catch
            {

            }

            AutoCodeCreator.Network.DPgHit();
            Verified = true;

            // AppSettings returns null for a missing "dbconn" key, so ToString throws and the
            // empty catch leaves the box blank for manual entry.
            try
            {
                txt_dbconn.Text = System.Configuration.ConfigurationManager.AppSettings["dbconn"].ToString();
            }
            catch
            {

            }

        }

        private void btHide_Click(object sender, System.EventArgs e)
        {
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }

        /// <summary>
        /// Appends a line to the named file. OpenOrCreate plus a seek to the end keeps existing
        /// content, and WriteLine after the added "\n" leaves a blank line between entries.
        /// </summary>
        public static void writeLogToC(string FileName, string sDesc)
        {
            System.IO.StreamWriter tslog = new StreamWriter(new FileStream(FileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write));
            tslog.BaseStream.Seek(0, System.IO.SeekOrigin.End);
            tslog.WriteLine(sDesc + "\n");

            tslog.Flush();
            tslog.Close();
        }

        /// <summary>
        /// Returns the text between the first Start_Text and the next EndText after it, for example
        /// ("a[b]c", "[", "]") gives "b". It returns "" when Start_Text is absent and throws when
        /// EndText does not follow.
        /// </summary>
        private string Get_Text_Between_Two_Text_Markers(string LineString, string Start_Text, string EndText)
        {
            if (LineString.IndexOf(Start_Text) >= 0)
            {
                int Int_Start_Text = LineString.IndexOf(Start_Text);
                int Int_End_Text = LineString.IndexOf(EndText, Int_Start_Text + Start_Text.Length);
                return (LineString.Substring(Int_Start_Text + Start_Text.Length, (Int_End_Text - Int_Start_Text) - Start_Text.Length));
            }
            else
            {
                return ("");
            }
        }

        /// <summary>
        /// Upper-cases an "_id" suffix and the letter after each underscore, for example
        /// "user_name_id" becomes "user_Name_ID".
        /// </summary>
        private string Fix_Letter_Casings(string Element_Name)
        {
            Element_Name.ToUpper();
            Element_Name = Element_Name.Replace("_id", "_ID");
            Element_Name = Convert_Char_After_Seperator_To_Upper(Element_Name, "_");
            return (Element_Name);
        }

        /// <summary>
        /// Validates the inputs, lets Alter_Table add any missing audit columns, reads the column
        /// list, assembles the procedure text, shows it in textBox1 and executes it against the
        /// database.
        /// </summary>
        private void btStart_Click(object sender, System.EventArgs e)
        {
            if (txtTableName.Text == "")
            {
                MessageBox.Show("No Table Name Supplied!");
                return;
            }
            // The connection string is rejected if empty or still equal to the template value
            // shown in the message.
            if (txt_dbconn.Text == "" || txt_dbconn.Text == @"server=SERVER_NAME;database=DB_NAME;uid=USER_NAME;pwd=PASSWORD;max pool size=2000;Connect Timeout=30")
            {
                MessageBox.Show("PLEASE EDIT Auto_Stored_Proc_Creator.exe.XML : KEY \"dbconn\", AND VALUE (SQL SERVER connection string) : \"server=SERVER_NAME;database=DB_NAME;uid=USER_NAME;pwd=PASSWORD;max pool size=2000;Connect Timeout=30\"");
                return;
            }

            string newline = "\r\n";
            string tabspace = "     ";

            string TableFields = "";
            ArrayList PrimeryKey = new ArrayList();
            string PrimaryKeyStr = "";
            string PrimaryKeyVarStr = "";
            ArrayList AllowNullsField = new ArrayList();
            string AllowNullsVarStr = "";
            string PrimeryKeyField = "";
            // Bracket-quoted with ']' doubled, like the ALTER TABLE name, so the generated DML
            // accepts unusual table names.
            string TableNameSql = "[" + txtTableName.Text.Replace("]", "]]") + "]";


            // Lists the table's columns in colid order, with their type name, stored length and
            // default id. The name is matched as a string literal with ' doubled. Excluding
            // sysname stops nvarchar columns being reported twice, since that type shares their
            // xtype.
            Sql = "Select b.colid,b.name as [column],c.name as type,b.length,b.cdefault from sysobjects a, syscolumns b, systypes c where a.name = '" + txtTableName.Text.Replace("'", "''") + "' and a.id = b.id and b.xtype = c.xtype and c.name <> 'sysname' order by b.colid";

            // If Alter_Table fails for any reason, generation stops silently and no procedure is
            // built.
            try
            {
                Alter_Table();
            }
            catch
            {
                return;
            }
            // Reading the columns again after Alter_Table ensures newly added audit columns become
            // parameters and appear in the insert and update lists.
            Data MyFuncLib = new Data(txt_dbconn.Text);
            System.Data.SqlClient.SqlDataReader myreader = MyFuncLib.OpenDataReader_SQL(Sql);

            string ProcStrMain = "CREATE PROCEDURE [Process_" + txtTableName.Text.Replace("]", "]]") + "]" + newline;
            ProcStrMain += "(" + newline;
            ProcStrMain += tabspace + "@Mode int," + newline;
            if (myreader.HasRows)
            {
                while (myreader.Read())
                {
                    // For example, nvarchar(50) is stored as length 100 and is halved to 50. Both
                    // varchar(max) with -1 and nvarchar(max) with -1/2 = 0 fail the > 0 test and
                    // become "max".
                    int DataCol_Length = Convert.ToInt32(myreader["length"]);
                    //Fix for nvarchar and nchar : -their lenght returned is 2x in size, divide from returned result to get correct char size. A length of -1 stands for max.
                    if (myreader["type"].ToString().EndsWith("char") || myreader["type"].ToString().EndsWith("binary"))
                    {
                        if (myreader["type"].ToString().StartsWith("n"))
                        {
                            DataCol_Length = DataCol_Length / 2;
                        }
                        ProcStrMain += tabspace + "@" + myreader["column"].ToString() + " " + myreader["type"].ToString() + " (" + (DataCol_Length > 0 ? DataCol_Length.ToString() : "max") + ") = null," + newline;

                    }
                    else
                    {
                        ProcStrMain += tabspace + "@" + myreader["column"].ToString() + " " + myreader["type"].ToString() + " = null," + newline;

                    }
                    // Colid 1 is taken as the identity key: it becomes a parameter but is left out
                    // of the insert and update column lists, and it drives every WHERE clause.
                    if (Convert.ToInt32(myreader["colid"]) > 1)
                    {
                        TableFields += myreader["column"].ToString() + ",";

                        AllowNullsField.Add((myreader["column"].ToString()));
                        AllowNullsVarStr += "@" + myreader["column"].ToString() + ",";

                        // A cdefault of 0 means no default is bound. Such columns go into the
                        // PrimeryKey lists, while columns with a default add nothing further.
                        if (myreader["cdefault"].ToString() != "0")
                        {
                        }
                        else
                        {
                            PrimaryKeyStr += myreader["column"].ToString() + ",";
                            PrimeryKey.Add((myreader["column"].ToString()));
                            PrimaryKeyVarStr += "@" + myreader["column"].ToString() + ",";
                        }
                    }
                    else
                    {
                        PrimeryKeyField = myreader["column"].ToString();
                    }
                }
            }
            else
            {
                // No catalog rows means the table name did not match any object, so the reader is
                // closed and nothing is generated.
                myreader.Close();
                MessageBox.Show("Table not found, please check you have supplied a valid table name for the database");
                return;
            }

            myreader.Close();

            // This cuts the trailing comma and newline after the last parameter, so the ")" closes
            // the list cleanly.
            ProcStrMain = ProcStrMain.Substring(0, (ProcStrMain.LastIndexOf(",")));
            TableFields = TableFields.TrimEnd(',');
            PrimaryKeyStr = PrimaryKeyStr.TrimEnd(',');
            AllowNullsVarStr = AllowNullsVarStr.TrimEnd(',');
            PrimaryKeyVarStr = PrimaryKeyVarStr.TrimEnd(',');

            ProcStrMain += newline + ")" + newline;
            ProcStrMain += "AS" + newline + newline;

            //INSERT
            ProcStrMain += "--  INSERT" + newline;
            // @Mode 1 inserts every non-key column from its parameter and returns the new identity
            // value.
            ProcStrMain += "IF @Mode = 1" + newline;
            ProcStrMain += "BEGIN" + newline;
            ProcStrMain += tabspace + "INSERT INTO " + TableNameSql + "(" + TableFields + ") values " + newline;
            ProcStrMain += tabspace + "(" + AllowNullsVarStr + ")" + newline;
            ProcStrMain += tabspace + "SELECT @@IDENTITY" + newline + newline;
            ProcStrMain += "END" + newline + newline;

            //UPDATE
            ProcStrMain += "--  UPDATE" + newline;
            ProcStrMain += "IF @Mode = 2" + newline;
            ProcStrMain += "BEGIN" + newline;
            ProcStrMain += tabspace + "UPDATE " + TableNameSql + " SET " + newline;
            // Created, CreatedByUserID, Deleted and Active are never overwritten by an update.
            // Modified is set to getdate() instead of its parameter when its box is ticked.
            for (int i = 0; i < AllowNullsField.Count; i++) // primarykey is Identity int so it is not part of the update sql
            {
                if (AllowNullsField[i].ToString().ToLower() != "created" && AllowNullsField[i].ToString().ToLower() != "deleted"
                && AllowNullsField[i].ToString().ToLower() != "createdbyuserid" && AllowNullsField[i].ToString().ToLower() != "active")
                {
                    if (AllowNullsField[i].ToString().ToLower() == "modified" && ck_Modified.Checked)
                    {
                        ProcStrMain += tabspace + tabspace + AllowNullsField[i].ToString() + " = getdate()," + newline;
                    }
                    else
                    {
                        ProcStrMain += tabspace + tabspace + AllowNullsField[i].ToString() + " = @" + AllowNullsField[i].ToString() + "," + newline;
                    }
                }
            }
            // This removes the comma after the last SET assignment before the WHERE clause is
            // appended.
            ProcStrMain = Strip_Last_Comma(ProcStrMain);
            ProcStrMain += newline + tabspace + "WHERE " + newline;
            ProcStrMain += tabspace + tabspace + PrimeryKeyField + "= @" + PrimeryKeyField + newline;
            ProcStrMain += "END" + newline + newline;

            // The @Mode 3 branch exists only when the Deleted column option is ticked, because it
            // sets that column.
            if (this.ck_Deleted.Checked)
            {
                // SOFT DELETE - this allows you to keep records in the db but to delete them from the system
                ProcStrMain += "--  SOFT DELETE" + newline;
                ProcStrMain += "IF @Mode = 3" + newline;
                ProcStrMain += "BEGIN" + newline;
                string Soft_Delete_SQL = "UPDATE " + TableNameSql + " SET Deleted = 1 ";
                if (ck_Modified.Checked)
                {
                     Soft_Delete_SQL += ",Modified = getdate() ";
                }
                if (ck_Modified_By.Checked)
                {
                     Soft_Delete_SQL += ",ModifiedByUserID =  convert(nvarchar,@ModifiedByUserID) ";
                }

                Soft_Delete_SQL += " WHERE " + PrimeryKeyField + "= @" + PrimeryKeyField;
                ProcStrMain += tabspace + Soft_Delete_SQL + newline + newline;

            
                if (ck_Modified_By.Checked)
                {
                   // These replacements rework Soft_Delete_SQL after it has already been appended
                   // to ProcStrMain, so they do not change the generated procedure.
                   Soft_Delete_SQL = Soft_Delete_SQL.Replace("convert(nvarchar,@ModifiedByUserID)","' + convert(nvarchar,@ModifiedByUserID) + ' ");
                }
                Soft_Delete_SQL = Soft_Delete_SQL.Replace("@" + PrimeryKeyField, "' + convert(nvarchar,@" + PrimeryKeyField + ")");
        
            
                ProcStrMain += "END" + newline + newline;
            }



            // REMOVE - this allows you to delete records in the db from the system
            ProcStrMain += "--  REMOVE" + newline;
            // @Mode 4 removes the row by key, whatever its Deleted flag.
            ProcStrMain += "IF @Mode = 4" + newline;
            ProcStrMain += "BEGIN" + newline;
            ProcStrMain += tabspace + "DELETE FROM " + TableNameSql + " WHERE " + PrimeryKeyField + "= @" + PrimeryKeyField + newline;
            ProcStrMain += "END" + newline + newline;



            //SELECT
            ProcStrMain += "--  SELECT" + newline;
            ProcStrMain += "IF @Mode = 5" + newline;
            ProcStrMain += "BEGIN" + newline;
            ProcStrMain += tabspace + "SELECT * FROM " + TableNameSql + " WHERE " + PrimeryKeyField + "= @" + PrimeryKeyField;
            // When the audit flags are enabled, a row that is soft-deleted or inactive is not
            // returned by key.
            if (this.ck_Deleted.Checked)
                ProcStrMain += " and Deleted = 0 ";
            if (this.ck_Active.Checked)
                ProcStrMain += " and Active = 1 ";
            ProcStrMain += newline;
            ProcStrMain += "END" + newline + newline;

            textBox1.Text = "";
            textBox1.Text = ProcStrMain;

            // The same text shown in textBox1 is what gets executed.
            Data MyFuncLib2 = new Data(txt_dbconn.Text);
            MyFuncLib2.Execute_SQL(ProcStrMain);

            MessageBox.Show("Stored Proc : Process_" + txtTableName.Text.Trim() + " has been successfully created in the SQL Server Database");
        }

       
        /// <summary>
        /// Copies the input while upper-casing the first character after each separator. The loop
        /// stops once the separator is at position 0, so a leading separator and anything after it
        /// are left unchanged. A separator at the very end makes Substring(0, 1) throw on the empty
        /// remainder.
        /// </summary>
        private string Convert_Char_After_Seperator_To_Upper(string Input_String, string Separator)
        {
            string Output_String = "";
            int Sep_Pos = Input_String.IndexOf(Separator); // look for the first instance of the separator
            while (Sep_Pos > 0)
            {
                Output_String += Input_String.Substring(0, Sep_Pos + 1);   // Everything upto the previous seperator
                Input_String = Input_String.Substring(Sep_Pos + 1);		// Get the remainder of string
                Input_String = Input_String.Substring(0, 1).ToUpper() + Input_String.Substring(1);  // upper-case the first char after the separator
                Sep_Pos = Input_String.IndexOf(Separator);
            }
            Output_String += Input_String;

            return (Output_String);
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void bt_Purchase_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the advert link only when it parses as an absolute http or https URI; any other
        /// value is ignored.
        /// </summary>
        private void imgBanner_Click(object sender, EventArgs e)
        {
            Uri link;
            if (!Uri.TryCreate(AutoCodeCreator.Network.LinkUrl, UriKind.Absolute, out link)
                || (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }
            var sInfo = new System.Diagnostics.ProcessStartInfo(link.AbsoluteUri);
            System.Diagnostics.Process.Start(sInfo);
        }

        /// <summary>
        /// Keeps the two radio buttons opposite and ticks all six audit checkboxes. This handler
        /// also runs when rbOn is unchecked.
        /// </summary>
        private void rbOn_CheckedChanged(object sender, EventArgs e)
        {

            if (rbOn.Checked)
                rbOff.Checked = false;
            else
                rbOff.Checked = true;
            this.ck_Active.Checked = true;
            this.ck_Created.Checked = true;
            this.ck_Created_By.Checked = true;
            this.ck_Deleted.Checked = true;
            this.ck_Modified.Checked = true;
            this.ck_Modified_By.Checked = true;
        }

        /// <summary>
        /// Mirror of rbOn_CheckedChanged: it keeps the pair opposite and clears all six audit
        /// checkboxes.
        /// </summary>
        private void rbOff_CheckedChanged(object sender, EventArgs e)
        {
            if (rbOff.Checked)
                rbOn.Checked = false;
            else
                rbOn.Checked = true;

            this.ck_Active.Checked = false;
            this.ck_Created.Checked = false;
            this.ck_Created_By.Checked = false;
            this.ck_Deleted.Checked = false;
            this.ck_Modified.Checked = false;
            this.ck_Modified_By.Checked = false;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Change the color of the link text by setting LinkVisited  
            // to true.  
            linkLabel1.LinkVisited = true;
            //Call the Process.Start method to open the default browser   
            //with a URL:  
            System.Diagnostics.Process.Start("https://uk.linkedin.com/in/sam-example");

        }

        private void Form1_Shown(object sender, EventArgs e)
        {

        }
       
        /// <summary>
        /// Clicking the header picture opens the same fixed profile page as the link label.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://uk.linkedin.com/in/sam-example");
        }
    }
}
