using System.Globalization;

namespace Game.Common
{
	/// <summary>
	/// The GUI set-up values (skin name, delays, root window flags) from the engine settings file.
	/// </summary>
	public sealed class Configuration
	{
		const string Prefix = "gnomanempire/config/";

		public int GetValue(string key)
		{
			return int.Parse(GetString(key), CultureInfo.InvariantCulture);
		}

		public string GetString(string key)
		{
			return DefManager.Get<DefString>(Prefix + key).Value;
		}
	}
}
