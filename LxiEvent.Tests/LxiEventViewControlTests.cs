/*
 * Drives LxiEventViewControl and LxiSendOptionsDialog through their named child controls inside a
 * real form, as a user would. ShowView installs a Windows Forms synchronization context before it
 * creates the view. Because of that, arriving messages are posted to this thread and reach the
 * receive box only while the test pumps messages with Application.DoEvents. Dispose closes the
 * form, which closes the view, and then waits for the shared server process to exit so that the
 * next test starts without it.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.TMFramework.Lxi.Event;
using Xunit;

namespace Agilent.TMFramework.Lxi.Event.Tests
{
    public class LxiEventViewControlTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own form, because xunit creates a new instance of the class for each
        /// test and calls Dispose after it.
        /// </summary>
        readonly Form m_form = new Form();

        public void Dispose()
        {
            m_form.Close();
            m_form.Dispose();
            ReceiveTests.WaitForServerExit();
        }

        /// <summary>
        /// Searches every level below parent for a control with that Name. The [0] throws
        /// IndexOutOfRangeException if nothing has the name, and the cast throws if the control has
        /// another type.
        /// </summary>
        T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        LxiEventViewControl ShowView()
        {
            // Messages are posted back to the thread that started listening, as in a program.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            LxiEventViewControl view = new LxiEventViewControl();
            m_form.ClientSize = view.Size;
            view.Dock = DockStyle.Fill;
            m_form.Controls.Add(view);
            // Closing the form closes the view, which releases the view's event manager and server
            // connection. Dispose depends on this before it waits for the server to exit.
            m_form.FormClosing += delegate { view.Close(); };
            m_form.Show();
            return view;
        }

        [Fact]
        public void StartAndSendShowTheEventInTheReceiveBox()
        {
            LxiEventViewControl view = ShowView();
            Assert.Equal("ALL:5044", Find<TextBox>(view, "DestinationTextBox").Text);
            Find<Button>(view, "StartReceiveButton").PerformClick();
            RichTextBox receiveBox = Find<RichTextBox>(view, "ReceiveRichTextBox");
            Assert.StartsWith("Receiving from", receiveBox.Text);

            Find<Button>(view, "SendButton").PerformClick();
            // WaitUntil pumps the message queue between tries, so the posted arrival is handled on
            // this thread. The box text is passed as the failure message.
            Assert.True(ReceiveTests.WaitUntil(() => receiveBox.Text.Contains("EventId:    LAN0"), Application.DoEvents), receiveBox.Text);

            Find<CheckBox>(view, "IncludeDataCheckBox").Checked = true;
            Find<TextBox>(view, "DataTextBox").Text = "hello";
            Find<Button>(view, "SendButton").PerformClick();
            // With IncludeDataCheckBox checked, the text goes out as one data block, shown with Id
            // 0 and a length of five for "hello".
            Assert.True(ReceiveTests.WaitUntil(() => receiveBox.Text.Contains("Data:       Id = 0 Length = 5"), Application.DoEvents), receiveBox.Text);
        }

        [Fact]
        public void ReceiveMenuCopiesAndClearsAScrolledSelection()
        {
            RichTextBox receiveBox = Find<RichTextBox>(ShowView(), "ReceiveRichTextBox");
            // More lines than the box shows, so that it has a scroll bar.
            receiveBox.Text += new string('\n', 100);
            ContextMenuStrip menu = receiveBox.ContextMenuStrip;
            // Under Mono PerformClick does not raise ItemClicked, the event that the control handles.
            MethodInfo onItemClicked = typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.Instance | BindingFlags.NonPublic);
            // Invokes the protected handler directly, with args naming the item, so that the
            // control's ItemClicked handler runs.
            Action<string> click = name => onItemClicked.Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items[name]) });

            click("ReceiveSelectAllToolStripMenuItem");
            click("ReceiveCopyToolStripMenuItem");
            Assert.Equal(receiveBox.Text, Clipboard.GetText());
            click("ReceiveClearToolStripMenuItem");
            Assert.Equal("", receiveBox.Text);
        }

        [Fact]
        public void SendOptionsDialogEditsDestinationsAndFlags()
        {
            LxiSendOptionsDialog dialog = new LxiSendOptionsDialog();
            dialog.DestinationPath = new DestinationPath("ALL");
            dialog.Show();
            TextBox destinations = Find<TextBox>(dialog, "DestinationTextBox");

            Find<TextBox>(dialog, "DestAddressTextBox").Text = "127.0.0.1";
            Find<NumericUpDown>(dialog, "DestPortNumericUpDown").Value = 2000;
            Find<Button>(dialog, "DestAddButton").PerformClick();
            // The added address and port are appended after the existing entry, and the text box
            // and DestinationPath stay equal.
            Assert.Equal("ALL:5044, 127.0.0.1:2000", destinations.Text);
            Assert.Equal(destinations.Text, dialog.DestinationPath.Path);

            Find<Button>(dialog, "DestClearButton").PerformClick();
            Assert.Equal("", destinations.Text);
            Assert.Empty(dialog.DestinationPath.Destinations);

            CheckBox error = Find<CheckBox>(dialog, "ErrorCheckBox");
            error.Checked = true;
            // Flags follows the check box each time it changes, in both directions.
            Assert.Equal(LxiEventFlags.Error, dialog.Flags);
            error.Checked = false;
            Assert.Equal(LxiEventFlags.None, dialog.Flags);

            Find<Button>(dialog, "OkayButton").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
        }
    }
}
