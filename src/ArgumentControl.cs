using System;

internal partial class ArgumentControl
{
	// Each part is escaped, so the separator never stands inside one.
	private const char Separator = '|';
	internal static string EncodeArgument<T>(T itemNumber, T id)
	{
		return Uri.EscapeDataString(Convert.ToString(itemNumber)) + Separator + Uri.EscapeDataString(Convert.ToString(id));
	}
	/// <summary>
	/// TSeparator is the separator's type. A missing or empty part, as in a new step's empty
	/// setup string, comes back as null.
	/// </summary>
	internal static TPair DecodeArgument<TText, TPair, TSeparator>(TText setupArgument)
	{
		string[] parts = (Convert.ToString(setupArgument) + Separator).Split(Separator);
		return (TPair)(object)(ArgumentControl.DecodePart(parts[0]), ArgumentControl.DecodePart(parts[1]));
	}
	private static string DecodePart(string part)
	{
		return part.Length == 0 ? null : Uri.UnescapeDataString(part);
	}
}
