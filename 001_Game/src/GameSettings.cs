using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Game.Common;

namespace Game
{
	/// <summary>
	/// The player's options: display, audio, gameplay and key bindings. Defaults come from the
	/// engine settings file; every Apply*Changes call puts the values to use and saves them to the
	/// settings file in the save folder, which the next start reads back over the defaults.
	/// </summary>
	public sealed class GameSettings
	{
		public enum FullScreenMode
		{
			FullScreen,
			WindowedBorderless,
			Windowed,
		}

		public const bool STEAM_ENABLED = true;
		public const uint STEAM_MAX_WORKSHOP_ITEMS = 1000;
		public const uint STEAM_WORKSHOP_ITEM_FOLDERPATH_LENGTH = 1024;

		/// <summary>
		/// Experience a character attribute needs for its first level above the start, and what each
		/// further level adds to that.
		/// </summary>
		public const float AttributeLevelStartingExperience = 100f;
		public const float AttributeLevelIncreaseCost = 50f;

		const string SettingsPrefix = "gnomanempire/settings/";
		const string KeysPrefix = "gnomanempire/keys/";

		Dictionary<KeyboardActions, Tuple<Keys, Keys>> mActionKeyMap = new Dictionary<KeyboardActions, Tuple<Keys, Keys>>();

		public GameSettings()
		{
			foreach (PropertyInfo property in SavedProperties())
			{
				DefString def;
				if (DefManager.TryGet(SettingsPrefix + property.Name, out def))
				{
					SetProperty(property, def.Value);
				}
			}
			AssignDefaultKeys();

			string path = SettingsFilePath();
			if (File.Exists(path))
			{
				foreach (var entry in DefManager.ReadKeyValueFile(path))
				{
					KeyboardActions action;
					PropertyInfo property = typeof(GameSettings).GetProperty(entry.Key);
					if (property != null && property.CanWrite)
					{
						SetProperty(property, entry.Value);
					}
					else if (Enum.TryParse(entry.Key, out action))
					{
						mActionKeyMap[action] = ParseKeys(entry.Value);
					}
				}
			}
		}

		#region Display
		public int ScreenWidth { get; set; }
		public int ScreenHeight { get; set; }
		public FullScreenMode FullScreen { get; set; }
		public bool VSync { get; set; }

		public int MaximumScreenWidth
		{
			get { return GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width; }
		}

		public int MaximumScreenHeight
		{
			get { return GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height; }
		}
		#endregion

		#region Audio
		public float MusicVolume { get; set; }
		public float SFXVolume { get; set; }
		public uint MusicStyle { get; set; }
		public bool UseNewFade { get; set; }
		public int AudioBackend { get; set; }
		#endregion

		#region Gameplay
		/// <summary>
		/// Auto-save is on while a day interval is set; 0 turns it off.
		/// </summary>
		public bool AutoSave
		{
			get { return AutoSaveOnDay != 0; }
		}

		public uint AutoSaveOnDay { get; set; }
		public bool PauseOnEnemySpotted { get; set; }
		public bool PauseOnGnomads { get; set; }
		public bool PauseOnMerchants { get; set; }
		public bool AutoGenerateJobs { get; set; }
		public float NutritionWeight { get; set; }
		public uint DepthDistanceBias { get; set; }
		public float SpeedOfGameplay { get; set; }
		public bool ScrollSmoothly { get; set; }
		public bool HideMouseCursorWhileSelecting { get; set; }
		public bool ShowActionBar { get; set; }
		public bool ShowStockpiles { get; set; }
		public bool ShowFarms { get; set; }
		public bool ShowPastures { get; set; }
		public bool ShowPersonalQuarters { get; set; }
		public bool ShowDormitory { get; set; }
		public bool ShowDiningRoom { get; set; }
		public bool ShowGuardArea { get; set; }
		public bool ShowPatrolRoute { get; set; }
		#endregion

		#region Keys
		/// <summary>
		/// One binding per action: (key, None) for a single key, (modifier, key) for a pair.
		/// </summary>
		public Dictionary<KeyboardActions, Tuple<Keys, Keys>> ActionKeyMap
		{
			get { return mActionKeyMap; }
		}

		public void AssignAction(KeyboardActions action, Keys key)
		{
			AssignAction(action, key, Keys.None);
		}

		/// <summary>
		/// A binding belongs to one action: any other action bound the same way loses its key.
		/// </summary>
		public void AssignAction(KeyboardActions action, Keys held, Keys pressed)
		{
			var keys = new Tuple<Keys, Keys>(held, pressed);
			if (held != Keys.None)
			{
				foreach (KeyboardActions other in new List<KeyboardActions>(mActionKeyMap.Keys))
				{
					if (other != action && mActionKeyMap[other].Equals(keys))
					{
						mActionKeyMap[other] = new Tuple<Keys, Keys>(Keys.None, Keys.None);
					}
				}
			}
			mActionKeyMap[action] = keys;
		}

		public void AssignDefaultKeys()
		{
			foreach (KeyboardActions action in Enum.GetValues(typeof(KeyboardActions)))
			{
				DefString def;
				mActionKeyMap[action] = DefManager.TryGet(KeysPrefix + action, out def) ? ParseKeys(def.Value) : new Tuple<Keys, Keys>(Keys.None, Keys.None);
			}
		}

