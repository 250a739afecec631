/*
 * Presents a borderless window of maintenance buttons, each running one database action through
 * Legacy2API and reporting the outcome in a message box. The reversal handlers share one pattern:
 * the super-password dialog, a Yes/No confirmation, setFormBusy(true), a NOLOCK query for the
 * newest matching ID, parameterized statements that update and delete rows, an activity entry,
 * then setFormBusy(false) and a message. The free-text box feeds both Execute, which sends the
 * text as a command, and Open Table, which shows a query in a table window, while the date picker
 * supplies the cut-off for the two invoicing handlers. Meta-update, clear stock, reset accounting
 * and clear products all end with Application.Exit after their message. Two flags, set by
 * modifier-key mouse actions on the info box and the date picker, are shared by those two handlers
 * and only lead to a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

using Newtonsoft.Json;
using Infrastructure.Common.Structs;
using SdlBase;
using Infrastructure.Common.Enums;

namespace Server
{
    /// <summary>
    /// Support window for running database commands, opening query results, editing configuration
    /// and reversing or clearing closes, stock, products and accounting data. Most destructive
    /// actions ask for the super password and then a Yes/No confirmation before touching the
    /// database.
    /// </summary>
    public class SulLordaliaSupport : Form
    {
        private Button CloseButton;
        private Button ConfigButton;
        private Button SQLButton;
        /// <summary>
        /// Holds the command text used by both Execute and Open Table. Its TextChanged handler
        /// switches both buttons on and off together.
        /// </summary>
        private RichTextBox SQLRichTextBox;
        private Label label1;
        /// <summary>
        /// Read-only. It is filled once in the constructor and also serves as the Alt+click target
        /// that sets the first flag.
        /// </summary>
        private TextBox PCNameTextBox;
        private Button buttonMetaUpdate;
        private Button TableButton;
        /// <summary>
        /// Supplies the cut-off for both invoicing handlers. Each of them rebuilds a date from its
        /// year, month and day, so any time of day is dropped.
        /// </summary>
        private DateTimePicker dateTimePickerHistory;
        private Button buttonRemoveLastDayEnd;
        private Button buttonRemoveLastMonthEnd;
        private Button ClearStockButton;
        private Button InvAllHistoryTransButton;
        private Button MBOResetButton;
        private Button DeleteLastCloseButton;
        private Button buttonCheckComms;
        /// <summary>
        /// Dispose releases this container only when it is not null.
        /// </summary>
        private System.ComponentModel.Container components;
        private Button devicesBtn;
        /// <summary>
        /// Set by an Alt+click on the computer info box. It is never cleared while the form is
        /// open.
        /// </summary>
        private Boolean mSkipExPwrd1;
        private Button buttonClearProducts;
        private Button buttonCheckRates;
        private Button buttonRecalcCloses;
        private Button buttonReverseLastStockClose;
        private Button buttonReverseLastGLRecon;
        private Button InvAllCancellationFeesButton;
        private Panel HeaderPanel;
        private Label FormHeader;
        /// <summary>
        /// Set by hovering over the history date picker while Ctrl+Alt is held. It is never cleared
        /// while the form is open.
        /// </summary>
        private Boolean mSkipExPwrd2;

        #region Constructor, Destructor

        /// <summary>
        /// Fills the computer info box with the machine name and one local address.
        /// </summary>
        public SulLordaliaSupport()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // Both flags start cleared. Only the two mouse handlers further down set them.
            mSkipExPwrd1 = mSkipExPwrd2 = false;

            // Starts from the first resolved address and switches to the first IPv4 one if there
            // is any. A host with only IPv6 addresses therefore shows its first IPv6 address.
            IPHostEntry IPHost = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress IPAddress = IPHost.AddressList[0];

            // Scans the addresses in the order the resolver returned them, so when two IPv4
            // addresses exist, the earlier one in AddressList is shown.
            for (int A = 0; A < IPHost.AddressList.Length; A++)
            {
                if (IPHost.AddressList[A].AddressFamily == AddressFamily.InterNetwork)
                {
                    IPAddress = IPHost.AddressList[A];
                    break;
                }
            }

            // The box reads as the machine name, two spaces, a dash, two spaces, then the chosen
            // address in parentheses. The address's ToString supplies its text form.
            PCNameTextBox.Text = Environment.MachineName + "  -  (" + IPAddress + ")";
        }

        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose call and not on the
            // finalizer path, where disposing is false.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base Form then disposes its child controls and its window handle.
            base.Dispose(disposing);
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            CloseButton = new Button();
            ConfigButton = new Button();
            SQLButton = new Button();
            SQLRichTextBox = new RichTextBox();
            label1 = new Label();
            PCNameTextBox = new TextBox();
            buttonMetaUpdate = new Button();
            TableButton = new Button();
            dateTimePickerHistory = new DateTimePicker();
            buttonRemoveLastDayEnd = new Button();
            buttonRemoveLastMonthEnd = new Button();
            ClearStockButton = new Button();
            InvAllHistoryTransButton = new Button();
            MBOResetButton = new Button();
            DeleteLastCloseButton = new Button();
            buttonCheckComms = new Button();
            devicesBtn = new Button();
            buttonClearProducts = new Button();
            buttonCheckRates = new Button();
            buttonRecalcCloses = new Button();
            buttonReverseLastStockClose = new Button();
            buttonReverseLastGLRecon = new Button();
            InvAllCancellationFeesButton = new Button();
            HeaderPanel = new Panel();
            FormHeader = new Label();
            HeaderPanel.SuspendLayout();
            SuspendLayout();
            // 
            // CloseButton
            // 
            CloseButton.Anchor = AnchorStyles.None;
            CloseButton.BackColor = Color.FromArgb(52, 149, 239);
            CloseButton.DialogResult = DialogResult.Cancel;
            CloseButton.FlatAppearance.BorderSize = 0;
            CloseButton.FlatStyle = FlatStyle.Flat;
            CloseButton.ForeColor = Color.White;
            CloseButton.ImeMode = ImeMode.NoControl;
            CloseButton.Location = new Point(532, 536);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new Size(109, 26);
            CloseButton.TabIndex = 10;
            CloseButton.Text = "Close";
            CloseButton.UseVisualStyleBackColor = false;
            CloseButton.Click += new EventHandler(CloseButton_Click);
            // 
            // ConfigButton
            // 
            ConfigButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            ConfigButton.BackColor = Color.FromArgb(52, 149, 239);
            ConfigButton.FlatAppearance.BorderSize = 0;
            ConfigButton.FlatStyle = FlatStyle.Flat;
            ConfigButton.ForeColor = Color.White;
            ConfigButton.ImeMode = ImeMode.NoControl;
            ConfigButton.Location = new Point(6, 518);
            ConfigButton.Name = "ConfigButton";
            ConfigButton.Size = new Size(100, 44);
            ConfigButton.TabIndex = 9;
            ConfigButton.Text = "Edit Config";
            ConfigButton.UseVisualStyleBackColor = false;
            ConfigButton.Click += new EventHandler(ConfigButton_Click);
            // 
            // SQLButton
            // 
            SQLButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            SQLButton.AutoSize = true;
            SQLButton.BackColor = Color.FromArgb(52, 149, 239);
            SQLButton.Enabled = false;
            SQLButton.FlatAppearance.BorderSize = 0;
            SQLButton.FlatStyle = FlatStyle.Flat;
            SQLButton.ForeColor = Color.White;
            SQLButton.ImeMode = ImeMode.NoControl;
            SQLButton.Location = new Point(6, 334);
            SQLButton.Name = "SQLButton";
            SQLButton.Size = new Size(100, 26);
            SQLButton.TabIndex = 1;
            SQLButton.Text = "Execute";
            SQLButton.UseVisualStyleBackColor = false;
            SQLButton.Click += new EventHandler(SQLButton_Click);
            // 
            // SQLRichTextBox
            // 
            SQLRichTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            SQLRichTextBox.Location = new Point(6, 69);
            SQLRichTextBox.Name = "SQLRichTextBox";
            SQLRichTextBox.Size = new Size(632, 259);
            SQLRichTextBox.TabIndex = 0;
            SQLRichTextBox.Text = "";
            SQLRichTextBox.TextChanged += new EventHandler(SQLRichTextBox_TextChanged);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point);
            label1.ForeColor = Color.Black;
            label1.Location = new Point(12, 46);
            label1.Name = "label1";
            label1.Size = new Size(94, 13);
            label1.TabIndex = 7;
            label1.Text = "Computer Info :";
            // 
            // PCNameTextBox
            // 
            PCNameTextBox.BackColor = Color.White;
            PCNameTextBox.Location = new Point(105, 42);
            PCNameTextBox.Name = "PCNameTextBox";
            PCNameTextBox.ReadOnly = true;
            PCNameTextBox.Size = new Size(380, 22);
            PCNameTextBox.TabIndex = 10;
            PCNameTextBox.MouseClick += new MouseEventHandler(PCNameTextBox_MouseClick);
            // 
            // buttonMetaUpdate
            // 
            buttonMetaUpdate.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonMetaUpdate.BackColor = Color.FromArgb(52, 149, 239);
            buttonMetaUpdate.FlatAppearance.BorderSize = 0;
            buttonMetaUpdate.FlatStyle = FlatStyle.Flat;
            buttonMetaUpdate.ForeColor = Color.White;
            buttonMetaUpdate.ImeMode = ImeMode.NoControl;
            buttonMetaUpdate.Location = new Point(6, 466);
            buttonMetaUpdate.Name = "buttonMetaUpdate";
            buttonMetaUpdate.Size = new Size(100, 46);
            buttonMetaUpdate.TabIndex = 7;
            buttonMetaUpdate.Text = "Meta-Update";
            buttonMetaUpdate.UseVisualStyleBackColor = false;
            buttonMetaUpdate.Click += new EventHandler(buttonMetaUpdate_Click);
            // 
            // TableButton
            // 
            TableButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            TableButton.AutoSize = true;
            TableButton.BackColor = Color.FromArgb(52, 149, 239);
            TableButton.Enabled = false;
            TableButton.FlatAppearance.BorderSize = 0;
            TableButton.FlatStyle = FlatStyle.Flat;
            TableButton.ForeColor = Color.White;
            TableButton.ImeMode = ImeMode.NoControl;
            TableButton.Location = new Point(112, 334);
            TableButton.Name = "TableButton";
            TableButton.Size = new Size(100, 26);
            TableButton.TabIndex = 2;
            TableButton.Text = "Open Table";
            TableButton.UseVisualStyleBackColor = false;
            TableButton.Click += new EventHandler(TableButton_Click);
            // 
            // dateTimePickerHistory
            // 
            dateTimePickerHistory.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            dateTimePickerHistory.CustomFormat = "dd MMMM yyyy";
            dateTimePickerHistory.Format = DateTimePickerFormat.Custom;
            dateTimePickerHistory.Location = new Point(324, 490);
            dateTimePickerHistory.Name = "dateTimePickerHistory";
            dateTimePickerHistory.Size = new Size(161, 22);
            dateTimePickerHistory.TabIndex = 3;
            dateTimePickerHistory.MouseHover += new EventHandler(dateTimePickerHistory_MouseHover);
            // 
            // buttonRemoveLastDayEnd
            // 
            buttonRemoveLastDayEnd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonRemoveLastDayEnd.BackColor = Color.FromArgb(52, 149, 239);
            buttonRemoveLastDayEnd.FlatAppearance.BorderSize = 0;
            buttonRemoveLastDayEnd.FlatStyle = FlatStyle.Flat;
            buttonRemoveLastDayEnd.ForeColor = Color.White;
            buttonRemoveLastDayEnd.Location = new Point(112, 366);
            buttonRemoveLastDayEnd.Name = "buttonRemoveLastDayEnd";
            buttonRemoveLastDayEnd.Size = new Size(100, 44);
            buttonRemoveLastDayEnd.TabIndex = 5;
            buttonRemoveLastDayEnd.Text = "Reverse Last Day-end";
            buttonRemoveLastDayEnd.UseVisualStyleBackColor = false;
            buttonRemoveLastDayEnd.Click += new EventHandler(buttonRemoveLastDayEnd_Click);
            // 
            // buttonRemoveLastMonthEnd
            // 
            buttonRemoveLastMonthEnd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonRemoveLastMonthEnd.BackColor = Color.FromArgb(52, 149, 239);
            buttonRemoveLastMonthEnd.FlatAppearance.BorderSize = 0;
            buttonRemoveLastMonthEnd.FlatStyle = FlatStyle.Flat;
            buttonRemoveLastMonthEnd.ForeColor = Color.White;
            buttonRemoveLastMonthEnd.ImeMode = ImeMode.NoControl;
            buttonRemoveLastMonthEnd.Location = new Point(218, 366);
            buttonRemoveLastMonthEnd.Name = "buttonRemoveLastMonthEnd";
            buttonRemoveLastMonthEnd.Size = new Size(100, 44);
            buttonRemoveLastMonthEnd.TabIndex = 6;
            buttonRemoveLastMonthEnd.Text = "Reverse Last Month-end";
            buttonRemoveLastMonthEnd.UseVisualStyleBackColor = false;
            buttonRemoveLastMonthEnd.Click += new EventHandler(buttonRemoveLastMonthEnd_Click);
            // 
            // ClearStockButton
            // 
            ClearStockButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            ClearStockButton.BackColor = Color.FromArgb(52, 149, 239);
            ClearStockButton.FlatAppearance.BorderSize = 0;
            ClearStockButton.FlatStyle = FlatStyle.Flat;
            ClearStockButton.ForeColor = Color.White;
            ClearStockButton.ImeMode = ImeMode.NoControl;
            ClearStockButton.Location = new Point(112, 518);
            ClearStockButton.Name = "ClearStockButton";
            ClearStockButton.Size = new Size(100, 44);
            ClearStockButton.TabIndex = 12;
            ClearStockButton.Text = "Clear All Stock";
            ClearStockButton.UseVisualStyleBackColor = false;
            ClearStockButton.Click += new EventHandler(ClearStockButton_Click);
            // 
            // InvAllHistoryTransButton
            // 
            InvAllHistoryTransButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            InvAllHistoryTransButton.BackColor = Color.FromArgb(52, 149, 239);
            InvAllHistoryTransButton.Cursor = Cursors.Default;
            InvAllHistoryTransButton.FlatAppearance.BorderSize = 0;
            InvAllHistoryTransButton.FlatStyle = FlatStyle.Flat;
            InvAllHistoryTransButton.ForeColor = Color.White;
            InvAllHistoryTransButton.ImeMode = ImeMode.NoControl;
            InvAllHistoryTransButton.Location = new Point(324, 518);
            InvAllHistoryTransButton.Name = "InvAllHistoryTransButton";
            InvAllHistoryTransButton.Size = new Size(161, 44);
            InvAllHistoryTransButton.TabIndex = 13;
            InvAllHistoryTransButton.Text = "Invoice All History Transactions";
            InvAllHistoryTransButton.UseVisualStyleBackColor = false;
            InvAllHistoryTransButton.Click += new EventHandler(InvAllHistoryTransButton_Click);
            // 
            // MBOResetButton
            // 
            MBOResetButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            MBOResetButton.BackColor = Color.FromArgb(52, 149, 239);
            MBOResetButton.FlatAppearance.BorderSize = 0;
            MBOResetButton.FlatStyle = FlatStyle.Flat;
            MBOResetButton.ForeColor = Color.White;
            MBOResetButton.ImeMode = ImeMode.NoControl;
            MBOResetButton.Location = new Point(112, 466);
            MBOResetButton.Name = "MBOResetButton";
            MBOResetButton.Size = new Size(100, 46);
            MBOResetButton.TabIndex = 14;
            MBOResetButton.Text = "Reset Accounting";
            MBOResetButton.UseVisualStyleBackColor = false;
            MBOResetButton.Click += new EventHandler(MBOResetButton_Click);
            // 
            // DeleteLastCloseButton
            // 
            DeleteLastCloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            DeleteLastCloseButton.BackColor = Color.FromArgb(52, 149, 239);
            DeleteLastCloseButton.FlatAppearance.BorderSize = 0;
            DeleteLastCloseButton.FlatStyle = FlatStyle.Flat;
            DeleteLastCloseButton.ForeColor = Color.White;
            DeleteLastCloseButton.ImeMode = ImeMode.NoControl;
            DeleteLastCloseButton.Location = new Point(112, 416);
            DeleteLastCloseButton.Name = "DeleteLastCloseButton";
            DeleteLastCloseButton.Size = new Size(100, 44);
            DeleteLastCloseButton.TabIndex = 15;
            DeleteLastCloseButton.Text = "Reverse Last Close";
            DeleteLastCloseButton.UseVisualStyleBackColor = false;
            DeleteLastCloseButton.Click += new EventHandler(DeleteLastCloseButton_Click);
            // 
            // buttonCheckComms
            // 
            buttonCheckComms.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonCheckComms.BackColor = Color.FromArgb(52, 149, 239);
            buttonCheckComms.FlatAppearance.BorderSize = 0;
            buttonCheckComms.FlatStyle = FlatStyle.Flat;
            buttonCheckComms.ForeColor = Color.White;
            buttonCheckComms.ImeMode = ImeMode.NoControl;
            buttonCheckComms.Location = new Point(6, 366);
            buttonCheckComms.Name = "buttonCheckComms";
            buttonCheckComms.Size = new Size(100, 44);
            buttonCheckComms.TabIndex = 16;
            buttonCheckComms.Text = "Check Comms";
            buttonCheckComms.UseVisualStyleBackColor = false;
            buttonCheckComms.Click += new EventHandler(buttonCheckComms_Click);
            // 
            // devicesBtn
            // 
            devicesBtn.Anchor = AnchorStyles.None;
            devicesBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            devicesBtn.BackColor = Color.FromArgb(52, 149, 239);
            devicesBtn.FlatAppearance.BorderSize = 0;
            devicesBtn.FlatStyle = FlatStyle.Flat;
            devicesBtn.ForeColor = Color.White;
            devicesBtn.ImeMode = ImeMode.NoControl;
            devicesBtn.Location = new Point(532, 39);
            devicesBtn.Name = "devicesBtn";
            devicesBtn.Size = new Size(105, 26);
            devicesBtn.TabIndex = 18;
            devicesBtn.Text = "Devices";
            devicesBtn.UseVisualStyleBackColor = false;
            devicesBtn.Click += new EventHandler(devicesBtn_Click);
            // 
            // buttonClearProducts
            // 
            buttonClearProducts.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonClearProducts.BackColor = Color.FromArgb(52, 149, 239);
            buttonClearProducts.FlatAppearance.BorderSize = 0;
            buttonClearProducts.FlatStyle = FlatStyle.Flat;
            buttonClearProducts.ForeColor = Color.White;
            buttonClearProducts.ImeMode = ImeMode.NoControl;
            buttonClearProducts.Location = new Point(218, 518);
            buttonClearProducts.Name = "buttonClearProducts";
            buttonClearProducts.Size = new Size(100, 44);
            buttonClearProducts.TabIndex = 19;
            buttonClearProducts.Text = "Clear Products";
            buttonClearProducts.UseVisualStyleBackColor = false;
            buttonClearProducts.Click += new EventHandler(buttonClearProducts_Click);
            // 
            // buttonCheckRates
            // 
            buttonCheckRates.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonCheckRates.BackColor = Color.FromArgb(52, 149, 239);
            buttonCheckRates.FlatAppearance.BorderSize = 0;
            buttonCheckRates.FlatStyle = FlatStyle.Flat;
            buttonCheckRates.ForeColor = Color.White;
            buttonCheckRates.Location = new Point(6, 416);
            buttonCheckRates.Name = "buttonCheckRates";
            buttonCheckRates.Size = new Size(100, 44);
            buttonCheckRates.TabIndex = 20;
            buttonCheckRates.Text = "Check Rates";
            buttonCheckRates.UseVisualStyleBackColor = false;
            buttonCheckRates.Click += new EventHandler(buttonCheckRates_Click);
            // 
            // buttonRecalcCloses
            // 
            buttonRecalcCloses.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonRecalcCloses.BackColor = Color.FromArgb(52, 149, 239);
            buttonRecalcCloses.FlatAppearance.BorderSize = 0;
            buttonRecalcCloses.FlatStyle = FlatStyle.Flat;
            buttonRecalcCloses.ForeColor = Color.White;
            buttonRecalcCloses.ImeMode = ImeMode.NoControl;
            buttonRecalcCloses.Location = new Point(218, 466);
            buttonRecalcCloses.Name = "buttonRecalcCloses";
            buttonRecalcCloses.Size = new Size(100, 46);
            buttonRecalcCloses.TabIndex = 21;
            buttonRecalcCloses.Text = "Recalc Closes";
            buttonRecalcCloses.UseVisualStyleBackColor = false;
            buttonRecalcCloses.Click += new EventHandler(buttonRecalcCloses_Click);
            // 
            // buttonReverseLastStockClose
            // 
            buttonReverseLastStockClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonReverseLastStockClose.BackColor = Color.FromArgb(52, 149, 239);
            buttonReverseLastStockClose.FlatAppearance.BorderSize = 0;
            buttonReverseLastStockClose.FlatStyle = FlatStyle.Flat;
            buttonReverseLastStockClose.ForeColor = Color.White;
            buttonReverseLastStockClose.ImeMode = ImeMode.NoControl;
            buttonReverseLastStockClose.Location = new Point(218, 416);
            buttonReverseLastStockClose.Name = "buttonReverseLastStockClose";
            buttonReverseLastStockClose.Size = new Size(100, 44);
            buttonReverseLastStockClose.TabIndex = 22;
            buttonReverseLastStockClose.Text = "Reverse Last Stock Close";
            buttonReverseLastStockClose.UseVisualStyleBackColor = false;
            buttonReverseLastStockClose.Click += new EventHandler(buttonReverseLastStockClose_Click);
            // 
            // buttonReverseLastGLRecon
            // 
            buttonReverseLastGLRecon.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonReverseLastGLRecon.BackColor = Color.FromArgb(52, 149, 239);
            buttonReverseLastGLRecon.FlatAppearance.BorderSize = 0;
            buttonReverseLastGLRecon.FlatStyle = FlatStyle.Flat;
            buttonReverseLastGLRecon.ForeColor = Color.White;
            buttonReverseLastGLRecon.Location = new Point(324, 366);
            buttonReverseLastGLRecon.Name = "buttonReverseLastGLRecon";
            buttonReverseLastGLRecon.Size = new Size(161, 44);
            buttonReverseLastGLRecon.TabIndex = 23;
            buttonReverseLastGLRecon.Text = "Reverse Last GL Reconciliation";
            buttonReverseLastGLRecon.UseVisualStyleBackColor = false;
            buttonReverseLastGLRecon.Click += new EventHandler(buttonReverseLastGLRecon_Click);
            // 
            // InvAllCancellationFeesButton
            // 
            InvAllCancellationFeesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            InvAllCancellationFeesButton.BackColor = Color.FromArgb(52, 149, 239);
            InvAllCancellationFeesButton.FlatAppearance.BorderSize = 0;
            InvAllCancellationFeesButton.FlatStyle = FlatStyle.Flat;
            InvAllCancellationFeesButton.ForeColor = Color.White;
            InvAllCancellationFeesButton.Location = new Point(324, 416);
            InvAllCancellationFeesButton.Name = "InvAllCancellationFeesButton";
            InvAllCancellationFeesButton.Size = new Size(161, 44);
            InvAllCancellationFeesButton.TabIndex = 24;
            InvAllCancellationFeesButton.Text = "Invoice All Cancellation Fees";
            InvAllCancellationFeesButton.UseVisualStyleBackColor = false;
            InvAllCancellationFeesButton.Click += new EventHandler(InvAllCancellationFeesButton_Click);
            // 
            // HeaderPanel
            // 
            HeaderPanel.BackColor = Color.FromArgb(25, 118, 210);
            HeaderPanel.BorderStyle = BorderStyle.FixedSingle;
            HeaderPanel.Controls.Add(FormHeader);
            HeaderPanel.Dock = DockStyle.Top;
            HeaderPanel.ForeColor = Color.FromArgb(25, 118, 210);
            HeaderPanel.Location = new Point(0, 0);
            HeaderPanel.MaximumSize = new Size(1000, 64);
            HeaderPanel.MinimumSize = new Size(600, 30);
            HeaderPanel.Name = "HeaderPanel";
            HeaderPanel.Size = new Size(649, 31);
            HeaderPanel.TabIndex = 114;
            // 
            // FormHeader
            // 
            FormHeader.AutoSize = true;
            FormHeader.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            FormHeader.ForeColor = Color.White;
            FormHeader.Location = new Point(5, 5);
            FormHeader.Name = "FormHeader";
            FormHeader.Size = new Size(133, 21);
            FormHeader.TabIndex = 3;
            FormHeader.Text = "Lordalia Support";
            FormHeader.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // SulLordaliaSupport
            // 
            ClientSize = new Size(649, 574);
            ControlBox = false;
            Controls.Add(HeaderPanel);
            Controls.Add(buttonReverseLastGLRecon);
            Controls.Add(InvAllCancellationFeesButton);
            Controls.Add(buttonReverseLastStockClose);
            Controls.Add(buttonRecalcCloses);
            Controls.Add(buttonCheckRates);
            Controls.Add(buttonClearProducts);
            Controls.Add(devicesBtn);
            Controls.Add(buttonCheckComms);
            Controls.Add(DeleteLastCloseButton);
            Controls.Add(MBOResetButton);
            Controls.Add(InvAllHistoryTransButton);
            Controls.Add(ClearStockButton);
            Controls.Add(PCNameTextBox);
            Controls.Add(label1);
            Controls.Add(buttonRemoveLastDayEnd);
            Controls.Add(buttonRemoveLastMonthEnd);
            Controls.Add(ConfigButton);
            Controls.Add(CloseButton);
            Controls.Add(TableButton);
            Controls.Add(buttonMetaUpdate);
            Controls.Add(SQLButton);
            Controls.Add(dateTimePickerHistory);
            Controls.Add(SQLRichTextBox);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(5);
            MaximizeBox = false;
            MaximumSize = new Size(1195, 791);
            MinimizeBox = false;
            MinimumSize = new Size(450, 300);
            Name = "SulLordaliaSupport";
            StartPosition = FormStartPosition.CenterScreen;
            HeaderPanel.ResumeLayout(false);
            HeaderPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        #region Form Events
        #region Buttons Events
        #region CloseButton_Click(sender, e)
        /// <summary>
        /// CloseButton also has DialogResult.Cancel, so closing the form this way reports Cancel to
        /// a caller using ShowDialog.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            // When the form is shown with ShowDialog, Close hides it and returns control to the
            // caller. The caller then decides when to dispose it.
            Close();
        }
        #endregion
        #region SQLRichTextBox_TextChanged(sender, e)
        /// <summary>
        /// Keeps Execute and Open Table disabled while the box holds only whitespace. Both handlers
        /// also trim the text before using it.
        /// </summary>
        private void SQLRichTextBox_TextChanged(object sender, EventArgs e)
        {
            // Both buttons are set in one chained assignment, so they share the same enabled state
            // after every edit of the text.
            SQLButton.Enabled = TableButton.Enabled = SQLRichTextBox.Text.Trim().Length > 0;
        }
        #endregion
        #region ConfigButton_Click(sender, e)
        /// <summary>
        /// Opens the config file one folder above the executable's folder, in Notepad.
        /// </summary>
        private void ConfigButton_Click(object sender, EventArgs e)
{
            // Path.Combine keeps the ".." segment as it is, so the argument reads as the startup
            // folder followed by a parent step and the file name, and Windows resolves the parent
            // folder when Notepad opens the file.
            System.Diagnostics.Process.Start("notepad.exe", Path.Combine(Application.StartupPath, "..") + @"\LordaliaConfig.json");
        }
        #endregion
        #region SQLButton_Click(sender, e)
        /// <summary>
        /// Runs the whole text box as a single command after the execute password is accepted. An
        /// activity entry is written only when the command returns without throwing.
        /// </summary>
        private void SQLButton_Click(object sender, EventArgs e)
        {
            {
                // No ShowDialog call is made here. Accepted is read straight after construction,
                // and the extra braces keep U scoped to this check.
                SupportExecutePassword U = new SupportExecutePassword();
                if (!U.Accepted) { return; }
            }

            // Re-checks for empty text because the password dialog comes first.
            if (SQLRichTextBox.Text.Trim().Length <= 0) { return; }

            try
            {
                // Busy state is set inside the try, so the catch below can restore the controls
                // when the command fails.
                setFormBusy(true);
                // The trimmed text is sent as it is, so several statements in the box are sent
                // together.
                Legacy2API.SetDataSet1(SQLRichTextBox.Text.Trim());
                // This call is reached only after SetDataSet1 returns normally. Every AddActivity
                // call in this form passes -1 as its third argument.
                Legacy2API.AddActivity("SQL Command executed from Lordalia Support", ActivityCategory.System, -1, Cache.ActiveUserID);
                // Controls are re-enabled before the message box, so the form is usable as soon as
                // OK is pressed.
                setFormBusy(false);
                MessageBox.Show(this, SdlResources.getValue("strStateExeSucc"), SdlResources.getValue("strSQLCom"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception Ex)
            {
                // Restores the controls before the error text is shown. The error uses the same
                // Information icon and caption as the success case.
                setFormBusy(false);
                MessageBox.Show(this, Ex.Message, SdlResources.getValue("strSQLCom"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion
        #region buttonMetaUpdate_Click(sender, e)
        /// <summary>
        /// Loads the database scripts, applies them, then exits the application so it restarts with
        /// the updated schema.
        /// </summary>
        private void buttonMetaUpdate_Click(object sender, EventArgs e)
        {
            // The super-password dialog is modal, so passwordAccepted is read only after the
            // dialog has closed.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // Scripts are loaded before the form is disabled. If loading throws, the form stays
            // usable and no script has been applied.
            List<DBScriptInfo> SI = Legacy2API.LoadDBScripts();

            // The form is disabled directly here instead of through setFormBusy. If DoMetaUpdate
            // throws, the form stays disabled with the wait cursor.
            Enabled = false;
            Cursor = Cursors.WaitCursor;
            Legacy2API.DoMetaUpdate(SI);
            Enabled = true;
            Cursor = Cursors.Default;

            // Two resource strings are joined with a blank line between them, and the caption is
            // the fixed product name.
            MessageBox.Show(this, SdlResources.getValue("strMetaUpdate") + "\n\n" + SdlResources.getValue("strRestartSem"), "Lordalia");
            // Application.Exit closes every open form and ends the message loops, so nothing after
            // this handler runs in this session.
            Application.Exit();
        }
        #endregion
        #region TableButton_Click(sender, e)
        /// <summary>
        /// Opens the text as a query in a table window. The keyword check runs before the password
        /// prompt, so a blocked statement never asks for a password.
        /// </summary>
        private void TableButton_Click(object sender, EventArgs e)
        {
            // The text is split on single spaces only. Any word equal to DELETE, UPDATE or INSERT,
            // ignoring case, blocks it.
            if (SQLRichTextBox.Text.Trim().Split(' ').ToList().Any(W => string.Compare(W, "DELETE", StringComparison.CurrentCultureIgnoreCase) == 0 || string.Compare(W, "UPDATE", StringComparison.CurrentCultureIgnoreCase) == 0 || string.Compare(W, "INSERT", StringComparison.CurrentCultureIgnoreCase) == 0))
            {
                // For example, "select * from x" passes this check, while "delete from x" or
                // "Update x set a=1" is stopped here, before any password prompt.
                MessageBox.Show(this, "Only Select Statements are Allowed !!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            {
                // Same construct-then-check gate as in SQLButton_Click, scoped by braces so U is
                // not visible afterwards.
                SupportExecutePassword U = new SupportExecutePassword();
                if (!U.Accepted) { return; }
            }

            // The untrimmed text is passed on, unlike in SQLButton_Click.
            SuhTableForm SQLFrm = new SuhTableForm(SQLRichTextBox.Text);
            // The table window is modal and owned by this form, which stays blocked until that
            // window closes.
            SQLFrm.ShowDialog(this);
        }
        #endregion
        #region buttonRemoveLastDayEnd_Click(sender, e)
        /// <summary>
        /// Undoes the newest day end (highest SalesReconID). It detaches its transactions, deletes
        /// the recon and its closing stock rows, and sets the sequence back so the same ID is
        /// issued again.
        /// </summary>
        private void buttonRemoveLastDayEnd_Click(object sender, EventArgs e)
        {
            // Same super-password gate as the other reversal and clearing handlers. Cancelling or
            // failing it returns before any question is asked.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // Any answer other than Yes leaves the data untouched.
            if (MessageBox.Show(this, "Are you sure you want to permanently reverse the last day end ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // Busy is set before the try. Every exit inside the try below, including the
            // exported-day-end return, sets busy back to false.
            setFormBusy(true);

            // Stays at -1 when the table is empty, which falls through to the "No day ends were
            // found" message.
            Int32 LastDayEnd = -1;

            try
            {
                // Reads with NOLOCK, so it does not wait on locks, and fetches only the ID of the
                // row with the highest SalesReconID.
                DataTable DT1 = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1("SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconID DESC").Result);

                if (DT1.Rows.Count > 0)
                {
                    // SQLGetId turns the raw cell value into an Int32. The check below needs that
                    // value to be positive.
                    LastDayEnd = SdlDB.SQLGetId(DT1.Rows[0].ItemArray[0]);
                }

                // An ID of 0 or below is handled like an empty table and reaches the "No day ends
                // were found" branch.
                if (LastDayEnd > 0)
                {
                    // The ID is an Int32 joined into the query text, so only its digits, and a
                    // sign if it had one, reach the SQL.
                    DataTable DT2 = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1("SELECT DateExported FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + LastDayEnd.ToString()).Result);

                    // A non-null DateExported means the day end has been exported, and the
                    // reversal stops before anything is changed.
                    if (DT2.Rows.Cast<DataRow>().Any(D => D.ItemArray[0] != System.DBNull.Value))
                    {
                        MessageBox.Show(this, "The last Day End can't be reversed because it has already been exported!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Busy is cleared after the message in this branch. The success path
                        // clears it before its message.
                        setFormBusy(false);
                        return;
                    }

                    // One parameter list is reused by all seven statements below, each of which
                    // matches on @SalesReconID.
                    List<DBParamOLD> PL = new List<DBParamOLD>();
                    DBParamOLD PI = new DBParamOLD();

                    PI.Name = "@SalesReconID";
                    PI.DBType = DbType.Int32;
                    // The parameter value is carried as JSON text. For example, ID 57 is sent as
                    // "57".
                    PI.Value = JsonConvert.SerializeObject(LastDayEnd);
                    PL.Add(PI);

                    // The transaction links are cleared before the recon row is deleted, so no
                    // transaction is left pointing at a deleted ID.
                    Legacy2API.SetDataSet2("UPDATE SdTransactions SET SalesReconID = NULL WHERE SalesReconID = @SalesReconID", PL);
                    // The debtors and in-house day-end columns use 0 rather than NULL to mean that
                    // no day end is set.
                    Legacy2API.SetDataSet2("UPDATE SdTransactions SET Debtors_DayEnd = 0 WHERE Debtors_DayEnd = @SalesReconID", PL);
                    Legacy2API.SetDataSet2("UPDATE SdTransactions SET InHouse_DayEnd = 0 WHERE InHouse_DayEnd = @SalesReconID", PL);
                    Legacy2API.SetDataSet2("UPDATE SdTransactions SET Reversed_SalesReconID = NULL WHERE Reversed_SalesReconID = @SalesReconID", PL);
                    Legacy2API.SetDataSet2("DELETE FROM SdSalesRecon WHERE SalesReconID = @SalesReconID", PL);
                    // NextValue is set to the removed ID. After reversing day end 57, the next day
                    // end is numbered 57 again.
                    Legacy2API.SetDataSet2("UPDATE SsSequences SET NextValue = @SalesReconID WHERE TableName = 'SdSalesRecon'", PL);
                    Legacy2API.SetDataSet2("DELETE FROM SdClosingStock WHERE DayEndID = @SalesReconID", PL);

                    // Only when the first day end is reversed, rows tagged with ID -2 are cleared
                    // and deleted as well, using the same steps. The sequence is not changed for
                    // them.
                    if (LastDayEnd == 1)
                    {
                        // A fresh list and parameter are built, so the -2 value does not alter the
                        // list used by the statements above.
                        PL = new List<DBParamOLD>();
                        PI = new DBParamOLD();

                        PI.Name = "@SalesReconID";
                        PI.DBType = DbType.Int32;
                        // The explicit Int32 cast makes the value serialize as the integer text
                        // "-2".
                        PI.Value = JsonConvert.SerializeObject((Int32)(-2));
                        PL.Add(PI);

                        Legacy2API.SetDataSet2("UPDATE SdTransactions SET SalesReconID = NULL WHERE SalesReconID = @SalesReconID", PL);
                        Legacy2API.SetDataSet2("UPDATE SdTransactions SET Debtors_DayEnd = 0 WHERE Debtors_DayEnd = @SalesReconID", PL);
                        Legacy2API.SetDataSet2("UPDATE SdTransactions SET InHouse_DayEnd = 0 WHERE InHouse_DayEnd = @SalesReconID", PL);
                        Legacy2API.SetDataSet2("UPDATE SdTransactions SET Reversed_SalesReconID = NULL WHERE Reversed_SalesReconID = @SalesReconID", PL);
                        Legacy2API.SetDataSet2("DELETE FROM SdSalesRecon WHERE SalesReconID = @SalesReconID", PL);
                        Legacy2API.SetDataSet2("DELETE FROM SdClosingStock WHERE DayEndID = @SalesReconID", PL);
                    }

                    // The log text names the removed ID. For example, reversing ID 57 logs "Day
                    // end #57 was reversed".
                    Legacy2API.AddActivity("Day end #" + LastDayEnd.ToString() + " was reversed", ActivityCategory.System, -1, Cache.ActiveUserID);
                    setFormBusy(false);
                    MessageBox.Show(this, "Last Day End successfully reversed ! ", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    setFormBusy(false);
                    MessageBox.Show(this, "No day ends were found", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception Ex)
            {
                setFormBusy(false);
                // Errors from the lookup or from any statement arrive here. Busy is cleared and
                // the message text is shown with the Information icon.
                MessageBox.Show(this, Ex.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion
        #region buttonRemoveLastMonthEnd_Click(sender, e)
        /// <summary>
        /// Undoes the newest month end (highest MonthEndID). It detaches its transactions, removes
        /// its suspense rows, and sets the sequence back so the same ID is issued again.
        /// </summary>
        private void buttonRemoveLastMonthEnd_Click(object sender, EventArgs e)
        {
            // Same password gate as the day-end reversal.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // Any answer other than Yes leaves the data untouched.
            if (MessageBox.Show(this, "Are you sure you want to permanently reverse the last month end ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // Busy is set before the try. Each branch inside it clears busy again before
            // returning.
            setFormBusy(true);

            Int32 LastMonthEnd = -1;

            try
            {
                // NOLOCK lookup of the highest MonthEndID. An empty table leaves LastMonthEnd at
                // -1.
                DataTable DT1 = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1("SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) ORDER BY MonthEndID DESC").Result);

                if (DT1.Rows.Count > 0)
                {
                    LastMonthEnd = SdlDB.SQLGetId(DT1.Rows[0].ItemArray[0]);
                }

                // Values of 0 or below fall through to the "No month ends were found" message.
                if (LastMonthEnd > 0)
                {
                    DataTable DT2 = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1("SELECT DateExported FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + LastMonthEnd.ToString()).Result);

                    // A non-null DateExported on the month end blocks the reversal before any
                    // change is made.
                    if (DT2.Rows.Cast<DataRow>().Any(D => D.ItemArray[0] != System.DBNull.Value))
                    {
                        MessageBox.Show(this, "The last month End can't be reversed because it has already been exported!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        setFormBusy(false);
                        return;
                    }

                    List<DBParamOLD> PL = new List<DBParamOLD>();
                    DBParamOLD PI = new DBParamOLD();

                    PI.Name = "@MonthEndID";
                    PI.DBType = DbType.Int32;
                    // The month-end ID is carried as JSON text, the same way as the day-end
                    // parameter.
                    PI.Value = JsonConvert.SerializeObject(LastMonthEnd);
                    PL.Add(PI);

                    // Both the owning link and the reversal link to this month end are cleared in
                    // transactions before the month-end row is deleted.
                    Legacy2API.SetDataSet2("UPDATE SdTransactions SET MonthEndID = NULL WHERE MonthEndID = @MonthEndID", PL);
                    Legacy2API.SetDataSet2("UPDATE SdTransactions SET Reversed_MonthEndID = NULL WHERE Reversed_MonthEndID = @MonthEndID", PL);
                    Legacy2API.SetDataSet2("DELETE FROM SdlMonthEnds WHERE MonthEndID = @MonthEndID", PL);
                    Legacy2API.SetDataSet2("UPDATE SdlMonthEnds SET GLOpenBalance = 0, GLCloseBalance = 0, GLDateCreated = NULL WHERE MonthEndID = @MonthEndID", PL);
                    // Removes the suspense rows that belong to the reversed month end.
                    Legacy2API.SetDataSet2("DELETE FROM SdlMonthlySuspense WHERE MonthEndID = @MonthEndID", PL);
                    // NextValue is set to the removed ID, so that ID is reused by the next month
                    // end.
                    Legacy2API.SetDataSet2("UPDATE SsSequences SET NextValue = @MonthEndID WHERE TableName = 'SdlMonthEnds'", PL);

                    // The log text includes the removed ID, for example "Month end #12 was
                    // reversed".
                    Legacy2API.AddActivity("Month end #" + LastMonthEnd.ToString() + " was reversed", ActivityCategory.System, -1, Cache.ActiveUserID);
                    setFormBusy(false);
                    MessageBox.Show(this, "Last Month End successfully reversed ! ", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    setFormBusy(false);
                    MessageBox.Show(this, "No month ends were found", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception Ex)
            {
                setFormBusy(false);
                // Any failure in the lookup or in a statement ends here with busy cleared.
                MessageBox.Show(this, Ex.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion
        #region setFormBusy(pIsBusy)
        /// <summary>
        /// Disables or re-enables every top-level control together with the wait cursor. Controls
        /// inside HeaderPanel follow the panel. Every path that sets busy to true must call it with
        /// false before returning or showing an error.
        /// </summary>
        private void setFormBusy(Boolean pIsBusy)
        {
            if (pIsBusy)
            {
                // The wait cursor is set on the form itself, so it shows while the pointer is over
                // any part of the window.
                Cursor = Cursors.WaitCursor;

                // Only direct children of the form are in Controls. Disabling HeaderPanel also
                // disables FormHeader inside it.
                foreach (Control U in Controls)
                {
                    U.Enabled = false;
                }
            }
            else
            {
                // Re-enabling sets every control to enabled, including SQLButton and TableButton,
                // even when the SQL box is empty.
                foreach (Control U in Controls)
                {
                    U.Enabled = true;
                }

                // The default cursor is restored only after every control is enabled again.
                Cursor = Cursors.Default;
            }
        }
        #endregion
        #region buttonReverseLastGLRecon_Click(sender, e)
        /// <summary>
        /// Clears the GL figures and suspense rows of the newest month end that has a
        /// GLDateCreated. The month end row itself is kept.
        /// </summary>
        private void buttonReverseLastGLRecon_Click(object sender, EventArgs e)
        {
            // Same password-then-confirm gate as the other reversal handlers.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            if (MessageBox.Show(this, "Are you sure you want to permanently reverse the last GL Reconciliation ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // Busy is set before the try. The not-found branch and the success path both clear it
            // before their messages.
            setFormBusy(true);

            Int32 LastMonthEnd = -1;

            try
            {
                // Only month ends with a GL reconciliation are considered, so this can pick an
                // older month end than the newest one.
                DataTable DT1 = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1("SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE GLDateCreated IS NOT NULL ORDER BY MonthEndID DESC").Result);

                if (DT1.Rows.Count > 0)
                {
                    LastMonthEnd = SdlDB.SQLGetId(DT1.Rows[0].ItemArray[0]);
                }

                // When a month end is found, only its GL columns and suspense rows change.
                // Transactions and sequences are not touched.
                if (LastMonthEnd > 0)
                {
                    List<DBParamOLD> PL = new List<DBParamOLD>();
                    DBParamOLD PI = new DBParamOLD();

                    PI.Name = "@MonthEndID";
                    PI.DBType = DbType.Int32;
                    // The ID is passed as JSON text in a single Int32 parameter.
                    PI.Value = JsonConvert.SerializeObject(LastMonthEnd);
                    PL.Add(PI);

                    Legacy2API.SetDataSet2("UPDATE SdlMonthEnds SET GLOpenBalance = 0, GLCloseBalance = 0, GLDateCreated = NULL WHERE MonthEndID = @MonthEndID", PL);
                    Legacy2API.SetDataSet2("DELETE FROM SdlMonthlySuspense WHERE MonthEndID = @MonthEndID", PL);
                }
                else
                {
                    setFormBusy(false);
                    MessageBox.Show(this, "No GL Reconciliation was found", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Returns early, so the activity entry and success message below are skipped.
                    return;
                }

                // The log text carries no ID, unlike the other reversal entries.
                Legacy2API.AddActivity("Last GL Reconciliation was reversed", ActivityCategory.System, -1, Cache.ActiveUserID);
                setFormBusy(false);
                MessageBox.Show(this, SdlResources.getValue("strStateExeSucc"), "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception Ex)
            {
                setFormBusy(false);
                MessageBox.Show(this, Ex.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion
        #region ClearStockButton_Click(sender, e)
        /// <summary>
        /// Deletes all stock history in one batch and resets the closing-stock sequences to 1. It
        /// then exits the application, which has to be restarted.
        /// </summary>
        private void ClearStockButton_Click(object sender, EventArgs e)
        {
            // Same password-then-confirm gate as the other clearing handlers.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // Any answer other than Yes leaves the stock history untouched.
            if (MessageBox.Show(this, "Are you sure you want to clear all stock history ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // The statements are only separated by spaces, so they are sent as one batch. There is
            // no try/catch here, so a failure throws out of the handler before the activity entry
            // is written or the application exits.
            Legacy2API.SetDataSet1(
                  "DELETE FROM SdlGoodsReceivedheader " +
                  "DELETE FROM SdlGoodsReceivedDetail " +
                  "DELETE FROM SdlGoodsReturnedDetail " +
                  "DELETE FROM SdlGoodsOnHand " +
                  "DELETE FROM SdlIssuedStock " +
                  "DELETE FROM SdlStockSchedule " +
                  "DELETE FROM SdlStockTake " +
                  "DELETE FROM SdlStockTransfer " +
                  "DELETE FROM SdlPurchaseOrderDetail " +
                  "DELETE FROM SdlPurchaseOrderHeader " +
                  "UPDATE SdlProducts SET CostPrice = NULL " +
                  "UPDATE SdlProducts SET Price = NULL " +
                  "UPDATE SdlRecipeProductsQty SET CostPrice = NULL " +
                  "DELETE FROM SdlStockLoss " +
                  "DELETE FROM SdClosingStockList; UPDATE SsSequences SET NextValue = 1 WHERE TableName = 'SdClosingStockList'; " +
                  "DELETE FROM SdClosingStock; UPDATE SsSequences SET NextValue = 1 WHERE TableName = 'SdClosingStock'; " +
                  "DELETE FROM SdClosingStockData; UPDATE SsSequences SET NextValue = 1 WHERE TableName = 'SdClosingStockData'; " +
                  "DELETE FROM SdClosingStockOnHandData; UPDATE SsSequences SET NextValue = 1 WHERE TableName = 'SdClosingStockOnHandData'; " +
                  "");

            // Logged under the Stock category rather than System.
            Legacy2API.AddActivity("Stock history has been cleared", ActivityCategory.Stock, -1, Cache.ActiveUserID);
            // The success text and the restart resource string are joined with a blank line
            // between them.
            MessageBox.Show(this, "All stock has been cleared successfully !\n\n" + SdlResources.getValue("strRestartSem"), "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // Exits right after the message, so the session ends without touching this form's
            // controls again.
            Application.Exit();
        }
        #endregion
        #region InvAllHistoryTransButton_Click(sender, e)
        /// <summary>
        /// Invoices all reservations older than the picked date, using the signed-in user.
        /// </summary>
        private void InvAllHistoryTransButton_Click(object sender, EventArgs e)
        {
            // Only the super password is asked here. The confirmation comes after the date is
            // read.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // Only the date part of the picker is kept. For example, 14 March 10:30 becomes 14
            // March 00:00.
            DateTime LDt = new DateTime(dateTimePickerHistory.Value.Year, dateTimePickerHistory.Value.Month, dateTimePickerHistory.Value.Day).Date;

            // ToShortDateString follows the current culture, so the date in the question uses the
            // machine's regional format.
            if (MessageBox.Show(this, "All reservations older than " + LDt.ToShortDateString() + " will be invoiced.\n\nContinue?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // The wait dialog is closed in both result branches, but an exception from the call
            // would leave it open.
            SulWaitDiag LWD = new SulWaitDiag("Invoicing Transactions...", "");
            // Passes the signed-in user from Cache together with the midnight cut-off date.
            ResponseStruct R = Legacy2API.InvoiceAllHistoryTransactions(LDt, Cache.ActiveUserID);

            // Only R.Result decides which of the two messages is shown.
            if (R.Result)
            {
                LWD.kill();
                MessageBox.Show(this, "All transactions were succesfully invoiced!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                LWD.kill();
                MessageBox.Show(this, "There was an error invoicing all transactions!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion
        #region MBOResetButton_Click(sender, e)
        /// <summary>
        /// Clears all accounting data and then exits the application, which has to be restarted.
        /// </summary>
        private void MBOResetButton_Click(object sender, EventArgs e)
        {
            // Same password-then-confirm gate as the other clearing handlers.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // Any answer other than Yes leaves the accounting data untouched.
            if (MessageBox.Show(this, "This will clear ALL Accounting data.\n\nWARNING : Clearing all Accounting data will require you to manually clear your company on Sage One, create a new company and re-upload your GL Codes before being able to do a new create. \n\nContinue ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // The wait dialog is created just before the blocking ClearMBO call and killed
            // straight after it returns.
            SulWaitDiag LWD = new SulWaitDiag("Clearing Accounting Data...", "");
            Legacy2API.ClearMBO();
            LWD.kill();

            MessageBox.Show(this, "Accounting cleared successfully !\n\n" + SdlResources.getValue("strRestartSem"), "Lordalia");
            // Exits after the message, so the session ends once the user presses OK.
            Application.Exit();
        }
        #endregion
        #region PCNameTextBox_MouseClick(sender, e)
        /// <summary>
        /// Alt+click sets the first flag. The message appears only once the date-picker flag is
        /// also set, in either order.
        /// </summary>
        private void PCNameTextBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Once the flag is set, later clicks return at once, so this handler cannot show the
            // message a second time.
            if (mSkipExPwrd1) { return; }
            // The modifier state must equal Alt alone. Ctrl+Alt or Shift+Alt leaves the flag
            // false, and a later Alt+click can still set it.
            mSkipExPwrd1 = (Control.ModifierKeys == Keys.Alt);
            // Shows the message only when both flags are set, which covers the case where the
            // hover came first.
            if (mSkipExPwrd1 && mSkipExPwrd2) { MessageBox.Show("Easter Egg Accepted ! ｡◕‿◕｡", "Success (•̀ᴗ•́)و", MessageBoxButtons.OK, MessageBoxIcon.None); }
        }
        #endregion
        #region dateTimePickerHistory_MouseHover(sender, e)
        /// <summary>
        /// Ctrl+Alt hover sets the second flag. Once both flags are set, the message appears.
        /// </summary>
        private void dateTimePickerHistory_MouseHover(object sender, EventArgs e)
        {
            // Once set, later hovers return at once, so the message is not shown again from here.
            if (mSkipExPwrd2) { return; }
            // This is an equality test, so Ctrl+Alt+Shift does not count and leaves the flag
            // false.
            mSkipExPwrd2 = Control.ModifierKeys == (Keys.Control | Keys.Alt);
            if (mSkipExPwrd1 && mSkipExPwrd2) { MessageBox.Show("Easter Egg Accepted ! ｡◕‿◕｡", "Success (•̀ᴗ•́)و", MessageBoxButtons.OK, MessageBoxIcon.None); }
        }
        #endregion
        #region DeleteLastCloseButton_Click(sender, e)
        /// <summary>
        /// Deletes the newest accounting export, unless it has already been exported or none
        /// exists. Both checks happen before the confirmation question.
        /// </summary>
        private void DeleteLastCloseButton_Click(object sender, EventArgs e)
        {
            // The password is checked before the lookup, so nothing is read when the dialog is
            // cancelled.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // The subquery picks the highest AccountingExportID. An empty table returns no rows.
            DataTable DT = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1("SELECT DateExported FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=(SELECT MAX(AccountingExportID) FROM SdlAccountingExports)").Result);

            // An empty export table returns no rows, and the user is told that no closes exist.
            if (DT.Rows.Count < 1)
            {
                MessageBox.Show(this, "No previous closes exist. Delete was unsuccessful!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Any non-null DateExported on the newest export blocks the delete.
            if (DT.Rows.Cast<DataRow>().Any(D => D.ItemArray[0] != System.DBNull.Value))
            {
                MessageBox.Show(this, "The last close can't be deleted because it has already been exported!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (MessageBox.Show(this, "This will delete the last accounting close.\n\nContinue ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // ClearLastAccountingExport decides which rows are removed. This handler sets no busy
            // state and writes no activity entry.
            Legacy2API.ClearLastAccountingExport();
            MessageBox.Show(this, "The last accounting close was deleted !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        #endregion
        #region buttonCheckComms_Click(sender, e)
        /// <summary>
        /// Opens the comms check as a modal dialog owned by this form. No password or confirmation
        /// is asked.
        /// </summary>
        private void buttonCheckComms_Click(object sender, EventArgs e)
        {
            SuhVerifyComms VC = new SuhVerifyComms();
            VC.ShowDialog(this);
        }
        #endregion
        #region InvAllCancellationFeesButton_Click(sender, e)
        /// <summary>
        /// Invoices cancellation fees older than the picked date. It uses the same date handling as
        /// InvAllHistoryTransButton_Click.
        /// </summary>
        private void InvAllCancellationFeesButton_Click(object sender, EventArgs e)
        {
            // Same super-password gate as the history invoicing handler.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            // Keeps only the picked date. For example, a picker value of 3 June 18:45 becomes 3
            // June 00:00.
            DateTime LDt = new DateTime(dateTimePickerHistory.Value.Year, dateTimePickerHistory.Value.Month, dateTimePickerHistory.Value.Day).Date;

            if (MessageBox.Show(this, "All cancellation fees older than " + LDt.ToShortDateString() + " will be invoiced.\n\nContinue?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // The wait dialog is killed in both result branches below.
            SulWaitDiag LWD = new SulWaitDiag("Invoicing Cancellation Fees...", "");

            // This API returns a plain bool, unlike the ResponseStruct returned by the history
            // invoicing call.
            if (Legacy2API.InvoiceAllHistoryCancellationFees(LDt, Cache.ActiveUserID))
            {
                LWD.kill();
                // The success and error texts are the same as in the history invoicing handler.
                MessageBox.Show(this, "All transactions were succesfully invoiced!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                LWD.kill();
                MessageBox.Show(this, "There was an error invoicing all transactions!", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// The devices dialog is shown without an owner, unlike the other dialogs here.
        /// </summary>
        private void devicesBtn_Click(object sender, EventArgs e)
        {
            SulDevices Frm = new SulDevices();
            Frm.ShowDialog();
        }

        /// <summary>
        /// Runs the DeleteProducts stored procedure and exits the application. The prompt asks the
        /// user to clear stock first.
        /// </summary>
        private void buttonClearProducts_Click(object sender, EventArgs e)
        {
            // Same password-then-confirm gate as the other clearing handlers.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            if (MessageBox.Show(this, "Are you sure you want to clear all your non-accommodation products not linked to any transactions ?\n\nPlease clear your stock before continuing.", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                // Busy is set inside the try, so the catch can restore the controls when the
                // procedure fails.
                setFormBusy(true);
                // The procedure is called by name with no parameters. Which products are removed
                // is decided inside the procedure.
                Legacy2API.SetDataSetStoredProcedure1("DeleteProducts");
                setFormBusy(false);
                MessageBox.Show(this, SdlResources.getValue("strStateExeSucc") + "\n\n" + SdlResources.getValue("strRestartSem"), "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The activity entry is written after the success message, just before the
                // application exits.
                Legacy2API.AddActivity("User deleted all products not linked to transactions", ActivityCategory.Stock, -1, Cache.ActiveUserID);
                // Exit follows the activity entry, so a failure while logging reaches the catch
                // and the application stays open.
                Application.Exit();
            }
            catch (Exception Ex)
            {
                setFormBusy(false);
                // The procedure or logging error is shown with the Information icon after the
                // controls are restored.
                MessageBox.Show(this, Ex.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Runs the FixRates stored procedure without any password or confirmation.
        /// </summary>
        private void buttonCheckRates_Click(object sender, EventArgs e)
        {
            try
            {
                // Busy is set inside the try, so the catch restores the controls on failure.
                setFormBusy(true);
                // Runs the procedure by name with no parameters. Its changes are decided inside
                // the procedure.
                Legacy2API.SetDataSetStoredProcedure1("FixRates");
                setFormBusy(false);
                MessageBox.Show(this, SdlResources.getValue("strStateExeSucc"), "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception Ex)
            {
                setFormBusy(false);
                MessageBox.Show(this, Ex.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Recalculates the accounting balances. A false result is reported separately from a
        /// thrown exception, and only a successful run is logged as an activity.
        /// </summary>
        private void buttonRecalcCloses_Click(object sender, EventArgs e)
        {
            // Same password-then-confirm gate as the other accounting handlers.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            if (MessageBox.Show(this, "Are you sure you want to recalculate the accounting balances ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                // Busy is set inside the try. Each of the three outcomes below clears it before
                // showing its message.
                setFormBusy(true);

                // A false return means the call completed but could not recalculate, which the
                // else branch reports with its own text.
                if (Legacy2API.RecalcAccountingBalances())
                {
                    // Logged under the System category, and only on the true result.
                    Legacy2API.AddActivity("Accounting balances recalculated", ActivityCategory.System, -1, Cache.ActiveUserID);
                    setFormBusy(false);
                    MessageBox.Show(this, "Accounting balances recalculated successfully ! ", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    setFormBusy(false);
                    MessageBox.Show(this, "Could not recalculate accounting balances, check the logs for more info !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception Ex)
            {
                setFormBusy(false);
                MessageBox.Show(this, Ex.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Undoes the newest stock close and its stock, data and on-hand rows.
        /// </summary>
        private void buttonReverseLastStockClose_Click(object sender, EventArgs e)
        {
            // Same password-then-confirm gate as the other reversal handlers.
            SulSuperPassword P = new SulSuperPassword();
            P.ShowDialog(this);

            if (!P.passwordAccepted)
            {
                return;
            }

            if (MessageBox.Show(this, "Are you sure you want to permanently reverse the last stock close ?", "Lordalia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // Busy is set before the try. Each path inside it clears busy again before its
            // message.
            setFormBusy(true);

            Int32 LastStockClose = -1;

            try
            {
                // NOLOCK lookup of the highest ClosingStockListID. An empty table leaves the value
                // at -1.
                DataTable DT1 = SdlDB.GetDataSetTable(Legacy2API.GetDataSet1("SELECT TOP 1 ClosingStockListID FROM SdClosingStockList WITH (NOLOCK) ORDER BY ClosingStockListID DESC").Result);

                if (DT1.Rows.Count > 0)
                {
                    LastStockClose = SdlDB.SQLGetId(DT1.Rows[0].ItemArray[0]);
                }

                // Values of 0 or below lead to the "No Stock Closes were found" message.
                if (LastStockClose > 0)
                {
                    List<DBParamOLD> PL = new List<DBParamOLD>();
                    DBParamOLD PI = new DBParamOLD();

                    PI.Name = "@ClosingStockListID";
                    PI.DBType = DbType.Int32;
                    PI.Value = JsonConvert.SerializeObject(LastStockClose);
                    PL.Add(PI);

                    // The list row is deleted first. Its child rows in the three related tables
                    // are then removed by the same ClosingStockListID.
                    Legacy2API.SetDataSet2("DELETE FROM SdClosingStockList WHERE ClosingStockListID = @ClosingStockListID", PL);
                    // The list sequence goes back to the removed ID. The other three sequences are
                    // recomputed after their deletes as the highest remaining ID + 1, or 1 when
                    // the table is empty. For example, if the remaining maximum is 120, the next
                    // ID is 121.
                    Legacy2API.SetDataSet2("UPDATE SsSequences SET NextValue = @ClosingStockListID WHERE TableName = 'SdClosingStockList'", PL);
                    Legacy2API.SetDataSet2("DELETE FROM SdClosingStock WHERE ClosingStockListID = @ClosingStockListID", PL);
                    // Each recompute runs after its matching delete, so the removed rows are not
                    // counted.
                    Legacy2API.SetDataSet2("UPDATE SsSequences SET NextValue = ISNULL((SELECT TOP 1 (ClosingStockID + 1) FROM SdClosingStock WITH (NOLOCK) ORDER BY ClosingStockID DESC),1) WHERE TableName = 'SdClosingStock'", PL);
                    Legacy2API.SetDataSet2("DELETE FROM SdClosingStockData WHERE ClosingStockListID = @ClosingStockListID", PL);
                    Legacy2API.SetDataSet2("UPDATE SsSequences SET NextValue = ISNULL((SELECT TOP 1 (ClosingStockDataID + 1) FROM SdClosingStockData WITH (NOLOCK) ORDER BY ClosingStockDataID DESC),1) WHERE TableName = 'SdClosingStockData'", PL);
                    Legacy2API.SetDataSet2("DELETE FROM SdClosingStockOnHandData WHERE ClosingStockListID = @ClosingStockListID", PL);
                    Legacy2API.SetDataSet2("UPDATE SsSequences SET NextValue = ISNULL((SELECT TOP 1 (ClosingStockDataID + 1) FROM SdClosingStockOnHandData WITH (NOLOCK) ORDER BY ClosingStockDataID DESC),1) WHERE TableName = 'SdClosingStockOnHandData'", PL);

                    // The log text names the removed list ID, for example "Stock Close #9 was
                    // reversed".
                    Legacy2API.AddActivity("Stock Close #" + LastStockClose.ToString() + " was reversed", ActivityCategory.System, -1, Cache.ActiveUserID);
                    setFormBusy(false);
                    MessageBox.Show(this, "Last Stock Close successfully reversed ! ", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    setFormBusy(false);
                    MessageBox.Show(this, "No Stock Closes were found", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception Ex)
            {
                setFormBusy(false);
                MessageBox.Show(this, Ex.Message, "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// The form has no border style, so a dark blue border is drawn around the client area
        /// instead. base.OnPaint is not called, so Paint event handlers are not raised.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The border is redrawn on every paint, so it reappears after a resize or when the
            // window is uncovered. The child controls paint themselves on top.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.DarkBlue, ButtonBorderStyle.Solid);
        }
    }
}
