// Does the host program's part: finds the plug-in's action, shows its setup panel and runs it.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using STQCDecoder2.PluginFramework;

internal static class Program
{
	[STAThread]
	private static void Main()
	{
		// Single throws unless exactly one type in the loaded assembly carries
		// SequenceActionAttribute.
		Type type = Assembly.Load("PASOSPSMS.Plugin").GetTypes().Single(t => t.IsDefined(typeof(SequenceActionAttribute)));
		ISequenceAction action = (ISequenceAction)Activator.CreateInstance(type);
		Control panel = action.CreateActionControl();
		panel.Dock = DockStyle.Fill;
		Button run = new Button { Text = "Run", Dock = DockStyle.Bottom };
		Label result = new Label { Dock = DockStyle.Bottom, Height = 40 };
		// Captured by the click handler, so it lives across clicks; the first run passes null.
		DateTime? lastInvocation = null;
		run.Click += async (sender, e) =>
		{
			// Read before the new stamp, so the action sees the previous click's time, not this
			// one's.
			DateTime? previous = lastInvocation;
			lastInvocation = DateTime.Now;
			try
			{
				// The panel's argument is read at click time, so edits made in the panel are used;
				// a failed cast lands in the catch below.
				result.Text = await ((ISequenceActionAsync)action).InvokeAsync(null, null, ((ISequenceActionControl)panel).Argument, previous, null, CancellationToken.None);
			}
			catch (Exception exception)
			{
				// Any exception is shown in the label rather than ending the program.
				result.Text = exception.Message;
			}
		};
		Form form = new Form { Text = action.Name, Width = 320, Height = 260 };
		// The Fill panel is first in the collection, so it is docked last and takes the space the
		// two bottom controls leave.
		form.Controls.AddRange(new Control[] { panel, run, result });
		Application.Run(form);
	}
}
