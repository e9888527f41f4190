/*
 * Keeps a list of members in an XML document of Members/Member elements, each holding Name, Id,
 * Adrs and Auto. It shows them in a sortable ListView and edits the document in place from the
 * text boxes. m_xNodeList holds the member nodes currently listed, and the number in each row's
 * first column is that row's index into it, so update, delete and bulk send all go back through
 * that list. Opening a file loads the document, fills the list and enables the buttons, and saving
 * writes the document back to the opened path. The browsing and sending buttons drive the embedded
 * WebBrowser through a sign-in form and a message form, calling WaitForLoad between steps so each
 * step finds the next page's elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Threading;

namespace mixiRaku
{
    public class FrmList : Form
    {
        private System.ComponentModel.IContainer components;
        private ListView listView;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem ファイルFToolStripMenuItem;
        private ToolStripMenuItem clsMenuItem;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStrip toolStrip1;
        private ToolStripButton BtnEntryToolStrip;
        private ToolStripButton BtnUpdateToolStrip;
        private Label LblName;
        private TextBox TxtName;
        private Label LblId;
        private TextBox TxtId;
        private ToolStripButton BtnDeletetoolStrip;
        /// <summary>
        /// Path of the last file opened, and the path that save writes to; it stays empty until a
        /// file is opened.
        /// </summary>
        private string m_sFilePath = "";
        private ToolStripMenuItem saveMenuItem;
        /// <summary>
        /// The one document that every list, edit and save works on; each file open reloads it in
        /// place.
        /// </summary>
        private XmlDocument document = new XmlDocument();
        /// <summary>
        /// Only email and pass are filled in, by the constructor, and they are used only to fill
        /// the sign-in form.
        /// </summary>
        private ListSetting info=new ListSetting();
        private GroupBox groupBox1;
        private Label label1;
        private Label label2;
        private ComboBox CmbAuto;
        private ToolStripMenuItem printMenuItem;
        private TextBox TxtAdrs;
        private ToolStripButton BtnSearchtoolStrip;
        private GroupBox groupBox2;
        private TextBox TxtSearch;
        private Label label3;
        private ToolStripButton BtnViewMsgtoolStrip;
        private WebBrowser webBrowser;
        private ToolStripButton BtnSendMsgtoolStrip;
        private Label label4;
        private Label label5;
        private TextBox TxtSubject;
        private TextBox TxtMsg;
        private ToolStripButton BtnAllSendtoolStrip;
        /// <summary>
        /// Members shown in the list, in row order. GetXmlData4List resets it to all members and
        /// SearchAction resets it to the matches; it is null until a file is opened.
        /// </summary>
        private XmlNodeList m_xNodeList;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: the file menu, seven toolbar buttons, the entry group, the
        /// search group, the message fields and the browser. It also wires the click and list
        /// events to the handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmList));
            this.listView = new System.Windows.Forms.ListView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.ファイルFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.clsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.BtnEntryToolStrip = new System.Windows.Forms.ToolStripButton();
            this.BtnUpdateToolStrip = new System.Windows.Forms.ToolStripButton();
            this.BtnDeletetoolStrip = new System.Windows.Forms.ToolStripButton();
            this.BtnSearchtoolStrip = new System.Windows.Forms.ToolStripButton();
            this.BtnViewMsgtoolStrip = new System.Windows.Forms.ToolStripButton();
            this.BtnSendMsgtoolStrip = new System.Windows.Forms.ToolStripButton();
            this.BtnAllSendtoolStrip = new System.Windows.Forms.ToolStripButton();
            this.LblName = new System.Windows.Forms.Label();
            this.TxtName = new System.Windows.Forms.TextBox();
            this.LblId = new System.Windows.Forms.Label();
            this.TxtId = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.CmbAuto = new System.Windows.Forms.ComboBox();
            this.TxtAdrs = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.TxtSearch = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.TxtSubject = new System.Windows.Forms.TextBox();
            this.TxtMsg = new System.Windows.Forms.TextBox();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.HideSelection = false;
            this.listView.Location = new System.Drawing.Point(12, 257);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(417, 201);
            this.listView.TabIndex = 5;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ファイルFToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(964, 24);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // ファイルFToolStripMenuItem
            // 
            this.ファイルFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.printMenuItem,
            this.saveMenuItem,
            this.toolStripSeparator1,
            this.clsMenuItem});
            this.ファイルFToolStripMenuItem.Name = "ファイルFToolStripMenuItem";
            this.ファイルFToolStripMenuItem.Size = new System.Drawing.Size(66, 20);
            this.ファイルFToolStripMenuItem.Text = "ファイル(&F)";
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(146, 22);
            this.fileMenuItem.Text = "ファイルを開く(&F)";
            this.fileMenuItem.Click += new System.EventHandler(this.fileMenuItem_Click);
            // 
            // printMenuItem
            // 
            this.printMenuItem.Name = "printMenuItem";
            this.printMenuItem.Size = new System.Drawing.Size(146, 22);
            this.printMenuItem.Text = "印刷(&P)";
            this.printMenuItem.Click += new System.EventHandler(this.printMenuItem_Click);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Name = "saveMenuItem";
            this.saveMenuItem.Size = new System.Drawing.Size(146, 22);
            this.saveMenuItem.Text = "保存(&S)";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(143, 6);
            // 
            // clsMenuItem
            // 
            this.clsMenuItem.Name = "clsMenuItem";
            this.clsMenuItem.Size = new System.Drawing.Size(146, 22);
            this.clsMenuItem.Text = "閉じる(&C)";
            this.clsMenuItem.Click += new System.EventHandler(this.clsMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BtnEntryToolStrip,
            this.BtnUpdateToolStrip,
            this.BtnDeletetoolStrip,
            this.BtnSearchtoolStrip,
            this.BtnViewMsgtoolStrip,
            this.BtnSendMsgtoolStrip,
            this.BtnAllSendtoolStrip});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(964, 25);
            this.toolStrip1.TabIndex = 5;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // BtnEntryToolStrip
            // 
            this.BtnEntryToolStrip.Image = ((System.Drawing.Image)(resources.GetObject("BtnEntryToolStrip.Image")));
            this.BtnEntryToolStrip.Name = "BtnEntryToolStrip";
            this.BtnEntryToolStrip.Size = new System.Drawing.Size(49, 22);
            this.BtnEntryToolStrip.Text = "登録";
            this.BtnEntryToolStrip.Click += new System.EventHandler(this.BtnEntryToolStrip_Click);
            // 
            // BtnUpdateToolStrip
            // 
            this.BtnUpdateToolStrip.Image = ((System.Drawing.Image)(resources.GetObject("BtnUpdateToolStrip.Image")));
            this.BtnUpdateToolStrip.Name = "BtnUpdateToolStrip";
            this.BtnUpdateToolStrip.Size = new System.Drawing.Size(49, 22);
            this.BtnUpdateToolStrip.Text = "更新";
            this.BtnUpdateToolStrip.Click += new System.EventHandler(this.BtnUpdateToolStrip_Click);
            // 
            // BtnDeletetoolStrip
            // 
            this.BtnDeletetoolStrip.Image = ((System.Drawing.Image)(resources.GetObject("BtnDeletetoolStrip.Image")));
            this.BtnDeletetoolStrip.Name = "BtnDeletetoolStrip";
            this.BtnDeletetoolStrip.Size = new System.Drawing.Size(49, 22);
            this.BtnDeletetoolStrip.Text = "削除";
            this.BtnDeletetoolStrip.Click += new System.EventHandler(this.BtnDeletetoolStrip_Click);
            // 
            // BtnSearchtoolStrip
            // 
            this.BtnSearchtoolStrip.Image = ((System.Drawing.Image)(resources.GetObject("BtnSearchtoolStrip.Image")));
            this.BtnSearchtoolStrip.Name = "BtnSearchtoolStrip";
            this.BtnSearchtoolStrip.Size = new System.Drawing.Size(49, 22);
            this.BtnSearchtoolStrip.Text = "検索";
            this.BtnSearchtoolStrip.Click += new System.EventHandler(this.BtnSearchtoolStrip_Click);
            // 
            // BtnViewMsgtoolStrip
            // 
            this.BtnViewMsgtoolStrip.Image = ((System.Drawing.Image)(resources.GetObject("BtnViewMsgtoolStrip.Image")));
            this.BtnViewMsgtoolStrip.Name = "BtnViewMsgtoolStrip";
            this.BtnViewMsgtoolStrip.Size = new System.Drawing.Size(79, 22);
            this.BtnViewMsgtoolStrip.Text = "ユーザ閲覧";
            this.BtnViewMsgtoolStrip.Click += new System.EventHandler(this.BtnViewMsgtoolStrip_Click);
            // 
            // BtnSendMsgtoolStrip
            // 
            this.BtnSendMsgtoolStrip.Image = ((System.Drawing.Image)(resources.GetObject("BtnSendMsgtoolStrip.Image")));
            this.BtnSendMsgtoolStrip.Name = "BtnSendMsgtoolStrip";
            this.BtnSendMsgtoolStrip.Size = new System.Drawing.Size(49, 22);
            this.BtnSendMsgtoolStrip.Text = "送信";
            this.BtnSendMsgtoolStrip.Click += new System.EventHandler(this.BtnSendMsgtoolStrip_Click);
            // 
            // BtnAllSendtoolStrip
            // 
            this.BtnAllSendtoolStrip.Image = ((System.Drawing.Image)(resources.GetObject("BtnAllSendtoolStrip.Image")));
            this.BtnAllSendtoolStrip.Name = "BtnAllSendtoolStrip";
            this.BtnAllSendtoolStrip.Size = new System.Drawing.Size(73, 22);
            this.BtnAllSendtoolStrip.Text = "一括送信";
            this.BtnAllSendtoolStrip.Click += new System.EventHandler(this.BtnAllSendtoolStrip_Click);
            // 
            // LblName
            // 
            this.LblName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.LblName.Location = new System.Drawing.Point(13, 18);
            this.LblName.Name = "LblName";
            this.LblName.Size = new System.Drawing.Size(63, 18);
            this.LblName.TabIndex = 1;
            this.LblName.Text = "名前";
            this.LblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TxtName
            // 
            this.TxtName.Location = new System.Drawing.Point(82, 17);
            this.TxtName.Name = "TxtName";
            this.TxtName.Size = new System.Drawing.Size(128, 19);
            this.TxtName.TabIndex = 2;
            // 
            // LblId
            // 
            this.LblId.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.LblId.Location = new System.Drawing.Point(13, 43);
            this.LblId.Name = "LblId";
            this.LblId.Size = new System.Drawing.Size(63, 18);
            this.LblId.TabIndex = 3;
            this.LblId.Text = "ID";
            this.LblId.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TxtId
            // 
            this.TxtId.Location = new System.Drawing.Point(82, 43);
            this.TxtId.Name = "TxtId";
            this.TxtId.Size = new System.Drawing.Size(128, 19);
            this.TxtId.TabIndex = 4;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.CmbAuto);
            this.groupBox1.Controls.Add(this.TxtAdrs);
            this.groupBox1.Controls.Add(this.TxtId);
            this.groupBox1.Controls.Add(this.TxtName);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.LblId);
            this.groupBox1.Controls.Add(this.LblName);
            this.groupBox1.Location = new System.Drawing.Point(12, 111);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(417, 129);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            // 
            // CmbAuto
            // 
            this.CmbAuto.FormattingEnabled = true;
            this.CmbAuto.Location = new System.Drawing.Point(82, 92);
            this.CmbAuto.Name = "CmbAuto";
            this.CmbAuto.Size = new System.Drawing.Size(70, 20);
            this.CmbAuto.TabIndex = 8;
            // 
            // TxtAdrs
            // 
            this.TxtAdrs.Location = new System.Drawing.Point(82, 67);
            this.TxtAdrs.Name = "TxtAdrs";
            this.TxtAdrs.Size = new System.Drawing.Size(211, 19);
            this.TxtAdrs.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Location = new System.Drawing.Point(13, 93);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 18);
            this.label2.TabIndex = 7;
            this.label2.Text = "送信可";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(13, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 18);
            this.label1.TabIndex = 5;
            this.label1.Text = "現住所";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.TxtSearch);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Location = new System.Drawing.Point(13, 63);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(416, 42);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            // 
            // TxtSearch
            // 
            this.TxtSearch.Location = new System.Drawing.Point(81, 14);
            this.TxtSearch.Name = "TxtSearch";
            this.TxtSearch.Size = new System.Drawing.Size(128, 19);
            this.TxtSearch.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Location = new System.Drawing.Point(12, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(63, 18);
            this.label3.TabIndex = 1;
            this.label3.Text = "名前";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // webBrowser
            // 
            this.webBrowser.Location = new System.Drawing.Point(449, 256);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(503, 202);
            this.webBrowser.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label4.Location = new System.Drawing.Point(449, 78);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(63, 18);
            this.label4.TabIndex = 1;
            this.label4.Text = "件名";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label5.Location = new System.Drawing.Point(449, 111);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(63, 18);
            this.label5.TabIndex = 1;
            this.label5.Text = "内容";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TxtSubject
            // 
            this.TxtSubject.Location = new System.Drawing.Point(518, 78);
            this.TxtSubject.Name = "TxtSubject";
            this.TxtSubject.Size = new System.Drawing.Size(328, 19);
            this.TxtSubject.TabIndex = 9;
            // 
            // TxtMsg
            // 
            this.TxtMsg.Location = new System.Drawing.Point(518, 110);
            this.TxtMsg.Multiline = true;
            this.TxtMsg.Name = "TxtMsg";
            this.TxtMsg.Size = new System.Drawing.Size(328, 130);
            this.TxtMsg.TabIndex = 9;
            // 
            // FrmList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(964, 485);
            this.Controls.Add(this.TxtMsg);
            this.Controls.Add(this.TxtSubject);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FrmList";
            this.Text = "マイミクリスト";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Copies only the email and password out of _info into the form's own ListSetting, which
        /// the browsing button later uses to sign in.
        /// </summary>
        public FrmList(ListSetting _info)
        {
            InitializeComponent();
            info.email = _info.email;
            info.pass = _info.pass;
        }

        /// <summary>
        /// Columns and combo items are added at load rather than in the designer. The buttons start
        /// disabled because each action needs a loaded document and m_xNodeList.
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            InitialForm();
            InitialListView();
            InitialControl();
            EnableControl(false);

        }

        /// <summary>
        /// The default button is No, so pressing Enter keeps the form open. This handler also runs
        /// for the close menu item, because CloseAction calls Close.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (MessageBox.Show("終了してもよろしいですか？", "確認メッセージ", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The drop-down list accepts only these two values, which are stored verbatim in each
        /// member's Auto element; bulk send picks only members whose Auto is ○.
        /// </summary>
        private void InitialControl()
        {
            CmbAuto.Items.Add("○");
            CmbAuto.Items.Add("×");
            CmbAuto.DropDownStyle = ComboBoxStyle.DropDownList;            
        }

        private void InitialForm()
        {
            MaximizeBox = false;
            MinimizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        /// <summary>
        /// Switches all seven toolbar buttons and the print and save menu items together; open and
        /// close stay enabled.
        /// </summary>
        private void EnableControl(bool bFlag)
        {
            BtnEntryToolStrip.Enabled = bFlag;
            BtnUpdateToolStrip.Enabled = bFlag;
            BtnDeletetoolStrip.Enabled = bFlag;
            BtnSearchtoolStrip.Enabled = bFlag;
            BtnViewMsgtoolStrip.Enabled = bFlag;
            BtnSendMsgtoolStrip.Enabled = bFlag;
            BtnAllSendtoolStrip.Enabled = bFlag;
            printMenuItem.Enabled = bFlag;
            saveMenuItem.Enabled = bFlag;
        }

        /// <summary>
        /// Column 0 has width 0, so the row number (the index into m_xNodeList) is carried in each
        /// row but hidden. Column order matches the sub-item order that GetXmlData4List writes and
        /// listView_SelectedIndexChanged reads.
        /// </summary>
        private void InitialListView()
        {
            listView.FullRowSelect = true;
            listView.MultiSelect = false;
            listView.View = View.Details;
            listView.Columns.Add(new ColHeader("No", 0, HorizontalAlignment.Left, true));
            listView.Columns.Add(new ColHeader("名前", 100, HorizontalAlignment.Left, true));
            listView.Columns.Add(new ColHeader("ＩＤ", 75, HorizontalAlignment.Left, true));
            listView.Columns.Add(new ColHeader("現住所", 150, HorizontalAlignment.Left, true));
            listView.Columns.Add(new ColHeader("自動足跡", 75, HorizontalAlignment.Left, true));
        }

        /// <summary>
        /// Copies the selected row into the entry fields so that update and entry start from what
        /// is shown. When the selection becomes empty it returns early and leaves the fields as
        /// they were.
        /// </summary>
        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count == 0)
            {
                return;
            }

            ListViewItem item = listView.SelectedItems[0];
            TxtName.Text = item.SubItems[1].Text;
            TxtId.Text = item.SubItems[2].Text;
            TxtAdrs.Text = item.SubItems[3].Text;
            CmbAuto.Text = item.SubItems[4].Text;
        }        
        
        /// <summary>
        /// Sorts by rebuilding the list: each row is wrapped with the clicked column index, the
        /// wrappers are sorted in the column's new direction, and the rows are added back. Each
        /// click flips that column's direction. The hidden number column travels with its row, so
        /// indexes into m_xNodeList stay valid after sorting.
        /// </summary>
        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ColHeader ch = (ColHeader)listView.Columns[e.Column];
            ch.ascending = !ch.ascending;
            int count = listView.Items.Count;

            // Repainting is suspended while every row is removed and re-added.
            listView.BeginUpdate();
            ArrayList list = new ArrayList();
            for (int i = 0; i < count; i++)
            {
                list.Add(new SortWrapper(listView.Items[i], e.Column));
            }

            list.Sort(0, count, new SortWrapper.SortComparer(ch.ascending));

            listView.Items.Clear();
            for (int i = 0; i < count; i++)
            {
                listView.Items.Add(((SortWrapper)list[i]).sortItem);
            }
            listView.EndUpdate();
            
        }

        /// <summary>
        /// Resets m_xNodeList to every member in document order and appends one row per member,
        /// using i as the row number. Callers clear the list first because this only adds rows.
        /// Each Member needs Name, Id, Adrs and Auto children: SelectSingleNode returns null for a
        /// missing one, and reading InnerText then throws.
        /// </summary>
        private void GetXmlData4List()
        {
            m_xNodeList = document.SelectNodes("Members/Member");
            for (int i = 0; i < m_xNodeList.Count; i++)
            {
                string[] aStrInfo = {i.ToString(),
                            m_xNodeList.Item(i).SelectSingleNode("Name").InnerText,
                            m_xNodeList.Item(i).SelectSingleNode("Id").InnerText,
                            m_xNodeList.Item(i).SelectSingleNode("Adrs").InnerText,
                            m_xNodeList.Item(i).SelectSingleNode("Auto").InnerText};
                listView.Items.Add(new ListViewItem(aStrInfo));
            }
        }

        private void fileMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog _ofdReadFile = new OpenFileDialog();

            _ofdReadFile.Title = "ファイル選択ダイアログ";
            _ofdReadFile.Filter = "データファイル|*.xml";
            _ofdReadFile.RestoreDirectory = true;
            // Several files can be picked, but only FileName, the first chosen file, is loaded.
            _ofdReadFile.Multiselect = true;
            _ofdReadFile.RestoreDirectory = true;
            _ofdReadFile.ShowHelp = true;
            _ofdReadFile.ShowReadOnly = true;
            _ofdReadFile.ReadOnlyChecked = true;

            if (_ofdReadFile.ShowDialog() == DialogResult.OK)
            {
                // ファイル名を変数にコピー
                m_sFilePath = _ofdReadFile.FileName;
                
                // XmlDocumentに指定したXmlを読み込ませる
                document.Load(m_sFilePath);

                // Clearing first is needed because GetXmlData4List only appends rows.
                listView.Items.Clear();

                //リストへの表示
                GetXmlData4List();

                //各種操作の活性化
                EnableControl(true);
            }
        }

        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            // Writes the whole in-memory document, edits included, to the opened path. The menu
            // item stays disabled until a file has been opened, so the path is set by then.
            document.Save(m_sFilePath);
        }



        private void printMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("β版ではご利用頂けません。");
        }

        private void clsMenuItem_Click(object sender, EventArgs e)
        {
            CloseAction();
        }

        private void BtnEntryToolStrip_Click(object sender, EventArgs e)
        {
            EntryAction();
        }

        private void BtnUpdateToolStrip_Click(object sender, EventArgs e)
        {
            UpdateAction();
        }

        private void BtnDeletetoolStrip_Click(object sender, EventArgs e)
        {
            DeleteAction();
        }

        private void BtnSearchtoolStrip_Click(object sender, EventArgs e)
        {
            SearchAction();
        }


        /// <summary>
        /// Appends a Member built from the entry fields and then relists all members, which drops
        /// any search filter that was in force.
        /// </summary>
        private void EntryAction()
        {
            listView.Items.Clear();
            // With no Member listed (none yet, or a search with no hits), m_xNodeList.Item(0)
            // would be null, so the new entry goes straight under the Members root.
            if (m_xNodeList.Count == 0)
            {
                document.SelectSingleNode("Members").AppendChild(CreateElementMember());
            }
            else
            {
                // All members share the Members root, so appending to the first listed member's
                // parent places the new member after every existing one.
                m_xNodeList.Item(0).ParentNode.AppendChild(CreateElementMember());
            }
            GetXmlData4List();
        }

        /// <summary>
        /// Builds a detached Member from the current field values, with children in Name, Id, Adrs,
        /// Auto order. The elements are created in a different order but appended in this one.
        /// Empty fields give empty elements rather than missing ones, so later reads still find all
        /// four.
        /// </summary>
        private XmlElement CreateElementMember()
        {
            XmlElement elementMember = document.CreateElement("Member");
            XmlElement elementName = document.CreateElement("Name");
            XmlElement elementId = document.CreateElement("Id");
            XmlElement elementAuto = document.CreateElement("Auto");
            XmlElement elementAdrs = document.CreateElement("Adrs");
            XmlText nameText = document.CreateTextNode(TxtName.Text);
            XmlText idText = document.CreateTextNode(TxtId.Text);
            XmlText adrs = document.CreateTextNode(TxtAdrs.Text);
            XmlText auto = document.CreateTextNode(CmbAuto.Text);
            elementName.AppendChild(nameText);
            elementId.AppendChild(idText);
            elementAuto.AppendChild(auto);
            elementAdrs.AppendChild(adrs);
            elementMember.AppendChild(elementName);
            elementMember.AppendChild(elementId);
            elementMember.AppendChild(elementAdrs);
            elementMember.AppendChild(elementAuto);
            return elementMember;
        }

        /// <summary>
        /// Writes the entry fields into the node that the selected row's hidden number points at,
        /// relists everything, and selects that same node again.
        /// </summary>
        private void UpdateAction()
        {
            if (listView.SelectedItems.Count == 0)
            {
                MessageBox.Show("選択しているデータがありません。");
                return;
            }
            int _iNodeNo = int.Parse(listView.SelectedItems[0].SubItems[0].Text);
            listView.Items.Clear();
            // After a search the index is the filtered one; the relisted rows hold every member.
            XmlNode _xNode = m_xNodeList.Item(_iNodeNo);
            m_xNodeList.Item(_iNodeNo).SelectSingleNode("Name").InnerText = TxtName.Text;
            m_xNodeList.Item(_iNodeNo).SelectSingleNode("Id").InnerText = TxtId.Text;
            m_xNodeList.Item(_iNodeNo).SelectSingleNode("Adrs").InnerText = TxtAdrs.Text;
            m_xNodeList.Item(_iNodeNo).SelectSingleNode("Auto").InnerText = CmbAuto.Text;
            // GetXmlData4List replaces m_xNodeList, which is why the node was kept in _xNode
            // beforehand.
            GetXmlData4List();
            // Counting the preceding Member siblings gives the node's position in the full
            // relisted order. For example, a member that is third in the file but row 0 of a
            // search gets 2, so row 2 is selected.
            _iNodeNo = _xNode.SelectNodes("preceding-sibling::Member").Count;
            listView.Items[_iNodeNo].Selected = true;
            listView.EnsureVisible(_iNodeNo);
            
        }

        /// <summary>
        /// Asks for confirmation with No as the default, removes the selected member's node from
        /// the document, clears the entry fields and relists every member.
        /// </summary>
        private void DeleteAction()
        {
            if (listView.SelectedItems.Count == 0)
            {
                MessageBox.Show("選択しているデータがありません。");
                return;
            }
            if (MessageBox.Show("削除してもよろしいですか？", "確認メッセージ",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            // The hidden first column is the index into m_xNodeList, and it stays correct after
            // column sorting.
            int _iNodeNo = int.Parse(listView.SelectedItems[0].SubItems[0].Text);
            listView.Items.Clear();
            // With a row selected the list is not empty, so Item(0) exists, and its parent is the
            // shared Members root.
            m_xNodeList.Item(0).ParentNode.RemoveChild(m_xNodeList.Item(_iNodeNo));
            InitialEntryControl();
            GetXmlData4List();
        }

        /// <summary>
        /// Filters by an exact, whole-value match on Name, and an empty box lists everyone again.
        /// Row numbers restart at 0 for the matches, so later update, delete and bulk send work on
        /// the filtered m_xNodeList.
        /// </summary>
        private void SearchAction()
        {
            listView.Items.Clear();
            
            if (TxtSearch.Text.Equals(""))
            {
                m_xNodeList = document.SelectNodes("Members/Member");
            }
            else
            {
                // The name goes through ToXPathLiteral so that quotes in it cannot break the
                // expression.
                m_xNodeList = document.SelectNodes("Members/Member[./Name=" + ToXPathLiteral(TxtSearch.Text) + "]");
            }
            for (int i = 0; i < m_xNodeList.Count; i++)
            {
                string[] aStrInfo = {i.ToString(),
                        m_xNodeList.Item(i).SelectSingleNode("Name").InnerText,
                        m_xNodeList.Item(i).SelectSingleNode("Id").InnerText,
                        m_xNodeList.Item(i).SelectSingleNode("Adrs").InnerText,
                        m_xNodeList.Item(i).SelectSingleNode("Auto").InnerText};
                listView.Items.Add(new ListViewItem(aStrInfo));
            }            
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape, so the value is wrapped in whichever quote it
        /// lacks. When it holds both kinds, it is split at each apostrophe and rejoined with
        /// concat; for example, O'Ri"a becomes concat('O', "'", 'Ri"a').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// Opens the site's home page and, if a sign-in field with id email is present, fills and
        /// submits it with info's credentials. It then opens the profile page for the Id in TxtId.
        /// When that field is absent, it goes straight to the profile.
        /// </summary>
        private void BtnViewMsgtoolStrip_Click(object sender, EventArgs e)
        {
            webBrowser.Navigate("https://mixi.jp/home.pl");
            WaitForLoad();
            HtmlElement he = webBrowser.Document.GetElementById("email");
            if (he != null)
            {
                // 「自分のＩＤ」をセットする
                he.InnerText = info.email;
                he = webBrowser.Document.GetElementById("password");
                // 「自分のパスワード」をセット
                he.InnerText = info.pass;

                // The page's first form is submitted, so the sign-in form must be the first form
                // on that page.
                webBrowser.Document.Forms[0].InvokeMember("submit");
                // The next Navigate would cancel the login, so it waits until the login has loaded.
                WaitForLoad();
            }
            webBrowser.Navigate("https://mixi.jp/show_friend.pl?id=" + TxtId.Text);
        
        }
        
        /// <summary>
        /// Opens the message page for the member in TxtId. It optionally fills the subject and body
        /// from the template fields and submits them, then optionally clicks the element with id
        /// yes. Answering No to the first question leaves the page for the user to fill in.
        /// </summary>
        private void BtnSendMsgtoolStrip_Click(object sender, EventArgs e)
        {
            webBrowser.Navigate("https://mixi.jp/send_message.pl?id=" + TxtId.Text + "&mode=from_show_friend");
            WaitForLoad();
            if (MessageBox.Show("メッセージをテンプレートに従って自動作成しますか？", "選択", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
            {
                HtmlElement her = webBrowser.Document.GetElementById("subject");
                if (her != null)
                {
                    //件名をセット
                    her.InnerText = TxtSubject.Text;
                    her = webBrowser.Document.GetElementById("body");
                    //本文をセット
                    her.InnerText = TxtMsg.Text;
                    //セットした件名と本文を送る。
                    webBrowser.Document.Forms[1].InvokeMember("submit");
                    // Waiting lets the page that follows the submit load, so the yes element is
                    // looked up on that page.
                    WaitForLoad();
                }

                // If no element with id yes is on the page, the null-conditional call does
                // nothing.
                if (MessageBox.Show("送信しますか？", "選択", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    //送信のバナーをクリックすると、送信開始ボタンを送る。
                    webBrowser.Document.GetElementById("yes")?.InvokeMember("click");
                }
            }

        }


        /// <summary>
        /// Runs the single-send steps for each member in m_xNodeList whose Auto is ○, so after a
        /// search only the matches are considered. Each such member gets its own prompts, and
        /// answering No to the first one skips that member.
        /// </summary>
        private void BtnAllSendtoolStrip_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < m_xNodeList.Count; i++)
            {
                if (m_xNodeList.Item(i).SelectSingleNode("Auto").InnerText == "○")
                {
                    webBrowser.Navigate("https://mixi.jp/send_message.pl?id=" + m_xNodeList.Item(i).SelectSingleNode("Id").InnerText + "&mode=from_show_friend");
                    WaitForLoad();
                    if (MessageBox.Show("メッセージをテンプレートに従って自動作成しますか？", "選択", MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        HtmlElement her = webBrowser.Document.GetElementById("subject");
                        if (her != null)
                        {
                            //件名をセット
                            her.InnerText = TxtSubject.Text;
                            her = webBrowser.Document.GetElementById("body");
                            //本文をセット
                            her.InnerText = TxtMsg.Text;
                            //セットした件名と本文を送る。
                            webBrowser.Document.Forms[1].InvokeMember("submit");
                            WaitForLoad();
                        }

                        if (MessageBox.Show("送信しますか？", "選択", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            //送信のバナーをクリックすると、送信開始ボタンを送る。
                            webBrowser.Document.GetElementById("yes")?.InvokeMember("click");
                            // The next member's Navigate would cancel the send, so it waits for it.
                            WaitForLoad();
                        }
                        // Pauses five seconds before moving to the next member; this happens only
                        // after the first prompt was answered Yes.
                        Thread.Sleep(5000);

                    }
                }
            }


        }




        /// <summary>
        /// Pumps messages until the page that the browser is loading is Complete, so that the next
        /// step finds the new page's elements.
        /// </summary>
        private void WaitForLoad()
        {
            // Returns only once ReadyState is Complete, with no time limit.
            do
            {
                Application.DoEvents();
            } while (webBrowser.ReadyState != WebBrowserReadyState.Complete);
        }

        /// <summary>
        /// Clears the name, Id and address but leaves CmbAuto unchanged.
        /// </summary>
        private void InitialEntryControl()
        {
            TxtName.Text = "";
            TxtId.Text = "";
            TxtAdrs.Text = "";
        }
        /// <summary>
        /// Close runs FrmMain_FormClosing, so the quit prompt can still cancel it.
        /// </summary>
        private void CloseAction()
        {
            Close();
        }





    }
}
