using System;
using System.Windows.Forms;

namespace Agilent.TMFramework.Lxi.Event
{
	/// <summary>
	/// Example host of LxiEventViewControl: one window that sends and receives LXI events.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Form form = new Form();
			form.Text = "LXI Events";

			LxiEventViewControl eventView = new LxiEventViewControl();
			form.ClientSize = eventView.Size;
			eventView.Dock = DockStyle.Fill;
			form.Controls.Add(eventView);
			// The control's event manager and the server connection are released with the window.
			form.FormClosing += delegate { eventView.Close(); };

			Application.Run(form);
		}
	}
}
