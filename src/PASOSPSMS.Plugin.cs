/*
 * Implements a sequence action that sends one HTTP GET carrying an item number and an id to the
 * configured server, plus a small WinForms control for editing those two values. The control packs
 * its two text boxes into the setup argument string, and InvokeAsync unpacks it with the same
 * class's decoder and checks both lengths. It then applies two throttles: the host's last
 * invocation time, and a per-item-number send record. The HttpClient and that record are static,
 * so every instance shares them, and a one-slot semaphore serializes access to the record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using STQCDecoder2.TELRITIA;
using STQCDecoder2.PluginFramework;

[SequenceAction("2ae6dfc5-66d8-4251-8af9-103684dbc6d9")]
internal class CachedHttpSequenceAction : ISequenceActionAsync, ISequenceAction
{
	/// <summary>
	/// Created in the static constructor with a 12-second timeout and reused for every send.
	/// </summary>
	private static readonly HttpClient sharedHttp;
	private static readonly Dictionary<string, DateTime> _lastSendByPayload;
	private static readonly SemaphoreSlim _sendGate;
	public string Name
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Module.z<string>(-319096432);
		}
	}
	public string Author
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Module.z<string>(-1390457270);
		}
	}
	public string Description
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Module.z<string>(1626019341);
		}
	}
	public Control CreateActionControl()
	{
		return new ArgumentControl();
	}
	public string Invoke(string sequence, string sequenceName, string setupArgument, DateTime? lastInvocation)
	{
		// Only the async path works, so a host calling this gets NotSupportedException.
		throw new NotSupportedException();
	}
	public async Task<string> InvokeAsync(string sequence, string sequenceName, string setupArgument, DateTime? lastInvocation, IActionStatusHandler statusHandler, CancellationToken cancel)
	{
		if (!Configuration.Default.Enabled)
		{
			return Module.ab<string>(1414242088);
		}
		string result;
		(string itemNumber, string mosquitoId) = ArgumentControl.DecodeArgument(setupArgument);
		if (itemNumber == null || itemNumber.Length < 2 || itemNumber.Length > 32)
		{
			result = Module.ab<string>(1426405146);
		}
		else
		{
			// A null id passes and is later replaced by the machine name, while a non-null one
			// must be 2 to 64 characters.
			if (mosquitoId != null && (mosquitoId.Length < 2 || mosquitoId.Length > 64))
			{
				result = Module.aa<string>(1192632975);
			}
			else
			{
				// A null lastInvocation becomes DateTime.MinValue, so the first run is always due.
				// A run within 30 seconds of the last one stops here without touching the shared
				// record.
				bool isDue = DateTime.Now - lastInvocation.GetValueOrDefault() > TimeSpan.FromSeconds(30.0);
				if (isDue)
				{
					isDue = await SendGateAsync(itemNumber);
				}
				if (!isDue)
				{
					result = Module.ab<string>(-82283320);
				}
				else
				{
					if (string.IsNullOrEmpty(mosquitoId))
					{
						mosquitoId = Environment.MachineName;
					}
					// Both user values are escaped with Uri.EscapeDataString before the five parts
					// are joined into the request URI.
					string[] array = new string[5];
					string text = Configuration.Default.ServerAddress.TrimEnd();
					if (text == null)
					{
						text = Module.z<string>(2147413844);
					}
					array[0] = text;
					array[1] = Module.aa<string>(402786681);
					array[2] = Module.aa<string>(1538368801) + Uri.EscapeDataString(itemNumber);
					array[3] = Module.z<string>(-1083332385);
					array[4] = Module.ab<string>(-1517993438) + Uri.EscapeDataString(mosquitoId);
					string requestUri = string.Concat(array);
					// The response is not checked; only an exception, a cancel or the 12-second timeout
					// stops the success result.
					await sharedHttp.GetAsync(requestUri, cancel);
					result = Module.y<string>(-1352676364);
				}
			}
		}
		return result;
	}
	/// <summary>
	/// Per item number, allows a send only if none was recorded in the last 10 seconds. For
	/// example, after a record at 0 s, a call at 8 s returns false and one at 11 s returns true.
	/// The time is stored before the request runs, so a failed send still blocks that key.
	/// </summary>
	private static async Task<bool> SendGateAsync(string cacheKey)
	{
		await _sendGate.WaitAsync();
		try
		{
			DateTime utcNow = DateTime.UtcNow;
			DateTime value;
			if (_lastSendByPayload.TryGetValue(cacheKey, out value) && !(utcNow - value > TimeSpan.FromSeconds(10.0)))
			{
				return false;
			}
			_lastSendByPayload[cacheKey] = utcNow;
			return true;
		}
		finally
		{
			_sendGate.Release();
		}
	}
	static CachedHttpSequenceAction()
	{
		HttpClient httpClient = new HttpClient();
		httpClient.Timeout = TimeSpan.FromSeconds(12.0);
		sharedHttp = httpClient;
		_lastSendByPayload = new Dictionary<string, DateTime>();
		_sendGate = new SemaphoreSlim(1, 1);
	}
}
internal partial class ArgumentControl : UserControl, ISequenceActionControl
{
	private IContainer components;
	private Label Label1;
	private TextBox txtItemNumber;
	private Label Label2;
	private TextBox txtMosquitoId;
	public ArgumentControl()
	{
		this.InitializeComponent();
	}
	public string Argument
	{
		get
		{
			return ArgumentControl.EncodeArgument(this.txtItemNumber.Text, this.txtMosquitoId.Text);
		}
		// If assigning a decoded value throws, that box is cleared instead, so loading the
		// argument does not fail.
		set
		{
			(string itemNumber, string mosquitoId) = ArgumentControl.DecodeArgument(value);
			try
			{
				this.txtItemNumber.Text = itemNumber;
			}
			catch
			{
				this.txtItemNumber.Text = "";
			}
			try
			{
				this.txtMosquitoId.Text = mosquitoId;
			}
			catch
			{
				this.txtMosquitoId.Text = "";
			}
		}
	}
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
	/// <summary>
	/// The item box accepts up to 50 characters, while InvokeAsync accepts only 2 to 32.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		this.Label1 = new Label();
		this.txtItemNumber = new TextBox();
		this.Label2 = new Label();
		this.txtMosquitoId = new TextBox();
		this.SuspendLayout();
		this.Label1.AutoSize = true;
		this.Label1.Location = new Point(16, 14);
		this.Label1.Name = Module.aa<string>(1562250172);
		this.Label1.Size = new Size(74, 13);
		this.Label1.TabIndex = 0;
		this.Label1.Text = Module.x<string>(-64094911);
		this.txtItemNumber.Font = new Font(Module.y<string>(-18352590), 26.25f, FontStyle.Regular, GraphicsUnit.Point, 238);
		this.txtItemNumber.Location = new Point(19, 30);
		this.txtItemNumber.MaxLength = 50;
		this.txtItemNumber.Name = Module.aa<string>(-1251399178);
		this.txtItemNumber.Size = new Size(242, 42);
		this.txtItemNumber.TabIndex = 1;
		this.txtItemNumber.TextAlign = HorizontalAlignment.Center;
		this.Label2.AutoSize = true;
		this.Label2.Location = new Point(16, 90);
		this.Label2.Name = Module.aa<string>(969153162);
		this.Label2.Size = new Size(36, 13);
		this.Label2.TabIndex = 3;
		this.Label2.Text = Module.ab<string>(818017609);
		this.txtMosquitoId.Location = new Point(19, 106);
		this.txtMosquitoId.MaxLength = 64;
		this.txtMosquitoId.Name = Module.y<string>(126825239);
		this.txtMosquitoId.Size = new Size(242, 20);
		this.txtMosquitoId.TabIndex = 4;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.txtMosquitoId);
		this.Controls.Add(this.Label2);
		this.Controls.Add(this.txtItemNumber);
		this.Controls.Add(this.Label1);
		this.Name = Module.x<string>(-1932788663);
		this.Size = new Size(280, 145);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