		/// <summary>
		/// "Ctrl + F1" for a pair, "F1" for a single key, "" when unbound.
		/// </summary>
		public string GetFriendlyKeyString(KeyboardActions action)
		{
			Tuple<Keys, Keys> keys = mActionKeyMap[action];
			if (keys.Item2 == Keys.None)
			{
				return FriendlyKeyName(keys.Item1);
			}
			return FriendlyKeyName(keys.Item1) + " + " + FriendlyKeyName(keys.Item2);
		}

		/// <summary>
		/// Only the key pressed last, for the small hotkey labels of the action bar.
		/// </summary>
		public string GetFriendlyShortKeyString(KeyboardActions action)
		{
			Tuple<Keys, Keys> keys = mActionKeyMap[action];
			return FriendlyKeyName(keys.Item2 == Keys.None ? keys.Item1 : keys.Item2);
		}

		static string FriendlyKeyName(Keys key)
		{
			if (key >= Keys.D0 && key <= Keys.D9)
				return (key - Keys.D0).ToString();
			if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
				return "Num " + (key - Keys.NumPad0);
			switch (key)
			{
				case Keys.None: return "";
				case Keys.LeftControl: case Keys.RightControl: return "Ctrl";
				case Keys.LeftShift: case Keys.RightShift: return "Shift";
				case Keys.LeftAlt: case Keys.RightAlt: return "Alt";
				case Keys.OemPlus: case Keys.Add: return "+";
				case Keys.OemMinus: case Keys.Subtract: return "-";
				case Keys.Back: return "Backspace";
				default: return key.ToString();
			}
		}

		static Tuple<Keys, Keys> ParseKeys(string text)
		{
			string[] parts = text.Split('+');
			Keys first = (Keys)Enum.Parse(typeof(Keys), parts[0].Trim());
			Keys second = parts.Length > 1 ? (Keys)Enum.Parse(typeof(Keys), parts[1].Trim()) : Keys.None;
			return new Tuple<Keys, Keys>(first, second);
		}
		#endregion

		#region Apply
		public void ApplyDisplayChanges()
		{
			GnomanEmpire game = GnomanEmpire.Instance;
			GraphicsDeviceManager graphics = game.Graphics;
			graphics.PreferredBackBufferWidth = ScreenWidth;
			graphics.PreferredBackBufferHeight = ScreenHeight;
			graphics.HardwareModeSwitch = FullScreen == FullScreenMode.FullScreen;
			graphics.IsFullScreen = FullScreen != FullScreenMode.Windowed;
			graphics.SynchronizeWithVerticalRetrace = VSync;
			game.Window.IsBorderless = FullScreen == FullScreenMode.WindowedBorderless;
			graphics.ApplyChanges();
			Save();
		}

		public void ApplyAudioChanges()
		{
			AudioManager audio = GnomanEmpire.Instance.AudioManager;
			audio.MusicVolume = MusicVolume;
			audio.SFXVolume = SFXVolume;
			audio.MusicStyle = MusicStyle;
			Save();
		}

		public void ApplyControlChanges()
		{
			InputManager input = GnomanEmpire.Instance.InputManager;
			foreach (var binding in mActionKeyMap)
			{
				if (binding.Value.Item2 == Keys.None)
				{
					input.AssignAction(binding.Key, binding.Value.Item1);
				}
				else
				{
					input.AssignAction(binding.Key, binding.Value.Item1, binding.Value.Item2);
				}
			}
			Save();
		}

		/// <summary>
		/// The gameplay options are read where they are used, so applying them saves them.
		/// </summary>
		public void ApplyGameplayChanges()
		{
			Save();
		}

		/// <summary>
		/// Windows keep their remembered size and position for the session; applying saves the
		/// settings alongside.
		/// </summary>
		public void ApplyUIChanges()
		{
			Save();
		}
		#endregion

		#region Persistence
		public static string SettingsFilePath()
		{
			return GnomanEmpire.SaveFolderPath() + DefManager.Get<DefString>("gnomanempire/engine/settings_file").Value;
		}

		public void Save()
		{
			var text = new StringBuilder();
			foreach (PropertyInfo property in SavedProperties())
			{
				text.AppendLine(property.Name + "=" + Convert.ToString(property.GetValue(this), CultureInfo.InvariantCulture));
			}
			foreach (var binding in mActionKeyMap)
			{
				text.AppendLine(binding.Key + "=" + binding.Value.Item1 + (binding.Value.Item2 == Keys.None ? "" : "+" + binding.Value.Item2));
			}
			File.WriteAllText(SettingsFilePath(), text.ToString());
		}

		static IEnumerable<PropertyInfo> SavedProperties()
		{
			foreach (PropertyInfo property in typeof(GameSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.CanWrite)
				{
					yield return property;
				}
			}
		}

		void SetProperty(PropertyInfo property, string value)
		{
			Type type = property.PropertyType;
			property.SetValue(this, type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
		}
		#endregion
	}
}
