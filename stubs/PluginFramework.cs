// Stands in for the host program's plug-in interfaces, which are not part of this project: only what the plug-in uses.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace STQCDecoder2.PluginFramework
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SequenceActionAttribute : Attribute
	{
		public SequenceActionAttribute(string id)
		{
			this.Id = id;
		}
		public string Id { get; }
	}
	public interface ISequenceAction
	{
		string Name { get; }
		string Author { get; }
		string Description { get; }
		Control CreateActionControl();
		string Invoke(string sequence, string sequenceName, string setupArgument, DateTime? lastInvocation);
	}
	public interface ISequenceActionAsync
	{
		Task<string> InvokeAsync(string sequence, string sequenceName, string setupArgument, DateTime? lastInvocation, IActionStatusHandler statusHandler, CancellationToken cancel);
	}
	public interface ISequenceActionControl
	{
		string Argument { get; set; }
	}
	public interface IActionStatusHandler
	{
	}
}
