using System;

internal partial class ArgumentControl
{
	// Each part is escaped, so the separator never stands inside one.
	private const char Separator = '|';
	internal static string EncodeArgument(string itemNumber, string id)
	{
		return Uri.EscapeDataString(itemNumber) + Separator + Uri.EscapeDataString(id);
	}
	/// <summary>
	/// A missing or empty part, as in a new step's empty setup string, comes back as null.
	/// </summary>
	internal static (string, string) DecodeArgument(string setupArgument)
	{
		string[] parts = (setupArgument + Separator).Split(Separator);
		return (ArgumentControl.DecodePart(parts[0]), ArgumentControl.DecodePart(parts[1]));
	}
	private static string DecodePart(string part)
	{
		return part.Length == 0 ? null : Uri.UnescapeDataString(part);
	}
}
