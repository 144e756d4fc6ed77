/*
 * Holds the plug-in's two per-user settings, an on/off switch and the server address, with the
 * defaults shown used until a value is saved.
 */
using System.Configuration;

namespace STQCDecoder2.TELRITIA
{
	/// <summary>
	/// The plug-in's user settings.
	/// </summary>
	internal sealed class Configuration : ApplicationSettingsBase
	{
		/// <summary>
		/// One synchronized instance is shared by all callers, including the tests.
		/// </summary>
		public static Configuration Default { get; } = (Configuration)ApplicationSettingsBase.Synchronized(new Configuration());
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool Enabled
		{
			get
			{
				return (bool)this["Enabled"];
			}
			set
			{
				this["Enabled"] = value;
			}
		}
		[UserScopedSetting]
		[DefaultSettingValue("http://localhost:8080/")]
		public string ServerAddress
		{
			get
			{
				return (string)this["ServerAddress"];
			}
			set
			{
				this["ServerAddress"] = value;
			}
		}
	}
}
