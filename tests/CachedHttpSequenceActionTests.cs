/*
 * Runs the plug-in's HTTP-sending action against a local HttpListener: each case points
 * Configuration.Default.ServerAddress at a free loopback port and creates the action found by its
 * attribute id. The InvokeAsync helper races the listener's next request against the action's
 * result, which tells whether a request was sent and to what URL. The cases cover the action's
 * listed text, the setting defaults, the panel's argument round trip, what a send carries, and the
 * inputs that send nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using STQCDecoder2.PluginFramework;
using STQCDecoder2.TELRITIA;
using Xunit;

// The cases share Configuration.Default and the action's per-item gate: each uses its own item number
// and restores what it changes.
public class CachedHttpSequenceActionTests : IDisposable
{
	/// <summary>
	/// Saved before the constructor changes the shared setting, so Dispose can put it back.
	/// </summary>
	private readonly string serverAddress = Configuration.Default.ServerAddress;
	private readonly HttpListener server = new HttpListener();
	private readonly ISequenceAction action;
	private Task<HttpListenerContext> received;
	public CachedHttpSequenceActionTests()
	{
		// The test thread runs no message loop for the panel's context to post the action's awaits to.
		WindowsFormsSynchronizationContext.AutoInstall = false;
		// Port 0 makes the system pick a free port, which is read and then released for the
		// listener.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Configuration.Default.ServerAddress = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		// HttpListener prefixes must end in "/", hence the trailing slash in the address.
		this.server.Prefixes.Add(Configuration.Default.ServerAddress);
		this.server.Start();
		// Single throws unless exactly one type in the assembly defining ISequenceAction has this
		// id.
		Type type = typeof(ISequenceAction).Assembly.GetTypes().Single(t => t.GetCustomAttribute<SequenceActionAttribute>()?.Id == "2ae6dfc5-66d8-4251-8af9-103684dbc6d9");
		this.action = (ISequenceAction)Activator.CreateInstance(type);
	}
	public void Dispose()
	{
		this.server.Close();
		Configuration.Default.ServerAddress = this.serverAddress;
	}
	/// <summary>
	/// Goes through a fresh panel so the test uses the argument the panel gives back, not just
	/// EncodeArgument's output.
	/// </summary>
	private string Argument(string itemNumber, string id)
	{
		ISequenceActionControl panel = (ISequenceActionControl)this.action.CreateActionControl();
		panel.Argument = ArgumentControl.EncodeArgument(itemNumber, id);
		return panel.Argument;
	}
	// Gives the action's text and the unescaped URL of the request it sent, or null when it sent none;
	// a receive left waiting by a refusal serves the next call.
	private async Task<(string, string)> InvokeAsync(string setupArgument, DateTime? lastInvocation)
	{
		this.received = this.received ?? this.server.GetContextAsync();
		Task<string> result = ((ISequenceActionAsync)this.action).InvokeAsync(null, null, setupArgument, lastInvocation, null, CancellationToken.None);
		string url = null;
		// If a request arrives first, it is read and answered before the result is awaited, so the
		// action's call can finish; if the result wins, url stays null.
		if (await Task.WhenAny(this.received, result) == this.received)
		{
			url = Uri.UnescapeDataString(this.received.Result.Request.RawUrl);
			// Closing the response ends the action's request with an empty reply at the default
			// status 200.
			this.received.Result.Response.Close();
			this.received = null;
		}
		return (await result, url);
	}
	[Fact]
	public void HostListsActionAndItsSynchronousInvokeIsRefused()
	{
		// Name, Author and Description are compared in that order.
		Assert.Equal(new[] { Module.z<string>(-319096432), Module.z<string>(-1390457270), Module.z<string>(1626019341) }, new[] { this.action.Name, this.action.Author, this.action.Description });
		// Only the asynchronous path runs the action.
		Assert.Throws<NotSupportedException>(() => this.action.Invoke(null, null, null, null));
	}
	[Fact]
	public void SettingsDefaultToThisMachine()
	{
		// DefaultValue gives the attribute's string, so "True" is expected, not the bool.
		Assert.Equal(new object[] { "True", "http://localhost:8080/" }, new[] { "Enabled", "ServerAddress" }.Select(name => Configuration.Default.Properties[name].DefaultValue));
	}
	[Fact]
	public void PanelArgumentFillsBothBoxesAndComesBack()
	{
		// "M|1%" holds the separator and the escape sign, checking both survive the round trip; ""
		// checks an empty id.
		foreach (string id in new[] { "M|1%", "" })
		{
			Control panel = this.action.CreateActionControl();
			string argument = ArgumentControl.EncodeArgument("P-1", id);
			((ISequenceActionControl)panel).Argument = argument;
			// The first TextBox is expected to show the id and the second the item number.
			Assert.Equal(new[] { id, "P-1" }, panel.Controls.OfType<TextBox>().Select(box => box.Text));
			Assert.Equal(argument, ((ISequenceActionControl)panel).Argument);
		}
		Control newStep = this.action.CreateActionControl();
		((ISequenceActionControl)newStep).Argument = null;
		Assert.All(newStep.Controls.OfType<TextBox>(), box => Assert.Equal("", box.Text));
	}
	[Fact]
	public async Task SendGetsItemNumberAndIdOrMachineName()
	{
		(string result, string url) = await this.InvokeAsync(this.Argument("S-1", "M-1"), null);
		Assert.Equal(Module.y<string>(-1352676364), result);
		Assert.Contains("S-1", url);
		Assert.Contains("M-1", url);
		(result, url) = await this.InvokeAsync(this.Argument("S-2", ""), null);
		Assert.Equal(Module.y<string>(-1352676364), result);
		Assert.Contains("S-2", url);
		// With an empty id, the machine name is sent in its place.
		Assert.Contains(Environment.MachineName, url);
	}
	[Fact]
	public async Task RefusalsSendNothing()
	{
		bool enabled = Configuration.Default.Enabled;
		Configuration.Default.Enabled = false;
		try
		{
			// The finally block restores Enabled even when this assertion fails.
			Assert.Equal((Module.ab<string>(1414242088), (string)null), await this.InvokeAsync(this.Argument("R-1", ""), null));
		}
		finally
		{
			Configuration.Default.Enabled = enabled;
		}
		// An empty, a one-character and a 33-character item number all get the same refusal.
		foreach (string itemNumber in new[] { "", "R", new string('R', 33) })
		{
			Assert.Equal((Module.ab<string>(1426405146), (string)null), await this.InvokeAsync(this.Argument(itemNumber, "M-1"), null));
		}
		// A one-character id gets its own refusal.
		Assert.Equal((Module.aa<string>(1192632975), (string)null), await this.InvokeAsync(this.Argument("R-2", "M"), null));
		// A last run five seconds ago is refused without a request.
		Assert.Equal((Module.ab<string>(-82283320), (string)null), await this.InvokeAsync(this.Argument("R-3", ""), DateTime.Now.AddSeconds(-5)));
		// The first R-4 run sends, yet the second is refused though it passes no last run time, so
		// the action keeps its own gate per item.
		Assert.NotNull((await this.InvokeAsync(this.Argument("R-4", ""), null)).Item2);
		Assert.Equal((Module.ab<string>(-82283320), (string)null), await this.InvokeAsync(this.Argument("R-4", ""), null));
	}
}
