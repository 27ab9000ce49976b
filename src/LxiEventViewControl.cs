/*
 * A Windows Forms user control that builds LXI event messages from its send controls and lists the
 * messages received on a chosen port. The Load handler creates the LxiEventManager, fills the
 * event IDs, sets the destination path and subscribes to MessageArrived. The send, receive and
 * edit handlers return early while that manager is null, so they do nothing before Load or after
 * Close. Sending and the Edit dialog share m_destinationPath, which the manager uses to key send
 * connections and sequence numbers. Whether receiving is active is tracked only by the Stop
 * button's Enabled state.
 */
using Agilent.TMFramework.Lxi.Timing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.TMFramework.Lxi.Event
{
    /// <summary>
    /// User control for LXI event view.  This control allows a user to send
    /// and receive LXI events.
    /// </summary>
    public partial class LxiEventViewControl : UserControl
    {
        /// <summary>
        /// Shown in the "Receiving from" header line until AdapterDescription is set.
        /// </summary>
        private const string c_defaultAdapterDescription = "Default Adapter";
        /// <summary>
        /// 2 &lt;&lt; 16 is 131072 characters, the receive log length that triggers trimming.
        /// </summary>
        private const int c_maxEventTextLength = (2 << 16);
        /// <summary>
        /// 2 &lt;&lt; 13 is 16384 characters dropped from the front of the receive log on each
        /// trim.
        /// </summary>
        private const int c_eventTextLengthDecrement = (2 << 13);
        private string m_adapterAddress = String.Empty;
        private string m_adapterDescription = c_defaultAdapterDescription;
        private LxiEventManager m_eventManager;
        /// <summary>
        /// Replaced in Load by a path to the all-address on the LXI port, and set to null by Close.
        /// </summary>
        private DestinationPath m_destinationPath = DestinationPath.DefaultDestinationPath;

        public LxiEventViewControl()
        {
            // Only the controls are built here; the event manager is created later, in the Load
            // handler.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the address of the adapter to which to bind event sender/listener.
        /// </summary>
        /// <remarks>
        /// This should be the address assigned to the adapter by the LAN configuration.
        /// If this string is Empty, the event sender/listener will bind to the adapter
        /// to which the default address maps.
        /// </remarks>
        public string AdapterAddress
        {
            get { return this.m_adapterAddress; }
            // Acts only when the value changes. Before Load it only stores the value, which Load
            // then hands to the manager. After Load it also stops any receive and closes the send
            // connection for the current path, so both use the new adapter.
            set
            {
                if (this.m_adapterAddress != value)
                {
                    this.m_adapterAddress = value;
                    if (m_eventManager != null)
                    {
                        this.m_eventManager.AdapterAddress = this.m_adapterAddress;
                        StopReceiving();
                        m_eventManager.CloseSendConnection(m_destinationPath);
                    }
                }
            }
        }

        ///<summary>
        /// Gets or sets the description for the adapter.
        ///</summary>
        /// <remarks>
        /// Max length is 30 characters, longer lengths will be truncated
        /// </remarks>
        public string AdapterDescription
        {
            get { return this.m_adapterDescription; }
            set
            {
                // A null value is ignored and keeps the previous description.
                if (value == null)
                {
                    return;
                }
                this.m_adapterDescription = value;
                // Keeps the result at 30 characters. For example, a 35-character value becomes its
                // first 27 characters plus "...".
                if (m_adapterDescription.Length > 30)
                {
                    m_adapterDescription = m_adapterDescription.Substring(0, 27) + "...";
                }
            }
        }


        /// <summary>
        /// Shuts down this LXI event view and releases internal resources.
        /// </summary>
        public void Close()
        {
            // After this, the handlers that check the manager for null do nothing, and
            // AdapterAddress changes are only stored.
            if (m_eventManager != null)
            {
                m_eventManager.Dispose();
                m_eventManager = null;
            }
            m_destinationPath = null;
        }

        /// <summary>
        /// Builds the send time as the current time or a new LxiEventTime, then adds the parsed
        /// timestamp text to it. Seconds and fraction are parsed separately, so with a base
        /// fraction of 0.9 the text "2.25" adds 2 seconds and 0.25. That sums to 1.15, which
        /// carries one second and leaves a fraction of 0.15.
        /// </summary>
        private LxiEventTime BuildSendTime()
        {
            LxiEventTime time;
            if (m_afterSendCheckBox.Checked)
            {
                time = LxiEventTime.Now;
            }
            else
            {
                time = new LxiEventTime();
            }
            try
            {
                // Text with no dot, such as "5", adds only seconds. Text with two dots, such as
                // "1.2.3", splits into three parts, so only "1" is applied.
                string[] timestamps = this.TimeStampTextBox.Text.Split('.');
                time.Seconds += Double.Parse(timestamps[0]);
                if (timestamps.Length == 2)//we have seconds and fractional seconds
                {
                    double frac = time.FractionalSeconds + Double.Parse("0." + timestamps[1]);
                    if (frac > 1)
                    {
                        time.Seconds += 1;
                        time.FractionalSeconds = frac - 1;
                    }
                    else
                    {
                        time.FractionalSeconds = frac;
                    }

                }
            }
            catch (Exception ex)
            {
                // Parse errors are reported, and the time is still returned. Any seconds already
                // added before the failure stay in it.
                MessageBox.Show(this, String.Format("Timestamp format is invalid; defaulting timestamp.\r\n{0}\r\nCorrect timestamp format is LXI Seconds.FractionalSeconds.",
                    ex.Message), "LXI Timestamp Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return time;
        }

        /// <summary>
        /// Collapses the selection at the end of the text so that ScrollToCaret brings the newest
        /// line into view.
        /// </summary>
        private void ScrollReceiveTextBoxToBottom()
        {
            ReceiveRichTextBox.SuspendLayout();
            ReceiveRichTextBox.SelectionLength = 0;
            ReceiveRichTextBox.SelectionStart = ReceiveRichTextBox.TextLength;
            ReceiveRichTextBox.ScrollToCaret();
            ReceiveRichTextBox.ResumeLayout();
        }

        private void StopReceiving()
        {
            if (m_eventManager == null)
            {
                return;
            }

            // The Stop button being enabled is taken to mean receiving is active. It must be read
            // before it is disabled below, or the stop notice would never be appended.
            if (StopReceiveButton.Enabled)
            {
                //We are receiving, so append text
                ReceiveRichTextBox.Text +=
                    "\r\nReceive stopped.\r\nClick 'Start' to begin receiving";
                ReceiveRichTextBox.ReadOnly = true;
                ScrollReceiveTextBoxToBottom();
            }
            ReceivePortNumericUpDown.Enabled = true;
            StartReceiveButton.Enabled = true;
            StopReceiveButton.Enabled = false;
            m_eventManager.StopMessageNotification();
        }

        private void LxiEventViewControl_Load(object sender, EventArgs e)
        {
            // The manager is created first because every handler below checks it for null.
            m_eventManager = new LxiEventManager();
            m_eventManager.AdapterAddress = m_adapterAddress;
            EventIdComboBox.Items.AddRange(new string[] { 
                "LAN0", "LAN1", "LAN2", "LAN3", "LAN4", "LAN5", "LAN6", "LAN7"});
            EventIdComboBox.SelectedIndex = 0;
            m_destinationPath = new DestinationPath();
            // The starting destination has a single entry, the all-address on the LXI port. The
            // text box shows its Path string.
            m_destinationPath.Add(DestinationPath.AllAddress, DestinationPath.LxiPort);
            DestinationTextBox.Text = m_destinationPath.Path;
            m_eventManager.MessageArrived += new LxiMessageArrivedEventHandler(m_eventManager_MessageArrived);
            StartReceiveButton.Enabled = true;
            StopReceiveButton.Enabled = false;
            ReceiveRichTextBox.Text = "Click 'Start' to begin receiving";
            ReceiveRichTextBox.ReadOnly = true;
        }

        private void m_eventManager_MessageArrived(object sender, LxiMessageArrivedEventArgs data)
        {
            ReceiveRichTextBox.SuspendLayout();
            //Manage textbox size.
            if (ReceiveRichTextBox.TextLength > c_maxEventTextLength)
            {
                //remove the first 2^14 characters
                ReceiveRichTextBox.Text = ReceiveRichTextBox.Text.Remove(0, c_eventTextLengthDecrement);
            }
            // A null message and one whose ToString is empty both show as the same placeholder.
            if (data.LxiMessage == null ||
                data.LxiMessage.ToString().Length == 0)
            {
                ReceiveRichTextBox.AppendText("\r\n<NO DATA>\r\n");
            }
            else
            {
                ReceiveRichTextBox.AppendText("\r\n" + data.LxiMessage.ToString());
            }
            ScrollReceiveTextBoxToBottom();
        }

        private void SendButton_Click(object sender, EventArgs e)
        {
            if (m_eventManager == null)
            {
                return;
            }
            LxiEventMessage lxiMessage = new LxiEventMessage();
            try
            {
                lxiMessage.Domain = (int)DomainNumericUpDown.Value;
                lxiMessage.EventID = EventIdComboBox.Text;
                // The sequence number is requested per destination path and domain, so changing
                // either changes the number sequence used.
                lxiMessage.Sequence = m_eventManager.GetNextLxiSequenceId(m_destinationPath, lxiMessage.Domain);
                lxiMessage.Time = this.BuildSendTime();
                // Maps the four flag check boxes to LxiEventFlags. EditAdvancedButton_Click
                // repeats this mapping and its reverse, so all three must stay in step.
                lxiMessage.Flags = ((ErrorCheckBox.Checked) ? LxiEventFlags.Error : 0) |
                    ((StatelessCheckBox.Checked) ? LxiEventFlags.Stateless : 0) |
                    ((SlopeCheckBox.Checked) ? LxiEventFlags.HWSlope : 0) |
                    ((AcknowledgeCheckBox.Checked) ? LxiEventFlags.Acknowledgement : 0);
                if (IncludeDataCheckBox.Checked)
                {
                    // Each character becomes one byte by keeping only its low 8 bits. For example,
                    // 'é' (U+00E9) becomes 0xE9, and any character above U+00FF loses its high
                    // byte.
                    byte[] bytes = new byte[DataTextBox.Text.Length];
                    int i = 0;
                    foreach (char element in DataTextBox.Text.ToCharArray())
                    {
                        bytes[i++] = (byte)element;
                    }
                    LxiData datum = new LxiData(bytes, (int)DataIdNumericUpDown.Value);
                    lxiMessage.Data = new LxiData[] { datum };
                }
                m_eventManager.SendEvent(lxiMessage, m_destinationPath);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // Joins the messages of the whole inner-exception chain, each on an indented line.
                for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                {
                    message += "\r\n  " + innerEx.Message;
                }
                message += "\r\n\r\nConnections will restart on next send.";
                MessageBox.Show(message, "Send Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Closes the connection for this path after any failure in building or sending, so
                // the next send starts from a fresh connection.
                m_eventManager.CloseSendConnection(m_destinationPath);
            }
        }

        private void IncludeDataCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_eventManager == null)
            {
                return;
            }
            // The data text and its ID are editable only while data is included. The ID box is
            // also disabled otherwise.
            DataTextBox.ReadOnly = !IncludeDataCheckBox.Checked;
            DataIdNumericUpDown.ReadOnly = !IncludeDataCheckBox.Checked;
            DataIdNumericUpDown.Enabled = IncludeDataCheckBox.Checked;
        }

        private void StartReceiveButton_Click(object sender, EventArgs e)
        {
            if (m_eventManager == null)
            {
                return;
            }
            // The log is reset before the attempt, so on failure the error text replaces this
            // header.
            ReceiveRichTextBox.Text = String.Format("Receiving from {0}\r\n", m_adapterDescription);
            try
            {
                m_eventManager.StartMessageNotification((int)(ReceivePortNumericUpDown.Value));
                ReceiveRichTextBox.ReadOnly = false;
                ReceivePortNumericUpDown.Enabled = false;
                StartReceiveButton.Enabled = false;
                StopReceiveButton.Enabled = true;
            }
            catch (Exception ex)
            {
                ReceiveRichTextBox.Text = "Error starting listening";
                while (ex != null)
                {
                    ReceiveRichTextBox.Text += "\r\n  " + ex.Message;
                    ex = ex.InnerException;
                }
                ReceiveRichTextBox.Text += "\r\nClick 'Start' to attempt start again.";
                // After a failed start, Start stays enabled and Stop is enabled too. Clicking Stop
                // then runs StopReceiving as if receiving had been active.
                StopReceiveButton.Enabled = true;
            }
            this.ScrollReceiveTextBoxToBottom();
        }

        private void StopReceiveButton_Click(object sender, EventArgs e)
        {
            StopReceiving();
        }

        private void EditAdvancedButton_Click(object sender, EventArgs e)
        {
            if (m_eventManager == null)
            {
                return;
            }
            LxiSendOptionsDialog dialog = new LxiSendOptionsDialog();
            dialog.Domain = (int)DomainNumericUpDown.Value;
            dialog.Flags = ((ErrorCheckBox.Checked) ? LxiEventFlags.Error : 0) |
                ((StatelessCheckBox.Checked) ? LxiEventFlags.Stateless : 0) |
                ((SlopeCheckBox.Checked) ? LxiEventFlags.HWSlope : 0) |
                ((AcknowledgeCheckBox.Checked) ? LxiEventFlags.Acknowledgement : 0);
            // The dialog edits a clone, so a cancelled dialog or a failed change leaves
            // m_destinationPath as it was.
            dialog.DestinationPath = m_destinationPath.Clone();
            DialogResult result = dialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                this.DomainNumericUpDown.Value = dialog.Domain;
                // Paths are compared by their Path string; the connection is changed only when
                // that text differs.
                if (m_destinationPath.Path != dialog.DestinationPath.Path)
                {
                    try
                    {
                        m_eventManager.ChangeSendConnection(m_destinationPath, dialog.DestinationPath);
                        // The new path is adopted only after the manager has moved its connection
                        // to it.
                        m_destinationPath = dialog.DestinationPath;
                        DestinationTextBox.Text = m_destinationPath.Path;
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                        for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                        {
                            message += "\r\n  " + innerEx.Message;
                        }
                        message += "\r\n\r\nDestinations will revert to prior setting.";
                        // On failure the old path is kept, and its connection is closed so the
                        // next send reopens it.
                        m_eventManager.CloseSendConnection(m_destinationPath);
                        MessageBox.Show(message, "Destination Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // The flags and domain from the dialog are applied even when the destination
                // change failed.
                this.ErrorCheckBox.Checked = ((dialog.Flags & LxiEventFlags.Error) != 0);
                this.AcknowledgeCheckBox.Checked = ((dialog.Flags & LxiEventFlags.Acknowledgement) != 0);
                this.StatelessCheckBox.Checked = ((dialog.Flags & LxiEventFlags.Stateless) != 0);
                this.SlopeCheckBox.Checked = ((dialog.Flags & LxiEventFlags.HWSlope) != 0);
            }
            dialog.Dispose();
        }

        private void ReceiveTextBoxContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == ReceiveSelectAllToolStripMenuItem)
            {
                // Focus is taken first so the selection is visible when the menu closes.
                this.ReceiveRichTextBox.Focus();
                this.ReceiveRichTextBox.SelectAll();
            }
            else if (e.ClickedItem == ReceiveCopyToolStripMenuItem)
            {
                this.ReceiveRichTextBox.Copy();
            }
            else if (e.ClickedItem == ReceiveClearToolStripMenuItem)
            {
                // Mono's RichTextBox can't clear a selection.
                this.ReceiveRichTextBox.DeselectAll();
                this.ReceiveRichTextBox.Clear();
            }
        }
    }
}
