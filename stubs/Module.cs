// Stands in for the plug-in's hidden-string table, which is not in this source: each hidden text shows as its key.
internal static class Module
{
	internal static T x<T>(int key)
	{
		return (T)(object)key.ToString();
	}
	internal static T y<T>(int key)
	{
		return Module.x<T>(key);
	}
	internal static T z<T>(int key)
	{
		return Module.x<T>(key);
	}
	internal static T aa<T>(int key)
	{
		return Module.x<T>(key);
	}
	internal static T ab<T>(int key)
	{
		return Module.x<T>(key);
	}
}
