using System;
using System.Collections.Generic;
using System.IO;

namespace Game.Common
{
	/// <summary>
	/// Read-only registry of the engine defs, keyed by path-like IDs ("gnomanempire/engine/window_title").
	/// It is read from the engine settings file beside the program on first use, because it is
	/// needed before the content manager knows its root.
	/// </summary>
	public static class DefManager
	{
		public static readonly string DefFilePath = Path.Combine(AppContext.BaseDirectory, "Content", "engine.ini");

		static Dictionary<string, object> sDefs;

		public static T Get<T>(string key) where T : class
		{
			return (T)Defs[key];
		}

		public static bool TryGet<T>(string key, out T def) where T : class
		{
			object value;
			def = Defs.TryGetValue(key, out value) ? value as T : null;
			return def != null;
		}

		static Dictionary<string, object> Defs
		{
			get
			{
				if (sDefs == null)
				{
					var defs = new Dictionary<string, object>();
					foreach (var entry in ReadKeyValueFile(DefFilePath))
					{
						defs[entry.Key] = new DefString(entry.Value);
					}
					sDefs = defs;
				}
				return sDefs;
			}
		}

		/// <summary>
		/// Reads "key=value" lines; blank lines and lines starting with ';' are skipped.
		/// </summary>
		public static Dictionary<string, string> ReadKeyValueFile(string path)
		{
			var result = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				int split = text.IndexOf('=');
				if (text.Length == 0 || text[0] == ';' || split <= 0)
				{
					continue;
				}
				result[text.Substring(0, split).Trim()] = text.Substring(split + 1).Trim();
			}
			return result;
		}
	}
}
