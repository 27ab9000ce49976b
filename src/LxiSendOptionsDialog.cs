/*
 * Lets the user edit the domain, destination path and flags of an outgoing LXI event. The caller
 * sets Domain, DestinationPath and Flags before showing the form. The Load handler copies them
 * into the controls. Each control's change or click handler then writes straight back to the
 * backing field, so the properties hold the edits as they are made. OK and Cancel only set
 * DialogResult and close the form, so the caller can check DialogResult to decide whether to read
 * the properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	///		The Dialog for the Send Options UI window. This holds
	///		general options for and LXI Event packet.
	/// </summary>
	public class LxiSendOptionsDialog : Form
	{
		// Properties
		// ----------
        /// <summary>
        ///		The LXI Domain. Default 0.
        /// </summary>
        public int Domain
        {
            get { return m_domain; }
            set { m_domain = value; }
        }
        /// <summary>
        /// Defaults to 0. The domain spinner's ValueChanged handler rewrites it on every change.
        /// </summary>
        private int m_domain;
 
        /// <summary>
        ///		The DestinationPath. One or many paths, specifying where
        ///		the LXI event is to be sent.
        /// </summary>
        public DestinationPath DestinationPath
        {
            get { return m_destinationPath; }
            set { m_destinationPath = value; }
        }
        DestinationPath m_destinationPath;

        /// <summary>
        ///		The LXI Event Flags.
        /// </summary>
        public LxiEventFlags Flags
        {
            get { return m_flags; }
            set { m_flags = value; }
        }
        /// <summary>
        /// Each flag checkbox sets or clears only its own bit here, so any other bits pass through
        /// the dialog unchanged.
        /// </summary>
        LxiEventFlags m_flags;

		// Methods
		// -------
        #region Constructors
        /// <summary>
        ///		Create the LxiSendOptions dialog
        /// </summary>
        public LxiSendOptionsDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }
        #endregion
		#region Event Handlers
        /// <summary>
        /// Runs once when the form loads, after the caller has set the properties, and pushes the
        /// stored values into the controls.
        /// </summary>
        void LxiSendOptionsDialog_Load(object sender, EventArgs e)
        {
            // The spinner only accepts 0 to 255, so a Domain outside that range makes this
            // assignment throw. Assigning Value and Checked here fires the change handlers below.
            // Each handler writes back the same value or bit it was just given, so the fields are
            // left as they were.
            this.DomainNumericUpDown.Value = m_domain;
            this.DestinationTextBox.Text = m_destinationPath.Path;

            if ((m_flags & LxiEventFlags.Error) != 0)
                this.ErrorCheckBox.Checked = true;
            else
                this.ErrorCheckBox.Checked = false;

            if ((m_flags & LxiEventFlags.Acknowledgement) != 0)
                this.AcknowledgeCheckBox.Checked = true;
            else
                this.AcknowledgeCheckBox.Checked = false;


            if ((m_flags & LxiEventFlags.Stateless) != 0)
                this.StatelessCheckBox.Checked = true;
            else
                this.StatelessCheckBox.Checked = false;

            if ((m_flags & LxiEventFlags.HWSlope) != 0)
                this.SlopeCheckBox.Checked = true;
            else
                this.SlopeCheckBox.Checked = false;

            DestinationGroupBox.Focus();
        }

        void DomainNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // The spinner has no decimal places and is limited to 0 to 255, so the cast to int
            // loses nothing.
            m_domain = (int)DomainNumericUpDown.Value;
        }

        void ErrorCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (ErrorCheckBox.Checked)
                m_flags |= LxiEventFlags.Error;
            else
            {
                // Clearing uses XOR, which toggles the bit, so the bit is tested first. Without
                // the test, unchecking a box whose bit is already clear would set it; for example,
                // flags 0 would become Error.
                if ((m_flags & LxiEventFlags.Error) != 0)
                    m_flags ^= LxiEventFlags.Error;
            }
        }

        void SlopeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (SlopeCheckBox.Checked)
                m_flags |= LxiEventFlags.HWSlope;
            else
            {
                if ((m_flags & LxiEventFlags.HWSlope) != 0)
                    m_flags ^= LxiEventFlags.HWSlope;
            }
        }

        void AcknowledgeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (AcknowledgeCheckBox.Checked)
                m_flags |= LxiEventFlags.Acknowledgement;
            else
            {
                if ((m_flags & LxiEventFlags.Acknowledgement) != 0)
                    m_flags ^= LxiEventFlags.Acknowledgement;
            }
        }

        void StatelessCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (StatelessCheckBox.Checked)
                m_flags |= LxiEventFlags.Stateless;
            else
            {
                if ((m_flags & LxiEventFlags.Stateless) != 0)
                    m_flags ^= LxiEventFlags.Stateless;
            }
        }

        void DestAddButton_Click(object sender, EventArgs e)
        {
        	// The port spinner is limited to 0 to 9999 and starts at 5044, so the decimal converts
        	// to int exactly.
        	m_destinationPath.Add(DestAddressTextBox.Text, (int)DestPortNumericUpDown.Value);
            
            // The destination text box is read-only and is only refreshed here and after Clear, so
            // it always shows the current Path.
            this.DestinationTextBox.Text = m_destinationPath.Path;
        }

        void DestClearButton_Click(object sender, EventArgs e)
        {
            m_destinationPath.Clear();
            this.DestinationTextBox.Text = m_destinationPath.Path;
        }

        void OkayButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close lets a caller that used ShowDialog tell OK from
            // Cancel.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        
        void CancelChangesButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

		#endregion
        #region Initialization
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are only released on an explicit Dispose call, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LxiSendOptionsDialog));
            this.DomainNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.DestinationTextBox = new System.Windows.Forms.TextBox();
            this.DomainLabel = new System.Windows.Forms.Label();
            this.AcknowledgeCheckBox = new System.Windows.Forms.CheckBox();
            this.SlopeCheckBox = new System.Windows.Forms.CheckBox();
            this.ErrorCheckBox = new System.Windows.Forms.CheckBox();
            this.FlagsLabel = new System.Windows.Forms.Label();
            this.OkayButton = new System.Windows.Forms.Button();
            this.CancelChangesButton = new System.Windows.Forms.Button();
            this.DestinationGroupBox = new System.Windows.Forms.GroupBox();
            this.DestClearButton = new System.Windows.Forms.Button();
            this.DestPortLabel = new System.Windows.Forms.Label();
            this.DestAddressLabel = new System.Windows.Forms.Label();
            this.DestAddButton = new System.Windows.Forms.Button();
            this.DestPortNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.DestAddressTextBox = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.StatelessCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.DomainNumericUpDown)).BeginInit();
            this.DestinationGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DestPortNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // DomainNumericUpDown
            // 
            this.DomainNumericUpDown.Location = new System.Drawing.Point(82, 12);
            this.DomainNumericUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.DomainNumericUpDown.Name = "DomainNumericUpDown";
            this.DomainNumericUpDown.Size = new System.Drawing.Size(120, 20);
            this.DomainNumericUpDown.TabIndex = 1;
            this.toolTip1.SetToolTip(this.DomainNumericUpDown, "LXI Domain for the LXI event. \'0\' is the default. ");
            this.DomainNumericUpDown.ValueChanged += new System.EventHandler(this.DomainNumericUpDown_ValueChanged);
            // 
            // DestinationTextBox
            // 
            this.DestinationTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DestinationTextBox.Location = new System.Drawing.Point(9, 19);
            this.DestinationTextBox.Name = "DestinationTextBox";
            this.DestinationTextBox.ReadOnly = true;
            this.DestinationTextBox.Size = new System.Drawing.Size(381, 20);
            this.DestinationTextBox.TabIndex = 0;
            this.DestinationTextBox.Text = "ALL:5044";
            this.toolTip1.SetToolTip(this.DestinationTextBox, "Where to send the event. Use \'Add\' and \'Clear\' to change.");
            // 
            // DomainLabel
            // 
            this.DomainLabel.AutoSize = true;
            this.DomainLabel.Location = new System.Drawing.Point(18, 20);
            this.DomainLabel.Name = "DomainLabel";
            this.DomainLabel.Size = new System.Drawing.Size(43, 13);
            this.DomainLabel.TabIndex = 0;
            this.DomainLabel.Text = "Domain";
            // 
            // AcknowledgeCheckBox
            // 
            this.AcknowledgeCheckBox.AutoSize = true;
            this.AcknowledgeCheckBox.Location = new System.Drawing.Point(82, 77);
            this.AcknowledgeCheckBox.Name = "AcknowledgeCheckBox";
            this.AcknowledgeCheckBox.Size = new System.Drawing.Size(91, 17);
            this.AcknowledgeCheckBox.TabIndex = 4;
            this.AcknowledgeCheckBox.Text = "Acknowledge";
            this.toolTip1.SetToolTip(this.AcknowledgeCheckBox, "Set Acknowledge flag for event responses.");
            this.AcknowledgeCheckBox.UseVisualStyleBackColor = true;
            this.AcknowledgeCheckBox.CheckedChanged += new System.EventHandler(this.AcknowledgeCheckBox_CheckedChanged);
            // 
            // SlopeCheckBox
            // 
            this.SlopeCheckBox.AutoSize = true;
            this.SlopeCheckBox.Location = new System.Drawing.Point(179, 77);
            this.SlopeCheckBox.Name = "SlopeCheckBox";
            this.SlopeCheckBox.Size = new System.Drawing.Size(93, 17);
            this.SlopeCheckBox.TabIndex = 6;
            this.SlopeCheckBox.Text = "Positive Slope";
            this.toolTip1.SetToolTip(this.SlopeCheckBox, "Set to associate event with positive slope/edge.");
            this.SlopeCheckBox.UseVisualStyleBackColor = true;
            this.SlopeCheckBox.CheckedChanged += new System.EventHandler(this.SlopeCheckBox_CheckedChanged);
            // 
            // ErrorCheckBox
            // 
            this.ErrorCheckBox.AutoSize = true;
            this.ErrorCheckBox.Location = new System.Drawing.Point(82, 53);
            this.ErrorCheckBox.Name = "ErrorCheckBox";
            this.ErrorCheckBox.Size = new System.Drawing.Size(48, 17);
            this.ErrorCheckBox.TabIndex = 3;
            this.ErrorCheckBox.Text = "Error";
            this.toolTip1.SetToolTip(this.ErrorCheckBox, "Set error flag. Use LXIERROR event ID.");
            this.ErrorCheckBox.UseVisualStyleBackColor = true;
            this.ErrorCheckBox.CheckedChanged += new System.EventHandler(this.ErrorCheckBox_CheckedChanged);
            // 
            // FlagsLabel
            // 
            this.FlagsLabel.AutoSize = true;
            this.FlagsLabel.Location = new System.Drawing.Point(18, 54);
            this.FlagsLabel.Name = "FlagsLabel";
            this.FlagsLabel.Size = new System.Drawing.Size(32, 13);
            this.FlagsLabel.TabIndex = 2;
            this.FlagsLabel.Text = "Flags";
            // 
            // OkayButton
            // 
            this.OkayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkayButton.Location = new System.Drawing.Point(246, 243);
            this.OkayButton.Name = "OkayButton";
            this.OkayButton.Size = new System.Drawing.Size(75, 23);
            this.OkayButton.TabIndex = 8;
            this.OkayButton.Text = "OK";
            this.toolTip1.SetToolTip(this.OkayButton, "Close dialog and save changes.");
            this.OkayButton.UseVisualStyleBackColor = true;
            this.OkayButton.Click += new System.EventHandler(this.OkayButton_Click);
            // 
            // CancelChangesButton
            // 
            this.CancelChangesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelChangesButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelChangesButton.Location = new System.Drawing.Point(327, 243);
            this.CancelChangesButton.Name = "CancelChangesButton";
            this.CancelChangesButton.Size = new System.Drawing.Size(75, 23);
            this.CancelChangesButton.TabIndex = 9;
            this.CancelChangesButton.Text = "Cancel";
            this.toolTip1.SetToolTip(this.CancelChangesButton, "Close dialog and discard changes.");
            this.CancelChangesButton.UseVisualStyleBackColor = true;
            this.CancelChangesButton.Click += new System.EventHandler(this.CancelChangesButton_Click);
            // 
            // DestinationGroupBox
            // 
            this.DestinationGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DestinationGroupBox.Controls.Add(this.DestClearButton);
            this.DestinationGroupBox.Controls.Add(this.DestPortLabel);
            this.DestinationGroupBox.Controls.Add(this.DestAddressLabel);
            this.DestinationGroupBox.Controls.Add(this.DestAddButton);
            this.DestinationGroupBox.Controls.Add(this.DestPortNumericUpDown);
            this.DestinationGroupBox.Controls.Add(this.DestAddressTextBox);
            this.DestinationGroupBox.Controls.Add(this.DestinationTextBox);
            this.DestinationGroupBox.Location = new System.Drawing.Point(12, 112);
            this.DestinationGroupBox.Name = "DestinationGroupBox";
            this.DestinationGroupBox.Size = new System.Drawing.Size(411, 111);
            this.DestinationGroupBox.TabIndex = 7;
            this.DestinationGroupBox.TabStop = false;
            this.DestinationGroupBox.Text = "Instrument Destinations";
            // 
            // DestClearButton
            // 
            this.DestClearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DestClearButton.Location = new System.Drawing.Point(314, 70);
            this.DestClearButton.Name = "DestClearButton";
            this.DestClearButton.Size = new System.Drawing.Size(75, 23);
            this.DestClearButton.TabIndex = 6;
            this.DestClearButton.Text = "Clear";
            this.toolTip1.SetToolTip(this.DestClearButton, "Clear the destination path.");
            this.DestClearButton.UseVisualStyleBackColor = true;
            this.DestClearButton.Click += new System.EventHandler(this.DestClearButton_Click);
            // 
            // DestPortLabel
            // 
            this.DestPortLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DestPortLabel.AutoSize = true;
            this.DestPortLabel.Location = new System.Drawing.Point(155, 54);
            this.DestPortLabel.Name = "DestPortLabel";
            this.DestPortLabel.Size = new System.Drawing.Size(26, 13);
            this.DestPortLabel.TabIndex = 3;
            this.DestPortLabel.Text = "Port";
            // 
            // DestAddressLabel
            // 
            this.DestAddressLabel.AutoSize = true;
            this.DestAddressLabel.Location = new System.Drawing.Point(9, 54);
            this.DestAddressLabel.Name = "DestAddressLabel";
            this.DestAddressLabel.Size = new System.Drawing.Size(101, 13);
            this.DestAddressLabel.TabIndex = 1;
            this.DestAddressLabel.Text = "IP Address or Name";
            // 
            // DestAddButton
            // 
            this.DestAddButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DestAddButton.Location = new System.Drawing.Point(224, 70);
            this.DestAddButton.Name = "DestAddButton";
            this.DestAddButton.Size = new System.Drawing.Size(75, 23);
            this.DestAddButton.TabIndex = 5;
            this.DestAddButton.Text = "Add";
            this.toolTip1.SetToolTip(this.DestAddButton, "Add the address and port to the destination path.");
            this.DestAddButton.UseVisualStyleBackColor = true;
            this.DestAddButton.Click += new System.EventHandler(this.DestAddButton_Click);
            // 
            // DestPortNumericUpDown
            // 
            this.DestPortNumericUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DestPortNumericUpDown.Location = new System.Drawing.Point(140, 73);
            this.DestPortNumericUpDown.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.DestPortNumericUpDown.Name = "DestPortNumericUpDown";
            this.DestPortNumericUpDown.Size = new System.Drawing.Size(78, 20);
            this.DestPortNumericUpDown.TabIndex = 4;
            this.toolTip1.SetToolTip(this.DestPortNumericUpDown, "\'5044\' is the default LXI port. Other ports reach custom configured instruments. " +
                    "");
            this.DestPortNumericUpDown.Value = new decimal(new int[] {
            5044,
            0,
            0,
            0});
            // 
            // DestAddressTextBox
            // 
            this.DestAddressTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DestAddressTextBox.Location = new System.Drawing.Point(9, 73);
            this.DestAddressTextBox.Name = "DestAddressTextBox";
            this.DestAddressTextBox.Size = new System.Drawing.Size(125, 20);
            this.DestAddressTextBox.TabIndex = 2;
            this.DestAddressTextBox.Text = "ALL";
            this.toolTip1.SetToolTip(this.DestAddressTextBox, "\'ALL\' reaches local instruments. An IP address or domain name reaches a distant o" +
                    "ne.");
            // 
            // StatelessCheckBox
            // 
            this.StatelessCheckBox.AutoSize = true;
            this.StatelessCheckBox.Location = new System.Drawing.Point(179, 54);
            this.StatelessCheckBox.Name = "StatelessCheckBox";
            this.StatelessCheckBox.Size = new System.Drawing.Size(69, 17);
            this.StatelessCheckBox.TabIndex = 5;
            this.StatelessCheckBox.Text = "Stateless";
            this.toolTip1.SetToolTip(this.StatelessCheckBox, "Set to indicate Slope flag should be ignored.");
            this.StatelessCheckBox.UseVisualStyleBackColor = true;
            this.StatelessCheckBox.CheckedChanged += new System.EventHandler(this.StatelessCheckBox_CheckedChanged);
            // 
            // LxiSendOptionsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 289);
            this.Controls.Add(this.StatelessCheckBox);
            this.Controls.Add(this.CancelChangesButton);
            this.Controls.Add(this.OkayButton);
            this.Controls.Add(this.DomainNumericUpDown);
            this.Controls.Add(this.DomainLabel);
            this.Controls.Add(this.AcknowledgeCheckBox);
            this.Controls.Add(this.SlopeCheckBox);
            this.Controls.Add(this.ErrorCheckBox);
            this.Controls.Add(this.FlagsLabel);
            this.Controls.Add(this.DestinationGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LxiSendOptionsDialog";
            this.Text = "LXI Send Options";
            this.Load += new System.EventHandler(this.LxiSendOptionsDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.DomainNumericUpDown)).EndInit();
            this.DestinationGroupBox.ResumeLayout(false);
            this.DestinationGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DestPortNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Owns toolTip1, which InitializeComponent creates with this container, so disposing the
        /// container disposes the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NumericUpDown DomainNumericUpDown;
        private System.Windows.Forms.TextBox DestinationTextBox;
        private System.Windows.Forms.Label DomainLabel;
        private System.Windows.Forms.CheckBox AcknowledgeCheckBox;
        private System.Windows.Forms.CheckBox SlopeCheckBox;
        private System.Windows.Forms.CheckBox ErrorCheckBox;
        private System.Windows.Forms.Label FlagsLabel;
        private System.Windows.Forms.Button OkayButton;
        private System.Windows.Forms.Button CancelChangesButton;
        private System.Windows.Forms.GroupBox DestinationGroupBox;
        private System.Windows.Forms.Button DestAddButton;
        private System.Windows.Forms.NumericUpDown DestPortNumericUpDown;
        private System.Windows.Forms.TextBox DestAddressTextBox;
        private System.Windows.Forms.Label DestPortLabel;
        private System.Windows.Forms.Label DestAddressLabel;
        private System.Windows.Forms.Button DestClearButton;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox StatelessCheckBox;
        #endregion
	}
}
