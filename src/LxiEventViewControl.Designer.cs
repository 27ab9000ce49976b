namespace Agilent.TMFramework.Lxi.Event
{
    partial class LxiEventViewControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SendEventGroup = new System.Windows.Forms.GroupBox();
            this.m_afterSendCheckBox = new System.Windows.Forms.CheckBox();
            this.DataIdLabel = new System.Windows.Forms.Label();
            this.DataIdNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.SendButton = new System.Windows.Forms.Button();
            this.DataTextBox = new System.Windows.Forms.TextBox();
            this.IncludeDataCheckBox = new System.Windows.Forms.CheckBox();
            this.TimeStampLabel = new System.Windows.Forms.Label();
            this.TimeStampTextBox = new System.Windows.Forms.TextBox();
            this.EventIdLabel = new System.Windows.Forms.Label();
            this.EventIdComboBox = new System.Windows.Forms.ComboBox();
            this.AdvancedSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.StatelessCheckBox = new System.Windows.Forms.CheckBox();
            this.DomainNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.DestinationLabel = new System.Windows.Forms.Label();
            this.DestinationTextBox = new System.Windows.Forms.TextBox();
            this.DomainLabel = new System.Windows.Forms.Label();
            this.AcknowledgeCheckBox = new System.Windows.Forms.CheckBox();
            this.EditAdvancedButton = new System.Windows.Forms.Button();
            this.SlopeCheckBox = new System.Windows.Forms.CheckBox();
            this.ErrorCheckBox = new System.Windows.Forms.CheckBox();
            this.FlagsLabel = new System.Windows.Forms.Label();
            this.ReceivedGroupBox = new System.Windows.Forms.GroupBox();
            this.ReceiveRichTextBox = new System.Windows.Forms.RichTextBox();
            this.ReceiveTextBoxContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ReceiveSelectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ReceiveCopyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ReceiveClearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StopReceiveButton = new System.Windows.Forms.Button();
            this.StartReceiveButton = new System.Windows.Forms.Button();
            this.ReceivePortLabel = new System.Windows.Forms.Label();
            this.ReceivePortNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SendEventGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataIdNumericUpDown)).BeginInit();
            this.AdvancedSettingsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DomainNumericUpDown)).BeginInit();
            this.ReceivedGroupBox.SuspendLayout();
            this.ReceiveTextBoxContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ReceivePortNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // SendEventGroup
            // 
            this.SendEventGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.SendEventGroup.Controls.Add(this.m_afterSendCheckBox);
            this.SendEventGroup.Controls.Add(this.DataIdLabel);
            this.SendEventGroup.Controls.Add(this.DataIdNumericUpDown);
            this.SendEventGroup.Controls.Add(this.SendButton);
            this.SendEventGroup.Controls.Add(this.DataTextBox);
            this.SendEventGroup.Controls.Add(this.IncludeDataCheckBox);
            this.SendEventGroup.Controls.Add(this.TimeStampLabel);
            this.SendEventGroup.Controls.Add(this.TimeStampTextBox);
            this.SendEventGroup.Controls.Add(this.EventIdLabel);
            this.SendEventGroup.Controls.Add(this.EventIdComboBox);
            this.SendEventGroup.Controls.Add(this.AdvancedSettingsGroupBox);
            this.SendEventGroup.Location = new System.Drawing.Point(14, 21);
            this.SendEventGroup.Name = "SendEventGroup";
            this.SendEventGroup.Size = new System.Drawing.Size(295, 441);
            this.SendEventGroup.TabIndex = 1;
            this.SendEventGroup.TabStop = false;
            this.SendEventGroup.Text = "LXI Event Send";
            // 
            // m_afterSendCheckBox
            // 
            this.m_afterSendCheckBox.AutoSize = true;
            this.m_afterSendCheckBox.Location = new System.Drawing.Point(82, 109);
            this.m_afterSendCheckBox.Name = "m_afterSendCheckBox";
            this.m_afterSendCheckBox.Size = new System.Drawing.Size(100, 17);
            this.m_afterSendCheckBox.TabIndex = 5;
            this.m_afterSendCheckBox.Text = "after Send time.";
            this.toolTip1.SetToolTip(this.m_afterSendCheckBox, "Check box to use current time plus Timestamp above.");
            this.m_afterSendCheckBox.UseVisualStyleBackColor = true;
            // 
            // DataIdLabel
            // 
            this.DataIdLabel.AutoSize = true;
            this.DataIdLabel.Location = new System.Drawing.Point(196, 340);
            this.DataIdLabel.Name = "DataIdLabel";
            this.DataIdLabel.Size = new System.Drawing.Size(18, 13);
            this.DataIdLabel.TabIndex = 8;
            this.DataIdLabel.Text = "ID";
            // 
            // DataIdNumericUpDown
            // 
            this.DataIdNumericUpDown.Enabled = false;
            this.DataIdNumericUpDown.Location = new System.Drawing.Point(220, 338);
            this.DataIdNumericUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.DataIdNumericUpDown.Name = "DataIdNumericUpDown";
            this.DataIdNumericUpDown.ReadOnly = true;
            this.DataIdNumericUpDown.Size = new System.Drawing.Size(54, 20);
            this.DataIdNumericUpDown.TabIndex = 9;
            this.toolTip1.SetToolTip(this.DataIdNumericUpDown, "ID for the data field. 0-255 valid range.");
            // 
            // SendButton
            // 
            this.SendButton.Location = new System.Drawing.Point(17, 16);
            this.SendButton.Name = "SendButton";
            this.SendButton.Size = new System.Drawing.Size(75, 23);
            this.SendButton.TabIndex = 0;
            this.SendButton.Text = "Send";
            this.toolTip1.SetToolTip(this.SendButton, "Send the defined LXI Event.");
            this.SendButton.UseVisualStyleBackColor = true;
            this.SendButton.Click += new System.EventHandler(this.SendButton_Click);
            // 
            // DataTextBox
            // 
            this.DataTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.DataTextBox.Location = new System.Drawing.Point(20, 362);
            this.DataTextBox.Multiline = true;
            this.DataTextBox.Name = "DataTextBox";
            this.DataTextBox.ReadOnly = true;
            this.DataTextBox.Size = new System.Drawing.Size(254, 63);
            this.DataTextBox.TabIndex = 10;
            this.toolTip1.SetToolTip(this.DataTextBox, "Text to send as data field.");
            // 
            // IncludeDataCheckBox
            // 
            this.IncludeDataCheckBox.AutoSize = true;
            this.IncludeDataCheckBox.Location = new System.Drawing.Point(20, 339);
            this.IncludeDataCheckBox.Name = "IncludeDataCheckBox";
            this.IncludeDataCheckBox.Size = new System.Drawing.Size(111, 17);
            this.IncludeDataCheckBox.TabIndex = 7;
            this.IncludeDataCheckBox.Text = "Include Text Data";
            this.toolTip1.SetToolTip(this.IncludeDataCheckBox, "Include text below as LXI event  data field.");
            this.IncludeDataCheckBox.UseVisualStyleBackColor = true;
            this.IncludeDataCheckBox.CheckedChanged += new System.EventHandler(this.IncludeDataCheckBox_CheckedChanged);
            // 
            // TimeStampLabel
            // 
            this.TimeStampLabel.AutoSize = true;
            this.TimeStampLabel.Location = new System.Drawing.Point(14, 86);
            this.TimeStampLabel.Name = "TimeStampLabel";
            this.TimeStampLabel.Size = new System.Drawing.Size(58, 13);
            this.TimeStampLabel.TabIndex = 3;
            this.TimeStampLabel.Text = "Timestamp";
            // 
            // TimeStampTextBox
            // 
            this.TimeStampTextBox.Location = new System.Drawing.Point(81, 83);
            this.TimeStampTextBox.Name = "TimeStampTextBox";
            this.TimeStampTextBox.Size = new System.Drawing.Size(193, 20);
            this.TimeStampTextBox.TabIndex = 4;
            this.TimeStampTextBox.Text = "0.0";
            this.toolTip1.SetToolTip(this.TimeStampTextBox, "Set the LXI timestamp in seconds.fractionalseconds format.");
            // 
            // EventIdLabel
            // 
            this.EventIdLabel.AutoSize = true;
            this.EventIdLabel.Location = new System.Drawing.Point(14, 56);
            this.EventIdLabel.Name = "EventIdLabel";
            this.EventIdLabel.Size = new System.Drawing.Size(49, 13);
            this.EventIdLabel.TabIndex = 1;
            this.EventIdLabel.Text = "Event ID";
            // 
            // EventIdComboBox
            // 
            this.EventIdComboBox.FormattingEnabled = true;
            this.EventIdComboBox.Location = new System.Drawing.Point(81, 56);
            this.EventIdComboBox.Name = "EventIdComboBox";
            this.EventIdComboBox.Size = new System.Drawing.Size(121, 21);
            this.EventIdComboBox.TabIndex = 2;
            this.toolTip1.SetToolTip(this.EventIdComboBox, "Set the EventID for the LxiEvent.");
            // 
            // AdvancedSettingsGroupBox
            // 
            this.AdvancedSettingsGroupBox.Controls.Add(this.StatelessCheckBox);
            this.AdvancedSettingsGroupBox.Controls.Add(this.DomainNumericUpDown);
            this.AdvancedSettingsGroupBox.Controls.Add(this.DestinationLabel);
            this.AdvancedSettingsGroupBox.Controls.Add(this.DestinationTextBox);
            this.AdvancedSettingsGroupBox.Controls.Add(this.DomainLabel);
            this.AdvancedSettingsGroupBox.Controls.Add(this.AcknowledgeCheckBox);
            this.AdvancedSettingsGroupBox.Controls.Add(this.EditAdvancedButton);
            this.AdvancedSettingsGroupBox.Controls.Add(this.SlopeCheckBox);
            this.AdvancedSettingsGroupBox.Controls.Add(this.ErrorCheckBox);
            this.AdvancedSettingsGroupBox.Controls.Add(this.FlagsLabel);
            this.AdvancedSettingsGroupBox.Location = new System.Drawing.Point(6, 142);
            this.AdvancedSettingsGroupBox.Name = "AdvancedSettingsGroupBox";
            this.AdvancedSettingsGroupBox.Size = new System.Drawing.Size(281, 178);
            this.AdvancedSettingsGroupBox.TabIndex = 6;
            this.AdvancedSettingsGroupBox.TabStop = false;
            this.AdvancedSettingsGroupBox.Text = "Advanced Settings";
            // 
            // StatelessCheckBox
            // 
            this.StatelessCheckBox.AutoSize = true;
            this.StatelessCheckBox.Enabled = false;
            this.StatelessCheckBox.Location = new System.Drawing.Point(172, 61);
            this.StatelessCheckBox.Name = "StatelessCheckBox";
            this.StatelessCheckBox.Size = new System.Drawing.Size(69, 17);
            this.StatelessCheckBox.TabIndex = 6;
            this.StatelessCheckBox.Text = "Stateless";
            this.toolTip1.SetToolTip(this.StatelessCheckBox, "Set to ignore Slope flag.");
            this.StatelessCheckBox.UseVisualStyleBackColor = true;
            // 
            // DomainNumericUpDown
            // 
            this.DomainNumericUpDown.Enabled = false;
            this.DomainNumericUpDown.Location = new System.Drawing.Point(76, 24);
            this.DomainNumericUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.DomainNumericUpDown.Name = "DomainNumericUpDown";
            this.DomainNumericUpDown.ReadOnly = true;
            this.DomainNumericUpDown.Size = new System.Drawing.Size(120, 20);
            this.DomainNumericUpDown.TabIndex = 2;
            this.toolTip1.SetToolTip(this.DomainNumericUpDown, "LXI Domain for the LXI event.");
            // 
            // DestinationLabel
            // 
            this.DestinationLabel.AutoSize = true;
            this.DestinationLabel.Location = new System.Drawing.Point(11, 119);
            this.DestinationLabel.Name = "DestinationLabel";
            this.DestinationLabel.Size = new System.Drawing.Size(60, 13);
            this.DestinationLabel.TabIndex = 8;
            this.DestinationLabel.Text = "Destination";
            // 
            // DestinationTextBox
            // 
            this.DestinationTextBox.Location = new System.Drawing.Point(75, 116);
            this.DestinationTextBox.Name = "DestinationTextBox";
            this.DestinationTextBox.ReadOnly = true;
            this.DestinationTextBox.Size = new System.Drawing.Size(193, 20);
            this.DestinationTextBox.TabIndex = 9;
            this.DestinationTextBox.Text = "ALL:5044";
            this.toolTip1.SetToolTip(this.DestinationTextBox, "Where to send the event.");
            // 
            // DomainLabel
            // 
            this.DomainLabel.AutoSize = true;
            this.DomainLabel.Location = new System.Drawing.Point(12, 32);
            this.DomainLabel.Name = "DomainLabel";
            this.DomainLabel.Size = new System.Drawing.Size(43, 13);
            this.DomainLabel.TabIndex = 1;
            this.DomainLabel.Text = "Domain";
            // 
            // AcknowledgeCheckBox
            // 
            this.AcknowledgeCheckBox.AutoSize = true;
            this.AcknowledgeCheckBox.Enabled = false;
            this.AcknowledgeCheckBox.Location = new System.Drawing.Point(75, 84);
            this.AcknowledgeCheckBox.Name = "AcknowledgeCheckBox";
            this.AcknowledgeCheckBox.Size = new System.Drawing.Size(91, 17);
            this.AcknowledgeCheckBox.TabIndex = 5;
            this.AcknowledgeCheckBox.Text = "Acknowledge";
            this.toolTip1.SetToolTip(this.AcknowledgeCheckBox, "Set Acknowledge flag for event responses.");
            this.AcknowledgeCheckBox.UseVisualStyleBackColor = true;
            // 
            // EditAdvancedButton
            // 
            this.EditAdvancedButton.Location = new System.Drawing.Point(193, 142);
            this.EditAdvancedButton.Name = "EditAdvancedButton";
            this.EditAdvancedButton.Size = new System.Drawing.Size(75, 23);
            this.EditAdvancedButton.TabIndex = 0;
            this.EditAdvancedButton.Text = "Edit...";
            this.toolTip1.SetToolTip(this.EditAdvancedButton, "Edit Advanced Settings.");
            this.EditAdvancedButton.UseVisualStyleBackColor = true;
            this.EditAdvancedButton.Click += new System.EventHandler(this.EditAdvancedButton_Click);
            // 
            // SlopeCheckBox
            // 
            this.SlopeCheckBox.AutoSize = true;
            this.SlopeCheckBox.Checked = true;
            this.SlopeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SlopeCheckBox.Enabled = false;
            this.SlopeCheckBox.Location = new System.Drawing.Point(172, 84);
            this.SlopeCheckBox.Name = "SlopeCheckBox";
            this.SlopeCheckBox.Size = new System.Drawing.Size(93, 17);
            this.SlopeCheckBox.TabIndex = 7;
            this.SlopeCheckBox.Text = "Positive Slope";
            this.toolTip1.SetToolTip(this.SlopeCheckBox, "Set to associate event with positive slope/edge.");
            this.SlopeCheckBox.UseVisualStyleBackColor = true;
            // 
            // ErrorCheckBox
            // 
            this.ErrorCheckBox.AutoSize = true;
            this.ErrorCheckBox.Enabled = false;
            this.ErrorCheckBox.Location = new System.Drawing.Point(75, 60);
            this.ErrorCheckBox.Name = "ErrorCheckBox";
            this.ErrorCheckBox.Size = new System.Drawing.Size(48, 17);
            this.ErrorCheckBox.TabIndex = 4;
            this.ErrorCheckBox.Text = "Error";
            this.toolTip1.SetToolTip(this.ErrorCheckBox, "Set error flag. Use LXIERROR event ID.");
            this.ErrorCheckBox.UseVisualStyleBackColor = true;
            // 
            // FlagsLabel
            // 
            this.FlagsLabel.AutoSize = true;
            this.FlagsLabel.Location = new System.Drawing.Point(11, 61);
            this.FlagsLabel.Name = "FlagsLabel";
            this.FlagsLabel.Size = new System.Drawing.Size(32, 13);
            this.FlagsLabel.TabIndex = 3;
            this.FlagsLabel.Text = "Flags";
            // 
            // ReceivedGroupBox
            // 
            this.ReceivedGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ReceivedGroupBox.Controls.Add(this.ReceiveRichTextBox);
            this.ReceivedGroupBox.Controls.Add(this.StopReceiveButton);
            this.ReceivedGroupBox.Controls.Add(this.StartReceiveButton);
            this.ReceivedGroupBox.Controls.Add(this.ReceivePortLabel);
            this.ReceivedGroupBox.Controls.Add(this.ReceivePortNumericUpDown);
            this.ReceivedGroupBox.Location = new System.Drawing.Point(328, 21);
            this.ReceivedGroupBox.Name = "ReceivedGroupBox";
            this.ReceivedGroupBox.Size = new System.Drawing.Size(291, 441);
            this.ReceivedGroupBox.TabIndex = 0;
            this.ReceivedGroupBox.TabStop = false;
            this.ReceivedGroupBox.Text = "LXI Event Receive";
            // 
            // ReceiveRichTextBox
            // 
            this.ReceiveRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ReceiveRichTextBox.ContextMenuStrip = this.ReceiveTextBoxContextMenuStrip;
            this.ReceiveRichTextBox.Location = new System.Drawing.Point(18, 45);
            this.ReceiveRichTextBox.Name = "ReceiveRichTextBox";
            this.ReceiveRichTextBox.Size = new System.Drawing.Size(258, 380);
            this.ReceiveRichTextBox.TabIndex = 4;
            this.ReceiveRichTextBox.Text = "";
            this.toolTip1.SetToolTip(this.ReceiveRichTextBox, "Received Event Summary.  Right Click for copy and clear options.");
            // 
            // ReceiveTextBoxContextMenuStrip
            // 
            this.ReceiveTextBoxContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ReceiveSelectAllToolStripMenuItem,
            this.ReceiveCopyToolStripMenuItem,
            this.ReceiveClearToolStripMenuItem});
            this.ReceiveTextBoxContextMenuStrip.Name = "ReceiveTextBoxContextMenuStrip";
            this.ReceiveTextBoxContextMenuStrip.ShowImageMargin = false;
            this.ReceiveTextBoxContextMenuStrip.Size = new System.Drawing.Size(104, 70);
            this.ReceiveTextBoxContextMenuStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ReceiveTextBoxContextMenuStrip_ItemClicked);
            // 
            // ReceiveSelectAllToolStripMenuItem
            // 
            this.ReceiveSelectAllToolStripMenuItem.Name = "ReceiveSelectAllToolStripMenuItem";
            this.ReceiveSelectAllToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.ReceiveSelectAllToolStripMenuItem.Text = "Select All";
            // 
            // ReceiveCopyToolStripMenuItem
            // 
            this.ReceiveCopyToolStripMenuItem.Name = "ReceiveCopyToolStripMenuItem";
            this.ReceiveCopyToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.ReceiveCopyToolStripMenuItem.Text = "Copy";
            // 
            // ReceiveClearToolStripMenuItem
            // 
            this.ReceiveClearToolStripMenuItem.Name = "ReceiveClearToolStripMenuItem";
            this.ReceiveClearToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.ReceiveClearToolStripMenuItem.Text = "Clear";
            // 
            // StopReceiveButton
            // 
            this.StopReceiveButton.Location = new System.Drawing.Point(85, 16);
            this.StopReceiveButton.Name = "StopReceiveButton";
            this.StopReceiveButton.Size = new System.Drawing.Size(65, 23);
            this.StopReceiveButton.TabIndex = 1;
            this.StopReceiveButton.Text = "Stop";
            this.toolTip1.SetToolTip(this.StopReceiveButton, "Stop receiving LXI events.");
            this.StopReceiveButton.UseVisualStyleBackColor = true;
            this.StopReceiveButton.Click += new System.EventHandler(this.StopReceiveButton_Click);
            // 
            // StartReceiveButton
            // 
            this.StartReceiveButton.Location = new System.Drawing.Point(18, 16);
            this.StartReceiveButton.Name = "StartReceiveButton";
            this.StartReceiveButton.Size = new System.Drawing.Size(61, 23);
            this.StartReceiveButton.TabIndex = 0;
            this.StartReceiveButton.Text = "Start";
            this.toolTip1.SetToolTip(this.StartReceiveButton, "Start receiving LXI events seen by this computer.");
            this.StartReceiveButton.UseVisualStyleBackColor = true;
            this.StartReceiveButton.Click += new System.EventHandler(this.StartReceiveButton_Click);
            // 
            // ReceivePortLabel
            // 
            this.ReceivePortLabel.AutoSize = true;
            this.ReceivePortLabel.Location = new System.Drawing.Point(172, 21);
            this.ReceivePortLabel.Name = "ReceivePortLabel";
            this.ReceivePortLabel.Size = new System.Drawing.Size(26, 13);
            this.ReceivePortLabel.TabIndex = 2;
            this.ReceivePortLabel.Text = "Port";
            // 
            // ReceivePortNumericUpDown
            // 
            this.ReceivePortNumericUpDown.Location = new System.Drawing.Point(215, 19);
            this.ReceivePortNumericUpDown.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.ReceivePortNumericUpDown.Name = "ReceivePortNumericUpDown";
            this.ReceivePortNumericUpDown.Size = new System.Drawing.Size(61, 20);
            this.ReceivePortNumericUpDown.TabIndex = 3;
            this.toolTip1.SetToolTip(this.ReceivePortNumericUpDown, "Port on which to receive LXI Events.");
            this.ReceivePortNumericUpDown.Value = new decimal(new int[] {
            5044,
            0,
            0,
            0});
            // 
            // LxiEventViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ReceivedGroupBox);
            this.Controls.Add(this.SendEventGroup);
            this.Name = "LxiEventViewControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.Load += new System.EventHandler(this.LxiEventViewControl_Load);
            this.SendEventGroup.ResumeLayout(false);
            this.SendEventGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataIdNumericUpDown)).EndInit();
            this.AdvancedSettingsGroupBox.ResumeLayout(false);
            this.AdvancedSettingsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DomainNumericUpDown)).EndInit();
            this.ReceivedGroupBox.ResumeLayout(false);
            this.ReceivedGroupBox.PerformLayout();
            this.ReceiveTextBoxContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ReceivePortNumericUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox SendEventGroup;
        private System.Windows.Forms.Label TimeStampLabel;
        private System.Windows.Forms.TextBox TimeStampTextBox;
        private System.Windows.Forms.Label EventIdLabel;
        private System.Windows.Forms.ComboBox EventIdComboBox;
        private System.Windows.Forms.Label FlagsLabel;
        private System.Windows.Forms.CheckBox AcknowledgeCheckBox;
        private System.Windows.Forms.CheckBox SlopeCheckBox;
        private System.Windows.Forms.CheckBox ErrorCheckBox;
        private System.Windows.Forms.Label DomainLabel;
        private System.Windows.Forms.TextBox DataTextBox;
        private System.Windows.Forms.CheckBox IncludeDataCheckBox;
        private System.Windows.Forms.Button SendButton;
        private System.Windows.Forms.GroupBox ReceivedGroupBox;
        private System.Windows.Forms.TextBox DestinationTextBox;
        private System.Windows.Forms.Label DestinationLabel;
        private System.Windows.Forms.Button EditAdvancedButton;
        private System.Windows.Forms.Label ReceivePortLabel;
        private System.Windows.Forms.NumericUpDown ReceivePortNumericUpDown;
        private System.Windows.Forms.Button StartReceiveButton;
        private System.Windows.Forms.GroupBox AdvancedSettingsGroupBox;
        private System.Windows.Forms.Label DataIdLabel;
        private System.Windows.Forms.NumericUpDown DataIdNumericUpDown;
        private System.Windows.Forms.NumericUpDown DomainNumericUpDown;
        private System.Windows.Forms.Button StopReceiveButton;
        private System.Windows.Forms.CheckBox m_afterSendCheckBox;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.RichTextBox ReceiveRichTextBox;
        private System.Windows.Forms.ContextMenuStrip ReceiveTextBoxContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem ReceiveSelectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ReceiveCopyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ReceiveClearToolStripMenuItem;
        private System.Windows.Forms.CheckBox StatelessCheckBox;
    }
}
